using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for UserSettings.xaml; its view model (UserSettingsViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class UserSettings : UserControl
	{
		public UserSettings()
		{
			InitializeComponent();
		}
	}
}
