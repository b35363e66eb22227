/*
 * Builds, on each read of SignPosts, a fresh list of CAN output frames for five sign posts, with
 * identifiers counting up by one from SignPostBaseIdentifier. The first frame packs the five sign
 * post IDs as single unsigned bytes. A loop then adds two frames per sign post, one with
 * longitudinal-plus-lateral range and one with longitudinal range, time to collision and angle.
 * Each signal is built once with the frame identifier it will share, and the channel stores a
 * clone of it together with a formatted resource description. The result is eleven frames in a
 * fixed order, returned as an array.
 */
namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.DataSource;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>
    /// Class for default ADAS V2 Can Output messages.
    /// </summary>
    public static partial class DefaultAdasV2CanOutput
    {
        /// <summary>
        /// Gets the sign post default CAN messages.
        /// </summary>
        /// <returns>The <see cref="VBoxCanChannel"/> array.</returns>
        public static VBoxCanChannel[] SignPosts
        {
            // Nothing is cached, so every access rebuilds all signals and channels and returns a
            // new array with new objects that callers may change independently.
            get
            {
                // The working identifier is used both as each signal's Identifier and as the
                // channel identifier, and is only advanced after a channel is added, so the two
                // always match; for example, the ID frame uses base, sign post 1 uses base+1 and
                // base+2, and sign post 5 uses base+9 and base+10.
                int id = SignPostBaseIdentifier;

                // Frames are appended in the order they are built, which is also the order of
                // their identifiers in the returned array.
                List<VBoxCanChannel> vboxChannels = new List<VBoxCanChannel>();

                // Five standard-identifier, eight-byte-DLC unsigned signals, each eight bits long
                // with scale 1 and offset 0, so raw bytes 0 to 255 pass through unchanged;
                // StartBit = 8 * n places sign post n+1 at byte n, giving start bits 0, 8, 16, 24
                // and 32.
                var fullSignals = new CanFullSignal[5]
                {
                    new CanFullSignal
                    {
                        // The index is written as a literal in each entry, so the names run "ID1"
                        // to "ID5" and must be kept in step with the start bits and the
                        // description index if an entry is added or moved.
                        Name = string.Format("ID{0}", 1),
                        Identifier = id,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 255,
                        Minimum = 0,
                        StartBit = 8 * 0,
                        Length = 8,
                    },
                    new CanFullSignal
                    {
                        Name = string.Format("ID{0}", 2),
                        Identifier = id,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 255,
                        Minimum = 0,
                        StartBit = 8 * 1,
                        Length = 8,
                    },
                    new CanFullSignal
                    {
                        Name = string.Format("ID{0}", 3),
                        Identifier = id,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 255,
                        Minimum = 0,
                        StartBit = 8 * 2,
                        Length = 8,
                    },
                    new CanFullSignal
                    {
                        Name = string.Format("ID{0}", 4),
                        Identifier = id,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 255,
                        Minimum = 0,
                        StartBit = 8 * 3,
                        Length = 8,
                    },
                    new CanFullSignal
                    {
                        Name = string.Format("ID{0}", 5),
                        Identifier = id,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 255,
                        Minimum = 0,
                        StartBit = 8 * 4,
                        Length = 8,
                    }
                };
                // The post-increment gives this frame the base identifier and leaves id at base+1
                // for the first loop iteration; each information entry pairs the signal name with
                // a clone of the signal and the SignPostId resource formatted with the matching
                // 1-based number.
                vboxChannels.Add(new VBoxCanChannel(id++, new VBoxCanInformation[]
                                                            {
                                                                new VBoxCanInformation(fullSignals[0].Name, (CanFullSignal)fullSignals[0].Clone(), string.Format(AdasCanOutput.SignPostId, 1), false),
                                                                new VBoxCanInformation(fullSignals[1].Name, (CanFullSignal)fullSignals[1].Clone(), string.Format(AdasCanOutput.SignPostId, 2), false),
                                                                new VBoxCanInformation(fullSignals[2].Name, (CanFullSignal)fullSignals[2].Clone(), string.Format(AdasCanOutput.SignPostId, 3), false),
                                                                new VBoxCanInformation(fullSignals[3].Name, (CanFullSignal)fullSignals[3].Clone(), string.Format(AdasCanOutput.SignPostId, 4), false),
                                                                new VBoxCanInformation(fullSignals[4].Name, (CanFullSignal)fullSignals[4].Clone(), string.Format(AdasCanOutput.SignPostId, 5), false),
                                                            }));

                // Five iterations, one per sign post, each consuming two identifiers; i is
                // zero-based, so every name and description uses i + 1.
                for (int i = 0; i < 5; i++)
                {
                    // Reassigning fullSignals is safe here because the previous frame already
                    // holds clones rather than references to the array elements.
                    fullSignals = new CanFullSignal[2]
                    {
                        new CanFullSignal
                        {
                            // Both range signals are 32-bit floats in metres with scale 1, so the
                            // value is sent as-is; the limits of about ±3.4E+38 match the range of
                            // a single-precision float, and the two signals sit at start bits 24
                            // and 56 of the same eight-byte frame.
                            Name = string.Format("Range{0}", i + 1),
                            Units = "m",
                            Identifier = id,
                            DataLengthCode = 8,
                            IsExtended = false,
                            DataFormat = DataFormat.Float,
                            ByteOrder = ByteOrder.LittleEndian,
                            Scale = 1,
                            Offset = 0,
                            Maximum = 3.4E+38,
                            Minimum = -3.4E+38,
                            StartBit = 24,
                            Length = 32,
                        },
                        new CanFullSignal
                        {
                            Name = string.Format("Lat_Range{0}", i + 1),
                            Units = "m",
                            Identifier = id,
                            DataLengthCode = 8,
                            IsExtended = false,
                            DataFormat = DataFormat.Float,
                            ByteOrder = ByteOrder.LittleEndian,
                            Scale = 1,
                            Offset = 0,
                            Maximum = 3.4E+38,
                            Minimum = -3.4E+38,
                            StartBit = 56,
                            Length = 32,
                        }
                    };
                    // Adds the first frame of sign post i + 1, identifier base + 2i + 1, with
                    // descriptions from SignPostRange and SignPostLatRange; id then points at the
                    // second frame for this sign post.
                    vboxChannels.Add(new VBoxCanChannel(id++, new VBoxCanInformation[]
                                                                {
                                                                    new VBoxCanInformation(fullSignals[0].Name, (CanFullSignal)fullSignals[0].Clone(), string.Format(AdasCanOutput.SignPostRange, i + 1), false),
                                                                    new VBoxCanInformation(fullSignals[1].Name, (CanFullSignal)fullSignals[1].Clone(), string.Format(AdasCanOutput.SignPostLatRange, i + 1), false),
                                                                }));

                    // The second frame mixes one 32-bit float with two 16-bit signed integers,
                    // which fills the eight-byte payload at start bits 24, 40 and 56.
                    fullSignals = new CanFullSignal[3]
                    {
                        new CanFullSignal
                        {
                            // The longitudinal range keeps the same float layout and start bit as
                            // the range signal in the previous frame.
                            Name = string.Format("Lng_Range{0}", i + 1),
                            Units = "m",
                            Identifier = id,
                            DataLengthCode = 8,
                            IsExtended = false,
                            DataFormat = DataFormat.Float,
                            ByteOrder = ByteOrder.LittleEndian,
                            Scale = 1,
                            Offset = 0,
                            Maximum = 3.4E+38,
                            Minimum = -3.4E+38,
                            StartBit = 24,
                            Length = 32,
                        },
                        new CanFullSignal
                        {
                            Name = string.Format("TTC{0}", i + 1),
                            Units = BaseModulesResources.Seconds,
                            Identifier = id,
                            DataLengthCode = 8,
                            IsExtended = false,
                            DataFormat = DataFormat.Signed,
                            ByteOrder = ByteOrder.LittleEndian,
                            Scale = 0.01,
                            Offset = 0,
                            Maximum = 2147483647,
                            Minimum = -2147483648,
                            StartBit = 40,
                            Length = 16,
                        },
                        new CanFullSignal
                        {
                            Name = string.Format("Angle{0}", i + 1),
                            Units = "°",
                            Identifier = id,
                            DataLengthCode = 8,
                            IsExtended = false,
                            DataFormat = DataFormat.Signed,
                            ByteOrder = ByteOrder.LittleEndian,
                            Scale = 0.01,
                            Offset = 0,
                            Maximum = 2147483647,
                            Minimum = -2147483648,
                            StartBit = 56,
                            Length = 16,
                        }
                    };

                    // Adds the second frame of sign post i + 1, identifier base + 2i + 2; TTC and
                    // Angle are signed 16-bit values with scale 0.01, so a raw 250 reads as 2.50
                    // seconds and a raw -1500 as -15.00 degrees, with units taken from the seconds
                    // resource and the degree sign.
                    vboxChannels.Add(new VBoxCanChannel(id++, new VBoxCanInformation[]
                                                                {
                                                                    new VBoxCanInformation(fullSignals[0].Name, (CanFullSignal)fullSignals[0].Clone(), string.Format(AdasCanOutput.SignPostLngRange, i + 1), false),
                                                                    new VBoxCanInformation(fullSignals[1].Name, (CanFullSignal)fullSignals[1].Clone(), string.Format(AdasCanOutput.SignPostTtc, i + 1), false),
                                                                    new VBoxCanInformation(fullSignals[2].Name, (CanFullSignal)fullSignals[2].Clone(), string.Format(AdasCanOutput.SignPostAngle, i + 1), false),
                                                                }));
                }

                // The list is copied to an array holding one ID frame followed by ten
                // per-sign-post frames, eleven in all.
                return vboxChannels.ToArray();
            }
        }
    }
}
