using Melmevo.Core;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using DSG = Melmevo.DataSource.Geodetic;
using DSLTP = Melmevo.DataSource.LocalTangentPlane;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Defines a lane object that can be added to the track file.
    /// </summary>
    [DataContract]
    public class LaneDefinition
    {
        /// <summary>
        /// Describes what type of line this is. Defaults to a lane.
        /// </summary>
        public enum LaneTypeIndicator
        {
            /// <summary>
            /// Line is a lane + can be used as a contact point optimisation line.
            /// </summary>
            Lane = 1,

            /// <summary>
            /// Circuit can only be used for contact point optimization.
            /// </summary>
            Circuit = 2,

            // the VBOX 4 setup UI's (098) names: a road line is drawn solid, a circuit line dashed
            DummyLaneTypeIndicatorIsSolidLine = Lane,
            DummyLaneTypeIndicatorIsDashedLine = Circuit
        }

        /// <summary>
        /// Indexing offset from current lane point which is used to calculate curvature.
        /// </summary>
        public const int ClosestPointCurvatureOffset = 4;

        /// <summary>
        /// Magic number for uninitialized data point lat / long / alt.
        /// </summary>
        internal const float PointNotSet = -6.5e+06F;

        /// <summary>
        /// Magic number for heading in case there is no heading information from the input file.
        /// </summary>
        internal const float HeadingNotSet = -1F;

        /// <summary>
        /// Maximum amount of points allowed in a lane.
        /// </summary>
        public const int MaximumPointCount = 4096;

        /// <summary>
        /// The reference geodetic position - provides a relative reference origin.
        /// This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.Data"/> member.
        /// </summary>
        [Obsolete("This property is obsolete.  Use NewReference instead.")]
        [DataMember]
        public DSG Reference { get => NewReference.HasValue ? (DSG)NewReference.Value : null; set => NewReference = value != null ? (Geodetic)value : (Geodetic?)null; }

        /// <summary>
        /// The lane data latitude, longitude, altitude relative to <see cref="LaneDefinition.Reference"/>.  if <see cref="LaneDefinition.Reference"/> is null, <see cref="LaneDefinition.Data"/> has no meaning.
        /// You can initialize <see cref="LaneDefinition.Data"/> before or after this parameter.
        /// </summary>
        [Obsolete("This property is obsolete.  Use NewData instead.")]
        [DataMember]
        public List<DSLTP> Data { get => NewData?.Select(d => (DSLTP)d).ToList(); set => NewData = value != null ? value.Select(d => (Melmevo.Geodetics.LocalTangentPlane)d).ToList() : null; }

        /// <summary>
        /// The reference geodetic position - provides a relative reference origin.
        /// This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.NewData"/> member.
        /// </summary>
        public Geodetic? NewReference { get; set; }

        /// <summary>
        /// The lane data latitude, longitude, altitude relative to <see cref="LaneDefinition.NewReference"/>.  if <see cref="LaneDefinition.NewReference"/> is null, <see cref="LaneDefinition.NewData"/> has no meaning.
        /// You can initialize <see cref="LaneDefinition.NewData"/> before or after this parameter.
        /// </summary>
        public List<LocalTangentPlane> NewData { get; set; }

        /// <summary>
        /// The lane/circuit calculated cuvature based on <see cref="LaneDefinition.ClosestPointCurvatureOffset"/>.
        /// </summary>
        public List<float> Curvature { get; set; }

        /// <summary>
        /// Look up the description of the lane data.
        /// </summary>
        public VbcStructureType StructureID { get; set; }

        /// <summary>
        /// Descriptive text to help identify the structure ID.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Will be a string for loaded auto gates, but will be null for saved auto-gates as we currently don't write the caption to file.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Lane raw data points. Not all will be used; those above <see cref="LaneDefinition.Reference"/> are used for display on map, the rest are only used to create <see cref="LaneDefinition.Data"/>.
        /// </summary>
        public List<Geodetic> RawPoints { get; set; }

        public LaneTypeIndicator LaneType { get; set; } = LaneTypeIndicator.Lane;

        /// <summary>
        /// Contact Point settings for either subject or target vehicles - optional.
        /// </summary>
        public ContactPointSettings[] Settings { get; set; }

        /// <summary>
        /// Corner Coordinates for Corner Bias corner files.
        /// </summary>
        public Corner[] Corners { get; set; }

        /// <summary>
        /// For Checkpoints.
        /// </summary>
        public int ExpectedStartPoint = -1;

        /// <summary>
        /// Static Points array used when loading Static Point structures.
        /// </summary>
        public StaticPoint[] StaticPoints { get; set; }

        /// <summary>
        /// Static Point sensor configuration settings.
        /// </summary>
        public StaticPointSettings SignPostSensorSettings { get; set; }

        /// <summary>
        /// Gradient Map heading value.
        /// </summary>
        public float Heading { get; set; }

        /// <summary>
        /// Default Empty Constructor - Use this to set up all your members after the fact instead of via the constructor parameters.
        /// </summary>
        public LaneDefinition()
        {
            NewReference = null;
            NewData = new List<LocalTangentPlane>();
        }

        /// <summary>
        /// Shared by the other Initialize overloads and the constructors, so every constructor sets
        /// StructureID and Description the same way.
        /// </summary>
        private void Initialize(VbcStructureType structureId, string description)
        {
            StructureID = structureId;
            Description = description;
        }

        /// <summary>
        /// Stores the reference as given, null included. While NewReference is null, the obsolete
        /// Reference getter returns null.
        /// </summary>
        private void Initialize(VbcStructureType structureId, string description, Geodetic? reference)
        {
            Initialize(structureId, description);
            NewReference = reference;
        }

        /// <summary>
        /// Null and empty data are treated the same: NewData and Curvature both become null rather
        /// than empty lists. This differs from the parameterless constructor, which leaves NewData
        /// as an empty list, so callers must handle both null and empty.
        /// </summary>
        private void Initialize(VbcStructureType structureId, string description, Geodetic? reference, List<LocalTangentPlane> data, List<float> curvature = null)
        {
            Initialize(structureId, description, reference);

            if (data == null || data.Count == 0)
            {
                NewData = null;
                Curvature = null;
            }
            else
            {
                // Copies the caller's list so later edits on either side do not affect the other.
                // The LocalTangentPlane elements themselves are not copied.
                NewData = new List<LocalTangentPlane>(data);

                // Only copy curvature if the counts are equal.
                Curvature = (curvature?.Count == data.Count) ? new List<float>(curvature) : null;
            }
        }

        #region Standard Constructors

        /// <summary>
        /// This constructor initializes all the properties bar <see cref="LaneDefinition.RawPoints"/> and <see cref="LaneDefinition.Settings"/>, as they are only used with vehicle contact points.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="reference">The reference geodetic position - provides a relative reference origin. This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.NewData"/> member.</param>
        /// <param name="data">The lane data latitude, longitude, altitude relative to <see cref="LaneDefinition.NewReference"/>.</param>
        /// <param name="lineType">What type of line this lane data is too, defaults to a lane.</param>
        /// <param name="expectedTrackStartPoint">For Checkpoints.</param>
        /// <param name="curvature">Optional parameter for lane Curvature property.</param>
        public LaneDefinition(VbcStructureType structureId, string description, Geodetic? reference, List<LocalTangentPlane> data, LaneTypeIndicator lineType, int expectedTrackStartPoint, List<float> curvature = null)
        {
            // Initialize runs first. LaneType and ExpectedStartPoint are then set after it, so
            // they are never overwritten by it.
            Initialize(structureId, description, reference, data, curvature);

            LaneType = lineType;
            ExpectedStartPoint = expectedTrackStartPoint;
        }

        /// <summary>
        /// This constructor initializes all the properties bar <see cref="LaneDefinition.RawPoints"/> and <see cref="LaneDefinition.Settings"/>, as they are only used with vehicle contact points.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="reference">The reference geodetic position - provides a relative reference origin. This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.Data"/> member.</param>
        /// <param name="data">The lane data latitude, longitude, altitude relative to <see cref="LaneDefinition.Reference"/>.</param>
        /// <param name="curvature">Optional parameter for lane Curvature property.</param>
        public LaneDefinition(VbcStructureType structureId, string description, Geodetic? reference, List<LocalTangentPlane> data, List<float> curvature = null)
            => Initialize(structureId, description, reference, data, curvature);

        /// <summary>
        /// This constructor initializes the <see cref="LaneDefinition.RawPoints"/> and <see cref="LaneDefinition.Settings"/> properties, which are used with vehicle contact points structures.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="reference">The reference geodetic position - provides a relative reference origin. This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.NewData"/> member.</param>
        /// <param name="data">The vehicle contact points latitude, longitude, altitude relative to <see cref="LaneDefinition.Reference"/>.</param>
        /// <param name="rawPoints">The raw lat, long, alt values that were present in the original vehicle contact file.</param>
        /// <param name="settings">The settings associated witht he vehicle, pitch, pitch offset, roll, serial number, vehicle type etc.</param>
        public LaneDefinition(VbcStructureType structureId, string description, Geodetic? reference, List<LocalTangentPlane> data, List<Geodetic> rawPoints, ContactPointSettings[] settings)
        {
            // Curvature is passed as null, so contact-point structures always start with Curvature
            // null, even when data is given.
            Initialize(structureId, description, reference, data, null);

            // _rawPoints & _settings
            RawPoints = new List<Geodetic>(rawPoints);
            // Select/ToArray builds a new array. Because ContactPointSettings is a struct, each
            // element is copied by value. A null settings array stays null.
            Settings = settings?.Select(s => s)?.ToArray() ?? null;
        }

        /// <summary>
        /// This constructor initializes the <see cref="LaneDefinition.Corners"/> which are to be used for the Corner Bias corner files.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="corners">The coordinates to define a Corner Bias "corner".</param>
        public LaneDefinition(VbcStructureType structureId, string description, Corner[] corners)
        {
            // _structure & _description
            Initialize(structureId, description);

            // _corners
            Corners = corners.Where(c => Corner.IsValid(c)).ToArray();
        }

        /// <summary>
        /// This constructor initializes the <see cref="LaneDefinition.StaticPoints"/> and <see cref="LaneDefinition.SignPostSensorSettings"/> which are to be used for the Static Point structures.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="reference">The reference geodetic position - provides a relative reference origin. This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.NewData"/> member.</param>
        /// <param name="settings">Static Point configuration settings.</param>
        /// <param name="staticPoints">Static Point marker locations.</param>
        public LaneDefinition(VbcStructureType structureId, string description, Geodetic? reference, StaticPointSettings settings, StaticPoint[] staticPoints)
        {
            // _structure & _description
            Initialize(structureId, description, reference);

            // _signPostSensorSettings
            SignPostSensorSettings = new StaticPointSettings(settings);

            // _staticPoints
            StaticPoints = staticPoints.Select(sp => sp).ToArray();
        }

        /// <summary>
        /// This constructor initializes the <see cref="Heading"/> member which is to be used for the Gradient Map data in the environment file.
        /// </summary>
        /// <param name="structureId">Look up the description of the lane data.</param>
        /// <param name="description">Descriptive text to help identify the structure ID.</param>
        /// <param name="reference">The reference geodetic position - provides a relative reference origin. This origin is used to calculate the X, Y and Z co-ordinate values in the <see cref="LaneDefinition.NewData"/> member.</param>
        /// <param name="heading">The gradient map heading by which to orientate the gradient values.</param>
        public LaneDefinition(VbcStructureType structureId, string description, Geodetic? reference, float heading)
        {
            // _structure & _description
            Initialize(structureId, description, reference);

            // _heading
            Heading = heading;
        }

        /// <summary>
        /// Do not throw around this lane definition object - it is intended for internal use only.
        /// (Primarily used to clone static points and corners when copying / pasting them.)
        /// </summary>
        internal LaneDefinition Clone()
        {
            // Built with the parameterless constructor, which sets NewData to an empty list. The
            // initializer then overwrites it, so a null NewData stays null in the clone.
            var newLane = new LaneDefinition
            {
                // _structure & _description & _laneType & _expectedStartPoint
                StructureID = StructureID,
                Description = Description,
                LaneType = LaneType,
                ExpectedStartPoint = ExpectedStartPoint,

                // _reference
                NewReference = NewReference,

                // Heading
                Heading = Heading,

                // _data
                NewData = NewData == null ? null : new List<LocalTangentPlane>(NewData),

                // _rawPoints
                RawPoints = RawPoints == null ? null : new List<Melmevo.Geodetics.Geodetic>(RawPoints),

                // _curvature
                Curvature = Curvature == null ? null : new List<float>(Curvature)
            };

            // _settings
            if (Settings?.Length > 0)
            {
                // Settings is only cloned when it holds at least one entry. An empty array on the
                // source therefore becomes null on the clone.
                newLane.Settings = new ContactPointSettings[Settings.Length];
                for (int i = 0; i < Settings.Length; i++)
                {
                    // Calls Clone on each element. Assigning the struct element directly would
                    // produce the same copy.
                    newLane.Settings[i] = Settings[i].Clone();
                }
            }

            // _corners
            if (Corners?.Length > 0)
            {
                // An empty Corners array becomes null on the clone, the same as Settings.
                newLane.Corners = new Corner[Corners.Length];
                for (int i = 0; i < Corners.Length; i++)
                {
                    // Each corner keeps its Description, Width, Length and Height unchanged.
                    newLane.Corners[i] = Corners[i].Clone();
                }
            }

            // StaticPoints
            if (StaticPoints?.Length > 0)
            {
                // An empty StaticPoints array becomes null on the clone.
                newLane.StaticPoints = new StaticPoint[StaticPoints.Length];
                for (int i = 0; i < StaticPoints.Length; i++)
                {
                    // StaticPoint is immutable, so the cloned element holds the same seven values.
                    newLane.StaticPoints[i] = StaticPoints[i].Clone();
                }

                // _signPostSensorSettings
                newLane.SignPostSensorSettings = new StaticPointSettings(SignPostSensorSettings);
            }

            // RawPoints, NewData and Curvature are new lists, but they hold the same element
            // values as the source.
            return newLane;
        }

        #endregion Standard Constructors

        /// <summary>
        /// Returns the lane callibration curvature value.
        /// </summary>
        /// <param name="data">The lane data.</param>
        /// <param name="index">The current index in <paramref name="data"/>.</param>
        /// <param name="closestPointOffset">Look up index to use, Curvature is calculated at <paramref name="data"/>[<paramref name="index"/>] using the points at <paramref name="data"/>[<paramref name="index"/> - <paramref name="closestPointOffset"/>] and <paramref name="data"/>[<paramref name="index"/> + <paramref name="closestPointOffset"/>] as references.</param>
        /// <param name="isCircuit">Specifies whether the lane is a circuit.</param>
        public static float GetCurvature(List<LocalTangentPlane> data, int index, int closestPointOffset, bool isCircuit)
        {
            // Stays 0 when no point triple can be found or when Point1 and Point2 coincide. The
            // value is never negative, so the direction of the turn is not recorded.
            float curvature = 0;
            // Circuits wrap indices around the ends of the list. Open lanes shift the window
            // inward near the ends instead.
            var points = isCircuit ? GetClosestCircuitPoints(index, data.Count, closestPointOffset) : GetClosestPoints(index, data.Count, closestPointOffset);
            // Point3 is -1 only for an open lane with 2 or fewer points. A circuit always yields
            // three indices.
            if (points.Point3 != -1)
            {
                // a is the horizontal distance from Point2 to Point3. Down is ignored, so
                // curvature is measured in the East/North plane only.
                double a = Math.Sqrt((data[points.Point3].East - data[points.Point2].East) * (data[points.Point3].East - data[points.Point2].East) + (data[points.Point3].North - data[points.Point2].North) * (data[points.Point3].North - data[points.Point2].North));
                // b is the distance Point1 to Point3, the side opposite the angle at Point2.
                double b = Math.Sqrt((data[points.Point1].East - data[points.Point3].East) * (data[points.Point1].East - data[points.Point3].East) + (data[points.Point1].North - data[points.Point3].North) * (data[points.Point1].North - data[points.Point3].North));
                // c is the distance Point1 to Point2.
                double c = Math.Sqrt((data[points.Point1].East - data[points.Point2].East) * (data[points.Point1].East - data[points.Point2].East) + (data[points.Point1].North - data[points.Point2].North) * (data[points.Point1].North - data[points.Point2].North));

                // Check that 2 or more points aren't overlapping
                var arg = a * c == 0 ? 2 : ((b * b) - (a * a) - (c * c)) / (-2 * a * c);

                // Get angle in radians
                if (arg > 1)
                {
                    // Rounding can push the ratio just outside [-1, 1]. Math.Acos returns NaN
                    // outside that range, so both bounds are clamped.
                    arg = 1;
                }

                if (arg < -1)
                {
                    arg = -1;
                }

                // 0 to π radians. π means the three points are collinear and running straight on.
                var anglerad = Math.Acos(arg);

                // Convert to degrees and work out the angle
                var angle = anglerad * 180 / Math.PI;
                // supAngle is the turning angle: 0° for straight, 90° for the right-angle example,
                // 180° for a full reversal or coincident points.
                double supAngle = 180 - angle;

                // In case it will be negative (max error is rounding)
                if (supAngle < 0)
                {
                    // Keeps the later division from going negative.
                    supAngle = 0;
                }

                // r is the chord from Point1 to Point2, treated as the arc length that turns
                // through supAngle.
                double r = Math.Sqrt((data[points.Point2].East - data[points.Point1].East) * (data[points.Point2].East - data[points.Point1].East) + (data[points.Point2].North - data[points.Point1].North) * (data[points.Point2].North - data[points.Point1].North));

                // When Point1 and Point2 coincide there is no length to spread the turn over, so
                // the curvature stays 0.
                if (r != 0)
                {
                    // Radius = (360/supAngle)·r/2π. In the right-angle example: (360/90)·10/6.283
                    // ≈ 6.366 m, giving curvature ≈ 0.157. A straight line uses a fixed radius of
                    // 500, so its curvature is 0.002, not 0.
                    double curv = (supAngle == 0) ? 500 : ((360 / supAngle) * r) / (2 * Math.PI);
                    // Curvature is 1/radius, narrowed to float for storage.
                    curvature = Convert.ToSingle(1 / curv);
                }
            }

            // Same calculation as the List<LocalTangentPlane> overload, applied to the point part
            // of each tuple. The heading part is not used.
            return curvature;
        }

        /// <summary>
        /// Returns the lane callibration curvature value.
        /// </summary>
        /// <param name="data">The lane data.</param>
        /// <param name="index">The current index in <paramref name="data"/>.</param>
        /// <param name="closestPointOffset">Look up index to use, Curvature is calculated at <paramref name="data"/>[<paramref name="index"/>] using the points at <paramref name="data"/>[<paramref name="index"/> - <paramref name="closestPointOffset"/>] and <paramref name="data"/>[<paramref name="index"/> + <paramref name="closestPointOffset"/>] as references.</param>
        /// <param name="isCircuit">Specifies whether the lane is a circuit.</param>
        public static float GetCurvature(List<(LocalTangentPlane localTangentPlane, double heading)> data, int index, int closestPointOffset, bool isCircuit)
        {
            // Stays 0 when no triple is found or Point1 and Point2 coincide. The result is never
            // negative.
            float curvature = 0;
            // Circuits wrap indices around the ends of the list. Open lanes shift the window
            // inward near the ends.
            var points = isCircuit ? GetClosestCircuitPoints(index, data.Count, closestPointOffset) : GetClosestPoints(index, data.Count, closestPointOffset);
            // Point3 is -1 only for an open lane of 2 or fewer points.
            if (points.Point3 != -1)
            {
                // a is the horizontal distance from Point2 to Point3. Down is ignored.
                double a = Math.Sqrt((data[points.Point3].localTangentPlane.East - data[points.Point2].localTangentPlane.East) * (data[points.Point3].localTangentPlane.East - data[points.Point2].localTangentPlane.East) + (data[points.Point3].localTangentPlane.North - data[points.Point2].localTangentPlane.North) * (data[points.Point3].localTangentPlane.North - data[points.Point2].localTangentPlane.North));
                // b is the side opposite the angle at Point2.
                double b = Math.Sqrt((data[points.Point1].localTangentPlane.East - data[points.Point3].localTangentPlane.East) * (data[points.Point1].localTangentPlane.East - data[points.Point3].localTangentPlane.East) + (data[points.Point1].localTangentPlane.North - data[points.Point3].localTangentPlane.North) * (data[points.Point1].localTangentPlane.North - data[points.Point3].localTangentPlane.North));
                // c is the distance Point1 to Point2.
                double c = Math.Sqrt((data[points.Point1].localTangentPlane.East - data[points.Point2].localTangentPlane.East) * (data[points.Point1].localTangentPlane.East - data[points.Point2].localTangentPlane.East) + (data[points.Point1].localTangentPlane.North - data[points.Point2].localTangentPlane.North) * (data[points.Point1].localTangentPlane.North - data[points.Point2].localTangentPlane.North));

                // Check that 2 or more points aren't overlapping
                var arg = a * c == 0 ? 2 : ((b * b) - (a * a) - (c * c)) / (-2 * a * c);

                // Get angle in radians
                if (arg > 1)
                {
                    // Keeps Math.Acos inside its domain so rounding cannot produce NaN.
                    arg = 1;
                }

                if (arg < -1)
                {
                    arg = -1;
                }

                // π radians means collinear, straight on.
                var anglerad = Math.Acos(arg);

                // Convert to degrees and work out the angle
                var angle = anglerad * 180 / Math.PI;
                // The turning angle: 0° straight, up to 180° for a reversal.
                double supAngle = 180 - angle;

                // In case it will be negative (max error is rounding)
                if (supAngle < 0)
                {
                    // Guards the division below against a slightly negative rounding result.
                    supAngle = 0;
                }

                // r is the chord Point1 to Point2, used as the arc length.
                double r = Math.Sqrt((data[points.Point2].localTangentPlane.East - data[points.Point1].localTangentPlane.East) * (data[points.Point2].localTangentPlane.East - data[points.Point1].localTangentPlane.East) + (data[points.Point2].localTangentPlane.North - data[points.Point1].localTangentPlane.North) * (data[points.Point2].localTangentPlane.North - data[points.Point1].localTangentPlane.North));

                // When Point1 and Point2 coincide the curvature stays 0.
                if (r != 0)
                {
                    // A straight segment uses a fixed radius of 500, so its curvature is 0.002. A
                    // 90° turn over 10 m gives about 0.157.
                    double curv = (supAngle == 0) ? 500 : ((360 / supAngle) * r) / (2 * Math.PI);
                    curvature = Convert.ToSingle(1 / curv);
                }
            }

            // Returned as float, ready to be written directly to the file.
            return curvature;
        }

        /// <summary>
        /// Returns the closest, previous and next point.
        /// </summary>
        /// <param name="index">The current index.</param>
        /// <param name="count">The amount of points in the lane data.</param>
        /// <param name="closestPointOffset">Curvature is calculated at index using the points at index - closestPointOffset and index + closestPointOffset as references.</param>
        private static (int Point1, int Point2, int Point3) GetClosestCircuitPoints(int index, int count, int closestPointOffset)
        {
            // Shrinks the offset until the circuit holds at least three offsets' worth of points,
            // with a floor of 1. For example, count 10 with offset 4 becomes offset 3, since 10 <
            // 12 but 10 ≥ 9.
            while (closestPointOffset > 1 && count < 3 * closestPointOffset)
            {
                closestPointOffset--;
            }

            // Assumes index is within [0, count). Only one wrap is applied in each direction.
            var index1 = index - closestPointOffset;

            if (index1 < 0)
            {
                // Wraps backwards past the start. With count 10, offset 3 and index 1, index1 is
                // 8.
                index1 += count;
            }

            // Unlike an open lane, the current point is always the middle of the triple.
            var index2 = index;
            var index3 = index + closestPointOffset;

            if (!(index3 < count))
            {
                // Wraps forwards past the end. With count 10, offset 3 and index 8, index3 is 1.
                index3 -= count;
            }

            // Never returns -1 for a valid index, so every circuit point gets a curvature.
            return (index1, index2, index3);
        }

        /// <summary>
        /// Returns the closest, previous and next point.
        /// </summary>
        /// <param name="index">The current index.</param>
        /// <param name="count">The amount of points in the lane data.</param>
        /// <param name="closestPointOffset">Curvature is calculated at index using the points at index - closestPointOffset and index + closestPointOffset as references.</param>
        private static (int Point1, int Point2, int Point3) GetClosestPoints(int index, int count, int closestPointOffset)
        {
            // -1 marks "no triple". GetCurvature checks only Point3 for this.
            var index1 = -1;
            var index2 = -1;
            var index3 = -1;

            // Same shrinking rule as for circuits, so short lanes still use a window of up to
            // 3·offset points. With 5 points the offset drops from 4 to 1.
            while (closestPointOffset > 1 && count < 3 * closestPointOffset)
            {
                closestPointOffset--;
            }

            // Centred window when both neighbours fit. With count 20 and offset 4 this covers
            // indices 4 to 15.
            if (index > closestPointOffset - 1 && index < count - closestPointOffset)
            {
                index1 = index - closestPointOffset;
                index2 = index;
                index3 = index + closestPointOffset;
            }
            else if (index < closestPointOffset)
            {
                // Near the start, the window is shifted forward so the current point becomes
                // Point1. For example, index 2 gives (2, 6, 10).
                if (index < count - (2 * closestPointOffset))
                {
                    index1 = index;
                    index2 = index + closestPointOffset;
                    index3 = index + (2 * closestPointOffset);
                }
            }
            else if (index >= 2 * closestPointOffset)
            {
                // Near the end, the window is shifted back so the current point becomes Point3.
                // For example, index 18 of 20 gives (10, 14, 18).
                index1 = index - (2 * closestPointOffset);
                index2 = index - closestPointOffset;
                index3 = index;
            }

            // Fallback when no window fits but there are at least 3 points: measure across the
            // whole lane from its first point to its last.
            if (index3 == -1 && count > 2)
            {
                index1 = 0;
                index3 = count - 1;

                if (index == 0)
                {
                    // Point2 must differ from the end points, so the first point uses its
                    // successor.
                    index2 = index + 1;
                }
                else if (index == count - 1)
                {
                    // The last point uses its predecessor for the same reason.
                    index2 = index - 1;
                }
                else
                {
                    index2 = index;
                }
            }

            // With 2 or fewer points all three indices stay -1, and the curvature is 0.
            return (index1, index2, index3);
        }
    }

    /// <summary>
    /// Used to contain contact point settings including the filename.
    /// </summary>
    public struct ContactPointSettings
    {
        /// <summary>
        /// Relative X, Y, Z position for a vehicle contact point in metres.
        /// </summary>
        public LocalTangentPlane Point { get; }

        /// <summary>
        /// Offset heading to ensure the static antenna is oriented correctly when the vehicle has a non-zero pitch.
        /// </summary>
        public float Heading { get; }

        /// <summary>
        /// Static antenna vehicle contact point.
        /// </summary>
        public Geodetic Antenna { get; }

        /// <summary>
        /// Initializes the structure with values.
        /// </summary>
        /// <param name="point">Relative X, Y, Z position for a vehicle contact point in metres.</param>
        /// <param name="heading">Offset heading to ensure the static antenna is oriented correctly when the vehicle has a non-zero pitch.</param>
        /// <param name="antenna">Static antenna vehicle contact point.</param>
        public ContactPointSettings(LocalTangentPlane point, float heading, Geodetic antenna)
        {
            // Point
            Point = new LocalTangentPlane(point.North, point.East, point.Down);

            // Heading
            Heading = heading;

            // Antenna
            Antenna = new Geodetic(antenna.Latitude, antenna.Longitude, antenna.Altitude);
        }

        /// <summary>
        /// Do not throw around this object - it is intended for internal use only.
        /// (Primarily used to clone corners when copying / pasting them.)
        /// </summary>
        public ContactPointSettings Clone() => new ContactPointSettings(Point, Heading, Antenna);
    }

    /// <summary>
    /// Struct representing a corner bias corner.
    /// </summary>
    public struct Corner
    {
        /// <summary>
        /// Corner position.
        /// </summary>
        public enum CornerType
        {
            /// <summary>
            /// Corner is at the front of the vehicle, on the left hand side.
            /// </summary>
            FrontLeft = 0,

            /// <summary>
            /// Corner is at the front of the vehicle, on the right hand side.
            /// </summary>
            FrontRight = 1,

            /// <summary>
            /// Corner is at the rear of the vehicle, on the left hand side.
            /// </summary>
            RearLeft = 2,

            /// <summary>
            /// Corner is at the rear of the vehicle, on the right hand side.
            /// </summary>
            RearRight = 3
        }

        /// <summary>
        /// A corner is dropped only when all three coordinates hold the PointNotSet sentinel. A
        /// corner with any one coordinate set is kept.
        /// </summary>
        internal static bool IsValid(Corner corner) => !(corner.Width == LaneDefinition.PointNotSet && corner.Length == LaneDefinition.PointNotSet && corner.Height == LaneDefinition.PointNotSet);

        /// <summary>
        /// The relative X position of the corner.
        /// </summary>
        public float Width { get; }

        /// <summary>
        /// The relative Y position of the corner.
        /// </summary>
        public float Length { get; }

        /// <summary>
        /// The relative Z position of the corner.
        /// </summary>
        public float Height { get; }

        /// <summary>
        /// The Corner description (position).
        /// </summary>
        public CornerType Description { get; }

        /// <summary>
        /// Initializes the structure with values.
        /// </summary>
        /// <param name="description">The Corner description (position).</param>
        /// <param name="width">The relative X position of the corner.</param>
        /// <param name="length">The relative Y position of the corner.</param>
        /// <param name="height">The relative Z position of the corner.</param>
        public Corner(CornerType description, float width, float length, float height)
        {
            // Stored as given. No range check is made on the enum or the coordinates.
            Description = description;
            Width = width;
            Length = length;
            Height = height;
        }

        /// <summary>
        /// Do not throw around this object - it is intended for internal use only.
        /// (Primarily used to clone corners when copying / pasting them.)
        /// </summary>
        public Corner Clone() => new Corner(Description, Width, Length, Height);
    }

    /// <summary>
    /// Struct representing static points.
    /// </summary>
    public struct StaticPoint
    {
        /// <summary>
        /// Initializes the structure with values.
        /// </summary>
        /// <param name="easting1">The (first) parking bay X position relative to real world latitude, longitude and altitude.</param>
        /// <param name="northing1">The (first) parking bay Y position relative to real world latitude, longitude and altitude.</param>
        /// <param name="up1">The (first) parking bay Z position relative to real world latitude, longitude and altitude.</param>
        /// <param name="easting2">The second parking bay X position relative to real world latitude, longitude and altitude.</param>
        /// <param name="northing2">The second parking bay Y position relative to real world latitude, longitude and altitude.</param>
        /// <param name="up2">The second parking bay Z position relative to real world latitude, longitude and altitude.</param>
        /// <param name="angle">The angle bounding parking bay one and two.</param>
        public StaticPoint(float easting1, float northing1, float up1, float easting2, float northing2, float up2, float angle)
        {
            // Stored as given. The settings for these points are held separately in
            // SignPostSensorSettings.
            Easting1 = easting1;
            Northing1 = northing1;
            Up1 = up1;
            Easting2 = easting2;
            Northing2 = northing2;
            Up2 = up2;
            Angle = angle;
        }

        /// <summary>
        /// The (first) parking bay X position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Easting1 { get; }

        /// <summary>
        /// The (first) parking bay Y position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Northing1 { get; }

        /// <summary>
        /// The (first) parking bay Z position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Up1 { get; }

        /// <summary>
        /// The second parking bay X position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Easting2 { get; }

        /// <summary>
        /// The second parking bay Y position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Northing2 { get; }

        /// <summary>
        /// The second parking bay Z position relative to real world latitude, longitude and altitude.
        /// </summary>
        public float Up2 { get; }

        /// <summary>
        /// The angle bounding parking bay one and two.
        /// </summary>
        public float Angle { get; }

        /// <summary>
        /// Do not throw around this object - it is intended for internal use only.
        /// (Primarily used to clone static points when copying / pasting them.)
        /// </summary>
        public StaticPoint Clone() => new StaticPoint(Easting1, Northing1, Up1, Easting2, Northing2, Up2, Angle);
    }

    /// <summary>
    /// Struct representing static point configurations.
    /// </summary>
    public struct StaticPointSettings
    {
        /// <summary>
        /// The Longitudinal Antenna Offset - describes where the GPS antenna is relative to the sensor.
        /// This member is set to positive towards the front of the vehicle if the GPS antenna is ahead of the sensor / rear of sensor.
        /// This member is negative towards the front of the vehicle if the antenna is behind the sensor.
        /// </summary>
        public float YLngOffset;

        /// <summary>
        /// The Lateral Antenna Offset - describes where the GPS antenna is relative to the sensor.
        /// This member is set to positive if the GPS antenna is to the left of the sensor.
        /// This member is negative towards the right of the vehicle if the antenna is to the right of the sensor.
        /// </summary>
        public float XLatOffset;

        /// <summary>
        /// This member represents the maximum sensor distance to a static point when recording.
        /// </summary>
        public float DistanceMax;

        /// <summary>
        /// This setting represents the minimum sensor disance to a static point when recording.
        /// </summary>
        public float DistanceMin;

        /// <summary>
        /// Static Point angle min.
        /// </summary>
        public float AngleMin;

        /// <summary>
        /// Static Point angle max.
        /// </summary>
        public float AngleMax;

        /// <summary>
        /// Initializes the structure with values.
        /// </summary>
        /// <param name="settings">The code has been designed (for now at least) to copy one settings structure to another having already split it into individual members.
        /// However; it will be retained in case there is a need to create a copy of the settings from a structure in the future.</param>
        public StaticPointSettings(StaticPointSettings settings)
        {
            // A field-by-field copy. Since the struct holds only floats, this gives the same
            // result as assigning the struct.
            YLngOffset = settings.YLngOffset;
            XLatOffset = settings.XLatOffset;
            DistanceMax = settings.DistanceMax;
            DistanceMin = settings.DistanceMin;
            AngleMin = settings.AngleMin;
            AngleMax = settings.AngleMax;
        }
    }

    /// <summary>
    /// Extension helpers over LaneDefinition.
    /// </summary>
    public static class LaneDefinitionExtensionMethods
    {
        /// <summary>
        /// Specifies whether the json Lane Definition structure ID is vehicle contact points.
        /// </summary>
        public static bool ContainsVehicleContactPoints(this LaneDefinition @this) =>
            @this.StructureID == VbcStructureType.ContactPointsSubject ||
            @this.StructureID == VbcStructureType.ContactPointsTarget1 ||
            @this.StructureID == VbcStructureType.ContactPointsTarget2 ||
            @this.StructureID == VbcStructureType.ContactPointsTarget3;
    }
}
