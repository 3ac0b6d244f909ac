using System.ComponentModel;
using System.Windows;
using BelsaRio.InherentViscosity.Wpf.ViewModels;
using MahApps.Metro.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// The shell. Its view model (MainWindowViewModel, wired by Prism's ViewModelLocator) exposes
	/// Startup and Closing as commands; they are fired here from the window's events.
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		public MainWindow()
		{
			InitializeComponent();

			// The login dialog needs the window to be loaded before it can be shown.
			Loaded += OnLoaded;
			// Closing gets the event args so it can cancel the close and ask before quitting.
			Closing += OnClosing;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as MainWindowViewModel)?.Startup?.Execute();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			(DataContext as MainWindowViewModel)?.Closing?.Execute(e);
		}
	}
}
