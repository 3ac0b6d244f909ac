/*
 * Declares the application logging sink: leveled log calls, each with a logToUI flag defaulting to
 * false, a HardwareMessage overload, Flush, and two string events that deliver debug and info text
 * to subscribers.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface ILoggingService
    {
        event EventHandler<string> SendDebugMessage;

        event EventHandler<string> SendInfoMessage;

        void SendUIMessage(string message, bool isLogged = false);

        /// <summary>
        /// LogError is overloaded to accept either an Exception or a plain message string.
        /// </summary>
        void LogError(Exception e, bool logToUI = false);

        void LogWarning(string warningMessage, bool logToUI = false);

        void LogError(string errorMessage, bool logToUI = false);

        void LogInfo(string infoMessage, bool logToUI = false);

        void LogTrace(string traceMessage, bool logToUI = false);

        void Log(HardwareMessage hardwareMessage);

        void Flush();
    }
}
