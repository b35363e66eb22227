/*
 * Builds the default set of CAN output channels for ADAS static targets, where each frame is a
 * VBoxCanChannel holding its signals' CanFullSignal layouts and descriptions formatted from the
 * AdasCanOutput resources. StaticTargets checks both counts, then walks targets 1 to n, filling a
 * reused scratch array with each frame's signals. After filling the array it adds a channel whose
 * identifier comes from a running counter that increments after each frame, so frames get
 * consecutive identifiers starting at StaticTargetBaseIdentifier. Each target yields six frames,
 * and the first target adds a seventh carrying a status byte and three target-type bytes, so n
 * targets give 6n + 1 channels.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class to create a default can output configuration for adas v2.
    /// </summary>
    public static partial class DefaultAdasV2CanOutput
    {
        /// <summary>
        /// Gets list of VBoxCanChannels comprising of the default configuration for Adas V2.
        /// </summary>
        /// <param name="numberOfStaticTargets">The number of static targets.</param>
        /// <param name="numberOfVBoxTargets">The number of vBox targets.</param>
        /// <returns>VBoxCanChannels contianing the default can channels for VBOX and Static Target Objects for specified channel counts.</returns>
        public static VBoxCanChannel[] StaticTargets(int numberOfStaticTargets, int numberOfVBoxTargets)
        {
            // The static target count must be at least 1 and at most the settings limit. Zero or a
            // negative value throws here rather than producing an empty array.
            if (numberOfStaticTargets < 1 || numberOfStaticTargets > StaticTargetSettings.TotalNumberOfStaticTargetsAllowed)
            {
                throw new ArgumentOutOfRangeException("numberOfStaticTargets", string.Format("value must be between 1 and {0}", StaticTargetSettings.TotalNumberOfStaticTargetsAllowed));
            }

            // Only an upper bound is checked for the VBox count, and the value is overwritten with
            // 0 just below. So in the shown code it decides only whether the call throws, not how
            // many channels are built or how they are named.
            if (numberOfVBoxTargets > VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed)
            {
                throw new ArgumentOutOfRangeException("numberOfVBoxTargets", string.Format("value must be between 0 and {0}", VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed));
            }

            // Temporarily ignore supplied VBoxTargets until they are supported beyond the writing of the configuration file.
            numberOfVBoxTargets = 0;

            // Running identifier: every canChannels.Add below passes can1BaseIdentifier++, so a
            // frame takes the current value and the next frame gets one more. The signals of a
            // frame are created before that Add, so their Identifier matches the frame's. Example
            // with base B and two targets: target 1 uses B to B+5, the status frame B+6, and
            // target 2 uses B+7 to B+12.
            int can1BaseIdentifier = StaticTargetBaseIdentifier;

            // Collects channels in creation order. It becomes the returned array at the end, so
            // this order is the order callers see.
            var canChannels = new List<VBoxCanChannel>();

            // Scratch array for each frame's signals. It is replaced by a 2-slot and then a 4-slot
            // array inside the loop, so from the second target on, the first block writes three of
            // four slots. That is enough, since that block only reads sv[0] to sv[2].
            var sv = new CanFullSignal[3];

            // Targets are numbered from 1, and i plus the zeroed VBox offset is the suffix in
            // every per-target signal name and description. For example, target 3 gives "Range-"
            // followed by the prefix and "3".
            for (var i = 1; i <= numberOfStaticTargets; i++)
            {
                // Every signal built in this loop shares this MSB byte order, including the status
                // and target-type bytes.
                const Melmevo.DataSource.ByteOrder ByteOrder = Melmevo.DataSource.ByteOrder.MSB;

                #region Range and Time Stamps.

                // Frame 1 holds a 32-bit float range in metres followed by two 16-bit values in
                // seconds. Start bits step 24, 40, 56, each step equal to the length of the signal
                // that follows. The limits of ±3.4E+38 are about the single-precision float range.
                sv[0] = new CanFullSignal { Name = $"Range-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 24,
                                            Length = 32 };

                // Int16 with scale 0.01, so under the usual raw × scale + offset rule a raw 1234
                // reads as 12.34 s. The maximum and minimum given are the raw Int16 bounds, not
                // scaled values.
                sv[1] = new CanFullSignal { Name = $"T2Csv-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = BaseModulesResources.Seconds,
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 40,
                                            Length = 16 };

                // Same layout as the previous signal but at start bit 56, the last 16-bit slot of
                // the 8-byte frame.
                sv[2] = new CanFullSignal { Name = $"T2Ctg-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = BaseModulesResources.Seconds,
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 56,
                                            Length = 16 };

                // Each VBoxCanInformation takes the signal name, a clone of the signal, and a
                // description built from a resource format string with the prefix and target
                // number as arguments. The post-increment leaves the counter at the identifier of
                // the next frame.
                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetRangeTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetT2CSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[2].Name, (CanFullSignal)sv[2].Clone(), string.Format(AdasCanOutput.StaticTargetT2CTgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                #endregion Range and Time Stamps.

                #region Range to target point and Intersecting point.

                // Two slots for the four float-pair frames that follow. Each pair is rebuilt into
                // sv[0] and sv[1] before its Add.
                sv = new CanFullSignal[2];

                // Frame 2 holds two 32-bit floats in metres at start bits 24 and 56. Frames 2 to 5
                // of each target share this layout.
                sv[0] = new CanFullSignal { Name = $"LngRsv-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 24,
                                            Length = 32 };

                // Lateral partner of the previous signal in the same frame. Start bit 56 is 32
                // past the first, matching the float length.
                sv[1] = new CanFullSignal { Name = $"LatRsv-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 56,
                                            Length = 32 };

                // Adds frame 2. Both descriptions use the same prefix and target number as the
                // signal names.
                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngRSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRSvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                // Frame 3 reuses the two slots. Assigning new objects to them does not touch the
                // signals already passed to frame 2's channel.
                sv[0] = new CanFullSignal { Name = $"LongRref-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 24,
                                            Length = 32 };

                sv[1] = new CanFullSignal { Name = $"LatRref-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 56,
                                            Length = 32 };

                // Adds frame 3, each signal with its own resource description.
                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetLongRrefTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRrefTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                // Frame 4 uses the same two-float layout, with its identifier taken after frame
                // 3's Add incremented the counter.
                sv[0] = new CanFullSignal { Name = $"LngRtg-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 24,
                                            Length = 32 };

                sv[1] = new CanFullSignal { Name = $"LatRtg-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "m",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 56,
                                            Length = 32 };

                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngRtgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatRtgTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                // Frame 5: unlike the other float pairs, these two signals carry "minutes" as
                // units. The layout is otherwise identical.
                sv[0] = new CanFullSignal { Name = $"Lngdiff-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "minutes",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 24,
                                            Length = 32 };

                sv[1] = new CanFullSignal { Name = $"Latdiff-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "minutes",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Float,
                                            ByteOrder = ByteOrder,
                                            Scale = 1.0,
                                            Offset = 0.0,
                                            Maximum = 3.4E+38,
                                            Minimum = -3.4E+38,
                                            StartBit = 56,
                                            Length = 32 };

                // Last of the two-float frames. After this Add the counter holds the identifier
                // for the speed, angle and yaw frame.
                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetLngdiffTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetLatdiffTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                #endregion Range to target point and Intersecting point.

                #region Speed, Angle, Yawdif

                // Four slots, so frame 6 can hold four 16-bit signals and the status frame below
                // can reuse the same array for its four byte signals.
                sv = new CanFullSignal[4];

                // Frame 6 packs four Int16 values at start bits 8, 24, 40 and 56, each scaled by
                // 0.01. For example, a raw -500 in a speed signal reads as -5.00 km/h.
                sv[0] = new CanFullSignal { Name = $"LatSsv-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "km/h",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 8,
                                            Length = 16 };

                // Second 16-bit slot, at start bit 24, 16 bits after the first.
                sv[1] = new CanFullSignal { Name = $"LngSsv-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "km/h",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 24,
                                            Length = 16 };

                // Angle in degrees with the same 0.01 scaling, so a raw 9000 reads as 90.00°.
                sv[2] = new CanFullSignal { Name = $"Angle-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "°",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 40,
                                            Length = 16 };

                // Yaw difference in degrees per second, in the frame's last 16-bit slot.
                sv[3] = new CanFullSignal { Name = $"Yawdif-{StaticTargetSettings.ChannelNamePrefix}{i + numberOfVBoxTargets}",
                                            Units = "°/s",
                                            Identifier = can1BaseIdentifier,
                                            DataLengthCode = 8,
                                            IsExtended = false,
                                            DataFormat = Melmevo.DataSource.DataFormat.Int16,
                                            ByteOrder = ByteOrder,
                                            Scale = 0.01,
                                            Offset = 0.0,
                                            Maximum = short.MaxValue,
                                            Minimum = short.MinValue,
                                            StartBit = 56,
                                            Length = 16 };

                // Adds frame 6, the last per-target frame. Every target ends here, so each
                // contributes exactly six frames apart from the status frame.
                canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                   new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), string.Format(AdasCanOutput.StaticTargetLatSsvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetLngSsvTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[2].Name, (CanFullSignal)sv[2].Clone(), string.Format(AdasCanOutput.StaticTargetAngleTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false),
                                                   new VBoxCanInformation(sv[3].Name, (CanFullSignal)sv[3].Clone(), string.Format(AdasCanOutput.StaticTargetYawdifTg, StaticTargetSettings.ChannelNamePrefix, i + numberOfVBoxTargets), false)));

                // Status & Target Type
                if (i == 1)
                {
                    // Status frame, built only on the first pass, so it follows target 1's six
                    // frames and comes before target 2's. The status signal name carries no target
                    // number. It is a single byte at start bit 0 with range 0 to 255.
                    sv[0] = new CanFullSignal { Name = "Status-sv",
                                                Units = string.Empty,
                                                Identifier = can1BaseIdentifier,
                                                DataLengthCode = 8,
                                                IsExtended = false,
                                                DataFormat = Melmevo.DataSource.DataFormat.Byte,
                                                ByteOrder = ByteOrder,
                                                Scale = 1,
                                                Offset = 0,
                                                Maximum = 255,
                                                Minimum = 0,
                                                StartBit = 0,
                                                Length = 8 };

                    // Target-type bytes for targets 1, 2 and 3 sit at start bits 8, 16 and 24.
                    // Their names use fixed numbers rather than i, so all three are created even
                    // when only one target is requested.
                    sv[1] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "1",
                                                Units = string.Empty,
                                                Identifier = can1BaseIdentifier,
                                                DataLengthCode = 8,
                                                IsExtended = false,
                                                DataFormat = Melmevo.DataSource.DataFormat.Byte,
                                                ByteOrder = ByteOrder,
                                                Scale = 1,
                                                Offset = 0,
                                                Maximum = 255,
                                                Minimum = 0,
                                                StartBit = 8,
                                                Length = 8 };

                    sv[2] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "2",
                                                Units = string.Empty,
                                                Identifier = can1BaseIdentifier,
                                                DataLengthCode = 8,
                                                IsExtended = false,
                                                DataFormat = Melmevo.DataSource.DataFormat.Byte,
                                                ByteOrder = ByteOrder,
                                                Scale = 1,
                                                Offset = 0,
                                                Maximum = 255,
                                                Minimum = 0,
                                                StartBit = 16,
                                                Length = 8 };

                    sv[3] = new CanFullSignal { Name = "TargetType-" + StaticTargetSettings.ChannelNamePrefix + "3",
                                                Units = string.Empty,
                                                Identifier = can1BaseIdentifier,
                                                DataLengthCode = 8,
                                                IsExtended = false,
                                                DataFormat = Melmevo.DataSource.DataFormat.Byte,
                                                ByteOrder = ByteOrder,
                                                Scale = 1,
                                                Offset = 0,
                                                Maximum = 255,
                                                Minimum = 0,
                                                StartBit = 24,
                                                Length = 8 };

                    // The status description is used as it stands. Each target-type description is
                    // formatted with the prefix, the fixed number and a third argument. That
                    // argument is empty for target 1. For targets 2 and 3 it is built from the
                    // StaticTargetChannelOnlyPopluatesWhenXIsAdded resource with the second or
                    // third ordinal.
                    canChannels.Add(new VBoxCanChannel(can1BaseIdentifier++,
                                                       new VBoxCanInformation(sv[0].Name, (CanFullSignal)sv[0].Clone(), AdasCanOutput.StaticTargetStatusSv, false),
                                                       new VBoxCanInformation(sv[1].Name, (CanFullSignal)sv[1].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 1, string.Empty), false),
                                                       new VBoxCanInformation(sv[2].Name, (CanFullSignal)sv[2].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 2, string.Format(AdasCanOutput.StaticTargetChannelOnlyPopluatesWhenXIsAdded, AdasCanOutput.StaticTargetSecond)), false),
                                                                             new VBoxCanInformation(sv[3].Name, (CanFullSignal)sv[3].Clone(), string.Format(AdasCanOutput.StaticTargetTargetTypeTg, StaticTargetSettings.ChannelNamePrefix, 3, string.Format(AdasCanOutput.StaticTargetChannelOnlyPopluatesWhenXIsAdded, AdasCanOutput.StaticTargetThird)), false)));
                }

                #endregion Speed, Angle, Yawdif
            }

            // Channels come out in the order they were added: target by target, with the status
            // frame after the first target's six. So n targets give 6n + 1 entries; for example,
            // one target gives 7 and three give 19.
            return canChannels.ToArray();
        }
    }
}
