using System.Globalization;
using System.Resources;

namespace Melmevo.FileRoutines.Win.Properties
{
    /// <summary>
    /// Strongly-typed access to the strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Melmevo.FileRoutines.Win.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string AllCanDatabaseFiles => ResourceManager.GetString("AllCanDatabaseFiles", Culture);
        internal static string AllDataFiles => ResourceManager.GetString("AllDataFiles", Culture);
        internal static string AllFilesFilter => ResourceManager.GetString("AllFilesFilter", Culture);
        internal static string AllSplitFiles => ResourceManager.GetString("AllSplitFiles", Culture);
        internal static string CanTranFilter => ResourceManager.GetString("CanTranFilter", Culture);
        internal static string CirFilter => ResourceManager.GetString("CirFilter", Culture);
        /// <summary>
        /// The VCI to REF converter program that the REF export runs. It is not in the tree, so
        /// the REF export stops here with this message (README).
        /// </summary>
        internal static byte[] VCItoREF => (byte[])ResourceManager.GetObject("VCItoREF", Culture)
            ?? throw new System.InvalidOperationException("The VCI to REF converter program (resource VCItoREF) is not in the tree.");

        internal static string DbcFilter => ResourceManager.GetString("DbcFilter", Culture);
        internal static string DbnFilter => ResourceManager.GetString("DbnFilter", Culture);
        internal static string DsfFilter => ResourceManager.GetString("DsfFilter", Culture);
        internal static string GoogleEarthFileFilter => ResourceManager.GetString("GoogleEarthFileFilter", Culture);
        internal static string LaneFilesFilter => ResourceManager.GetString("LaneFilesFilter", Culture);
        internal static string RefFilter => ResourceManager.GetString("RefFilter", Culture);
        internal static string RsfFilter => ResourceManager.GetString("RsfFilter", Culture);
        internal static string SaveFileAs => ResourceManager.GetString("SaveFileAs", Culture);
        internal static string SaveSplitFile => ResourceManager.GetString("SaveSplitFile", Culture);
        internal static string SelectFileToLoad => ResourceManager.GetString("SelectFileToLoad", Culture);
        internal static string SelectSplitFile => ResourceManager.GetString("SelectSplitFile", Culture);
        internal static string SplFilter => ResourceManager.GetString("SplFilter", Culture);
        internal static string VbbFilter => ResourceManager.GetString("VbbFilter", Culture);
        internal static string VbcFilter => ResourceManager.GetString("VbcFilter", Culture);
        internal static string VboFilter => ResourceManager.GetString("VboFilter", Culture);
        internal static string VciFilter => ResourceManager.GetString("VciFilter", Culture);

    }
}
