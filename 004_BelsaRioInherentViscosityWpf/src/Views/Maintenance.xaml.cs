using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for Maintenance.xaml; its view model (MaintenanceViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class Maintenance : UserControl
	{
		public Maintenance()
		{
			InitializeComponent();
		}
	}
}
