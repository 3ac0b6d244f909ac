/*
 * Relays setting changes to subscribers: OnUserSettingChanged raises UserSettingChanged with this
 * notifier as sender, and does nothing when no handler is attached.
 */
using System;

using BelsaRio.InherentViscosity.Core.Services;

using CoreModels = BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
	public class UserSettingNotifier : IUserSettingNotifier
	{
		public event EventHandler<CoreModels.UserSetting> UserSettingChanged;

		public void OnUserSettingChanged(CoreModels.UserSetting userSetting)
		{
			this.UserSettingChanged?.Invoke(this, userSetting);
		}
	}
}
