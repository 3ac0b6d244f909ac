using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for Reflash.xaml; its view model (ReflashViewModel) is wired by Prism's ViewModelLocator.
	/// </summary>
	public partial class Reflash : UserControl
	{
		public Reflash()
		{
			InitializeComponent();
		}
	}
}
