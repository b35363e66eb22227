using System;
using System.Text.RegularExpressions;

namespace Melmevo.Core
{
    /// <summary>
    /// The firmware version held in a unit's settings memory as a zero-terminated text field.
    /// </summary>
    public static class FirmwareVersionExtensions
    {
        /// <summary>
        /// The first version number (major.minor[.build[.revision]]) in the text; an empty version
        /// (0.0) when the text holds none.
        /// </summary>
        public static Version GetMelmevoModuleFirmwareVersion(this sbyte[] versionString)
        {
            var text = new char[versionString?.Length ?? 0];
            int length = 0;
            while (length < text.Length && versionString[length] != 0)
            {
                text[length] = (char)(byte)versionString[length];
                length++;
            }

            Match match = Regex.Match(new string(text, 0, length), @"\d+(\.\d+){1,3}");
            return match.Success && Version.TryParse(match.Value, out Version version) ? version : new Version();
        }
    }
}
