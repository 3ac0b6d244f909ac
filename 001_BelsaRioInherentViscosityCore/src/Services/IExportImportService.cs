/*
 * Exports and imports method builder data and app settings to and from file paths.
 */
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IExportImportService
{
    Task ExportMethodBuilder(string filePath);
    Task ImportMethodBuilder(string filePath);
    Task ExportAppSettings(string filePath);
    Task ImportAppSettings(string filePath);
}
