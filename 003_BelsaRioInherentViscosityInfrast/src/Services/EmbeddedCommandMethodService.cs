/*
 * Creates, copies, reads, renames and deletes embedded command methods through Entity Framework.
 * Every method calls GetDb for a context and commits through Save, both inherited from DbService.
 * Read methods turn on lazy loading before ToModel runs, so any navigation property it reads can
 * load from that context. Create and duplicate return the stored result by calling
 * GetEmbeddedCommandMethod(int), which calls GetDb again. The user-setting service is used only to
 * resolve a method Id stored under a setting key.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Entities;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class EmbeddedCommandMethodService : DbService, IEmbeddedCommandMethodService
    {
        #region Fields

        private readonly IUserSettingService userSettingService;

        #endregion

        public EmbeddedCommandMethodService(ILoggingService loggingService,
            IUserSettingService userSettingService) : base(loggingService)
        {
            this.userSettingService = userSettingService;
        }

        #region Public

        /// <summary>
        /// Creates an Embedded Command Method.
        /// </summary>
        /// <param name="methodName">Name of the EmbeddedCmdMethod</param>
        /// <returns>Newly added Embedded Command Method</returns>
        public async Task<Core.Models.EmbeddedCommandMethod> CreateEmbeddedCommandMethod(string methodName)
        {
            var db = GetDb();
            Data.Entities.EmbeddedCommandMethod embeddedCommandMethod = new Data.Entities.EmbeddedCommandMethod() { Name = methodName };

            db.EmbeddedCommandMethods.Add(embeddedCommandMethod);
            // The entity's Id is read only after Save, when it holds the key generated for the new
            // row.
            await Save(db);

            return GetEmbeddedCommandMethod(embeddedCommandMethod.Id);
        }

        /// <summary>
        /// Create a duplicate of an existing Embedded Command Method.
        /// </summary>
        /// <param name="embeddedCommandMethodId">Embedded Command Method to be duplicated</param>
        /// <returns>Newly added Embedded Command Method</returns>
        public async Task<Core.Models.EmbeddedCommandMethod> DuplicateEmbeddedCommandMethod(int embeddedCommandMethodId)
        {
            var db = GetDb();
            // Include eagerly loads the steps and their parameter values in the same query, so
            // they are ready to copy. An unknown Id returns null, and the next statement then
            // throws.
            Data.Entities.EmbeddedCommandMethod embeddedCommandMethod = db.EmbeddedCommandMethods.Include((x) => x.EmbeddedCommandSteps.Select(y => y.EmbeddedCommandStepParameterValues)).FirstOrDefault(x => x.Id == embeddedCommandMethodId);
            // The copy gets the source name plus "(copy)" with no space, so "Mix" becomes
            // "Mix(copy)".
            Data.Entities.EmbeddedCommandMethod newEmbeddedCommandMethod = new Data.Entities.EmbeddedCommandMethod()
            {
                Name = embeddedCommandMethod.Name + "(copy)",
                EmbeddedCommandSteps = new List<Data.Entities.EmbeddedCommandStep>()
            };

            if (embeddedCommandMethod.EmbeddedCommandSteps != null && embeddedCommandMethod.EmbeddedCommandSteps.Count > 0)
            {
                // Loops over a list copy of the source step collection while new step entities are
                // built.
                embeddedCommandMethod.EmbeddedCommandSteps.ToList().ForEach(x =>
                {
                    // Copies each step's sequence, command and wait flag. The step is attached to
                    // the copy by being added to the copy's EmbeddedCommandSteps collection.
                    Data.Entities.EmbeddedCommandStep newEmbeddedCmdStep = new Data.Entities.EmbeddedCommandStep()
                    {
                        EmbeddedCommandMethodId = embeddedCommandMethod.Id,
                        SequenceValue = x.SequenceValue,
                        EmbeddedCommandId = x.EmbeddedCommandId,
                        ShouldWaitForCompletion = x.ShouldWaitForCompletion,
                        EmbeddedCommandStepParameterValues = new List<Data.Entities.EmbeddedCommandStepParameterValue>()
                    };

                    if (x.EmbeddedCommandStepParameterValues != null && x.EmbeddedCommandStepParameterValues.Count > 0)
                    {
                        x.EmbeddedCommandStepParameterValues.ToList().ForEach(y =>
                        {
                            // Copies each parameter's parameter Id and value into a new entity
                            // whose key is left at its default, so it is treated as a new row.
                            newEmbeddedCmdStep.EmbeddedCommandStepParameterValues.Add(new Data.Entities.EmbeddedCommandStepParameterValue()
                            {
                                EmbeddedCommandStepId = y.EmbeddedCommandStepId,
                                EmbeddedCommandParameterId = y.EmbeddedCommandParameterId,
                                Value = y.Value
                            });
                        });
                    }

                    newEmbeddedCommandMethod.EmbeddedCommandSteps.Add(newEmbeddedCmdStep);
                });

            }

            // Adding the root entity marks the whole new graph of method, steps and parameter
            // values as Added, so a single Save inserts all of them.
            db.EmbeddedCommandMethods.Add(newEmbeddedCommandMethod);
            await Save(db);

            return GetEmbeddedCommandMethod(newEmbeddedCommandMethod.Id);
        }

        /// <summary>
        /// Gets an existing Embedded Command Method.
        /// </summary>
        /// <param name="userSettingKey">User Setting Key holding the ID of the Embedded Command Method.</param>
        /// <returns>Returns desired Embedded Command Method.</returns>
        public Core.Models.EmbeddedCommandMethod GetEmbeddedCommandMethod(UserSettingKey userSettingKey)
        {
            // A setting that is missing or cannot be read as an int makes this method return null
            // without querying.
            bool success = userSettingService.TryGetValue(userSettingKey, out int embeddedCmdMethodId);
            if (success)
            {
                return GetEmbeddedCommandMethod(embeddedCmdMethodId);
            }

            return null;
        }

        /// <summary>
        /// Gets an existing Embedded Command Method.
        /// </summary>
        /// <param name="methodId">Primary Key of Embedded Command Method</param>
        /// <returns>Returns desired Embedded Command Method.</returns>
        public Core.Models.EmbeddedCommandMethod GetEmbeddedCommandMethod(int methodId)
        {
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            // Returns null when no row has this Id.
            return db.EmbeddedCommandMethods.FirstOrDefault(x => x.Id == methodId)?.ToModel();
        }

        /// <summary>
        /// Gets an existing Embedded Command Method.
        /// </summary>
        /// <param name="name">Name of Emebdded Command Method</param>
        /// <returns>Returns desired Embedded Command Method</returns>
        public Core.Models.EmbeddedCommandMethod GetEmbeddedCommandMethod(string name)
        {
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            // Name matching is done by the database query; if several methods share a name, the
            // one returned is whichever comes first.
            return db.EmbeddedCommandMethods.FirstOrDefault(x => x.Name == name)?.ToModel();
        }

        /// <summary>
        /// Get all Embedded Command Methods.
        /// </summary>
        /// <returns>List of all Embedded Command Methods.</returns>
        public List<Core.Models.EmbeddedCommandMethod> GetEmbeddedCommandMethods()
        {
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            // OrderBy runs in the query; AsEnumerable moves ToModel onto the materialized rows in
            // memory.
            return db.EmbeddedCommandMethods.OrderBy(x => x.Name).AsEnumerable().Select(x => x.ToModel()).ToList();
        }

        /// <summary>
        /// Saves changes made to Embedded Command Method.
        /// </summary>
        /// <param name="embeddedCommandMethod">Embedded Command Method to be saved.</param>
        public async Task UpdateEmbeddedCommandMethod(Core.Models.EmbeddedCommandMethod embeddedCommandMethod)
        {
            var db = GetDb();

            // Only the name is copied back; steps and parameter values are not touched here. An
            // unknown Id makes the next line throw.
            var embeddedCmdMethod = db.EmbeddedCommandMethods.FirstOrDefault(x => x.Id == embeddedCommandMethod.Id);
            embeddedCmdMethod.Name = embeddedCommandMethod.Name;

            await Save(db);
        }

        public async Task DeleteEmbeddedCommandMethod(int embeddedCmdMethodId)
        {
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            var embeddedCmdMethod = db.EmbeddedCommandMethods.FirstOrDefault(x => x.Id == embeddedCmdMethodId);
            // If no row matches, a null entity is passed to Remove, which throws.
            db.EmbeddedCommandMethods.Remove(embeddedCmdMethod);

            await Save(db);
        }

        #endregion
    }
}
