namespace Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport
{
    using System;

    /// <summary>
    /// Converts a value array from a channel's source unit into the corresponding
    /// SI-form unit required by the channel's selected ISO/MME element code.
    ///
    /// Units for which no conversion path is known pass through unchanged.
    /// </summary>
    public static class SiUnitConverter
    {
        /// <summary>
        /// Standard gravity rounded to 9.81 rather than 9.80665, so 1 g becomes 9.81 m/s^2.
        /// </summary>
        private const double GToMps2 = 9.81;
        private const double DegToRad = Math.PI / 180.0;
        /// <summary>
        /// Multiplying km/h by 1/3.6 gives m/s, so 36 km/h becomes 10 m/s.
        /// </summary>
        private const double KmhToMps = 1.0 / 3.6;

        /// <summary>
        /// Convert <paramref name="samples"/>, which are currently expressed in
        /// <paramref name="sourceUnit"/>, into the SI form required by the
        /// 16-char ISO/MME code supplied (only chars 12-13 are consulted to
        /// determine the canonical unit).
        ///
        /// Returns the original samples unchanged when:
        ///   - the source unit already matches the expected unit,
        ///   - the ISO/MME code is null / too short / has an unknown 12-13 prefix,
        ///   - no conversion path is known between the two units (the original
        ///     string is reported back so the caller can persist it).
        /// </summary>
        /// <param name="samples">Sample values in the original engineering unit.</param>
        /// <param name="sourceUnit">Engineering unit tag as it appears in <c>ChannelInfo.Unit</c>.</param>
        /// <param name="isoMmeCode">Full 16-char ISO/MME code; chars 12-13 select the unit family.</param>
        /// <returns>Converted samples plus the canonical unit name actually applied.</returns>
        public static (double[] Samples, string OutputUnit) ConvertToIsoMme(double[] samples, string sourceUnit, string isoMmeCode)
        {
            if (samples == null || samples.Length == 0)
            {
                // A null array comes back as null, and a null unit comes back as an empty string.
                return (samples, sourceUnit ?? string.Empty);
            }

            var normalisedSource = NormaliseUnit(sourceUnit);
            var expectedUnit = ExpectedIsoMmeUnit(isoMmeCode);

            // When the code selects no unit family, the samples pass through untouched under their
            // normalised source unit.
            if (string.IsNullOrEmpty(expectedUnit) || normalisedSource == expectedUnit)
            {
                return (samples, normalisedSource);
            }

            if (string.IsNullOrEmpty(normalisedSource))
            {
                // No origin unit -> we cannot determine the conversion factor; report the
                // expected unit so callers do not silently emit empty unit strings, but
                // leave the samples alone as a conservative fallback.
                return (samples, expectedUnit);
            }

            // Only the directed pairs listed in GetFactor convert, so g to rad/s or m to km/h
            // yields null here.
            var factor = GetFactor(normalisedSource, expectedUnit);
            if (!factor.HasValue)
            {
                // The normalised token is reported rather than the raw string, so " KPH " comes
                // back as "km/h".
                return (samples, normalisedSource);
            }

            // A new array is always allocated, so the caller's samples are never modified in
            // place.
            var converted = new double[samples.Length];
            for (var i = 0; i < samples.Length; i++)
            {
                converted[i] = samples[i] * factor.Value;
            }

            return (converted, expectedUnit);
        }

        /// <summary>
        /// Map a 16-char ISO/MME code to the SI-form unit family it expects.
        /// Returns <c>null</c> when the code is short / null / unrecognised — callers
        /// should treat that as "no conversion required".
        /// </summary>
        public static string ExpectedIsoMmeUnit(string isoMmeCode)
        {
            if (string.IsNullOrEmpty(isoMmeCode) || isoMmeCode.Length < 16)
            {
                return null;
            }

            // Characters 12 and 13, zero-based, are compared case-sensitively, so lower-case "ve"
            // falls through to null.
            var tenthThousands = isoMmeCode.Substring(12, 2);

            switch (tenthThousands)
            {
                // Linear velocity codes.
                case "VE":
                    return "m/s";

                // Linear acceleration codes.
                case "AC":
                    return "m/s^2";

                // Angular position codes.
                case "AN":
                    return "rad";

                // Angular velocity codes.
                case "AV":
                    return "rad/s";

                // Distance codes.
                case "DS":
                    return "m";

                // Force codes.
                case "FO":
                    return "N";

                // Moment codes (torque).
                case "MO":
                    return "Nm";

                // Time codes.
                case "TI":
                    return "s";

                // Event codes.
                case "EV":
                    // Event channels carry no physical unit, so they take the same no-conversion
                    // path as unrecognised codes.
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Compatibility verdict for a (source unit, ISO/MME code) pair. Used by the
        /// settings UI to drive its inline warning indicator.
        /// </summary>
        public static UnitCompatibility GetCompatibility(string sourceUnit, string isoMmeCode)
        {
            var expected = ExpectedIsoMmeUnit(isoMmeCode);
            if (string.IsNullOrEmpty(expected))
            {
                return UnitCompatibility.Unknown;
            }

            // This test runs before normalisation, so a whitespace-only unit reports SourceEmpty
            // rather than Incompatible.
            if (string.IsNullOrWhiteSpace(sourceUnit))
            {
                return UnitCompatibility.SourceEmpty;
            }

            var normalised = NormaliseUnit(sourceUnit);
            if (normalised == expected)
            {
                return UnitCompatibility.Ok;
            }

            // A known factor means ConvertToIsoMme would rescale the samples and report the
            // expected unit.
            if (GetFactor(normalised, expected).HasValue)
            {
                return UnitCompatibility.OkWithConversion;
            }

            return UnitCompatibility.Incompatible;
        }

        /// <summary>
        /// Normalise an engineering-unit string from <c>ChannelInfo.Unit</c> into the
        /// canonical token used by this converter. Unit strings come in a mix of
        /// variants ("deg", "deg/s", "m/s^2", "°", "g"); this helper folds
        /// case and common aliases into one canonical form so the lookup table below is
        /// not combinatorially explosive.
        /// </summary>
        private static string NormaliseUnit(string unit)
        {
            if (string.IsNullOrWhiteSpace(unit))
            {
                return string.Empty;
            }

            var trimmed = unit.Trim();
            // Matching is case-insensitive, but the returned canonical tokens keep their own case,
            // such as "N" and "Nm".
            var key = trimmed.ToLowerInvariant();

            switch (key)
            {
                case "km/h":
                case "kmh":
                case "kph":
                    return "km/h";

                case "m/s":
                case "mps":
                    return "m/s";

                case "g":
                    return "g";

                case "m/s²":
                case "m/s2":
                case "mps2":
                case "m/s^2":
                    return "m/s^2";

                case "deg":
                case "degree":
                case "degrees":
                case "°":
                    return "deg";

                case "rad":
                case "radian":
                case "radians":
                    return "rad";

                case "dps":
                case "°/s":
                case "deg/s":
                case "degree/s":
                case "degrees/s":
                    return "deg/s";

                case "rad/s":
                case "radps":
                case "radian/s":
                case "radians/s":
                    return "rad/s";

                case "m":
                    return "m";

                case "sec":
                case "seconds":
                case "secs":
                case "second":
                case "s":
                    return "s";

                // The lower-cased key makes "n" match both "N" and "n", and likewise "nm" covers
                // "Nm", "NM" and "nm".
                case "n":
                    return "N";

                case "nm":
                    return "Nm";

                default:
                    // Unknown units return trimmed with their case kept, so they can never match a
                    // lower-case table entry by accident of case folding.
                    return trimmed;
            }
        }

        /// <summary>
        /// Look up the multiplicative conversion factor between two normalised unit
        /// tokens. Returns <c>null</c> when no conversion is known (the converter then
        /// reports the original string back to callers, who decide how to react).
        /// </summary>
        private static double? GetFactor(string from, string to)
        {
            // Each factor maps a value in the "from" unit to the "to" unit, so 2 g gives 19.62
            // m/s^2 and 90 deg gives about 1.5708 rad.
            if (from == "g" && to == "m/s^2") return GToMps2;
            if (from == "deg" && to == "rad") return DegToRad;
            if (from == "deg/s" && to == "rad/s") return DegToRad;

            if (from == "km/h" && to == "m/s") return KmhToMps;
            // No code maps to "km/h", so ConvertToIsoMme never requests this direction.
            if (from == "m/s" && to == "km/h") return 3.6;

            return null;
        }
    }
}
