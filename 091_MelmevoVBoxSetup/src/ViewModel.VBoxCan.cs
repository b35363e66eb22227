/*
 * Lazily builds and caches the CAN output description for this unit. The getter assembles one
 * StandardCanOutputChannel per configurable identifier, using EEPROM ids, enable flags and fixed
 * bit layouts, and pairs each with a default message. It then hands both arrays, the bus timing
 * and the 0x301–0x305 settings to a new VBoxCan. Which layouts appear depends on three inputs read
 * at build time: dual antenna, whether the robot mode is Nav, and whether the firmware reaches the
 * 0x317/0x318 threshold. Once the object exists, each output is wired to CanId_t_PropertyChanged
 * with its own identifier, and the object itself to VBoxCan_PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.MediaData;
using Melmevo.Module.Eeprom;
using Melmevo.Setup.Eeprom;
using Melmevo.UnitUtilities;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Overrides of VBoxModule

        /// <summary>
        /// The first read builds the whole CAN setup and later reads return the cached instance.
        /// Every layout choice is made during that single build. Changing dual antenna, robot mode
        /// or firmware version afterwards therefore leaves the cached layout unchanged until the
        /// setter replaces it, and assigning null makes the next read rebuild.
        /// </summary>
        public override VBoxCan VBoxCan
        {
            get
            {
                // A null field is the only thing that starts a build; nothing else in this getter
                // invalidates the cached object.
                if (vBoxCan == null)
                {
                    // Defaults for 0x301–0x306 are seeded here, with 0x303 taken from the VBox4
                    // defaults and the rest from the 3i defaults. One default is then appended
                    // after each later canOutput entry, so the list ends up with 0x301–0x305 plus
                    // one default for every identifier in canOutput.
                    var additionalMessages = new List<VBoxCanChannel>
                    {
                        DefaultVBox3iCanOutput.Default0x301,
                        DefaultVBox3iCanOutput.Default0x302,
                        DefaultVBox4CanOutput.Default0x303,
                        DefaultVBox3iCanOutput.Default0x304,
                        DefaultVBox3iCanOutput.Default0x305,
                        DefaultVBox3iCanOutput.Default0x306,
                    };

                    // Each entry takes its identifier and enable flag from the matching EEPROM
                    // CanId record and is placed on VCI_1. Every fixed layout below fills exactly
                    // 64 bits, the 8-byte CAN data field, using Unused padding where needed. For
                    // example, single-antenna 0x306 is 16 bits of velocity quality plus 16 * 3 =
                    // 48 unused bits. The empty 0x317 layout is the only exception.
                    var canOutput = new List<StandardCanOutputChannel>
                    {
                        new StandardCanOutputChannel(UnitType, Version, 0x306, _model.eeprom.CanId306.IdIncludingXtd, _model.eeprom.CanId306.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, IsDualAntenna.Value
                                ? new[]
                                        {
                                            new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Speed_Quality),
                                            new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading, 16, Melmevo.VBox.Setup.Properties.VBoxCan.True_Heading),
                                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle),
                                            new ChannelNameAndLength(CanChannelDisplayNames.PitchAngle, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Pitch_Angle),
                                        }
                                : new[]
                                        {
                                            new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Speed_Quality),
                                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16 * 3, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                                        }),

                        new StandardCanOutputChannel(UnitType, Version, 0x307, _model.eeprom.CanId307.IdIncludingXtd,_model.eeprom.CanId307.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.LateralVelocityKnots, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Lateral_Velocity_Knots),
                            new ChannelNameAndLength(CanChannelDisplayNames.YawRate, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Yaw_Rate),
                            new ChannelNameAndLength(CanChannelDisplayNames.RollAngle, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Roll_Angle),
                            new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalVelocityKnots, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Longitudinal_Velocity_Knots)}),
                    };
                    // Only 0x307 needs adding at this point, because Default0x306 was already
                    // seeded in the initial list.
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x307);

                    // Both sides are cast to float, so the mode is compared by numeric value and
                    // any mode other than Nav takes the second branch. Nav packs a 48-bit latitude
                    // plus 8 + 8 bits, 64 in total. The other layout is a 32-bit X position, 16
                    // unused bits, then 8 + 8 bits, also 64.
                    var position = (float)_model.eeprom.RobotConfig.Mode == (float)RobotMode.Nav
                            ? new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Latitude_48Bit, 48, Melmevo.VBox.Setup.Properties.VBoxCan.Position_latitude_48bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, Melmevo.VBox.Setup.Properties.VBoxCan.PositionQuality),
                                new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, Melmevo.VBox.Setup.Properties.VBoxCan.SolutionType),
                            }
                            : new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, Melmevo.VBox.Setup.Properties.VBoxCan.XPosition),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, Melmevo.VBox.Setup.Properties.VBoxCan.PositionQuality),
                                new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, Melmevo.VBox.Setup.Properties.VBoxCan.SolutionType),
                            };
                    // 0x308 is emitted in both modes; only its channel layout and its default
                    // message change with the mode.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x308, _model.eeprom.CanId308.IdIncludingXtd, _model.eeprom.CanId308.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, position));
                    // Repeats the same mode test so the default matches the layout chosen above:
                    // Default0x308_fw2_5 for Nav, the ElririxMode variant for anything else.
                    additionalMessages.Add((float)_model.eeprom.RobotConfig.Mode == (float)RobotMode.Nav
                            ? DefaultVBox3iCanOutput.Default0x308_fw2_5
                            : DefaultVBox3iCanOutput.Default0x308_fw2_5_ElririxMode);

                    // Layout for 0x309. Nav carries a 48-bit longitude and then the 16-bit speed.
                    // Otherwise a 32-bit Y position and 16 unused bits come before the same 16-bit
                    // speed, so the speed occupies bits 48–63 in both cases.
                    var latitude = (float)_model.eeprom.RobotConfig.Mode == (float)RobotMode.Nav
                            ? new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Longitude_48Bit, 48, Melmevo.VBox.Setup.Properties.VBoxCan.Position_longitude_48bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Robot_Nav_Speed_Knots),
                            }
                            : new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, Melmevo.VBox.Setup.Properties.VBoxCan.YPosition),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Robot_Nav_Speed_Knots),
                            };
                    // Like 0x308, 0x309 always exists; only its contents depend on the mode.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x309, _model.eeprom.CanId309.IdIncludingXtd, _model.eeprom.CanId309.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, latitude));
                    // The same Nav test picks Default0x309 or Default0x309_ElririxMode, keeping
                    // the default in line with the layout.
                    additionalMessages.Add((float)_model.eeprom.RobotConfig.Mode == (float)RobotMode.Nav
                            ? DefaultVBox3iCanOutput.Default0x309
                            : DefaultVBox3iCanOutput.Default0x309_ElririxMode);

                    // IsDualAntenna.Value is read again here. With a single antenna, 0x313 is left
                    // out entirely along with its default, while 0x314 is still emitted with its
                    // first field marked unused.
                    if (IsDualAntenna.Value)
                    {
                        // Four 16-bit corner slip angles fill the 64-bit frame, with no padding.
                        canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x313, _model.eeprom.CanId313.IdIncludingXtd, _model.eeprom.CanId313.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FL, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle_Front_Left),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FR, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle_Front_Right),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RL, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle_Rear_Left),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RR, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle_Rear_Right),
                        }));
                        // This default is added only on the dual-antenna branch, matching the
                        // conditional 0x313 entry above.
                        additionalMessages.Add(DefaultVBox3iCanOutput.Default0x313);


                        // The channels are passed directly rather than as an array. The layout is
                        // 16-bit CoG slip angle, 8-bit satellites, 24-bit time and 16-bit heading,
                        // totalling 64.
                        canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x314, _model.eeprom.CanId314.IdIncludingXtd, _model.eeprom.CanId314.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1,
                                                                                                             new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_CoG, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Slip_Angle_COG),
                                                                                                             new ChannelNameAndLength(CanChannelDisplayNames.Sats_Robot_Nav, 8, Melmevo.VBox.Setup.Properties.VBoxCan.Robot_Nav_Satellites),
                                                                                                             new ChannelNameAndLength(CanChannelDisplayNames.Time_Since_Midnight_Robot_Nav, 24, Melmevo.VBox.Setup.Properties.VBoxCan.Time_since_midnight_GPS_NotDelayed),
                                                                                                             new ChannelNameAndLength("RobotHead_Robot_Nav", 16, Melmevo.VBox.Setup.Properties.VBoxCan.RobotHeading)));
                        additionalMessages.Add(DefaultVBox3iCanOutput.Default0x314);
                    }
                    else
                    {
                        // This matches the dual-antenna 0x314 layout except that the first 16 bits
                        // are Unused, so the satellites, time and heading fields keep the same bit
                        // positions in both setups.
                        var unusedChannel = new List<ChannelNameAndLength>
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.Sats_Robot_Nav, 8, Melmevo.VBox.Setup.Properties.VBoxCan.Robot_Nav_Satellites),
                            new ChannelNameAndLength(CanChannelDisplayNames.Time_Since_Midnight_Robot_Nav, 24, Melmevo.VBox.Setup.Properties.VBoxCan.Time_since_midnight_GPS_NotDelayed),
                            new ChannelNameAndLength("RobotHead_Robot_Nav", 16, Melmevo.VBox.Setup.Properties.VBoxCan.RobotHeading)
                        };

                        // 0x314 therefore exists for either antenna setup, with the same
                        // identifier source and enable flag.
                        canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x314, _model.eeprom.CanId314.IdIncludingXtd, _model.eeprom.CanId314.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, unusedChannel.ToArray()));
                        // The same Default0x314 is used in both branches; only the channel names
                        // differ.
                        additionalMessages.Add(DefaultVBox3iCanOutput.Default0x314);
                    }

                    // CompareTo >= 0 includes the threshold itself. A version equal to
                    // FirmwareSupport.CanId317_318 gets both messages; an older version gets
                    // neither, and neither default is added.
                    if (Version.CompareTo(FirmwareSupport.CanId317_318) >= 0)
                    {
                        //We want to add other channels here but no description has been requested.
                        canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x317, _model.eeprom.CanId317.IdIncludingXtd, _model.eeprom.CanId317.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new ChannelNameAndLength[0]));
                        // 0x317 is registered with an empty channel array, so it contributes an
                        // identifier, an enable flag and a default but no named channels.
                        additionalMessages.Add(DefaultVBox3iCanOutput.Default0x317);

                        // string.Format inserts 3 into both the display-name template and the
                        // description template. The smoothed-accel field is 16 bits, followed by
                        // 48 unused bits.
                        canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x318, _model.eeprom.CanId318.IdIncludingXtd, _model.eeprom.CanId318.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1,
                                                                                                             new ChannelNameAndLength(string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 3), 16, string.Format(Melmevo.VBox.Setup.Properties.VBoxCan.SmoothedAccelTgx, 3)),
                                                                                                             new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16 * 3, Melmevo.VBox.Setup.Properties.VBoxCan.Unused)));
                        additionalMessages.Add(DefaultVBox3iCanOutput.Default0x318);
                        // This runs after 0x317 and 0x318 are in both lists but before vBoxCan is
                        // assigned, so the backing field is still null at this point.
                        UpdateCanId317And318();
                    }

                    // Trigger time is split into two 32-bit halves that together fill the frame.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x322, _model.eeprom.CanId322.IdIncludingXtd, _model.eeprom.CanId322.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1,
                                                               new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part1, 32, Melmevo.VBox.Setup.Properties.VBoxCan.TriggerTimePart1), new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part2, 32, Melmevo.VBox.Setup.Properties.VBoxCan.TriggerTimePart2)));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x322);

                    // Four 16-bit fields with no padding. "Status KF" is a literal name rather
                    // than a CanChannelDisplayNames entry.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x323, _model.eeprom.CanId323.IdIncludingXtd, _model.eeprom.CanId323.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Heading_IMU, 16, Melmevo.VBox.Setup.Properties.VBoxCan.HeadingImu),
                            new ChannelNameAndLength(CanChannelDisplayNames.Roll_Ang_IMU, 16, Melmevo.VBox.Setup.Properties.VBoxCan.RollImu),
                            new ChannelNameAndLength(CanChannelDisplayNames.Pitch_Ang_IMU, 16, Melmevo.VBox.Setup.Properties.VBoxCan.PitchImu),
                            new ChannelNameAndLength("Status KF", 16, Melmevo.VBox.Setup.Properties.VBoxCan.Kalman_Filter_Status),
                        }));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x323);

                    // The layout is 8 + 8 + 16 unused + 8 + 8 + 16 = 64 bits, ending with the
                    // firmware major, minor and build numbers.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x324, _model.eeprom.CanId324.IdIncludingXtd, _model.eeprom.CanId324.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Dant_Mode, 8, Melmevo.VBox.Setup.Properties.VBoxCan.Dant_Mode),
                            new ChannelNameAndLength(CanChannelDisplayNames.MP_Type_Number, 8, Melmevo.VBox.Setup.Properties.VBoxCan.MP_Type_Number),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionMajor, 8, Melmevo.VBox.Setup.Properties.VBoxCan.FirmwareVersionMajor),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionMinor, 8, Melmevo.VBox.Setup.Properties.VBoxCan.FirmwareVersionMinor),
                            new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersionBuild, 16, Melmevo.VBox.Setup.Properties.VBoxCan.FirmwareVersionBuild),
                        }));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x324);

                    // X and Y position are 32 bits each here, for every robot mode, unlike
                    // 0x308/0x309, where they appear only outside Nav.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x329, _model.eeprom.CanId329.IdIncludingXtd, _model.eeprom.CanId329.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1,
                                                               new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, Melmevo.VBox.Setup.Properties.VBoxCan.XPositionNotDelayedWhenAdasIsEnabled), new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, Melmevo.VBox.Setup.Properties.VBoxCan.YPositionNotDelayedWhenAdasIsEnabled)));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x329);

                    // 16 + 16 + 8 + 8 + 16 unused = 64. Position quality and solution type appear
                    // here in 8-bit form for every mode.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x32A, _model.eeprom.CanId32A.IdIncludingXtd, _model.eeprom.CanId32A.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeadingElririx, 16, Melmevo.VBox.Setup.Properties.VBoxCan.RobotNavHeadingElririx),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeed, 16, Melmevo.VBox.Setup.Properties.VBoxCan.RobotNavSpeedKmh),
                            new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, Melmevo.VBox.Setup.Properties.VBoxCan.PositionQuality8Bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, Melmevo.VBox.Setup.Properties.VBoxCan.SolutionType8Bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        }));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x32A);

                    // These fields are not byte-aligned: 8 + 8 + 8 bits, 4 unused, a 20-bit serial
                    // number starting at bit 28, 6 unused, the 2-bit "VT" at bits 54–55, then 8
                    // unused, for 64 bits in total.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x32B, _model.eeprom.CanId32B.IdIncludingXtd, _model.eeprom.CanId32B.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.GPSDayH, 8, Melmevo.VBox.Setup.Properties.VBoxCan.GPSDayH),
                            new ChannelNameAndLength(CanChannelDisplayNames.GPSDayL, 8, Melmevo.VBox.Setup.Properties.VBoxCan.GPSDayL),
                            new ChannelNameAndLength(CanChannelDisplayNames.DiffAge, 8, Melmevo.VBox.Setup.Properties.VBoxCan.DiffAge),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 4, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.SerialNumber, 20, Melmevo.VBox.Setup.Properties.VBoxCan.SerialNumber),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 6, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                            new ChannelNameAndLength("VT", 2, Melmevo.VBox.Setup.Properties.VBoxCan.VBoxType),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 8, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        }));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x32B);

                    // From here the default identifiers are 0x66–0xAF, while ids and enable flags
                    // come from EEPROM records CanId371–CanId378 in order. These entries pass
                    // ByteOrder.BigEndian, unlike the entries above, which use the constructor
                    // without a byte-order argument.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x66, _model.eeprom.CanId371.IdIncludingXtd, _model.eeprom.CanId371.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.StahleVelocityKmh, 32, Melmevo.VBox.Setup.Properties.VBoxCan.StahleVelocity_Kmh),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x66);

                    // Roll, pitch and yaw rates take 16 bits each, followed by 16 unused bits.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x6B, _model.eeprom.CanId372.IdIncludingXtd, _model.eeprom.CanId372.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuRollRate, 16, Melmevo.VBox.Setup.Properties.VBoxCan.ImuRollRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuPitchRate, 16, Melmevo.VBox.Setup.Properties.VBoxCan.ImuPitchRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuYawRate, 16, Melmevo.VBox.Setup.Properties.VBoxCan.ImuYawRate),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));  //BE only applied in this format for stahle CAN.
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x6B);

                    // Longitudinal, lateral and Z acceleration take 16 bits each, followed by 16
                    // unused bits.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x75, _model.eeprom.CanId373.IdIncludingXtd, _model.eeprom.CanId373.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Long_acc, 16, Melmevo.VBox.Setup.Properties.VBoxCan.LongAccStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.Lat_acc, 16, Melmevo.VBox.Setup.Properties.VBoxCan.LatAccStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.ImuZAccel, 16, Melmevo.VBox.Setup.Properties.VBoxCan.ImuZAccel),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x75);

                    // Inverse path radius and slip angle take 16 bits each, and the remaining 32
                    // bits are unused.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x83, _model.eeprom.CanId374.IdIncludingXtd, _model.eeprom.CanId374.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.InverseRadiusPath, 16, Melmevo.VBox.Setup.Properties.VBoxCan.InverseRadiusPath),
                            new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, Melmevo.VBox.Setup.Properties.VBoxCan.SlipAngleStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x83);

                    // Four 16-bit fields fill the frame with no padding.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x95, _model.eeprom.CanId375.IdIncludingXtd, _model.eeprom.CanId375.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.RollImu, 16, Melmevo.VBox.Setup.Properties.VBoxCan.RollImuStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.PitchImu, 16, Melmevo.VBox.Setup.Properties.VBoxCan.PitchImuStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotHeadingStahle, 16, Melmevo.VBox.Setup.Properties.VBoxCan.RobotHeadingStahleNotDelayedWhenAdasEnabled),
                            new ChannelNameAndLength(CanChannelDisplayNames.Heading, 16, Melmevo.VBox.Setup.Properties.VBoxCan.HeadingStahle),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x95);

                    // A 32-bit UTC time since midnight is followed by 32 unused bits.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x9C, _model.eeprom.CanId376.IdIncludingXtd, _model.eeprom.CanId376.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Time_since_midnight_UTC),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x9C);

                    // Latitude and longitude take 32 bits each.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0x9F, _model.eeprom.CanId377.IdIncludingXtd, _model.eeprom.CanId377.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.LatitudeStahle, 32, Melmevo.VBox.Setup.Properties.VBoxCan.LatitudeStahle),
                            new ChannelNameAndLength(CanChannelDisplayNames.LongitudeStahle, 32, Melmevo.VBox.Setup.Properties.VBoxCan.LongitudeStahle),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0x9F);

                    // Car-frame X and Y velocity take 16 bits each, followed by 32 unused bits.
                    canOutput.Add(new StandardCanOutputChannel(UnitType, Version, 0xAF, _model.eeprom.CanId378.IdIncludingXtd, _model.eeprom.CanId378.Enabled, IsVciCanUseEnabled, CanBusType.VCI_1, new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.XVelocityCarFrame, 16, Melmevo.VBox.Setup.Properties.VBoxCan.XVelocityCarFrame),
                            new ChannelNameAndLength(CanChannelDisplayNames.YVelocityCarFrame, 16, Melmevo.VBox.Setup.Properties.VBoxCan.YVelocityCarFrame),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Unused),
                        },
                                                               Melmevo.DataSource.ByteOrder.BigEndian));
                    additionalMessages.Add(DefaultVBox3iCanOutput.Default0xAF);



                    // The fifth argument is round((1,000,000 / (4 + 2·Btr0 + 8 + Btr1)) / 1000).
                    // With Btr0 = 1 and Btr1 = 28 this is 4 + 2 + 36 = 42, giving ≈ 23809.5, then
                    // ≈ 23.8, rounded to 24. With both values at 0 it is 1,000,000 / 12 ≈ 83.3,
                    // rounded to 83. Math.Round on a double rounds a .5 result to even.
                    // 0x301–0x305 are passed as id/enabled pairs rather than as entries,
                    // StablilisedOutput == 2 becomes a bool, and Orientation.GetType() passes a
                    // type, not the value.
                    vBoxCan = new VBoxCan(this,
                                          CheckLogEnabledStatus,
                                          IsVciCanUseEnabled,
                                          CanChipType.SJA1000,
                                          Math.Round((1000000.0 / (4 + (2 * _model.eeprom.CanBusSettings.Vci1BaudRate.Btr0) + (1 * (8 + _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1)))) / 1000),
                                          _model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                                          _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1,
                                          NumberOfSamples.ThreeSamples,
                                          new[] { CanTermination._120Ω, CanTermination._60Ω },
                                          _model.eeprom.CanBusSettings.OldTerminationFormat, _model.eeprom.CanBusSettings.StablilisedOutput == 2,
                                          null,
                                          null,
                                          false,
                                          _model.eeprom.CanId301.IdIncludingXtd, _model.eeprom.CanId301.Enabled,
                                          _model.eeprom.CanId302.IdIncludingXtd, _model.eeprom.CanId302.Enabled,
                                          _model.eeprom.CanId303.IdIncludingXtd, _model.eeprom.CanId303.Enabled,
                                          _model.eeprom.CanId304.IdIncludingXtd, _model.eeprom.CanId304.Enabled,
                                          _model.eeprom.CanId305.IdIncludingXtd, _model.eeprom.CanId305.Enabled,
                                          canOutput.ToArray(), additionalMessages.ToArray(), _model.eeprom.CanBusSettings.Orientation.GetType(),
                                          _model.eeprom.CanBusSettings.UpdateRateHz);
                    // This loop runs once per build, over the outputs exposed by the newly created
                    // object.
                    foreach (var o in vBoxCan.Output)
                    {
                        if(o.DefaultIdentifier == 0x302) //Reduces the VBC Can part no Discrete/Delayed combinations to a reasonable amount.
                        {
                            // The replacement layout is a 32-bit trigger distance plus two 16-bit
                            // accelerations, 64 bits in total. It overrides whatever channels
                            // 0x302 was given on creation.
                            o.SetChannels(new List<ChannelNameAndLength>()
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.TriggerDistance, 32, Melmevo.VBox.Setup.Properties.VBoxCan.Trigger_Distance),
                                new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelMpS2, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Longitudinal_Accel_MpS2),
                                new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelMpS2, 16, Melmevo.VBox.Setup.Properties.VBoxCan.Lateral_Accel_MpS2),
                            });
                        }

                        // Each foreach iteration has its own o, so every lambda keeps its own
                        // output. GetCanid_t is called inside the lambda, so the ref is looked up
                        // on each event using that output's DefaultIdentifier, not once at
                        // subscription. Every output, 0x302 included, gets this handler.
                        o.PropertyChanged += (s, e) => CanId_t_PropertyChanged(s, e, ref GetCanid_t((int)o.DefaultIdentifier));
                    }

                    // This runs after vBoxCan is assigned, so any read of VBoxCan from here on
                    // returns the cached object instead of starting another build.
                    ShowHideCanId0x323();
                    // The object-level handler is attached last, after all per-output handlers are
                    // in place.
                    vBoxCan.PropertyChanged += VBoxCan_PropertyChanged;
                    // The send happens only when this instance implements ICanHub and its CanHub
                    // is non-null; otherwise nothing is broadcast.
                    if (this is ICanHub hub && hub.CanHub != null)
                    {
                        // MVVM Light's default messenger delivers the hub to the recipients
                        // registered for its type.
                        Messenger.Default.Send(hub.CanHub);
                    }
                }

                // Every read after the first build returns this same cached object.
                return vBoxCan;
            }
            set
            {
                // A value stored here is returned unchanged by later reads; the getter builds a
                // new one only if this value is null.
                vBoxCan = value;
                // The notification is raised after the store, so a listener that reads VBoxCan
                // sees the new instance. If the new value is null, that read starts a fresh build.
                RaisePropertyChanged(() => VBoxCan);
            }
        }

        #endregion
        /// <summary>
        /// Converts a raw orientation byte into a CanBusConfiguration. A byte equal to a defined
        /// member is cast directly, and any other value yields WithAntenna2Forwards.
        /// </summary>
        private CanBusConfiguration GetCanBusConfig(byte orientation)
            {
                // Enum.IsDefined tests membership by value, so a byte with no named member is
                // caught here rather than being cast into an unnamed enum value.
                if(!Enum.IsDefined(typeof(CanBusConfiguration), orientation))
                {
                    // This is the fallback for every undefined byte, for example one read from an
                    // unprogrammed or out-of-range setting.
                    return CanBusConfiguration.WithAntenna2Forwards;
                }

                return (CanBusConfiguration) orientation;
            }
    }
}
