using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    /// <summary>
    /// This is the interface to handle Measurements.
    /// </summary>
    public interface IMeasurementService
    {
        /// <summary>
        /// This method retrieves a list of measurements based on the associated injection id.
        /// </summary>
        /// <param name="injectionId">The id in which the measurements are tied to.</param>
        /// <returns>A list of Measurement objects.</returns>
        List<Measurement> GetMeasurements(int injectionId);

        /// <summary>
        /// This method retrieves a list of measurements based on the associated sample id.
        /// </summary>
        /// <param name="sampleId">The id in which the measurements are tied to.</param>
        /// <param name="isFirstInjection">The value is whether or not the measurement is tied to a first injection.</param>
        /// <returns>A list of Measurement objects.</returns>
        List<Measurement> GetMeasurements(int sampleId, bool isFirstInjection);

        /// <summary>
        /// This method creates multiple measurements based on a List of Measurement objects.
        /// </summary>
        /// <param name="measurements">The List of Measurement objects</param>
        Task CreateMeasurements(List<Measurement> measurements);
    }
}
