/*
 * Holds the version string that every export model inherits.
 */
namespace BelsaRio.InherentViscosity.Services.ExportModels
{
    public class ExportBase
    {
        public string Version { get; set; }
    }
}
