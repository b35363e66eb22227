using System.Globalization;
using System.Resources;

namespace Melmevo.SatGen.Core
{
    /// <summary>The library's own strings (Properties/Strings.resx).</summary>
    internal static class Strings
    {
        internal static readonly ResourceManager ResourceManager =
            new ResourceManager("Melmevo.SatGen.Core.Strings", typeof(Strings).Assembly);

        internal static string Get(string name) => ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
    }

    /// <summary>The messages of the outputs.</summary>
    internal sealed class Language
    {
        public static Language Default { get; } = new Language();

        public string EditableScenario_ERROR_UnknownError => Strings.Get(nameof(EditableScenario_ERROR_UnknownError));

        public string LabSatOutput_ERROR_NoSerialPortSelected => Strings.Get(nameof(LabSatOutput_ERROR_NoSerialPortSelected));

        public string SerialOutput_ERROR_CouldNotInitialise => Strings.Get(nameof(SerialOutput_ERROR_CouldNotInitialise));
    }

    /// <summary>The texts of the output parameters.</summary>
    internal static class StringData
    {
        public static string AdditionalOutput_UnknownDeviceSerialNumber => Strings.Get(nameof(AdditionalOutput_UnknownDeviceSerialNumber));

        public static string SatGen_LabSat4RT_Search_NonLabSatDevice => Strings.Get(nameof(SatGen_LabSat4RT_Search_NonLabSatDevice));

        public static string SatGen_LabSat4RT_Search_InvalidIPAddress => Strings.Get(nameof(SatGen_LabSat4RT_Search_InvalidIPAddress));
    }

    /// <summary>The script parser's texts.</summary>
    internal static class Resources
    {
        public static string CoreSatGenScriptParsingErrorFunctionMessageSeparator => Strings.Get(nameof(CoreSatGenScriptParsingErrorFunctionMessageSeparator));
    }

    /// <summary>The serial number forms of the live LabSats (digits only).</summary>
    internal static class RegexStrings
    {
        public const string LabSatRTSerialNumberRegEx = @"^[0-9]+$";

        public const string LabSat4RTSerialNumberRegEx = @"^[0-9]+$";
    }
}
