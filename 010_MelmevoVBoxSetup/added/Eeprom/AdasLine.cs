using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using static Melmevo.FileRoutines.LaneDefinition;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// An ADAS line as the unit's flash holds it: the slot's header (line type, expected start
    /// point, data length; the set-up protocol's LaneHeaderLength) and the line's bytes as the
    /// set-up core's LineSettings.GetLineAsBytes writes them: a 64-byte
    /// ASCII name, the point count and, for each point, east, north, down, heading and curvature
    /// (4-byte floats, high byte first). The set-up core reads the unit's flash with it, and the
    /// session manager the lines of a data file's calibration blocks.
    /// </summary>
    public static class AdasLine
    {
        private const int NameLength = 64;
        private const int HeaderLength = 9;
        private const int BytesPerPoint = 20;
        private const byte Erased = 0xFF;

        /// <summary>
        /// The line in a slot's bytes. An empty (erased) slot gives success with no line; bytes
        /// that are too short or do not hold a whole line give no success.
        /// </summary>
        public static (bool Success, (string FilePath, LaneDefinition Line) Result) GetLine(Geodetic reference, IList<byte> slot)
        {
            if (slot == null || slot.Count < HeaderLength)
            {
                return (false, (null, null));
            }
            if (slot[0] == Erased)
            {
                return (true, (null, null));
            }

            var laneType = (LaneTypeIndicator)slot[0];
            int expectedStartPoint = ReadInt(slot, 1);
            int length = ReadInt(slot, 5);
            if (length < NameLength + 4 || slot.Count < HeaderLength + length)
            {
                return (false, (null, null));
            }

            var data = slot.Skip(HeaderLength).Take(length).ToList();
            string name = Encoding.ASCII.GetString(data.Take(NameLength).ToArray()).TrimEnd('\0');
            int count = ReadInt(data, NameLength);
            if (count < 0 || data.Count < NameLength + 4 + count * BytesPerPoint)
            {
                return (false, (null, null));
            }

            var points = new List<LocalTangentPlane>(count);
            var curvature = new List<float>(count);
            for (int i = 0; i < count; i++)
            {
                int offset = NameLength + 4 + i * BytesPerPoint;
                float east = ReadFloat(data, offset);
                float north = ReadFloat(data, offset + 4);
                float down = ReadFloat(data, offset + 8);
                points.Add(new LocalTangentPlane(north, east, down));
                curvature.Add(ReadFloat(data, offset + 16));
            }

            var structure = laneType == LaneTypeIndicator.Circuit ? VBoxConfigurationFiles.VbcStructureType.SingleTrack : VBoxConfigurationFiles.VbcStructureType.SingleLane;
            return (true, (name, new LaneDefinition(structure, name, reference, points, laneType, expectedStartPoint, curvature)));
        }

        /// <summary>
        /// A line known only by its name, type and point count (read before): its points are not
        /// known, so it has none. A line with no name or no points gives no success.
        /// </summary>
        public static (bool Success, (string FilePath, LaneDefinition Line) Result) GetLine(Geodetic reference, (byte[] Name, LaneTypeIndicator LaneType, int PointCount) lineInfo)
        {
            string name = lineInfo.Name == null ? string.Empty : Encoding.ASCII.GetString(lineInfo.Name).TrimEnd('\0');
            if (string.IsNullOrEmpty(name) || lineInfo.PointCount <= 0)
            {
                return (false, (null, null));
            }

            var structure = lineInfo.LaneType == LaneTypeIndicator.Circuit ? VBoxConfigurationFiles.VbcStructureType.SingleTrack : VBoxConfigurationFiles.VbcStructureType.SingleLane;
            return (true, (name, new LaneDefinition(structure, name, reference, new List<LocalTangentPlane>(), lineInfo.LaneType, 0)));
        }

        private static int ReadInt(IList<byte> data, int offset) =>
            data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];

        private static float ReadFloat(IList<byte> data, int offset) =>
            BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(data, offset)), 0);
    }
}
