using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for InstrumentPanel.xaml; its view model (InstrumentPanelViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class InstrumentPanel : UserControl
	{
		public InstrumentPanel()
		{
			InitializeComponent();
		}
	}
}
