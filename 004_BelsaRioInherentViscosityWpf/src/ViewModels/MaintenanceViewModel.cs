/*
 * Collects text from two hardware message receivers and from the logging service's debug messages
 * into one Messages string for display, keeping it to roughly 500 lines by dropping the oldest
 * line before each append. Hardware messages marked as trace are shown only while the LogLevel
 * user setting is Trace, but every hardware message is still passed to the logging service. A
 * ClearMessagesSelected event empties the text, and changing Password resets PasswordTextBlock.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class MaintenanceViewModel : BaseViewModel
    {
        #region Properties
        public DelegateCommand EnterMaintenanceMode { get; set; }
        private string password;
        private string messages = "";
        public string Messages
        {
            get { return messages; }
            set { SetProperty(ref messages, value); }
        }
        /// <summary>
        /// Starts at Info, so trace messages stay hidden until a LogLevel setting arrives.
        /// </summary>
        private LogLevel logLevel = LogLevel.Info;
        public string Password { 
            get => password;
            set 
            { 
                // Prism runs this callback only when the new value differs, so retyping the same
                // password leaves PasswordTextBlock as it is.
                SetProperty(ref password, value, () => 
                {
                    PasswordTextBlock = "";
                }); 
            }
        }
        private string passwordTextBlock;
        public string PasswordTextBlock
        {
            get { return passwordTextBlock; }
            set { SetProperty(ref passwordTextBlock, value); }
        }

        #endregion

        #region Kernel Injection
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IStirrerDataReceiver stirrerDataReceiver;
        private readonly IEventAggregator eventAggregator;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly ILoggingService loggingService;

        public MaintenanceViewModel(
            IMainDataReceiver mainDataReceiver,
            IStirrerDataReceiver stirrerDataReceiver,
            IEventAggregator eventAggregator,
            IUserSettingNotifier userSettingNotifier,
            IUserSettingService userSettingService,
            IInherentViscosityAnalyzer inherentViscosityAnalyzer,
            ILoggingService loggingService,
            ICurrentUserProvider currentUserProvider)
            :base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.mainDataReceiver = mainDataReceiver;
            this.stirrerDataReceiver = stirrerDataReceiver;
            this.eventAggregator = eventAggregator;
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.loggingService = loggingService;

            SetupDataReceiver();
            SetupCommandDelegates();
            SetupEvents();
        }

        #endregion

        private void SetupEvents()
        {
            eventAggregator.GetEvent<ClearMessagesSelected>().Subscribe(() => { OnClearMessages(); }, ThreadOption.UIThread);
            // Removing before adding keeps this instance subscribed at most once.
            loggingService.SendDebugMessage -= LoggingService_SendDebugMessage;
            loggingService.SendDebugMessage += LoggingService_SendDebugMessage;
        }

        /// <summary>
        /// Debug text is appended without log-level filtering and is not passed back to the logging
        /// service.
        /// </summary>
        private void LoggingService_SendDebugMessage(object sender, string e)
        {
            // Trim works on the backing field without notification; the Messages assignment below
            // raises the change once with the final text.
            MatchCollection matches = Regex.Matches(messages, "\r\n");
            if (matches.Count > 500)
            {
                // Cuts up to and including the first separator. For example, with 501 separators
                // one line goes, leaving 500, and the append brings it back to 501, so the text
                // holds about 502 lines at most.
                int newLineIndex = messages.IndexOf("\r\n");
                messages = messages.Remove(0, newLineIndex + 2);
            }
            Messages = Messages + "\r\n" + e;
        }

        private void SetupCommandDelegates()
        {
         
        }

        private void SetupDataReceiver()
        {
            // One handler serves both the main and the stirrer receiver, so their messages
            // interleave in arrival order.
            mainDataReceiver.MessageReceived    -= DataReceiver_MessageReceived;
            mainDataReceiver.MessageReceived    += DataReceiver_MessageReceived;
            stirrerDataReceiver.MessageReceived -= DataReceiver_MessageReceived;
            stirrerDataReceiver.MessageReceived += DataReceiver_MessageReceived;
        }

        private void DataReceiver_MessageReceived(object sender, HardwareMessageReceivedEventArgs e)
        {
            // Limit messages to 500 lines
            MatchCollection matches = Regex.Matches(messages, "\r\n");
            if (matches.Count > 500)
            {
                int newLineIndex = messages.IndexOf("\r\n");
                messages = messages.Remove(0, newLineIndex + 2);
            }

            // Trace messages are shown only when the log level is Trace; every other message is
            // always shown.
            if (logLevel == LogLevel.Trace || !e.HardwareMessage.IsTraceMessage)
            {
                // Starting from an empty string, the first append leaves an empty leading line,
                // which is also the first line trimmed later.
                Messages = Messages + Environment.NewLine + e.HardwareMessage.LongMessageString;
            }

            // Logging happens whether or not the message was shown, so trace messages hidden by
            // the log level still reach the logging service.
            loggingService.Log(e.HardwareMessage);

        }

        private void OnClearMessages()
        {
            Messages = string.Empty;
        }

        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            UserSettingKey userSettingKey;
            // Only the LogLevel key is acted on; unknown keys, other settings and unparsable
            // option values leave logLevel unchanged.
            if (Enum.TryParse<UserSettingKey>(key, out userSettingKey))
            {
                if (userSettingKey == UserSettingKey.LogLevel)
                {
                    LogLevel newLogLevel;
                    if (Enum.TryParse<LogLevel>(optionValue.Value, out newLogLevel))
                    {
                        logLevel = newLogLevel;
                    }
                }
            }
        }
    }
}
