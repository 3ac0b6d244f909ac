using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    /// <summary>
    /// This interface defines the various methods that may be used to manipulate Solvents in the application.
    /// </summary>
    public interface ISolventService
    {
        /// <summary>
        /// This method retrieves a Solvent based on the solvent's id.
        /// </summary>
        /// <param name="id">The unique id number of the Solvent.</param>
        /// <returns>The Solvent object.</returns>
        Solvent GetSolvent(int id);

        /// <summary>
        /// This method takes a Solvent and inputs it into the database.
        /// </summary>
        /// <returns>A task that will return a Solvent.</returns>
        Task<Solvent> CreateSolvent();

        /// <summary>
        /// This method retrieves a List of Solvents from the database.
        /// </summary>
        /// <returns>A List of Solvent objects.</returns>
        List<Solvent> GetSolvents();

        /// <summary>
        /// This method allows the user to remove a Solvent from the database.
        /// </summary>
        /// <param name="solvent">The Solvent being deleted form the database.</param>
        Task DeleteSolvent(Solvent solvent);

        /// <summary>
        /// This method allows the user to update an existing Solvent in the database.
        /// </summary>
        /// <param name="solvent">The Solvent that is being updated.</param>
        Task<Solvent> UpdateSolvent(Solvent solvent);
    }
}
