namespace Melmevo.WPF.Controls.Properties
{
    using System.IO;

    /// <summary>
    /// The assembly's strings (Resources.resx) and cursors (Resources/*.cur).
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.WPF.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Avg => ResourceManager.GetString("Avg", Culture);

        public static string Min => ResourceManager.GetString("Min", Culture);

        public static string Max => ResourceManager.GetString("Max", Culture);

        public static string Delta => ResourceManager.GetString("Delta", Culture);

        public static string StdDev => ResourceManager.GetString("StdDev", Culture);

        public static string AtStart => ResourceManager.GetString("AtStart", Culture);

        public static string AtEnd => ResourceManager.GetString("AtEnd", Culture);

        public static string Current => ResourceManager.GetString("Current", Culture);

        public static string PreviousChannelTitle => ResourceManager.GetString("PreviousChannelTitle", Culture);

        public static string RateOfChangeChannelTitle => ResourceManager.GetString("RateOfChangeChannelTitle", Culture);

        public static string IntegrationChannelTitle => ResourceManager.GetString("IntegrationChannelTitle", Culture);

        public static string AccumulativeChannelTitle => ResourceManager.GetString("AccumulativeChannelTitle", Culture);

        public static string Columns => ResourceManager.GetString("Columns", Culture);

        public static string Channels => ResourceManager.GetString("Channels", Culture);

        public static string OK => ResourceManager.GetString("OK", Culture);

        public static string Cancel => ResourceManager.GetString("Cancel", Culture);

        public static string Yes => ResourceManager.GetString("Yes", Culture);

        public static string No => ResourceManager.GetString("No", Culture);

        public static string TotalBars => ResourceManager.GetString("TotalBars", Culture);

        public static string TargetValue => ResourceManager.GetString("TargetValue", Culture);

        public static string TargetRange => ResourceManager.GetString("TargetRange", Culture);

        public static string Tolerance => ResourceManager.GetString("Tolerance", Culture);

        public static string TooSmallValidationError => ResourceManager.GetString("TooSmallValidationError", Culture);

        public static string TooLargeValidationError => ResourceManager.GetString("TooLargeValidationError", Culture);

        public static string EmptyValidationError => ResourceManager.GetString("EmptyValidationError", Culture);

        public static string InvalidNumericValue => ResourceManager.GetString("InvalidNumericValue", Culture);

        public static string LengthyChannelNameWarning => ResourceManager.GetString("LengthyChannelNameWarning", Culture);

        public static string MissingColumn => ResourceManager.GetString("MissingColumn", Culture);

        public static string ExpressionElementChannelUnavailable => ResourceManager.GetString("ExpressionElementChannelUnavailable", Culture);

        public static string AlertCondition => ResourceManager.GetString("AlertCondition", Culture);

        public static string SmoothingLevel => ResourceManager.GetString("SmoothingLevel", Culture);

        public static string DecimalPlaces => ResourceManager.GetString("DecimalPlaces", Culture);

        public static string DoubleClickToEdit => ResourceManager.GetString("DoubleClickToEdit", Culture);

        public static string ClickToEdit => ResourceManager.GetString("ClickToEdit", Culture);

        public static string Sync => ResourceManager.GetString("Sync", Culture);

        public static string Prop => ResourceManager.GetString("Prop", Culture);

        public static string Phase1 => ResourceManager.GetString("Phase1", Culture);

        public static string Phase2 => ResourceManager.GetString("Phase2", Culture);

        public static string SamplePoint => ResourceManager.GetString("SamplePoint", Culture);

        public static string OneBitTime => ResourceManager.GetString("OneBitTime", Culture);

        public static string PreviousBit => ResourceManager.GetString("PreviousBit", Culture);

        public static string NextBit => ResourceManager.GetString("NextBit", Culture);

        public static string Subject => ResourceManager.GetString("Subject", Culture);

        public static byte[] IBeamCursor => ReadCursor("IBeamCursor");

        public static byte[] GrabCursor => ReadCursor("GrabCursor");

        public static byte[] ZoomInCursor => ReadCursor("ZoomInCursor");

        public static byte[] ZoomOutCursor => ReadCursor("ZoomOutCursor");

        public static byte[] HSplitCursor => ReadCursor("HSplitCursor");

        public static string None => ResourceManager.GetString("None", Culture);

        public static string EqualTo => ResourceManager.GetString("EqualTo", Culture);

        public static string NotEqualTo => ResourceManager.GetString("NotEqualTo", Culture);

        public static string LessThan => ResourceManager.GetString("LessThan", Culture);

        public static string LessOrEqualTo => ResourceManager.GetString("LessOrEqualTo", Culture);

        public static string GreaterThan => ResourceManager.GetString("GreaterThan", Culture);

        public static string GreaterOrEqualTo => ResourceManager.GetString("GreaterOrEqualTo", Culture);

        public static string Between => ResourceManager.GetString("Between", Culture);

        public static string NotBetween => ResourceManager.GetString("NotBetween", Culture);

        private static byte[] ReadCursor(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Melmevo.WPF.Controls.Resources." + name + ".cur"))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
