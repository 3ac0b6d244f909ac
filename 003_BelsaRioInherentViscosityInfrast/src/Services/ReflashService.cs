/*
 * Flashes a hex file onto one of the instrument's boards by running avrdude as a child process.
 * Reflash disconnects every device, then picks the COM port stored in user settings for the
 * requested device. It builds the avrdude command line from the tool and configuration paths and
 * runs the caller's Process to completion, gathering both output streams into one buffer that is
 * logged. Both paths come from the deployment's data directory when the app is network deployed,
 * and from a fixed install location otherwise. Exceptions are caught and reported through the
 * response instead of being thrown.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DomainObjects;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class ReflashService : IReflashService
    {
        private readonly IUserSettingService userSettingService;
        private readonly IHardwareService hardwareService;
        private readonly ILoggingService loggingService;

        private const string AvrDevice = "atmega2560";
        private const string ProgrammerType = "wiring";
        private const int BaudRate = 115200;
        public ReflashService(IUserSettingService userSettingService, IHardwareService hardwareService, ILoggingService loggingService)
        {
            this.userSettingService = userSettingService;
            this.hardwareService = hardwareService;
            this.loggingService = loggingService;
        }

        /// <summary>
        /// The result goes into FileName rather than the argument string, so unlike the
        /// configuration path it is not wrapped in quotes.
        /// </summary>
        private string GetAvrdudeExePath()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                loggingService.LogInfo("Using prepackaged flashing tools", false);
                var path = Path.Combine(ApplicationDeployment.CurrentDeployment.DataDirectory, @"FlashingTools/avrdude.exe");
                path = path.Replace("\\", "/");
                loggingService.LogInfo(path, false);
                return path;
            }
            else
            {
                return "C:/Program Files (x86)/Arduino/hardware/tools/avr/bin/avrdude.exe";
            }
        }

        /// <summary>
        /// Quoted because it is spliced straight after -C, where a space in the path would
        /// otherwise split the argument.
        /// </summary>
        private string GetConfigurationFilePath()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var path = Path.Combine(ApplicationDeployment.CurrentDeployment.DataDirectory, @"FlashingTools/avrdude.conf");
                path = $"\"{path}\"";
                path = path.Replace("\\", "/");
                loggingService.LogInfo(path, false);
                return path;
            }
            else
            {
                return "\"C:/Program Files (x86)/Arduino/hardware/tools/avr/etc/avrdude.conf\"";
            }
        }

        /// <summary>
        /// The caller's Process gets a new StartInfo and is closed before this returns. ExitCode
        /// holds avrdude's exit code, or int.MaxValue if an exception was caught.
        /// </summary>
        public ReflashResponse Reflash(DeviceType deviceType, string hexFilePath, ref Process process)
        {
            var result = new ReflashResponse();
            var sb = new StringBuilder();
            try
            {
                loggingService.LogInfo("Disconnecting arduino before flashing", false);
                // Blocks until the disconnect finishes, so the boards are disconnected before
                // avrdude starts.
                hardwareService.Disconnect(DeviceType.All).Wait();
                string comPort = null;
                if (deviceType == DeviceType.Main)
                {
                    comPort = userSettingService.GetMainComPort();
                }
                else if (deviceType == DeviceType.Stirrer)
                {
                    comPort = userSettingService.GetStirrerComPort();
                }
                else if (deviceType == DeviceType.SolventPump)
                {
                    // When no solvent pump port is stored, the main port is used and saved, so
                    // later calls read it from settings.
                    comPort = userSettingService.GetSolventPumpComPort();
                    if (string.IsNullOrEmpty(comPort))
                    {
                        comPort = userSettingService.GetMainComPort();
                        userSettingService.UpdateSolventPumpComPort(comPort).Wait();
                    }
                }
                // For any other device type comPort stays null, nothing is flashed and the
                // response is returned unchanged.
                if (comPort != null)
                {
                    // A null path becomes empty, and quotes are stripped because the path sits
                    // inside the quoted -U argument, where a stray quote would end it early.
                    var safeHexFilePath = (hexFilePath ?? string.Empty).Replace("\"", string.Empty);
                    // The port follows -P unquoted, so spaces are removed as well: "COM 3" becomes
                    // -PCOM3.
                    var safeComPort = comPort.Replace("\"", string.Empty).Replace(" ", string.Empty);
                    process.StartInfo = new ProcessStartInfo()
                    {
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        FileName = GetAvrdudeExePath(),
                        Arguments = $"-C{GetConfigurationFilePath()} -v -p{AvrDevice} -c{ProgrammerType} -P{safeComPort} -b{BaudRate} -D \"-Uflash:w:{safeHexFilePath}:i\""
                    };
                    // The two streams are read on separate threads, so the appends take turns.
                    process.OutputDataReceived += new DataReceivedEventHandler((sender, args) =>
                    {
                        lock (sb) sb.Append(args.Data);
                    });

                    process.ErrorDataReceived += new DataReceivedEventHandler((sender, args) =>
                    {
                        lock (sb) sb.Append(args.Data);
                    });

                    loggingService.LogInfo("Starting to flash", false);
                    // The handlers are attached before Start and reading begins right after it, so
                    // early output lines are not lost.
                    process.Start();

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    // Read before Close, because Close frees the process resources that ExitCode
                    // depends on.
                    result.ExitCode = process.ExitCode;
                    process.Close();
                    loggingService.LogInfo(sb.ToString(), false);
                    loggingService.LogInfo("Flashing finished", false);
                }
            }
            catch (Exception ex)
            {
                // int.MaxValue marks a failure inside this method, as opposed to an exit code
                // returned by avrdude.
                result.ExitCode = int.MaxValue;
                result.Exception = ex;
                loggingService.LogError(ex.Message, false);
            }
            return result;
        }
    }
}
