/*
 * Wraps a subset of System.IO.Ports serial port members behind an interface, with the port name
 * supplied through Initialize and incoming data signalled by DataReceived.
 */
using System.IO.Ports;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface ISerialPort
    {
        event SerialDataReceivedEventHandler DataReceived;

        bool IsOpen { get; }

        /// <summary>
        /// Bytes received and not read yet.
        /// </summary>
        int BytesToRead { get; }

        void Initialize(string portName);

        void Open();

        void Close();

        string ReadTo(string v);

        void Write(string v);

        void DiscardInBuffer();

        void DiscardOutBuffer();
    }
}
