/*
 * Turns whitespace-split configuration tokens and one formatted line string into typed ADAS
 * settings with optional sections for subject points, VBOX targets, static targets, sign posts and
 * lanes. A settings value starts from the mode and reference constructor with every section null.
 * Each Parse method then reads its own token layout and assigns one section. When parsing fails,
 * the method clears Mode instead of throwing, so callers see the failure through a null Mode. Each
 * section struct copies the lists it is given, and the internal copy constructor rebuilds every
 * section through those constructors while swapping in a new test direction heading reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.FileRoutines
{

    /// <summary>
    /// The Parse methods assign to this, so they must be called on a stored variable or field;
    /// calling them on a temporary copy would lose the parsed section.
    /// </summary>
    public struct RcfAdasV2Settings
    {

        /// <summary>
        /// Operating Mode
        /// </summary>
        public int? Mode { get; private set; }

        public readonly (double Latitude, double Longitude, double Altitude) Reference;

        public readonly float SpeedThreshold;

        public readonly float SmoothingDistance;

        /// <summary>
        /// Each section stays null until its Parse method succeeds, and a section that fails to
        /// parse is left as it was.
        /// </summary>
        public RcfAdasV2SubjectSettings? Subject { get; private set; }

        public RcfAdasV2VBoxTargetSettings? VBoxTargets { get; internal set; }

        public RcfAdasV2StaticTargetSettings? StaticTargets { get; internal set; }

        public RcfAdasV2SignPostSettings? SignPosts { get; internal set; }

        public RcfAdasV2LineSettings? Lines { get; internal set; }

        /// <summary>
        /// The : this() call zero-initialises every member before the copies below run. Each
        /// present section is rebuilt through its own constructor, so the new value gets its own
        /// lists. The VBOX targets take the supplied heading reference, or 0 when it is null,
        /// instead of the source's value.
        /// </summary>
        internal RcfAdasV2Settings(RcfAdasV2Settings settings, float? testDirectionHeadingReference) : this()
        {
            Mode = settings.Mode;
            Reference = (settings.Reference.Latitude, settings.Reference.Longitude, settings.Reference.Altitude);
            SpeedThreshold = settings.SpeedThreshold;
            SmoothingDistance = settings.SmoothingDistance;
            Subject = settings.Subject is not null ? new RcfAdasV2SubjectSettings(settings.Subject.Value.VehiclePoints, settings.Subject.Value.LineReferencePoints) : null;
            VBoxTargets = settings.VBoxTargets is not null ? new RcfAdasV2VBoxTargetSettings(settings.VBoxTargets.Value.ControlDataAtTarget, settings.VBoxTargets.Value.ControlTargetLoggingFromSubject, testDirectionHeadingReference, settings.VBoxTargets.Value.Targets) : null;
            StaticTargets = settings.StaticTargets is not null ? new RcfAdasV2StaticTargetSettings(settings.StaticTargets.Value.Targets) : null;
            SignPosts = settings.SignPosts is not null ? new RcfAdasV2SignPostSettings(settings.SignPosts.Value.Angle, settings.SignPosts.Value.Distance, settings.SignPosts.Value.Offset, settings.SignPosts.Value.SignPosts) : null;
            Lines = settings.Lines is not null ? new RcfAdasV2LineSettings(settings.Lines.Value) : null;
        }

        /// <summary>
        /// Fills only the header values; the Parse methods add the sections afterwards.
        /// </summary>
        internal RcfAdasV2Settings(int mode, (double Latitude, double Longitude, double Altitude) reference, float speedThreshold, float smoothingDistance)
        {
            Mode = mode;
            Reference = (reference.Latitude, reference.Longitude, reference.Altitude);
            SpeedThreshold = speedThreshold;
            SmoothingDistance = smoothingDistance;

            Subject = null;
            VBoxTargets = null;
            StaticTargets = null;
            SignPosts = null;
            Lines = null;
        }

        /// <summary>
        /// Expects tokens laid out as vehicle count, three coordinates per vehicle point, line
        /// reference count, then three coordinates per line point.
        /// </summary>
        internal void ParseSubjectSettings(string[] strings)
        {
            List<(double Latitude, double Longitude, double Altitude)> vehiclePoints = new(0);
            List<(double Latitude, double Longitude, double Altitude)> lineReferencePoints = new(0);

            (int numVehiclePoints, int numLinePoints) = GetNumberOfVehicleAndLineReferencePoints(strings, 0);

            // A negative result means GetNumberOfVehicleAndLineReferencePoints could not find or
            // parse a count.
            if (numVehiclePoints < 0 || numLinePoints < 0)
            {
                Mode = null;
                return;
            }

            // The line points start after the vehicle count, the vehicle triples and the line
            // count. With two vehicle points, the vehicle coordinates sit at indices 1 to 6, the
            // line count at 7, and the line coordinates from 2 + 3 * 2 = 8.
            if (ExtractPoints(strings, 1, numVehiclePoints, vehiclePoints) && ExtractPoints(strings, 2 + 3 * numVehiclePoints, numLinePoints, lineReferencePoints))
            {
                Subject = new RcfAdasV2SubjectSettings(vehiclePoints, lineReferencePoints);
            }
            else
            {
                Mode = null;
            }
        }

        /// <summary>
        /// Expects two booleans, a target count, and then for each target the same
        /// count-and-triples layout that ParseSubjectSettings reads. A zero or negative target
        /// count leaves an empty target list and still counts as success.
        /// </summary>
        internal void ParseVboxTargets(string[] strings)
        {
            bool success = false;
            bool controlDataAtTarget = false;
            bool controlTargetLoggingFromSubject = false;
            int numTargets = 0;
            IList<(IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints)> targets =
                new List<(IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints)>();

            if (strings.Length >= 3 && bool.TryParse(strings[0], out controlDataAtTarget) && bool.TryParse(strings[1], out controlTargetLoggingFromSubject) &&
                    int.TryParse(strings[2], out numTargets))
            {
                success = true;

                try
                {
                    // The cursor always points at the current target's vehicle count.
                    // GetNumberOfVehicleAndLineReferencePoints reads it there, and cursor++ then
                    // moves the cursor to the first vehicle coordinate.
                    int cursor = 3;
                    List<(double Latitude, double Longitude, double Altitude)> targetVehiclePoints = new(0);
                    List<(double Latitude, double Longitude, double Altitude)> targetLineReferencePoints = new(0);
                    for (int i = 0; i < numTargets; i++)
                    {
                        (int numVehiclePoints, int numLinePoints) = GetNumberOfVehicleAndLineReferencePoints(strings, cursor++);

                        if (numVehiclePoints < 0 || numLinePoints < 0)
                        {
                            success = false;
                            break;
                        }

                        // The two scratch lists are reused for every target, so they are emptied
                        // before each extraction.
                        targetVehiclePoints.Clear();
                        targetLineReferencePoints.Clear();

                        if (ExtractPoints(strings, cursor, numVehiclePoints, targetVehiclePoints) && ExtractPoints(strings, cursor + 1 + 3 * numVehiclePoints, numLinePoints, targetLineReferencePoints))
                        {
                            // Fresh lists are stored for each target so that clearing the scratch
                            // lists for the next target does not change the stored ones.
                            // targets[i] is the entry just added, because one entry is appended
                            // per completed iteration.
                            targets.Add((new List<(double Latitude, double Longitude, double Altitude)>(numVehiclePoints), new List<(double Latitude, double Longitude, double Altitude)>(numLinePoints)));

                            foreach ((double Latitude, double Longitude, double Altitude) vehiclePoint in targetVehiclePoints)
                            {
                                targets[i].VehiclePoints.Add((vehiclePoint.Latitude, vehiclePoint.Longitude, vehiclePoint.Altitude));
                            }

                            foreach ((double Latitude, double Longitude, double Altitude) lineReferencePoint in targetLineReferencePoints)
                            {
                                targets[i].LineReferencePoints.Add((lineReferencePoint.Latitude, lineReferencePoint.Longitude, lineReferencePoint.Altitude));
                            }

                            // Moves the cursor past the vehicle triples, the line count and the
                            // line triples. For example, with one point of each at cursor 4, the
                            // cursor becomes 4 + 1 + 3 + 3 = 11, which is where the next target's
                            // vehicle count sits.
                            cursor += 1 + 3 * numVehiclePoints + 3 * numLinePoints;
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }
                catch
                {
                }
            }

            if (success)
            {
                // A null heading here stores a TestDirectionHeadingReference of 0; only the copy
                // constructor supplies a real value.
                VBoxTargets = new RcfAdasV2VBoxTargetSettings(controlDataAtTarget, controlTargetLoggingFromSubject, null, targets);
            }
            else
            {
                Mode = null;
            }
        }

        /// <summary>
        /// Expects a target count followed by four tokens per target: latitude, longitude, altitude
        /// and heading.
        /// </summary>
        internal void ParseStaticTargets(string[] strings)
        {
            bool success = false;
            int numTargets;
            List<(double Latitude, double Longitude, double Altitude, double Heading)> targets = new(0);

            if (strings.Length >= 1 && int.TryParse(strings[0], out numTargets) && strings.Length >= 1 + 3 * numTargets)
            {
                // ExtractPointsWithHeading reads four tokens per point from index 1 and returns
                // false if any token is missing or fails to parse.
                success = ExtractPointsWithHeading(strings, 1, numTargets, targets);
            }
            if (success)
            {
                StaticTargets = new RcfAdasV2StaticTargetSettings(targets);
            }
            else
            {
                Mode = null;
            }
        }

        /// <summary>
        /// Expects six doubles, which are the X and Y of the angle, distance and offset in that
        /// order, then a sign post count, then four tokens per sign post starting at index 7.
        /// </summary>
        internal void ParseSignPosts(string[] strings)
        {
            bool success = false;
            double angleX, angleY, distanceX, distanceY, offsetX, offsetY;
            int count;
            List<(double Latitude, double Longitude, double Altitude, double Heading)> signPosts = new(0);

            if (strings.Length >= 7 &&
                    double.TryParse(strings[0], out angleX) &&
                    double.TryParse(strings[1], out angleY) &&
                    double.TryParse(strings[2], out distanceX) &&
                    double.TryParse(strings[3], out distanceY) &&
                    double.TryParse(strings[4], out offsetX) &&
                    double.TryParse(strings[5], out offsetY) &&
                    int.TryParse(strings[6], out count))
            {
                if (ExtractPointsWithHeading(strings, 7, count, signPosts))
                {
                    success = true;
                    // Each X value goes into the first tuple element, which
                    // RcfAdasV2SignPostSettings names Longitude.
                    SignPosts = new RcfAdasV2SignPostSettings((angleX, angleY), (distanceX, distanceY), (offsetX, offsetY), signPosts);
                }
            }

            if (!success)
            {
                Mode = null;
            }
        }

        /// <summary>
        /// Returns (-1, -1) unless the vehicle count at startIndex parses and is not negative, and
        /// the array is long enough to hold that many triples plus the line count that follows
        /// them. The line count itself is returned unchecked, so callers test both values for being
        /// negative. The length check does not cover the line point triples; those are left to
        /// ExtractPoints.
        /// </summary>
        private (int numVehiclePoints, int numLinePoints) GetNumberOfVehicleAndLineReferencePoints(string[] strings, int startIndex)
        {
            int numVehiclePoints = -1;
            int numLinePoints = -1;

            // A negative vehicle count is rejected before the line count index is computed from it.
            if (strings.Length >= 2 + startIndex && int.TryParse(strings[startIndex], out int vehiclePoints) && vehiclePoints >= 0 &&
                strings.Length >= startIndex + 2 + 3 * vehiclePoints && int.TryParse(strings[startIndex + 1 + 3 * vehiclePoints], out int linePoints))
            {
                numVehiclePoints = vehiclePoints;
                numLinePoints = linePoints;
            }

            return (numVehiclePoints, numLinePoints);
        }

        /// <summary>
        /// Reads numPoints triples starting at startIndex and appends them to points. It stops with
        /// false at the first unparsable token, and it also returns false when an index runs past
        /// the array, through the catch. Points added before a failure stay in the list, so callers
        /// discard the list on false. A count of zero returns true and adds nothing.
        /// </summary>
        private bool ExtractPoints(string[] strings, int startIndex, int numPoints, List<(double Latitude, double Longitude, double Altitude)> points)
        {
            bool success = true;

            try
            {
                for (int i = 0; i < numPoints; i++)
                {
                    if (double.TryParse(strings[(i * 3) + startIndex], out double lat) && double.TryParse(strings[(i * 3) + startIndex + 1], out double lon) &&
                        double.TryParse(strings[(i * 3) + startIndex + 2], out double alt))
                    {
                        points.Add((lat, lon, alt));
                    }
                    else
                    {
                        success = false;
                        break;
                    }
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Works like ExtractPoints, but reads four tokens per point, so point i starts at
        /// startIndex + 4 * i.
        /// </summary>
        private bool ExtractPointsWithHeading(string[] strings, int startIndex, int numPoints, List<(double Latitude, double Longitude, double Altitude, double Heading)> points)
        {
            bool success = true;
            try
            {
                for (int i = 0; i < numPoints; i += 1)
                {
                    if (double.TryParse(strings[(i * 4) + startIndex], out double lat) && double.TryParse(strings[(i * 4) + startIndex + 1], out double lon) &&
                        double.TryParse(strings[(i * 4) + startIndex + 2], out double alt) && double.TryParse(strings[(i * 4) + startIndex + 3], out double heading))
                    {
                        points.Add((lat, lon, alt, heading));
                    }
                    else
                    {
                        success = false;
                        break;
                    }
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reads a line count, and then for each lane a name ending in '|', three reference
        /// coordinates, a data point count, and that many bracketed points. The count is either a
        /// plain integer or "(count bool)", where the bool says whether each point carries a fourth
        /// curvature value.
        /// </summary>
        internal void ParseLines(string line)
        {
            // Consumes the text up to and including the first separator from the captured line,
            // and returns it trimmed. Without the separator it returns the whole remainder and
            // leaves line empty. Every call therefore changes line, so the parsing below depends
            // on the order of the calls.
            string getPart(string separator = " ")
            {
                string result = line.Contains(separator) ? line.Substring(0, line.IndexOf(separator) + 1) : line;
                line = line.Remove(0, result.Length);
                return result.Trim();
            }

            (bool, double, double, double, float) getLineReferencePoint(bool containsCurvature)
            {
                // Parses one bracketed point such as "(1.5 2.5 3.5)". Success is false when the
                // brackets are missing, the token count is wrong or a number fails to parse.
                bool success = false;
                double lat = 0, lon = 0, alt = 0;
                float curvature = 0;
                // After the last split we will have a string of the form "(<float> <float> <float> [<float>])", so split
                // it based on the space characters
                string part = getPart(")");

                // the reference point should be in brackets
                if (part.StartsWith("(") && part.EndsWith(")"))
                {
                    // remove the brackets
                    string[] points = part.Remove(part.Length - 1).Remove(0, 1).Split(' ');
                    // Splitting on single spaces means the point must have exactly one space
                    // between values: three values without curvature or four with it. Any extra
                    // space produces an empty token and the point fails.
                    success = points.Length == (containsCurvature ? 4 : 3) && double.TryParse(points[0], out lat) && double.TryParse(points[1], out lon) && double.TryParse(points[2], out alt) && (containsCurvature ? float.TryParse(points[3], out curvature) : true);
                }
                return (success, lat, lon, alt, curvature);
            };

            List<(string, Geodetic, List<(double Latitude, double Longitude, double Altitude)>, List<float> Curvature)> lines = new List<(string, Geodetic, List<(double Latitude, double Longitude, double Altitude)>, List<float>)>();
            bool success = false;
            try
            {
                // The first section will contain the number of lines
                string name;
                // A line count of 0 succeeds and gives an empty lane list.
                if (int.TryParse(getPart(), out int numLines))
                {
                    success = true;

                    for (int i = 0; i < numLines; i += 1)
                    {
                        // Next section is the name of the line
                        name = getPart("|").TrimEnd('|');

                        // The && operators run left to right, so line.StartsWith("(") is tested
                        // only after the three reference coordinates have been consumed. That test
                        // decides whether the count is read up to ')' or up to the next space. The
                        // positional pattern always matches a tuple, so only numDataPoints > 0
                        // rejects a count that is unparsable or zero.
                        if (double.TryParse(getPart(), out double refLat) && double.TryParse(getPart(), out double refLon) && double.TryParse(getPart(), out double refAlt) &&
                            TryParseDataPoints(line.StartsWith("(") ? getPart(")") : getPart()) is (int numDataPoints, bool containsCurvature) && numDataPoints > 0)
                        {
                            List<(double Latitude, double Longitude, double Altitude)> dataPoints = new List<(double Latitude, double Longitude, double Altitude)>(numDataPoints);
                            // When points carry no curvature, this list stays empty rather than
                            // holding zeros.
                            List<float> curvature = new List<float>(containsCurvature ? numDataPoints : 0);
                            for (int j = 0; j < numDataPoints; j += 1)
                            {
                                (bool pointSuccess, double refPointLat, double refPointLon, double refPointAlt, float refPointCurv) = getLineReferencePoint(containsCurvature);

                                if (pointSuccess)
                                {
                                    dataPoints.Add((refPointLat, refPointLon, refPointAlt));

                                    if (containsCurvature)
                                        curvature.Add(refPointCurv);
                                }
                                else
                                {
                                    // The break only leaves the point loop. Success is never set
                                    // back to true, so the whole call still ends in failure even
                                    // if later lanes parse.
                                    success = false;
                                    break;
                                }
                            }

                            if (success)
                            {
                                lines.Add((name, new Geodetic(refLat, refLon, refAlt), dataPoints, curvature));
                                // Removes the spaces that follow the last point's closing bracket,
                                // before the next lane's name is read.
                                line = line.TrimStart(' ');
                            }
                        }
                        else
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }
            catch
            {
                success = false;
            }

            if (success)
            {
                Lines = new RcfAdasV2LineSettings(lines);
            }
            else
            {
                Mode = null;
            }
        }

        /// <summary>
        /// Accepts "3", giving (3, false), or "(3 true)", giving (3, true). Any other text returns
        /// default, which is (0, false), and ParseLines rejects it through its count check.
        /// </summary>
        internal static (int count, bool containsCurvature) TryParseDataPoints(string data)
        {
            if (int.TryParse(data, out int numData))
                return (numData, false);

            if (data.StartsWith("(") && data.EndsWith(")"))
            {
                data = data.Substring(1, data.Length - 2);
                string[] parts = data.Split(' ');
                if (parts.Length == 2 && int.TryParse(parts[0], out numData) && bool.TryParse(parts[1], out bool containsCurvature))
                    return (numData, containsCurvature);
            }
            return default;
        }
    }

    /// <summary>
    /// Both lists are copied into new lists, so later changes to the caller's lists do not reach
    /// these settings.
    /// </summary>
    public struct RcfAdasV2SubjectSettings
    {
        public readonly IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints;

        public readonly IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints;

        internal RcfAdasV2SubjectSettings(IList<(double Latitude, double Longitude, double Altitude)> vehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> lineReferencePoints)
        {
            VehiclePoints = new List<(double Latitude, double Longitude, double Altitude)>(vehiclePoints.Count);
            for (int i = 0; i < vehiclePoints.Count; i += 1)
            {
                VehiclePoints.Add((vehiclePoints[i].Latitude, vehiclePoints[i].Longitude, vehiclePoints[i].Altitude));
            }

            LineReferencePoints = new List<(double Latitude, double Longitude, double Altitude)>(lineReferencePoints.Count);
            for (int i = 0; i < lineReferencePoints.Count; i += 1)
            {
                LineReferencePoints.Add((lineReferencePoints[i].Latitude, lineReferencePoints[i].Longitude, lineReferencePoints[i].Altitude));
            }
        }
    }

    /// <summary>
    /// Copies every target's two point lists into new lists, so the parser's lists and the source
    /// settings stay independent.
    /// </summary>
    public struct RcfAdasV2VBoxTargetSettings
    {
        public readonly bool ControlDataAtTarget;

        public readonly bool ControlTargetLoggingFromSubject;

        /// <summary>
        /// Holds 0 when no heading reference was supplied.
        /// </summary>
        public readonly float TestDirectionHeadingReference;

        public readonly IList<(IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints)> Targets;

        internal RcfAdasV2VBoxTargetSettings(bool controlDataAtTarget, bool controlTargetLoggingFromSubject, float? testDirectionHeadingReference, IList<(IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints)> targets)
        {
            ControlDataAtTarget = controlDataAtTarget;
            ControlTargetLoggingFromSubject = controlTargetLoggingFromSubject;
            TestDirectionHeadingReference = testDirectionHeadingReference ?? 0f;
            Targets = new List<(IList<(double Latitude, double Longitude, double Altitude)> VehiclePoints, IList<(double Latitude, double Longitude, double Altitude)> LineReferencePoints)>(targets.Count);
            for (int i = 0; i < targets.Count; i += 1)
            {
                this.Targets.Add((new List<(double Latitude, double Longitude, double Altitude)>(targets[i].VehiclePoints.Count), new List<(double Latitude, double Longitude, double Altitude)>(targets[i].LineReferencePoints.Count)));

                foreach ((double Latitude, double Longitude, double Altitude) tuple in targets[i].VehiclePoints)
                {
                    this.Targets[i].VehiclePoints.Add((tuple.Latitude, tuple.Longitude, tuple.Altitude));
                }

                foreach ((double Latitude, double Longitude, double Altitude) tuple in targets[i].LineReferencePoints)
                {
                    this.Targets[i].LineReferencePoints.Add((tuple.Latitude, tuple.Longitude, tuple.Altitude));
                }
            }
        }
    }

    /// <summary>
    /// Copies the targets into a new list owned by this value.
    /// </summary>
    public struct RcfAdasV2StaticTargetSettings
    {
        public readonly IList<(double Latitude, double Longitude, double Altitude, double Heading)> Targets;

        internal RcfAdasV2StaticTargetSettings(IList<(double Latitude, double Longitude, double Altitude, double Heading)> targets)
        {
            Targets = new List<(double Latitude, double Longitude, double Altitude, double Heading)>(targets.Count);
            foreach ((double Latitude, double Longitude, double Altitude, double Heading) point in targets)
            {
                Targets.Add((point.Latitude, point.Longitude, point.Altitude, point.Heading));
            }
        }
    }

    public struct RcfAdasV2SignPostSettings
    {
        /// <summary>
        /// ParseSignPosts stores the X value in the Longitude element and the Y value in the
        /// Latitude element.
        /// </summary>
        public readonly (double Longitude, double Latitude) Angle;

        public readonly (double Longitude, double Latitude) Distance;

        public readonly (double Longitude, double Latitude) Offset;

        public readonly IList<(double Latitude, double Longitude, double Altitude, double Heading)> SignPosts;

        internal RcfAdasV2SignPostSettings(
            (double Longitude, double Latitude) angle,
            (double Longitude, double Latitude) distance,
            (double Longitude, double Latitude) offset,
            IList<(double Latitude, double Longitude, double Altitude, double Heading)> signPosts)
        {
            Angle = (angle.Longitude, angle.Latitude);
            Distance = (distance.Longitude, distance.Latitude);
            Offset = (offset.Longitude, offset.Latitude);
            SignPosts = new List<(double Latitude, double Longitude, double Altitude, double Heading)>(signPosts.Count);
            foreach ((double Latitude, double Longitude, double Altitude, double Heading) point in signPosts)
            {
                SignPosts.Add((point.Latitude, point.Longitude, point.Altitude, point.Heading));
            }
        }

    }

    /// <summary>
    /// Stores each lane as a LaneDefinition of type SingleLane, keyed by the lane name.
    /// </summary>
    public struct RcfAdasV2LineSettings
    {
        public readonly List<(string Name, LaneDefinition LaneDefinition)> Lines;

        internal RcfAdasV2LineSettings(List<(string Name, Geodetic Reference, List<(double Latitude, double Longitude, double Altitude)> DataPoints, List<float> Curvature)> lines)
        {
            Lines = new List<(string Name, LaneDefinition LaneDefintion)>(lines.Count);
            foreach ((string Name, Geodetic Reference, List<(double Latitude, double Longitude, double Altitude)> dataPoints, List<float> Curvature) line in lines)
            {
                // Converts every parsed point to a LocalTangentPlane and passes the reference and
                // the curvature list, which may be empty, to the new LaneDefinition.
                Lines.Add((line.Name, new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.SingleLane, line.Name, line.Reference, line.dataPoints.Select(p => new LocalTangentPlane(p.Latitude, p.Longitude, p.Altitude)).ToList(), line.Curvature)));
            }
        }

        /// <summary>
        /// Builds new LaneDefinition objects from each existing one's NewReference, NewData and
        /// Curvature. The copy constructor of RcfAdasV2Settings uses this.
        /// </summary>
        internal RcfAdasV2LineSettings(RcfAdasV2LineSettings lines)
        {
            Lines = new List<(string Name, LaneDefinition LaneDefintion)>(lines.Lines.Count);
            foreach ((string Name, LaneDefinition LaneDefintion) line in lines.Lines)
            {
                Lines.Add((line.Name, new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.SingleLane, line.Name, line.LaneDefintion.NewReference, line.LaneDefintion.NewData, line.LaneDefintion.Curvature)));
            }
        }
    }
}
