/*
 * Base class for device-specific services that prefixes every log message with a device type. The
 * type comes from the first generic argument of the runtime type: IMainSerialPort gives Main and
 * IStirrerSerialPort gives Stirrer. Construction throws when the concrete type has no generic
 * arguments, which shows up as IndexOutOfRangeException, or when its first argument is neither
 * interface.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Services;
using System;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public abstract class DeviceBasedCommon
    {
        private readonly ILoggingService loggingService;

        public DeviceType deviceType;

        public DeviceBasedCommon(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
            // Running in the constructor fixes deviceType before any derived constructor body or
            // log call runs.
            SetDeviceType();
        }

        private void SetDeviceType()
        {
            try
            {
                var deviceSpecificType = GetType().GetGenericArguments()[0];
                if (deviceSpecificType == typeof(IMainSerialPort))
                {
                    deviceType = DeviceType.Main;
                }
                else if (deviceSpecificType == typeof(IStirrerSerialPort))
                {
                    deviceType = DeviceType.Stirrer;
                }
                else
                {
                    throw new Exception("Cannot determine device type.");
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new Exception("Cannot determine device type.");
            }
        }

        public void LogError(Exception ex)
        {
            // Exception messages are trimmed and passed with false as the second argument, while
            // the string overloads pass true.
            loggingService.LogError($"{deviceType}: {ex.Message.Trim()}", false);
        }

        public void LogError(string message)
        {
            loggingService.LogError($"{deviceType}: {message}", true);
        }

        public void LogWarning(string message)
        {
            loggingService.LogWarning($"{deviceType}: {message}", true);
        }

        public void LogInfo(string message)
        {
            loggingService.LogInfo($"{deviceType}: {message}", true);
        }

        public void LogTrace(string message)
        {
            loggingService.LogTrace($"{deviceType}: {message}", true);
        }
    }
}
