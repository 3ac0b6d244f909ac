using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for SampleQueue.xaml; its view model (SampleQueueViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class SampleQueue : UserControl
	{
		public SampleQueue()
		{
			InitializeComponent();
		}
	}
}
