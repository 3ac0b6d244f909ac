using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for HistoricalData.xaml; its view model (HistoricalDataViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class HistoricalData : UserControl
	{
		public HistoricalData()
		{
			InitializeComponent();
		}
	}
}
