namespace Melmevo.FileRoutines
{
    /// <summary>
    /// The File Processor plug-ins that import this namespace name the library's file filters as
    /// <c>FileRoutines.Resources</c>, which finds this class first; the strings are the library's own.
    /// </summary>
    public partial class FileRoutines
    {
        public static class Resources
        {
            public static string VboFilter => Properties.Resources.VboFilter;

            public static string DbnFilter => Properties.Resources.DbnFilter;

            public static string VbcFilter => Properties.Resources.VbcFilter;

            // The strings this class's own open dialog names.
            internal static string VBOFileFilter => Melmevo.FileRoutines.Resources.VBOFileFilter;

            internal static string DBNFileFilter => Melmevo.FileRoutines.Resources.DBNFileFilter;

            internal static string SelectFile => Melmevo.FileRoutines.Resources.SelectFile;
        }
    }
}
