/*
 * Bootstraps the WPF app on Prism with the DryIoc container: it registers services, builds the
 * shell window and manages the lifetime of the serial-connected devices. Global exception handlers
 * are installed before Prism's own startup runs, so failures during registration, shell creation
 * or device connection are logged. After initialisation, older running copies of the executable
 * are killed and every device is connected. On normal exit and on any unhandled exception, devices
 * are disconnected; if that throws, both serial ports are closed directly and the log is flushed.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Providers;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using BelsaRio.InherentViscosity.Wpf.Views;
using MahApps.Metro.Controls.Dialogs;
using Prism.DryIoc;
using Prism.Ioc;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace BelsaRio.InherentViscosity.Wpf
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : PrismApplication
	{
		/// <summary>
		/// Runs before MainWindow is resolved, so the data folders exist before any view model or
		/// service asks for them. Create on the root comes first because the database folder lives
		/// inside it.
		/// </summary>
		protected override Window CreateShell()
		{
			// Directory check-exists-create
			var directoryInfo = new DirectoryInfo("C:\\TelvoDex");
			if (!directoryInfo.Exists)
			{
				directoryInfo.Create();
			}

			// Database directory hidden
			var databaseDirectory = new DirectoryInfo("C:\\TelvoDex\\Database");
			if (!databaseDirectory.Exists)
			{
				databaseDirectory.Create();
			}
			// Assigned on every launch, not just on creation, and it replaces any other attributes
			// the folder had.
			databaseDirectory.Attributes = FileAttributes.Hidden | FileAttributes.Directory;


			// Shell window
			return Container.Resolve<MainWindow>();
		}

		/// <summary>
		/// Register gives a new instance per resolve, while RegisterSingleton shares one instance
		/// for the app's lifetime.
		/// </summary>
		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			// DB Service
			containerRegistry.Register<IExportImportService, ExportImportService>();
			containerRegistry.Register<ISampleService, SampleService>();
			containerRegistry.Register<IEmbeddedCommandService, EmbeddedCommandService>();
			containerRegistry.Register<IEmbeddedCommandMethodService, EmbeddedCommandMethodService>();
			containerRegistry.Register<IEmbeddedCommandStepService, EmbeddedCommandStepService>();
			containerRegistry.Register<IEmbeddedCommandParameterService, EmbeddedCommandParameterService>();
			containerRegistry.Register<IEmbeddedCommandStepParameterValueService, EmbeddedCommandStepParameterValueService>();
			containerRegistry.Register<IMeasurementService, MeasurementService>();
			containerRegistry.Register<IInjectionService, InjectionService>();
			containerRegistry.Register<ISampleService, SampleService>();
			containerRegistry.Register<IUserSettingGroupService, UserSettingGroupService>();
			containerRegistry.Register<IUserSettingService, UserSettingService>();
			containerRegistry.Register<IDbToCsvService, DbToCsvService>();
			containerRegistry.Register<IAutoSamplerVialPositionService, AutoSamplerVialPositionService>();
            containerRegistry.Register<ISystemTestService, SystemTestService>();
			containerRegistry.Register<IDialogCoordinator, DialogCoordinator>();
            containerRegistry.Register<ISolventService, SolventService>();
            containerRegistry.Register<ILinearityStatisticService, LinearityStatisticService>();


			// Service 
			containerRegistry.RegisterSingleton<IMainSerialPort, SerialPort>();
			containerRegistry.RegisterSingleton<IStirrerSerialPort, SerialPort>();

			containerRegistry.RegisterSingleton<IMainDataReceiver, DataReceiver<IMainSerialPort>>();
			containerRegistry.RegisterSingleton<IStirrerDataReceiver, DataReceiver<IStirrerSerialPort>>();

			// A sender takes both its port and the receiver for that port, so main and stirrer
			// traffic never share a channel.
			containerRegistry.RegisterSingleton<IMainDataSender, DataSender<IMainSerialPort, IMainDataReceiver>>();
			containerRegistry.RegisterSingleton<IStirrerDataSender, DataSender<IStirrerSerialPort, IStirrerDataReceiver>>();

			containerRegistry.RegisterSingleton<ICurrentUserProvider, CurrentUserProvider>();
			containerRegistry.RegisterSingleton<IUserService, UserService>();
			containerRegistry.RegisterSingleton<IReflashService, ReflashService>();
			containerRegistry.RegisterSingleton<ILoggingService, LoggingService>();

			containerRegistry.RegisterSingleton<IUserSettingNotifier, UserSettingNotifier>();

			containerRegistry.RegisterSingleton<IHardwareService, HardwareService>();

			containerRegistry.RegisterSingleton<IInherentViscosityAnalyzer, InherentViscosityAnalyzer>();
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Ensure no other previous instances of this program is running.
			var assembly = Assembly.GetExecutingAssembly().GetName();
			var thisAppName = assembly.Name;
			// Copies with the same process name are sorted newest first and the first is skipped,
			// so only the most recent launch survives. For example, with starts at 09:00 and
			// 09:05, the 09:00 process is killed.
			Process.GetProcessesByName(thisAppName).OrderByDescending(x => x.StartTime).Skip(1).ToList().ForEach(x => x.Kill());

			// Device connections
			var loggingService = Container.Resolve<ILoggingService>();
			loggingService.LogInfo("App started.");
			loggingService.LogInfo("Connecting embedded devices.");

			var hardwareService = Container.Resolve<IHardwareService>();
			// Runs after base.OnInitialized, by which point the container and the shell already
			// exist.
			hardwareService.Connect(DeviceType.All);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			var loggingService = Container.Resolve<ILoggingService>();
			var hardwareService = Container.Resolve<IHardwareService>();
			var mainDataSender = Container.Resolve<IMainDataSender>();
			var stirrerDataSender = Container.Resolve<IStirrerDataSender>();

			loggingService.LogInfo("App exiting.");

			try
			{
				// Wait blocks until disconnection ends, so the app does not exit while it is still
				// in progress. A failure surfaces here as an exception.
				hardwareService.Disconnect(DeviceType.All).Wait();
			}
			catch (Exception exception)
			{
				loggingService.LogInfo("Exception on app exit.");
				loggingService.LogInfo("Attempting to close ports.");
				// This fallback bypasses the hardware service and closes both ports through their
				// senders.
				mainDataSender.ClosePort();
				stirrerDataSender.ClosePort();
				loggingService.LogInfo("Ports closed.");

				loggingService.LogError(exception);
			}
			finally
			{
				loggingService.LogInfo("App exited.");
				// Flushed last so the exit entries are written before the process ends.
				loggingService.Flush();
			}

			base.OnExit(e);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
            // Hooked before base.OnStartup because Prism's initialisation runs inside it.
            SetupExceptionHandling();

            base.OnStartup(e);
		}

		private void SetupExceptionHandling()
		{
			// https://stackoverflow.com/questions/793100/globally-catch-exceptions-in-a-wpf-application/1472562#1472562
			AppDomain.CurrentDomain.UnhandledException += (object s, UnhandledExceptionEventArgs e) => LogUnhandledException((Exception)e.ExceptionObject, "UnhandledException");
			DispatcherUnhandledException += (object s, DispatcherUnhandledExceptionEventArgs e) =>
			{
				LogUnhandledException(e.Exception, "DispatcherUnhandledException");
				// Marking it handled keeps the app running after an error on the UI thread.
				e.Handled = true;
			};
			TaskScheduler.UnobservedTaskException += (object s, UnobservedTaskExceptionEventArgs e) =>
			{
				LogUnhandledException(e.Exception, "UnobservedTaskException");
				// Marking it observed stops the task exception from escalating further.
				e.SetObserved();
			};
		}

		/// <summary>
		/// Shared by all three handlers. It makes the same disconnect attempt as OnExit, with the
		/// same port-closing fallback, and always logs the original exception last.
		/// </summary>
		private void LogUnhandledException(Exception exception, string source)
		{
			var loggingService = Container.Resolve<ILoggingService>();
			var hardwareService = Container.Resolve<IHardwareService>();
			var mainDataSender = Container.Resolve<IMainDataSender>();
			var stirrerDataSender = Container.Resolve<IStirrerDataSender>();

			var assembly = Assembly.GetExecutingAssembly().GetName();
			var thisAppName = assembly.Name;

			var version = AnalyzerUtils.GetAppVersion();
			var message = $"Unhandled exception in {thisAppName} {version} -- {source}. Disconnecting boards.";
			loggingService.LogError(message);
			try
			{
				hardwareService.Disconnect(DeviceType.All).Wait();
			}
			catch (Exception disconnectException)
			{
				loggingService.LogInfo("Attempting to close ports.");
				mainDataSender.ClosePort();
				stirrerDataSender.ClosePort();
				loggingService.LogInfo("Ports closed.");

				loggingService.LogError(disconnectException);
			}
			finally
			{
				loggingService.LogError(exception);
				loggingService.Flush();
			}
		}
	}
}
