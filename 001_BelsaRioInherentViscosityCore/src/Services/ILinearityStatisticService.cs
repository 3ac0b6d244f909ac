using BelsaRio.InherentViscosity.Core.Models;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    /// <summary>
    /// This interface is for handling Linearity Statistic information.
    /// </summary>
    public interface ILinearityStatisticService
    {
        /// <summary>
        /// This method saves the Linearity Statistics passed in by the Inherent Viscosity Analyzer.
        /// </summary>
        /// <param name="linearityStatistic">The Linearity Statistic that will be saved.</param>
        /// <returns>A Task containing the Linearity Statistic.</returns>
        Task<LinearityStatistic> CreateLinearityStatistic(LinearityStatistic linearityStatistic);
    }
}
