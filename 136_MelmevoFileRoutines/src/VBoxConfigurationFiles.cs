/*
 * Reads and writes a binary configuration format. A file holds a nine-byte ASCII header, a
 * two-byte byte-order marker, a 16-bit version and a 32-bit bitmask with bit n set for each
 * structure id n. Structures follow, each with an id, a length-prefixed description, a payload
 * length and a payload. Loading runs LoadFile on a BackgroundWorker, which hands each structure,
 * by id and start marker, to a reader that builds a LaneDefinition; one failed structure discards
 * every lane. The Read helpers honour the file's byte order and return false instead of throwing
 * when too few bytes remain, so readers chain them with && and stop at the first short read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using static Melmevo.FileRoutines.Events;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Holds only static members and nested types, so calls share no state; each load, scan or save
    /// opens its own FileStream on the named file.
    /// </summary>
    public class VBoxConfigurationFiles
    {        
        /// <summary>
        /// Powers of two, so values combine with |: Vbc | Sscfg is 5, and None (0) tests false
        /// against every flag.
        /// </summary>
        [Flags]
        public enum FileType
        {
            None = 0,
            Vbc = 1,
            Rcf = 2,
            Sscfg = 4,
        }

        /// <summary>
        /// Highest version the readers accept: GetAvailableStructures returns an empty array for a
        /// later version, and LoadFile does not pass lane-type structures to
        /// ReadConfigFileStructure in one. Most savers write this value; SaveVehiclePoints,
        /// SaveSignPosts and SaveStaticTargets write version 0, which narrows the payload length
        /// field to 16 bits.
        /// </summary>
        internal const short CurrentVbcVersion = 2;

        /// <summary>
        /// CheckEndian accepts this value or its byte-swapped form 0x55AA and takes the file's byte
        /// order from which of the two it finds.
        /// </summary>
        internal const ushort VbcEndian = 0xAA55;
        /// <summary>
        /// Nine ASCII characters; CheckHeader compares exactly this many leading bytes, so changing
        /// the string changes which files are recognised.
        /// </summary>
        internal const string VbcHeader = "RLVB3iCFG";

        /// <summary>
        /// Each value is both the id stored in front of a structure and a bit position in the
        /// file's structure bitmask: id n is flagged by 1 &lt;&lt; n. Comments is 1, so bit 0 is
        /// never used, and ReferenceHeading (10) is the bit 1024 that SaveReferenceHeading writes.
        /// </summary>
        public enum VbcStructureType
        {
            Comments = 1,
            SingleLane,
            CornerInfo,
            StaticPoints,
            ContactPointsSubject,
            ContactPointsTarget1,
            ContactPointsTarget2,
            RobotElririxSettings,
            ContactPointsTarget3,
            ReferenceHeading,
            SingleTrack,

            // A lane read from a configuration file, and one made from a data file's samples.
            Lane,
            File2,

            // Outlines of a target vehicle and of the boxes on it, read for the map's vehicle shapes.
            TargetVehicle,
            TargetExternalBox,
            TargetInternalBox,
            TargetOceanblocks,

            // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
            Track,
            LocalDatumHeading,
            LocalCoordinates,

            // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
            Reference = ReferenceHeading,
            LocalCoOrdinateSurvey = LocalCoordinates,
        }

        /// <summary>
        /// Runs the synchronous scan on the thread pool; an exception such as a missing file
        /// surfaces when the returned task is awaited.
        /// </summary>
        public static async Task<VbcStructureType[]> GetAvailableStructuresAsync(string fileName)
        {
            return await Task.Run(() => GetAvailableStructures(fileName));
        }

        /// <summary>
        /// Lists the structure types a file claims to hold from its bitmask alone; the structures
        /// themselves are not read. A failed check, a file too short for the mask or a version
        /// above CurrentVbcVersion gives an empty array.
        /// </summary>
        public static VbcStructureType[] GetAvailableStructures(string fileName)
        {
            return Disposable.Using(
                () => new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), System.Text.Encoding.GetEncoding(1252)),
                reader =>
                    {
                        var loadedStructures = new List<VbcStructureType>();

                        // The checks consume the header, marker and version in file order (9, 2
                        // and 2 bytes), and && stops at the first failure, so no later field is
                        // read from a wrong offset.
                        if (CheckHeader(reader)
                            && CheckEndian(reader, out var isLittleEndian)
                            && CheckVersion(reader, isLittleEndian, out var version)
                            && version <= CurrentVbcVersion)
                        {
                            // The bitmask is the next 32 bits after the version; if fewer than
                            // four bytes remain, the scan returns an empty array.
                            if (ReadUInt32(reader, isLittleEndian, out var structuresInFile))
                            {
                                // Keeps each enum value whose bit is set: a mask of 2052 (2048 +
                                // 4) yields SingleLane (2) and SingleTrack (11). Bits with no enum
                                // value, such as bit 0, are ignored.
                                foreach (var type in Enum.GetValues(typeof(VbcStructureType)).Cast<VbcStructureType>().Where(t => (structuresInFile & (1 << (int)t)) == (1 << (int)t)))
                                {
                                    loadedStructures.Add(type);
                                }
                            }
                        }

                        // The order follows Enum.GetValues, which sorts by value, not by where
                        // structures sit in the file.
                        return loadedStructures.ToArray();
                    });
        }

        /// <summary>
        /// Carries the outcome of Load to its callback. It is built in the BackgroundWorker's
        /// completion handler, after DoWork has replaced the lane list.
        /// </summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            /// <summary>
            /// The file that was asked for, set even when no lanes were read.
            /// </summary>
            public readonly FileInfo TheFile;

            public readonly LaneDefinition Lane;

            public readonly LaneDefinition[] Lanes;

            /// <summary>
            /// For a null or empty list, lanes?.Count &gt; 0 is false, and both Lane and Lanes stay
            /// null; that is what a callback sees after a failed or empty load.
            /// </summary>
            public LoadCompleteEventArgs(FileInfo theFile, List<LaneDefinition> lanes)
            {
                TheFile = theFile;
                if (lanes?.Count > 0)
                {
                    this.Lanes = new LaneDefinition[lanes.Count];
                    for (var i = 0; i < lanes.Count; i++) this.Lanes[i] = lanes[i].Clone();
                    // Lane is the first entry of Lanes, for callers that expect one structure per
                    // file.
                    this.Lane = this.Lanes[0];
                }
            }
        }
        
        /// <summary>
        /// Starts a background load only when fileName is non-empty and names an existing file;
        /// otherwise it returns at once and loadComplete is never called.
        /// </summary>
        public static void Load(Action<LoadCompleteEventArgs> loadComplete, string fileName)
        {
            if ((!string.IsNullOrEmpty(fileName))
                && (File.Exists(fileName)))
            {
                Load(fileName, loadComplete);
            }
        }

        /// <summary>
        /// Reads the file on a BackgroundWorker and reports through loadComplete when the worker
        /// completes. If LoadFile throws, theLanes stays the empty list created here and the
        /// callback still runs with null Lane and Lanes, as the completion handler does not read
        /// e.Error.
        /// </summary>
        private static void Load(string fileName, Action<LoadCompleteEventArgs> loadComplete)
        {
            var theLanes = new List<LaneDefinition>();
            
            var worker = new BackgroundWorker();
            // RunWorkerCompleted is raised on the synchronization context that was current when
            // RunWorkerAsync was called, so a UI caller gets the callback on its UI thread.
            worker.RunWorkerCompleted += (s, e) => loadComplete?.Invoke(new LoadCompleteEventArgs(new FileInfo(fileName), theLanes));

            worker.DoWork += (s, e) =>
            {
                // DoWork replaces the captured list rather than filling it; the completion handler
                // sees the new list because it reads theLanes through the same closure.
                theLanes = LoadFile(fileName);
            };

            // RunWorkerAsync returns at once, so Load returns before any bytes are read, and the
            // lanes arrive only through loadComplete.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Parses the whole file into lanes, one per lane-type structure read, in file order. The
        /// loop ends at end of stream or at the first structure that fails. A single failure
        /// returns an empty list instead of the lanes read so far.
        /// </summary>
        private static List<LaneDefinition> LoadFile(string fileName)
        {
            var loaded = false;

            var lanes = new List<LaneDefinition>();

            // Only a placeholder for the out argument below; each successful read replaces it.
            var lane = new LaneDefinition();

            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Code page 1252 is the reader's character encoding. Only PeekChar below uses it,
                // because every field is read through ReadByte or ReadBytes.
                using (var reader = new BinaryReader(fileStream, System.Text.Encoding.GetEncoding(1252)))
                {
                    if (CheckHeader(reader))
                    {
                        if (CheckEndian(reader, out var isLittleEndian))
                        {
                            if (CheckVersion(reader, isLittleEndian, out var version))
                            {
                                // The structure bitmask is read only to move past it and to set
                                // loaded; structures are found by walking the stream, not through
                                // the mask.
                                loaded = ReadUInt32(reader, isLittleEndian, out var structures);
                                // PeekChar returns -1 at end of stream without consuming anything,
                                // so a file that ends cleanly after its last structure leaves the
                                // loop with loaded still true.
                                while ((reader.PeekChar() != -1) && loaded)
                                {
                                    // Each structure starts with a 32-bit id in the file's byte
                                    // order, matched below against VbcStructureType values.
                                    loaded = ReadUInt32(reader, isLittleEndian, out var structureId);
                                    if (loaded)
                                    {
                                        switch (structureId)
                                        {
                                            case (uint)VbcStructureType.Comments:
                                                // Comments are consumed and discarded; they yield no
                                                // lane.
                                                loaded = ReadGeneralComments(reader, isLittleEndian);
                                                break;

                                            case (uint)VbcStructureType.SingleLane:
                                            case (uint)VbcStructureType.CornerInfo:
                                            case (uint)VbcStructureType.StaticPoints:
                                            case (uint)VbcStructureType.ContactPointsSubject:
                                            case (uint)VbcStructureType.ContactPointsTarget1:
                                            case (uint)VbcStructureType.ContactPointsTarget2:
                                            case (uint)VbcStructureType.RobotElririxSettings:
                                            case (uint)VbcStructureType.ContactPointsTarget3:
                                            case (uint)VbcStructureType.ReferenceHeading:
                                            case (uint)VbcStructureType.SingleTrack:
                                                // Lane-type structures are read only when the file's
                                                // version is at most CurrentVbcVersion. The version
                                                // is passed on because it selects a 16-bit (version
                                                // 0) or 32-bit payload length field.
                                                if (version <= CurrentVbcVersion)
                                                {
                                                    loaded = ReadConfigFileStructure(reader, ((VbcStructureType)structureId), isLittleEndian, version, out lane);
                                                    if (loaded) lanes.Add(lane.Clone());
                                                }
                                                break;

                                            default:
                                                // Any other id, including every enum value above
                                                // SingleTrack, goes to ReadUnknownStructure, which
                                                // skips the description and payload by their stored
                                                // lengths.
                                                loaded = ReadUnknownStructure(reader, isLittleEndian);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only a walk in which every structure was read returns lanes; a bad header, marker or
            // version also leaves loaded false and returns an empty list.
            return (loaded) ? lanes : new List<LaneDefinition>();
        }

        /// <summary>
        /// Returns true when the next nine bytes spell VbcHeader in ASCII. The bytes are consumed
        /// whether or not they match, but both callers abandon the file on false.
        /// </summary>
        private static bool CheckHeader(BinaryReader reader)
        {
            var result = false; // assume failure

            // A file shorter than the header fails here without reading, because ReadBytes would
            // return fewer bytes than asked for.
            if (reader.BaseStream.Length - reader.BaseStream.Position >= VbcHeader.Length)
            {
                if (new ASCIIEncoding().GetString(reader.ReadBytes(VbcHeader.Length)) == VbcHeader)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the two marker bytes with the first byte high and accepts only 0xAA55 or 0x55AA.
        /// isLittleEndian is true when the low nibble of the first byte is 5: bytes 55 AA give
        /// 0x55AA, and 0x55AA &amp; 0x0F00 is 0x0500, so the file is little-endian; bytes AA 55
        /// mean big-endian. A writer that stores the ushort 0xAA55 low byte first produces 55 AA,
        /// which reads back as little-endian.
        /// </summary>
        private static bool CheckEndian(BinaryReader reader, out bool isLittleEndian)
        {
            var result = false; // assume failure
            isLittleEndian = false;

            if (reader.BaseStream.Length - reader.BaseStream.Position >= 2)
            {
                // The first byte always becomes the high byte, whatever the machine's byte order,
                // so the two accepted values stand for byte patterns in the file.
                ushort endian = reader.ReadByte();
                endian <<= 8; // Make same as endian defined above as BigEndian
                endian |= reader.ReadByte();

                if ((endian == VbcEndian)
                    || (endian == 0x55AA))
                {
                    isLittleEndian = ((endian & 0x0F00) == 0x0500);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The version is a plain 16-bit value in the file's byte order; no range check is made
        /// here, and the callers decide which versions to accept.
        /// </summary>
        private static bool CheckVersion(BinaryReader reader, bool isLittleEndian, out ushort version) => ReadUInt16(reader, isLittleEndian, out version);

        /// <summary>
        /// Skips a Comments structure: a 16-bit length and that many ASCII bytes of file comments,
        /// then the same for structure comments. The catch turns any exception from the stream into
        /// false, which LoadFile treats as a failed file.
        /// </summary>
        private static bool ReadGeneralComments(BinaryReader reader, bool isLittleEndian)
        {
            var result = false; // assume failure

            try
            {
                if (ReadUInt16(reader, isLittleEndian, out var length))
                {
                    // Get the comments but don't store them
                    var fileComments = new ASCIIEncoding().GetString(reader.ReadBytes(length));

                    if (ReadUInt16(reader, isLittleEndian, out length))
                    {
                        // Get the structure comments but don't store them
                        var structureComments = new ASCIIEncoding().GetString(reader.ReadBytes(length));

                        result = true;
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
        
        /// <summary>
        /// Reads the common structure prefix, a 16-bit description length, the ASCII description
        /// and a payload length. It then dispatches on the structure id and, for the remaining ids,
        /// on a 32-bit start marker at the head of the payload. The payload length is used only by
        /// the contact-point and complex-lane readers and for skipping. After a failure, lane is
        /// null or the default LaneDefinition created at the start.
        /// </summary>
        private static bool ReadConfigFileStructure(BinaryReader reader, VbcStructureType structureId, bool isLittleEndian, ushort version, out LaneDefinition lane)
        {
            var result = false;
            lane = new LaneDefinition();

            if (ReadUInt16(reader, isLittleEndian, out var descriptionLength))
            {
                var description = new ASCIIEncoding().GetString(reader.ReadBytes(descriptionLength));
                var payloadLength = 0u;
                var success = false;

                // Version 0 stores the payload length in 16 bits and later versions in 32; either
                // way the value is widened to uint.
                if (version == 0)
                {
                    success = ReadUInt16(reader, isLittleEndian, out var length);
                    if (success) payloadLength = length;
                }
                else
                {
                    success = ReadUInt32(reader, isLittleEndian, out var length);
                    if (success) payloadLength = length;
                }

                if (success)
                {
                    switch (structureId)
                    {
                        case VbcStructureType.CornerInfo:
                            result = ReadCornerInfo(reader, structureId, description, isLittleEndian, out lane);
                            break;

                        case VbcStructureType.RobotElririxSettings:
                            result = ReadRobotElririxSettingsInfo(reader, structureId, description, isLittleEndian, out lane);
                            break;

                        case VbcStructureType.ContactPointsSubject:
                        case VbcStructureType.ContactPointsTarget1:
                        case VbcStructureType.ContactPointsTarget2:
                        case VbcStructureType.ContactPointsTarget3:
                            // Contact-point ids carry an extra 32-bit count in front of the layout
                            // ReadContactPoints reads. It is read here only to move past it, and
                            // ReadContactPoints then reads its own count.
                            result = (ReadUInt32(reader, isLittleEndian, out var numberOfPoints)) && (ReadContactPoints(reader, structureId, description, isLittleEndian, payloadLength, out lane));
                            break;

                        case VbcStructureType.ReferenceHeading:
                            result = ReadReferenceHeading(reader, structureId, description, isLittleEndian, out lane);
                            break;

                        default:
                            // SingleLane, StaticPoints and SingleTrack land here. Their layout is
                            // chosen by the start marker, not the id, so a SingleLane id followed
                            // by marker 0xAAAAAAAA is read as a complex lane.
                            if (ReadUInt32(reader, isLittleEndian, out var startMarker))
                            {
                                switch(startMarker)
                                {
                                    // 0x22222222 is the marker SaveStaticTargetsAndSignPosts
                                    // writes, and 0xAAAAAAAA is the one both
                                    // SaveDownSampledLaneFile overloads write.
                                    case 0x22222222:
                                        result = ReadStaticPoints(reader, structureId, description, isLittleEndian, out lane);
                                        break;

                                    // Both 0x55555555 and 0x88888888 select the fixed eight-point
                                    // lane layout.
                                    case 0x55555555:
                                    case 0x88888888:
                                        result = ReadSimpleLane(reader, structureId, description, isLittleEndian, out lane);
                                        break;

                                    case 0xAAAAAAAA:
                                        result = ReadComplexLane(reader, structureId, description, isLittleEndian, payloadLength, out lane);
                                        break;

                                    case 0xCCCCCCCC:
                                        result = ReadContactPoints(reader, structureId, description, isLittleEndian, payloadLength, out lane);
                                        break;

                                    default:
                                        result = false;
                                        // An unknown marker fails the structure but still skips
                                        // the rest of its payload. The payload length counts the
                                        // four marker bytes just read, so sizeof(uint) is
                                        // subtracted.
                                        reader.BaseStream.Seek(payloadLength - sizeof(uint), SeekOrigin.Current);
                                        break;
                                }
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves past a structure it cannot parse by seeking over a description with a 16-bit
        /// length and then a payload with a 16-bit length, without reading either. It fails only
        /// when a length field is missing. Seeking past the end does not throw, so the next
        /// PeekChar in LoadFile reports end of stream.
        /// </summary>
        private static bool ReadUnknownStructure(BinaryReader reader, bool isLittleEndian)
        {
            var result = false;

            if (ReadUInt16(reader, isLittleEndian, out var description))
            {
                reader.BaseStream.Seek(description, SeekOrigin.Current);

                if (ReadUInt16(reader, isLittleEndian, out var payload))
                {
                    reader.BaseStream.Seek(payload, SeekOrigin.Current);
                    result = true;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Reads a fixed 28-byte payload: latitude, longitude and altitude as doubles and a heading
        /// as a float, then builds a lane from the point and heading. Any short read leaves lane
        /// null, which is also what the return value tests.
        /// </summary>
        private static bool ReadRobotElririxSettingsInfo(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, out LaneDefinition lane)
        {
            lane = null;
                
            if ((ReadDouble(reader, isLittleEndian, out double latitude))
                && (ReadDouble(reader, isLittleEndian, out double longitude))
                && (ReadDouble(reader, isLittleEndian, out double altitude))
                && (ReadSingle(reader, isLittleEndian, out float heading)))
            {
                lane = new LaneDefinition(structureId, description, new Geodetic(latitude, longitude, altitude), heading);
            }

            return (lane != null);
        }

        /// <summary>
        /// Reads two points as six doubles (48 bytes), each as latitude, longitude and altitude.
        /// The first becomes the lane's datum and the second its only entry in the point list, the
        /// order in which SaveReferenceHeading writes them.
        /// </summary>
        private static bool ReadReferenceHeading(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, out LaneDefinition lane)
        {
            var result = false; // assume failure
            lane = null;

            if ((ReadDouble(reader, isLittleEndian, out double lat1))
                && (ReadDouble(reader, isLittleEndian, out double long1))
                && (ReadDouble(reader, isLittleEndian, out double alt1))
                && (ReadDouble(reader, isLittleEndian, out double lat2))
                && (ReadDouble(reader, isLittleEndian, out double long2))
                && (ReadDouble(reader, isLittleEndian, out double alt2)))
            {
                result = true;
                lane = new LaneDefinition(structureId, description, new Geodetic(lat1, long1, alt1), null, new List<Geodetic> { new Geodetic(lat2, long2, alt2) }, null);
            }

            return result;
        }

        /// <summary>
        /// The layout after the 0x22222222 marker is a 32-bit point count, the reference point as
        /// three doubles, the sensor settings, then seven floats per point: base offsets, top
        /// offsets and height. Two points add 56 bytes, matching the 28-per-point term in the
        /// writers' payload length. A count of zero succeeds with an empty point array, and any
        /// short read returns false with lane null.
        /// </summary>
        private static bool ReadStaticPoints(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, out LaneDefinition lane)
        {
            var result = false; // assume failure

            var targetDefinitions = new List<StaticPoint>();
            var lat = 0.0;
            var lng = 0.0;
            var alt = 0.0;
            var sensorSettings = new StaticPointSettings();

            if (ReadUInt32(reader, isLittleEndian, out var numberOfPoints))
            {
                if ((ReadDouble(reader, isLittleEndian, out lat))
                    && (ReadDouble(reader, isLittleEndian, out lng))
                    && (ReadDouble(reader, isLittleEndian, out alt))
                    && (ReadStaticPointSettings(reader, isLittleEndian, out sensorSettings)))
                {
                    result = true;

                    // The loop runs numberOfPoints times, as read from the file, and stops at the
                    // first short read.
                    for (var i = 0; i < numberOfPoints; i++)
                    {
                        if ((ReadSingle(reader, isLittleEndian, out var baseLatOffset))
                            && (ReadSingle(reader, isLittleEndian, out var baseLngOffset))
                            && (ReadSingle(reader, isLittleEndian, out var baseAltOffset))
                            && (ReadSingle(reader, isLittleEndian, out var topLatOffset))
                            && (ReadSingle(reader, isLittleEndian, out var topLngOffset))
                            && (ReadSingle(reader, isLittleEndian, out var topAltOffset))
                            && (ReadSingle(reader, isLittleEndian, out var height)))
                        {
                            targetDefinitions.Add(new StaticPoint(baseLatOffset, baseLngOffset, baseAltOffset, topLatOffset, topLngOffset, topAltOffset, height));
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            lane = (result) ? new LaneDefinition(structureId, description, new Geodetic(lat, lng, alt), sensorSettings, targetDefinitions.ToArray()) : null;

            return (result);
        }

        /// <summary>
        /// Reads exactly four corners of three floats each (x, y, z). The loop index is cast to
        /// Corner.CornerType, so file order fixes which corner is which: the first triple is
        /// CornerType 0. A short read on any corner fails the whole structure.
        /// </summary>
        private static bool ReadCornerInfo(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, out LaneDefinition lane)
        {
            var success = true;
            var corners = new Corner[4];

            for (var corner = 0; corner < 4; corner++)
            {
                if ((ReadSingle(reader, isLittleEndian, out var x))
                    && (ReadSingle(reader, isLittleEndian, out var y))
                    && (ReadSingle(reader, isLittleEndian, out var z)))
                {
                    corners[corner] = new Corner((Corner.CornerType)corner, x, y, z);
                }
                else
                {
                    success = false;
                    break;
                }
            }

            lane = (success) ? new LaneDefinition(structureId, description, corners) : null;

            return success;
        }

        /// <summary>
        /// Accepts only a payload length of 1080, a fixed layout: datum as three doubles, two
        /// records of four floats (northing, easting, down, heading), two contact points of three
        /// doubles, 24 point slots of three doubles and 24 reference slots of four floats. count
        /// decides how many slots are kept. Any other payload length fails after reading only the
        /// count.
        /// </summary>
        private static bool ReadContactPoints(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, uint payloadLength, out LaneDefinition lane)
        {
            var success = false;
            Geodetic? datum = null;
            var planes = new LocalTangentPlane[2];
            var angles = new float[2];
            var contactPoint = new Geodetic[2];
            var points = new List<Geodetic>();
            var refernecePoints = new List<LocalTangentPlane>();

            if (ReadUInt32(reader, isLittleEndian, out var count))
            {
                if (payloadLength == 1080)
                {
                    if ((ReadDouble(reader, isLittleEndian, out var latitude))
                        && (ReadDouble(reader, isLittleEndian, out var longitude))
                        && (ReadDouble(reader, isLittleEndian, out var altitude)))
                    {
                        datum = new Geodetic(latitude, longitude, altitude);
                        success = true;

                        // Two plane records follow the datum, one for each of the two
                        // ContactPointSettings built at the end.
                        for (var i = 0; i < 2; i++)
                        {
                            if ((ReadSingle(reader, isLittleEndian, out float northing))
                                && (ReadSingle(reader, isLittleEndian, out float easting))
                                && (ReadSingle(reader, isLittleEndian, out float down))
                                && (ReadSingle(reader, isLittleEndian, out float heading)))
                            {
                                planes[i] = new LocalTangentPlane(easting, northing, down);
                                angles[i] = heading;
                            }
                            else
                            {
                                success = false;
                                break;
                            }
                        }

                        if (success)
                        {
                            for (var i = 0; i < 2; i++)
                            {
                                if ((ReadDouble(reader, isLittleEndian, out latitude))
                                    && (ReadDouble(reader, isLittleEndian, out longitude))
                                    && (ReadDouble(reader, isLittleEndian, out altitude)))
                                {
                                    contactPoint[i] = new Geodetic(latitude, longitude, altitude);
                                }
                                else
                                {
                                    success = false;
                                    break;
                                }
                            }

                            if (success)
                            {
                                // All 24 slots are read whatever count says, which keeps the
                                // stream lined up for the reference block that follows. With a
                                // count of 3, slots 0 to 2 are stored and the other 21 are read
                                // and dropped.
                                for (var i = 0; i < 24; i++)
                                {
                                    if ((ReadDouble(reader, isLittleEndian, out latitude))
                                        && (ReadDouble(reader, isLittleEndian, out longitude))
                                        && (ReadDouble(reader, isLittleEndian, out altitude)))
                                    {
                                        if (i < count) points.Add(new Geodetic(latitude, longitude, altitude));
                                    }
                                    else
                                    {
                                        success = false;
                                        break;
                                    }
                                }

                                if (success)
                                {
                                    // Each reference slot's heading is read to keep the stream
                                    // lined up but is not stored.
                                    for (var i = 0; i < 24; i++)
                                    {
                                        if ((ReadSingle(reader, isLittleEndian, out float northing))
                                            && (ReadSingle(reader, isLittleEndian, out float easting))
                                            && (ReadSingle(reader, isLittleEndian, out float down))
                                            && (ReadSingle(reader, isLittleEndian, out float heading)))
                                        {
                                            if (i < count)
                                            {
                                                refernecePoints.Add(new LocalTangentPlane(easting, northing, down));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var contactPointSettings = new ContactPointSettings[2];
            if (success)
            {
                for (var i = 0; i < 2; i++)
                {
                    // Each ContactPointSettings joins the plane, heading and contact point that
                    // share the index 0 or 1.
                    contactPointSettings[i] = new ContactPointSettings(planes[i], angles[i], contactPoint[i]);
                }

                // datum is always set here, because success becomes true only after the three
                // datum reads succeed.
                lane = new LaneDefinition(structureId, description, datum, refernecePoints, points, contactPointSettings);
            }
            else lane = null;

            return success;
        }

        /// <summary>
        /// Reads eight points as latitude, longitude and altitude doubles, with no count field. The
        /// first point is the datum. Every point, the first included, goes through ToEcef and then
        /// ToNed relative to that first point to form the lane's list. A short read on any of the
        /// eight fails the structure.
        /// </summary>
        private static bool ReadSimpleLane(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, out LaneDefinition lane)
        {
            var success = true;
            var geodetics = new List<Geodetic>();

            for (var point = 0; point < 8; point++)
            {
                if ((ReadDouble(reader, isLittleEndian, out var latitude))
                    && (ReadDouble(reader, isLittleEndian, out var longitude))
                    && (ReadDouble(reader, isLittleEndian, out var altitude)))
                {
                    geodetics.Add(new Geodetic(latitude, longitude, altitude));
                }
                else
                {
                    success = false;
                    break;
                }
            }

            if (success)
            {
                lane = new LaneDefinition(structureId, description, geodetics[0], new List<LocalTangentPlane>
                {
                    geodetics[0].ToEcef().ToNed(geodetics[0]),
                    geodetics[1].ToEcef().ToNed(geodetics[0]),
                    geodetics[2].ToEcef().ToNed(geodetics[0]),
                    geodetics[3].ToEcef().ToNed(geodetics[0]),
                    geodetics[4].ToEcef().ToNed(geodetics[0]),
                    geodetics[5].ToEcef().ToNed(geodetics[0]),
                    geodetics[6].ToEcef().ToNed(geodetics[0]),
                    geodetics[7].ToEcef().ToNed(geodetics[0]),
                }, null);
            }
            else lane = null;

            return success;
        }

        /// <summary>
        /// Reads the 0xAAAAAAAA layout. It holds a 32-bit point count, the datum as three doubles,
        /// a 32-bit start point for SingleTrack, then east, north, down and heading floats per
        /// point, each optionally followed by a lane offset. Whether offsets are present is
        /// inferred from the payload length alone.
        /// </summary>
        private static bool ReadComplexLane(BinaryReader reader, VbcStructureType structureId, string description, bool isLittleEndian, uint payloadLength, out LaneDefinition lane)
        {
            bool result = false;
            double lat = 0;
            double lng = 0;
            double alt = 0;
            // Stays -1 for lanes; only SingleTrack structures read a start point into it.
            int userLane = -1;
            var points = new List<LocalTangentPlane>();
            List<float> offsets = null;
            var containsLaneOffsets = false;

            bool theRead = ReadUInt32(reader, isLittleEndian, out var numberOfPoints);

            if (theRead)
            {
                bool readPromise = false;
                // The payload length expected for 16 bytes per point: the points plus 24 datum
                // bytes, 4 marker bytes, 4 count bytes and 4 more for a track. For a 100-point
                // lane that is 1600 + 32 = 1632.
                var structureLength1 = payloadLength == (numberOfPoints * 4 * sizeof(float) + 24 + 4 + 4 + ((structureId == VbcStructureType.SingleTrack) ? 4 : 0));
                if (structureLength1)
                {
                    readPromise = true;
                }
                else
                {
                    // The same sum for 20 bytes per point, the form with a lane offset: 2000 + 32
                    // = 2032 for 100 points, which is what SaveDownSampledLaneFile writes. The
                    // 16-byte form is tested first; with zero points both sums are equal and the
                    // offset form is not chosen.
                    var structureLength2 = payloadLength == (numberOfPoints * (5 * sizeof(float)) + 24 + 4 + 4 + ((structureId == VbcStructureType.SingleTrack) ? 4 : 0));
                    if (structureLength2)
                    {
                        readPromise = true;
                        containsLaneOffsets = true;
                        offsets = new List<float>();
                    }
                }

                if (readPromise)
                {
                    if ((ReadDouble(reader, isLittleEndian, out lat))
                        && (ReadDouble(reader, isLittleEndian, out lng))
                        && (ReadDouble(reader, isLittleEndian, out alt)))
                    {
                        if (structureId == VbcStructureType.SingleTrack)
                        {
                            // The result of this read is discarded. A short read leaves userLane
                            // at 0 through the out parameter, and the point reads that follow then
                            // fail.
                            _ = ReadInt32(reader, isLittleEndian, out userLane);
                        }

                        float noth = 0, east = 0, down = 0, hdg = 0, os = 0;
                        for (int i = 0; i < numberOfPoints; i++)
                        {
                            // The offset is read only when the length check chose the offset form;
                            // otherwise the short-circuit skips it, so each point takes 16 or 20
                            // bytes.
                            if ((ReadSingle(reader, isLittleEndian, out east))
                                && (ReadSingle(reader, isLittleEndian, out noth))
                                && (ReadSingle(reader, isLittleEndian, out down))
                                && (ReadSingle(reader, isLittleEndian, out hdg))
                                && ((!containsLaneOffsets) || (ReadSingle(reader, isLittleEndian, out os))))
                            {
                                // Each point's heading is read but not stored in the lane.
                                points.Add(new LocalTangentPlane(noth, east, down));
                                if (containsLaneOffsets)
                                {
                                    offsets.Add(os);
                                }

                                // result becomes true only after a point has been read, so a
                                // structure with zero points fails and yields no lane.
                                result = true;
                            }
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    // Neither size matches, so the rest of the payload is skipped. Eight bytes are
                    // subtracted because the marker and the point count have already been read.
                    reader.BaseStream.Seek(payloadLength - 8, SeekOrigin.Current);
                }
            }

            // SingleTrack becomes a Circuit lane carrying its start point, and every other id
            // becomes a Lane. offsets is null unless the offset form was read.
            lane = (!result) 
                ? null 
                : new LaneDefinition(structureId, description, new Geodetic(lat, lng, alt), points, (structureId == VbcStructureType.SingleTrack) ? LaneDefinition.LaneTypeIndicator.Circuit : LaneDefinition.LaneTypeIndicator.Lane, userLane, offsets);

            return result;
        }

        /// <summary>
        /// The Read helpers share one pattern: check that enough bytes remain, read them, reverse
        /// them when the file's byte order differs from the machine's, then convert. With too few
        /// bytes they return false, set value to 0 and leave the stream where it was. For a
        /// big-endian file on a little-endian machine, bytes 00 01 are reversed to 01 00 and read
        /// as 1.
        /// </summary>
        private static bool ReadUInt16(BinaryReader reader, bool isLittleEndian, out ushort value)
        {
            value = 0;
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 2)
            {
                value = (isLittleEndian != BitConverter.IsLittleEndian)
                    ? BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0)
                    : BitConverter.ToUInt16(reader.ReadBytes(2), 0);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Used for ids, bitmasks, 32-bit payload lengths and point counts.
        /// </summary>
        private static bool ReadUInt32(BinaryReader reader, bool isLittleEndian, out uint value)
        {
            value = 0;
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                value = (isLittleEndian != BitConverter.IsLittleEndian) 
                    ? BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0) 
                    : BitConverter.ToUInt32(reader.ReadBytes(4), 0);

                return true;
            }
            return false;
        }

        /// <summary>
        /// The signed form of ReadUInt32, used only for the SingleTrack start point.
        /// </summary>
        private static bool ReadInt32(BinaryReader reader, bool isLittleEndian, out int value)
        {
            value = 0;
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                value = (isLittleEndian != BitConverter.IsLittleEndian)
                    ? BitConverter.ToInt32(reader.ReadBytes(4).Reverse().ToArray(), 0)
                    : BitConverter.ToInt32(reader.ReadBytes(4), 0);

                return true;
            }
            return false;
        }

        private static bool ReadSingle(BinaryReader reader, bool isLittleEndian, out float value)
        {
            value = 0;
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 4)
            {
                value = (isLittleEndian != BitConverter.IsLittleEndian) 
                    ? BitConverter.ToSingle(reader.ReadBytes(4).Reverse().ToArray(), 0) 
                    : BitConverter.ToSingle(reader.ReadBytes(4), 0);

                return true;
            }
            return false;
        }

        /// <summary>
        /// The eight bytes are reversed as one block, like the shorter fields.
        /// </summary>
        private static bool ReadDouble(BinaryReader reader, bool isLittleEndian, out double value)
        {
            value = 0;
            if (reader.BaseStream.Length - reader.BaseStream.Position >= 8)
            {
                value = (isLittleEndian != BitConverter.IsLittleEndian) 
                    ? BitConverter.ToDouble(reader.ReadBytes(8).Reverse().ToArray(), 0) 
                    : BitConverter.ToDouble(reader.ReadBytes(8), 0);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads six floats into the settings in the order YLngOffset, XLatOffset, DistanceMax,
        /// DistanceMin, AngleMin, AngleMax. The distance pair is stored maximum first while the
        /// angle pair is stored minimum first.
        /// </summary>
        private static bool ReadStaticPointSettings(BinaryReader reader, bool isLittleEndian, out StaticPointSettings settings)
        {
            settings = new StaticPointSettings();
            // One size check covers all six reads, so their individual results are ignored. It
            // compares against the marshalled size of StaticPointSettings, not against a count of
            // floats.
            if (reader.BaseStream.Length - reader.BaseStream.Position >= Marshal.SizeOf(typeof(StaticPointSettings)))
            {
                ReadSingle(reader, isLittleEndian, out settings.YLngOffset);
                ReadSingle(reader, isLittleEndian, out settings.XLatOffset);
                ReadSingle(reader, isLittleEndian, out settings.DistanceMax);
                ReadSingle(reader, isLittleEndian, out settings.DistanceMin);
                ReadSingle(reader, isLittleEndian, out settings.AngleMin);
                ReadSingle(reader, isLittleEndian, out settings.AngleMax);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Thins a lane in place: a point is removed when, by Distance2DFrom, it lies closer than
        /// tolDistance to the point before it or to the point now after it. Walking backwards keeps
        /// the indices still to visit valid after each RemoveAt. Points 0, 0.5, 1.0 and 5.0 on a
        /// line with a tolerance of 1 end as 0 and 5.0. First 1.0 goes for being near 0.5, then 0.5
        /// for being near 0, while the first point is only compared with the point after it.
        /// </summary>
        public static void FilterLaneData(List<LocalTangentPlane> laneData, double tolDistance)
        {
            if (laneData.Count > 0)
            {
                for (var i = laneData.Count - 1; i >= 0; i--) // Go backwards we are going to be deleting points as we go along if they are too close to previous point.
                {
                    // The i + 1 neighbour is read after any later removals, so it is the next
                    // surviving point. The first point has no predecessor to compare with, and the
                    // last has no successor.
                    if (((i != 0) && (laneData[i].Distance2DFrom(laneData[i - 1]) < tolDistance))
                        || ((i != laneData.Count - 1) && (laneData[i].Distance2DFrom(laneData[i + 1]) < tolDistance)))
                    {
                        laneData.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a single ReferenceHeading structure in the current version: bitmask 1024 is 1
        /// &lt;&lt; 10, and id 10 follows. No start marker is written, because
        /// ReadConfigFileStructure hands id 10 straight to ReadReferenceHeading, which expects the
        /// datum and then the heading point as six doubles. FileMode.Create replaces any existing
        /// file.
        /// </summary>
        public static FileInfo SaveReferenceHeading(string fileName, Geodetic datum, Geodetic referenceHeading) => Disposable.Using(
                () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                writer =>
                {
                    writer
                        .Append(VbcHeader)                                              // 9 byte header string
                        .Append(VbcEndian)                                              // Word endian value
                        .Append(CurrentVbcVersion)                                      // Word version
                        .Append(1024u)                                                  // dword structures in file
                        .Append(10u)                                                    // dword structure 1
                        .AppendStringWithLength("Reference heading point 1 is datum point 2 is used for heading")   // 2 byte length followed by string
                        .Append(36u)                                                    // dword the amount of data that follows in payload
                        .Append(datum.Latitude)                                         // Datem Latitude
                        .Append(datum.Longitude)                                        // Geodetic
                        .Append(datum.Altitude)                                         // Geodetic
                        .Append(referenceHeading.Latitude)                              // Geodetic
                        .Append(referenceHeading.Longitude)                             // Geodetic
                        .Append(referenceHeading.Altitude);                             // Geodetic
                    // File end
                    return new FileInfo(fileName);                                      // Return the the file info so we can do something with it!
                });

        /// <summary>
        /// Sign posts carry no height, so each point gets a null second item. The given sensor
        /// settings are written, and version 0 is forced.
        /// </summary>
        public static FileInfo SaveSignPosts(string fileName, Geodetic reference, List<LocalTangentPlane> data, StaticPointSettings settings) =>
            SaveStaticTargetsAndSignPosts(fileName, reference, data.Select(d => (d, (double?)null)).ToList(), settings, 0);

        /// <summary>
        /// Static targets keep their heights and are written with default sensor settings, also as
        /// version 0.
        /// </summary>
        public static FileInfo SaveStaticTargets(string fileName, Geodetic reference, List<(LocalTangentPlane, double)> data) =>
            SaveStaticTargetsAndSignPosts(fileName, reference, data.Select(d => (d.Item1, (double?)d.Item2)).ToList(), default(StaticPointSettings), 0);

        /// <summary>
        /// Writes a version 0 file whose bitmask comes from GetVehicleVbcStructureTypes, with null
        /// lists counted as empty. When both lists are empty that call throws, and by then the
        /// header, marker and version have already been appended to the new file.
        /// </summary>
        public static FileInfo SaveVehiclePoints(string fileName, Geodetic reference, Geodetic referencePoint2, VbcStructureType vehicleType, List<Geodetic> vehicleContactPoints, List<LocalTangentPlane> lineReferencePoints)
        {
            const ushort versionToSaveAs = 0;
            return Disposable.Using(
                () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                writer =>
                {
                    writer
                        .Append(VbcHeader)                                      // 9 byte header string
                        .Append(VbcEndian)                                      // Word endian value
                        .Append(versionToSaveAs)                                // word version
                        .Append(GetVehicleVbcStructureTypes(vehicleType, vehicleContactPoints?.Count ?? 0, lineReferencePoints?.Count ?? 0))
                        .AppendVehicleContactPoints(
                            vehicleType, 
                            vehicleContactPoints, 
                            reference, 
                            referencePoint2, 
                            versionToSaveAs)
                        .AppendLineReferencePoints(lineReferencePoints, versionToSaveAs);
                    return new FileInfo(fileName);                              // Return the the file info so we can do something with it!
                });
        }

        /// <summary>
        /// Builds the structure bitmask: the vehicleType bit when there are contact points, and 8
        /// (bit 3, the id of CornerInfo) when there are line reference points. For
        /// ContactPointsTarget1 (6) with both lists filled the mask is 64 | 8 = 72; with neither it
        /// throws ArgumentException.
        /// </summary>
        private static uint GetVehicleVbcStructureTypes(VbcStructureType vehicleType, int numberOfVehiclePoints, int numberOfLineReferencePoints)
        {
            if (numberOfVehiclePoints + numberOfLineReferencePoints == 0) throw new ArgumentException("VBoxConfigurationFiles.GetVehicleVbcStructureTypes numberOfVehiclePoints and numberOfLineReferencePoints cannot both be zero.");

            var result = 0;
            if (numberOfVehiclePoints > 0) result |= 1 << (int)vehicleType;
            if (numberOfLineReferencePoints > 0) result |= 8;

            return Convert.ToUInt32(result);
        }

        /// <summary>
        /// Writes one StaticPoints structure (bitmask 16 = 1 &lt;&lt; 4, id 4) with the 0x22222222
        /// marker that ReadStaticPoints expects. The two branches differ only in the payload length
        /// field, 16 bits for version 0 and 32 bits otherwise, matching how ReadConfigFileStructure
        /// reads it. The length is 56 plus 28 per point, so three points give 140.
        /// </summary>
        private static FileInfo SaveStaticTargetsAndSignPosts(string fileName, Geodetic reference, List<(LocalTangentPlane, double?)> data, StaticPointSettings sensorSettings, short version = CurrentVbcVersion) =>
            version == 0
                ? Disposable.Using(                                                         // Version 0 of file format.
                    () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                    writer =>
                    {
                        writer
                            .Append(VbcHeader)                                  // 9 byte header string
                            .Append(VbcEndian)                                  // Word endian value
                            .Append(version)                                    // word version
                            .Append(16u)                                        // dword structures in file
                            .Append(4u)                                         // dword structure 1 - Points of interest
                            .AppendStringWithLength("Simple list of points of interest")      // 2 byte length followed by string
                            .Append((ushort)(56 + (28 * data.Count)))           // word the amount of data that follows in payload
                            .Append(0x22222222u)                                // Structure start marker.
                            .Append(data.Count)                                 // dword structure 2 - Data - number of points
                            .Append(reference.Latitude)                         // Datem Latitude
                            .Append(reference.Longitude)                        // Geodetic
                            .Append(reference.Altitude)                         // Geodetic
                            .Append(sensorSettings)                             // Sensor settings
                            .Append(data);                                      // Points
                        return new FileInfo(fileName);                          // Return the the file info so we can do something with it!
                    })

                : Disposable.Using(                                         // New version of the format
                    () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                    writer =>
                    {
                        writer
                            .Append(VbcHeader)                                  // 9 byte header string
                            .Append(VbcEndian)                                  // Word endian value
                            .Append(version)                                    // word version
                            .Append(16u)                                        // dword structures in file
                            .Append(4u)                                         // dword structure 1 - Points of interest
                            .AppendStringWithLength("Simple list of points of interest")      // 2 byte length followed by string
                            .Append((uint)(56 + (28 * data.Count)))             // dword the amount of data that follows in payload
                            .Append(0x22222222u)                                // Structure start marker.
                            .Append(data.Count)                                 // dword structure 2 - Data - number of points
                            .Append(reference.Latitude)                         // Datem Latitude
                            .Append(reference.Longitude)                        // Geodetic
                            .Append(reference.Altitude)                         // Geodetic
                            .Append(sensorSettings)                             // Sensor settings
                            .Append(data);                                      // Points
                        return new FileInfo(fileName);                          // Return the the file info so we can do something with it!
                    });

        // Format: Reference, Time, Speed, Radius, N, E, D
        public static void SaveDownSampledCircuit(Geodetic reference, List<LocalTangentPlane> data, int startPoint, string fileName)
        {
            // Writes a SingleTrack structure synchronously, storing startPoint after the datum as
            // the track start. A null or empty name writes nothing.
            if (!string.IsNullOrEmpty(fileName))
            {
                SaveDownSampledLaneFile(fileName, reference, data, VbcStructureType.SingleTrack, startPoint);
            }
        }

        public static void SaveDownSampledLane(Geodetic reference, List<LocalTangentPlane> data, Action<SaveCompleteEventArgs> saveComplete) 
            => SaveDownSampledLane(reference, data, saveComplete, string.Empty);

        public static void SaveDownSampledLane(Geodetic reference, List<LocalTangentPlane> data, Action<SaveCompleteEventArgs> saveComplete, string fileName)
        {
            // Only a non-empty name starts the background save; otherwise saveComplete is never
            // invoked.
            if (!string.IsNullOrEmpty(fileName))
            {
                SaveDownSampledLane(reference, data, fileName, saveComplete);
            }
        }

        /// <summary>
        /// A synchronous save of a SingleLane structure; exceptions such as too many points reach
        /// the caller.
        /// </summary>
        public static void SaveDownSampledLane(Geodetic reference, List<LocalTangentPlane> data, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                SaveDownSampledLaneFile(fileName, reference, data);
            }
        }

        /// <summary>
        /// The same for points paired with a value, written by the tuple overload of
        /// SaveDownSampledLaneFile.
        /// </summary>
        public static void SaveDownSampledLane(Geodetic reference, List<(LocalTangentPlane, double)> data, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                SaveDownSampledLaneFile(fileName, reference, data);
            }
        }

        /// <summary>
        /// Runs SaveDownSampledLaneFile on a BackgroundWorker and reports through saveComplete. An
        /// exception in the save, such as more than 4096 points, is not thrown to the caller; it
        /// arrives as an error message with a null FileInfo.
        /// </summary>
        private static void SaveDownSampledLane(Geodetic reference, List<LocalTangentPlane> data, string fileName, Action<SaveCompleteEventArgs> saveComplete)
        {
            var worker = new BackgroundWorker();
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (saveComplete != null)
                {
                    if (e.Error != null)
                    {
                        // On error, e.Result cannot be read, so FileInfo is null
                        // in the reported args.
                        saveComplete((new SaveCompleteEventArgs(null, e.Error.Message)));
                    }
                    else
                    {
                        if (e.Cancelled)
                        {
                            saveComplete(new SaveCompleteEventArgs((FileInfo)e.Result, Melmevo.FileRoutines.Properties.Resources.SaveFileAbortedByUser));
                        }
                        else
                        {
                            saveComplete(new SaveCompleteEventArgs((FileInfo)e.Result, string.Empty));
                        }
                    }
                }
            };

            worker.DoWork += (s, e) =>
            {
                // The FileInfo returned by the save becomes e.Result, which the completion handler
                // passes on to saveComplete.
                e.Result = SaveDownSampledLaneFile(fileName, reference, data);
            };

            worker.RunWorkerAsync();
        }
        // Format: Easting, Northing, Heading, LaneOffset
        private static FileInfo SaveDownSampledLaneFile(string fileName, Geodetic reference, List<LocalTangentPlane> data, VbcStructureType lineType = VbcStructureType.SingleLane, int expectedTrackStartPoint = 0)
        {
            if (data.Count > 4096) 
            { 
                throw new ArgumentException(Properties.Resources.DataContainsTooManyPoints); 
            }

            return Disposable.Using(
                () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                writer =>
                {
                    writer
                        .Append(VbcHeader)                                  // 9 byte header string
                        .Append(VbcEndian)                                  // Word endian value
                        .Append(CurrentVbcVersion)                          // word version
                        .Append(1u << (int)lineType)                        // dword structures in file - A single SingleLane setting
                        .Append((uint)lineType)                             // One structure, IDs start at 1
                        .AppendStringWithLength(lineType == VbcStructureType.SingleTrack ? "Down sampled track definition" : "Down sampled lane definition")        // 2 byte length followed by string
                        .Append((uint)(32 + (20 * data.Count) + (lineType == VbcStructureType.SingleTrack ? 4 : 0)))                    // dword the amount of data that follows in payload
                        .Append(0xAAAAAAAAu)                                // Structure start marker.
                        .Append(data.Count)                                 // dword number of points
                        .Append(reference.Latitude)                         // Datem Latitude
                        .Append(reference.Longitude)                        // Geodetic
                        .Append(reference.Altitude)                         // Geodetic
                        .AppendWhen(() => lineType == VbcStructureType.SingleTrack, expectedTrackStartPoint)     // The track start point.
                        .Append(data, lineType == VbcStructureType.SingleTrack ? LaneDefinition.LaneTypeIndicator.Circuit : LaneDefinition.LaneTypeIndicator.Lane, true, true);// Thelane definition
                    return new FileInfo(fileName);                          // Return the the file info so we can do something with it!
                });
        }      
        
        /// <summary>
        /// The tuple form of the lane save. It always writes a SingleLane structure (bitmask 4, id
        /// 2), with the same 4096-point limit and the same 20-bytes-per-point payload length.
        /// </summary>
        private static FileInfo SaveDownSampledLaneFile(string fileName, Geodetic reference, List<(LocalTangentPlane, double)> data)
        {
            if (data.Count > 4096)
            {
                throw new ArgumentException(Properties.Resources.DataContainsTooManyPoints);
            }

            return Disposable.Using(
                () => new BinaryWriter(new FileStream(fileName, FileMode.Create)),
                writer =>
                {
                    writer
                        .Append(VbcHeader)                                  // 9 byte header string
                        .Append(VbcEndian)                                  // Word endian value
                        .Append(CurrentVbcVersion)                          // word version
                        .Append(4u)                                         // dword structures in file - A single SingleLane setting
                        .Append(2u)                                         // One structure, IDs start at 1
                        .AppendStringWithLength("Down sampled lane definition")        // 2 byte length followed by string
                        .Append((uint)(32 + (20 * data.Count)))             // dword the amount of data that follows in payload
                        .Append(0xAAAAAAAAu)                                // Structure start marker.
                        .Append(data.Count)                                 // dword number of points
                        .Append(reference.Latitude)                         // Datem Latitude
                        .Append(reference.Longitude)                        // Geodetic
                        .Append(reference.Altitude)                         // Geodetic
                        .Append(data, true, true, false);// Thelane definition
                    return new FileInfo(fileName);                          // Return the the file info so we can do something with it!
                });
        }
    }
}
