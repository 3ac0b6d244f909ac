using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for SamplePrep.xaml; its view model (SamplePrepViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class SamplePrep : UserControl
	{
		public SamplePrep()
		{
			InitializeComponent();
		}
	}
}
