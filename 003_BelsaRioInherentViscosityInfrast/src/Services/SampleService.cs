/*
 * Keeps the instrument's sample queue in the database through an Entity Framework context. It
 * creates samples one at a time or in batches, moves them through their statuses, reorders,
 * archives and deletes them, inserts wash samples, and reads them back as core models. The
 * constructor caches the user settings in fields, and the notifier's UserSettingChanged event
 * keeps them current through SetLocalUserSettingValue; the creation, wash and statistics methods
 * read these fields rather than the setting store. Each public method gets its own context from
 * GetDb and commits with Save. The non-archived samples form the queue ordered by SequenceValue,
 * and several methods shift those values to open or close slots.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    /// <summary>
    /// The sample service class.
    /// </summary>
    /// <seealso cref="BelsaRio.InherentViscosity.Infrastructure.Services.DbService" />
    /// <seealso cref="BelsaRio.InherentViscosity.Core.Services.ISampleService" />
    public class SampleService : DbService, ISampleService
    {
        /// <summary>
        /// Besides the constructor, only CheckDissolutionTime reads through this service, and it
        /// reads the dissolution time on every call instead of caching it.
        /// </summary>
        private readonly IUserSettingService userSettingService;
        private readonly IUserSettingNotifier userSettingNotifier;
        /// <summary>
        /// The vial volume bounds give the default volume midpoint for new and wash samples and are
        /// the limits checked by IsVolumeWithinRange.
        /// </summary>
        private double minVialVolume;
        private double maxVialVolume;
        private double defaultConcentration;
        private double defaultPercentSolids;
        /// <summary>
        /// These three flags choose the status a new sample starts in, and samplePrepEnabled also
        /// decides which steps SampleToNextStage takes.
        /// </summary>
        private bool percentSolidsCorrectionEnabled;
        private bool samplePrepEnabled;
        private bool guidedWeighingEnabled;
        private bool autoIncrementAutoSamplerPositionEnabled;
        /// <summary>
        /// This value is copied onto a sample as AveragingUsedForDisplay when its statistics are
        /// stored.
        /// </summary>
        private int numberOfPointsForAveragingMeasurements;
        /// <summary>
        /// The three wash counts drive CreateWashSamples: washes at the front of the queue, washes
        /// at the end, and one wash after every so many samples.
        /// </summary>
        private int numberOfWashesBeforeFirstSampleIsRun;
        private int numberOfWashesAfterAllSamplesHaveRun;
        private int additionalWashesAfterEveryNthSample;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleService" /> class.
        /// </summary>
        public SampleService(
            ILoggingService loggingService,
            IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier)
            : base(loggingService)
        {
            this.userSettingService = userSettingService;
            this.userSettingNotifier = userSettingNotifier;
            // Removing the handler before adding it keeps it from being attached twice to the same
            // notifier. Removing a handler that is not attached does nothing.
            this.userSettingNotifier.UserSettingChanged -= UserSettingNotifier_UserSettingChanged;
            this.userSettingNotifier.UserSettingChanged += UserSettingNotifier_UserSettingChanged;

            // These reads load the starting values. Later changes arrive only through the
            // UserSettingChanged handler, so a field holds whatever TryGetValue wrote until the
            // next notification for that key.
            userSettingService.TryGetValue(UserSettingKey.MinVialVolume, out minVialVolume);
            userSettingService.TryGetValue(UserSettingKey.MaxVialVolume, out maxVialVolume);
            userSettingService.TryGetValue(UserSettingKey.DefaultConcentration, out defaultConcentration);
            userSettingService.TryGetValue(UserSettingKey.PercentSolidsCorrection, out percentSolidsCorrectionEnabled);
            userSettingService.TryGetValue(UserSettingKey.DefaultPercentSolids, out defaultPercentSolids);
            userSettingService.TryGetValue(UserSettingKey.SamplePrepEnabled, out samplePrepEnabled);
            userSettingService.TryGetValue(UserSettingKey.GuidedWeighingEnabled, out guidedWeighingEnabled);
            userSettingService.TryGetValue(UserSettingKey.AutoIncrementAutoSamplerPositionEnable, out autoIncrementAutoSamplerPositionEnabled);
            userSettingService.TryGetValue(UserSettingKey.NumberOfPointsForAveragingMeasurements, out numberOfPointsForAveragingMeasurements);
            userSettingService.TryGetValue(UserSettingKey.NumberOfWashesBeforeFirstSampleIsRun, out numberOfWashesBeforeFirstSampleIsRun);
            userSettingService.TryGetValue(UserSettingKey.NumberOfWashesAfterAllSamplesHaveRun, out numberOfWashesAfterAllSamplesHaveRun);
            userSettingService.TryGetValue(UserSettingKey.AdditionalWashesAfterEveryNthSample, out additionalWashesAfterEveryNthSample);
        }

        /// <summary>
        /// Users the setting notifier user setting changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UserSettingNotifier_UserSettingChanged(object sender, BelsaRio.InherentViscosity.Core.Models.UserSetting e)
        {
            // The changed setting's key and string value are passed on. The option value is the
            // first option whose Value matches the new value, or null when none does.
            SetLocalUserSettingValue(e.Key, e.Value, e.HasOptionValues, e.UserSettingOptionValues.Where(y => y.Value == e.Value).FirstOrDefault());
        }

        /// <summary>
        /// Sets the local setting value to align with changes that the service
        /// needs to be immediately aware of.
        /// </summary>
        /// <param name="key">Enum corresponding to the <c>UserSettingKey</c>.</param>
        /// <param name="value">The new value of the setting.</param>
        /// <param name="hasOptionValues">Indicates if the setting has option values.</param>
        /// <param name="optionValue">The new option value selected by the user if the setting has option values.</param>
        private void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            // The key arrives as the enum member's name. A string that does not parse as a
            // UserSettingKey, or a key with no case below such as DissolutionTime, leaves every
            // cached field unchanged.
            if (Enum.TryParse(key, out UserSettingKey settingKey))
            {
                switch (settingKey)
                {
                    case UserSettingKey.MinVialVolume:
                        // A failed parse writes 0 into the out field, so a malformed value resets
                        // the cached setting instead of keeping the old one. Doubles are parsed
                        // with the current culture.
                        double.TryParse(value, out minVialVolume);
                        break;
                    case UserSettingKey.MaxVialVolume:
                        double.TryParse(value, out maxVialVolume);
                        break;
                    case UserSettingKey.DefaultConcentration:
                        double.TryParse(value, out defaultConcentration);
                        break;
                    case UserSettingKey.PercentSolidsCorrection:
                        // bool.TryParse accepts "True" or "false" in any letter case. Any other
                        // text sets the flag to false.
                        bool.TryParse(value, out percentSolidsCorrectionEnabled);
                        break;
                    case UserSettingKey.DefaultPercentSolids:
                        double.TryParse(value, out defaultPercentSolids);
                        break;
                    case UserSettingKey.SamplePrepEnabled:
                        bool.TryParse(value, out samplePrepEnabled);
                        break;
                    case UserSettingKey.GuidedWeighingEnabled:
                        bool.TryParse(value, out guidedWeighingEnabled);
                        break;
                    case UserSettingKey.AutoIncrementAutoSamplerPositionEnable:
                        bool.TryParse(value, out autoIncrementAutoSamplerPositionEnabled);
                        break;
                    case UserSettingKey.NumberOfPointsForAveragingMeasurements:
                        // int.TryParse rejects text such as "2.5" and then sets the count to 0.
                        int.TryParse(value, out numberOfPointsForAveragingMeasurements);
                        break;
                    case UserSettingKey.NumberOfWashesBeforeFirstSampleIsRun:
                        int.TryParse(value, out numberOfWashesBeforeFirstSampleIsRun);
                        break;
                    case UserSettingKey.NumberOfWashesAfterAllSamplesHaveRun:
                        int.TryParse(value, out numberOfWashesAfterAllSamplesHaveRun);
                        break;
                    case UserSettingKey.AdditionalWashesAfterEveryNthSample:
                        int.TryParse(value, out additionalWashesAfterEveryNthSample);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the sample.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Sample - created sample model.</returns>
        public async Task<Core.Models.Sample> CreateSample(string name)
        {
            // The sequence value is one past the highest non-archived sample, so the new sample
            // joins the end of the queue.
            var db = GetDb(false);
            var sequenceValue = GetNextSampleSequenceValue();
            int? autoSamplerPosition = null;

            // With auto-increment off, the sample is saved with no autosampler position.
            if (autoIncrementAutoSamplerPositionEnabled)
            {
                // This is the position number of the most recently queued non-archived sample. It
                // is null when there is no such sample or that sample has no position.
                var lastUsedAutoSamplerPosition = db.Samples.Include(x => x.AutoSamplerPosition).Where(x => !x.Archived).OrderByDescending(x => x.QueuedTime).FirstOrDefault()?.AutoSamplerPosition?.Position;
                var maxUsedAutoSamplerPosition = db.AutoSamplerPositions.OrderByDescending(x => x.Position).FirstOrDefault()?.Position;

                if (lastUsedAutoSamplerPosition.HasValue && maxUsedAutoSamplerPosition.HasValue)
                {
                    // When the last sample used the highest-numbered position, this wraps to the
                    // position numbered 1; otherwise it takes the next number. With positions 1 to
                    // 20, a last position of 20 gives 1 and 7 gives 8. It is null when the wanted
                    // number has no row.
                    autoSamplerPosition = maxUsedAutoSamplerPosition == lastUsedAutoSamplerPosition
                        ? db.AutoSamplerPositions.OrderBy(x => x.Position).FirstOrDefault(x => x.Position == 1)?.Id
                        : db.AutoSamplerPositions.FirstOrDefault(x => x.Position == lastUsedAutoSamplerPosition + 1)?.Id;
                }
                else
                {
                    // With no previous sample, or no positions at all, this takes the
                    // lowest-numbered position. It is null when the table is empty.
                    autoSamplerPosition = db.AutoSamplerPositions.OrderBy(x => x.Position).FirstOrDefault()?.Id;
                }
            }

            // Guided weighing takes precedence: PreWeigh, else Queued when preparation is on, else
            // Ready. If no status row has that name, SampleStatus stays null.
            var sampleStatus = db.SampleStatus.FirstOrDefault(x => x.Name == (guidedWeighingEnabled ? SampleStatuses.PreWeigh : samplePrepEnabled ? SampleStatuses.Queued : SampleStatuses.Ready));

            // ActualConcentration starts equal to the default concentration. PercentSolids holds
            // the default only while percent-solids correction is on, and is otherwise 0.
            var entity = new Data.Entities.Sample
            {
                Name = name,
                Concentration = defaultConcentration,
                ActualConcentration = defaultConcentration,
                SequenceValue = sequenceValue,
                SampleStatus = sampleStatus,
                AutoSamplerPositionId = autoSamplerPosition,
                QueuedTime = DateTime.Now,
                PercentSolids = percentSolidsCorrectionEnabled ? defaultPercentSolids : 0
            };

            // Only a sample that starts Ready skips weighing and preparation, so only it gets a
            // computed volume and weight here.
            if (!guidedWeighingEnabled && !samplePrepEnabled)
            {
                // The volume is the midpoint of the vial range, and the weight is that volume
                // times the concentration percentage. With min 10, max 20 and concentration 0.5,
                // the volume is 15 and the weight is 15 × 0.5 / 100 = 0.075.
                entity.Volume = (minVialVolume + maxVialVolume) / 2;
                entity.Weight = entity.Volume * defaultConcentration / 100;
            }

            db.Samples.Add(entity);
            // The entity is converted only after Save, so the returned model reflects the stored
            // row.
            await Save(db);
            return entity.ToModel();
        }

        /// <summary>
        /// Adds a batch of samples with the same name and consecutive sequence values after the
        /// current queue, then commits them with a single Save. A count of zero or less adds
        /// nothing.
        /// </summary>
        public async Task CreateSamples(string name, int numberOfSamplesToPrepopulate)
        {
            var db = GetDb(false);
            var sequenceValue = GetNextSampleSequenceValue();
            // The starting point is read once. Later samples in the batch are still unsaved, so
            // the loop has to carry the position forward itself.
            int? lastUsedAutoSamplerPosition = db.Samples.Include(x => x.AutoSamplerPosition).Where(x => !x.Archived).OrderByDescending(x => x.QueuedTime).FirstOrDefault()?.AutoSamplerPosition?.Position;
            int? autoSamplerPosition = null;

            for (int i = 0; i < numberOfSamplesToPrepopulate; i++)
            {
                // Within the batch, each new sample continues from the position given to the
                // previous one. Samples that are not saved yet cannot be found by the query above.
                // autoSamplerPosition holds a row Id, so its position number is looked up.
                lastUsedAutoSamplerPosition = autoSamplerPosition != null
                    ? db.AutoSamplerPositions.FirstOrDefault(x => x.Id == autoSamplerPosition)?.Position
                    : lastUsedAutoSamplerPosition;

                // While auto-increment is off, autoSamplerPosition stays null, so every sample in
                // the batch gets no position.
                if (autoIncrementAutoSamplerPositionEnabled)
                {
                    // The highest position number is read from the database on every pass, but the
                    // table is not changed by this method.
                    var maxUsedAutoSamplerPosition = db.AutoSamplerPositions.OrderByDescending(x => x.Position).FirstOrDefault()?.Position;

                    if (lastUsedAutoSamplerPosition != null && maxUsedAutoSamplerPosition != null)
                    {
                        // The wrap here takes the lowest-numbered position instead of position 1.
                        // With positions 1 to 3 and a last used position of 2, a batch of three
                        // gets 3, 1 and 2.
                        autoSamplerPosition = maxUsedAutoSamplerPosition == lastUsedAutoSamplerPosition
                            ? db.AutoSamplerPositions.OrderBy(x => x.Position).FirstOrDefault()?.Id
                            : db.AutoSamplerPositions.Where(x => x.Position == lastUsedAutoSamplerPosition + 1).FirstOrDefault()?.Id;
                    }
                    else
                    {
                        autoSamplerPosition = db.AutoSamplerPositions.OrderBy(x => x.Position).FirstOrDefault()?.Id;
                    }
                }

                // The status is looked up by the same rule as in CreateSample, once per sample.
                var sampleStatus = db.SampleStatus.FirstOrDefault(x => x.Name == (guidedWeighingEnabled ? SampleStatuses.PreWeigh : samplePrepEnabled ? SampleStatuses.Queued : SampleStatuses.Ready));

                var entity = new Data.Entities.Sample
                {
                    Name = name,
                    Concentration = defaultConcentration,
                    ActualConcentration = defaultConcentration,
                    SequenceValue = sequenceValue,
                    SampleStatus = sampleStatus,
                    AutoSamplerPositionId = autoSamplerPosition,
                    QueuedTime = DateTime.Now,
                    PercentSolids = percentSolidsCorrectionEnabled ? defaultPercentSolids : 0
                };

                if (!guidedWeighingEnabled && !samplePrepEnabled)
                {
                    entity.Volume = (minVialVolume + maxVialVolume) / 2;
                    entity.Weight = entity.Volume * defaultConcentration / 100;
                }

                // Add only stages the entity. None of the batch can be found by a database query
                // until the Save after the loop.
                db.Samples.Add(entity);

                // GetNextSampleSequenceValue uses its own context and cannot see these staged
                // samples, so the counter advances here. With a highest existing value of 4, a
                // batch of three gets 5, 6 and 7.
                sequenceValue += 1;
            }

            await Save(db);
        }

        /// <summary>
        /// Gets the sample.
        /// </summary>
        /// <param name="sampleId">The sample unique identifier.</param>
        /// <returns>Sample - sample with the specified key.</returns>
        public Core.Models.Sample GetSample(int sampleId) => GetDb(false).Samples.Where(x => x.Id == sampleId).FirstOrDefault()?.ToModel();

        /// <summary>
        /// Sets the sample statistic.
        /// </summary>
        /// <param name="sampleId">The sample unique identifier.</param>
        /// <param name="sampleStatistic">The sample statistic.</param>
        /// <returns>Sample.</returns>
        public async Task<Core.Models.Sample> SetSampleStatistic(int sampleId, SampleStatistic sampleStatistic)
        {
            // Stores a new statistics record for one sample and stamps it as analyzed.
            var db = GetDb(false);
            var entity = db.Samples.Include(x => x.AutoSamplerPosition).Include(x => x.SampleStatistic).FirstOrDefault(x => x.Id == sampleId);
            // An Id that matches no sample skips the update and the Save.
            if (entity != null)
            {
                // Records the averaging count in effect when the sample was analyzed, so later
                // setting changes do not alter it.
                entity.AveragingUsedForDisplay = numberOfPointsForAveragingMeasurements;
                // TimeSampleAnalyzed orders GetSamples and is the date used by the filters in
                // GetArchivedSamples.
                entity.TimeSampleAnalyzed = DateTime.Now;
                // Each call assigns a new statistics entity rather than editing the existing one.
                // The model's AverageBaseline1 is stored in the entity's AverageBaseline.
                entity.SampleStatistic = new Data.Entities.SampleStatistic
                {
                    SampleId = sampleId,
                    AverageBaseline = sampleStatistic.AverageBaseline1,
                    AverageBaseline2 = sampleStatistic.AverageBaseline2,
                    AveragePlateau1 = sampleStatistic.AveragePlateau1,
                    AveragePlateau2 = sampleStatistic.AveragePlateau2,
                    InherentViscosity1 = sampleStatistic.InherentViscosity1,
                    InherentViscosity2 = sampleStatistic.InherentViscosity2,
                    IntrinsicViscosity1 = sampleStatistic.IntrinsicViscosity1,
                    IntrinsicViscosity2 = sampleStatistic.IntrinsicViscosity2,
                    RelativeViscosity1 = sampleStatistic.RelativeViscosity1,
                    RelativeViscosity2 = sampleStatistic.RelativeViscosity2,
                    AverageP2AtPlateau1 = sampleStatistic.AverageP2AtPlateau1,
                    AverageP2AtPlateau2 = sampleStatistic.AverageP2AtPlateau2,
                    P2AtPlateau1ExceededMaxTransducer = sampleStatistic.P2AtPlateau1ExceededMaxTransducer,
                    P2AtPlateau2ExceededMaxTransducer = sampleStatistic.P2AtPlateau2ExceededMaxTransducer,
                    ConcentrationAtAnalysis = sampleStatistic.ConcentrationAtAnalysis,
                    DensityAt25C = sampleStatistic.DensityAt25C,
                    TemperatureCoefficient = sampleStatistic.TemperatureCoefficient,
                    SolventName = sampleStatistic.SolventName,
                    IvOutputGain = sampleStatistic.IvOutputGain,
                    IvOutputOffset = sampleStatistic.IvOutputOffset
                };
                await Save(db);
            }
            return entity.ToModel();
        }

        /// <summary>
        /// Gets the sample statistic.
        /// </summary>
        /// <param name="sampleId">The sample unique identifier.</param>
        /// <returns>SampleStatistic.</returns>
        public Core.Models.SampleStatistic GetSampleStatistic(int sampleId) => GetDb(false).SampleStatistics.FirstOrDefault(x => x.SampleId == sampleId)?.ToModel();

        /// <summary>
        /// Gets all the samples.
        /// </summary>
        /// <returns>List of samples.</returns>
        public async Task<List<Core.Models.Sample>> GetSamples()
        {
            var db = GetDb(false);
            // With lazy loading off, only the relations named in Include are loaded before ToModel
            // runs.
            db.Configuration.LazyLoadingEnabled = false;

            // Archived samples are included. Rows are ordered in the query, then converted to
            // models in memory after ToListAsync.
            return (await db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .OrderByDescending(x => x.TimeSampleAnalyzed)
                .ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Allows you to retrieve all of the archived samples.
        /// </summary>
        /// <returns>List of sample models.</returns>
        public async Task<List<Core.Models.Sample>> GetArchivedSamples(DateTime? start, DateTime? end)
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            // Only archived samples are returned. The optional date bounds are added below.
            var query = db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => x.Archived);

            if (start.HasValue)
            {
                // TruncateTime compares calendar dates only, so a start at 14:00 still includes a
                // sample analyzed at 09:00 that day. Samples with no analysis time are dropped
                // whenever either bound is given.
                query = query.Where(x => x.TimeSampleAnalyzed != null && DbFunctions.TruncateTime(x.TimeSampleAnalyzed.Value) >= DbFunctions.TruncateTime(start.Value));
            }

            if (end.HasValue)
            {
                // The end bound is inclusive of the whole end day for the same reason.
                query = query.Where(x => x.TimeSampleAnalyzed != null && DbFunctions.TruncateTime(x.TimeSampleAnalyzed.Value) <= DbFunctions.TruncateTime(end.Value));
            }
            return (await query
                .OrderByDescending(x => x.TimeSampleAnalyzed)
                .ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Gets the specified measurement as a sample
        /// </summary>
        /// <param name="sampleId">The sample unique identifier.</param>
        /// <returns>Sample with its injections and their measurements.</returns>
        public async Task<Core.Models.Sample> GetSampleWithInjectionMeasurements(int sampleId)
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            // The Select inside Include loads each injection and, for each of them, its
            // measurements, so the model is complete without lazy loading.
            var sample = await db.Samples.Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .Include(x => x.Injections.Select(y => y.Measurements))
                .Where(x => x.Id == sampleId).FirstOrDefaultAsync();

            // Returns null when no sample has the given Id.
            return sample?.ToModel();
        }

        /// <summary>
        /// Gets all the samples.
        /// </summary>
        /// <returns>List of samples.</returns>
        public async Task<List<Core.Models.Sample>> GetNonArchivedSamples()
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            // This is the live queue in run order. The mutating methods below return it after they
            // save.
            return (await db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived)
                .OrderBy(x => x.SequenceValue)
                .ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Gets all the samples that are in the pre-weigh status.
        /// </summary>
        /// <returns>List of samples.</returns>
        public async Task<List<Core.Models.Sample>> GetSamplesToWeigh()
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            // Returns the non-archived samples still waiting to be weighed, in queue order.
            return (await db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && x.SampleStatus.Name == SampleStatuses.PreWeigh)
                .OrderBy(x => x.SequenceValue)
                .ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Gets all the samples that are in the queued status.
        /// </summary>
        /// <returns>List of samples.</returns>
        public async Task<List<Core.Models.Sample>> GetSamplesToPrepare()
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            // Returns the non-archived samples waiting for preparation, in queue order.
            return (await db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.SampleStatistic)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && x.SampleStatus.Name == SampleStatuses.Queued)
                .OrderBy(x => x.SequenceValue)
                .ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Updates the sample.
        /// </summary>
        /// <param name="sample">The updated sample model.</param>
        /// <returns>Task.</returns>
        public async Task UpdateSample(Core.Models.Sample sample)
        {
            // Whether the model carries statistics is passed on to GetDb.
            var db = GetDb(sample.SampleStatistic != null);
            // If no sample has this Id, the first assignment below throws a
            // NullReferenceException.
            var entity = db.Samples.FirstOrDefault(x => x.Id == sample.Id);
            entity.Name = sample.Name;
            entity.Concentration = sample.Concentration;
            entity.SampleStatisticId = sample.SampleStatisticId;
            entity.SampleStatusId = sample.SampleStatusId;
            entity.DissolutionStartTime = sample.DissolutionStartTime;
            entity.PrepCompletionTime = sample.PrepCompletionTime;
            entity.TimeSampleAnalyzed = sample.TimeSampleAnalyzed;
            entity.AutoSamplerPositionId = sample.AutoSamplerPositionId;
            // The model and entity name the weights differently: CalculatedPolymerWeight goes to
            // Weight, and TotalSampleWeight goes to CalculatedWeight below.
            entity.Weight = sample.CalculatedPolymerWeight;
            entity.ActualConcentration = sample.ActualConcentration;
            entity.Volume = sample.Volume;
            entity.AmbientTemperature = sample.AmbientTemperature;
            entity.OvenTemperature = sample.OvenTemperature;
            entity.SequenceValue = sample.SequenceValue;
            entity.PercentSolids = sample.PercentSolids;
            entity.CalculatedWeight = sample.TotalSampleWeight;
            // Only the fields listed below are copied to the stored statistics. The plateau
            // pressures, the exceeded flags and the output gain and offset keep their stored
            // values.
            if (sample.SampleStatistic != null)
            {
                entity.SampleStatistic.ConcentrationAtAnalysis = sample.SampleStatistic.ConcentrationAtAnalysis;
                entity.SampleStatistic.AverageBaseline = sample.SampleStatistic.AverageBaseline1;
                entity.SampleStatistic.AverageBaseline2 = sample.SampleStatistic.AverageBaseline2;
                entity.SampleStatistic.AveragePlateau1 = sample.SampleStatistic.AveragePlateau1;
                entity.SampleStatistic.AveragePlateau2 = sample.SampleStatistic.AveragePlateau2;
                entity.SampleStatistic.InherentViscosity1 = sample.SampleStatistic.InherentViscosity1;
                entity.SampleStatistic.InherentViscosity2 = sample.SampleStatistic.InherentViscosity2;
                entity.SampleStatistic.IntrinsicViscosity1 = sample.SampleStatistic.IntrinsicViscosity1;
                entity.SampleStatistic.IntrinsicViscosity2 = sample.SampleStatistic.IntrinsicViscosity2;
                entity.SampleStatistic.RelativeViscosity1 = sample.SampleStatistic.RelativeViscosity1;
                entity.SampleStatistic.RelativeViscosity2 = sample.SampleStatistic.RelativeViscosity2;
                entity.SampleStatistic.SolventName = sample.SampleStatistic.SolventName;
                entity.SampleStatistic.DensityAt25C = sample.SampleStatistic.DensityAt25C;
                entity.SampleStatistic.TemperatureCoefficient = sample.SampleStatistic.TemperatureCoefficient;
            }
            await Save(db);
        }

        /// <summary>
        /// Deletes all the queued samples.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task<IEnumerable<Core.Models.Sample>> DeleteQueuedSamples()
        {
            // Removes every sample in PreWeigh, Queued, Ready or Analyzing, whether archived or
            // not. Preparing, Dissolving and Completed samples remain, and the remaining sequence
            // values are not renumbered.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            // ForEachAsync streams the matches and marks each one for removal. The rows are
            // deleted only at the Save that follows.
            await db.Samples
                .Include(x => x.SampleStatus)
                .Where(x => x.SampleStatus.Name == SampleStatuses.PreWeigh || x.SampleStatus.Name == SampleStatuses.Queued || x.SampleStatus.Name == SampleStatuses.Ready || x.SampleStatus.Name == SampleStatuses.Analyzing)
                .ForEachAsync(x => db.Samples.Remove(x));

            await Save(db);
            return await GetNonArchivedSamples();
        }

        /// <summary>
        /// Deletes the sample.
        /// </summary>
        /// <param name="sampleId">The sample unique identifier.</param>
        /// <returns>Task of type IEnumerable of Model.Sample.</returns>
        public async Task<IEnumerable<Core.Models.Sample>> DeleteSample(int sampleId)
        {
            // Removes one sample and closes the gap it leaves in the queue numbering.
            var db = GetDb(false);
            var entity = db.Samples.FirstOrDefault(x => x.Id == sampleId);
            db.Samples.Remove(entity);

            //shift remaining none archived samples if needed
            await db.Samples.Where(x => !x.Archived).ForEachAsync(x =>
            {
                // Each later non-archived sample moves up one place. In a queue numbered 1 to 5,
                // deleting 3 turns 4 and 5 into 3 and 4.
                if (x.SequenceValue > entity.SequenceValue)
                {
                    x.SequenceValue--;
                }
            });

            await Save(db);
            return await GetNonArchivedSamples();
        }

        /// <summary>
        /// With preparation on, the full path is PreWeigh, Queued, Preparing, Dissolving, Ready,
        /// Analyzing, Completed. An Id that matches no sample throws a NullReferenceException when
        /// its status is read.
        /// </summary>
        public async Task SampleToNextStage(int sampleId)
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            var sample = db.Samples.Include(x => x.SampleStatus).FirstOrDefault(x => x.Id == sampleId);

            // Each call moves the sample forward by one status. The preparation stages only
            // advance while sample preparation is enabled; a weighed sample goes straight to
            // "Ready" while it is off. A "Completed" sample, or a later prep-stage sample with
            // preparation turned off, is saved unchanged.
            if (sample.SampleStatus.Name == SampleStatuses.PreWeigh && samplePrepEnabled)
            {
                // Each target status is found by name, and FirstOrDefault().Id throws if that
                // status row is missing.
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Queued).FirstOrDefault().Id;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.PreWeigh)
            {
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Ready).FirstOrDefault().Id;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.Queued && samplePrepEnabled)
            {
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Preparing).FirstOrDefault().Id;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.Preparing && samplePrepEnabled)
            {
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Dissolving).FirstOrDefault().Id;
                // CheckDissolutionTime measures elapsed dissolution from this timestamp.
                sample.DissolutionStartTime = DateTime.Now;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.Dissolving && samplePrepEnabled)
            {
                // Finishing dissolution here stamps the same PrepCompletionTime that
                // CheckDissolutionTime sets when a sample times out.
                sample.PrepCompletionTime = DateTime.Now;
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Ready).FirstOrDefault().Id;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.Ready)
            {
                // Ready and Analyzing advance whatever the preparation setting is.
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Analyzing).FirstOrDefault().Id;
            }
            else if (sample.SampleStatus.Name == SampleStatuses.Analyzing)
            {
                sample.SampleStatusId = db.SampleStatus.Where(x => x.Name == SampleStatuses.Completed).FirstOrDefault().Id;
            }

            await Save(db);
        }

        /// <summary>
        /// Archives all the completed samples.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task<IEnumerable<Core.Models.Sample>> ArchiveCompletedSamples()
        {
            // Completed samples leave the live queue. Archived samples are ignored by
            // GetNextSampleSequenceValue, so numbering for new samples continues from the highest
            // value still in the queue.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            await db.Samples.Include(x => x.SampleStatus).Where(x => x.SampleStatus.Name == SampleStatuses.Completed && !x.Archived).ForEachAsync(x => x.Archived = true);
            await Save(db);
            return await GetNonArchivedSamples();
        }

        /// <summary>
        /// Updates the sequence order.
        /// </summary>
        /// <param name="sampleThatIsMoving">The sample that is moving.</param>
        /// <param name="oldSequenceValue">The old sequence value.</param>
        /// <param name="newSequenceValue">The new sequence value.</param>
        /// <returns>Task.</returns>
        public async Task<IEnumerable<Core.Models.Sample>> UpdateSequenceOrder(Core.Models.Sample sampleThatIsMoving, int oldSequenceValue, int newSequenceValue)
        {
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            // Moving from 5 to 2 raises the samples at 2, 3 and 4 to 3, 4 and 5. Moving from 2 to
            // 5 lowers the samples at 3, 4 and 5 to 2, 3 and 4. The strict bound on the old value
            // leaves out the moving sample, provided its stored value equals oldSequenceValue.
            // Equal old and new values match nothing in the else branch. Archived samples are not
            // excluded, only Completed ones.
            if (oldSequenceValue > newSequenceValue)
            {
                //increment all the others if the this sample has moved down in the queued
                await db.Samples.Include(x => x.SampleStatus).Where(x => x.SampleStatus.Name != SampleStatuses.Completed && x.SequenceValue < oldSequenceValue && x.SequenceValue >= newSequenceValue).ForEachAsync(x => x.SequenceValue += 1);
            }
            else
            {
                //decrement all the others if the this sample has moved up in the queue
                await db.Samples.Where(x => x.SampleStatus.Name != SampleStatuses.Completed && x.SequenceValue > oldSequenceValue && x.SequenceValue <= newSequenceValue).ForEachAsync(x => x.SequenceValue -= 1);
            }

            // The moved sample is given its new value last, after the others have made room. An Id
            // that matches no sample throws here.
            db.Samples.FirstOrDefault(x => x.Id == sampleThatIsMoving.Id).SequenceValue = newSequenceValue;
            await Save(db);
            return await GetNonArchivedSamples();
        }

        /// <summary>
        /// Deletes the queued wash samples.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task DeleteQueuedWashSamples()
        {
            // Removes non-archived wash samples that have not yet reached Analyzing or Completed.
            // The sequence values of the remaining samples are left as they are.
            var db = GetDb(false);
            var samples = db.Samples.Include(x => x.SampleStatus).Where(x => !x.Archived && (x.SampleStatus.Name == SampleStatuses.Ready || x.SampleStatus.Name == SampleStatuses.Preparing || x.SampleStatus.Name == SampleStatuses.PreWeigh || x.SampleStatus.Name == SampleStatuses.Queued || x.SampleStatus.Name == SampleStatuses.Dissolving) && x.WashSampleType != null).ToList();
            db.Samples.RemoveRange(samples);
            await Save(db);
        }

        /// <summary>
        /// Creates the wash samples.
        /// </summary>
        public async Task CreateWashSamples()
        {
            // Works on an in-memory list of the queue. Shifted SequenceValues on these tracked
            // entities and the new wash samples are all committed by one Save at the end.
            var db = GetDb(false);

            var samples = db.Samples.Include(x => x.SampleStatus).Where(x => !x.Archived).OrderBy(x => x.SequenceValue).ToList();
            var firstSample = samples.FirstOrDefault();
            // An empty queue makes firstSample null, and reading its SequenceValue throws.
            var sequenceValue = firstSample.SequenceValue;
            var sampleReadyStatusId = db.SampleStatus.FirstOrDefault(x => x.Name == SampleStatuses.Ready).Id;

            //create wash samples at beginning
            if (numberOfWashesBeforeFirstSampleIsRun > 0)
            {
                // Each pre-wash pushes every listed sample at or after the slot up by one and then
                // takes the freed slot. A queue of 1, 2, 3 with two pre-washes ends with washes at
                // 1 and 2 and samples at 3, 4 and 5.
                for (int i = 0; i < numberOfWashesBeforeFirstSampleIsRun; i++)
                {
                    ShiftSampleSequence(samples, sequenceValue);
                    var entity = CreateWashSample(sampleReadyStatusId, defaultConcentration, WashSampleType.PreSamplesWash, sequenceValue);
                    db.Samples.Add(entity);
                    sequenceValue += 1;
                }
            }

            //create wash samples after every nth sample has run
            if (additionalWashesAfterEveryNthSample != 0 && samples.Count() >= additionalWashesAfterEveryNthSample + 1)
            {
                // The index walks list entries N, 2N, and so on. The list order never changes, but
                // each entry's SequenceValue reflects earlier shifts. With N = 2 and samples at 3
                // to 7, a wash goes in at 5 (samples become 6, 7, 8), then at 8 (the last sample
                // becomes 9). Wash entities are not in the list, so later shifts never move them.
                for (int i = additionalWashesAfterEveryNthSample; i < samples.Count(); i += additionalWashesAfterEveryNthSample)
                {
                    var startingSequenceValue = samples[i].SequenceValue;

                    ShiftSampleSequence(samples, startingSequenceValue);
                    var entity = CreateWashSample(sampleReadyStatusId, defaultConcentration, WashSampleType.AdditionalWash, startingSequenceValue);
                    db.Samples.Add(entity);
                }
            }

            //create wash samples at end
            var lastSampleSequenceValue = samples.LastOrDefault().SequenceValue;
            // End washes take the slots after the last listed sample's shifted value. In the
            // example above, with the last sample at 9, two end washes get 10 and 11. Nothing is
            // shifted because they are appended.
            lastSampleSequenceValue += 1;
            if (numberOfWashesAfterAllSamplesHaveRun > 0)
            {
                for (int i = 0; i < numberOfWashesAfterAllSamplesHaveRun; i++)
                {
                    var entity = CreateWashSample(sampleReadyStatusId, defaultConcentration, WashSampleType.PostSamplesWash, lastSampleSequenceValue);
                    db.Samples.Add(entity);
                    lastSampleSequenceValue += 1;
                }
            }

            await Save(db);
        }

        /// <summary>
        /// Gets the next ready sample.
        /// </summary>
        /// <returns>Sample.</returns>
        public Core.Models.Sample GetNextReadySample()
        {
            // Returns the Ready sample earliest in the queue, with its autosampler position
            // loaded, or null when none is Ready.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            return db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && x.SampleStatus.Name != SampleStatuses.Completed)
                .OrderBy(x => x.SequenceValue)
                .FirstOrDefault(x => x.SampleStatus.Name == SampleStatuses.Ready)
                ?.ToModel();
        }

        /// <summary>
        /// Gets the next queued sample.
        /// </summary>
        /// <returns>Sample.</returns>
        public Core.Models.Sample GetNextQueuedSample()
        {
            // Returns the earliest Queued sample in queue order, or null.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            return db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && x.SampleStatus.Name != SampleStatuses.Completed)
                .OrderBy(x => x.SequenceValue)
                .FirstOrDefault(x => x.SampleStatus.Name == SampleStatuses.Queued)
                ?.ToModel();
        }

        /// <summary>
        /// Gets the next pre-weigh sample.
        /// </summary>
        /// <returns>Sample.</returns>
        public Core.Models.Sample GetNextPreWeighSample()
        {
            // Returns the earliest PreWeigh sample in queue order, or null.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;
            return db.Samples
                .Include(x => x.SampleStatus)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && x.SampleStatus.Name != SampleStatuses.Completed)
                .OrderBy(x => x.SequenceValue)
                .FirstOrDefault(x => x.SampleStatus.Name == SampleStatuses.PreWeigh)
                ?.ToModel();
        }

        /// <summary>
        /// Checks the dissolution time.
        /// </summary>
        /// <returns>Task of type List of Models.Sample.</returns>
        public async Task<List<Core.Models.Sample>> CheckDissolutionTime()
        {
            // The dissolution time is read on each call and compared in minutes by DiffMinutes
            // below.
            if (userSettingService.TryGetValue(UserSettingKey.DissolutionTime, out int dissolutionTime))
            {
                var db = GetDb(false);
                db.Configuration.LazyLoadingEnabled = false;

                // The comparison is strictly greater. With a dissolution time of 30, a sample at a
                // difference of 30 minutes stays Dissolving and one at 31 is selected. Samples
                // without a start time are skipped.
                var samples = await db.Samples.Include(x => x.SampleStatus).Where(x => !x.Archived && x.SampleStatus.Name == SampleStatuses.Dissolving && x.DissolutionStartTime.HasValue && DbFunctions.DiffMinutes(x.DissolutionStartTime.Value, DateTime.Now) > dissolutionTime).ToListAsync();
                var sampleStatusReadyId = db.SampleStatus.Where(y => y.Name == SampleStatuses.Ready).FirstOrDefault().Id;

                // Timed-out samples become Ready and get a preparation completion time, the same
                // result as advancing them from Dissolving in SampleToNextStage.
                samples.ForEach(x =>
                {
                    x.SampleStatusId = sampleStatusReadyId;
                    x.PrepCompletionTime = DateTime.Now;
                });
                await Save(db);
                return await GetNonArchivedSamples();
            }
            else
            {
                // Raised when the dissolution time setting cannot be read as an integer, so no
                // samples are changed.
                throw new Exception("Cannot parse out dissolution time user setting.");
            }
        }

        /// <summary>
        /// Gets the sample positions in auto sampler.
        /// </summary>
        /// <returns>List of the auto sampler positions in use.</returns>
        public IEnumerable<int> GetSamplePositionsInAutoSampler()
        {
            // Returns the position numbers held by non-archived samples that have not reached
            // Analyzing or Completed. A number appears once per sample holding it, so duplicates
            // are possible.
            var db = GetDb(false);
            db.Configuration.LazyLoadingEnabled = false;

            return db.Samples.Include(x => x.SampleStatus)
                .Include(x => x.AutoSamplerPosition)
                .Where(x => !x.Archived && (x.SampleStatus.Name == SampleStatuses.Ready || x.SampleStatus.Name == SampleStatuses.Preparing || x.SampleStatus.Name == SampleStatuses.PreWeigh || x.SampleStatus.Name == SampleStatuses.Queued || x.SampleStatus.Name == SampleStatuses.Dissolving) && x.AutoSamplerPosition != null)
                .Select(x => x.AutoSamplerPosition.Position).ToList();
        }

        /// <summary>
        /// Gets if the volume is within the min and max range for the user settings.
        /// </summary>
        /// <param name="volume">The total sample volume.</param>
        /// <returns>True if the volume is within the range.</returns>
        public bool IsVolumeWithinRange(double volume) => volume >= minVialVolume && volume <= maxVialVolume;

        /// <summary>
        /// Gets the next sample sequence value.
        /// </summary>
        /// <returns>Sequence value of the next sample that will be run.</returns>
        private int GetNextSampleSequenceValue()
        {
            // Returns the highest non-archived SequenceValue plus one, or 1 for an empty queue. It
            // queries a fresh context, so entities staged but not yet saved elsewhere are not
            // counted.
            var sample = GetDb(false).Samples.Where(x => !x.Archived).OrderByDescending(x => x.SequenceValue).FirstOrDefault();
            if (sample == null)
            {
                return 1;
            }
            return sample.SequenceValue + 1;
        }

        /// <summary>
        /// Makes room for the wash sample by shifting the value of all the samples in the queued up and down once.
        /// </summary>
        /// <param name="samples">Queued up samples.</param>
        /// <param name="startingSequenceValue">Sequence value of the wash sample.</param>
        /// <param name="isShiftingDown">True if shifting the first samples down.</param>
        private void ShiftSampleSequence(List<Data.Entities.Sample> samples, int startingSequenceValue, bool isShiftingDown = true)
        {
            // Shifting down raises every sample at or after the start value by one to open a slot.
            // The other branch lowers every sample at or before it. Changes are made to the
            // tracked entities and saved by the caller.
            samples.ForEach(x =>
            {
                if (isShiftingDown && x.SequenceValue >= startingSequenceValue)
                {
                    x.SequenceValue += 1;
                }
                else if (!isShiftingDown && x.SequenceValue <= startingSequenceValue)
                {
                    x.SequenceValue -= 1;
                }
            });
        }

        /// <summary>
        /// Creates the wash sample.
        /// </summary>
        /// <param name="sampleReadyStatusId">The sample ready status unique identifier.</param>
        /// <param name="concentration">The concentration.</param>
        /// <param name="washSampleType">Type of the wash sample.</param>
        /// <param name="sequenceValue">The sequence value.</param>
        /// <returns>Data.Entities.Sample.</returns>
        private Data.Entities.Sample CreateWashSample(int sampleReadyStatusId, double concentration, WashSampleType washSampleType, int sequenceValue)
        {
            // The name depends on the wash type. Any other type leaves the name empty.
            string name = string.Empty;
            if (washSampleType == WashSampleType.PreSamplesWash)
            {
                name = "Wash - PreSamples";
            }
            else if (washSampleType == WashSampleType.AdditionalWash)
            {
                name = "Wash - Additional";
            }
            else if (washSampleType == WashSampleType.PostSamplesWash)
            {
                name = "Wash - PostSamples";
            }

            // A wash sample is Ready at once and has no autosampler position and no percent
            // solids. It uses the same midpoint volume and weight formula as CreateSample, so with
            // min 10, max 20 and concentration 0.5 it gets volume 15 and weight 0.075.
            var entity = new Data.Entities.Sample
            {
                Name = name,
                Concentration = concentration,
                ActualConcentration = concentration,
                AutoSamplerPositionId = null,
                QueuedTime = DateTime.Now,
                PercentSolids = 0,
                SequenceValue = sequenceValue,
                SampleStatusId = sampleReadyStatusId,
                Volume = (minVialVolume + maxVialVolume) / 2,
                Weight = ((minVialVolume + maxVialVolume) / 2) * concentration / 100,
                WashSampleType = washSampleType
            };

            return entity;
        }
    }
}
