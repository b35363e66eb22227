/*
 * Parses tyre designation strings with regular expressions built from three parts: an optional
 * leading load index and speed letter, the size, and an optional trailing ply rating.
 * CheckDescription tests the whole string, while the Get methods pull out single parts and strip
 * their whitespace.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Encapsulates methods associated with parsing the tyre designation according to DIN/ANSI standards.
    /// </summary>
    /// <remarks>
    /// http://en.wikipedia.org/wiki/Tire_code
    /// </remarks>
    internal static class TyreRegex
    {
        #region Constants

        /// <summary>
        /// Each alternative is anchored at the start; the bare ^ alternative lets the prefix be
        /// empty, as in "27.00R49".
        /// </summary>
        private const string LoadIndexAndSpeedRatingRegex = "((^([0-9]{1,3} *[A-Z] *))|^)";

        private const string PlyRatingRegex = @"(( *[0-9]{2} *[A-Z]{2}$)|$)";

        /// <summary>
        /// Matches sizes such as "27.00R49" (27, ".", 00, R, 49) or "46/90R57", with optional
        /// spaces around "/", "R" or "-".
        /// </summary>
        private const string TyreSizeRegex = "([0-9]{2,3}(\\.|( */ *))[0-9]{1,2} *[R-] *[0-9]{2})";

        /// <summary>
        /// Anchored at both ends by the prefix and suffix parts, so the whole description must fit
        /// this pattern.
        /// </summary>
        private const string TyreDesignationRegex = LoadIndexAndSpeedRatingRegex + TyreSizeRegex + PlyRatingRegex;

        #endregion

        #region Methods

        internal static bool CheckDescription(String description)
        {
            return Regex.Match(description, TyreDesignationRegex, RegexOptions.None).Success;
        }

        internal static string GetSize(string description)
        {
            return Regex.Match(description, TyreSizeRegex).Value.RemoveWhiteSpace();
        }

        internal static bool GetLoadAndSpeed(string description, out uint loadIndex, out string speedRating)
        {
            var result = false;
            loadIndex = 0;
            speedRating = "";

            string ratings = Regex.Match(description, LoadIndexAndSpeedRatingRegex).Value.RemoveWhiteSpace();

            if (!string.IsNullOrEmpty(ratings))
            {
                // All characters but the last are the index, e.g. "200B" gives 200 and "B".
                loadIndex = Convert.ToUInt32(ratings.Substring(0, ratings.Length - 1));

                speedRating = ratings.Substring(ratings.Length - 1);

                result = true;
            }

            return result;
        }

        internal static string GetPlyRating(string description)
        {
            return Regex.Match(description, PlyRatingRegex).Value.RemoveWhiteSpace();
        }

        private static string RemoveWhiteSpace(this string input)
        {
            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        #endregion
    }
}
