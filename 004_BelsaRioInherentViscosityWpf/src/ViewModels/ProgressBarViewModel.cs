/*
 * Adds nothing to the base view model: it passes its three services up, gaining the user role
 * flags, and overrides neither hook, so loaded settings are ignored.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels {
    public class ProgressBarViewModel : BaseViewModel {
        public ProgressBarViewModel(
            IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier,
            ICurrentUserProvider currentUserProvider
        ) : base(currentUserProvider, userSettingNotifier, userSettingService) { }
    }
}
