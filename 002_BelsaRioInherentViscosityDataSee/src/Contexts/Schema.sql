-- The tables DataContext maps to. DataInitializer runs this once, on a database with no tables.
-- Rows below a parent go with it (ON DELETE CASCADE); the connection string sets Foreign Keys=True.
-- DateTime columns hold ISO8601 text, as System.Data.SQLite writes it.

CREATE TABLE AutoSamplerPosition (
    Id INTEGER PRIMARY KEY,
    Position INTEGER NOT NULL,
    X INTEGER NOT NULL,
    Y INTEGER NOT NULL
);

CREATE TABLE EmbeddedCommand (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Data INTEGER NOT NULL,
    DeviceType INTEGER NOT NULL,
    IsPriorityCmd INTEGER NOT NULL,
    IsImmediateCmd INTEGER NOT NULL,
    ErrorMessage TEXT
);

CREATE TABLE EmbeddedCommandParameter (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Type TEXT,
    HasOptionValues INTEGER NOT NULL,
    EmbeddedCommandId INTEGER NOT NULL REFERENCES EmbeddedCommand (Id) ON DELETE CASCADE
);

CREATE TABLE EmbeddedCommandParameterOptionValue (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Value TEXT,
    EmbeddedCommandParameterId INTEGER NOT NULL REFERENCES EmbeddedCommandParameter (Id) ON DELETE CASCADE
);

CREATE TABLE EmbeddedCommandMethod (
    Id INTEGER PRIMARY KEY,
    Name TEXT
);

CREATE TABLE EmbeddedCommandStep (
    Id INTEGER PRIMARY KEY,
    SequenceValue INTEGER NOT NULL,
    ShouldWaitForCompletion INTEGER NOT NULL,
    EmbeddedCommandId INTEGER REFERENCES EmbeddedCommand (Id) ON DELETE CASCADE,
    EmbeddedCommandMethodId INTEGER NOT NULL REFERENCES EmbeddedCommandMethod (Id) ON DELETE CASCADE
);

CREATE TABLE EmbeddedCommandStepParameterValue (
    Id INTEGER PRIMARY KEY,
    Value TEXT,
    EmbeddedCommandStepId INTEGER NOT NULL REFERENCES EmbeddedCommandStep (Id) ON DELETE CASCADE,
    EmbeddedCommandParameterId INTEGER NOT NULL REFERENCES EmbeddedCommandParameter (Id) ON DELETE CASCADE
);

CREATE TABLE SampleStatus (
    Id INTEGER PRIMARY KEY,
    Name TEXT
);

CREATE TABLE SampleStatistic (
    Id INTEGER PRIMARY KEY,
    SampleId INTEGER NOT NULL,
    AverageBaseline REAL NOT NULL,
    AverageBaseline2 REAL,
    AveragePlateau1 REAL NOT NULL,
    AveragePlateau2 REAL NOT NULL,
    RelativeViscosity1 REAL NOT NULL,
    RelativeViscosity2 REAL NOT NULL,
    InherentViscosity1 REAL NOT NULL,
    InherentViscosity2 REAL NOT NULL,
    IntrinsicViscosity1 REAL NOT NULL,
    IntrinsicViscosity2 REAL NOT NULL,
    AverageP2AtPlateau1 REAL NOT NULL,
    AverageP2AtPlateau2 REAL NOT NULL,
    P2AtPlateau1ExceededMaxTransducer INTEGER NOT NULL,
    P2AtPlateau2ExceededMaxTransducer INTEGER NOT NULL,
    ConcentrationAtAnalysis REAL NOT NULL,
    DensityAt25C REAL,
    TemperatureCoefficient REAL,
    SolventName TEXT,
    IvOutputGain REAL NOT NULL,
    IvOutputOffset REAL NOT NULL
);

CREATE TABLE Sample (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Concentration REAL NOT NULL,
    ActualConcentration REAL,
    SequenceValue INTEGER NOT NULL,
    QueuedTime DATETIME NOT NULL,
    Archived INTEGER NOT NULL,
    PercentSolids REAL,
    Volume REAL,
    Weight REAL,
    CalculatedWeight REAL,
    AmbientTemperature REAL,
    OvenTemperature REAL,
    DissolutionStartTime DATETIME,
    PrepCompletionTime DATETIME,
    TimeSampleAnalyzed DATETIME,
    AveragingUsedForDisplay INTEGER,
    WashSampleType INTEGER,
    SampleStatusId INTEGER NOT NULL REFERENCES SampleStatus (Id),
    AutoSamplerPositionId INTEGER REFERENCES AutoSamplerPosition (Id) ON DELETE SET NULL,
    SampleStatisticId INTEGER REFERENCES SampleStatistic (Id) ON DELETE SET NULL
);

CREATE TABLE Injection (
    Id INTEGER PRIMARY KEY,
    SampleId INTEGER NOT NULL REFERENCES Sample (Id) ON DELETE CASCADE,
    Name TEXT,
    DateTime DATETIME NOT NULL,
    User TEXT,
    InjectionNumber INTEGER NOT NULL
);

CREATE TABLE Measurement (
    Id INTEGER PRIMARY KEY,
    InjectionId INTEGER NOT NULL REFERENCES Injection (Id) ON DELETE CASCADE,
    "Order" INTEGER NOT NULL,
    P1 REAL NOT NULL,
    P2 REAL NOT NULL,
    P1AdcCounts INTEGER NOT NULL,
    P2AdcCounts INTEGER NOT NULL
);

CREATE TABLE LinearitySet (
    Id INTEGER PRIMARY KEY,
    Date DATETIME NOT NULL,
    HasPassed INTEGER NOT NULL,
    P1Mean REAL NOT NULL,
    P2Mean REAL NOT NULL,
    RatioMean REAL NOT NULL,
    PercentDiffMinMeanToBaseline REAL NOT NULL,
    PercentDiffMaxMeanToBaseline REAL NOT NULL,
    PercentDiffRatioMinMax REAL NOT NULL
);

CREATE TABLE LinearityStatistic (
    Id INTEGER PRIMARY KEY,
    Date DATETIME NOT NULL,
    HasPassed INTEGER NOT NULL,
    P1Gain REAL NOT NULL,
    P1Offset REAL NOT NULL,
    P2Gain REAL NOT NULL,
    P2Offset REAL NOT NULL,
    PassCriteriaPercentDiffRatioMinMax REAL NOT NULL,
    PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow REAL NOT NULL,
    Speed1Id INTEGER REFERENCES LinearitySet (Id) ON DELETE SET NULL,
    Speed2Id INTEGER REFERENCES LinearitySet (Id) ON DELETE SET NULL,
    Speed3Id INTEGER REFERENCES LinearitySet (Id) ON DELETE SET NULL,
    Speed4Id INTEGER REFERENCES LinearitySet (Id) ON DELETE SET NULL,
    Speed5Id INTEGER REFERENCES LinearitySet (Id) ON DELETE SET NULL
);

CREATE TABLE Solvent (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    DensityAt25C REAL NOT NULL,
    TemperatureCoefficient REAL NOT NULL
);

CREATE TABLE SystemTest (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    HasPassed INTEGER NOT NULL,
    LastRan DATETIME NOT NULL,
    Count INTEGER NOT NULL
);

CREATE TABLE User (
    Id INTEGER PRIMARY KEY,
    UserName TEXT,
    Password TEXT,
    Role TEXT,
    IsActive INTEGER NOT NULL
);

CREATE TABLE UserSettingGroup (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    IsHidden INTEGER NOT NULL
);

CREATE TABLE UserSetting (
    Id INTEGER PRIMARY KEY,
    "Key" TEXT,
    Value TEXT,
    DisplayName TEXT,
    Type TEXT,
    HasOptionValues INTEGER NOT NULL,
    IsRestricted INTEGER NOT NULL,
    IsHidden INTEGER NOT NULL,
    DeviceType INTEGER NOT NULL,
    UserSettingGroupId INTEGER NOT NULL REFERENCES UserSettingGroup (Id) ON DELETE CASCADE
);

CREATE TABLE UserSettingOptionValue (
    Id INTEGER PRIMARY KEY,
    "Key" TEXT,
    Value TEXT,
    UserSettingId INTEGER NOT NULL REFERENCES UserSetting (Id) ON DELETE CASCADE
);

-- The child rows are looked up, and deleted with their parent, by these columns.
CREATE INDEX IX_EmbeddedCommandParameter ON EmbeddedCommandParameter (EmbeddedCommandId);
CREATE INDEX IX_EmbeddedCommandParameterOptionValue ON EmbeddedCommandParameterOptionValue (EmbeddedCommandParameterId);
CREATE INDEX IX_EmbeddedCommandStep ON EmbeddedCommandStep (EmbeddedCommandMethodId);
CREATE INDEX IX_EmbeddedCommandStepParameterValue ON EmbeddedCommandStepParameterValue (EmbeddedCommandStepId);
CREATE INDEX IX_Injection ON Injection (SampleId);
CREATE INDEX IX_Measurement ON Measurement (InjectionId);
CREATE INDEX IX_UserSetting ON UserSetting (UserSettingGroupId);
CREATE INDEX IX_UserSettingOptionValue ON UserSettingOptionValue (UserSettingId);
