/*
 * Builds default CAN output channel definitions for frames 795 to 801 (hex 31B to 321) plus 805
 * and 806 (hex 325 and 326), one private static property per frame, named after the identifier in
 * hex. Each getter first fills an array of signal definitions, then wraps every element with a
 * display-name constant from DefaultAdasChannelsDisplayNames and passes the wrapped set to a
 * VBoxCanChannel built with the same identifier. Signals and display names are matched by array
 * index alone. The properties share no state, and every access creates new objects.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Frame 795 is 0x31B in hex, which is where the property name comes from. Every signal in
        /// this frame declares an 8-byte payload, a standard (non-extended) identifier and Intel
        /// byte order, as do all other frames in this class.
        /// </summary>
        private static VBoxCanChannel Adas0x31B
        {
            // The getter runs its full body on every read and creates new signal and channel
            // objects each time, so a caller that changes what it gets back does not affect later
            // reads.
            get
            {
                // Positions 0 to 3 in this array are read back as can[0] to can[3] when the
                // channel is built. Adding, removing or reordering a signal here means changing
                // the pairing list below in the same way, or names and signals get mismatched or
                // the index goes out of range.
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // Each signal repeats the frame identifier, which must equal the 795 given
                        // to VBoxCanChannel below, because the two values are written
                        // independently. With Scale 1 and Offset 0, the 32-bit floating-point
                        // value is passed on unchanged.
                        Name = "LngRtg_tg2",
                        Units = "Metres",
                        Identifier = 795,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "LatRtg_tg2",
                        Units = "Metres",
                        Identifier = 795,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Spd_tg3",
                        Units = "km/h",
                        Identifier = 795,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "TTC1_tg3",
                        Units = "Seconds",
                        Identifier = 795,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // The first argument is the frame identifier in decimal. The second argument pairs
                // each signal with the label it is shown under. Because the pairing uses explicit
                // indexes, the order here decides which display name goes with which signal.
                return new VBoxCanChannel(795, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRtg_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRtg_tg2, can[1]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_tg3, can[2]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC1_tg3, can[3])
                });
            }
        }

        /// <summary>
        /// Frame 796 (0x31C) is the only frame in this class whose signals have three different
        /// shapes: a 32-bit float, an 8-bit unsigned value and a 16-bit unsigned value with a scale
        /// below one.
        /// </summary>
        private static VBoxCanChannel Adas0x31C
        {
            get
            {
                // For the 16-bit YawDiff_tg2 signal, the common raw × scale + offset rule with
                // Scale .01 and Offset 0 turns a raw reading of 1234 into 12.34 degrees. The
                // 16-bit unsigned range of 0 to 65535 therefore covers 0 to 655.35 degrees in
                // steps of 0.01.
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // Floats keep Scale 1. Status_sv is an 8-bit unsigned field with Scale 1,
                        // so its raw byte value from 0 to 255 comes through unchanged.
                        Name = "T2Csv_tg2",
                        Units = "Seconds",
                        Identifier = 796,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Status_sv",
                        Units = "RTK",
                        Identifier = 796,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8
                    },
                    new CanFullSignal
                    {
                        Name = "YawDiff_tg2",
                        Units = "Degrees",
                        Identifier = 796,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = .01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };
                // The display-name constant for the third signal is spelled Yawdif_tg2 while the
                // signal's own Name is YawDiff_tg2. The two strings come from separate sources and
                // are linked only by position, so renaming one does not rename the other.
                return new VBoxCanChannel(796, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2Csv_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_sv, can[1]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Yawdif_tg2, can[2])
                });
            }
        }

        /// <summary>
        /// Frame 797 (0x31D) carries two 32-bit floats, a speed and a time value, placed at the
        /// same two start bits used by the float pairs in the other two-signal frames.
        /// </summary>
        private static VBoxCanChannel Adas0x31D
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // The Units text is stored on the signal as given. Nothing in this class
                        // converts between units, so changing "km/h" here changes only the label,
                        // not the value.
                        Name = "Spd_tg2",
                        Units = "km/h",
                        Identifier = 797,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "T2C2sv_tg2",
                        Units = "Seconds",
                        Identifier = 797,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // This frame uses the display constant Spd_tg2_kmh rather than a constant named
                // like the signal. The unit suffix sits in the display-name key, not in the signal
                // Name.
                return new VBoxCanChannel(797, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_tg2_kmh, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2C2sv_tg2, can[1])
                });
            }
        }

        /// <summary>
        /// Frame 798 (0x31E) pairs a lateral distance in metres with an acceleration in g. Both are
        /// 32-bit floats with no scaling.
        /// </summary>
        private static VBoxCanChannel Adas0x31E
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // The start bits of 24 and 56 with a length of 32 follow the same layout
                        // as the other two-float frames. Changing the layout here without matching
                        // the sender would give wrong values, because no check in this code ties
                        // the definition to the sender's actual layout.
                        Name = "LatRref_tg2",
                        Units = "Metres",
                        Identifier = 798,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Accel_tg2",
                        Units = "g",
                        Identifier = 798,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // can[0] and can[1] map one to one onto the two display constants. A third signal
                // added above would need its own line here to appear in the channel.
                return new VBoxCanChannel(798, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRref_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Accel_tg2, can[1])
                });
            }
        }

        /// <summary>
        /// Frame 799 (0x31F) holds two time values in seconds, both unscaled 32-bit floats.
        /// </summary>
        private static VBoxCanChannel Adas0x31F
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // Because both signals here are time values with the same Units text, the
                        // order of the array and the pairing list below is the only thing that
                        // tells SepTim_tg2 apart from T2Ctg_tg2.
                        Name = "SepTim_tg2",
                        Units = "Seconds",
                        Identifier = 799,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "T2Ctg_tg2",
                        Units = "Seconds",
                        Identifier = 799,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // The display constants SepTim_tg2 and T2Ctg_tg2 go with can[0] and can[1] in that
                // order.
                return new VBoxCanChannel(799, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.SepTim_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2Ctg_tg2, can[1])
                });
            }
        }

        /// <summary>
        /// Frame 800 (0x320) carries two difference values labelled in minutes, stored as unscaled
        /// 32-bit floats.
        /// </summary>
        private static VBoxCanChannel Adas0x320
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // The signal Names use a lower-case "diff" while the display constants
                        // below are LatDif_tg2 and LngDif_tg2. Searching by one spelling will not
                        // find the other.
                        Name = "Latdiff_tg2",
                        Units = "Minutes",
                        Identifier = 800,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Lngdiff_tg2",
                        Units = "Minutes",
                        Identifier = 800,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // The identifier 800 here must stay equal to the Identifier set on both signals
                // above.
                return new VBoxCanChannel(800, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatDif_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngDif_tg2, can[1])
                });
            }
        }

        /// <summary>
        /// Frame 801 (0x321) combines one 32-bit float with two 8-bit unsigned fields that take
        /// consecutive byte-sized start bits of 32 and 40.
        /// </summary>
        private static VBoxCanChannel Adas0x321
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // The float signal is unscaled. The two 8-bit unsigned signals that follow
                        // also use Scale 1, so their raw values from 0 to 255 are passed on as
                        // they are.
                        Name = "YawRat_tg2",
                        Units = "Deg/s",
                        Identifier = 801,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Pntsv_tg2",
                        Units = "",
                        Identifier = 801,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8
                    },
                    new CanFullSignal
                    {
                        Name = "Pnttg2_sv",
                        Units = "",
                        Identifier = 801,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 8
                    }
                };
                // Three display constants are matched by index with the three signals above, using
                // the same order as the array.
                return new VBoxCanChannel(801, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.YawRat_tg2, can[0]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Pntsv_tg2, can[1]),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Pnttg2_sv, can[2])
                });
            }
        }

        /// <summary>
        /// Frame 805 (0x325) has a single 32-bit float. This file defines no frames between 801 and
        /// 805, so the identifiers are not contiguous.
        /// </summary>
        private static VBoxCanChannel Adas0x325
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // A single-element array keeps the same build-then-wrap pattern as the
                        // larger frames, so further signals can be added here together with a
                        // matching can[1] entry below.
                        Name = "LngRreftg1",
                        Units = "Metres",
                        Identifier = 805,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    }
                };
                // The channel gets a one-element list. Its identifier 805 must match the signal's
                // Identifier.
                return new VBoxCanChannel(805, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRreftg1, can[0])
                });
            }
        }

        /// <summary>
        /// Frame 806 (0x326) mirrors frame 805 in shape, holding one unscaled 32-bit float in
        /// metres.
        /// </summary>
        private static VBoxCanChannel Adas0x326
        {
            get
            {
                var can = new[]
                {
                    new CanFullSignal
                    {
                        // This signal differs from the one in frame 805 only in its Name, its
                        // Identifier and the final digit of the display constant. Copying one
                        // block to make another requires updating all three.
                        Name = "LngRreftg2",
                        Units = "Metres",
                        Identifier = 806,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.FloatingPoint,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    }
                };
                // 806 is 0x326 in hex, which matches the property name. This closes the set of
                // frames built in this file.
                return new VBoxCanChannel(806, new[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRreftg2, can[0])
                });
            }
        }
    }
}
