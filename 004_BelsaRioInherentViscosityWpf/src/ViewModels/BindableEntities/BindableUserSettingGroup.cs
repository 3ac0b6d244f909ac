/*
 * Builds one bindable settings group from a stored group: its name, its visibility as the inverse
 * of the hidden flag, and a collection of setting wrappers. Restricted settings are left out
 * unless a user is logged in and is a superuser. The current user is read once, during
 * construction, so a later change of user does not refilter the group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using Prism.Mvvm;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableUserSettingGroup : BindableBase
    {
        private readonly IUserSettingService userSettingService;
        private readonly ICurrentUserProvider currentUserProvider;

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }
        private ObservableCollection<BindableUserSetting> userSettings;
        public ObservableCollection<BindableUserSetting> UserSettings
        {
            get { return userSettings; }
            set { SetProperty(ref userSettings, value); }
        }

        public BindableUserSettingGroup(UserSettingGroup userSettingGroup, IUserSettingService userSettingService, ICurrentUserProvider currentUserProvider)
        {
            this.currentUserProvider = currentUserProvider;
            this.userSettingService = userSettingService;

            Name = userSettingGroup.Name;
            IsVisible = !userSettingGroup.IsHidden;
            PopulateUserSettings(userSettingGroup.UserSettings);
        }

        private void PopulateUserSettings(IEnumerable<UserSetting> userSettings)
        {
            var loggedInUser = currentUserProvider.GetCurrentUser();

            // For example, a group with an unrestricted setting A and a restricted setting B shows
            // only A for an ordinary user or when no one is logged in, and shows both A and B for
            // a superuser.
            UserSettings = new ObservableCollection<BindableUserSetting>(userSettings.Where(x => !x.IsRestricted || (loggedInUser != null && loggedInUser.IsSuperuser)).Select(x => new BindableUserSetting(x, userSettingService)).ToList());
        }
    }
}
