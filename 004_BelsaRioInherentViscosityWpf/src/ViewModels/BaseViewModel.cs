/*
 * Gives view models a shared base that tracks the signed-in user's role flags and feeds user
 * settings to derived classes. The constructor stores the three services, attaches handlers to the
 * setting notifier and the user provider, then starts loading all stored settings. Both the
 * initial load and later change notifications pass through the virtual SetLocalUserSettingValue.
 * User changes update the three bindable flags before calling the virtual OnCurrentUserChanged, so
 * derived classes only need to override those two hooks.
 */
using System.Linq;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels {
    public abstract class BaseViewModel : BindableBaseWithValidation {
        private readonly IUserSettingNotifier userSettingNotifier;
        private readonly IUserSettingService userSettingService;
        private readonly ICurrentUserProvider currentUserProvider;
        private bool isUserLoggedIn;
        private bool isAdvancedUser;
        private bool isSuperuser;

        public bool IsUserLoggedIn {
            get { return isUserLoggedIn; }
            set { SetProperty(ref isUserLoggedIn, value); }
        }

        public bool IsAdvancedUser {
            get { return isAdvancedUser; }
            set { SetProperty(ref isAdvancedUser, value); }
        }

        public bool IsSuperuser {
            get { return isSuperuser; }
            set { SetProperty(ref isSuperuser, value); }
        }

        public BaseViewModel(
            ICurrentUserProvider currentUserProvider,
            IUserSettingNotifier userSettingNotifier,
            IUserSettingService userSettingService) {
            this.userSettingService = userSettingService;
            this.userSettingNotifier = userSettingNotifier;
            this.currentUserProvider = currentUserProvider;

            // The settings load is async void and isn't awaited, so the constructor returns before
            // it finishes; if the service completes synchronously, the derived override can run
            // before the derived constructor body has run.
            SetupEvents();
            PopulateUserSettings();
        }

        private void SetupEvents() {
            // Detaching first is a no-op when nothing is attached, and it keeps each handler
            // attached only once per instance.
            userSettingNotifier.UserSettingChanged -= UserSettingNotifier_UserSettingChanged;
            userSettingNotifier.UserSettingChanged += UserSettingNotifier_UserSettingChanged;
            currentUserProvider.UserChange -= CurrentUserProvider_UserChange;
            currentUserProvider.UserChange += CurrentUserProvider_UserChange;
        }

        private void CurrentUserProvider_UserChange(object sender, User user) {
            // A null user clears all three flags; otherwise the two role flags copy the user's own
            // values.
            IsUserLoggedIn = user != null;
            IsAdvancedUser = user?.IsAdvancedUser ?? false;
            IsSuperuser = user?.IsSuperuser ?? false;
            OnCurrentUserChanged();
        }

        private void UserSettingNotifier_UserSettingChanged(object sender, UserSetting e) {
            // Passes the first option whose Value equals the new value, or null when none matches.
            SetLocalUserSettingValue(e.Key, e.Value, e.HasOptionValues, e.UserSettingOptionValues.Where(y => y.Value == e.Value).FirstOrDefault());
        }

        private async void PopulateUserSettings() {
            (await userSettingService.GetUserSettings()).ForEach(x => {
                UserSettingOptionValue userSettingOptionValue = null;
                if (x.HasOptionValues) {
                    userSettingOptionValue = x.UserSettingOptionValues.Where(y => y.Value == x.Value).FirstOrDefault();
                }
                SetLocalUserSettingValue(x.Key, x.Value, x.HasOptionValues, userSettingOptionValue);
            });
        }

        public virtual void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue) {
        }

        public virtual void OnCurrentUserChanged() {
        }
    }
}
