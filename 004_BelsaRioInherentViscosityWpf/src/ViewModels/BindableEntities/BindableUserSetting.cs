/*
 * Wraps one user setting for binding, validating and saving its text value. Each set first checks
 * the value against a range chosen from the setting key, then updates the field. The change
 * callback saves only when Value has no errors and the text differs from the stored one or is
 * empty. TimeSpan-typed settings are converted from date-time text to a time-of-day string before
 * saving. Key, display name, type and option values are read straight from the wrapped setting.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Constants.Limits;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableUserSetting : BindableBaseWithValidation
    {
        public UserSetting UserSetting { get; set; }

        private readonly IUserSettingService userSettingService;

        private string val;
        public string Value
        {
            get { return val; }
            set
            {
                // Updates val and also sets error messages when applicable
                ValidateUserSettingValue(value);

                 // Validation runs before the field changes, so HasPropertyErrors in the callback
                 // sees this value's errors. Invalid text stays in the field but is not saved.
                 SetProperty(ref val, value, async () =>
                {
                    if (!HasPropertyErrors("Value"))
                    {
                        if (val != UserSetting.Value || string.IsNullOrEmpty(val))
                        {
                            if (Type == typeof(TimeSpan).ToString())
                            {
                                var isValid = DateTime.TryParse(val, out DateTime date);
                                // For example, under a culture that parses "2:30 PM", this gives
                                // "14:30:00", and text that does not parse is saved as null. val
                                // is assigned directly here, so no change notification is raised
                                // for the converted text.
                                val = isValid ? date.TimeOfDay.ToString() : null;
                            }

                            UserSetting.Value = val;
                            await userSettingService.UpdateUserSettingValue(UserSetting);
                        }
                    }
                });
            }
        }
        public string Key => UserSetting.Key;
        public string Name => UserSetting.DisplayName; // Display name is used for setting labels in the UI
        public bool HasOptionValues => UserSetting.HasOptionValues;
        public string Type => UserSetting.Type;
        public List<UserSettingOptionValue> UserSettingOptionValues => UserSetting.UserSettingOptionValues;

        /// <summary>
        /// This selection is held only in this wrapper; setting it neither changes nor saves the
        /// user setting.
        /// </summary>
        private UserSettingOptionValue selectedViscosityCalculationMethod;
        public UserSettingOptionValue SelectedViscosityCalculationMethod
        {
            get { return selectedViscosityCalculationMethod; }
            set { SetProperty(ref selectedViscosityCalculationMethod, value); }
        }

        public BindableUserSetting(UserSetting userSetting, IUserSettingService userSettingService)
        {
            UserSetting = userSetting;
            // The field is set directly, so construction runs no validation and saves nothing.
            val = userSetting.Value;

            this.userSettingService = userSettingService;
        }

        private void ValidateUserSettingValue(string value)
        {
            ClearErrors("Value");

            // Only three kinds of key are checked: the stirrer default motor speed key, keys
            // starting with "pumpspeed" in any letter case, and keys matching the pattern below.
            // All other keys accept any text, including empty text.
            if (Key == UserSettingKey.StirrerDefaultMotorSpeed.ToString())
            {
                int x;
                if (int.TryParse(value, out x))
                {
                    if (x < MotorSpeed.Min || x > MotorSpeed.Max)
                    {
                        AddError("Value", "Motor speed is outside of acceptable range.");                        
                    }
                }
                else
                {
                    AddError("Value", "Motor speed has to be an integer.");
                }
            }
            else if (Key.ToLower().StartsWith("pumpspeed"))
            {
                int x;
                if (int.TryParse(value, out x))
                {
                    if (x < SolventPumpSpeed.Min || x > SolventPumpSpeed.Max)
                    {
                        AddError("Value", "Pump speed is outside of acceptable range.");
                    }
                }
                else
                {
                    AddError("Value", "Pump speed has to be an integer.");
                }
            }
            else if (Regex.Matches(Key, "StirrerMotor.Offset").Count > 0)
            {
                int x;
                if (int.TryParse(value, out x))
                {
                    if (x < MotorSpeedOffset.Min || x > MotorSpeedOffset.Max)
                    {
                        AddError("Value", "Motor speed offset is outside of acceptable range.");
                    }
                }
                else
                {
                    AddError("Value", "Motor speed offset has to be an integer.");
                }
            }
        }
    }
}
