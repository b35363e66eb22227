/*
 * Fluent BinaryWriter extensions that lay out VBC file records. Each method writes its fields in a
 * fixed order and returns the same writer, so the calls chain into a whole record. The numeric
 * overloads pick the field width from the argument's static type. The list overloads turn lane
 * points into per-point rows, optionally adding heading and curvature. The two record writers pad
 * their inputs to fixed counts and write a header ahead of the points; with a `versionToSaveAs` of
 * 0, one header value is written as a 16-bit field instead of a 32-bit one.
 */
using Melmevo.Core;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using static Melmevo.FileRoutines.LaneDefinition;

namespace Melmevo.FileRoutines
{
    internal static class VbcBinaryWriterExtensionMethods
    {
        /// <summary>
        /// Specifies the VBC file structure - allows up to be written as an 4 byte unsigned int (uint).
        /// </summary>
        internal static BinaryWriter AppendVbcStructureType(this BinaryWriter @this, VbcStructureType vbcStructure)
        {
            // The enum is cast to uint, so the structure type always takes 4 little-endian bytes,
            // whatever the enum's underlying type.
            @this.Write((uint)vbcStructure);
            return @this;
        }

        /// <summary>
        /// A string will first be given an binary length then be written to file.
        /// </summary>
        internal static BinaryWriter AppendStringWithLength(this BinaryWriter @this, string value)
        {
            // Characters outside ASCII are replaced by ASCIIEncoding's fallback character, so the
            // byte count always equals the string's character count.
            var data = new ASCIIEncoding().GetBytes(value);
            // The length prefix is a 2-byte short written before the bytes. For example, "Line
            // reference points" writes 21 as two bytes, then 21 bytes of text.
            @this.Append((short)data.Length).Write(data);
            return @this;
        }

        /// <summary>
        /// Encodes a string as ASCII then writes it to file.
        /// </summary>
        internal static BinaryWriter Append(this BinaryWriter @this, string value)
        {
            // No length or terminator is written, so a reader must already know how many bytes to
            // take.
            @this.Write(new ASCIIEncoding().GetBytes(value));
            return @this;
        }

        /// <summary>
        /// Every Append overload exists so that a cast at the call site chooses the width: double
        /// is 8 bytes, float 4, long/ulong 8, int/uint 4, short/ushort 2 and byte/sbyte 1.
        /// </summary>
        internal static BinaryWriter Append(this BinaryWriter @this, double value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, float value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, long value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, ulong value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, int value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, uint value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, short value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, ushort value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, byte value)
        {
            @this.Write(value);
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, sbyte value)
        {
            @this.Write(value);
            return @this;
        }

        /// <summary>
        /// The value is evaluated by the caller before this method runs, so a computed argument
        /// such as a curvature is calculated even when the predicate returns false and nothing is
        /// written.
        /// </summary>
        internal static BinaryWriter AppendWhen(this BinaryWriter @this, Func<bool> predicate, float value)
        {
            if (predicate())
            {
                @this.Append(value);
            }

            return @this;
        }

        internal static BinaryWriter AppendWhen(this BinaryWriter @this, Func<bool> predicate, int value)
        {
            if (predicate())
            {
                @this.Append(value);
            }

            return @this;
        }

        /// <summary>
        /// Appends Lane point data to a file.
        /// </summary>
        /// <param name="data">Lane points to save.</param>
        /// <param name="isCircuit">Specifies whether the lane is a circuit.</param>
        /// <param name="addHeading">Specifies whether heading is to be saved.</param>
        /// <param name="addCurvature">Specifies whether curvature is to be saved.</param>
        internal static BinaryWriter Append(this BinaryWriter @this, List<(LocalTangentPlane localTangentPlane, double heading)> data, bool isCircuit, bool addHeading = true, bool addCurvature = false)
        {
            // Each point becomes East, North and Down as floats (12 bytes), plus 4 bytes for
            // heading and 4 for curvature when each flag is set.
            for (int i = 0; i < data.Count; ++i)
            {
                // The first point's heading is written as 0 rather than its stored value.
                // Curvature uses an offset of ClosestPointCurvatureOffset (4), wrapping around the
                // list only when isCircuit is true.
                @this.Append((float)data[i].localTangentPlane.East)
                .Append((float)data[i].localTangentPlane.North)
                .Append((float)data[i].localTangentPlane.Down)
                .AppendWhen(() => addHeading, i == 0 ? 0 : (float)data[i].heading)
                .AppendWhen(() => addCurvature, Melmevo.FileRoutines.LaneDefinition.GetCurvature(data, i, ClosestPointCurvatureOffset, isCircuit));
            }

            return @this;
        }

        /// <summary>
        /// Appends Lane point data to a file.
        /// </summary>
        /// <param name="data">Lane points to save.</param>
        /// <param name="lineType">Specifies whether the line is a lane or a circuit.</param>
        /// <param name="addHeading">Specifies whether heading is to be saved.</param>
        /// <param name="addCurvature">Specifies whether curvature is to be saved.</param>
        internal static BinaryWriter Append(this BinaryWriter @this, List<Melmevo.Geodetics.LocalTangentPlane> data, LaneTypeIndicator lineType, bool addHeading = true, bool addCurvature = false)
        {
            for (int i = 0; i < data.Count; ++i)
            {
                // Unlike the tuple overload, the heading here is derived from the previous point
                // to this one; the first point has no predecessor and gets 0. Only
                // LaneTypeIndicator.Circuit makes the curvature wrap around the ends.
                @this.Append((float)data[i].East)
                    .Append((float)data[i].North)
                    .Append((float)data[i].Down)
                    .AppendWhen(() => addHeading, i == 0 ? 0 : (float)Maths.CalculateAngle(data[i - 1].East, data[i - 1].North, data[i].East, data[i].North))
                    .AppendWhen(() => addCurvature, LaneDefinition.GetCurvature(data, i, ClosestPointCurvatureOffset, lineType == LaneTypeIndicator.Circuit));
            }

            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, List<(LocalTangentPlane point, double? value)> data)
        {
            // Each entry takes seven floats (28 bytes): the three coordinates, three PointNotSet
            // placeholders, then the value, or HeadingNotSet (-1) when the value is null.
            data.ForEach(d => @this
            .Append((float)d.point.East)
            .Append((float)d.point.North)
            .Append((float)d.point.Down)
            .Append(PointNotSet)
            .Append(PointNotSet)
            .Append(PointNotSet)
            .Append(d.value.HasValue ? (float)d.value.Value : HeadingNotSet));
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, List<Melmevo.Geodetics.Geodetic> points)
        {
            // Each point's three components are written in latitude, longitude, altitude order,
            // with no count before them.
            points.ForEach(p => @this.Append(p.Latitude)
            .Append(p.Longitude)
            .Append(p.Altitude));
            return @this;
        }

        internal static BinaryWriter Append(this BinaryWriter @this, StaticPointSettings settings)
        {
            // XLatOffset is written before YLngOffset, which is the reverse of their declaration
            // order in StaticPointSettings.
            @this.Append(settings.XLatOffset)
            .Append(settings.YLngOffset)
            .Append(settings.DistanceMax)
            .Append(settings.DistanceMin)
            .Append(settings.AngleMin)
            .Append(settings.AngleMax);

            return @this;
        }

        internal static BinaryWriter AppendVehicleContactPoints(
            this BinaryWriter @this,
            VbcStructureType vehicleType,
            List<Melmevo.Geodetics.Geodetic> vehicleContactPoints,
            Melmevo.Geodetics.Geodetic reference,
            Melmevo.Geodetics.Geodetic referencePoint2,
            ushort versionToSaveAs)
        {
            // Vehicle contact points
            if (vehicleContactPoints?.Count > 0)
            {
                // Extract coordinates
                var numPoints = vehicleContactPoints.Count;

                // The caller's list is padded in place with PointNotSet points up to 24 entries.
                // numPoints was captured first, so the header still records the real count; for
                // example, 5 points writes 5 and 19 padding entries.
                while (vehicleContactPoints.Count < 24)
                {
                    vehicleContactPoints.Add(new Geodetic(PointNotSet, PointNotSet, PointNotSet));
                }

                // These 24 local points are all PointNotSet placeholders. They go through the
                // LaneTypeIndicator overload with its defaults, so each row gets coordinates plus
                // a heading.
                List<LocalTangentPlane> data = new List<LocalTangentPlane>(24);

                for (int i = 0; i < 24; i++)
                {
                    data.Add(new Melmevo.Geodetics.LocalTangentPlane(PointNotSet, PointNotSet, PointNotSet));
                }

                // The two branches differ only in the 1080 field: version 0 writes it as a 2-byte
                // ushort, and any other version writes it as a 4-byte uint.
                if (versionToSaveAs == 0)
                {
                    // The literal 3435973836 is larger than int.MaxValue, so C# types it as uint
                    // and it is written as 4 bytes. numPoints is an int, also 4 bytes.
                    @this.Append((uint)vehicleType).AppendStringWithLength("Vehicle contact points").Append((ushort)1080).Append(3435973836).Append(numPoints)
                        .Append(reference.Latitude).Append(reference.Longitude).Append(reference.Altitude)
                        .Append(PointNotSet).Append(PointNotSet).Append(PointNotSet).Append(HeadingNotSet)
                        .Append(PointNotSet).Append(PointNotSet).Append(PointNotSet).Append(HeadingNotSet)
                        .Append(reference.Latitude).Append(reference.Longitude).Append(reference.Altitude)
                        .Append(referencePoint2.Latitude).Append(referencePoint2.Longitude).Append(referencePoint2.Altitude)
                        .Append(vehicleContactPoints).Append(data, LaneTypeIndicator.Lane);
                }
                else
                {
                    // `reference` is written twice, once straight after the count and again just
                    // before `referencePoint2`.
                    @this.Append((uint)vehicleType).AppendStringWithLength("Vehicle contact points").Append(1080u).Append(3435973836).Append(numPoints)
                        .Append(reference.Latitude).Append(reference.Longitude).Append(reference.Altitude)
                        .Append(PointNotSet).Append(PointNotSet).Append(PointNotSet).Append(HeadingNotSet)
                        .Append(PointNotSet).Append(PointNotSet).Append(PointNotSet).Append(HeadingNotSet)
                        .Append(reference.Latitude).Append(reference.Longitude).Append(reference.Altitude)
                        .Append(referencePoint2.Latitude).Append(referencePoint2.Longitude).Append(referencePoint2.Altitude)
                        .Append(vehicleContactPoints).Append(data, LaneTypeIndicator.Lane);
                }
            }

            return @this;
        }

        internal static BinaryWriter AppendLineReferencePoints(
            this BinaryWriter @this,
            List<LocalTangentPlane> lineReferencePoints,
            ushort versionToSaveAs)
        {
            // Save line reference points
            if (lineReferencePoints?.Count > 0)
            {
                // The caller's list is padded in place up to four entries. A list that already has
                // more than four is written in full.
                while (lineReferencePoints.Count < 4)
                {
                    lineReferencePoints.Add(new Melmevo.Geodetics.LocalTangentPlane(PointNotSet, PointNotSet, PointNotSet));
                }

                // As with the contact points, version 0 writes 48 as a 2-byte ushort and later
                // versions write it as a 4-byte uint.
                if (versionToSaveAs == 0)
                {
                    // Heading is turned off and curvature is left at its default of false, so each
                    // line reference point takes only 12 bytes.
                    @this.Append((uint)VbcStructureType.CornerInfo)
                    .AppendStringWithLength("Line reference points")
                    .Append((ushort)48)
                    .Append(lineReferencePoints, LaneTypeIndicator.Lane, false);
                }
                else
                {
                    @this.Append((uint)VbcStructureType.CornerInfo)
                    .AppendStringWithLength("Line reference points")
                    .Append(48u)
                    .Append(lineReferencePoints, LaneTypeIndicator.Lane, false);
                }
            }

            return @this;
        }
    }
}
