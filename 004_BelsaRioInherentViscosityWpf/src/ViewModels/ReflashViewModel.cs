/*
 * Lets the user pick a target board type and a hex file, then runs the reflash through the reflash
 * service on a worker thread. Browse fills the file path and enables Start only when the chosen
 * file exists, and the device list sets the enum passed to the service. StartFlash clears
 * IsStartFlashEnabled and the log, then appends the process's output and error lines to
 * DebugMessages. It reports success or failure from the returned exit code and turns Start back
 * on.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Services;
using Microsoft.Win32;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using BelsaRio.InherentViscosity.Core.Providers;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class ReflashViewModel : BaseViewModel
    {
        private string flashHexFilePath = "Browse for hex file to flash";
        private string debugMessages;
        private string reflashStatus = "Reflash not started";
        /// <summary>
        /// Starts false, so Start stays off until Browse finds an existing file.
        /// </summary>
        private bool isStartFlashEnabled;

        /// <summary>
        /// Holds the enum's zero value until a device is selected.
        /// </summary>
        private DeviceType currentDeviceType;
        private string selectedDeviceType;
        private readonly IReflashService reflashService;

        public DelegateCommand Browse { get; set; }
        public DelegateCommand StartFlash { get; set; }

        public string FlashHexFilePath
        {
            get { return flashHexFilePath; }
            set { SetProperty(ref flashHexFilePath, value); }
        }

        public string DebugMessages
        {
            get { return debugMessages; }
            set { SetProperty(ref debugMessages, value); }
        }

        public string ReflashStatus
        {
            get { return reflashStatus; }
            set { SetProperty(ref reflashStatus, value); }
        }

        public bool IsStartFlashEnabled
        {
            get { return isStartFlashEnabled; }
            set { SetProperty(ref isStartFlashEnabled, value); }
        }

        public List<string> DeviceTypes { get; set; }

        public string SelectedDeviceType
        {
            get { return selectedDeviceType; }
            set
            {
                SetProperty(ref selectedDeviceType, value, () =>
                {
                    // Runs only on a change. The string must be an exact DeviceType name or
                    // Enum.Parse throws ArgumentException; entries taken from DeviceTypes meet
                    // this.
                    currentDeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), selectedDeviceType);
                });
            }
        }

        public ReflashViewModel(IReflashService reflashService, IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier, ICurrentUserProvider currentUserProvider)
            : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.reflashService = reflashService;
            SetupProperties();
            SetupCommandDelegates();
        }

        private void SetupProperties()
        {
            // The boards ReflashService can flash, as enum names for Enum.Parse.
            DeviceTypes = new List<string>()
            {
                Enum.GetName(typeof(DeviceType), DeviceType.Main),
                Enum.GetName(typeof(DeviceType), DeviceType.Stirrer),
                Enum.GetName(typeof(DeviceType), DeviceType.SolventPump)
            };
        }

        private void SetupCommandDelegates()
        {
            Browse = new DelegateCommand(() =>
            {
                OnBrowse();
            });
            StartFlash = new DelegateCommand(() =>
            {
                OnStartFlash();
            });
        }

        private async void OnStartFlash()
        {
            // The whole reflash, including the blocking service call, runs on a thread-pool thread
            // so the window stays responsive. The property setters below are called from that
            // thread.
            await Task.Run(() =>
            {
                ReflashStatus = "Reflash started";
                IsStartFlashEnabled = false;

                // Clears the log of the previous run.
                DebugMessages = string.Empty;

                var process = new Process();
                // Output and error lines are appended as they arrive, so both streams end up in
                // one log. The two streams arrive on their own threads, so each append is made
                // under one lock and neither overwrites the other.
                var debugMessagesLock = new object();
                process.OutputDataReceived += new DataReceivedEventHandler((sender, args) =>
                {
                    lock (debugMessagesLock)
                    {
                        DebugMessages = DebugMessages + args.Data + Environment.NewLine;
                    }
                });
                process.ErrorDataReceived += new DataReceivedEventHandler((sender, args) =>
                {
                    lock (debugMessagesLock)
                    {
                        DebugMessages = DebugMessages + args.Data + Environment.NewLine;
                    }
                });

                // The handlers are attached before the process is handed over by ref, so they are
                // in place for any output raised during the flash. The backing field is passed,
                // and it holds the same path as FlashHexFilePath.
                var output = reflashService.Reflash(currentDeviceType, flashHexFilePath, ref process);
                // A null result counts as success. Only a non-zero exit code marks failure, and
                // the exception text is appended when one is given.
                if (output != null && output.ExitCode != 0)
                {
                    DebugMessages = DebugMessages + (output.Exception != null ? output.Exception.ToString() : null);
                    ReflashStatus = "Reflash failed";
                }
                else
                {
                    ReflashStatus = "Reflash succeeded";
                }

                // Start is re-enabled after either outcome, so a retry is possible.
                IsStartFlashEnabled = true;
            });
        }

        private void OnBrowse()
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select hex file to flash",
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".hex",
                InitialDirectory = "C:\\TelvoDex\\"
            };

            var result = openFileDialog.ShowDialog();
            // ShowDialog returns bool?, and only an explicit true updates the path. Cancelling
            // keeps the previous file and button state.
            if (result == true)
            {
                IsStartFlashEnabled = true;
                FlashHexFilePath = openFileDialog.FileName;

                // The final value depends only on whether the selected file exists on disk at this
                // moment.
                IsStartFlashEnabled = File.Exists(FlashHexFilePath);
            }
        }
    }
}
