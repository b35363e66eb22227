namespace Melmevo.WPF.Controls.CAN.Properties
{
    /// <summary>
    /// Texts of the CAN controls: file dialog texts and validation messages.
    /// </summary>
    public static class Resources
    {
        public static string AllFiles => "All files";
        public static string DbcAndRefFiles => "DBC and reference files";
        public static string LoadTitle => "Load a CAN database";
        public static string VehicleDbVersion => "Vehicle database version";
        public static string ThisFieldMayNotBeEmpty => "This field may not be empty";
        public static string NamesMustStartWithAllowedCharacters => "Names must start with a letter or an underscore";
        public static string NamesCanOnlyContainAllowedCharacters => "Names can only contain letters, digits, underscores and spaces";
        public static string AMultiplexorMustBeSelected => "A multiplexor must be selected";
        public static string AMultiplexorValueMustBeSpecified => "A multiplexor value must be specified";
        public static string MessageIdentifierIntegerInRangeRequired => "The identifier must be a whole number from 0 to {0}";
        public static string Save => "Save";
        public static string Cancel => "Cancel";
        public static string EditSignal => "Edit signal";
        public static string TheSelectedSignalIsNotAMultiplexor => "The selected signal is not a multiplexor";
        public static string Log => "Log";
        public static string Properties => "Properties";
    }
}
