/*
 * Builds the default set of CAN output channel definitions as arrays of VBoxCanChannel, each
 * pairing one frame identifier with VBoxCanInformation entries that wrap a CanFullSignal layout
 * and a description string from AdasCanOutput. Every frame is an eight-byte, standard-identifier
 * frame in Intel byte order. The generators assign identifiers by starting from the fixed base
 * fields and adding one per frame, so each section takes a contiguous or nearly contiguous range.
 * AllCan joins the line, subject-to-target, target-to-subject, sign-post and static-target
 * sections at the maximum counts the settings classes allow, and the public generators can also be
 * called with smaller counts. Nothing is cached: each call builds new lists and signals, and calls
 * share no state.
 */
namespace Melmevo.VBox.Setup {
    using System;
    using System.Collections.Generic;
    using Melmevo.DataSource;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>
    /// Represents a default CAN Ouput.
    /// </summary>
    public static class DefaulAdasV2CanOutput {
        #region Fields
        /// <summary>
        /// First identifier for RemoteVBoxSubjectToTarget(1); that target's nine frames run
        /// consecutively from 778 to 786.
        /// </summary>
        private static readonly int SubjectToRemoteVBoxTargetOneBaseIdentifier = 778;
        /// <summary>
        /// Holds the same value as the target-one base above, so RemoteVBoxTargetToSubject, whose
        /// nine frames also run from 778 to 786, produces the same identifiers as
        /// RemoteVBoxSubjectToTarget(1).
        /// </summary>
        private static readonly int RemoteVBoxTargetToSubjectBaseIdentifier = 778;
        /// <summary>
        /// First identifier for target two. Its first two frames take 789 and 790, then the jumps
        /// in RemoteVBoxSubjectToTarget move it to 805–808 and then to 812–813.
        /// </summary>
        private static readonly int SubjectToRemoteVBoxTargetTwoBaseIdentifier = 789;
        /// <summary>
        /// First identifier for target three, whose eight frames take 814 to 821 with no jumps,
        /// ending just below the static-target base.
        /// </summary>
        private static readonly int SubjectToRemoteVBoxTargetThreeBaseIdentifier = 814;
        /// <summary>
        /// First identifier for StaticTargets. Target 1 takes seven frames and each later target
        /// six, so three static targets use 822 to 840, ending just below the sign-post base.
        /// </summary>
        private static readonly int StaticTargetBaseIdentifier = 822;
        /// <summary>
        /// First identifier for SignPosts: one shared ID frame at 841, then two frames for each of
        /// the five posts, from 842 to 851.
        /// </summary>
        private static readonly int SignPostBaseIdentifier = 841;
        /// <summary>
        /// First identifier for the subject-vehicle frames of Lines. Each line gets a block of four
        /// identifiers, so line i starts at 852 + 4(i − 1), and three lines fill 852 to 863.
        /// </summary>
        private static readonly int LinesSubjectBaseIdentifier = 852;
        /// <summary>
        /// First identifier for the target line frames built by GetTargetLines. Each target gets a
        /// block of three, one per line, at 864 + 3(target − 1) + (line − 1).
        /// </summary>
        private static readonly int LinesTargetBaseIdentifier = 864;
        #endregion

        #region All CAN Channels
        /// <summary>
        /// Gets all CAN Channles.
        /// </summary>
        public static VBoxCanChannel[] AllCan {
            // Builds a new array on every read, always in the order lines, subject-to-target,
            // target-to-subject, sign posts and static targets, so any caller that indexes into
            // the result depends on that order. Each section is requested at its maximum allowed
            // count. An ArgumentOutOfRangeException raised by a generator for an out-of-range
            // setting passes straight out of the getter.
            get {
                List<VBoxCanChannel> cans = new List<VBoxCanChannel>();

                // Passes the maximum number of lines, reference points and remote targets. Because
                // the target maximum is passed, the Status-tg fields in the line status frames are
                // named for as many targets as it covers, up to three.
                foreach (VBoxCanChannel v in DefaulAdasV2CanOutput.Lines(LineSettings.MaximumNumberOfLines, SubjectVehicleSettings.MaximumLinePointsAllowed, VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed)) {
                    cans.Add(v);
                }

                // Adds the frames for target numbers one through the allowed total, in target
                // order.
                foreach (VBoxCanChannel v in DefaulAdasV2CanOutput.RemoteVBoxSubjectToTargets) {
                    cans.Add(v);
                }

                // Passing the allowed total names every Status-tg field the last frame has room
                // for, instead of marking those fields unused.
                foreach (VBoxCanChannel v in DefaulAdasV2CanOutput.RemoteVBoxTargetToSubject(VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed)) {
                    cans.Add(v);
                }

                // Sign posts take no count and always cover five posts.
                foreach (VBoxCanChannel v in DefaulAdasV2CanOutput.SignPosts) {
                    cans.Add(v);
                }

                // Both counts are maxima. The VBox target count is only range-checked inside
                // StaticTargets and is then reset to zero, so it does not shift the static target
                // numbering.
                foreach (VBoxCanChannel v in DefaulAdasV2CanOutput.StaticTargets(StaticTargetSettings.TotalNumberOfStaticTargetsAllowed, VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed)) {
                    cans.Add(v);
                }

                return cans.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Gets the remote vbox subject to all targets.
        /// </summary>
        private static VBoxCanChannel[] RemoteVBoxSubjectToTargets {
            // Joins the output of RemoteVBoxSubjectToTarget for each target number in turn; target
            // one adds nine channels and targets two and three add eight each.
            get {
                List<VBoxCanChannel> cans = new List<VBoxCanChannel>();

                // The loop bound comes from the settings. RemoteVBoxSubjectToTarget accepts only
                // 1, 2 and 3 and throws ArgumentOutOfRangeException for any other number, so every
                // number this loop reaches must be one of those.
                for (int target = 1; target <= VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed; target++) {
                    cans.AddRange(DefaulAdasV2CanOutput.RemoteVBoxSubjectToTarget(target));
                }

                return cans.ToArray();
            }
        }

        /// <summary>
        /// Gets the remote vbox subject to target.
        /// </summary>
        /// <returns></returns>
        public static VBoxCanChannel[] RemoteVBoxSubjectToTarget(int remoteVboxTargetNumber) {
            // Collects channels in the order they are created. The running identifier can is read
            // by each signal and then post-incremented when the channel is added. That way all
            // signals of a frame share one identifier, and the next frame gets the following one.
            List<VBoxCanChannel> cans = new List<VBoxCanChannel>();
            CanFullSignal[] signals = new CanFullSignal[3];
            int can = 0;
            // Picks the starting identifier; the three bases are 778, 789 and 814.
            switch (remoteVboxTargetNumber) {
                case 1:
                    can = DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetOneBaseIdentifier;
                    break;
                case 2:
                    can = DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetTwoBaseIdentifier;
                    break;
                case 3:
                    can = DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetThreeBaseIdentifier;
                    break;
                default:
                    // Zero, a negative number or any number above three ends here, before any
                    // channel is built.
                    throw new ArgumentOutOfRangeException("remoteVboxTargetNumber", string.Format("targetNumber must be between 1 and {0}", VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed));
            }

            // Frame 1 holds a 32-bit Double range at start bit 24 and two 16-bit Short times at
            // start bits 40 and 56. Every field in this method has Scale 1.0 and Offset 0.0, so
            // the declared conversion leaves raw values unchanged.
            signals[0] = new CanFullSignal { Name = string.Format("Range-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = string.Format("T2Csv-tg{0}", remoteVboxTargetNumber), Units = "s", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[2] = new CanFullSignal { Name = string.Format("T2Ctg-tg{0}", remoteVboxTargetNumber), Units = "s", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            // can++ gives the current identifier to the channel and leaves can pointing at the
            // next frame's identifier, which the following signal initialisers then read.
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectRange, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectT2Csvtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectT2Ctgtg, remoteVboxTargetNumber))));

            // A new two-element array for the pair of 32-bit fields used by frames 2 to 5.
            signals = new CanFullSignal[2];
            signals[0] = new CanFullSignal { Name = string.Format("LngRsv-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = string.Format("LatRsv-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLngRsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLatRsvtg, remoteVboxTargetNumber))));

            // After two frames can equals base + 2, and only target two reaches 778 + 13 = 791
            // here (789 + 2). It jumps to 778 + 27 = 805, so target two's frames 3 to 6 take 805
            // to 808. Targets one (at 780) and three (at 816) carry on without a jump.
            if (can == DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetOneBaseIdentifier + 13) {
                can = DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetOneBaseIdentifier + 13 + 14;
            }

            // Frames 3, 4 and 5 reuse the two-element array. Each slot gets a new signal before it
            // is cloned into the channel.
            signals[0] = new CanFullSignal { Name = string.Format("LongRref-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = string.Format("LatRref-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLongRreftg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLatRreftg, remoteVboxTargetNumber))));

            signals[0] = new CanFullSignal { Name = string.Format("LngRtg-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = string.Format("LatRtg-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLngRtgtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLatRtgtg, remoteVboxTargetNumber))));

            signals[0] = new CanFullSignal { Name = string.Format("Lngdiff-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = string.Format("Latdiff-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLngdifftg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLatdifftg, remoteVboxTargetNumber))));

            // Frames 6 and 7 each carry four 16-bit Short fields at start bits 8, 24, 40 and 56.
            signals = new CanFullSignal[4];
            signals[0] = new CanFullSignal { Name = string.Format("T2C2sv-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = string.Format("LngSsv-tg{0}", remoteVboxTargetNumber), Units = "m", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = string.Format("Accel-tg{0}", remoteVboxTargetNumber), Units = "m/s^2", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = string.Format("Spd-tg{0}", remoteVboxTargetNumber), Units = "km/h", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectT2C2svtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLngSsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectAcceltg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectSpdtg, remoteVboxTargetNumber))));

            // Only target two reaches 778 + 31 = 809 after frame 6 (805 + 4). It jumps to 812, so
            // its frames 7 and 8 take 812 and 813, and its last identifier sits just below target
            // three's base of 814. Target one is at 784 and target three at 820 here, so neither
            // moves.
            if (can == DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetOneBaseIdentifier + 31) {
                can = DefaulAdasV2CanOutput.SubjectToRemoteVBoxTargetOneBaseIdentifier + 31 + 3;
            }

            signals[0] = new CanFullSignal { Name = string.Format("LatSsv-tg{0}", remoteVboxTargetNumber), Units = "km/h", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = string.Format("RelSpd-tg{0}", remoteVboxTargetNumber), Units = "km/h", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = string.Format("Angle-tg{0}", remoteVboxTargetNumber), Units = "°", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = string.Format("SepTim-tg{0}", remoteVboxTargetNumber), Units = "s", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLatSsvtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectRelSpdtg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectAngletg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectSepTimtg, remoteVboxTargetNumber))));

            // Frame 8 has four fields for target one and five for targets two and three. Those two
            // targets replace the last 16-bit field with two 8-bit point fields.
            signals = new CanFullSignal[remoteVboxTargetNumber == 1 ? 4 : 5];
            signals[0] = new CanFullSignal { Name = string.Format("LkTime-tg{0}", remoteVboxTargetNumber), Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = string.Format("Yawdif-tg{0}", remoteVboxTargetNumber), Units = "°", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = string.Format("YawRat-tg{0}", remoteVboxTargetNumber), Units = "°/s", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };

            // Target one's frame 8 ends with the subject yaw rate at start bit 56; its point
            // fields are carried in the status frame below instead.
            if (remoteVboxTargetNumber == 1) {
                signals[3] = new CanFullSignal { Name = "YawRat-sv", Units = "°/s", Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
                cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLkTimetg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectYawdiftg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectYawRatTg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectYawRatSv, remoteVboxTargetNumber))));
            } else {
                // The point fields are 8-bit Int values from 0 to 255 at start bits 48 and 56,
                // taking the space that target one gives to its 16-bit yaw-rate field.
                signals[3] = new CanFullSignal { Name = string.Format("Pnttg{0}-sv", remoteVboxTargetNumber), Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 48, Length = 8 };
                signals[4] = new CanFullSignal { Name = string.Format("Pntsv-tg{0}", remoteVboxTargetNumber), Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 56, Length = 8 };
                cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectLkTimetg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectYawdiftg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectYawRatTg, remoteVboxTargetNumber)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectPntTgSv, remoteVboxTargetNumber)), new VBoxCanInformation(signals[4].Name, (CanFullSignal)signals[4].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectPntSvTg, remoteVboxTargetNumber))));
            }

            // Only target one gets a ninth frame, the status frame, which is why it yields nine
            // channels and the other targets eight.
            if (remoteVboxTargetNumber == 1) {
                signals = new CanFullSignal[7];
                // Seven 8-bit fields sit at start bits 0 to 48 in steps of eight. They carry the
                // subject status, the target statuses, the target type and the target-one point
                // values; nothing is defined at start bit 56.
                signals[0] = new CanFullSignal { Name = "Status-sv", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 0x00, Length = 8 };
                signals[1] = new CanFullSignal { Name = "Status-tg1", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 8, Length = 8 };
                signals[2] = new CanFullSignal { Name = "TargetType-tg#", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 16, Length = 8 };
                signals[3] = new CanFullSignal { Name = "Pnttg1-sv", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 24, Length = 8 };
                signals[4] = new CanFullSignal { Name = "Pntsv-tg1", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 32, Length = 8 };
                signals[5] = new CanFullSignal { Name = "Status-tg2", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 40, Length = 8 };
                signals[6] = new CanFullSignal { Name = "Status-tg3", Units = string.Empty, Identifier = can, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 48, Length = 8 };
                // The status descriptions are formatted with the literal suffixes sv, tg1, tg2 and
                // tg3. The target-type description is used as it is, without formatting.
                cans.Add(new VBoxCanChannel(can++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectStatus, "sv")), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectStatus, "tg1")), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxSubjectTargetType), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectPntTgSv, 1)), new VBoxCanInformation(signals[4].Name, (CanFullSignal)signals[4].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectPntSvTg, 1)), new VBoxCanInformation(signals[5].Name, (CanFullSignal)signals[5].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectStatus, "tg2")), new VBoxCanInformation(signals[6].Name, (CanFullSignal)signals[6].Clone(), string.Format(AdasCanOutput.RemoteVBoxSubjectStatus, "tg3"))));
            }

            // For target one the result holds identifiers 778 to 786; for target two it holds 789,
            // 790, 805–808, 812 and 813.
            return cans.ToArray();
        }

        /// <summary>
        /// Statics the target remote information.
        /// </summary>
        /// <param name="numberOfStaticTargets">The number of static targets.</param>
        /// <param name="numberOfVBoxTargets">The number of v box targets.</param>
        /// <returns></returns>
        public static VBoxCanChannel[] StaticTargets(int numberOfStaticTargets, int numberOfVBoxTargets) {
            // The static target count must be between 1 and the allowed total. Zero or a negative
            // count throws rather than returning an empty array.
            if (numberOfStaticTargets < 1 || numberOfStaticTargets > StaticTargetSettings.TotalNumberOfStaticTargetsAllowed) {
                throw new ArgumentOutOfRangeException("numberOfStaticTargets", string.Format("value must be between 1 and {0}", SubjectVehicleSettings.MaximumLinePointsAllowed));
            }

            // Only the upper bound is checked for the VBox target count, so a negative value
            // passes.
            if (numberOfVBoxTargets > VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed) {
                throw new ArgumentOutOfRangeException("numberOfVBoxTargets", string.Format("value must be between 0 and {0}", VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed));
            }

            // After this reset every i + numberOfVBoxTargets below equals i. Names and
            // descriptions therefore number the static targets from 1 whatever argument was
            // passed; for example, the second target's range signal is Range- followed by the
            // prefix and 2.
            numberOfVBoxTargets = 0;

            // Identifiers climb from 822 across all targets without gaps. Each frame's signals
            // read baseID before the post-increment in that frame's channel.
            int baseID = DefaulAdasV2CanOutput.StaticTargetBaseIdentifier;
            List<VBoxCanChannel> cans = new List<VBoxCanChannel>();
            // On the first pass this is the three-field frame. On later passes signals still
            // points at the four-element array left by the previous target, and frame 1 writes
            // only its first three slots.
            CanFullSignal[] signals = new CanFullSignal[3];
            // Each target adds six frames, and target 1 adds a seventh status frame, so target 2
            // starts at 829 and target 3 at 835.
            for (int i = 1; i <= numberOfStaticTargets; i++) {
                // The two time fields use Scale 0.01. Under the usual raw × scale + offset
                // conversion, a raw Short of 250 reads as 2.5 s, and the Short range covers
                // −327.68 to 327.67 s.
                signals[0] = new CanFullSignal { Name = string.Format("Range-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                signals[1] = new CanFullSignal { Name = string.Format("T2Csv-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
                signals[2] = new CanFullSignal { Name = string.Format("T2Ctg-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetRangeTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetT2CSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.StaticTargetT2CTgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                // Frames 2 to 5 share this two-element array, and each frame overwrites both slots
                // with new signals.
                signals = new CanFullSignal[2];
                signals[0] = new CanFullSignal { Name = string.Format("LngRsv-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                signals[1] = new CanFullSignal { Name = string.Format(" LatRsv-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngRSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                signals[0] = new CanFullSignal { Name = string.Format("LongRref-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                signals[1] = new CanFullSignal { Name = string.Format("LatRref-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetLongRrefTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRrefTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                signals[0] = new CanFullSignal { Name = string.Format("LngRtg-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                signals[1] = new CanFullSignal { Name = string.Format("LatRtg-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngRtgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRtgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                signals[0] = new CanFullSignal { Name = string.Format("Lngdiff-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "minutes", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                signals[1] = new CanFullSignal { Name = string.Format("Latdiff-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "minutes", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngdiffTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatdiffTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                // Frame 6 groups four 16-bit Short fields at start bits 8, 24, 40 and 56, all with
                // Scale 0.01.
                signals = new CanFullSignal[4];
                signals[0] = new CanFullSignal { Name = string.Format("LatSsv-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "km/h", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
                signals[1] = new CanFullSignal { Name = string.Format("LngSsv-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "km/h", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
                signals[2] = new CanFullSignal { Name = string.Format("Angle-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "°", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
                signals[3] = new CanFullSignal { Name = string.Format("Yawdif-{0}{1}", StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), Units = "°/s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.StaticTargetLatSsvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetLngSsvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.StaticTargetAngleTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.StaticTargetYawdifTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets))));

                // The status frame is added once, after target 1's six frames, at identifier 828.
                // It names the type fields for the second and third targets even when
                // numberOfStaticTargets is 1.
                if (i == 1) {
                    signals[0] = new CanFullSignal { Name = "Status-sv", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 0x00, Length = 8 };
                    signals[1] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "1", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 8, Length = 8 };
                    signals[2] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "2", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 16, Length = 8 };
                    signals[3] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "3", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 24, Length = 8 };
                    // The type descriptions for the second and third targets get an extra note
                    // built from StaticTargetChannelOnlyPopluatesWhenXIsAdded, while the first
                    // gets an empty third argument.
                    cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.StaticTargetStatusSv), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 1, string.Empty)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 2, string.Format(AdasCanOutput.StaticTargetChannelOnlyPopluatesWhenXIsAdded, AdasCanOutput.StaticTargetSecond))), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 3, string.Format(AdasCanOutput.StaticTargetChannelOnlyPopluatesWhenXIsAdded, AdasCanOutput.StaticTargetThird)))));
                }
            }

            // Three static targets yield 7 + 6 + 6 = 19 channels.
            return cans.ToArray();
        }

        #region Sign Posts
        /// <summary>
        /// Gets the sign posts.
        /// </summary>
        public static VBoxCanChannel[] SignPosts {
            get {
                // Sign-post identifiers climb from 841 with the same post-increment pattern used
                // elsewhere in the class.
                int baseID = DefaulAdasV2CanOutput.SignPostBaseIdentifier;
                List<VBoxCanChannel> cans = new List<VBoxCanChannel>();
                CanFullSignal[] signals = new CanFullSignal[5];
                // The five ID fields are 8-bit Int values at start bits 0, 8, 16, 24 and 32 (8 ×
                // i), all placed in one frame.
                for (int i = 0; i < 5; i++) {
                    signals[i] = new CanFullSignal { Name = string.Format("ID{0}", i + 1), Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = (byte)(8 * i), Length = 8 };
                }
                // All five IDs share frame 841, and nothing is defined above start bit 32 in that
                // frame.
                cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.SignPostId, 1)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.SignPostId, 2)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.SignPostId, 3)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.SignPostId, 4)), new VBoxCanInformation(signals[4].Name, (CanFullSignal)signals[4].Clone(), string.Format(AdasCanOutput.SignPostId, 5))));

                // Each post gets two frames in a row, so post n uses 842 + 2(n − 1) and the
                // identifier after it; post 5 takes 850 and 851.
                for (int i = 0; i < 5; i++) {
                    signals = new CanFullSignal[2];
                    signals[0] = new CanFullSignal { Name = string.Format("Range{0}", i + 1), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                    signals[1] = new CanFullSignal { Name = string.Format("Lat_Range{0}", i + 1), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
                    cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.SignPostRange, i + 1)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.SignPostLatRange, i + 1))));

                    signals = new CanFullSignal[3];
                    signals[0] = new CanFullSignal { Name = string.Format("Lng_Range{0}", i + 1), Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
                    // TTC and Angle use Scale 0.01, so a raw 1500 reads as 15 s or 15°.
                    signals[1] = new CanFullSignal { Name = string.Format("TTC{0}", i + 1), Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 2147483647, Minimum = -2147483648, StartBit = 40, Length = 16 };
                    signals[2] = new CanFullSignal { Name = string.Format("Angle{0}", i + 1), Units = "°", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 2147483647, Minimum = -2147483648, StartBit = 56, Length = 16 };
                    cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.SignPostLngRange, i + 1)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.SignPostTtc, i + 1)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.SignPostAngle, i + 1))));
                }

                // Returns 11 channels: the shared ID frame and ten per-post frames.
                return cans.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <param name="lineCount">The line count.</param>
        /// <param name="subjectVehicleLineReferencePointCount">The subject vehicle line reference point count.</param>
        /// <param name="remoteVboxTargetCount">The remote virbox target count.</param>
        /// <returns></returns>
        public static VBoxCanChannel[] Lines(int lineCount, int subjectVehicleLineReferencePointCount, int remoteVboxTargetCount) {
            // The line count must be between 1 and the allowed maximum; zero throws.
            if (lineCount < 1 || lineCount > LineSettings.MaximumNumberOfLines) {
                throw new ArgumentOutOfRangeException("lineCount", string.Format("value must be between 1 and {0}", LineSettings.MaximumNumberOfLines));
            }

            // Each line needs at least one reference point. Points are lettered from A, and the
            // count sets how many point frames each line gets.
            if (subjectVehicleLineReferencePointCount < 1 || subjectVehicleLineReferencePointCount > SubjectVehicleSettings.MaximumLinePointsAllowed) {
                throw new ArgumentOutOfRangeException("subjectVehicleLineReferencePointCount", string.Format("value must be between 1 and {0}", SubjectVehicleSettings.MaximumLinePointsAllowed));
            }

            // As in StaticTargets, only the upper bound is enforced. A negative target count
            // passes; it adds no target frames and no Status-tg names.
            if (remoteVboxTargetCount > VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed) {
                throw new ArgumentOutOfRangeException("remoteVboxTargetCount", string.Format("value must be between 0 and {0}", VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed));
            }

            int id;
            List<VBoxCanChannel> cans = new List<VBoxCanChannel>();
            // The point loop replaces this array. Afterwards signals still has four slots, and the
            // curvature and status code below reuses them.
            CanFullSignal[] signals = new CanFullSignal[4];

            for (int i = 1; i <= lineCount; i++) {
                id = DefaulAdasV2CanOutput.LinesSubjectBaseIdentifier + ((i - 1) * 4);
                // One four-field frame per reference point, at consecutive identifiers from the
                // block start; with three points a line uses the first three slots of its block.
                for (int j = 0; j < subjectVehicleLineReferencePointCount; j++) {
                    signals = new CanFullSignal[4];
                    // Adding 65 turns the zero-based point index into an ASCII capital letter: 0
                    // gives A, 1 gives B, 2 gives C.
                    char c = (char)(j + 65);
                    // Range, TTC, lateral speed and angle are 16-bit fields with Scale 0.01 and a
                    // range of 0 to 65535, so a raw 1234 reads as 12.34.
                    signals[0] = new CanFullSignal { Name = string.Format("Range{0}-L{1}", c, i), Units = "m", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 8, Length = 16 };
                    signals[1] = new CanFullSignal { Name = string.Format("TTC{0}-L{1}", c, i), Units = "s", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 24, Length = 16 };
                    signals[2] = new CanFullSignal { Name = string.Format("LatSpdsv{0}-L{1}", c, i), Units = "km/h", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 40, Length = 16 };
                    signals[3] = new CanFullSignal { Name = string.Format("Anglesv{0}-L{1}", c, i), Units = "°", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 56, Length = 16 };
                    cans.Add(new VBoxCanChannel(id++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.LinesRange, c, i)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.LinesTtc, c, i)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.LatSpdSv, c, i)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.AngleSv, c, i))));
                }

                id = DefaulAdasV2CanOutput.LinesSubjectBaseIdentifier + ((i - 1) * 4) + 3;

                // Five entries: three curvature fields in slots 0 to 2 and two 8-bit status fields
                // in slots 3 and 4. The local has the same name as its type, but new
                // VBoxCanInformation(...) still creates an instance of the type.
                VBoxCanInformation[] VBoxCanInformation = new VBoxCanInformation[5];

                // There are always three curvature slots, at start bits 8, 24 and 40 (j × 16 + 8),
                // one for each possible point letter.
                for (int j = 0; j < 3; j++) {
                    char c = (char)(j + 65);

                    // Slots for letters beyond the reference point count are named Unused, with
                    // Scale 1 and no units. Used slots carry curvature in m-1 with Scale 0.0001,
                    // so a raw 250 reads as 0.025 m-1. With two points, slot C is Unused.
                    signals[0] = new CanFullSignal { Name = j < subjectVehicleLineReferencePointCount ? string.Format("CurvatureL{0}-{1}", i, c) : "Unused", Units = j < subjectVehicleLineReferencePointCount ? "m-1" : string.Empty, Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = j < subjectVehicleLineReferencePointCount ? 0.0001 : 1, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = (byte)((j * 16) + 8), Length = 16 };
                    // Descriptions pass the zero-based j and the line number to LinesCurvature;
                    // unused slots take VBoxCan.Unused.
                    VBoxCanInformation[j] = new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), j < subjectVehicleLineReferencePointCount ? string.Format(AdasCanOutput.LinesCurvature, j, i) : VBoxCan.Unused);
                }

                // Two 8-bit placeholders at start bits 48 and 56 fill the rest of the frame, and
                // the switch below renames them when this line carries status.
                for (int j = 0; j <= 1; j++) {
                    signals[j] = new CanFullSignal { Name = "Unused", Units = string.Empty, Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = (byte)(48 + (j * 8)), Length = 8 };
                }

                // The descriptions default to VBoxCan.Unused and change only together with the
                // matching signal name.
                string status = VBoxCan.Unused;
                string target = VBoxCan.Unused;

                switch (i) {
                    case 1:
                        signals[0].Name = "Status-sv";
                        status = AdasCanOutput.LinesStatusSv;
                        // The target-one status is named only when at least one remote target is
                        // requested.
                        if (remoteVboxTargetCount > 0) {
                            signals[1].Name = "Status-tg1";
                            target = string.Format(AdasCanOutput.LinesStatusTarget, 1);
                        }

                        break;
                    case 2:
                        // Each further target status appears only when the count reaches that
                        // target: more than one for target 2, more than two for target 3.
                        if (remoteVboxTargetCount > 1) {
                            signals[0].Name = "Status-tg2";
                            status = string.Format(AdasCanOutput.LinesStatusTarget, 2);
                        }

                        if (remoteVboxTargetCount > 2) {
                            signals[1].Name = "Status-tg3";
                            target = string.Format(AdasCanOutput.LinesStatusTarget, 3);
                        }

                        break;
                }

                // Both the entry name and the cloned signal are taken after the switch, so they
                // reflect any renaming done there.
                VBoxCanInformation[3] = new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), status);
                VBoxCanInformation[4] = new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), target);

                // The post-increment has no later effect, because id is recomputed at the start of
                // the next line.
                cans.Add(new VBoxCanChannel(id++, VBoxCanInformation));
            }

            // The target frames follow all subject frames, grouped by target and then by line.
            for (int k = 1; k <= remoteVboxTargetCount; k++) {
                // GetTargetLines overwrites this value through its out parameter before it is
                // used. It computes the same block start plus the line offset.
                id = DefaulAdasV2CanOutput.LinesTargetBaseIdentifier + ((k - 1) * 3);

                for (int i = 1; i <= lineCount; i++) {
                    signals = DefaulAdasV2CanOutput.GetTargetLines(i, out id, k);
                    // The descriptions get the target number as a string, followed by the line
                    // number.
                    cans.Add(new VBoxCanChannel(id, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.LinesRangeTarget, string.Format("{0}", k), i)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.LinesTimeToTarget, string.Format("{0}", k), i)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.LinesTargetLatSpeed, string.Format("{0}", k), i)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.LinesTargetAngle, string.Format("{0}", k), i))));
                }
            }

            // The result holds lineCount × (points + 1) subject channels, then targets × lineCount
            // target channels; with three of each that is 3 × 4 + 3 × 3 = 21.
            return cans.ToArray();
        }

        /// <summary>
        /// Gets the target mode lines.
        /// </summary>
        /// <param name="lineCount">The line count.</param>
        /// <param name="targetNumber">The target number.</param>
        /// <returns></returns>
        public static VBoxCanChannel[] LinesTargetMode(int lineCount, byte targetNumber) {
            // Builds only the target line frames for one target number, with no range checks; a
            // lineCount below 1 returns an empty array.
            List<VBoxCanChannel> cans = new List<VBoxCanChannel>();
            int id = 0;

            CanFullSignal[] signals;

            for (int i = 1; i <= lineCount; i++) {
                signals = DefaulAdasV2CanOutput.GetTargetLines(i, out id, targetNumber);
                // The byte targetNumber goes to the description formats unchanged, while the
                // signal names leave a zero target out.
                cans.Add(new VBoxCanChannel(id, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), string.Format(AdasCanOutput.LinesRangeTarget, targetNumber, i)), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.LinesTimeToTarget, targetNumber, i)), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), string.Format(AdasCanOutput.LinesTargetLatSpeed, targetNumber, i)), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), string.Format(AdasCanOutput.LinesTargetAngle, targetNumber, i))));
            }

            return cans.ToArray();
        }

        /// <summary>
        /// Returns the four target-line fields for one line and reports the frame identifier
        /// through id. Target 0, the default, keeps the base block and leaves the number out of the
        /// names; each higher target moves the block by three identifiers.
        /// </summary>
        private static CanFullSignal[] GetTargetLines(int line, out int id, int targetNum = 0) {
            CanFullSignal[] signals = new CanFullSignal[4];

            id = targetNum == 0 ? DefaulAdasV2CanOutput.LinesTargetBaseIdentifier : DefaulAdasV2CanOutput.LinesTargetBaseIdentifier + ((targetNum - 1) * 3);
            id = id + (line - 1);
            // An empty suffix gives names such as Rangetg-L1, while target 2 gives Rangetg2-L1.
            string sTargetNo = targetNum == 0 ? string.Empty : targetNum.ToString();

            // All four fields are 16-bit, with Scale 0.01 and a range of 0 to 65535, at start bits
            // 8, 24, 40 and 56, the same layout as the subject point frames in Lines.
            signals[0] = new CanFullSignal { Name = string.Format("Rangetg{0}-L{1}", sTargetNo, line), Units = "m", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = string.Format("TTCtg{0}-L{1}", sTargetNo, line), Units = "s", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = string.Format("LatSpdtg{0}-L{1}", sTargetNo, line), Units = "km/h", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = string.Format("Angletg{0}-L{1}", sTargetNo, line), Units = "°", Identifier = id, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 65535.0, Minimum = 0.0, StartBit = 56, Length = 16 };

            return signals;
        }

        #region Remote VBox number to Subject VBox
        /// <summary>
        /// Gets the remote vbox target to subject.
        /// </summary>
        public static VBoxCanChannel[] RemoteVBoxTargetToSubject(int numberOfRemoteVboxTargets) {
            // Builds the one set of frames sent from a remote target, with unnumbered -tg names.
            // numberOfRemoteVboxTargets only decides which status fields in the last frame are
            // named.
            int baseID = DefaulAdasV2CanOutput.RemoteVBoxTargetToSubjectBaseIdentifier;
            List<VBoxCanChannel> cans = new List<VBoxCanChannel>();

            CanFullSignal[] signals = new CanFullSignal[3];
            // The two time fields use Scale 0.01, so a raw 150 reads as 1.5 s.
            signals[0] = new CanFullSignal { Name = "Range-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            signals[1] = new CanFullSignal { Name = "T2Csv-tg", Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[2] = new CanFullSignal { Name = "T2Ctg-tg", Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetRange), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetT2CSvTg), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetT2CTgTg)));

            signals = new CanFullSignal[2];
            // In frames 2 to 5 the longitudinal field is at start bit 56 and the lateral one at
            // 24, the reverse of the layout RemoteVBoxSubjectToTarget uses.
            signals[0] = new CanFullSignal { Name = "LngRsv-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            signals[1] = new CanFullSignal { Name = "LatRsv-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngRsv), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRsv)));

            signals[0] = new CanFullSignal { Name = "LongRref-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            signals[1] = new CanFullSignal { Name = "LatRref-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLongRref), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRref)));

            signals[0] = new CanFullSignal { Name = "LngRtg-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            signals[1] = new CanFullSignal { Name = "LatRtg-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngRtg), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRtg)));

            signals[0] = new CanFullSignal { Name = "Lngdiff-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 56, Length = 32 };
            signals[1] = new CanFullSignal { Name = "Latdiff-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 3.4E+38, Minimum = -3.4E+38, StartBit = 24, Length = 32 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngdiff), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatdiff)));

            // Frames 6 and 7 hold four 16-bit Short fields, each with Scale 0.01.
            signals = new CanFullSignal[4];
            signals[0] = new CanFullSignal { Name = "T2C2sv-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = "LngSsv-tg", Units = "m", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = "Accel-tg", Units = "m/s^2", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = "Spd-tg", Units = "km/h", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetT2C2SvTg), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLngSsvtg), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetAccel), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetSpeed)));

            signals[0] = new CanFullSignal { Name = "LatSsv-tg", Units = "km/h", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = "RelSpd-tg", Units = "km/h", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = "Angle-tg", Units = "°", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = "SepTim-tg", Units = "s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLatSsvtg), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetRelSpd), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetAngle), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetSepTim)));

            // In frame 8, LkTime keeps Scale 1.0 while the three yaw fields use 0.01.
            signals[0] = new CanFullSignal { Name = "LkTime-tg", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 8, Length = 16 };
            signals[1] = new CanFullSignal { Name = "Yawdif-tg", Units = "°", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 24, Length = 16 };
            signals[2] = new CanFullSignal { Name = "YawRat-tg", Units = "°/s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 40, Length = 16 };
            signals[3] = new CanFullSignal { Name = "YawRat-sv", Units = "°/s", Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Short, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0.0, Maximum = 32767.0, Minimum = -32768.0, StartBit = 56, Length = 16 };
            cans.Add(new VBoxCanChannel(baseID++, new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLkTime), new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetYawdif), new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetYawRatTg), new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetYawRatSv)));

            // The ninth frame, at 786, has eight one-byte fields. The description array has the
            // same length, so each slot pairs with the signal at the same index.
            signals = new CanFullSignal[8];
            VBoxCanInformation[] VBoxCanInformation = new VBoxCanInformation[signals.Length];

            signals[0] = new CanFullSignal { Name = "Status-sv", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 0x00, Length = 8 };
            VBoxCanInformation[0] = new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetStatusSv);
            signals[1] = new CanFullSignal { Name = "Status-tg1", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 8, Length = 8 };
            // The target-one status description is formatted with an empty argument rather than a
            // target number.
            VBoxCanInformation[1] = new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxTargetStatusTg, string.Empty));
            signals[2] = new CanFullSignal { Name = "TargetType-tg", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 16, Length = 8 };
            VBoxCanInformation[2] = new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetTargetType);
            signals[3] = new CanFullSignal { Name = "Pnttg-sv", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 24, Length = 8 };
            VBoxCanInformation[3] = new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetPnttg1sv);
            signals[4] = new CanFullSignal { Name = "Pntsv-tg", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 32, Length = 8 };
            VBoxCanInformation[4] = new VBoxCanInformation(signals[4].Name, (CanFullSignal)signals[4].Clone(), AdasCanOutput.RemoteVBoxTargetPntsvtg);

            // Target i's status goes in slot 5 + (i − 2) at start bit 40 + 8(i − 2): i = 2 gives
            // slot 5 at bit 40, and i = 3 gives slot 6 at bit 48. The eight-element arrays leave
            // room for this only while the allowed total is at most four.
            for (int i = 2; i <= VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed; i++) {
                // Any target number above numberOfRemoteVboxTargets is named Unused; with two
                // remote targets, slot 5 is Status-tg2 and slot 6 is Unused.
                signals[5 + (i - 2)] = new CanFullSignal { Name = numberOfRemoteVboxTargets >= i ? string.Format("Status-tg{0}", i) : "Unused", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = (byte)(40 + (8 * (i - 2))), Length = 8 };
                VBoxCanInformation[5 + (i - 2)] = new VBoxCanInformation(signals[5 + (i - 2)].Name, (CanFullSignal)signals[5 + (i - 2)].Clone(), numberOfRemoteVboxTargets >= i ? string.Format(AdasCanOutput.RemoteVBoxTargetStatusTg, i) : VBoxCan.Unused);
            }

            // The last byte, at start bit 56, is always unused. It is written after the loop, so
            // it replaces anything the loop may have put in slot 7.
            signals[7] = new CanFullSignal { Name = "Unused", Units = string.Empty, Identifier = baseID, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Int, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0.0, Maximum = 255.0, Minimum = 0.0, StartBit = 56, Length = 8 };

            VBoxCanInformation[7] = new VBoxCanInformation(signals[7].Name, (CanFullSignal)signals[7].Clone(), VBoxCan.Unused);

            // The result has nine channels, with identifiers 778 to 786.
            cans.Add(new VBoxCanChannel(baseID++, VBoxCanInformation));

            return cans.ToArray();
        }
        #endregion
    }
}
