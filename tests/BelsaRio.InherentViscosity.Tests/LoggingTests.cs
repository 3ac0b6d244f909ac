using BelsaRio.InherentViscosity.Infrastructure.Services;
using NLog;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Message log, file side: the program's NLog.config with the level the settings give.</summary>
    public class LoggingTests
    {
        [Fact]
        public void SetLogLevel_Warn_KeepsInfoOutOfTheLogFile_AndWritesWarnings()
        {
            LogManager.Setup().LoadConfigurationFromFile(Path.Combine(AppContext.BaseDirectory, "Program.NLog.config"));
            // The program's C:\TelvoDex path cannot be written here; the rest is the program's file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            LogManager.Configuration.AllTargets.OfType<FileTarget>().Single().FileName = file;
            var logging = new LoggingService();

            LoggingService.SetLogLevel(Core.Constants.LogLevel.Warn);
            logging.LogInfo("info line");
            logging.LogWarning("warning line");
            logging.Flush();

            var text = File.ReadAllText(file);
            Assert.DoesNotContain("info line", text);
            Assert.Contains("WARN warning line", text);
            File.Delete(file);
        }
    }
}
