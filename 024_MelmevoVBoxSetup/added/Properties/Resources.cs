namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// Texts that ModuleSetup shows while it connects to a unit, and the file filters and messages of the
    /// module pages (the same texts as the file routines' resources).
    /// </summary>
    internal static class Resources
    {
        internal static string Information => "Information";
        internal static string Cancel => "Cancel";
        internal static string CommunicationError => "Communication error.";
        internal static string CommunicationErrorPowerCycleUnit => "Communication error. Please power cycle the unit and try again.";
        internal static string PleaseTryAgain => "Please try again.";
        internal static string VBoxIsBusy => "The unit is busy.";
        internal static string LibraryNotFound => "No setup library was found for the connected unit.";
        internal static string UnitNotInStandAloneMode => "The unit is not in stand-alone mode.";
        internal static string EepromDownloadError => "The unit's settings could not be read.";
        internal static string UnitNotSupported => "The connected unit is not supported.";
        internal static string UnknownUnit => "Unknown unit.";
        internal static string PortBusyRequestingCAN => "The port is busy requesting CAN information.";
        internal static string WaitingForCAN => "Waiting for CAN information...";
        internal static string AutoDetectQuery => "Search for the unit's baud rate?";
        internal static string AutoDetectBaudRate => "Searching for the unit's baud rate, trying {0}...";
        internal static string BaudRateDetected => "Baud rate detected: {0}";
        internal static string AllConfigFilesFilter => "All Vehicle Configuration Files (*.RCF;*.VCC)|*.RCF;*.VCC|All Module Configuration Files (*.cfg;*.sscfg)|*.cfg;*.sscfg|All Files (*.*)|*.*";
        internal static string AllFilesFilter => "All Files (*.*)|*.*";
        internal static string FileFormatNotRecognised => "File Format Not Recognised";
        internal static string ProblemOccurredLoadingFile => "File not supported";
        internal static string RcfFilter => "Melmevo Data File (*.RCF)|*.RCF";
        internal static string RsfFilter => "Melmevo Subtype File (*.RSF)|*.RSF";
        internal static string Split => "Split";
        internal static string StartFinish => "Start/Finish";
        internal static string VbcFilter => "Melmevo CanCfg files (*.VBCcan)|*.VBCcan";
        internal static string LaneFilesFilterVBB_VBC_VBO => "Lane Files (*.VBB;*.VBC;*.VBO)|*.VBB;*.VBC;*.VBO";
        internal static string SelectFileToLoad => "Select file to load";
    }
}
