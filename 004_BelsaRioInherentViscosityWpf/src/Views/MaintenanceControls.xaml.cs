using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for MaintenanceControls.xaml; its view model (MaintenanceControlsViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class MaintenanceControls : UserControl
	{
		public MaintenanceControls()
		{
			InitializeComponent();
		}
	}
}
