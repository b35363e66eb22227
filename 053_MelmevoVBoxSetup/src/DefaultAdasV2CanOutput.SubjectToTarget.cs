/*
 * Builds the default CAN output channel list for one remote target number, 1 to 3, where each
 * channel pairs a standard (non-extended) identifier with the signal definitions packed into its
 * 8-byte frame. One method walks a local identifier counter upward: each frame's signals copy the
 * current value, and the Add call then post-increments it, so consecutive frames get consecutive
 * identifiers unless the counter is reassigned. Target 2 jumps to 805 and later to 812, and target
 * 1 moves its last frame to 789, while target 3 stays contiguous. Target 1 gets ten frames,
 * including an extra frame of 8-bit fields; targets 2 and 3 get nine. One scratch signal array is
 * refilled or reallocated between frames, and each channel is handed clones rather than the
 * array's own instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
public static partial class DefaultAdasV2CanOutput
{
    /// <summary>
    /// Returns a new array on every call. The number picks the base identifier and is also
    /// substituted into every signal name and description that carries a target suffix, so the
    /// channels built for different targets can be told apart. Any value other than 1, 2 or 3
    /// throws before any channel is built. The frame layout is the same for all targets apart from
    /// the identifier jumps and the target-1-only fields and frame further down.
    /// </summary>
    public static VBoxCanChannel[] RemoteVBoxSubjectToTarget(int remoteVboxTargetNumber)
    {
        // Channels are appended in frame order, and the returned array keeps that order. That
        // order matches ascending identifiers only between the reassignments of the counter below.
        List<VBoxCanChannel> canOutput = new List<VBoxCanChannel>();

        // Holds the next frame's identifier. Each signal in a frame copies it into its Identifier,
        // and only afterwards does the Add call post-increment it. A signal's Identifier and its
        // channel's identifier stay equal only while that increment remains the last use in each
        // frame.
        int identifierStart;

        // Maps the target number to its first identifier. Whatever base is chosen, the first frame
        // of every target always uses it unchanged.
        switch (remoteVboxTargetNumber)
        {
            case 1:
                identifierStart = SubjectToRemoteVBoxTargetOneBaseIdentifier;
                break;
            case 2:
                identifierStart = SubjectToRemoteVBoxTargetTwoBaseIdentifier;
                break;

            case 3:
                identifierStart = SubjectToRemoteVBoxTargetThreeBaseIdentifier;
                break;

            // Zero, negative numbers and anything above three all land here. The message quotes
            // the allowed total from VBoxTargetSettings instead of a literal 3.
            default:
                throw new ArgumentOutOfRangeException(nameof(remoteVboxTargetNumber), $"targetNumber must be between 1 and {VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed}");
        }

        // Scratch array for the first frame's three signals. Later frames overwrite or replace it,
        // which leaves the channels already built unchanged because they hold clones.
        CanFullSignal[] canFullSignals = new CanFullSignal[3];
           
        // 32-bit float with scale 1 and offset 0, so the raw float is the value in metres. The
        // ±3.4e+38 limits sit at about the single-precision maximum.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"Range-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart ,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        // Signed 16-bit integer at 0.01 scale, so a raw 250 reads as 2.50 s. The limits are the
        // signed 16-bit raw range, which spans -327.68 to 327.67 s at this scale.
        canFullSignals[1] = new CanFullSignal
        {
            Name = $"T2Csv-tg{remoteVboxTargetNumber}",
            Units = Properties.BaseModulesResources.Seconds,
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 40,
            Length = 16
        };

        // In every frame of this method, each start bit is the previous start bit plus the current
        // field's length: here 24, then 40 (24 + 16), then 56 (40 + 16). That keeps the fields in
        // separate slots of the 8-byte frame, so any new field must follow the same spacing.
        canFullSignals[2] = new CanFullSignal
        {
            Name = $"T2Ctg-tg{remoteVboxTargetNumber}",
            Units = Properties.BaseModulesResources.Seconds,
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 56,
            Length = 16
        };

        // Uses the base as this channel's identifier and leaves base + 1 in the counter. Each
        // VBoxCanInformation takes the name and a clone from the same array index, plus a resource
        // description formatted with the target number. The cast is needed because Clone's
        // declared return type is wider than CanFullSignal.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectRange, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectT2Csvtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectT2Ctgtg, remoteVboxTargetNumber))));


        // Target 2 leaves the contiguous run here: its second frame is forced to 805 instead of
        // base + 1, while targets 1 and 3 carry on from base + 1.
        if (remoteVboxTargetNumber == 2)
        {
            // The next four frames each increment once, so target 2 uses 805, 806, 807 and 808 and
            // leaves the counter at 809.
            identifierStart = 805;
        }

        // Reallocated with two entries because each of the next four frames carries a pair of
        // 32-bit floats.
        canFullSignals = new CanFullSignal[2];

        // Two 32-bit floats at start bits 24 and 56 fill the frame, 56 being 24 + 32. Every float
        // pair in this method uses this same layout.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"LngRsv-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"LatRsv-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 56,
            Length = 32
        };

        // After this Add, targets 1 and 3 sit at base + 2 and target 2 at 806, ready for the next
        // frame.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLngRsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLatRsvtg, remoteVboxTargetNumber))));

        // Entries are overwritten in place rather than reallocated, because this frame has the
        // same two-float shape as the previous one.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"LongRref-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"LatRref-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 56,
            Length = 32
        };

        // The target number shows up in a description only if the resource text has a {0}
        // placeholder, because string.Format ignores extra arguments.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLongRreftg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLatRreftg, remoteVboxTargetNumber))));


        // This frame takes base + 3 for targets 1 and 3 and 807 for target 2.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"LngRtg-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"LatRtg-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 56,
            Length = 32
        };

        // After this Add, targets 1 and 3 reach base + 4 and target 2 reaches 808, the identifier
        // the next frame uses.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLngRtgtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLatRtgtg, remoteVboxTargetNumber))));
        // Units here are the literal text "minutes". The second-based fields instead take their
        // unit text from Properties.BaseModulesResources.Seconds.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"Lngdiff-tg{remoteVboxTargetNumber}",
            Units = "minutes",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"Latdiff-tg{remoteVboxTargetNumber}",
            Units = "minutes",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 56,
            Length = 32
        };

        // Fifth frame. After it the counter holds base + 5 for targets 1 and 3 and 809 for target
        // 2.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLngdifftg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLatdifftg, remoteVboxTargetNumber))));

        // Target 2 jumps again and skips 809 through 811. Its remaining frames run 812, 813, 814
        // and finally 815, while targets 1 and 3 continue at base + 5.
        if (remoteVboxTargetNumber == 2)
        {
            identifierStart = 812;
        }

        // Four entries, because each of the next two frames packs four 16-bit integers.
        canFullSignals = new CanFullSignal[4];
        // First of four 16-bit slots at start bits 8, 24, 40 and 56, each a signed raw value at
        // 0.01 scale. A raw -120 here reads as -1.20 s.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"T2C2sv-tg{remoteVboxTargetNumber}",
            Units = Properties.BaseModulesResources.Seconds,
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 8,
            Length = 16
        };

        // 0.01 km/h resolution, so a raw 5000 reads as 50.00 km/h.
        canFullSignals[1] = new CanFullSignal
        {
            Name = $"LngSsv-tg{remoteVboxTargetNumber}",
            Units = "km/h",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 24,
            Length = 16
        };

        // Same 0.01 scale applied to m/s^2, so a raw -150 reads as -1.50 m/s^2.
        canFullSignals[2] = new CanFullSignal
        {
            Name = $"Accel-tg{remoteVboxTargetNumber}",
            Units = "m/s^2",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 40,
            Length = 16
        };

        canFullSignals[3] = new CanFullSignal
        {
            Name = $"Spd-tg{remoteVboxTargetNumber}",
            Units = "km/h",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 56,
            Length = 16
        };

        // The description for each position is chosen by hand, so any reordering of the array must
        // move its resource argument along with it. This frame is base + 5 for targets 1 and 3 and
        // 812 for target 2.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectT2C2svtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLngSsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectAcceltg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[3].Name, (CanFullSignal)canFullSignals[3].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectSpdtg, remoteVboxTargetNumber))));

        // Overwritten in place, because the next frame reuses the same four 16-bit slots and start
        // bits.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"LatSsv-tg{remoteVboxTargetNumber}",
            Units = "km/h",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 8,
            Length = 16
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"RelSpd-tg{remoteVboxTargetNumber}",
            Units = "km/h",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 24,
            Length = 16
        };

        // The units are the degree sign, so a raw 9000 reads as 90.00°.
        canFullSignals[2] = new CanFullSignal
        {
            Name = $"Angle-tg{remoteVboxTargetNumber}",
            Units = "°",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 40,
            Length = 16
        };

        canFullSignals[3] = new CanFullSignal
        {
            Name = $"SepTim-tg{remoteVboxTargetNumber}",
            Units = Properties.BaseModulesResources.Seconds,
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 56,
            Length = 16
        };

        // After this Add the counter holds base + 7 for targets 1 and 3 and 814 for target 2.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLatSsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectRelSpdtg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectAngletg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[3].Name, (CanFullSignal)canFullSignals[3].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectSepTimtg, remoteVboxTargetNumber))));
        // Sized by target. Target 1 needs four entries because its last slot holds one 16-bit
        // field. Targets 2 and 3 split that slot into two 8-bit fields and need five.
        canFullSignals = new CanFullSignal[remoteVboxTargetNumber == 1 ? 4 : 5];
        // Unlike the Int fields around it, this field uses DataFormat.None with scale 1 and empty
        // units. It still occupies the first 16-bit slot, at start bit 8.
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"LkTime-tg{remoteVboxTargetNumber}",
            Units = "",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.None,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 8,
            Length = 16
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"Yawdif-tg{remoteVboxTargetNumber}",
            Units = "°",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 24,
            Length = 16
        };

        // 0.01 scale in degrees per second, so a raw 1500 reads as 15.00 °/s.
        canFullSignals[2] = new CanFullSignal
        {
            Name = $"YawRat-tg{remoteVboxTargetNumber}",
            Units = "°/s",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Int,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 0.01,
            Offset = 0,
            Maximum = 32767,
            Minimum = -32768,
            StartBit = 40,
            Length = 16
        };

        // The three fields above are the same for every target; only the content of the last
        // 16-bit slot depends on the target number.
        if (remoteVboxTargetNumber == 1)
        {
            // Only target 1 gets this field. It has a fixed name with no target suffix and fills
            // the last 16-bit slot at start bit 56.
            canFullSignals[3] = new CanFullSignal
            {
                Name = "YawRat-sv",
                Units = "°/s",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.Int,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 0.01,
                Offset = 0,
                Maximum = 32767,
                Minimum = -32768,
                StartBit = 56,
                Length = 16
            };

            // This last description is passed without string.Format because it takes no target
            // number. Afterwards the counter holds base + 8.
            canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLkTimetg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectYawdiftg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectYawRatTg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[3].Name, (CanFullSignal)canFullSignals[3].Clone(), Properties.AdasCanOutput.RemoteVBoxSubjectYawRatSv)));

        }
        else
        {
            // Two unsigned 8-bit fields, raw 0 to 255, at start bits 48 and 56 take the room of
            // target 1's single 16-bit field. They keep the step-by-length spacing of 40, 48, 56.
            // Both fields use DataFormat.None, and in this name the target number sits before the
            // suffix.
            canFullSignals[3] = new CanFullSignal
            {
                Name = $"Pnttg{remoteVboxTargetNumber}-sv",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 48,
                Length = 8
            };

            canFullSignals[4] = new CanFullSignal
            {
                Name = $"Pntsv-tg{remoteVboxTargetNumber}",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 56,
                Length = 8
            };

            // Five-signal channel for targets 2 and 3. Both 8-bit descriptions are formatted with
            // the target number, and the counter then moves on to the identifier the final frame
            // uses.
            canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectLkTimetg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectYawdiftg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectYawRatTg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[3].Name, (CanFullSignal)canFullSignals[3].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectPntTgSv, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[4].Name, (CanFullSignal)canFullSignals[4].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectPntSvTg, remoteVboxTargetNumber))));
        }

        // Only target 1 adds this frame. That is why target 1 returns ten channels while the
        // others return nine.
        if (remoteVboxTargetNumber == 1)
        {
            // Seven 8-bit fields at start bits 0 through 48 in steps of 8. No field is defined at
            // 56.
            canFullSignals = new CanFullSignal[7];
            // Every name in this frame is a fixed string, because only target 1 reaches this code.
            canFullSignals[0] = new CanFullSignal
            {
                Name = "Status-sv",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 0,
                Length = 8
            };

            canFullSignals[1] = new CanFullSignal
            {
                Name = "Status-tg1",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 8,
                Length = 8
            };

            canFullSignals[2] = new CanFullSignal
            {
                Name = "TargetType-tg#",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 16,
                Length = 8
            };

            // For target 1, the two 8-bit fields that targets 2 and 3 carry in the previous frame
            // appear here instead, at start bits 24 and 32, with the number fixed at 1.
            canFullSignals[3] = new CanFullSignal
            {
                Name = "Pnttg1-sv",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 24,
                Length = 8
            };

            canFullSignals[4] = new CanFullSignal
            {
                Name = "Pntsv-tg1",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 32,
                Length = 8
            };

            // Fields named for targets 2 and 3 are also placed in this frame. Target 1's channel
            // list is the only one that contains them.
            canFullSignals[5] = new CanFullSignal
            {
                Name = "Status-tg2",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 40,
                Length = 8
            };

            canFullSignals[6] = new CanFullSignal
            {
                Name = "Status-tg3",
                Units = "",
                Identifier = identifierStart,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.None,
                ByteOrder = ByteOrder.MostSignificant,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = 48,
                Length = 8
            };

            // The status descriptions share one resource formatted with "sv", "tg1", "tg2" or
            // "tg3". The two 8-bit descriptions reuse the resources other targets use, with 1
            // passed explicitly. This frame takes base + 8.
            canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectStatus, "sv")), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectStatus, "tg1")), new VBoxCanInformation(canFullSignals[2].Name, (CanFullSignal)canFullSignals[2].Clone(),
                Properties.AdasCanOutput.RemoteVBoxSubjectTargetType), new VBoxCanInformation(canFullSignals[3].Name,
                (CanFullSignal)canFullSignals[3].Clone(), string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectPntTgSv,
                1)), new VBoxCanInformation(canFullSignals[4].Name, (CanFullSignal)canFullSignals[4].Clone(),
                string.Format(Properties.AdasCanOutput.RemoteVBoxSubjectPntSvTg, 1)), new VBoxCanInformation(
                canFullSignals[5].Name, (CanFullSignal)canFullSignals[5].Clone(), string.Format(
                Properties.AdasCanOutput.RemoteVBoxSubjectStatus, "tg2")), new VBoxCanInformation(canFullSignals[6].Name,
                (CanFullSignal)canFullSignals[6].Clone(), string.Format(
                Properties.AdasCanOutput.RemoteVBoxSubjectStatus, "tg3"))));
        }

        // Target 1 moves its final frame to 789 after using base through base + 8. Targets 2 and 3
        // keep the counter as it stands.
        if (remoteVboxTargetNumber == 1)
        {
            identifierStart = 789;
        }

        // Reallocated with two entries for the final pair of 32-bit floats, which uses the usual
        // start bits 24 and 56.
        canFullSignals = new CanFullSignal[2];
        canFullSignals[0] = new CanFullSignal
        {
            Name = $"X_Pos-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 24,
            Length = 32
        };

        canFullSignals[1] = new CanFullSignal
        {
            Name = $"Y_Pos-tg{remoteVboxTargetNumber}",
            Units = "m",
            Identifier = identifierStart,
            DataLengthCode = 8,
            IsExtended = false,
            DataFormat = DataFormat.Float,
            ByteOrder = ByteOrder.MostSignificant,
            Scale = 1,
            Offset = 0,
            Maximum = 3.4e+38,
            Minimum = -3.4e+38,
            StartBit = 56,
            Length = 32
        };

        // Last channel: 789 for target 1, 815 for target 2 and base + 8 for target 3. Both
        // descriptions are formatted from the same resource with the target number.
        canOutput.Add(new VBoxCanChannel(identifierStart++, new VBoxCanInformation(canFullSignals[0].Name, (CanFullSignal)canFullSignals[0].Clone(), string.Format(Properties.AdasCanOutput.SubjectX_Postg, remoteVboxTargetNumber)), new VBoxCanInformation(canFullSignals[1].Name, (CanFullSignal)canFullSignals[1].Clone(), string.Format(Properties.AdasCanOutput.SubjectX_Postg, remoteVboxTargetNumber))));
        // ToArray copies the list, so the caller gets a fresh array in frame order: ten entries
        // for target 1 and nine for targets 2 and 3.
        return canOutput.ToArray();
    }

       
}
}
