/*
 * Moves wheel speed CAN channel settings between the packed eeprom records (Can02Data_t) and the
 * editable channel objects shown in the setup UI, and keeps the shared WheelSpeedInputs,
 * WheelSpeedModuleChannels and _model.eeprom fields in step. CreateWheelSpeedInputs unpacks a
 * record into a channel and UpdateImuWheelSpeed packs it back with the same bit layout, so a
 * channel that goes through both keeps its settings. Clearing and selection handlers reset or
 * replace the inputs, write the first two module channels to the eeprom and raise property changes
 * so bound views refresh. The rest writes lever arm offsets, works out a second track point, finds
 * modules, and decides which robot mode the current settings match by chaining short-circuit
 * checks.
 */
namespace Melmevo.VBox.Setup
{
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Core;
    using Melmevo.FileRoutines;
    using Melmevo.DataSource;
    using Melmevo.Geodetics;
    using Melmevo.VBox.Setup.DataTypes;
    using Melmevo.VBox.Setup.Eeprom;
    using Melmevo.VBox.Setup.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
    using Geodetic = Melmevo.Geodetics.Geodetic;

    public partial class ViewModel
    {
        /// <summary>
        /// Unpacks one eeprom record into a channel, creating the channel through the ref argument
        /// if needed. Flags live in the high bits: DLC bit 0x80 marks an extended frame, and
        /// Direction holds byte order (0x80), number format (0x08, 0x10, 0x20, 0x40) and encryption
        /// (0x01).
        /// </summary>
        private void CreateWheelSpeedInputs(Can02Data_t wheelSpeed, string name, ref CanModuleChannel wheelSpeedInput)
        {
            // Only a null reference gets a new channel; an existing one is updated in place, so
            // objects already bound to it see the new values.
            if (wheelSpeedInput == null)
            {
                wheelSpeedInput = new VciChannelLongName(0, c => false)
                {
                    Name = name,
                    LongName = name,
                    IsLiveDataSupported = false,
                    CanEditName = false,
                    CanEditUnits = true,
                    CanEditScale = true,
                    CanEditOffset = true,
                    SupportsMinMax = false
                };
            }

            // The cast assumes the channel is a VciChannelLongName; a channel of any other type
            // throws InvalidCastException here.
            var vciChannel = (VciChannelLongName)wheelSpeedInput;

            // identifier
            vciChannel.Identifier = (int)(uint)wheelSpeed.Settings.Id > 0x1FFFFFFF ?
                Convert.ToInt32((int)(uint)wheelSpeed.Settings.Id) :
                (int)(uint)wheelSpeed.Settings.Id;

            // data length code
            vciChannel.SetSupportsDataLengthCode(true);
            // For a stored DLC of 0x88 this gives IsExtended true and DataLengthCode 8.
            vciChannel.IsExtended = (wheelSpeed.Settings.DLC & 0x80) == 0x80;
            vciChannel.DataLengthCode = (byte)(wheelSpeed.Settings.DLC & 0x7F);

            // length
            vciChannel.Length = wheelSpeed.Settings.Length;

            // byte order direction.
            vciChannel.ByteOrder = (wheelSpeed.Settings.Direction & 0x80) == 0x80 ? Melmevo.DataSource.ByteOrder.Motorola : Melmevo.DataSource.ByteOrder.Intel;

            // The stored position is kept as-is for Motorola order and remapped for Intel order
            // below.
            int startBit = wheelSpeed.Settings.PositionStart;

            if (vciChannel.ByteOrder == Melmevo.DataSource.ByteOrder.Intel)
            {
                // Splits the position into byte b and bit r and yields 8*(7-b)+r, which mirrors
                // the byte index and keeps the bit within the byte. For example, 10 (byte 1, bit
                // 2) becomes 56-16+10 = 50, and 0 becomes 56.
                startBit = 56 - ((startBit / 8) * 16);
                startBit += wheelSpeed.Settings.PositionStart;
            }

            // Stored positions 0 to 63 map back into 0 to 63, so the byte cast keeps the value.
            vciChannel.StartBit = (byte)startBit;

            try
            {
                // scale
                wheelSpeedInput.Scale = (float)wheelSpeed.Scale;

                // offset
                wheelSpeedInput.Offset = (float)wheelSpeed.Offset;
            }
            catch (OverflowException)
            {
                // Give value to scale and offset regardless, as this will just have to do
                wheelSpeedInput.Scale = (float)wheelSpeed.Scale;
                wheelSpeedInput.Offset = (float)wheelSpeed.Offset;
            }

            // data format
            if ((wheelSpeed.Settings.Direction & 0x08) == 0x08)
            {
                // The format bits are tested in a fixed order. If more than one is set, Double
                // wins, then Long, ULong and ShortInt.
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.Double;
            }
            else if ((wheelSpeed.Settings.Direction & 0x10) == 0x10)
            {
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.Long;
            }
            else if ((wheelSpeed.Settings.Direction & 0x20) == 0x20)
            {
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.ULong;
            }
            else if ((wheelSpeed.Settings.Direction & 0x40) == 0x40)
            {
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.ShortInt;
            }
            else
            {
                // Int is the fallback when none of the four format bits is set.
                // UpdateImuWheelSpeed writes no format bit for Int, so it round-trips to this
                // branch.
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.Int;
            }

            // Bit 0 of Direction carries the encryption flag. It is independent of the format and
            // byte order bits.
            vciChannel.IsEncrypted = (wheelSpeed.Settings.Direction & 0x01) == 1;
        }

        /// <summary>
        /// Executes the clear wheel speed input command.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteClearWheelSpeedInput(object param)
        {
            // A specific channel passed by the command clears only that input and leaves the
            // module channels and eeprom untouched.
            if (param is VciChannel vciChannel)
            {
                UpdateHelperChannel(vciChannel);
            }
            else
            {
                // With no channel parameter, every input is cleared and all module channel
                // selections are reset as well.
                foreach (VciChannel wheelSpeedInput in WheelSpeedInputs)
                    UpdateHelperChannel(wheelSpeedInput);

                for (int i = 0; i < WheelSpeedModuleChannels.Length; ++i)
                {
                    // Each slot is reset to RecordId.NotRequired with index 255 rather than left
                    // at its previous module.
                    WheelSpeedModuleChannels[i] = new ChannelInfo_t { ModuleId = RecordId.NotRequired, Index = 255 };
                }

                // Only slots 0 and 1 are stored in the eeprom, so WheelSpeedModuleChannels needs
                // at least two entries or this indexing throws.
                _model.eeprom.Imu_WheelSpeedModuleChannel1 = WheelSpeedModuleChannels[0];
                _model.eeprom.Imu_WheelSpeedModuleChannel2 = WheelSpeedModuleChannels[1];
            }

            this.RaisePropertyChanged("WheelSpeedInputs");
            this.RaisePropertyChanged("WheelSpeedModuleChannels");

            // Broadcasts an Unknown control state through the MVVM Light default messenger to
            // whatever recipients are registered for that type.
            Messenger.Default.Send(WheelSpeedControlState.Unknown);
        }

        /// <summary>
        /// Recomputes the stored offset on any property change of the sender, without checking
        /// e.PropertyName.
        /// </summary>
        private void AntennaToWheelSpeedOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateAntennaToWheelSpeedOffset();
        }

        /// <summary>
        ///   <para>Returns true if the wheel speed can be cleared.</para>
        /// </summary>
        /// <param name="param">The MVVM command parameter (value from the UI).</param>
        /// <returns>
        ///   <para>True if the wheel speed input can be cleared.</para>
        /// </returns>
        private bool CanClearWheelSpeedInput(object param)
        {
            // The command is enabled when something is configured. An identifier of 0 or -1 counts
            // as no input.
            bool picked = false;

            // A single channel parameter is judged on its own identifier only.
            if (param is VciChannel channel)
            {
                picked = (channel.Identifier != 0) && (channel.Identifier != -1);
            }
            else
            {

                // Without a channel parameter, which includes null, any one configured input is
                // enough.
                foreach (VciChannel wheelSpeedInput in WheelSpeedInputs)
                {
                    if ((wheelSpeedInput.Identifier != 0) && (wheelSpeedInput.Identifier != -1))
                    {
                        picked = true;
                        break;
                    }
                }

                if (!picked)
                {
                    // Module channels are checked only when no input had an identifier, and any
                    // nonzero ModuleId counts as configured.
                    foreach (var module in WheelSpeedModuleChannels)
                    {
                        if ((int)module.ModuleId != 0)
                        {
                            picked = true;
                            break;
                        }
                    }
                }
            }

            return picked;
        }

        /// <summary>
        /// Sets the use wheel speed.
        /// </summary>
        /// <param name="wheelSpeedInputs">The wheel speed inputs.</param>
        /// <param name="imuInUse">if set to <c>true</c> [imu in use].</param>
        private void SetUseWheelSpeed(CanModuleChannel[] wheelSpeedInputs, bool imuInUse)
        {
            // Zero is written when wheel speed is not used, and -1 when it is.
            float sampleFrequency = 0;

            // An IMU must be in use and the array must be non-empty. A null array therefore writes
            // 0.
            if (imuInUse && wheelSpeedInputs != null && wheelSpeedInputs.Length > 0)
            {
                // Acts as an Any check: the first input that passes CanClearWheelSpeedInput sets
                // -1 and the loop stops. An element that is not a VciChannel makes that check look
                // at all WheelSpeedInputs and module channels instead.
                foreach (var wheelSpeed in wheelSpeedInputs.Where(ws => this.CanClearWheelSpeedInput(ws)))
                {
                    sampleFrequency = -1;
                    break;
                }
            }

            _model.eeprom.ImuIntegrationSettings.WheelSpeeds = sampleFrequency;
        }

        private void UpdateAntennaToWheelSpeedOffset()
        {
            // Ant2Wss axes take the signed offsets: X from ahead/behind, Y from right/left and Z
            // from above/below.
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.X = Convert.ToSingle(this.gpsAntennaToWheelSpeedOffset.SignedAheadBehindValue);
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Y = Convert.ToSingle(this.gpsAntennaToWheelSpeedOffset.SignedRightLeftValue);
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Z = Convert.ToSingle(this.gpsAntennaToWheelSpeedOffset.SignedAboveBelowValue);
        }

        /// <summary>
        /// Packs a channel back into the eeprom record using the inverse of the layout read by
        /// CreateWheelSpeedInputs.
        /// </summary>
        private void UpdateImuWheelSpeed(VciChannel wheelSpeed, ref Can02Data_t imu_WheelSpeed)
        {
            // The uint cast keeps the bit pattern, so an identifier of -1 is stored as 0xFFFFFFFF.
            imu_WheelSpeed.Settings.Id = (uint)wheelSpeed.Identifier;
            imu_WheelSpeed.Settings.DLC = wheelSpeed.DataLengthCode;

            // The extended flag goes into bit 0x80 alongside the DLC value in the low bits.
            if (wheelSpeed.IsExtended)
                imu_WheelSpeed.Settings.DLC |= 0x80;

            // Direction is rebuilt from zero so flags from the previous contents do not survive.
            // The format is assigned first, and the encryption and byte order bits are ORed in
            // after it so the assignments cannot wipe them.
            imu_WheelSpeed.Settings.Direction = 0;

            if (wheelSpeed.DataFormat == Melmevo.DataSource.DataFormat.ShortInt)
                imu_WheelSpeed.Settings.Direction = 0x40;

            if (wheelSpeed.DataFormat == Melmevo.DataSource.DataFormat.ULong)
                imu_WheelSpeed.Settings.Direction = 0x20;

            if (wheelSpeed.DataFormat == Melmevo.DataSource.DataFormat.Long)
                imu_WheelSpeed.Settings.Direction = 0x10;

            if (wheelSpeed.DataFormat == Melmevo.DataSource.DataFormat.Double)
                imu_WheelSpeed.Settings.Direction = 0x08;

            if (wheelSpeed.IsEncrypted)
                imu_WheelSpeed.Settings.Direction |= 0x01;

            // The raw start bit is written first and then replaced for Intel order below.
            imu_WheelSpeed.Settings.PositionStart = wheelSpeed.StartBit;
            imu_WheelSpeed.Settings.Length = wheelSpeed.Length;
            imu_WheelSpeed.Scale = Convert.ToSingle(wheelSpeed.Scale);
            imu_WheelSpeed.Offset = Convert.ToSingle(wheelSpeed.Offset);

            if (wheelSpeed.ByteOrder == Melmevo.DataSource.ByteOrder.Intel)
            {
                // Inverse of the Intel mapping in CreateWheelSpeedInputs. For 50, (63-50)/8 = 1,
                // then 1*16-56 = -40, then -40+50 = 10, which is the original position. For 56 it
                // gives 0.
                int startBit = wheelSpeed.StartBit;
                startBit = (63 - startBit) / 8;
                startBit *= 16;
                startBit -= 56;
                startBit += wheelSpeed.StartBit;
                imu_WheelSpeed.Settings.PositionStart = (byte)startBit;
            }
            else
            {
                // Motorola order keeps the start bit unchanged and is marked by bit 0x80.
                imu_WheelSpeed.Settings.Direction |= 0x80;
            }

            // Notifies bindings on WheelSpeedInputs after the record has been rewritten.
            this.RaisePropertyChanged("WheelSpeedInputs");
        }

        /// <summary>
        /// Writes the same three Ant2Wss fields as UpdateAntennaToWheelSpeedOffset, but with plain
        /// float casts instead of Convert.ToSingle.
        /// </summary>
        private void UpdateLeverArmImuToWheelOffset()
        {
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.X = (float)this.gpsAntennaToWheelSpeedOffset.SignedAheadBehindValue;
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Y = (float)this.gpsAntennaToWheelSpeedOffset.SignedRightLeftValue;
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Z = (float)this.gpsAntennaToWheelSpeedOffset.SignedAboveBelowValue;
        }

        /// <summary>
        /// Handles a selection message made of a tag, replacement channels and replacement module
        /// channels. Anything with another tag is ignored.
        /// </summary>
        private void WheelSpeedInputsSelected((string, VciChannelLongName[], ChannelInfo_t[]) obj)
        {
            if (string.Equals(obj.Item1, "WheelSpeedInputs"))
            {
                // Both arrays must match the current lengths exactly. If either differs, the whole
                // message is dropped and nothing is changed.
                if (obj.Item2.Length == this.WheelSpeedInputs.Length &&
                    obj.Item3.Length == this.wheelSpeedModuleChannels.Length)
                {
                    // Copies values into the existing channel objects instead of replacing them,
                    // so references held by the view stay valid.
                    for (int i = 0; i < this.WheelSpeedInputs.Length; ++i)
                    {
                        ((VciChannel)this.WheelSpeedInputs[i]).Copy(obj.Item2[i]);
                    }

                    for (int i = 0; i < this.WheelSpeedModuleChannels.Length; ++i)
                    {
                        // Each slot gets a new ChannelInfo_t built from the incoming ModuleId and
                        // Index.
                        this.WheelSpeedModuleChannels[i] = new ChannelInfo_t() { ModuleId = obj.Item3[i].ModuleId, Index = obj.Item3[i].Index };
                    }

                    // The first two slots are mirrored into the eeprom, just as the clear command
                    // does.
                    _model.eeprom.Imu_WheelSpeedModuleChannel1 = new ChannelInfo_t() { ModuleId = WheelSpeedModuleChannels[0].ModuleId, Index = WheelSpeedModuleChannels[0].Index };
                    _model.eeprom.Imu_WheelSpeedModuleChannel2 = new ChannelInfo_t() { ModuleId = WheelSpeedModuleChannels[1].ModuleId, Index = WheelSpeedModuleChannels[1].Index };

                    this.RaisePropertyChanged("WheelSpeedInputs");
                    this.RaisePropertyChanged("WheelSpeedModuleChannels");

                    // True only when every slot has a nonzero ModuleId. Two slots with ModuleIds 5
                    // and 0 give false.
                    this.UseWheelSpeedModuleChannels = this.WheelSpeedModuleChannels.All(c => c.ModuleId != 0);
                }
            }
        }

        private bool IsIdle()
        {
            // Idle means no local datum survey, CAN bus scan or module information update is
            // running.
            return !this.IsSurveyingLocalDatum && !this.IsScanningCanBus && !this.IsUpdatingModuleInformation;
        }

        private void ShowNoValidDataMessage()
        {
            // The busy flag is cleared before the modal message box, which blocks until the user
            // closes it.
            this.IsBusy = false;
            MessageBox.Show(
                 BaseModulesResources.FileDoesNotContainAnyValidData,
                 BaseModulesResources.Information);
        }

        private Geodetic GetSecondTrackPoint()
        {
            // A second track point that has been set is used as stored.
            if (PointSet(_model.eeprom.RobotConfig.TrackPt2))
                return _model.eeprom.RobotConfig.TrackPt2.ToGeodetic();
            else
            {
                // Without a second point, one is derived from the first track point by travelling
                // 20 metres on the reversed local datum heading. A heading of 90 degrees gives a
                // bearing of -90 before the radian conversion.
                var geo = _model.eeprom.RobotConfig.TrackPt1.ToGeodetic();
                var geoTemp = geo.SurfaceTravel((LocalDatumHeading - 180)
                .ToRadians(), 20);
                return new Geodetic(geoTemp.Latitude, geoTemp.Longitude, geoTemp.Altitude); // a point 20 metres behind the first track point
            }
        }
        /// <summary>
        /// Copies the direction and the value of all three axes from oldOffset onto offset,
        /// changing offset in place.
        /// </summary>
        internal static void CopyLeverArmOffsets(ImuLeverArmOffsets offset,
       ImuLeverArmOffsets oldOffset)
        {
            offset.AboveBelow = oldOffset.AboveBelow;
            offset.AboveBelowValue = oldOffset.AboveBelowValue;
            offset.AheadBehind = oldOffset.AheadBehind;
            offset.AheadBehindValue = oldOffset.AheadBehindValue;
            offset.RightLeft = oldOffset.RightLeft;
            offset.RightLeftValue = oldOffset.RightLeftValue;
        }

        private bool IsImuModulePresent()
        {
            // If Modules is null, the lifted comparison null > 0 is false, so the method returns
            // false without dereferencing.
            return this.Modules?.Count > 0 && this.Modules.FirstOrDefault(m => m.VbbId == RecordId.Evo_Imu2) != null;
        }

        private RecordId GetRcvrModuleId()
        {
            // Finds the first module for which IsExternalModule holds with its UnitType and 23,
            // and returns its VbbId. With no modules or no match it returns RecordId.NotRequired.
            RecordId rcvrId = this.Modules?.Count > 0 && this.Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, (ushort)23)) != null
                ? this.Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, (ushort)23)).VbbId
                : RecordId.NotRequired;
            return rcvrId;
        }

        /// <summary>
        /// Reports the plain robot mode only when high dynamics optimisation, 10 Hz logging, the
        /// listed CAN options and the four CAN message to channel mappings all check out. The
        /// &amp;&amp; chain stops at the first failure, so later checks run only when the earlier
        /// ones pass.
        /// </summary>
        private (RobotMode mode, RobotSubMode subMode, RobotVehicleType type) GetRobotSetup()
        {
            return this.Robot_GPSOptimisation == GpsOptimisation.HighDynamics &&
                   this.LogOptions.LogRate == LogRate.Hz_10 &&
                   this.AreCanOptionsCorrect(true, new List<uint>
                   {
                       774,
                       775,
                       776,
                       777,
                       788,
                       804,
                       811
                   }) &&
                   this.IsImuAndCanPassThroughCorrect(
                        false,
                        false,
                        new List<(uint canMessageId, bool extended, List<(RecordId recordId, byte channelIndex)>)>
                        {
                            (1536,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                   (this.ImuId, 0),
                                   (this.ImuId, 1)
                                }),
                            (1537,
                                false,
                                new List<(RecordId recordId, byte channelIndex)> 
                                {
                                   (this.ImuId, 2),
                                   (VBoxModule.GpsGp200, 6)
                                }),
                            (1538,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                   (this.ImuId, 4),
                                   (this.ImuId, 5)
                                }),
                            (1539,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                   (this.ImuId, 6)
                                })
                        })
                    ? (RobotMode.Robot, RobotSubMode.RobotMode, RobotVehicleType.Standard)
                    : (RobotMode.Unknown, RobotSubMode.None, RobotVehicleType.Standard);
        }
        /// <summary>
        /// Same pattern as GetRobotSetup, but it also requires RTK fixed DGPS, IMU and roof mount
        /// in use, RobotBlend and ADAS low dynamics mode. Its CAN option list adds 803 and both
        /// leading pass-through flags are true. Any failure gives Unknown.
        /// </summary>
        private (RobotMode mode, RobotSubMode subMode, RobotVehicleType type) GetRobotImuBlendSetup()
        {
            return this.Robot_GPSOptimisation == GpsOptimisation.HighDynamics &&
                   this.LogOptions.LogRate == LogRate.Hz_10 &&
                   this.Gps.Dgps.Mode == DgpsMode.RtkFixed &&
                   this.KalmanFilter.IsImuInUse &&
                   this.KalmanFilter.RoofMountOptions.IsInUse &&
                   this.RobotBlend &&
                   Robot_IsAdasLowDynamicsMode &&
                   this.AreCanOptionsCorrect(true, new List<uint>
                   {
                       774,
                       775,
                       776,
                       777,
                       788,
                       803,
                       804,
                       811
                   }) &&
                   this.IsImuAndCanPassThroughCorrect(
                        true,
                        true,
                        new List<(uint canMessageId, bool extended, List<(RecordId recordId, byte channelIndex)>)>
                        {
                            (1536,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                    (RecordId.Evo_Imu2, 0),
                                    (RecordId.Evo_Imu2, 1)
                                }),
                            (1537,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                    (RecordId.Evo_Imu2, 2),
                                    (VBoxModule.GpsGp200, 6)
                                }),
                            (1538,
                                false,
                                new List<(RecordId recordId, byte channelIndex)>
                                {
                                    (RecordId.Evo_Imu2, 4),
                                    (RecordId.Evo_Imu2, 5)
                                }),
                            (1539, false, new List<(RecordId recordId, byte channelIndex)>
                            {
                                (RecordId.Evo_Imu2, 6)
                            })
                        })
                    ? (RobotMode.Robot, RobotSubMode.RobotCentreRearAntennaImuBlend, RobotVehicleType.Standard)
                    : (RobotMode.Unknown, RobotSubMode.None, RobotVehicleType.Standard);
        }
        /// <summary>
        /// Chooses between two ADAS robot setups depending on whether the IMU is in use. Both
        /// succeed with the same sub mode but different vehicle types.
        /// </summary>
        private (RobotMode mode, RobotSubMode subMode, RobotVehicleType type) GetRobotAdasSetup()
        {
            // Both branches need high dynamics optimisation and 10 Hz logging, so failing either
            // returns Unknown at once.
            if (this.Robot_GPSOptimisation != GpsOptimisation.HighDynamics ||
                this.LogOptions.LogRate != LogRate.Hz_10)
            {
                return (RobotMode.Unknown, RobotSubMode.None, RobotVehicleType.Standard);
            }
            // With the IMU in use, the blend checks plus AVT ADAS mode and at least one target
            // give AdvancedDriverAssistance. Without the IMU, it needs dual antenna absent or off,
            // a shorter CAN option list, machine guidance with a single target numbered 1, and a
            // placed sender, which gives MachineGuidance.
            return this.KalmanFilter.IsImuInUse
                ? this.Gps.Dgps.Mode == DgpsMode.RtkFixed &&
                  this.KalmanFilter.IsImuInUse &&
                  this.KalmanFilter.RoofMountOptions.IsInUse &&
                  this.RobotBlend &&
                  Robot_IsAdasLowDynamicsMode &&
                  this.AreCanOptionsCorrect(true, new List<uint>
                  {
                       774,
                       775,
                       776,
                       777,
                       788,
                       803,
                       804,
                       811
                  }) &&
                  this.IsImuAndCanPassThroughCorrect(
                       true,
                       true,
                       new List<(uint canMessageId, bool extended, List<(RecordId recordId, byte channelIndex)>)>
                       {
                           (1536,
                               false,
                               new List<(RecordId recordId, byte channelIndex)>
                               {
                                   (RecordId.Evo_Imu2, 0),
                                   (RecordId.Evo_Imu2, 1)
                               }),
                           (1537,
                               false,
                               new List<(RecordId recordId, byte channelIndex)>
                               {
                                    (RecordId.Evo_Imu2, 2),
                                    (VBoxModule.GpsGp200, 6)
                               }),
                           (1538,
                               false,
                               new List<(RecordId recordId, byte channelIndex)>
                               {
                                    (RecordId.Evo_Imu2, 4),
                                    (RecordId.Evo_Imu2, 5)
                               }),
                           (1539,
                               false,
                               new List<(RecordId recordId, byte channelIndex)>
                               {
                                    (RecordId.Evo_Imu2, 6)
                               })
                       }) &&
                  this.Adas.CurrentAdasModeNewFormat == AdasMode.AdasAvt &&
                  this.Adas.VBoxTargets.Targets.Count > 0
                    ? (RobotMode.Robot, RobotSubMode.RobotFixedTarget_RobotCentreRearAntennaImuBlend, RobotVehicleType.AdvancedDriverAssistance)
                    : (RobotMode.Unknown, RobotSubMode.None, RobotVehicleType.Standard)
                : (this.DualAntenna == null || !this.DualAntenna.IsEnabled) &&
                      !this.KalmanFilter.IsImuInUse &&
                      this.AreCanOptionsCorrect(false, new List<uint>
                      {
                       776,
                       777,
                       788,
                       804,
                       811
                      }) &&
                      this.Adas.CurrentAdasModeNewFormat == AdasMode.MachineGuidance &&
                      this.Adas.TargetModeSettings.TotalNumberOfTargets == 1 &&
                      this.Adas.TargetModeSettings.TargetNumber == 1 &&
                      this.IsMachineGuidanceSenderPlaced()
                        ? (RobotMode.Robot, RobotSubMode.RobotFixedTarget_RobotCentreRearAntennaImuBlend, RobotVehicleType.MachineGuidance)
                        : (RobotMode.Unknown, RobotSubMode.None, RobotVehicleType.Standard);
        }

        /// <summary>
        /// Returns true only when the Evo_Adas_Target module has channels matching both RefX_pos
        /// and RefY_pos under RecommendBetterIdentifier.
        /// </summary>
        private bool IsMachineGuidanceSenderPlaced()
        {
            // If the view model does not implement IVBoxApi, vm is null and the method falls
            // through to false.
            var vm = this as IVBoxApi;
            if (vm?.Modules?.Count > 0)
            {
                // With modules present but none the Evo_Adas_Target module, the sender is not placed.
                var adasModule = vm.Modules.FirstOrDefault(m => m.VbbId == RecordId.Evo_Adas_Target);
                if (adasModule == null)
                    return false;
                return adasModule.Channels.Any(c => RecommendBetterIdentifier(c, "RefX_pos")) && adasModule.Channels.Any(c => RecommendBetterIdentifier(c, "RefY_pos"));
            }

            // With no modules listed, the sender is treated as not placed.
            return false;
        }
    }
}
