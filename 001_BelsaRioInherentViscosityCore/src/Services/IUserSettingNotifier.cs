/*
 * Pairs a UserSettingChanged event with a method that takes the changed UserSetting.
 */
using BelsaRio.InherentViscosity.Core.Models;
using System;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IUserSettingNotifier
    {
        event EventHandler<UserSetting> UserSettingChanged;

        void OnUserSettingChanged(UserSetting userSetting);
    }
}
