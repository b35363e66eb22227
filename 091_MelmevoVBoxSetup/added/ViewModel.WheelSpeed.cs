namespace Melmevo.VBox.Setup
{
    using System;
    using System.Linq;
    using Melmevo.Core;
    using Melmevo.VBox.Setup.Eeprom;

    /// <summary>
    /// The wheel speed inputs' members that the module's files call and that none of them holds,
    /// written after the VBOX 3i module's copy of the class (050, ViewModel.WheelSpeedInputs.cs): the inputs are
    /// kept in the same image fields (ImuWheelSpeed1 and 2, the IMU integration's Ant2Wss and
    /// WheelSpeeds, the module channels); the identifier is read and written as the image's unsigned value.
    /// </summary>
    public partial class ViewModel
    {
        private void CreateWheelSpeedInputs(Can02Data_t wheelSpeed, string name, ref CanModuleChannel wheelSpeedInput)
        {
            // A missing channel is created on first load; an existing one is updated in place so
            // the caller's reference and UI bindings are kept.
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

            // Safe only because every channel this method creates is a VciChannelLongName; a
            // channel of another type passed in by reference would throw here.
            var vciChannel = (VciChannelLongName)wheelSpeedInput;

            // identifier
            vciChannel.Identifier = (int)(uint)wheelSpeed.Settings.Id > 0x1FFFFFFF ?
                Convert.ToInt32((int)(uint)wheelSpeed.Settings.Id) :
                (int)(uint)wheelSpeed.Settings.Id;

            // data length code
            vciChannel.SetSupportsDataLengthCode(true);
            vciChannel.IsExtended = (wheelSpeed.Settings.DLC & 0x80) == 0x80;
            vciChannel.DataLengthCode = (byte)(wheelSpeed.Settings.DLC & 0x7F);

            // length
            vciChannel.Length = wheelSpeed.Settings.Length;

            // byte order direction.
            vciChannel.ByteOrder = (wheelSpeed.Settings.Direction & 0x80) == 0x80 ? Melmevo.DataSource.ByteOrder.Motorola : Melmevo.DataSource.ByteOrder.Intel;

            // Motorola start bits are used exactly as stored; only Intel order needs converting.
            int startBit = wheelSpeed.Settings.PositionStart;

            if (vciChannel.ByteOrder == Melmevo.DataSource.ByteOrder.Intel)
            {
                // For Intel order the stored position is converted to the display start bit by
                // mirroring the byte index and keeping the bit within it: result = stored + 56 -
                // (stored / 8) * 16. Example: stored 3 gives 3 + 56 - 0 = 59, stored 10 gives 10 +
                // 56 - 16 = 50.
                startBit = 56 - ((startBit / 8) * 16);
                startBit += wheelSpeed.Settings.PositionStart;
            }

            vciChannel.StartBit = (byte)startBit;

            // The same assignments are repeated in the handler, so an OverflowException from the
            // first try is raised again from the catch block.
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
                vciChannel.DataFormat = Melmevo.DataSource.DataFormat.Int;
            }

            // Bit 0x01 of Direction is the encrypted flag, written back by UpdateImuWheelSpeed.
            vciChannel.IsEncrypted = (wheelSpeed.Settings.Direction & 0x01) == 1;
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
            bool picked = false;

            if (param is VciChannel channel)
            {
                // An identifier of 0 or -1 counts as no channel assigned, so there is nothing to
                // clear.
                picked = (channel.Identifier != 0) && (channel.Identifier != -1);
            }
            else
            {

                foreach (VciChannel wheelSpeedInput in WheelSpeedInputs)
                {
                    if ((wheelSpeedInput.Identifier != 0) && (wheelSpeedInput.Identifier != -1))
                    {
                        picked = true;
                        break;
                    }
                }

                // Module channels are checked only when no CAN input is assigned, as either one
                // makes the wheel speed clearable.
                if (!picked)
                {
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
            // WheelSpeeds is written as -1 when the IMU is in use and at least one input has an
            // identifier assigned, otherwise 0; the loop only tests that such an input exists.
            float sampleFrequency = 0;

            if (imuInUse && wheelSpeedInputs != null && wheelSpeedInputs.Length > 0)
            {
                foreach (var wheelSpeed in wheelSpeedInputs.Where(ws => this.CanClearWheelSpeedInput(ws)))
                {
                    sampleFrequency = -1;
                    break;
                }
            }

            _model.eeprom.ImuIntegrationSettings.WheelSpeeds = sampleFrequency;
        }

        private void UpdateImuWheelSpeed(VciChannel wheelSpeed, ref Can02Data_t imu_WheelSpeed)
        {
            imu_WheelSpeed.Settings.Id = (uint)wheelSpeed.Identifier;
            imu_WheelSpeed.Settings.DLC = wheelSpeed.DataLengthCode;

            // Bit 0x80 of the stored DLC flags an extended identifier, so the DLC value itself
            // must stay below 0x80.
            if (wheelSpeed.IsExtended)
                imu_WheelSpeed.Settings.DLC |= 0x80;

            // Direction is rebuilt from zero: one format flag (0x40, 0x20, 0x10 or 0x08, or none
            // for Int), then the 0x01 encrypted bit and the 0x80 byte-order bit are ORed on top.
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

            imu_WheelSpeed.Settings.PositionStart = wheelSpeed.StartBit;
            imu_WheelSpeed.Settings.Length = wheelSpeed.Length;
            imu_WheelSpeed.Scale = Convert.ToSingle(wheelSpeed.Scale);
            imu_WheelSpeed.Offset = Convert.ToSingle(wheelSpeed.Offset);

            if (wheelSpeed.ByteOrder == Melmevo.DataSource.ByteOrder.Intel)
            {
                int startBit = wheelSpeed.StartBit;
                // Inverse of the Intel conversion done when loading, so a start bit read back
                // through CreateWheelSpeedInputs returns the same value. Example: start bit 59
                // gives (63 - 59) / 8 = 0, so 0 - 56 + 59 = 3 is stored.
                startBit = (63 - startBit) / 8;
                startBit *= 16;
                startBit -= 56;
                startBit += wheelSpeed.StartBit;
                imu_WheelSpeed.Settings.PositionStart = (byte)startBit;
            }
            else
            {
                // Bit 0x80 of Direction marks Motorola order, matching the test done when loading;
                // Intel leaves it clear.
                imu_WheelSpeed.Settings.Direction |= 0x80;
            }

            this.RaisePropertyChanged("WheelSpeedInputs");
        }

        private void UpdateLeverArmImuToWheelOffset()
        {
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.X = (float)this.gpsAntennaToWheelSpeedOffset.SignedAheadBehindValue;
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Y = (float)this.gpsAntennaToWheelSpeedOffset.SignedRightLeftValue;
            _model.eeprom.ImuIntegrationSettings.Ant2Wss.Z = (float)this.gpsAntennaToWheelSpeedOffset.SignedAboveBelowValue;
        }

        private void WheelSpeedInputsSelected((string, VciChannelLongName[], ChannelInfo_t[]) obj)
        {
            if (string.Equals(obj.Item1, "WheelSpeedInputs"))
            {
                // The selection is applied only when both arrays match the current sizes, so a
                // selection built for another layout is ignored rather than partly copied.
                if (obj.Item2.Length == this.WheelSpeedInputs.Length &&
                    obj.Item3.Length == this.wheelSpeedModuleChannels.Length)
                {
                    for (int i = 0; i < this.WheelSpeedInputs.Length; ++i)
                    {
                        ((VciChannel)this.WheelSpeedInputs[i]).Copy(obj.Item2[i]);
                    }

                    for (int i = 0; i < this.WheelSpeedModuleChannels.Length; ++i)
                    {
                        this.WheelSpeedModuleChannels[i] = new ChannelInfo_t() { ModuleId = obj.Item3[i].ModuleId, Index = obj.Item3[i].Index };
                    }

                    // New ChannelInfo_t values are written so the eeprom copy holds only ModuleId
                    // and Index.
                    _model.eeprom.Imu_WheelSpeedModuleChannel1 = new ChannelInfo_t() { ModuleId = WheelSpeedModuleChannels[0].ModuleId, Index = WheelSpeedModuleChannels[0].Index };
                    _model.eeprom.Imu_WheelSpeedModuleChannel2 = new ChannelInfo_t() { ModuleId = WheelSpeedModuleChannels[1].ModuleId, Index = WheelSpeedModuleChannels[1].Index };

                    this.RaisePropertyChanged("WheelSpeedInputs");
                    this.RaisePropertyChanged("WheelSpeedModuleChannels");

                    // Module channels count as in use only when every slot has a module set.
                    this.UseWheelSpeedModuleChannels = this.WheelSpeedModuleChannels.All(c => c.ModuleId != 0);
                }
            }
        }
    }
}
