/*
 * Wraps an NLog logger and adds two UI events: an info channel that gets the raw text, and a debug
 * channel that gets the text with a time prefix. Each Log method writes to NLog first and can also
 * forward the text to the UI. Warning, info and trace messages go to the UI through SendUIMessage
 * with isLogged set to true, so they are not written to NLog a second time. The minimum level is
 * static and shared across instances, and it also decides whether trace messages reach the UI.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Services;
using NLog;
using NLog.Targets;
using System;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class LoggingService : ILoggingService
    {
        private readonly Logger nlog;
        /// <summary>
        /// This field is static, so each new instance resets it to Trace, and SetLogLevel changes
        /// it for all instances.
        /// </summary>
        private static LogLevel currentLogLevel;

        public event EventHandler<string> SendDebugMessage;
        public event EventHandler<string> SendInfoMessage;

        public LoggingService()
        {
            nlog = LogManager.GetCurrentClassLogger();
            currentLogLevel = LogLevel.Trace;
        }

        public static void SetLogLevel(Core.Constants.LogLevel logLevel)
        {
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                // The cast relies on the core enum's integer values matching NLog's ordinals, for
                // example 2 maps to Info. If there are no logging rules, the field is not updated.
                currentLogLevel = LogLevel.FromOrdinal((int)logLevel);
                rule.SetLoggingLevels(currentLogLevel, LogLevel.Fatal);
            }
            // Existing loggers keep their old levels until this call applies the changed rules to
            // them.
            LogManager.ReconfigExistingLoggers();
        }

        public void OnSendInfoMessage(string message)
        {
            SendInfoMessage?.Invoke(this, message);
        }

        public void OnSendDebugMessage(string message)
        {
            // For example, "done" sent at 14:05:09 becomes "14:05:09\t\tdone".
            SendDebugMessage?.Invoke(this, DateTime.Now.ToString("HH:mm:ss") + "\t\t" + message);
        }

        public void SendUIMessage(string message, bool isLogged = false)
        {
            OnSendInfoMessage(message);
            OnSendDebugMessage(message);

            // When isLogged is true, the caller has already written the message to NLog, so it is
            // not written again here as Info.
            if (!isLogged)
            {
                nlog.Info(message);
            }
        }

        public void LogError(Exception e, bool logToUI = false)
        {
            nlog.Error(e.ToString());

            if (logToUI)
            {
                // Errors go only to the debug channel, not to the info channel.
                OnSendDebugMessage(e.ToString());
            }
        }

        public void LogError(string errorMessage, bool logToUI = false)
        {
            nlog.Error(errorMessage);

            if (logToUI)
            {
                OnSendDebugMessage(errorMessage);
            }
        }

        public void LogWarning(string warningMessage, bool logToUI = false)
        {
            nlog.Warn(warningMessage);

            if (logToUI)
            {
                // Passing true keeps the message recorded once, at Warn level, instead of also at
                // Info.
                SendUIMessage(warningMessage, true);
            }
        }

        public void LogInfo(string infoMessage, bool logToUI = false)
        {
            nlog.Info(infoMessage);

            if (logToUI)
            {
                SendUIMessage(infoMessage, true);
            }
        }

        public void LogTrace(string traceMessage, bool logToUI = false)
        {
            nlog.Trace(traceMessage);

            // Trace text reaches the UI only while the level set by SetLogLevel is Trace.
            if (logToUI && currentLogLevel == LogLevel.Trace)
            {
                SendUIMessage(traceMessage, true);
            }
        }

        public void Log(HardwareMessage hardwareMessage)
        {
            // The first matching flag decides the level. A message with none of the three flags
            // set is not logged at all.
            if (hardwareMessage.IsDebugMessage)
            {
                nlog.Debug(hardwareMessage.LogFileMessageString);
            }
            else if (hardwareMessage.IsInfoMessage)
            {
                nlog.Info(hardwareMessage.LogFileMessageString);
            }
            else if (hardwareMessage.IsErrorMessage)
            {
                nlog.Error(hardwareMessage.LogFileMessageString);
            }
        }

        public void Flush()
        {
            LogManager.Flush();
        }
    }
}
