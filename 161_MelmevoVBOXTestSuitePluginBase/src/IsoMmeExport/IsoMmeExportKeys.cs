/*
 * Holds the IsoMmeExport menu key constant and the grades of unit compatibility that a check can
 * report.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport
{
    public static class IsoMmeExportKeys
    {
        public const string MenuKey = "IsoMmeExport";
    }

    public enum UnitCompatibility
    {
        Ok,
        OkWithConversion,
        Unknown,
        SourceEmpty,
        Incompatible
    }
}
