/*
 * Writes method-builder methods and app settings to JSON files and reads them back into the
 * database. Export loads the data, stamps it with the app version and writes it with
 * WriteExportedDataToFile. Import reads with GetImportedDataFromFile, which gives null unless the
 * file exists, parses and carries the same version. Imported methods become new rows under changed
 * names, while imported settings and autosampler positions update rows matched by group name, key
 * or position number. File and JSON failures are logged rather than thrown.
 */
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;
using BelsaRio.InherentViscosity.Services.ExportModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class ExportImportService : DbService, IExportImportService
    {
        public ExportImportService(ILoggingService loggingService) : base(loggingService)
        {
        }

        public async Task ExportMethodBuilder(string filePath)
        {
            var db = GetDb();
            // The Includes load each step's parameter values and command, so the JSON carries the
            // command name that import matches on.
            var exportData = new MethodBuilderExport
            {
                Version = AnalyzerUtils.GetAppVersion(),
                EmbeddedCommandMethods = db.EmbeddedCommandMethods
                    .Include(x => x.EmbeddedCommandSteps.Select(y => y.EmbeddedCommandStepParameterValues))
                    .Include(x => x.EmbeddedCommandSteps.Select(y => y.EmbeddedCommand))
                    .ToList(),
            };
            await WriteExportedDataToFile(filePath, exportData);
        }

        public async Task ImportMethodBuilder(string filePath)
        {
            var importedData = await GetImportedDataFromFile<MethodBuilderExport>(filePath);
            // A missing or empty file, a version mismatch or a parse error all give null, and then
            // nothing is imported.
            if ((importedData != null) && importedData.EmbeddedCommandMethods.Any())
            {
                var db = GetDb();
                var embeddedCommands = db.EmbeddedCommands.ToList();
                importedData.EmbeddedCommandMethods.ForEach(x =>
                {
                    // Each import appends the suffix again, so importing the same file twice gives
                    // two methods with the same "-imported" name.
                    x.Name = x.Name + "-imported";
                    x.EmbeddedCommandSteps.ToList().ForEach(y =>
                    {
                        // Commands are matched by name because Ids can differ between
                        // installations; an unknown name leaves the step without a command.
                        // A step exported without a command has none here either.
                        y.EmbeddedCommandId = embeddedCommands.FirstOrDefault(z => z.Name == y.EmbeddedCommand?.Name)?.Id;
                        // Clearing the navigation keeps the deserialized command from being added
                        // as a new row together with the step.
                        y.EmbeddedCommand = null;
                    });
                });
                db.EmbeddedCommandMethods.AddRange(importedData.EmbeddedCommandMethods);
                await Save(db);
            }
        }

        public async Task ExportAppSettings(string filePath)
        {
            var db = GetDb(true);
            var exportData = new AppSettingsExport
            {
                Version = AnalyzerUtils.GetAppVersion(),
                UserSettingGroups = db.UserSettingGroups.ToList(),
                AutoSamplerPositions = db.AutoSamplerPositions.ToList(),
            };
            await WriteExportedDataToFile(filePath, exportData);
        }

        public async Task ImportAppSettings(string filePath)
        {
            var importedData = await GetImportedDataFromFile<AppSettingsExport>(filePath);
            if (importedData != null)
            {
                var db = GetDb(true);
                if ((importedData.UserSettingGroups != null) && importedData.UserSettingGroups.Any())
                {
                    importedData.UserSettingGroups.ForEach(x =>
                    {
                        // Each imported group must exist in the database by Name, and each stored
                        // setting in that group must have a matching Key in the file; otherwise
                        // the lookup yields null.
                        db.UserSettingGroups.Where(y => y.Name == x.Name).FirstOrDefault().UserSettings.ToList().ForEach(z =>
                        {
                            var dataValue = x.UserSettings.Where(a => a.Key == z.Key).FirstOrDefault().Value;
                            // A null value in the file, or a value equal to the stored one, leaves
                            // the setting unchanged; the " method" test ignores case through
                            // ToLower.
                            if (!z.DisplayName.ToLower().Contains(" method") && (dataValue != null) && (z.Value != dataValue))
                            {
                                //Method settings should not be imported because the method itself will be imported which will alter the specific method setting with the method name
                                z.Value = dataValue;
                            }
                        });
                    });
                }
                if ((importedData.AutoSamplerPositions != null) && importedData.AutoSamplerPositions.Any())
                {
                    importedData.AutoSamplerPositions.ForEach(importedPosition =>
                    {
                        // Positions are matched by number. An existing one takes the file's X and
                        // Y, a missing number is added, and positions absent from the file stay as
                        // they are.
                        var dbPosition = db.AutoSamplerPositions.FirstOrDefault(y => y.Position == importedPosition.Position);
                        if (dbPosition != null)
                        {
                            dbPosition.X = importedPosition.X;
                            dbPosition.Y = importedPosition.Y;
                        }
                        else
                        {
                            db.AutoSamplerPositions.Add(new AutoSamplerPosition
                            {
                                Position = importedPosition.Position,
                                X = importedPosition.X,
                                Y = importedPosition.Y,
                            });
                        }
                    });
                }
                // A single Save commits both the setting changes and the position changes.
                await Save(db);
            }

        }

        private async Task WriteExportedDataToFile<T>(string filePath, T exportingData)
            where T : ExportBase
        {
            try
            {
                // With a missing directory or null data nothing is written, and only an info
                // message is logged.
                if (Directory.Exists(Path.GetDirectoryName(filePath)) && (exportingData != null))
                {
                    // Ignoring reference loops skips navigation properties that lead back to an
                    // object already being written, instead of throwing.
                    var jsonSettings = new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    };
                    var jsonExport = JsonConvert.SerializeObject(exportingData, jsonSettings);
                    // StreamWriter with only a path overwrites any existing file.
                    using (var outputFile = new StreamWriter(filePath))
                    {
                        await outputFile.WriteAsync(jsonExport);
                    }
                }
                else
                {
                    loggingService.LogInfo($"Directory exporting file {filePath} does not exist.", true);
                }
            }
            catch (Exception)
            {
                loggingService.LogInfo($"Error serializing export data {filePath}.", true);
            }
        }

        private async Task<T> GetImportedDataFromFile<T>(string filePath) where T : ExportBase
        {
            try
            {
                if (File.Exists(filePath))
                {
                    using (var reader = File.OpenText(filePath))
                    {
                        var text = await reader.ReadToEndAsync();
                        if (!string.IsNullOrEmpty(text))
                        {
                            var jsonDeserialized = JsonConvert.DeserializeObject<T>(text);
                            // The versions must match exactly, so a file from any other app
                            // version is rejected even if its shape would parse.
                            if (jsonDeserialized.Version == AnalyzerUtils.GetAppVersion())
                            {
                                return jsonDeserialized;
                            }
                            else
                            {
                                loggingService.LogInfo($"Import file indicated different app version. Current version: {AnalyzerUtils.GetAppVersion()}. Import file version: {jsonDeserialized.Version}.", true);
                            }

                        }
                    }
                }
                else
                {
                    loggingService.LogInfo($"Import file {filePath} does not exist.", true);
                }
            }
            catch (Exception)
            {
                loggingService.LogInfo($"Error parsing import file {filePath}.", true);
            }
            // Reached for a missing file, empty text, a version mismatch or any caught exception.
            return null;
        }
    }
}
