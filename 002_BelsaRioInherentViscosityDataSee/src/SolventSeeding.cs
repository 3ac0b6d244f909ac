/*
 * Seeds the solvent table with eight solvents, each with a name, a density at 25C and a
 * temperature coefficient, but only when the table holds no rows at all. Unlike the status
 * seeding, existing rows are never compared or updated, so editing a value in GetSolvents changes
 * nothing in a database that already has solvents.
 */
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Seeding
{
    public static class SolventSeeding
    {
        public static void ReconcileSeededSolvents(DataContext context)
        {
            // The check is all-or-nothing: if even one solvent exists, none of the seeds are
            // added, so a new entry here reaches only empty tables.
            if (!context.Solvents.Any())
            {
                foreach (Solvent solvent in GetSolvents())
                {
                    context.Solvents.Add(solvent);
                }
            }
        }

        /// <summary>
        /// Builds new instances on each call, so entities handed to the context are never shared
        /// between calls.
        /// </summary>
        public static Solvent[] GetSolvents()
        {
            Solvent[] solvents =
            {
                new Solvent
                {
                    Name = "Cyclohexanone",
                    DensityAt25C = 0.9429,
                    TemperatureCoefficient = 0.001
                },
                new Solvent
                {
                    Name = "Formic Acid (90%)",
                    DensityAt25C = 1.2139,
                    TemperatureCoefficient = 0.001
                },
                new Solvent
                {
                    Name = "HFIP",
                    DensityAt25C = 1.6053,
                    TemperatureCoefficient = 0.0016
                },
                new Solvent
                {
                    Name = "Mecl2",
                    DensityAt25C = 1.36,
                    TemperatureCoefficient = 0.01
                },
                new Solvent
                {
                    Name = "Phenol/TCE",
                    DensityAt25C = 1.23,
                    TemperatureCoefficient = 0.000923
                },
                new Solvent
                {
                    Name = "THF",
                    DensityAt25C = 0.8839,
                    TemperatureCoefficient = 0.0012
                },
                new Solvent
                {
                    Name = "Chloroform",
                    DensityAt25C = 1.4768,
                    TemperatureCoefficient = 0.0008
                },
                new Solvent
                {
                    Name = "Toluene",
                    DensityAt25C = 0.8617,
                    TemperatureCoefficient = 0.0012
                },
            };
            return solvents;
        }

    }
}
