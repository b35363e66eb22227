using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Class with functions related to parsing Tyre Regex expressions
    /// </summary>
    internal static class TyreRegex
    {
        /// <summary>
        /// Regex pattern to search for the load index, and speed rating
        /// </summary>
        private const string LoadIndexAndSpeedRatingRegex = "((^([0-9]{1,3} *[A-Z] *))|^)";

        /// <summary>
        /// Regex pattern to search for the Ply rating, or
        /// </summary>
        private const string PlyRatingRegex = "(( *[0-9]{2} *[A-Z]{2}$)|$)";

        /// <summary>
        /// Regex pattern to search for the tyre size
        /// </summary>
        private const string TyreSizeRegex = "([0-9]{2,3}(\\.|( */ *))[0-9]{1,2} *[rR-] *[0-9]{2})";

        /// <summary>
        /// Regex pattern to search for the tyre load index, speed rating, tyre size and ply rating.
        /// </summary>
        private const string TyreDesignationRegex = "((^([0-9]{1,3} *[A-Z] *))|^)([0-9]{2,3}(\\.|( */ *))[0-9]{1,2} *[rR-] *[0-9]{2})(( *[0-9]{2} *[A-Z]{2}$)|$)";

        /// <summary>
        /// Checks the tyre description against the regex.
        /// </summary>
        /// <param name="description">Tyre description to check</param>
        /// <returns>Valid or Not</returns>
        internal static bool CheckDescription(string description)
        {
            // TyreDesignationRegex is the three part patterns joined in order, so a change to one
            // part must be repeated here. For example, "91V 205/55R16 10PR" matches. A null
            // description throws ArgumentNullException.
            return Regex.Match(description, TyreDesignationRegex, RegexOptions.None).Success;
        }

        /// <summary>
        /// Gets the Size of a given tyre description
        /// </summary>
        /// <param name="description">TyreDescription</param>
        /// <returns>Tyre Size</returns>
        internal static string GetSize(string description)
        {
            // Returns the first size found anywhere in the text, upper-cased with spaces removed;
            // "205 / 55 r 16" gives "205/55R16". Returns an empty string when there is no size.
            return RemoveWhiteSpace(Regex.Match(description, TyreSizeRegex).Value);
        }

        /// <summary>
        /// Gets the Load Index and Speed Rating of a given tyre description.
        /// </summary>
        /// <param name="description">Tyre Description</param>
        /// <param name="loadIndex">Load Index</param>
        /// <param name="speedRating">Speed Rating</param>
        /// <returns>Whether a match if found or no.</returns>
        internal static bool GetLoadAndSpeed(string description, out uint loadIndex, out string speedRating)
        {
            bool matchFound = false;

            loadIndex = 0;
            speedRating = string.Empty;

            // The pattern has an empty alternative anchored at the start, so it always succeeds.
            // Value is empty when the text has no leading load index and speed rating.
            string loadAndSpeedString = Regex.Match(description, LoadIndexAndSpeedRatingRegex).Value;

            loadAndSpeedString = RemoveWhiteSpace(loadAndSpeedString);

            if (!string.IsNullOrEmpty(loadAndSpeedString))
            {
                // The last character is the speed rating and the digits before it are the load
                // index, so "91V" gives 91 and "V". There are at most three digits, so the value
                // fits a uint.
                loadIndex = Convert.ToUInt32(loadAndSpeedString.Substring(0, loadAndSpeedString.Length - 1));
                speedRating = loadAndSpeedString.Substring(loadAndSpeedString.Length - 1);
                matchFound = true;
            }

            return matchFound;
        }

        /// <summary>
        /// Gets the Ply Rating for a given tyre description.
        /// </summary>
        /// <param name="description">Tyre Description.</param>
        /// <returns>Ply Rating.</returns>
        internal static string GetPlyRating(string description)
        {
            // Matches only at the end of the text, so "... 10PR" gives "10PR". With no ply rating,
            // the empty "$" alternative matches and an empty string is returned.
            return RemoveWhiteSpace(Regex.Match(description, PlyRatingRegex).Value);
        }

        /// <summary>
        /// Removes the WhiteSpace a string.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <returns>String without Whitespace</returns>
        private static string RemoveWhiteSpace(this string input)
        {
            // Also upper-cases using the current culture. input must not be null.
            return new string(input.ToUpper().ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
