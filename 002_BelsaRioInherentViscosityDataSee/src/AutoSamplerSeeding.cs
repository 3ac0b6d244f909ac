/*
 * Builds twenty autosampler position records for seeding, each with equal Id and Position values
 * and X and Y left at zero.
 */
namespace BelsaRio.InherentViscosity.Data.Seeding
{
    using BelsaRio.InherentViscosity.Data.Entities;

    /// <summary>
    /// Generates AutoSamplerPositions.
    /// </summary>
    public class AutoSamplerSeeding
    {
        /// <summary>
        /// Loads AutoSamplerPositions.
        /// </summary>
        /// <returns>Array of AutoSamplerPositions.</returns>
        public static AutoSamplerPosition[] GetAutoSamplerPositions()
        {
            AutoSamplerPosition[] positions = new AutoSamplerPosition[20];
            for (int i = 0; i < positions.Length; i++)
            {
                // Index i maps to i + 1, so the ids run from 1 to 20 and none is zero.
                positions[i] = new AutoSamplerPosition
                {
                    Id = i + 1,
                    Position = i + 1,
                    X = 0,
                    Y = 0
                };
            }

            // Each call builds and returns a new array.
            return positions;
        }
    }
}
