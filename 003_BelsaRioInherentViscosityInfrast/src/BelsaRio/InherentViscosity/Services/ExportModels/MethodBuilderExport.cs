/*
 * Carries the embedded command methods for an export, together with the version string inherited
 * from ExportBase.
 */
using BelsaRio.InherentViscosity.Data.Entities;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Services.ExportModels
{
    public class MethodBuilderExport : ExportBase
    {
        public List<EmbeddedCommandMethod> EmbeddedCommandMethods { get; set; }
    }
}
