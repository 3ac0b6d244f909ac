using System.Windows;
using System.Windows.Controls;
using BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for MethodBuilder.xaml; its view model (MethodBuilderViewModel) is wired by
	/// Prism's ViewModelLocator.
	/// </summary>
	public partial class MethodBuilder : UserControl
	{
		public MethodBuilder()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A typed parameter value is saved (or reverted when invalid) when its box loses focus, by
		/// the parameter value's ValueTextBoxLostFocus command.
		/// </summary>
		private void ParameterValue_LostFocus(object sender, RoutedEventArgs e)
		{
			var parameterValue = (sender as FrameworkElement)?.DataContext as BindableEmbeddedCommandStepParameterValue;
			parameterValue?.ValueTextBoxLostFocus?.Execute();
		}
	}
}
