// Stand-in for Prism (Prism.Wpf/Prism.DryIoc) so the WPF app compiles where the real package can't be had; only the members the app uses.
// Start-up follows Prism's order: OnStartup makes the container (with IEventAggregator as an
// EventAggregator singleton), calls RegisterTypes, then CreateShell, makes the shell MainWindow
// (auto-wiring its view model unless the view says otherwise or already has a DataContext), and
// calls OnInitialized, whose base shows the shell.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        private IContainerExtension containerExtension;

        public IContainerProvider Container => containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        protected virtual void Initialize()
        {
            containerExtension = CreateContainerExtension();
            containerExtension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));

            ViewModelLocationProvider.SetDefaultViewModelFactory(type => containerExtension.Resolve(type));

            RegisterTypes(containerExtension);

            var shell = CreateShell();
            if (shell != null)
            {
                if (shell.DataContext == null && ViewModelLocator.GetAutoWireViewModel(shell) == null)
                {
                    ViewModelLocator.SetAutoWireViewModel(shell, true);
                }

                MainWindow = shell;
            }

            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension()
        {
            return new DryIocContainerExtension();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
