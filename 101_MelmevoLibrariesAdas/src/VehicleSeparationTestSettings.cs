/*
 * Holds the settings of a vehicle separation test: minimum speed threshold, smoothing distance,
 * subject and target offsets and a reference lane. The section constructor fills them by scanning
 * a data file comments section line by line, and ConfigureReferenceLane must then be called with
 * an origin before the lane's line coefficients are usable. The Point constructor skips the file
 * parsing altogether.
 */
using Melmevo.FileRoutines.MelmevoDataFile;
using File = Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationTestSettings
    {
        private double minimumSpeedThreshold;
        /// <summary>
        /// Stays 1 when no smoothing distance line is parsed; this initialiser also runs for the
        /// Point constructor.
        /// </summary>
        private double smoothingDistance = 1;
        private VehicleSeparationOffset subjectOffset;
        private VehicleSeparationOffset targetOffset;
        private VehicleSeparationReferenceLane referenceLane;

        /// <summary>
        /// A null section leaves zero offsets and the default two-zero-point reference lane.
        /// </summary>
        internal VehicleSeparationTestSettings() : this((File.Section)null)
        { }

        internal VehicleSeparationTestSettings(File.Section subjectVehicleComments)
        {
            this.Initialise(subjectVehicleComments);
        }

        /// <summary>
        /// Does not call Initialise, so referenceLane stays null and MinimumSpeedThreshold is 0.
        /// Each point's Y becomes the lateral range and X the longitudinal range, the same order
        /// ExtractVehicleOffsets uses.
        /// </summary>
        internal VehicleSeparationTestSettings(Point subjectOffsetPoint, Point targetOffset)
        {
            this.subjectOffset = new VehicleSeparationOffset(subjectOffsetPoint.Y, subjectOffsetPoint.X);
            this.targetOffset = new VehicleSeparationOffset(targetOffset.Y, targetOffset.X);
        }

        public double MinimumSpeedThreshold { get => minimumSpeedThreshold; set => minimumSpeedThreshold = value; }
        public double SmoothingDistance { get => smoothingDistance; set => smoothingDistance = value; }
        public VehicleSeparationReferenceLane ReferenceLane { get => referenceLane; }

        internal void ConfigureReferenceLane(Geodetic reference, Ecef referenceEcef)
        {
            // The null check covers settings built with the Point constructor, which have no
            // reference lane.
            if (referenceLane != null)
            {
                referenceLane.Configure(reference, referenceEcef);
            }
        }

        /// <summary>
        /// Expects the text between braces as "lat lon alt" separated by single spaces. Returns
        /// null for "NOT SET", for fewer than three items, for an unparsable number or for a line
        /// with no closing brace.
        /// </summary>
        private static Geodetic? ExtractReferenceLanePoint(string line)
        {
            Geodetic? geodetic = null;
            if (!line.Contains("NOT SET"))
            {
                // The caller has already upper-cased the line, so the NOT SET test matches any
                // casing. With no opening brace IndexOf gives -1 and the whole line is kept. For
                // example {51.5 -1.2 100} yields lat 51.5, lon -1.2, alt 100, while a double space
                // between values leaves an empty item that fails to parse.
                line = line.Substring(line.IndexOf('{') + 1);
                if (line.IndexOf('}') < 0)
                {
                    return geodetic;
                }
                line = line.Substring(0, line.IndexOf('}'));
                string[] items = line.Split(' ');
                if (items.Length >= 3 && double.TryParse(items[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) && double.TryParse(items[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon) && double.TryParse(items[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double alt))
                {
                    geodetic = new Geodetic(lat, lon, alt);
                }
            }
            return geodetic;
        }

        /// <summary>
        /// Parses the first two space-separated numbers between braces as x then y, read as float;
        /// x becomes the longitudinal range and y the lateral range. A missing closing brace or an
        /// unparsable value gives (0, 0).
        /// </summary>
        private static VehicleSeparationOffset ExtractVehicleOffsets(string line)
        {
            VehicleSeparationOffset vehicleSeparationOffset = new VehicleSeparationOffset(0, 0);
            line = line.Substring(line.IndexOf('{') + 1);
            if (line.IndexOf('}') < 0)
            {
                return vehicleSeparationOffset;
            }
            line = line.Substring(0, line.IndexOf('}'));
            string[] items = line.Split(' ');
            if (items.Length >= 2 && float.TryParse(items[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float xOffset) && float.TryParse(items[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float yOffset))
            {
                // A parsed zero is replaced with 1e-15, so a successfully read offset never holds
                // an exact zero: {1.5 0} gives lateral 1e-15 and longitudinal 1.5, whereas a
                // failed parse keeps exact zeros.
                vehicleSeparationOffset = new VehicleSeparationOffset(yOffset != 0 ? yOffset : 0.000000000000001, xOffset != 0 ? xOffset : 0.000000000000001);
            }
            return vehicleSeparationOffset;
        }

        /// <summary>
        /// Resets offsets and the reference lane to defaults first, so a null section or one with
        /// no matching lines still leaves usable values.
        /// </summary>
        private void Initialise(File.Section commentsSection)
        {
            this.subjectOffset = new VehicleSeparationOffset(0, 0);
            this.targetOffset = new VehicleSeparationOffset(0, 0);
            this.referenceLane = new VehicleSeparationReferenceLane();

            if (commentsSection != null && commentsSection.Lines != null)
            {
                // Setting lines are read only after an adas mode : local or subject line has been
                // seen; earlier lines are skipped and the mode line itself carries no value. Once
                // set, the flag stays true for the rest of the section, and a later line of the
                // same kind overwrites an earlier value.
                bool isVehicleLocal = false;
                double? lanePointHeading = null;
                Geodetic? referenceLanePoint1 = null;
                Geodetic? referenceLanePoint2 = null;
                //Load Vehicle Parameters from the Datafile, if present
                foreach (string line in commentsSection.Lines)
                {
                    if (line.StartsWith("adas mode : local", StringComparison.OrdinalIgnoreCase) || line.StartsWith("adas mode : subject", StringComparison.OrdinalIgnoreCase))
                    {
                        isVehicleLocal = true;
                    }
                    else
                    {
                        if (isVehicleLocal)
                        {
                            if (line.StartsWith("reference lane point 1", StringComparison.OrdinalIgnoreCase))
                            {
                                referenceLanePoint1 = ExtractReferenceLanePoint(line.ToUpperInvariant());
                            }
                            else if (line.StartsWith("reference lane point 2", StringComparison.OrdinalIgnoreCase))
                            {
                                referenceLanePoint2 = ExtractReferenceLanePoint(line.ToUpperInvariant());
                            }
                            else if (line.StartsWith("reference lane bearing", StringComparison.OrdinalIgnoreCase))
                            {
                                // The value is the trimmed text after the first colon; with no
                                // colon the whole line is tried and fails to parse, keeping the
                                // previous value.
                                if (float.TryParse((line.Substring(line.IndexOf(':') + 1).Trim()), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                                {
                                    lanePointHeading = value;
                                }
                            }
                            else if (line.StartsWith("offsets remote", StringComparison.OrdinalIgnoreCase) || line.StartsWith("offsets target", StringComparison.OrdinalIgnoreCase))
                            {
                                this.targetOffset = ExtractVehicleOffsets(line);
                            }
                            else if (line.StartsWith("offsets local", StringComparison.OrdinalIgnoreCase) || line.StartsWith("offsets subject", StringComparison.OrdinalIgnoreCase))
                            {
                                this.subjectOffset = ExtractVehicleOffsets(line);
                            }
                            else if (line.StartsWith("smoothing distance", StringComparison.OrdinalIgnoreCase))
                            {
                                if (float.TryParse((line.Substring(line.IndexOf(':') + 1).Trim()), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                                {
                                    smoothingDistance = value;
                                }
                            }
                            else if (line.StartsWith("smoothing speed threshold", StringComparison.OrdinalIgnoreCase))
                            {
                                if (float.TryParse((line.Substring(line.IndexOf(':') + 1)).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                                {
                                    minimumSpeedThreshold = value;
                                }
                            }
                        }
                    }
                }
                // The reference lane is replaced only when both points and the bearing were
                // parsed, with the bearing becoming the lane's Heading; otherwise the default zero
                // lane set at the start of this method remains.
                if (referenceLanePoint1 != null && referenceLanePoint2 != null && lanePointHeading != null)
                {
                    this.referenceLane = new VehicleSeparationReferenceLane(lanePointHeading.Value, new List<Geodetic>() { referenceLanePoint1.Value, referenceLanePoint2.Value }.ToArray());
                }
            }
        }
    }
}
