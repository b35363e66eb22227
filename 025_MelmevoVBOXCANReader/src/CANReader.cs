/*
 * Decodes framed text messages from a CAN-to-USB adapter into DataSample objects. NewMessage is
 * called by the base class once per message. It takes a three-character hex identifier, drops one
 * more character and parses the rest as hex bytes. It then records the identifier and offers the
 * bytes first to the built-in decoder and then to the signal list given at construction. The
 * built-in decoder writes fields and named channels into one shared current sample. A 301 message
 * emits the previous sample through NewVBOXData when it is marked as IMU data and starts a fresh
 * one, so every other identifier adds to the sample the latest 301 opened.
 */
using Melmevo.Comms.Serial;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOX.CANReader
{
    public class CANReader : CANReaderBase
    {
        /// <summary>
        /// Signal definitions consulted for identifiers the built-in switch does not handle. It
        /// stays null with the one-argument constructor, and then only built-in identifiers produce
        /// data.
        /// </summary>
        private readonly List<CanFullSignal> _signalsFromDBC;

        public CANReader(CANUSBDevice device) : base(device)
        {
        }
        /// <summary>
        /// Keeps the caller's list reference, so later changes to that list are seen by the
        /// fallback lookup.
        /// </summary>
        public CANReader(CANUSBDevice device, List<CanFullSignal> expectedSignals) : base(device)
        {
            _signalsFromDBC = expectedSignals;
        }

        /// <summary>
        /// Every identifier whose payload parsed as hex, kept as the three characters received, so
        /// '30A' and '30a' would be distinct entries.
        /// </summary>
        public HashSet<string> UniqueCANIdsReceived { get; private set; } = new HashSet<string>();

        /// <summary>
        /// Raised with the finished DataSample as the sender when a 301 message closes it.
        /// </summary>
        public event EventHandler<EventArgs> NewVBOXData;
        /// <summary>
        /// Sample being filled by the built-in decoder and replaced on each 301. Only the 301
        /// branch emits it, and only when its VBoxType is IMUDataAvailable.
        /// </summary>
        private DataSample _currentSample = new DataSample();
        private char[] msgdelim = new char[] { '\r', 't' };

        internal override void NewMessage(string dataStr)
        {
            string identifier = null;
            try
            {
                // Take does not throw on short input: a two-character message gives a
                // two-character identifier that no case matches.
                identifier = new string(dataStr.Take(3).ToArray());
                // Skipping four characters drops the identifier and the character after it. For
                // example, '3018' followed by sixteen hex digits leaves those sixteen digits,
                // which become eight payload bytes.
                dataStr = new string(dataStr.Skip(4).ToArray());
            }
            catch (Exception)
            {
                // A message that cannot be split is dropped without output.
                return;
            }

            try
            {
                // Throws on a non-hex digit or an odd digit count. The empty catch below then
                // drops the message, and the identifier is not recorded.
                var rawData = StringToByteArray(dataStr);
                if (!UniqueCANIdsReceived.Contains(identifier))
                    UniqueCANIdsReceived.Add(identifier);
                // The console line is written only when neither the built-in switch nor any
                // supplied signal definition knows the identifier.
                if (!HandleMessage(identifier, rawData, _signalsFromDBC))
                    Console.WriteLine("No signal definition for ID:" + identifier);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries the built-in decoder first, so a supplied definition for an identifier the switch
        /// already handles is never used. Otherwise, each definition whose numeric identifier
        /// equals the hex value of the text identifier adds one channel, marked as sent over
        /// serial, to the current sample.
        /// </summary>
        private bool HandleMessage(string identifier, byte[] data, List<CanFullSignal> signalsFromDBC)
        {
            if (HandleMessage(identifier, data))
                return true;

            // The identifier is read as hex: '30A' becomes 778 and '600' becomes 1536.
            var matchingSignals = signalsFromDBC.Where(s => s.Identifier == Convert.ToInt32(identifier, 16));

            if (matchingSignals.Count() == 0)
                return false;

            // Each matching definition adds its own channel, so several signals packed under one
            // identifier all appear. Each value comes from ExtractValue on the whole payload.
            foreach (var signal in matchingSignals)
            {
                _currentSample.CANData.Channels.Add(new CanChannel
                {
                    Name = signal.Name,
                    Units = signal.Units,
                    Value = signal.ExtractValue(data),
                    IsBeingSentOverSerial = true
                });
            }
            return true;
        }

        /// <summary>
        /// Decodes the known identifiers into the current sample and returns false only for an
        /// unknown one. Matching is on the exact text, so lowercase hex such as '30a' falls to
        /// default. Any exception, such as an index past a short payload, is swallowed and still
        /// returns true, keeping whatever was written before the throw.
        /// </summary>
        internal bool HandleMessage(string identifier, byte[] data)
        {
            try
            {
                switch (identifier)
                {
                    case "301":
                        // The previous sample is emitted before being replaced, and only if a 301
                        // marked it as IMU data.
                        if (_currentSample.VBoxType == VBoxType.IMUDataAvailable)
                            OutputSample(_currentSample);
                        // The new sample is made before any payload byte is read, so even a short
                        // 301 payload starts a new sample.
                        _currentSample = new DataSample
                        {
                            VBoxType = VBoxType.IMUDataAvailable
                        };
                        var priority = data[0];
                        var speed = (double)BitConverter.ToInt32(data.Reverse().Take(4).ToArray(), 0) / 100000;
                        // UTC time is the unsigned 24-bit big-endian value in bytes 1 to 3, in
                        // hundredths of a second: 01 86 A0 is 100000, giving 1000.00 s.
                        _currentSample.UtcTime = new TimeSeconds((double)GetUIntFromMotorola(data, 1, 3) / 100);
                        _currentSample.Satellites = data[0];
                        // Latitude is the signed 32-bit value in bytes 4 to 7 divided by 100000:
                        // 00 98 96 80 is 10000000, giving 100 minutes.
                        _currentSample.LatitudeYMinutes = (LatitudeMinutes)((double)GetIntFromMotorola(data, 4, 4) / 100000);
                        break;
                    case "302":
                        // Longitude is the signed 32-bit value in bytes 0 to 3, divided by 100000
                        // with its sign inverted, so a raw 10000000 becomes -100 minutes.
                        _currentSample.LongitudeXMinutes = (LongitudeMinutes)((double)-GetIntFromMotorola(data, 0, 4) / 100000);
                        // Speed is bytes 4 and 5 unsigned in hundredths, passed through
                        // GpsUnitsConverter with Kmh as the source unit.
                        _currentSample.SpeedKilometresPerHour =
                            (SpeedKilometresPerHour)GpsUnitsConverter
                            .SpeedUserUnitsToKmh((float)GetUIntFromMotorola(data, 4, 2) / 100f, SpeedUnit.Kmh);
                        // Heading is bytes 6 and 7 unsigned in hundredths: 8C A0 is 36000, giving
                        // 360.00.
                        _currentSample.Heading = (float)GetUIntFromMotorola(data, 6, 2) / 100f;
                        break;
                    case "303":
                        double height;
                        // Height is a 24-bit two's-complement value, a length GetIntFromMotorola
                        // does not accept, so the sign is applied by hand below.
                        var heightFromData = GetUIntFromMotorola(data, 0, 3);
                        // With the top bit of byte 0 set, the value is negative and 2^24 is
                        // subtracted: FF FF 9C is 16777116, so height is -(16777216 - 16777116) /
                        // 100 = -1.00 m.
                        if ((data[0] & 0x80) == 0x80)
                            height = -(double)(16777216 - heightFromData) / 100;
                        else
                            height = (double)heightFromData / 100;
                        _currentSample.HeightMetres = (DistanceMetres)height;
                        // Vertical velocity is bytes 3 and 4 signed in hundredths, converted with
                        // Knots as the source unit.
                        _currentSample.VerticalVelocityKilometresPerHour =
                            (SpeedKilometresPerHour)GpsUnitsConverter
                            .SpeedUserUnitsToKmh((double)GetIntFromMotorola(data, 3, 2) / 100, SpeedUnit.Knots);
                        break;
                    case "304":
                        // Distance is bytes 0 to 3 signed, scaled by 0.0000078125 (1/128000): a
                        // raw 128000 gives 1.0 m.
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Trigger_Distance",
                            Units = "m",
                            Value = GetIntFromMotorola(data, 0, 4) * 0.0000078125
                        });
                        // Both accelerations are signed 16-bit in hundredths of g: FF 9C is -100,
                        // giving -1.00 g.
                        _currentSample.LongitudinalAccelerationG = (AccelerationG)((double)GetIntFromMotorola(data, 4, 2) / 100);
                        _currentSample.LateralAccelerationG = (AccelerationG)((double)GetIntFromMotorola(data, 6, 2) / 100); ;
                        break;
                    case "305":
                        // Only bytes 4 to 7 are read for this identifier. The time is unsigned
                        // hundredths of a second.
                        _currentSample.TriggerEventTimeSeconds = (TimeSeconds)((double)GetUIntFromMotorola(data, 4, 2) / 100);
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Trigger_Speed",
                            Units = "km/h",
                            Value = GpsUnitsConverter
                            .SpeedUserUnitsToKmh((double)GetUIntFromMotorola(data, 6, 2) / 100, SpeedUnit.Kmh)
                        });
                        break;
                    // All four 306 values are in hundredths. Speed quality and true heading are
                    // unsigned; slip and pitch angles are signed.
                    case "306":
                        _currentSample.SpeedQualityKilometersPerHour = (SpeedKilometresPerHour)((double)GetUIntFromMotorola(data, 0, 2) / 100);
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "True_Heading",
                            Units = "°",
                            Value = (double)GetUIntFromMotorola(data, 2, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle",
                            Units = "°",
                            Value = (double)GetIntFromMotorola(data, 4, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Pitch_Angle",
                            Units = "°",
                            Value = (double)GetIntFromMotorola(data, 6, 2) / 100
                        });
                        break;
                    // The 307 channels are added out of byte order: lateral velocity comes from
                    // bytes 0-1, yaw rate from 2-3, roll angle from 4-5 and longitudinal velocity
                    // from 6-7, all signed hundredths.
                    case "307":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Yaw_Rate",
                            Units = "°/s",
                            Value = (double)GetIntFromMotorola(data, 2, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Roll_Angle",
                            Units = "°",
                            Value = (double)GetIntFromMotorola(data, 4, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Lateral_Velocity",
                            Units = "km/h",
                            Value = (double)GetIntFromMotorola(data, 0, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Longitudinal_Velocity",
                            Units = "km/h",
                            Value = (double)GetIntFromMotorola(data, 6, 2) / 100
                        });
                        break;
                    case "308":
                        double latitude48;
                        // Latitude is a 48-bit two's-complement value in bytes 0 to 5, in units of
                        // 1e-7: 00 00 05 F5 E1 00 is 100000000, giving 10.0.
                        var latitude48FromData = GetUIntFromMotorola(data, 0, 6);
                        // With the top bit set, 2^48 (281474976710656) is subtracted, so six FF
                        // bytes give -1 and a channel value of -0.0000001.
                        if ((data[0] & 0x80) == 0x80)
                            latitude48 = -(double)(281474976710656 - latitude48FromData);
                        else
                            latitude48 = latitude48FromData;
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Position_Latitude_48bit",
                            Units = "",
                            Value = latitude48 / 10000000
                        });
                        // Byte 6 is the position quality. Byte 7 is cast to SolutionType, and any
                        // byte value is stored in the enum as it is.
                        _currentSample.PositionQuality = data[6];
                        _currentSample.SolutionType = (SolutionType)data[7];
                        break;
                    case "309":
                        double longitude48;
                        // Same 48-bit sign handling as 308; unlike the 302 longitude, no sign
                        // inversion is applied.
                        var longitude48FromData = GetUIntFromMotorola(data, 0, 6);
                        if ((data[0] & 0x80) == 0x80)
                            longitude48 = -(double)(281474976710656 - longitude48FromData);
                        else
                            longitude48 = longitude48FromData;
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Position_Longitude_48bit",
                            Units = "",
                            Value = longitude48 / 10000000
                        });

                        // Bytes 6 and 7 are unsigned hundredths, passed through the converter with
                        // Kmh as the source unit.
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Speed_Robot_Nav",
                            Units = "km/h",
                            Value = GpsUnitsConverter
                                .SpeedUserUnitsToKmh((double)GetUIntFromMotorola(data, 6, 2) / 100, SpeedUnit.Kmh)
                        });
                        break;
                    // Four wheel slip angles, each signed 16-bit in hundredths of a degree, read
                    // from bytes 0, 2, 4 and 6 in turn.
                    case "313":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle_Front_Left",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 0, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle_Front_Right",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 2, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle_Rear_Left",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 4, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle_Rear_Right",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 6, 2) / 100
                        });
                        break;
                    // Bytes 0-1 are signed hundredths, byte 2 is a plain unsigned count and bytes
                    // 6-7 are signed hundredths. Bytes 3 to 5 are not read.
                    case "314":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Slip_Angle_COG",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 0, 2) / 100
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Sats_Robot_Nav",
                            Units = "",
                            Value = (double)GetUIntFromMotorola(data, 2, 1)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "RobotHead_Robot_Nav",
                            Units = "Degrees",
                            Value = (double)GetIntFromMotorola(data, 6, 2) / 100
                        });
                        break;
                    case "322":
                        var mobileOneMsg = (double)GetUIntFromMotorola(data, 0, 4) / 1000;
                        var mobileOneMmsg = (double)GetUIntFromMotorola(data, 4, 4) / 1000;
                        break;
                    case "324":

                        ;
                        var duTime = data[4] + "." + data[5] + "." +
                                     BitConverter.ToUInt16(data.Skip(6).Take(2).Reverse().ToArray(), 0);
                        break;

                    // Both 30A values are raw signed 32-bit integers with no scaling.
                    case "30A":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Range-tg1",
                            Units = "m",
                            Value = GetIntFromMotorola(data, 0, 4)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "RelSpd-tg1",
                            Units = "km/h",
                            Value = GetIntFromMotorola(data, 4, 4)
                        });
                        break;
                    // From here on, most payloads hold two 32-bit IEEE floats.
                    // GetFloatFromMotorola reads them big-endian, so 3F 80 00 00 gives 1.0.
                    case "30B":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LngRsv-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LatRsv-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "30C":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LngSsv-tg1",
                            Units = "km/h",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LatSsv-tg1",
                            Units = "km/h",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "30D":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Angle-tg1",
                            Units = "Degrees",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        // Byte 4 is skipped; the lock time is the unsigned 24-bit value in bytes 5
                        // to 7, unscaled.
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LkTime-sv",
                            Units = "",
                            Value = GetUIntFromMotorola(data, 5, 3)
                        });
                        break;
                    case "30E":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LatRtg-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LngRtg-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "30F":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "T2Csv-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "status-sv",
                            Units = "m",
                            Value = GetIntFromMotorola(data, 4, 1)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Yawdif-tg1",
                            Units = "m",
                            Value = ((double)GetIntFromMotorola(data, 6, 2) / 100)
                        });
                        break;
                    case "310":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Spd-sv",
                            Units = "km/h",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "T2C2sv-tg1",
                            Units = "s",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "311":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LatRref-tg1",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Accel-tg1",
                            Units = "g",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "312":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "SepTim-tg1",
                            Units = "s",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "T2Ctg-tg1",
                            Units = "s",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "315":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LatDif-sv",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "LngDif-sv",
                            Units = "m",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "316":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "YawRat-sv",
                            Units = "Deg/s",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        // These two are raw signed 16-bit counts with no scaling, unlike the float
                        // before them.
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Pntsv-tg1",
                            Units = "s",
                            Value = GetIntFromMotorola(data, 4, 2)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Pnttg-sv",
                            Units = "s",
                            Value = GetIntFromMotorola(data, 6, 2)
                        });
                        break;
                    // Both distances are unsigned 32-bit with the same 1/128000 scale as 304: a
                    // raw 256000 gives 2.0 m.
                    case "318":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Distance_from_trigger",
                            Units = "m",
                            Value = GetUIntFromMotorola(data, 0, 4) * 0.0000078125
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Distance_StartSpeedToEndSpeed",
                            Units = "m",
                            Value = GetUIntFromMotorola(data, 4, 4) * 0.0000078125
                        });
                        break;
                    // 31D and the 600-603 messages are decoded as big-endian floats with no
                    // scaling; 603 uses only the first four bytes.
                    case "31D":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Wheel speed 1",
                            Units = "",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Wheel speed 2",
                            Units = "",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "600":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "YAW rate",
                            Units = "Degrees/s",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "X acceleration",
                            Units = "g",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "601":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Y Acceleration",
                            Units = "g",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "IMU_Temp",
                            Units = "˚C",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "602":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Pitch rate",
                            Units = "Degrees/s",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Roll rate",
                            Units = "Degrees/s",
                            Value = GetFloatFromMotorola(data, 4)
                        });
                        break;
                    case "603":
                        _currentSample.CANData.Channels.Add(new CanChannel
                        {
                            Name = "Z Acceleration",
                            Units = "Degrees/s",
                            Value = GetFloatFromMotorola(data, 0)
                        });
                        break;
                    // These identifiers are accepted without adding anything, so they are neither
                    // logged as unknown nor looked up in the supplied definitions.
                    case "323":
                    case "329":
                    case "32A":
                    case "32B":
                        break;

                    // Returning false lets the caller fall back to the supplied definitions.
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
            }

            // Reached by every recognised identifier, including one whose decoding threw.
            return true;
        }

        /// <summary>
        /// Raises NewVBOXData with the sample as sender when a handler is attached.
        /// </summary>
        private void OutputSample(DataSample currentSample)
        {
            if (NewVBOXData != null)
                NewVBOXData.Invoke(currentSample, EventArgs.Empty);
        }
    }
}
