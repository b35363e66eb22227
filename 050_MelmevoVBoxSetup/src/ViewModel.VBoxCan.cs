/*
 * Builds the CAN output description of the unit from the settings in _model.eeprom the first time
 * it is read, and exposes the unit's version parsed from the same EEPROM data. The VBoxCan getter
 * reads the bus orientation and picks a payload layout for each frame from the dual-antenna, ADAS
 * and robot-mode flags. It then passes identifiers, enabled flags, baud-rate registers and
 * termination options to one VBoxCan constructor. Afterwards it replaces the 0x304 layout and
 * wires change handlers on every output and on the bus object. The result stays cached in vBoxCan
 * until the setter replaces it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.BrowserApi;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Debug;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.BluetoothModem;
using Melmevo.Utilities.Win.Mvvm;
using Melmevo.VBox.Validation;
using Melmevo.WPF.Utilities;
using VBox3iExpansionIO;
using Melmevo.Validation;
using CanText = Melmevo.VBox.Setup.Properties.VBoxCan;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, 
        ISupportsPitchRollCalibration,
        IRobotSetup,
        IVBoxApi,
        IKalmanFilter,
        IAdasV2,
        IAdas,
        ICanPassThrough,
        IRealTimeClock,
        IOutputConfigure,
        IFrontPanel,
        IBluetooth,
        IGetRevisions,
        IExternalBattery,
        IDebugMode,
        IElevationMask,
        ICurrentUniversalLeapSeconds,
        ICanHubV2,
        ICanHub,
        IVehicleDataBase,
        ISupportsReadOnlyModules,
        IDualAntenna,
        ISupportsInternalA2DCalibration,
        ICanBusUsage,
        IRobotBlend,
        IChannelInfo_tWheelSpeedInput,
        IWheelSpeedInput
    {
        /// <summary>
        /// Lazily built view of the CAN bus configuration; every value comes from the current
        /// EEPROM image, so a changed image is only reflected after vBoxCan is cleared or replaced
        /// through the setter.
        /// </summary>
        public override VBoxCan VBoxCan
        {
            // Builds the object only while the backing field is null and returns the cached
            // instance otherwise, so the frame layouts below are chosen from the flags as they
            // stood at first read.
            get
            {
                // Setting VBoxCan to null through the setter makes the next read run this whole
                // construction again.
                if (vBoxCan == null)
                {
                    // The stored orientation is converted to int and then narrowed to a byte so it
                    // can be tested against CanBusConfiguration.
                    byte orientation = (byte)(int)_model.eeprom.CanBusSettings.Orientation;
                    // An orientation value that is not a defined CanBusConfiguration member falls
                    // back to the enum's default (zero) value instead of producing an undefined
                    // enum.
                    CanBusConfiguration configuration = Enum.IsDefined(typeof(CanBusConfiguration), orientation)
                        ? (CanBusConfiguration)orientation
                        : default(CanBusConfiguration);

                    // Defaults start with 0x301 to 0x306 even though only 0x306 is added to
                    // outputChannels; frames 0x301 to 0x305 go to the constructor as separate
                    // identifier and enabled pairs.
                    var defaultOutputs = new List<VBoxCanChannel>
                    {
                        DefaultVboxCanOutput.Default0x301,
                        DefaultVboxCanOutput.Default0x302,
                        DefaultVboxCanOutput.Default0x303,
                        DefaultVboxCanOutput.Default0x304,
                        DefaultVboxCanOutput.Default0x305,
                        DefaultVboxCanOutput.Default0x306
                    };
                    // Collects frame 0x306 and every later frame in the order they are added; each
                    // later block appends its default right after it, so both lists grow in the
                    // same frame order.
                    var outputChannels = new List<StandardCanOutputChannel>();

                    // 0x306
                    ChannelNameAndLength[] channels0x306;
                    // A single-antenna unit gets this layout whatever IsVBox3iAdas says: 16 bits
                    // of velocity quality and 48 unused bits, which gives a 64-bit (8-byte)
                    // payload.
                    if (!IsDualAntenna.Value)
                    {
                        // 16 + 48 = 64 bits, the full eight data bytes of a classic CAN frame.
                        channels0x306 = new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, CanText.Speed_Quality),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 48, CanText.Unused)
                        };
                    }
                    else if (IsVBox3iAdas)
                    {
                        // Dual antenna on an ADAS unit adds true heading but leaves the last 32
                        // bits unused instead of slip and pitch angle: 16 + 16 + 32 = 64 bits.
                        channels0x306 = new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, CanText.Speed_Quality),
                            new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading, 16, CanText.True_Heading),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, CanText.Unused)
                        };
                    }
                    else
                    {
                        // Dual antenna on a non-ADAS unit fills the frame with four 16-bit
                        // signals, for example velocity quality, heading, slip angle and pitch
                        // angle giving 4 × 16 = 64 bits.
                        channels0x306 = new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, CanText.Speed_Quality),
                            new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading, 16, CanText.True_Heading),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, CanText.Slip_Angle),
                            new ChannelNameAndLength(CanChannelDisplayNames.PitchAngle, 16, CanText.Pitch_Angle)
                        };
                    }
                    // The literal 0x306u is the frame's default identifier, while the identifier
                    // and enabled flag actually used come from the EEPROM slot; frames 0x306 to
                    // 0x32B all use Motorola byte order.
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x306u,
                        _model.eeprom.CanId306.IdIncludingXtd, _model.eeprom.CanId306.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, channels0x306, Melmevo.DataSource.ByteOrder.Motorola));

                    // 0x307
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x307u,
                        _model.eeprom.CanId307.IdIncludingXtd, _model.eeprom.CanId307.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.LateralVelocityKnots, 16, CanText.Lateral_Velocity_Knots),
                            IsVBox3iAdas
                                ? new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused)
                                : new ChannelNameAndLength(CanChannelDisplayNames.YawRate, 16, CanText.Yaw_Rate),
                            IsVBox3iAdas
                                ? new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused)
                                : new ChannelNameAndLength(CanChannelDisplayNames.RollAngle, 16, CanText.Roll_Angle),
                            new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalVelocityKnots, 16, CanText.Longitudinal_Velocity_Knots)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // The 0x307 layout keeps its size on ADAS units by putting 16-bit unused slots
                    // in place of yaw rate and roll angle, so the payload is still 4 × 16 = 64
                    // bits.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x307);

                    // RobotConfig.Mode equal to 1 selects the Elririx layouts for 0x308 and 0x309
                    // and their matching defaults; any other mode value selects the latitude and
                    // longitude layouts.
                    bool isElririxMode = (float)_model.eeprom.RobotConfig.Mode == 1f;

                    // 0x308
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x308u,
                        _model.eeprom.CanId308.IdIncludingXtd, _model.eeprom.CanId308.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput,
                        isElririxMode
                            ? new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, CanText.XPosition),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, CanText.PositionQuality),
                                new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, CanText.SolutionType)
                            }
                            : new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Latitude_48Bit, 48, CanText.Position_latitude_48bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, CanText.PositionQuality),
                                new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, CanText.SolutionType)
                            }, Melmevo.DataSource.ByteOrder.Motorola));
                    // The default must match the layout picked above: Elririx mode uses 32 + 16 +
                    // 8 + 8 bits and the other mode uses 48 + 8 + 8, both 64 bits.
                    defaultOutputs.Add(isElririxMode ? DefaultVboxCanOutput.Default0x308_fw2_5_ElririxMode : DefaultVboxCanOutput.Default0x308_fw2_5);

                    // 0x309
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x309u,
                        _model.eeprom.CanId309.IdIncludingXtd, _model.eeprom.CanId309.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput,
                        isElririxMode
                            ? new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, CanText.YPosition),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, CanText.Robot_Nav_Speed_Knots)
                            }
                            : new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Longitude_48Bit, 48, CanText.Position_longitude_48bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, CanText.Robot_Nav_Speed_Knots)
                            }, Melmevo.DataSource.ByteOrder.Motorola));
                    // Elririx mode splits 0x309 as 32 + 16 + 16 bits for Y position, an unused gap
                    // and speed; otherwise it is a 48-bit longitude plus 16-bit speed.
                    defaultOutputs.Add(isElririxMode ? DefaultVboxCanOutput.Default0x309_ElririxMode : DefaultVboxCanOutput.Default0x309);

                    // 0x313 (dual antenna slip angles)
                    bool hasSlipAngles = IsDualAntenna.Value && !IsVBox3iAdas;
                    // Frame 0x313 and its default exist only for dual antenna units that are not
                    // ADAS. This brings outputChannels to 20 entries instead of 19 and
                    // defaultOutputs to 25 instead of 24.
                    if (hasSlipAngles)
                    {
                        // Four 16-bit wheel-position slip angles, 64 bits in total.
                        outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x313u,
                            _model.eeprom.CanId313.IdIncludingXtd, _model.eeprom.CanId313.Enabled,
                            IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FL, 16, CanText.Slip_Angle_Front_Left),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FR, 16, CanText.Slip_Angle_Front_Right),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RL, 16, CanText.Slip_Angle_Rear_Left),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RR, 16, CanText.Slip_Angle_Rear_Right)
                            }, Melmevo.DataSource.ByteOrder.Motorola));
                        // Adding this default inside the same branch keeps the default list free
                        // of 0x313 whenever the frame itself is left out.
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x313);
                    }

                    // 0x314
                    var channels0x314 = new List<ChannelNameAndLength>
                    {
                        hasSlipAngles
                            ? new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_CoG, 16, CanText.Slip_Angle_COG)
                            : new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused),
                        new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSatellites, 8, CanText.Robot_Nav_Satellites),
                        new ChannelNameAndLength(CanChannelDisplayNames.GpsTime, 24, CanText.Time_since_midnight_GPS_NotDelayed),
                        new ChannelNameAndLength("RobotHead_Robot_Nav", 16, CanText.RobotHeading)
                    };
                    // The first 16 bits of 0x314 carry centre-of-gravity slip angle only when
                    // hasSlipAngles is true and are unused otherwise; 16 + 8 + 24 + 16 = 64 bits
                    // either way.
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x314u,
                        _model.eeprom.CanId314.IdIncludingXtd, _model.eeprom.CanId314.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, channels0x314.ToArray(), Melmevo.DataSource.ByteOrder.Motorola));
                    // Default for 0x314 is added whatever the first slot holds, since the frame is
                    // always present.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x314);

                    // 0x322
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x322u,
                        _model.eeprom.CanId322.IdIncludingXtd, _model.eeprom.CanId322.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part1, 32, CanText.TriggerTimePart1),
                            new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part2, 32, CanText.TriggerTimePart2)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // Trigger time is split across two 32-bit parts that fill the whole 64-bit
                    // payload.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x322);

                    // 0x323
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x323u,
                        _model.eeprom.CanId323.IdIncludingXtd, _model.eeprom.CanId323.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.HeadingKalmanFilter, 16, CanText.HeadingImu),
                            new ChannelNameAndLength(CanChannelDisplayNames.RollKalmanFilter, 16, CanText.RollImu),
                            new ChannelNameAndLength(CanChannelDisplayNames.PitchKalmanFilter, 16, CanText.PitchImu),
                            new ChannelNameAndLength("Status KF", 16, CanText.Kalman_Filter_Status)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // 0x323 carries three 16-bit filter angles plus a 16-bit status channel named
                    // by the string literal "Status KF".
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x323);

                    // 0x324
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x324u,
                        _model.eeprom.CanId324.IdIncludingXtd, _model.eeprom.CanId324.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Dant_Mode, 8, CanText.Dant_Mode),
                            new ChannelNameAndLength(CanChannelDisplayNames.MP_Type_Number, 8, CanText.MP_Type_Number),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionMajor, 8, CanText.FirmwareVersionMajor),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionMinor, 8, CanText.FirmwareVersionMinor),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionBuild, 16, CanText.FirmwareVersionBuild)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // 0x324 packs 8 + 8 + 16 + 8 + 8 + 16 = 64 bits, with the firmware major,
                    // minor and build numbers in the last 32 bits.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x324);

                    // 0x329
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x329u,
                        _model.eeprom.CanId329.IdIncludingXtd, _model.eeprom.CanId329.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, CanText.XPositionNotDelayedWhenAdasIsEnabled),
                            new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, CanText.YPositionNotDelayedWhenAdasIsEnabled)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // 0x329 reuses the XPosition and YPosition display names from the Elririx
                    // 0x308 and 0x309 layouts but gives them their own description texts.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x329);

                    // 0x32A
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x32Au,
                        _model.eeprom.CanId32A.IdIncludingXtd, _model.eeprom.CanId32A.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeadingElririx, 16, CanText.RobotNavHeadingElririx),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeed, 16, CanText.RobotNavSpeedKmh),
                            new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, CanText.PositionQuality8Bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, CanText.SolutionType8Bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // 0x32A sums to 16 + 16 + 8 + 8 + 16 = 64 bits with an unused tail.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x32A);

                    // 0x32B
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x32Bu,
                        _model.eeprom.CanId32B.IdIncludingXtd, _model.eeprom.CanId32B.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.GPSDayH, 8, CanText.GPSDayH),
                            new ChannelNameAndLength(CanChannelDisplayNames.GPSDayL, 8, CanText.GPSDayL),
                            new ChannelNameAndLength(CanChannelDisplayNames.DiffAge, 8, CanText.DiffAge),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 4, CanText.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.SerialNumber, 20, CanText.SerialNumber),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 6, CanText.Unused),
                            new ChannelNameAndLength("VT", 2, CanText.VBoxType),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 8, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Motorola));
                    // 0x32B packs eight fields of 8, 8, 8, 4, 20, 6, 2 and 8 bits, which still add
                    // up to exactly 64 bits.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x32B);

                    // 0x66
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x66u,
                        _model.eeprom.CanId371.IdIncludingXtd, _model.eeprom.CanId371.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.StahleVelocityKmh, 32, CanText.StahleVelocity_Kmh),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // From 0x66 through 0xAF the frames read EEPROM slots CanId371 to CanId378 in
                    // turn (0x66 uses CanId371, 0x6B uses CanId372 and so on) and use Intel byte
                    // order instead of Motorola.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x66);

                    // 0x6B
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x6Bu,
                        _model.eeprom.CanId372.IdIncludingXtd, _model.eeprom.CanId372.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuRollRate, 16, CanText.ImuRollRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuPitchRate, 16, CanText.ImuPitchRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuYawRate, 16, CanText.ImuYawRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Three 16-bit IMU rates plus 16 unused bits.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x6B);

                    // 0x75
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x75u,
                        _model.eeprom.CanId373.IdIncludingXtd, _model.eeprom.CanId373.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelG, 16, CanText.LongAccStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelG, 16, CanText.LatAccStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuZAccel, 16, CanText.ImuZAccel),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Two 16-bit acceleration channels and a 16-bit Z acceleration, padded to 64
                    // bits with an unused slot.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x75);

                    // 0x83
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x83u,
                        _model.eeprom.CanId374.IdIncludingXtd, _model.eeprom.CanId374.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.InverseRadiusPath, 16, CanText.InverseRadiusPath),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, CanText.SlipAngleStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Inverse path radius and slip angle use 32 bits; the remaining 32 bits stay
                    // unused.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x83);

                    // 0x95
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x95u,
                        _model.eeprom.CanId375.IdIncludingXtd, _model.eeprom.CanId375.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.RollImu, 16, CanText.RollImuStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.PitchImu, 16, CanText.PitchImuStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotHeadingStahle, 16, CanText.RobotHeadingStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.Heading, 16, CanText.HeadingStahle)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Four 16-bit angle and heading signals fill the 64-bit payload.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x95);

                    // 0x9C
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x9Cu,
                        _model.eeprom.CanId376.IdIncludingXtd, _model.eeprom.CanId376.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 32, CanText.Time_since_midnight_UTC),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // A 32-bit UTC time followed by 32 unused bits.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x9C);

                    // 0x9F
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0x9Fu,
                        _model.eeprom.CanId377.IdIncludingXtd, _model.eeprom.CanId377.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.LatitudeStahle, 32, CanText.LatitudeStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.LongitudeStahle, 32, CanText.LongitudeStahle)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Latitude and longitude each take 32 bits here, unlike the 48-bit forms used
                    // in 0x308 and 0x309.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x9F);

                    // 0xAF
                    outputChannels.Add(new StandardCanOutputChannel(UnitType, Version, 0xAFu,
                        _model.eeprom.CanId378.IdIncludingXtd, _model.eeprom.CanId378.Enabled,
                        IsVciCanUseEnabled, CanBusType.VBoxOutput, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.XVelocityCarFrame, 16, CanText.XVelocityCarFrame),
                            new ChannelNameAndLength(CanChannelDisplayNames.YVelocityCarFrame, 16, CanText.YVelocityCarFrame),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, CanText.Unused)
                        }, Melmevo.DataSource.ByteOrder.Intel));
                    // Last frame added, so 0xAF ends both outputChannels and defaultOutputs.
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0xAF);

                    // Assigns the backing field before the steps below run, so anything they
                    // trigger that reads VBoxCan gets this instance instead of starting a second
                    // build.
                    vBoxCan = new VBoxCan(
                        this,
                        base.CheckLogEnabledStatus,
                        IsVciCanUseEnabled,
                        CanChipType.Internal,
                        66d,
                        _model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                        _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1,
                        NumberOfSamples.One,
                        new[] { CanTermination.Enabled, CanTermination.Disabled },
                        _model.eeprom.CanBusSettings.OldTerminationFormat,
                        (int)_model.eeprom.CanBusSettings.StablilisedOutput != 0,
                        configuration,
                        1284,
                        true,
                        _model.eeprom.CanId301.IdIncludingXtd, _model.eeprom.CanId301.Enabled,
                        _model.eeprom.CanId302.IdIncludingXtd, _model.eeprom.CanId302.Enabled,
                        _model.eeprom.CanId303.IdIncludingXtd, _model.eeprom.CanId303.Enabled,
                        _model.eeprom.CanId304.IdIncludingXtd, _model.eeprom.CanId304.Enabled,
                        _model.eeprom.CanId305.IdIncludingXtd, _model.eeprom.CanId305.Enabled,
                        outputChannels.ToArray(),
                        defaultOutputs.ToArray(),
                        _model.eeprom.CanBusSettings.Orientation.GetType(),
                        (float)_model.eeprom.CanBusSettings.UpdateRateHz);

                    // The loop variable is typed StandardCanOutputChannel, so every element of
                    // vBoxCan.Output must be of that type or the implicit cast throws an
                    // InvalidCastException.
                    foreach (StandardCanOutputChannel canOutput in vBoxCan.Output)
                    {
                        // 0x304 is not built from the frame list above, so its layout is set after
                        // construction: 32 + 16 + 16 = 64 bits of trigger distance and two
                        // accelerations.
                        if (canOutput.DefaultIdentifier == 0x304u)
                        {
                            // Replaces the channels of the existing output object rather than
                            // adding a new frame, so the 0x304 default entry and identifier stay
                            // as the constructor set them.
                            canOutput.SetChannels(new List<ChannelNameAndLength>
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.TriggerDistance, 32, CanText.Trigger_Distance),
                                new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelMpS2, 16, CanText.Longitudinal_Accel_MpS2),
                                new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelMpS2, 16, CanText.Lateral_Accel_MpS2)
                            });
                        }
                        // Each lambda captures its own canOutput. GetCanid_t is called on every
                        // event and resolves the field by ref from the default identifier, so the
                        // handler writes to that frame's stored settings.
                        canOutput.PropertyChanged += (s, e) =>
                            CanId_t_PropertyChanged(s, e, ref GetCanid_t((int)canOutput.DefaultIdentifier));
                    }

                    // Runs only after all outputs have their layouts and change handlers, so it
                    // sees the complete output list.
                    ShowHideCanId0x323();
                    // Subscribed after the setup calls above, so changes made during construction
                    // do not reach VBoxCan_PropertyChanged.
                    vBoxCan.PropertyChanged += VBoxCan_PropertyChanged;

                    // Tests the canHub field rather than the CanHub property, so no hub object is
                    // created here just to be broadcast.
                    if (canHub != null)
                    {
                        // Sends the hub through the MVVM Light default messenger to recipients
                        // registered for its type.
                        Messenger.Default.Send(CanHub);
                    }
                }
                // Returns the cached instance on every read after the first.
                return vBoxCan;
            }
            set
            {
                // Stores the given object as it is, with none of the layout fixes or handler
                // wiring done by the getter; storing null forces a full rebuild on the next read.
                vBoxCan = value;
                // Raises the change with the literal name "VBoxCan", which has to match the
                // property name for bindings to refresh.
                RaisePropertyChanged("VBoxCan");
            }
        }

        /// <summary>
        /// Used by every StandardCanOutputChannel built in the VBoxCan getter, next to UnitType.
        /// </summary>
        public override Version Version
        {
            // Parses the EEPROM version string again on each read instead of caching it, so it
            // follows any change in _model.eeprom.
            get { return GetVersion(_model.eeprom.EepromVersionString); }
        }
    }
}
