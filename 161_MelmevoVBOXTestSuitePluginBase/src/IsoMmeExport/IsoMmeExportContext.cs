/*
 * Holds the plugin and the test classification values that IsoMmeExportService copies into the
 * exported file, along with the preset channel map and the allowed scenario and type lists; the
 * whole object is passed to the export dialog.
 */
using System.Collections.Generic;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport
{
    public class IsoMmeExportContext
    {
        public PluginViewModelBase Plugin { get; set; }

        public string Scenario { get; set; }

        public string TypeOfTest { get; set; }

        public string Subtype { get; set; }

        public string ImpactSide { get; set; }

        public int? ImpactLocationPercent { get; set; }

        public string NameTob2 { get; set; }

        public string DriverState { get; set; }

        public string LaneDepartureSide { get; set; }

        public RobustnessLayer RobustnessLayer { get; set; }

        public IDictionary<string, string> PreSetChannelMap { get; set; }

        public IEnumerable<string> AllowedScenarios { get; set; }

        public IEnumerable<string> AllowedTypes { get; set; }
    }
}
