namespace Melmevo.FileRoutines
{
    /// <summary>
    /// The strings of Properties.Resources that the files naming the older Resources class use.
    /// </summary>
    internal partial class Resources
    {
        internal static string FileFormatNotRecognised => Properties.Resources.FileFormatNotRecognised;

        internal static string IncompatibleConfigurationFile => ResourceManager.GetString(nameof(IncompatibleConfigurationFile), resourceCulture);

        internal static string InternalADChannel => Properties.Resources.InternalADChannel;

        internal static string LoadingFile => Properties.Resources.LoadingFile;

        internal static string RsfFileFor => Properties.Resources.RsfFileFor;

        internal static string SubType => Properties.Resources.SubType;

        internal static string UnableToLocateFile => Properties.Resources.UnableToLocateFile;

        internal static string UnknownRefFileVersion => Properties.Resources.UnknownRefFileVersion;

        internal static string VersionOfFileNotSupported => Properties.Resources.VersionOfFileNotSupported;

        internal static string ProblemOccurredLoadingFile => Properties.Resources.ProblemOccurredLoadingFile;

        internal static string RmsFilter => Properties.Resources.RmsFilter;

        internal static string RsfFileForIncorrectUnit => Properties.Resources.RsfFileForIncorrectUnit;

        internal static string RsfFilter => Properties.Resources.RsfFilter;

        internal static string SerialNumber => Properties.Resources.SerialNumber;

        internal static string StandAloneModuleSettingsFilter => Properties.Resources.StandAloneModuleSettingsFilter;

        internal static string UnitConnectedIs => Properties.Resources.UnitConnectedIs;

        internal static string AllConfigFilesFilter => Properties.Resources.AllConfigFilesFilter;

        internal static string RcfFilter => Properties.Resources.RcfFilter;

        internal static string VbcFilter => Properties.Resources.VbcFilter;
    }
}
