/*
 * Defines the default CAN output layout for four ADAS messages with identifiers 785, 786, 789 and
 * 790, which are 0x311, 0x312, 0x315 and 0x316 in hex. Each private static property builds an
 * array of CanFullSignal descriptions on every read. Each description says where a value sits in
 * an 8-byte standard-identifier frame and how it is encoded. Each description is then wrapped with
 * a display name from DefaultAdasChannelsDisplayNames in a VBoxCanInformation, and all of them are
 * handed to a new VBoxCanChannel under the same identifier. The properties share no state, so they
 * can be read in any order.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Builds the message with identifier 785 (0x311) from four 32-bit little-endian floats:
        /// three labelled in metres and one in g.
        /// </summary>
        private static VBoxCanChannel Adas0x311
        {
            // Nothing is cached: each read allocates new signal and channel objects, so every
            // caller gets a distinct instance.
            get
            {
                // The array size must match the number of VBoxCanInformation arguments passed
                // below, because the array slot is what ties a signal to its display name.
                var fSignals = new CanFullSignal[4];
                // Identifier 785 here must equal the identifier given to the VBoxCanChannel
                // constructor at the end of the getter; all four signals repeat it, so changing
                // the message ID means editing five places. DataLengthCode 8 is the full classic
                // CAN payload of 8 bytes, and IsExtended false selects an 11-bit identifier, which
                // 785 fits since it is below 2048.
                fSignals[0] = new CanFullSignal
                {
                    Name = "LatRreftg1",
                    Units = "Metres",
                    Identifier = 785,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Same encoding as the previous signal but placed at StartBit 56; Units "g" is the
                // only non-length unit in this message.
                fSignals[1] = new CanFullSignal
                {
                    Name = "Accel_tg1",
                    Units = "g",
                    Identifier = 785,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // StartBit 24 and Length 32 repeat the layout of fSignals[0]; only Name, Units and
                // array slot differ.
                fSignals[2] = new CanFullSignal
                {
                    Name = "LngRsv_tg2",
                    Units = "Metres",
                    Identifier = 785,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Mirrors fSignals[1] in placement, at StartBit 56 with Length 32, with metres as
                // its unit.
                fSignals[3] = new CanFullSignal
                {
                    Name = "LatRsv_tg2",
                    Units = "Metres",
                    Identifier = 785,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // Each VBoxCanInformation pairs a display-name constant with the signal at the
                // same index, and the empty string and false are passed the same way for every
                // entry in this file. The signal's Name text and the display-name constant are
                // separate values, so renaming one does not rename the other.
                VBoxCanChannel canChannel = new VBoxCanChannel
                (785,
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRref_tg1, fSignals[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Accel_tg1, fSignals[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg2, fSignals[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg2, fSignals[3], "", false)
                     );

                return canChannel;
            }
        }

        /// <summary>
        /// Builds the message with identifier 786 (0x312) on the same four-float pattern as
        /// Adas0x311: two values in seconds, then two in metres.
        /// </summary>
        private static VBoxCanChannel Adas0x312
        {
            get
            {
                // Four entries, matching the four VBoxCanInformation arguments in the constructor
                // call below.
                var fSignals = new CanFullSignal[4];
                // Scale 1 and Offset 0 leave the decoded number unchanged under the usual raw
                // times scale plus offset rule, so the float is shown in seconds as sent. Maximum
                // and Minimum are both left at 0 here, as in every signal of this file.
                fSignals[0] = new CanFullSignal
                {
                    Name = "SepTim_tg1",
                    Units = "Seconds",
                    Identifier = 786,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Second value at StartBit 56, also in seconds.
                fSignals[1] = new CanFullSignal
                {
                    Name = "T2Ctg_tg1",
                    Units = "Seconds",
                    Identifier = 786,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // Back to StartBit 24, now in metres; LngRef_tg2 is a separate signal from
                // LngRsv_tg2 in the 785 message.
                fSignals[2] = new CanFullSignal
                {
                    Name = "LngRef_tg2",
                    Units = "Metres",
                    Identifier = 786,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // StartBit 56 in metres, completing the same two-position pattern.
                fSignals[3] = new CanFullSignal
                {
                    Name = "LatRef_tg2",
                    Units = "Metres",
                    Identifier = 786,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // The first argument, 786, must stay in step with every Identifier above; the
                // display names are passed in array order.
                VBoxCanChannel canChannel = new VBoxCanChannel
                (786,
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.SepTim_tg1, fSignals[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2Ctg_tg1, fSignals[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRef_tg2, fSignals[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRef_tg2, fSignals[3], "", false)
                     );

                return canChannel;
            }
        }

        /// <summary>
        /// Builds the message with identifier 789 (0x315) from six 32-bit floats, so both the array
        /// and the constructor call grow to six entries.
        /// </summary>
        private static VBoxCanChannel Adas0x315
        {
            get
            {
                // Indexes 0 to 5 line up with the six VBoxCanInformation arguments; adding a
                // signal means growing both the array size and the argument list.
                var fSignals = new CanFullSignal[6];
                // Units here are "Minutes" rather than metres; with Scale 1 no conversion happens,
                // so the value is shown under that label exactly as decoded.
                fSignals[0] = new CanFullSignal
                {
                    Name = "LatDif_tg1",
                    Units = "Minutes",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Longitude counterpart of the previous signal at StartBit 56, also labelled in
                // minutes.
                fSignals[1] = new CanFullSignal
                {
                    Name = "LngDif_tg1",
                    Units = "Minutes",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // Switches to metres at StartBit 24 and shares the _tg3 suffix with LaneR_tg3 and
                // with the tg3 signals of the 790 message.
                fSignals[2] = new CanFullSignal
                {
                    Name = "Range_tg3",
                    Units = "Metres",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // StartBit 56 in metres, paired with Range_tg3 at the other position.
                fSignals[3] = new CanFullSignal
                {
                    Name = "LaneR_tg3",
                    Units = "Metres",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // The _sv pair repeats the Minutes unit and the 24/56 start-bit pattern of the
                // _tg1 pair at indexes 0 and 1.
                fSignals[4] = new CanFullSignal
                {
                    Name = "LatDif_sv",
                    Units = "Minutes",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Last slot, index 5; it must be referenced as fSignals[5] in the constructor
                // call, or it is built and never used.
                fSignals[5] = new CanFullSignal
                {
                    Name = "LngDif_sv",
                    Units = "Minutes",
                    Identifier = 789,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // Six arguments in index order; for example, index 2 pairs the Range_tg3 display
                // name with fSignals[2].
                VBoxCanChannel canChannel = new VBoxCanChannel
                (789,
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatDif_tg1, fSignals[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngDif_tg1, fSignals[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg3, fSignals[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg3, fSignals[3], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatDif_sv, fSignals[4], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngDif_sv, fSignals[5], "", false)
                     );

                return canChannel;
            }
        }

        /// <summary>
        /// Builds the message with identifier 790 (0x316), the only one in this file to mix float
        /// and unsigned signals.
        /// </summary>
        private static VBoxCanChannel Adas0x316
        {
            get
            {
                // Six slots: indexes 1 and 2 hold 8-bit unsigned integers, and the rest hold
                // 32-bit floats.
                var fSignals = new CanFullSignal[6];
                // Deg/s float at StartBit 24 in the same encoding used throughout the file.
                fSignals[0] = new CanFullSignal
                {
                    Name = "YawRat_tg1",
                    Units = "Deg/s",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // DataFormat.Unsigned with Length 8 gives a raw range of 0 to 255, passed through
                // by Scale 1 and Offset 0; no unit label is given.
                fSignals[1] = new CanFullSignal
                {
                    Name = "Pntsv_tg1",
                    Units = "",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 8
                };

                // Second 8-bit unsigned field at StartBit 40, eight bits after the previous one's
                // StartBit 32, so with little-endian bit numbering the two occupy adjacent bytes.
                fSignals[2] = new CanFullSignal
                {
                    Name = "Pnttg1_sv",
                    Units = "",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 8
                };

                // Float in metres at StartBit 24, the first of the tg3 pair.
                fSignals[3] = new CanFullSignal
                {
                    Name = "LngRsv_tg3",
                    Units = "Metres",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // Float in metres at StartBit 56, completing the tg3 pair.
                fSignals[4] = new CanFullSignal
                {
                    Name = "LatRsv_tg3",
                    Units = "Metres",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };

                // Reuses StartBit 24 and the Deg/s unit of YawRat_tg1 at index 0.
                fSignals[5] = new CanFullSignal
                {
                    Name = "YawRat_sv",
                    Units = "Deg/s",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.FloatLittleEndian,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };

                // The display-name constants here (PntSv_tg1, PntTg1_sv) are capitalised
                // differently from the Name strings above; the pairing comes from the array index,
                // not from matching text.
                VBoxCanChannel canChannel = new VBoxCanChannel
                (790,
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.YawRat_tg1, fSignals[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.PntSv_tg1, fSignals[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.PntTg1_sv, fSignals[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg3, fSignals[3], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg3, fSignals[4], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.YawRat_sv, fSignals[5], "", false)
                     );

                // Like the other getters, returns a newly built channel on every call.
                return canChannel;
            }
        }
        
    }
}
