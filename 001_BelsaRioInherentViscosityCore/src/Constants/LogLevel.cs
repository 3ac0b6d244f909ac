/*
 * Log levels in declared order from Trace up to Fatal, with Off last.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum LogLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal,
    Off
}
