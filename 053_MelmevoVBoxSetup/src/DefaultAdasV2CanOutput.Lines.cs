/*
 * Lays out the CAN frames that carry ADAS line measurements for the subject vehicle and returns
 * them as an array of channels. Each line owns five consecutive standard identifiers starting at
 * LinesSubjectBaseIdentifier. Its reference points A, B and C are packed into those frames by
 * local factory functions whose identifier offsets and start bits depend on the point letter.
 * Whole frames are added directly as channels, while half frames go to AddExtraSignals along with
 * the shared channel list, so the order of additions matters. Remote target lines from
 * GetTargetLines are appended after all subject lines.
 */
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasV2CanOutput
    {
        public static VBoxCanChannel[] Lines(int lineCount, int subjectVehicleLineReferencePointCount, int remoteVboxTargetCount)
        {
            #region Description Helpers 
            // Each description fills a resource format string with the point letter and the line
            // number, so RangeDescription(2, 'B') formats LinesRange with 'B' and 2.
            string RangeDescription(int line, char lineRef) => string.Format(AdasCanOutput.LinesRange, lineRef, line);
            string AngleDescription(int line, char lineRef) => string.Format(AdasCanOutput.AngleSv, lineRef, line);
            string TtcDescription(int line, char lineRef) => string.Format(AdasCanOutput.LinesTtc, lineRef, line);
            string LatSpdDescription(int line, char lineRef) => string.Format(AdasCanOutput.LatSpdSv, lineRef, line);
            // Curvature text takes the numeric point index instead of a letter; the loop passes i,
            // so point A gives 0.
            string CurvatureDescription(int line, int referencePoint) => string.Format(AdasCanOutput.LinesCurvature, referencePoint, line);
            #endregion

            #region Signal Helpers
            // 32-bit IEEE float range. Its identifier offset is 0 for A, 1 for B and 3 for C. B
            // sits at start bit 56, the second half of the frame it shares with A's angle and
            // curvature, while A and C use start bit 24.
            CanFullSignal Range(int line, int identifier, char lineRef) => new CanFullSignal
            {
                Name = $"Range{lineRef}-L{line}",
                Units = "m",
                Identifier = identifier + (lineRef == 'B' ? 1 : (lineRef == 'C' ? 3 : 0)),
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.IEEE_float,
                ByteOrder = ByteOrder.BigEndian,
                Scale = 1,
                Offset = 0,
                Maximum = 3.4e38,
                Minimum = -3.4e38,
                StartBit = lineRef == 'B' ? (byte)56 : (byte)24,
                Length = 32
            };
            // 16-bit unsigned TTC at 0.01 s per bit, so a raw 250 reads 2.5 s. B's copy goes to
            // offset 2 at start bit 8, the first field of B's own frame, while A and C place it at
            // start bit 40.
            CanFullSignal Ttc(int line, int identifier, char lineRef) => new CanFullSignal
            {
                Name = $"TTC{lineRef}-L{line}",
                Units = BaseModulesResources.Seconds,
                Identifier = identifier + (lineRef == 'B' ? 2 : (lineRef == 'C' ? 3 : 0)),
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.Unsigned,
                ByteOrder = ByteOrder.BigEndian,
                Scale = 0.01,
                Offset = 0,
                Maximum = ushort.MaxValue,
                Minimum = ushort.MinValue,
                StartBit = lineRef == 'B' ? (byte)8 : (byte)40,
                Length = 16,
            };
            // Lateral speed uses the same identifiers as TTC and sits 16 bits after it: start bit
            // 56 for A and C, 24 for B.
            CanFullSignal LatSpd(int line, int identifier, char lineRef) => new CanFullSignal
            {
                Name = $"LatSpdsv{lineRef}-L{line}",
                Units = "km/h",
                Identifier = identifier + (lineRef == 'B' ? 2 : (lineRef == 'C' ? 3 : 0)),
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.Unsigned,
                ByteOrder = ByteOrder.BigEndian,
                Scale = 0.01,
                Offset = 0,
                Maximum = ushort.MaxValue,
                Minimum = ushort.MinValue,
                StartBit = lineRef == 'B' ? (byte)24 : (byte)56,
                Length = 16
            };
            // Angle identifiers are one higher than the range offsets, giving S+1 for A, S+2 for B
            // and S+4 for C.
            CanFullSignal Angle(int line, int identifier, char lineRef)
            {
                byte startBit = 8;
                if (lineRef == 'B')
                {
                    startBit = 40;
                }
                else if (lineRef == 'C' && line == 3)
                {
                    startBit = 40;
                }
                return new CanFullSignal
                {
                    Name = $"Anglesv{lineRef}-L{line}",
                    Units = "°",
                    Identifier = identifier + 1 + (lineRef == 'B' ? 1 : (lineRef == 'C' ? 3 : 0)),
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.BigEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = ushort.MaxValue,
                    Minimum = ushort.MinValue,
                    StartBit = startBit,
                    Length = 16
                };
            }
            // Signed 16-bit curvature at 0.0001 per bit, so a raw 50 reads 0.005 m-1. It shares
            // the angle's identifier and starts 16 bits after it.
            CanFullSignal Curvature(int line, int identifier, char lineRef)
            {
                byte startBit = 24;
                if (lineRef == 'B')
                {
                    startBit = 56;
                }
                else if (lineRef == 'C' && line == 3)
                {
                    startBit = 56;
                }
                return new CanFullSignal
                {
                    Name = $"CurvatureL{line}-{lineRef}",
                    Units = "m-1",
                    Identifier = identifier + 1 + (lineRef == 'B' ? 1 : (lineRef == 'C' ? 3 : 0)),
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.BigEndian,
                    Scale = 0.0001,
                    Offset = 0,
                    Maximum = ushort.MaxValue,
                    Minimum = ushort.MinValue,
                    StartBit = startBit,
                    Length = 16
                };
            }
            CanFullSignal Status(int identifier) => new CanFullSignal
            {
                Name = "Status-sv",
                Units = "",
                Identifier = identifier,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.Signed,
                ByteOrder = ByteOrder.BigEndian,
                Scale = 1,
                Offset = 0,
                Maximum = ushort.MaxValue,
                Minimum = ushort.MinValue,
                StartBit = 32,
                Length = 8
            };
            // Named placeholder that occupies the given start bit and length on a frame without
            // carrying a measurement.
            CanFullSignal Unused(int identifier, byte startBit, byte length) => new CanFullSignal
            {
                Name = "Unused",
                Units = "",
                Identifier = identifier,
                DataLengthCode = 8,
                IsExtended = false,
                DataFormat = DataFormat.Signed,
                ByteOrder = ByteOrder.BigEndian,
                Scale = 1,
                Offset = 0,
                Maximum = byte.MaxValue,
                Minimum = byte.MinValue,
                StartBit = startBit,
                Length = length
            };
            #endregion

            // The line count must lie between 1 and LineSettings.MaximumNumberOfLines, and the
            // point count between 1 and SubjectVehicleSettings.MaximumLinePointsAllowed.
            if (lineCount < 1 || lineCount > LineSettings.MaximumNumberOfLines)
            {
                throw new ArgumentOutOfRangeException(nameof(lineCount), $"value must be between 1 and {LineSettings.MaximumNumberOfLines}");
            }

            if (subjectVehicleLineReferencePointCount < 1 || subjectVehicleLineReferencePointCount > SubjectVehicleSettings.MaximumLinePointsAllowed)
            {
                throw new ArgumentOutOfRangeException(nameof(subjectVehicleLineReferencePointCount), $"value must be between 1 and {SubjectVehicleSettings.MaximumLinePointsAllowed}");
            }

            // Only the upper bound is checked here; a count of zero or less makes the target loop
            // at the end add nothing.
            if (remoteVboxTargetCount > VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed)
            {
                throw new ArgumentOutOfRangeException(nameof(remoteVboxTargetCount), $"value must be between 0 and {VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed}");
            }

            // Channels accumulate in order, and the switch below reads channels.Last(), so earlier
            // additions decide which frame it extends.
            List<VBoxCanChannel> channels = new List<VBoxCanChannel>();

            for (var line = 1; line <= lineCount; line++)
            {
                int startIdentifier = LinesSubjectBaseIdentifier + (line - 1) * 5;
                for (int i = 0; i < subjectVehicleLineReferencePointCount; i++)
                {
                    // Casting i + 65 yields the letters 'A', 'B' and 'C' for points 0, 1 and 2.
                    var lineReference = (char)(i + 65);
                    // A and C each fill two frames of their own. C's frames are offset by 3, so
                    // its range group lands on S+3 and its angle group on S+4.
                    if (i != 1)
                    {
                        // Each factory is called twice per signal: once to read the name and once
                        // for the instance that is cloned into the channel.
                        channels.Add(new VBoxCanChannel(startIdentifier + (i == 2 ? 3 : 0),
                            new VBoxCanInformation(Range(line, startIdentifier, lineReference).Name, (CanFullSignal)Range(line, startIdentifier, lineReference).Clone(), RangeDescription(line, lineReference), false),
                            new VBoxCanInformation(Ttc(line, startIdentifier, lineReference).Name, (CanFullSignal)Ttc(line, startIdentifier, lineReference).Clone(), TtcDescription(line, lineReference), false),
                            new VBoxCanInformation(LatSpd(line, startIdentifier, lineReference).Name, (CanFullSignal)LatSpd(line, startIdentifier, lineReference).Clone(), LatSpdDescription(line, lineReference), false)));
                        if (!(line == 3 && i != 0))
                        {
                            channels.Add(new VBoxCanChannel(startIdentifier + (i == 2 ? 4 : 1),
                                new VBoxCanInformation(Angle(line, startIdentifier, lineReference).Name, (CanFullSignal)Angle(line, startIdentifier, lineReference).Clone(), AngleDescription(line, lineReference), false),
                                new VBoxCanInformation(Curvature(line, startIdentifier, lineReference).Name, (CanFullSignal)Curvature(line, startIdentifier, lineReference).Clone(), CurvatureDescription(line, i), false)));
                        }
                    }
                    else
                    {
                        // B's range fills the second half of S+1 after A's angle and curvature, so
                        // this call must follow A's iteration.
                        AddExtraSignals(channels, new List<(CanFullSignal signal, string description)> { (Range(line, startIdentifier, lineReference), RangeDescription(line, lineReference)) });
                        // B's remaining four signals fill S+2 as a single frame.
                        channels.Add(new VBoxCanChannel(startIdentifier + 2,
                            new VBoxCanInformation(Ttc(line, startIdentifier, lineReference).Name, (CanFullSignal)Ttc(line, startIdentifier, lineReference).Clone(), TtcDescription(line, lineReference), false),
                            new VBoxCanInformation(LatSpd(line, startIdentifier, lineReference).Name, (CanFullSignal)LatSpd(line, startIdentifier, lineReference).Clone(), LatSpdDescription(line, lineReference), false),
                            new VBoxCanInformation(Angle(line, startIdentifier, lineReference).Name, (CanFullSignal)Angle(line, startIdentifier, lineReference).Clone(), AngleDescription(line, lineReference), false),
                            new VBoxCanInformation(Curvature(line, startIdentifier, lineReference).Name, (CanFullSignal)Curvature(line, startIdentifier, lineReference).Clone(), CurvatureDescription(line, i), false)));
                    }
                }

                // Fills the frames that the point loop left partly or wholly empty, depending on
                // how many points were used.
                switch (subjectVehicleLineReferencePointCount)
                {
                    // With one point, S+1 holds only A's angle and curvature, so its second half
                    // becomes an unused 32-bit field.
                    case 1:
                        AddExtraSignals(channels, new List<(CanFullSignal signal, string description)> { (Unused(startIdentifier + 1, 56, 32), VBoxCan.Unused) });
                        if (line == 1)
                        {
                            channels.Add(new VBoxCanChannel(startIdentifier + 4,
                                new VBoxCanInformation(Unused(startIdentifier + 4, 24, 32).Name, (CanFullSignal)Unused(startIdentifier + 4, 24, 32).Clone(), VBoxCan.Unused, false),
                                new VBoxCanInformation(Status(startIdentifier + 4).Name, (CanFullSignal)Status(startIdentifier + 4).Clone(), AdasCanOutput.LinesStatusSv, false),
                                new VBoxCanInformation(Unused(startIdentifier + 4, 56, 24).Name, (CanFullSignal)Unused(startIdentifier + 4, 56, 24).Clone(), VBoxCan.Unused, false)));
                        }

                        break;
                    case 2:
                        if (line == 1)
                        {
                            channels.Add(new VBoxCanChannel(startIdentifier + 4,
                                new VBoxCanInformation(Unused(startIdentifier + 4, 24, 32).Name, (CanFullSignal)Unused(startIdentifier + 4, 24, 32).Clone(), VBoxCan.Unused, false),
                                new VBoxCanInformation(Status(startIdentifier + 4).Name, (CanFullSignal)Status(startIdentifier + 4).Clone(), AdasCanOutput.LinesStatusSv, false),
                                new VBoxCanInformation(Unused(startIdentifier + 4, 56, 24).Name, (CanFullSignal)Unused(startIdentifier + 4, 56, 24).Clone(), VBoxCan.Unused, false)));
                        }

                        break;
                    case 3:
                        if (line == 1)
                        {
                            // With three points, the first half of start + 4 already holds point
                            // C's angle and curvature. The status and an unused 24-bit field
                            // therefore fill the second half of start + 4.
                            AddExtraSignals(channels, new List<(CanFullSignal signal, string description)>
                            {
                                (Status(startIdentifier + 4), AdasCanOutput.LinesStatusSv),
                                (Unused(startIdentifier + 4, 56, 24), VBoxCan.Unused),
                            });
                        }
                        else if (line == 2)
                        {
                            if (lineCount == 2)
                            {
                                AddExtraSignals(channels, new List<(CanFullSignal signal, string description)> { (Unused(channels.Last().Identifier, 56, 32), VBoxCan.Unused) });
                            }
                            else
                            {
                                AddExtraSignals(channels, new List<(CanFullSignal signal, string description)>
                                {
                                    ( Angle(3, startIdentifier, 'C'), AngleDescription(3, 'C') ),
                                    ( Curvature(3, startIdentifier, 'C'), CurvatureDescription(3, 3)),
                                });
                            }
                        }

                        break;
                }
            }

            // Target lines are numbered from 1, built after all subject lines, and receive
            // lineCount.
            for (var lineNumber = 1; lineNumber <= remoteVboxTargetCount; lineNumber++)
            {
                GetTargetLines(channels, lineCount, lineNumber);
            }

            return channels.ToArray();
        }

        /// <summary>
        /// Builds only the target-line channels, passing 0 as the line number to GetTargetLines.
        /// </summary>
        public static VBoxCanChannel[] LinesTargetMode(int lineCount, byte targetNumber)
        {
            List<VBoxCanChannel> channels = new List<VBoxCanChannel>();
            GetTargetLines(channels, lineCount, 0);
            return channels.ToArray();
        }

    }
}
