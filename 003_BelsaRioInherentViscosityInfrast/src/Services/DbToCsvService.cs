/*
 * Builds CSV text for sample statistics, per-injection pressure measurements and linearity
 * statistics, then writes it to disk. The two private builders each return a StringBuilder holding
 * an optional header line and one data row. The public methods join that text, work out the file
 * path and write it. Output folders either come from the caller or are read from user settings
 * through the settings service. Sample and measurement files are created or overwritten, while
 * linearity results are appended to one running file. Every value is written with its default
 * string formatting and without quoting.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class DbToCsvService : IDbToCsvService
    {
        #region Fields

        private readonly IMeasurementService measurementService;
        private readonly IUserSettingService userSettingService;
        private readonly ILoggingService loggingService;

        #endregion

        public DbToCsvService(IMeasurementService measurementService,
            IUserSettingService userSettingService,
            ILoggingService loggingService)
        {
            this.measurementService = measurementService;
            this.userSettingService = userSettingService;
            this.loggingService = loggingService;
        }

        #region Public

        /// <summary>
        /// Adds one row for each sample that has a SampleStatistic and skips the rest. The header
        /// appears once, before the first included row. For samples [A without statistics, B, C]
        /// the output is the header, B's row and C's row. If no sample has statistics, an empty
        /// file is still created.
        /// </summary>
        public async Task WriteSampleStatistics(List<Sample> samples, string fullFilePath)
        {
            StringBuilder sb = new StringBuilder();
            var includeHeader = true;
            foreach (Sample sample in samples)
            {
                if (sample.SampleStatistic != null)
                {
                    sb.Append(SampleToCsvData(sample, includeHeader));
                    // Cleared only after a row is actually added, so a skipped first sample does
                    // not suppress the header.
                    includeHeader = false;
                }
                
            }

            // File.CreateText overwrites any existing file and does not create missing folders, so
            // the caller's folder must already exist.
            using (StreamWriter outputFile = File.CreateText(fullFilePath))
            {
                await outputFile.WriteAsync(sb.ToString());
            }
        }

        /// <summary>
        /// Writes one sample to a new file in the folder named by the SampleCSVResultsPath setting.
        /// If the setting cannot be read, it logs an error and writes nothing. SampleToCsvData
        /// reads sample.SampleStatistic without a null check, so a sample without statistics throws
        /// here.
        /// </summary>
        public async Task WriteSampleStatistics(Sample sample)
        {
            bool success = userSettingService.TryGetValue(UserSettingKey.SampleCSVResultsPath, out string resultsFolderPath);
            
            if(success)
            {
                // Directory.CreateDirectory does nothing when the folder already exists, so no
                // existence check is needed first.
                Directory.CreateDirectory(resultsFolderPath);

                StringBuilder sb = SampleToCsvData(sample);
                // Uses the local time as month, day, two-digit year, then 24-hour hours, minutes
                // and seconds, followed by the sample Id. For Id 42 this gives the pattern
                // MMddyy_HHmmss_42, which becomes MMddyy_HHmmss_42.csv.
                var fileName = DateTime.Now.ToString("MMddyy_HHmmss") + "_" + sample.Id.ToString();

                //check that the filename doesnt already contain the file extension, if not append it...
                fileName = fileName.EndsWith(".csv") ? fileName : fileName + ".csv";

                //check if the filepath contains a backslash at the end, if not append one
                resultsFolderPath = resultsFolderPath.EndsWith(@"\") ? resultsFolderPath : resultsFolderPath + @"\";

                //ensure that the filename is a valid windows filename. characters like '?' will cause the file to fail to save.
                var regexSearch = new Regex(string.Format("[{0}]",
                    Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))));
                // Replaces every character that is invalid in a file name or path with an
                // underscore, so "a?b.csv" becomes "a_b.csv". Only the file name is cleaned; the
                // folder from settings is used as given.
                fileName = regexSearch.Replace(fileName, "_");

                // Plain concatenation works only because the trailing backslash was added to the
                // folder above.
                var fullFilePath = resultsFolderPath + fileName;

                using (StreamWriter outputFile = File.CreateText(fullFilePath))
                {
                    await outputFile.WriteAsync(sb.ToString());
                }
            }
            else
            {
                // logToUI is false, so a bad setting is only logged and the caller gets no error.
                loggingService.LogError("Failed to parse results file path. Fix user setting for it", logToUI: false);
            }
        }

        /// <summary>
        /// Writes every measurement of one injection as a P1,P2,Ratio row under a fixed header. The
        /// work is synchronous and overwrites any existing file. An injection with no measurements
        /// produces a file with the header only.
        /// </summary>
        public void WriteInjectionMeasurementsToCsv(int injectionId, string filePath, string fileName)
        {
            List<Measurement> measurements = measurementService.GetMeasurements(injectionId);

            StringBuilder sb = new StringBuilder();

            //first, create our header
            var header = "P1,P2,Ratio";
            sb.AppendLine(header);

            //now create our rows of data
            foreach (var measurement in measurements)
            {
                // Interpolated values are formatted with the current culture, in the same column
                // order as the header.
                var row = $"{measurement.P1}," +
                          $"{measurement.P2}," +
                          $"{measurement.Ratio}";

                sb.AppendLine(row);
            }

            //check that the filename doesnt already contain the file extension, if not append it...
            fileName = fileName.EndsWith(".csv") ? fileName : fileName + ".csv";

            //check if the filepath contains a backslash at the end, if not append one
            filePath = filePath.EndsWith(@"\") ? filePath : filePath + @"\";

            //ensure that the filename is a valid windows filename. characters like '?' will cause the file to fail to save.
            var regexSearch = new Regex(string.Format("[{0}]", 
                Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))));
            // Cleans the file name after ".csv" has been appended, so the extension is kept as it
            // is.
            fileName = regexSearch.Replace(fileName, "_");

            var fullFilePath = filePath + fileName;

            //check if the file path already exist, if it doesnt, create it...
            if (!Directory.Exists(filePath))
            {
                // The folder is created only now, after the full path has been built, and just
                // before the write that needs it.
                Directory.CreateDirectory(filePath);
            }

            //now write the file
            File.WriteAllText(fullFilePath, sb.ToString());
        }

        /// <summary>
        /// Appends one linearity row to LinearityResults.csv in the folder named by the
        /// LinearityCSVResultsPath setting. If that setting cannot be read, it returns silently
        /// without logging.
        /// </summary>
        public void WriteLinearityStatistic(LinearityStatistic linearityStatistic)
        {
            bool success = userSettingService.TryGetValue(UserSettingKey.LinearityCSVResultsPath, out string filePath);

            if(success)
            {
                //check if the file path already exist, if it doesnt, create it...
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                //check if the filepath contains a backslash at the end, if not append one
                filePath = filePath.EndsWith(@"\") ? filePath : filePath + @"\";

                // One fixed file name per folder, so every linearity run builds up in the same
                // file.
                filePath += "LinearityResults.csv";

                // The header is written only when the file does not exist yet. Its per-speed
                // columns therefore follow the set count of whichever statistic first creates the
                // file.
                StringBuilder sb = LinearityStatisticsToCsvData(linearityStatistic, !File.Exists(filePath));

                // File.AppendAllText creates the file when it is missing, which is the case the
                // File.Exists check above detected.
                File.AppendAllText(filePath, sb.ToString());
            } 
        }

        #endregion

        #region Private

        /// <summary>
        /// Produces 24 columns: 7 sample fields, 3 timestamps and 14 statistic values. The append
        /// order below must match the header column for column. Setting includeHeader to false
        /// yields just the data row, which is how the list overload stacks many samples under one
        /// header.
        /// </summary>
        private StringBuilder SampleToCsvData(Sample sample, bool includeHeader = true)
        {
            StringBuilder sb = new StringBuilder();

            //first, create our header
            if(includeHeader)
            {
                var header = "SampleId,SampleName,Postion,Volume (mL),Calc. Polymer Weight (g),Act. Concentration (g/dL),Total Sample Weight (g)," +
                    "Dissolution Start Time,Prep Completed Time,Time Analyzed," +
                    "AveragePlateau1,AveragePlateau2,AverageBaseline1,AverageBaseline2," +
                    "RelativeViscosity1,RelativeViscosity2,InherentViscosity1,InherentViscosity2," +
                    "IntrinsicViscosity1,IntrinsicViscosity2,AverageIntrinsicViscosity,AverageInherentViscosity,PercentRsdIntrinsicViscosity,PercentRsdInherentViscosity";

                sb.AppendLine(header);
            }
            

            //now create our rows of data

            sb.Append(sample.Id); 
            sb.Append(","); 
            sb.Append(sample.Name); 
            sb.Append(",");
            // A missing autosampler position leaves an empty cell, because appending a null value
            // adds nothing.
            sb.Append(sample.AutoSamplerPosition?.Position); 
            sb.Append(","); 
            sb.Append(sample.Volume); 
            sb.Append(","); 
            sb.Append(sample.CalculatedPolymerWeight); 
            sb.Append(","); 
            sb.Append(sample.ActualConcentration); 
            sb.Append(","); 
            sb.Append(sample.TotalSampleWeight); 
            sb.Append(",");
            sb.Append(sample.DissolutionStartTime); 
            sb.Append(","); 
            sb.Append(sample.PrepCompletionTime); 
            sb.Append(","); 
            sb.Append(sample.TimeSampleAnalyzed); 
            sb.Append(",");
            // Requires SampleStatistic to be non-null; only the list overload filters out samples
            // that lack it.
            sb.Append(sample.SampleStatistic.AveragePlateau1); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.AveragePlateau2); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.AverageBaseline1); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.AverageBaseline2); 
            sb.Append(",");
            sb.Append(sample.SampleStatistic.RelativeViscosity1); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.RelativeViscosity2); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.InherentViscosity1); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.InherentViscosity2); 
            sb.Append(",");
            sb.Append(sample.SampleStatistic.IntrinsicViscosity1); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.IntrinsicViscosity2); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.AverageIntrinsicViscosity); 
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.AverageInherentViscosity); 
            sb.Append(",");
            sb.Append(sample.SampleStatistic.PercentRsdIntrinsicViscosity);
            sb.Append(","); 
            sb.Append(sample.SampleStatistic.PercentRsdInherentViscosity);

            //close the row
            sb.AppendLine();

            return sb;
        }

        /// <summary>
        /// Builds 7 fixed columns, then 8 columns for each linearity set, then 2 pass-criteria
        /// columns. With 3 sets that is 7 + 24 + 2 = 33 columns. Each header segment and each
        /// per-set value ends with a comma, so the last two columns follow without a gap.
        /// </summary>
        private StringBuilder LinearityStatisticsToCsvData(LinearityStatistic linearityStatistic, bool includeHeader = true)
        {
            StringBuilder sb = new StringBuilder();
            // The sets are fetched once and reused, so the header and the row loop use the same
            // count.
            List<LinearitySet> linearitySets = linearityStatistic.GetLinearitySets();

            //first, create our header
            if(includeHeader)
            {
                var header = $"LinearityStatisticId,Date,HasPassed,P1Offset (psi),P1Gain,P2Offset (psi),P2Gain,";

                for (int i = 0; i < linearitySets.Count; i++)
                {
                    // Speed numbers start at 1, so set index 0 becomes the Speed1 columns.
                    header += $"Speed{i+1}HasPassed,";
                    header += $"Speed{i+1}Date,";
                    header += $"Speed{i + 1}P1Mean,";
                    header += $"Speed{i + 1}P2Mean,";
                    header += $"Speed{i + 1}RatioMean,";
                    header += $"Speed{i + 1}PercentDiffMinMeanToBaseline,";
                    header += $"Speed{i + 1}PercentDiffMaxMeanToBaseline,";
                    header += $"Speed{i + 1}PercentDiffRatioMinMax,";
                }

                header += "PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow,PassCriteriaPercentDiffRatioMinMax";

                sb.AppendLine(header);
            }
            

            //now create our row of data
            sb.Append(linearityStatistic.Id);
            sb.Append(",");
            sb.Append(linearityStatistic.Date);
            sb.Append(",");
            sb.Append(linearityStatistic.HasPassed);
            sb.Append(",");
            sb.Append(linearityStatistic.P1Offset);
            sb.Append(",");
            sb.Append(linearityStatistic.P1Gain);
            sb.Append(",");
            sb.Append(linearityStatistic.P2Offset);
            sb.Append(",");
            sb.Append(linearityStatistic.P2Gain);
            sb.Append(",");

            // Appends the same 8 fields in the same order as the per-speed header block.
            for(int i = 0; i < linearitySets.Count; i++) 
            {
                sb.Append(linearitySets[i].HasPassed);
                sb.Append(",");
                sb.Append(linearitySets[i].Date);
                sb.Append(",");
                sb.Append(linearitySets[i].P1Mean);
                sb.Append(",");
                sb.Append(linearitySets[i].P2Mean);
                sb.Append(",");
                sb.Append(linearitySets[i].RatioMean);
                sb.Append(",");
                sb.Append(linearitySets[i].PercentDiffMinMeanToBaseline);
                sb.Append(",");
                sb.Append(linearitySets[i].PercentDiffMaxMeanToBaseline);
                sb.Append(",");
                sb.Append(linearitySets[i].PercentDiffRatioMinMax);
                sb.Append(",");
            }

            sb.Append(linearityStatistic.PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow);
            sb.Append(",");
            sb.Append(linearityStatistic.PassCriteriaPercentDiffRatioMinMax);

            //close the row
            sb.AppendLine();

            return sb;
        }

        #endregion
    }
}
