namespace Melmevo.FileRoutines
{
    using MelmevoDataFile;
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Dictionary extension methods.
    /// </summary>
    public static class DictionaryExtensionMethods
    {
        /// <summary>
        /// Get and determine firmware version.
        /// </summary>
        /// <param name="this">The virtual .vbo file.</param>
        /// <returns>Firmware version.</returns>
        public static Version FirmwareVersion(this VbbFile @this)
        {
            // With no "PPC Version" entry FirstOrDefault gives the default entry, whose
            // ValueAsString is read here; a null Dictionaries makes the whole chain null.
            return GetVersion(@this.Dictionaries?.FirstOrDefault(d => d.Key == "PPC Version").ValueAsString.Trim());
        }

        /// <summary>
        /// Expects "NN.NN build NNNN" at the start: "03.12 build 0457" gives 3.12.457, the build
        /// read from position 12 to the end. Null or non-matching text gives 0.0.
        /// </summary>
        private static Version GetVersion(string s) =>
            s != null && Regex.Match(s, "[0-9]{2}\\.[0-9]{2} build [0-9]{4}").Success ? new Version(int.Parse(s.Substring(0, 2)), int.Parse(s.Substring(3, 2)), int.Parse(s.Substring(12))) : new Version();
    }
}
