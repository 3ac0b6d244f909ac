/*
 * Writes database data to CSV. It can write one injection's measurements to a named file, sample
 * statistics for one sample or for a list at a full path, and a single linearity statistic.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IDbToCsvService
{
    void WriteInjectionMeasurementsToCsv(int injectionId, string filePath, string fileName);
    
    Task WriteSampleStatistics(Sample sample);
    Task WriteSampleStatistics(List<Sample> samples, string fullFilePath );
    
    void WriteLinearityStatistic(LinearityStatistic linearityStatistic);
}
