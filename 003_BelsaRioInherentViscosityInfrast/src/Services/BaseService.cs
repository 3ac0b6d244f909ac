/*
 * Passes stored user settings on to the embedded devices. When the main or stirrer sender raises
 * ConnectedAndVerified and the AutoRunPostConnectSteps app setting parses as true, every setting
 * for that device type goes to SetLocalUserSettingValue. A later change raised by the notifier
 * goes there the same way. SetLocalUserSettingValue is empty here, so only an override in a
 * subclass makes the values reach a device. The constructor attaches the handlers, so events are
 * handled from construction on.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class BaseService
    {
        private readonly IUserSettingService userSettingService;
        private readonly IUserSettingNotifier userSettingNotifier;
        private readonly IMainDataSender mainDataSender;
        private readonly IStirrerDataSender stirrerDataSender;

        public BaseService(
            IMainDataSender mainDataSender,
            IStirrerDataSender stirrerDataSender,
            IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier)
        {
            this.userSettingService = userSettingService;
            this.userSettingNotifier = userSettingNotifier;
            this.mainDataSender = mainDataSender;
            this.stirrerDataSender = stirrerDataSender;
            SetupEvents();
        }

        private void SetupEvents()
        {
            // Removing each handler before adding it keeps it attached once, even if SetupEvents
            // runs again on the same instance.
            userSettingNotifier.UserSettingChanged -= UserSettingNotifier_UserSettingChanged;
            userSettingNotifier.UserSettingChanged += UserSettingNotifier_UserSettingChanged;
            mainDataSender.ConnectedAndVerified -= MainDataSender_ConnectedAndVerified;
            mainDataSender.ConnectedAndVerified += MainDataSender_ConnectedAndVerified;
            stirrerDataSender.ConnectedAndVerified -= StirrerDataSender_ConnectedAndVerified;
            stirrerDataSender.ConnectedAndVerified += StirrerDataSender_ConnectedAndVerified;
        }

        private protected void StirrerDataSender_ConnectedAndVerified(object sender, EventArgs e)
        {
            // A missing or unparsable setting makes TryParse fail, so the steps run only when the
            // value parses as true, for example "True" or "true".
            if (bool.TryParse(ConfigurationManager.AppSettings["AutoRunPostConnectSteps"], out bool autoRunStuff)
                && autoRunStuff)
            {
                InitializeEmbeddedDevice(DeviceType.Stirrer);
            }
        }

        private protected void MainDataSender_ConnectedAndVerified(object sender, EventArgs e)
        {
            if (bool.TryParse(ConfigurationManager.AppSettings["AutoRunPostConnectSteps"], out bool autoRunStuff)
                && autoRunStuff)
            {
                InitializeEmbeddedDevice(DeviceType.Main);
            }
        }

        private void UserSettingNotifier_UserSettingChanged(object sender, UserSetting e)
        {
            // Unlike InitializeEmbeddedDevice, the matching option is looked up even when
            // HasOptionValues is false; it is null when no option's Value equals the new value.
            SetLocalUserSettingValue(
                key: e.Key,
                value: e.Value,
                hasOptionValues: e.HasOptionValues,
                optionValue: e.UserSettingOptionValues.Where(y => y.Value == e.Value).FirstOrDefault());
        }

        /// <summary>
        /// Being async void, this runs without being awaited by the event handlers that start it.
        /// </summary>
        private protected async void InitializeEmbeddedDevice(DeviceType deviceType)
        {
            (await userSettingService.GetUserSettings()).Where(x => x.DeviceType == (int)deviceType).ToList().ForEach(x =>
            {
                UserSettingOptionValue optionValue = null;
                if (x.HasOptionValues)
                {
                    // Picks the option whose Value equals the stored value, or null if none
                    // matches.
                    optionValue = x.UserSettingOptionValues.Where(y => y.Value == x.Value).FirstOrDefault();
                }
                SetLocalUserSettingValue(
                    key: x.Key,
                    value: x.Value,
                    hasOptionValues: x.HasOptionValues,
                    optionValue: optionValue);
                Task.Delay(50);
            });
        }

        /// <summary>
        /// Receives the key, the raw value and, for option settings, the matching option, which can
        /// be null.
        /// </summary>
        public virtual void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {

        }
    }
}
