/*
 * Builds the default set of nine CAN output messages that carry remote-target data, and returns
 * them as VBoxCanChannel objects in identifier order. One static method lays out every message by
 * hand. For each message it fills an array of CanFullSignal layouts (name, units, start bit,
 * width, format and scaling), wraps a Clone of each in a VBoxCanInformation with a resource
 * description, and adds a VBoxCanChannel for the group. The only state carried between messages is
 * a running identifier that starts from a base value kept elsewhere in the partial class and moves
 * on once per message. The caller's target count affects only the ninth message, where per-target
 * status slots are either named or marked unused.
 */
#region Includes

using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;

#endregion

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasV2CanOutput
    {
        #region Static Methods

        /// <summary>
        /// Returns nine channels whose identifiers run from RemoteVBoxTargetToSubjectBaseIdentifier
        /// up to that value plus eight. numberOfRemoteVboxTargets is read only while building
        /// message 9. A count of zero, one or any negative number leaves every optional per-target
        /// status slot there as Unused.
        /// </summary>
        public static VBoxCanChannel[] RemoteVBoxTargetToSubject(int numberOfRemoteVboxTargets)
        {
            #region Housekeeping

            // Running identifier shared by all nine messages. Each message's signals are stamped
            // with its current value, and the post-increment when the channel is added then moves
            // it on. So the first message uses the base value and the ninth uses base + 8.
            int identifier = RemoteVBoxTargetToSubjectBaseIdentifier;

            // Collects the channels in build order. The returned array keeps that order, which is
            // also ascending identifier order because the identifier only ever increases.
            var messagesData = new List<VBoxCanChannel>();

            #endregion

            #region Message 1

            // First message: one Float32 signal (32 bits) and two Int16 signals (16 bits each), 64
            // bits in total, which fills the eight bytes declared by DataLengthCode. Every signal
            // in this method uses a standard (IsExtended false) identifier, big-endian byte order
            // and a zero offset.
            var signals = new[]
                          {
                              new CanFullSignal
                              {
                                  // Float32 signals use Scale 1 and Offset 0, so under the usual
                                  // physical = raw × Scale + Offset rule the decoded value is the
                                  // raw float itself. The ±3.4e38 limits sit at the edge of the
                                  // single-precision range. The Int16 signals below use Scale
                                  // 0.01: a raw 1234 reads as 12.34 s, and the full 16-bit raw
                                  // range corresponds to -327.68 to 327.67 in physical units.
                                  Name = "Range-tg",
                                  Units = "m",
                                  Identifier = identifier,
                                  DataLengthCode = 8,
                                  IsExtended = false,
                                  DataFormat = DataFormat.Float32,
                                  ByteOrder = ByteOrder.BigEndian,
                                  Scale = 1,
                                  Offset = 0,
                                  Maximum = 3.4e38,
                                  Minimum = -3.4e38,
                                  StartBit = 24,
                                  Length = 32
                              },
                              new CanFullSignal
                              {
                                  Name = "T2Csv-tg",
                                  Units = BaseModulesResources.Seconds,
                                  Identifier = identifier,
                                  DataLengthCode = 8,
                                  IsExtended = false,
                                  DataFormat = DataFormat.Int16,
                                  ByteOrder = ByteOrder.BigEndian,
                                  Scale = 0.01,
                                  Offset = 0,
                                  Maximum = 32767,
                                  Minimum = -32768,
                                  StartBit = 40,
                                  Length = 16
                              },
                              new CanFullSignal
                              {
                                  Name = "T2Ctg-tg",
                                  Units = BaseModulesResources.Seconds,
                                  Identifier = identifier,
                                  DataLengthCode = 8,
                                  IsExtended = false,
                                  DataFormat = DataFormat.Int16,
                                  ByteOrder = ByteOrder.BigEndian,
                                  Scale = 0.01,
                                  Offset = 0,
                                  Maximum = 32767,
                                  Minimum = -32768,
                                  StartBit = 56,
                                  Length = 16
                              }
                          };
            // Pairs each signal with its display name, a Clone of the signal cast back to
            // CanFullSignal, and a description string from the AdasCanOutput resources. This array
            // is matched to signals by index, so reordering one array without the other would
            // attach descriptions to the wrong signal.
            var fields = new[]
                         {
                             new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetRange, false),
                             new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetT2CSvTg, false),
                             new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetT2CTgTg, false)
                         };

            // The channel takes the same identifier the signals above were stamped with, and the
            // post-increment then prepares the next message's identifier. Adding the channel
            // before incrementing is what keeps a channel's identifier equal to its signals'
            // Identifier.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 2

            // Second message: two Float32 metre values of 32 bits each, at start bits 56 and 24,
            // together filling the 8-byte frame. The first entry in the array has the higher start
            // bit. Messages 3, 4 and 5 repeat this exact two-float layout, changing only names and
            // descriptions.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Because signals is reassigned rather than mutated, this new array
                              // replaces message 1's signals, while message 1's channel holds only
                              // the clones taken earlier.
                              Name = "LngRsv-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 56,
                              Length = 32
                          },
                          new CanFullSignal
                          {
                              Name = "LatRsv-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 24,
                              Length = 32
                          }
                      };
            // Entry 0 (LngRsv-tg) and entry 1 (LatRsv-tg) receive their resource descriptions by
            // array index, following the pattern of message 1.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngRsv, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRsv, false)
                     };

            // Second channel, at base + 1.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 3

            // Third message: same layout as message 2, with two Float32 metre signals at start
            // bits 56 and 24 and Scale 1.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Its Identifier is now base + 2, because the previous channel's
                              // post-increment has already run.
                              Name = "LongRref-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 56,
                              Length = 32
                          },
                          new CanFullSignal
                          {
                              Name = "LatRref-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 24,
                              Length = 32
                          }
                      };
            // Descriptions are matched to LongRref-tg and LatRref-tg by index, as in the earlier
            // messages.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLongRref, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRref, false)
                     };

            // Third channel, at base + 2.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 4

            // Fourth message: again two Float32 metre signals at start bits 56 and 24, filling 64
            // bits.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Identifier here is base + 3, taken from the running counter.
                              Name = "LngRtg-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 56,
                              Length = 32
                          },
                          new CanFullSignal
                          {
                              Name = "LatRtg-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 24,
                              Length = 32
                          }
                      };
            // Index 0 pairs with the LngRtg-tg description and index 1 with LatRtg-tg.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngRtg, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatRtg, false)
                     };

            // Fourth channel, at base + 3.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 5

            // Fifth message, the last of the two-Float32 layouts: start bits 56 and 24, metres,
            // Scale 1.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Identifier here is base + 4.
                              Name = "Lngdiff-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 56,
                              Length = 32
                          },
                          new CanFullSignal
                          {
                              Name = "Latdiff-tg",
                              Units = "m",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Float32,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 3.4e38,
                              Minimum = -3.4e38,
                              StartBit = 24,
                              Length = 32
                          }
                      };
            // Signals and descriptions are paired by index, as in the messages above.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLngdiff, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLatdiff, false)
                     };

            // Fifth channel, at base + 4.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 6

            // Sixth message switches to four Int16 signals of 16 bits each, at start bits 8, 24,
            // 40 and 56, which again total 64 bits. All four use Scale 0.01. For example, a raw
            // 5000 in Spd-tg reads as 50.00 km/h, and a raw -250 in Accel-tg reads as -2.50 m/s^2.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Uses the resource Seconds unit, like the time signals in message
                              // 1. The other three signals in this message use literal unit
                              // strings.
                              Name = "T2C2sv-tg",
                              Units = BaseModulesResources.Seconds,
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 8,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "LngSsv-tg",
                              Units = "km/h",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 24,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "Accel-tg",
                              Units = "m/s^2",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 40,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "Spd-tg",
                              Units = "km/h",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 56,
                              Length = 16
                          }
                      };
            // Four descriptions, paired with signals 0 to 3 by index. The resource for slot 3
            // (Spd-tg) is RemoteVBoxTargetSpeed.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetT2C2SvTg, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetLngSsvtg, false),
                         new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetAccel, false),
                         new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetSpeed, false)
                     };

            // Sixth channel, at base + 5.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 7

            // Seventh message keeps the four-Int16 layout: start bits 8, 24, 40 and 56, Scale 0.01
            // and Offset 0. For example, a raw Angle-tg of -4500 reads as -45.00°, and a raw
            // SepTim-tg of 150 reads as 1.50 s.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // First 16-bit slot at start bit 8, matching the first slot of
                              // message 6.
                              Name = "LatSsv-tg",
                              Units = "km/h",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 8,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "RelSpd-tg",
                              Units = "km/h",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 24,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "Angle-tg",
                              Units = "°",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 40,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "SepTim-tg",
                              Units = BaseModulesResources.Seconds,
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 56,
                              Length = 16
                          }
                      };
            // Descriptions are paired with LatSsv-tg, RelSpd-tg, Angle-tg and SepTim-tg by index.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLatSsvtg, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetRelSpd, false),
                         new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetAngle, false),
                         new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetSepTim, false)
                     };

            // Seventh channel, at base + 6.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 8

            // Eighth message: four 16-bit signals at start bits 8, 24, 40 and 56. LkTime-tg
            // differs from the rest: it is DataFormat Unsigned with Scale 1 and empty units, so
            // its raw count passes through unscaled. The other three are Int16 with Scale 0.01, in
            // ° or °/s.
            signals = new[]
                      {
                          new CanFullSignal
                          {
                              // Empty Units string, so no unit text is attached to this signal's
                              // definition.
                              Name = "LkTime-tg",
                              Units = "",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Unsigned,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 1,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 8,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "Yawdif-tg",
                              Units = "°",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 24,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "YawRat-tg",
                              Units = "°/s",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 40,
                              Length = 16
                          },
                          new CanFullSignal
                          {
                              Name = "YawRat-sv",
                              Units = "°/s",
                              Identifier = identifier,
                              DataLengthCode = 8,
                              IsExtended = false,
                              DataFormat = DataFormat.Int16,
                              ByteOrder = ByteOrder.BigEndian,
                              Scale = 0.01,
                              Offset = 0,
                              Maximum = 32767,
                              Minimum = -32768,
                              StartBit = 56,
                              Length = 16
                          }
                      };
            // Slot 3 carries YawRat-sv with the RemoteVBoxTargetYawRatSv description. The other
            // three slots use tg descriptions.
            fields = new[]
                     {
                         new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetLkTime, false),
                         new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), AdasCanOutput.RemoteVBoxTargetYawdif, false),
                         new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetYawRatTg, false),
                         new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetYawRatSv, false)
                     };

            // Eighth channel, at base + 7.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            #region Message 9

            // Ninth message is built one slot at a time instead of with an initializer, because
            // part of it depends on numberOfRemoteVboxTargets. It holds eight unsigned 8-bit
            // fields, each with Scale 1 and range 0–255. Slot k sits at start bit 8 × k (0, 8, …,
            // 56), so the eight slots fill the 64-bit frame.
            signals = new CanFullSignal[8];
            // fields is sized from signals so the two arrays stay index-aligned. Every slot from 0
            // to 7 must be assigned before the channel is built; otherwise that entry of the
            // fields array would still be null.
            fields = new VBoxCanInformation[signals.Length];

            // Slot 0, start bit 0.
            signals[0] = new CanFullSignal
                         {
                             Name = "Status-sv",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 0,
                             Length = 8
                         };
            // Each field is created right after its signal, so the clone reflects the finished
            // initializer.
            fields[0] = new VBoxCanInformation(signals[0].Name, (CanFullSignal)signals[0].Clone(), AdasCanOutput.RemoteVBoxTargetStatusSv, false);

            signals[1] = new CanFullSignal
                         {
                             Name = "Status-tg1",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 8,
                             Length = 8
                         };
            // Status-tg1 uses the same RemoteVBoxTargetStatusTg format template as the per-target
            // slots in the loop. It is formatted with an empty argument rather than a number,
            // whereas targets 2 and above get their target number. This slot is always present,
            // whatever the target count.
            fields[1] = new VBoxCanInformation(signals[1].Name, (CanFullSignal)signals[1].Clone(), string.Format(AdasCanOutput.RemoteVBoxTargetStatusTg, ""), false);

            // Slot 2, start bit 16.
            signals[2] = new CanFullSignal
                         {
                             Name = "TargetType-tg",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 16,
                             Length = 8
                         };
            fields[2] = new VBoxCanInformation(signals[2].Name, (CanFullSignal)signals[2].Clone(), AdasCanOutput.RemoteVBoxTargetTargetType, false);

            // Slot 3, start bit 24.
            signals[3] = new CanFullSignal
                         {
                             Name = "Pnttg-sv",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 24,
                             Length = 8
                         };
            fields[3] = new VBoxCanInformation(signals[3].Name, (CanFullSignal)signals[3].Clone(), AdasCanOutput.RemoteVBoxTargetPnttg1sv, false);

            // Slot 4, start bit 32, the last fixed slot before the per-target ones.
            signals[4] = new CanFullSignal
                         {
                             Name = "Pntsv-tg",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 32,
                             Length = 8
                         };
            fields[4] = new VBoxCanInformation(signals[4].Name, (CanFullSignal)signals[4].Clone(), AdasCanOutput.RemoteVBoxTargetPntsvtg, false);

            // Fills the status slots for targets 2 and upward. Target i goes into slot 5 + (i − 2)
            // at start bit 40 + 8 × (i − 2): target 2 lands in slot 5 at bit 40, and target 3 in
            // slot 6 at bit 48. Since signals has eight entries, the loop depends on
            // TotalNumberOfVboxTargetsAllowed keeping that index at 7 or below.
            for (int i = 2; i <= VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed; i++)
            {
                // Maps the target number to its slot: i = 2 gives 5, i = 3 gives 6.
                int index = 5 + (i - 2);

                // A slot is named Status-tg{i} only when the caller asked for at least i targets;
                // otherwise it is named "Unused". For example, with numberOfRemoteVboxTargets = 2,
                // slot 5 becomes Status-tg2 and slot 6 becomes Unused. The start bit expression is
                // cast to byte, which holds here because 40 + 8 × (i − 2) stays small for the
                // slots this array can hold.
                signals[index] = new CanFullSignal
                                 {
                                     Name = numberOfRemoteVboxTargets >= i ? $"Status-tg{i}" : "Unused",
                                     Units = "",
                                     Identifier = identifier,
                                     DataLengthCode = 8,
                                     IsExtended = false,
                                     DataFormat = DataFormat.Unsigned,
                                     ByteOrder = ByteOrder.BigEndian,
                                     Scale = 1,
                                     Offset = 0,
                                     Maximum = 255,
                                     Minimum = 0,
                                     StartBit = (byte)(40 + 8 * (i - 2)),
                                     Length = 8
                                 };
                // The description follows the same test as the name: the status template formatted
                // with i, or VBoxCan.Unused. This keeps a slot's name and description in
                // agreement.
                fields[index] = new VBoxCanInformation(signals[index].Name, (CanFullSignal)signals[index].Clone(), numberOfRemoteVboxTargets >= i ? string.Format(AdasCanOutput.RemoteVBoxTargetStatusTg, i) : VBoxCan.Unused, false);
            }

            // The final byte, at start bit 56, is always Unused regardless of the target count.
            // Because it is assigned after the loop, it also replaces anything the loop may have
            // written to slot 7.
            signals[7] = new CanFullSignal
                         {
                             Name = "Unused",
                             Units = "",
                             Identifier = identifier,
                             DataLengthCode = 8,
                             IsExtended = false,
                             DataFormat = DataFormat.Unsigned,
                             ByteOrder = ByteOrder.BigEndian,
                             Scale = 1,
                             Offset = 0,
                             Maximum = 255,
                             Minimum = 0,
                             StartBit = 56,
                             Length = 8
                         };
            // The VBoxCan.Unused description matches the "Unused" name, as in the loop's unused
            // slots.
            fields[7] = new VBoxCanInformation(signals[7].Name, (CanFullSignal)signals[7].Clone(), VBoxCan.Unused, false);

            // Ninth and final channel, at base + 8. The post-increment leaves identifier at base +
            // 9, which is never read afterwards.
            messagesData.Add(new VBoxCanChannel(identifier++, fields));

            #endregion

            // Returns the nine channels as an array, ordered by ascending identifier from the base
            // value.
            return messagesData.ToArray();
        }

        #endregion
    }
}
