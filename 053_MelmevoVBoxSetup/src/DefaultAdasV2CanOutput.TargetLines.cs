/*
 * Builds the CAN channel list for one ADAS target's line signals (range, time to target, lateral
 * speed and angle for up to three lines) and appends it to a caller-supplied list. Local functions
 * work out each signal's identifier and start bit from a shared base identifier. The loop adds the
 * signals line by line, and later lines put some signals into channels created by earlier lines
 * through AddExtraSignals. A closing step pads bits with unused signals and, for a numbered
 * target, places a status byte on base+3.
 */
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Default V2 ADAS CAN signals that are sent for VBox devices that are able to over CAN.
    /// </summary>
    public static partial class DefaultAdasV2CanOutput
    {
        /// <summary>
        /// Appends to result rather than returning a list; lineCount is meant to be 1 to 3, and
        /// targetNum 0 means the unnumbered target.
        /// </summary>
        private static void GetTargetLines(List<VBoxCanChannel> result, int lineCount, int targetNum = 0)
        {
            // Placeholder signal for bits that carry no real value on a message; its Maximum stays
            // 255 whatever length is passed.
            CanFullSignal Unused(int id, byte startBit, byte length) => new CanFullSignal
            {
                Name = "Unused",
                Units = "",
                Identifier = id,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = Melmevo.DataSource.DataFormat.Unsigned,
                ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                Scale = 1,
                Offset = 0,
                Maximum = 255,
                Minimum = 0,
                StartBit = startBit,
                Length = length,
            };

            // Zero or negative lineCount returns before anything is added, so no padding or status
            // is produced either.
            if (lineCount < 1)
            {
                return;
            }

            // Each numbered target takes a block of four consecutive identifiers: targetNum 2
            // starts at LinesTargetBaseIdentifier + 4, while both 0 and 1 start at the base
            // itself.
            var baseId = targetNum == 0
                ? LinesTargetBaseIdentifier
                : LinesTargetBaseIdentifier + (targetNum - 1) * 4;

            // Status name carries the target number as is, so target 0 gives "Status-tg0".
            string StatusDescription() => $"Status-tg{targetNum}";

            // Description strings come from resource format strings filled with the target number
            // (empty for target 0) and the line number.
            string RangeDescription(int line) =>
                $"{string.Format(AdasCanOutput.LinesRangeTarget, targetNum == 0 ? "" : $"{targetNum}", line)}";

            string TtcDescription(int line) =>
                $"{string.Format(AdasCanOutput.LinesTimeToTarget, targetNum == 0 ? "" : $"{targetNum}", line)}";

            string LatSpdDescription(int line) =>
                $"{string.Format(AdasCanOutput.LinesTargetLatSpeed, targetNum == 0 ? "" : $"{targetNum}", line)}";

            string AngleDescription(int line) =>
                $"{string.Format(AdasCanOutput.LinesTargetAngle, targetNum == 0 ? "" : $"{targetNum}", line)}";

            CanFullSignal Range(int line)
            {
                var id = baseId + line -1;
                var startBit = (byte)(line == 1 ? 24 : 56);
                return new CanFullSignal
                {
                    Name = $"Rangetg{(targetNum == 0 ? "" : $"{targetNum}")}-L{line}",
                    Units = "m",
                    Identifier = id,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = Melmevo.DataSource.DataFormat.SinglePrecisionFloatingPoint,
                    ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                    Scale = 1d,
                    Offset = 0,
                    Maximum = 3.4e+38,
                    Minimum = -3.4e+38,
                    StartBit = startBit,
                    Length = 32,
                };
            }

            CanFullSignal Ttc(int line)
            {
                // Line 1 TTC is at bit 40 of the base message, line 2 at bit 24 of base+1, line 3
                // at bit 8 of base+3.
                var id = baseId;
                var startBit = (byte)40;
                if (line == 2)
                {
                    startBit = (byte)24;
                    id += 1;
                }
                else if (line == 3)
                {
                    startBit = (byte)8;
                    id += 3;
                }
                return new CanFullSignal
                {
                    Name = $"TTCtg{(targetNum == 0 ? "" : $"{targetNum}")}-L{line}",
                    Units = BaseModulesResources.Seconds,
                    Identifier = id,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = Melmevo.DataSource.DataFormat.ScaledUns16,
                    ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 65535,
                    Minimum = 0,
                    StartBit = startBit,
                    Length = 16
                };
            }
            CanFullSignal LatSpd(int line)
            {
                // Line 1 lateral speed fills bits 56-71 of the base message; line 2 starts at bit
                // 8 of base+2 and line 3 at bit 24 of base+3.
                var id = baseId;
                var startBit = (byte)56;
                if (line == 2)
                {
                    startBit = 8;
                    id += 2;
                }
                else if (line == 3)
                {
                    startBit = 24;
                    id += 3;
                }
                return new CanFullSignal
                {
                    Name = $"LatSpdtg{(targetNum == 0 ? "" : $"{targetNum}")}-L{line}",
                    Units = "km/h",
                    Identifier = id,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = Melmevo.DataSource.DataFormat.ScaledUns16,
                    ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 65535,
                    Minimum = 0,
                    StartBit = startBit,
                    Length = 16
                };
            }

            CanFullSignal Angle(int line)
            {
                var id = baseId + line;
                var startBit = (byte)8;
                if (line == 2)
                {
                    startBit = 24;
                }
                else if (line == 3)
                {
                    startBit = 40;
                }

                return new CanFullSignal
                {
                    Name = $"Angletg{(targetNum == 0 ? "" : $"{targetNum}")}-L{line}",
                    Units = "°",
                    Identifier = id,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = Melmevo.DataSource.DataFormat.ScaledUns16,
                    ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 65535,
                    Minimum = 0,
                    StartBit = startBit,
                    Length = 16
                };
            }

            // Status is always on base+3 as one byte at the start bit the caller chooses, which is
            // 48 in every use below.
            CanFullSignal Status(byte startBit) => new CanFullSignal
            {
                Name = StatusDescription(),
                Units = "",
                Identifier = baseId + 3,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = Melmevo.DataSource.DataFormat.Unsigned,
                ByteOrder = Melmevo.DataSource.ByteOrder.LittleEndian,
                Scale = 1d,
                Offset = 0,
                Maximum = 65535,
                Minimum = 0,
                StartBit = startBit,
                Length = 8,
            };

            for (var i = 1; i <= lineCount; i++)
            {
                switch (i)
                {
                    case 1:
                        // Each local function builds a new signal on every call, so Range(i) here
                        // yields the name from one instance and the clone from another; only the
                        // clone is stored.
                        result.Add(new VBoxCanChannel(baseId,
                            new VBoxCanInformation(Range(i).Name, (CanFullSignal) Range(i).Clone(), RangeDescription(i)),
                            new VBoxCanInformation(Ttc(i).Name, (CanFullSignal) Ttc(i).Clone(), TtcDescription(i)),
                            new VBoxCanInformation(LatSpd(i).Name, (CanFullSignal) LatSpd(i).Clone(), LatSpdDescription(i))
                        ));
                        result.Add(new VBoxCanChannel(baseId + 1,
                            new VBoxCanInformation(Angle(i).Name, (CanFullSignal) Angle(i).Clone(), AngleDescription(i))
                            ));
                        break;
                    case 2:
                        AddExtraSignals(result, new List<(CanFullSignal, string)>
                        {
                            (Ttc(i), TtcDescription(i)),
                            (Range(i), RangeDescription(i)),
                        });

                        result.Add(new VBoxCanChannel(
                            baseId + 2,
                            new VBoxCanInformation(LatSpd(i).Name, (CanFullSignal) LatSpd(i).Clone(), LatSpdDescription(i)),
                            new VBoxCanInformation(Angle(i).Name ,(CanFullSignal) Angle(i).Clone(), AngleDescription(i))
                        ));
                        break;
                    case 3:
                        AddExtraSignals(result, new List<(CanFullSignal, string)>
                        {
                            (Range(i), RangeDescription(i)),
                        });
                        result.Add(
                            new VBoxCanChannel(
                                baseId + 3,
                                new VBoxCanInformation(Ttc(i).Name, (CanFullSignal) Ttc(i).Clone(), TtcDescription(i)),
                                new VBoxCanInformation(LatSpd(i).Name, (CanFullSignal) LatSpd(i).Clone(), LatSpdDescription(i)),
                                new VBoxCanInformation(Angle(i).Name, (CanFullSignal) Angle(i).Clone(),AngleDescription(i))
                            )
                        );
                        break;
                }
            }
            // For target 0 the padding goes on base+lineCount from bit 56 with length
            // 64-16*lineCount: one line gives base+1 with 48 bits, three lines give base+3 with 16
            // bits.
            if (targetNum == 0)
            {
                AddExtraSignals(result, new List<(CanFullSignal, string)>
                {
                    (Unused(baseId + lineCount, 56, (byte)(64 - 16 * lineCount)), VBoxCan.Unused),
                });
            }
            else
            {
                // With fewer than three lines no channel exists yet on base+3, so the status
                // message is built here as a new channel.
                if (lineCount != 3)
                {
                    // The last channel added is base+1 for one line and base+2 for two lines, and
                    // it is padded from bit 56 with 48 or 32 bits respectively.
                    AddExtraSignals(result, new List<(CanFullSignal, string)>
                    {
                    (Unused(result.Last().Identifier, 56, (byte)(lineCount == 1 ? 48 : 32)),
                        VBoxCan.Unused),
                });
                    // status 
                    result.Add(
                        new VBoxCanChannel(
                            Status(32).Identifier,
                            new VBoxCanInformation(VBoxCan.Unused, Unused(Status(32).Identifier, 40, 48), ""),
                            new VBoxCanInformation(Status(48).Name, Status(48).Clone() as CanFullSignal, StatusDescription()),
                            new VBoxCanInformation(VBoxCan.Unused, Unused(Status(32).Identifier, 56, 8), "")
                        ));
                }
                else
                {
                    // With three lines base+3 already exists from the loop, so the status byte and
                    // a trailing 8-bit unused field are added to it instead.
                    AddExtraSignals(result,  new List<(CanFullSignal, string)>
                    {
                        (Status(48), StatusDescription()),
                        (Unused(baseId + lineCount, 56, 8), VBoxCan.Unused),
                    });
                }
            }
        }
    }
}
