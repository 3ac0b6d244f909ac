/*
 * Manages the hardware connection and queues embedded commands together with their parameters.
 * Connected and ConnectedAndVerified are separate events, matched by the OnConnected and
 * OnConnectedAndVerified methods, and CommandAcked carries a short. QueueCommand can wait for the
 * command to complete or for the queue to empty; both options default to false, as does Connect's
 * wrong-port flag.
 */
using System;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IDataSender
{
    bool IsConnectedAndVerified { get; }
    event EventHandler Connected;
    event EventHandler ConnectedAndVerified;
    event EventHandler<short> CommandAcked;
    event EventHandler<CommandFailedReceivedEventArgs> CommandFailedReceived;

    void ClosePort();
    void CancelOperation();
    Task Connect(bool isConnectedToWrongPort = false);
    void Disconnect();

    Task QueueCommand(
        EmbeddedCommand command,
        bool waitForCompletion = false,
        bool shouldWaitUntilQueueEmpty = false,
        params object[] parameters);

    void OnConnected();
    void OnConnectedAndVerified();
}
