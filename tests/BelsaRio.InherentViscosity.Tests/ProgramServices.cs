/*
 * Builds the object graph the tests call into. The constructor creates the long-lived pieces in
 * dependency order and keeps them in get-only properties, so every caller shares the same logging
 * service, notifier, ports, receivers, senders and hardware service. Every other service is an
 * expression-bodied property that constructs a new instance on each read. Those instances receive
 * the shared pieces and, where needed, fresh instances of further services.
 */
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Providers;
using BelsaRio.InherentViscosity.Infrastructure.Services;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The services wired as 004 App.RegisterTypes wires them: the ports, receivers, senders,
    /// current user, user service, logging, notifier, hardware service and analyzer are one
    /// instance each; every other service is a new instance per use. The serial ports are the
    /// ones given (a board stand-in) or the program's own SerialPort, never opened.
    /// </summary>
    public class ProgramServices
    {
        public ProgramServices(IMainSerialPort mainSerialPort = null, IStirrerSerialPort stirrerSerialPort = null)
        {
            // A port passed in is used as is; otherwise a new SerialPort is made. The same port
            // object then goes to both the receiver and the sender below.
            MainSerialPort = mainSerialPort ?? new SerialPort();
            StirrerSerialPort = stirrerSerialPort ?? new SerialPort();
            // Logging comes first because the user service, the receivers, the senders and every
            // per-use service take it.
            LoggingService = new LoggingService();
            UserSettingNotifier = new UserSettingNotifier();
            CurrentUserProvider = new CurrentUserProvider();
            UserService = new UserService(CurrentUserProvider, LoggingService);
            MainDataReceiver = new DataReceiver<IMainSerialPort>(LoggingService, MainSerialPort);
            StirrerDataReceiver = new DataReceiver<IStirrerSerialPort>(LoggingService, StirrerSerialPort);
            // Reading UserSettingService and EmbeddedCommandService here builds new instances from
            // LoggingService and UserSettingNotifier, so those two must be assigned first; if they
            // were assigned below this line, null would be passed in.
            MainDataSender = new DataSender<IMainSerialPort, IMainDataReceiver>(MainSerialPort, MainDataReceiver, LoggingService, UserSettingService, EmbeddedCommandService);
            StirrerDataSender = new DataSender<IStirrerSerialPort, IStirrerDataReceiver>(StirrerSerialPort, StirrerDataReceiver, LoggingService, UserSettingService, EmbeddedCommandService);
            // The hardware service takes both receivers and both senders, so it follows them. It
            // is given its own new AutoSamplerVialPositionService.
            HardwareService = new HardwareService(CurrentUserProvider, MainDataReceiver, StirrerDataReceiver, MainDataSender, StirrerDataSender, UserSettingService, UserSettingNotifier, LoggingService, AutoSamplerVialPositionService);
            ReflashService = new ReflashService(UserSettingService, HardwareService, LoggingService);
            // The analyzer is built last because it takes the hardware service and the receivers
            // and senders. Each service argument read from a property here is a fresh instance.
            InherentViscosityAnalyzer = new InherentViscosityAnalyzer(HardwareService, SampleService, InjectionService, MeasurementService, UserSettingService, LoggingService, UserSettingNotifier,
                DbToCsvService, SystemTestService, MainDataReceiver, MainDataSender, StirrerDataReceiver, StirrerDataSender, LinearityStatisticService, EmbeddedCommandMethodService);
        }

        public IMainSerialPort MainSerialPort { get; }
        public IStirrerSerialPort StirrerSerialPort { get; }
        public IMainDataReceiver MainDataReceiver { get; }
        public IStirrerDataReceiver StirrerDataReceiver { get; }
        public IMainDataSender MainDataSender { get; }
        public IStirrerDataSender StirrerDataSender { get; }
        public ICurrentUserProvider CurrentUserProvider { get; }
        public IUserService UserService { get; }
        public IReflashService ReflashService { get; }
        public ILoggingService LoggingService { get; }
        public IUserSettingNotifier UserSettingNotifier { get; }
        public IHardwareService HardwareService { get; }
        public IInherentViscosityAnalyzer InherentViscosityAnalyzer { get; }

        /// <summary>
        /// Each read constructs a new object, so two reads give two distinct instances that both
        /// hold the same shared logging service.
        /// </summary>
        public IExportImportService ExportImportService => new ExportImportService(LoggingService);
        public ISampleService SampleService => new SampleService(LoggingService, UserSettingService, UserSettingNotifier);
        public IEmbeddedCommandService EmbeddedCommandService => new EmbeddedCommandService(LoggingService);
        public IEmbeddedCommandMethodService EmbeddedCommandMethodService => new EmbeddedCommandMethodService(LoggingService, UserSettingService);
        public IEmbeddedCommandStepService EmbeddedCommandStepService => new EmbeddedCommandStepService(LoggingService);
        public IEmbeddedCommandParameterService EmbeddedCommandParameterService => new EmbeddedCommandParameterService(LoggingService);
        public IEmbeddedCommandStepParameterValueService EmbeddedCommandStepParameterValueService => new EmbeddedCommandStepParameterValueService(LoggingService);
        public IMeasurementService MeasurementService => new MeasurementService(LoggingService);
        public IInjectionService InjectionService => new InjectionService(LoggingService);
        public IUserSettingGroupService UserSettingGroupService => new UserSettingGroupService(LoggingService);
        /// <summary>
        /// Each user setting service gets its own new SolventService, along with the shared logging
        /// service and notifier.
        /// </summary>
        public IUserSettingService UserSettingService => new UserSettingService(SolventService, LoggingService, UserSettingNotifier);
        /// <summary>
        /// One read builds a chain of new objects: the CSV service, a measurement service, a user
        /// setting service and that service's own SolventService.
        /// </summary>
        public IDbToCsvService DbToCsvService => new DbToCsvService(MeasurementService, UserSettingService, LoggingService);
        public IAutoSamplerVialPositionService AutoSamplerVialPositionService => new AutoSamplerVialPositionService(LoggingService);
        public ISystemTestService SystemTestService => new SystemTestService(LoggingService);
        public ISolventService SolventService => new SolventService(LoggingService);
        public ILinearityStatisticService LinearityStatisticService => new LinearityStatisticService(LoggingService);
    }
}
