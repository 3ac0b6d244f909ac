/*
 * Carries the settings data for an export, namely the user setting groups and autosampler
 * positions, plus the inherited version.
 */
using BelsaRio.InherentViscosity.Data.Entities;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Services.ExportModels
{
    public class AppSettingsExport : ExportBase
    {
        public List<UserSettingGroup> UserSettingGroups { get; set; }
        public List<AutoSamplerPosition> AutoSamplerPositions { get; set; }
    }
}
