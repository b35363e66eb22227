/*
 * Cleans signal names and units by rules fixed at construction: optional short wheel names for
 * names, optional removal of non-alphanumeric characters, and optional length limits. SanitizeName
 * and SanitizeUnits share one path; they differ only in whether short names apply and which limit
 * is used.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Melmevo.WPF.Controls.CAN.Extensions;

namespace Melmevo.WPF.Controls.CAN.Services
{
    public class TextService
    {
        public TextService(
            bool useShortWheelNames = false,
            bool removeNonAlphanumericCharacters = false,
            uint maximumLengthOfName = 0,
            uint maximumLengthOfUnits = 0)
        {
            UseShortWheelNames = useShortWheelNames;
            RemoveNonAlphanumericCharacters = removeNonAlphanumericCharacters;
            MaximumLengthOfName = maximumLengthOfName;
            MaximumLengthOfUnits = maximumLengthOfUnits;
        }
        
        private bool UseShortWheelNames { get; }

        private bool RemoveNonAlphanumericCharacters { get; }

        public uint MaximumLengthOfName { get; private set; }

        public uint MaximumLengthOfUnits { get; private set; }

        public string SanitizeName(string currentText) => SanitizeText(currentText, true);
        public string SanitizeUnits(string currentText) => SanitizeText(currentText, false);

        private string SanitizeText(string currentText, bool isName)
        {
            var text = currentText;
            if (isName && UseShortWheelNames)
            {
                text = text.GetShortText();
            }

            // Runs after the short-name step and before truncation; with short names off and a
            // name limit of 5, "Wheel Speed FL" becomes "Wheel_Speed_FL" and then "Wheel".
            if (RemoveNonAlphanumericCharacters)
            {
                text = ReplaceNonAlphanumericCharacters(text);
            }

            // A limit of 0 means no truncation, so with every option off the input, even null, is
            // returned unchanged.
            var maximumLength = isName ? MaximumLengthOfName : MaximumLengthOfUnits;
            if (maximumLength != 0)
            {
                // Take counts UTF-16 characters and keeps the first maximumLength of them.
                text = new string(text.Take((int)maximumLength).ToArray());
            }

            return text;
        }

        internal static string ReplaceNonAlphanumericCharacters(string signalName)
        {
            // Whitespace becomes underscores first; because \w includes the underscore, they
            // survive the next step, so "Temp (°C) 2" gives "Temp_C_2".
            var whitespace = new Regex("[\\s]");
            signalName = whitespace.Replace(signalName, "_");
            // The pattern also matches empty strings, but replacing those with nothing leaves the
            // text unchanged.
            var nonWordCharacters = new Regex("([^\\w]*)");
            signalName = nonWordCharacters.Replace(signalName, string.Empty);
            return signalName;
        }
    }
}
