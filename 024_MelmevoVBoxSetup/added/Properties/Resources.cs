namespace Melmevo.VBox.Setup.Properties
{
    /// <summary>
    /// Texts that ModuleSetup shows while it connects to a unit.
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
    }
}
