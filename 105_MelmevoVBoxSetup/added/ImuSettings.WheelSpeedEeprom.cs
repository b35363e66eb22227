using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The wheel speed inputs of <see cref="IWheelSpeedInput"/> as settings memory records: the two
    /// VCI records the module keeps at <c>imu_WheelSpeed1</c> and <c>imu_WheelSpeed2</c> of its EEPROM
    /// image, in the layout the constructor reads them from.
    /// </summary>
    public partial class ImuSettings
    {
        private static readonly uint WheelSpeed1Address = (uint)Marshal.OffsetOf(typeof(EepromDefinition), "imu_WheelSpeed1");
        private static readonly uint WheelSpeed2Address = (uint)Marshal.OffsetOf(typeof(EepromDefinition), "imu_WheelSpeed2");

        /// <summary>The unit always has the two wheel speed inputs this class builds.</summary>
        public bool IsWheelSpeedInputSupported => true;

        public List<(uint eepromAddress, byte[] data)> GetWheelSpeedEepromData()
        {
            return new List<(uint eepromAddress, byte[] data)>
            {
                (WheelSpeed1Address, StructureFunctions.StructureToByteArray(ToRecord((VciChannel)this.wheelSpeedInputs[0]))),
                (WheelSpeed2Address, StructureFunctions.StructureToByteArray(ToRecord((VciChannel)this.wheelSpeedInputs[1]))),
            };
        }

        /// <summary>
        /// Rebuilds the input from its record and passes it on under its name, so the module writes it
        /// into its EEPROM image as for an edit.
        /// </summary>
        public void SetWheelSpeedEepromData(List<(uint eepromAddress, byte[] data)> newData)
        {
            foreach (var (address, data) in newData)
            {
                int index = address == WheelSpeed1Address ? 0 : address == WheelSpeed2Address ? 1 : -1;
                if (index < 0)
                {
                    throw new ArgumentException($"Invalid address for SetWheelSpeedEepromData : {address}");
                }

                string name = index == 0 ? "WheelSpd 1" : "WheelSpd 2";
                this.CreateWheelSpeedInputs((VCIUnit_t)data.Create(typeof(VCIUnit_t)), name, ref this.wheelSpeedInputs[index]);
                this.RaiseNewPropertyChangedEvent(name, this.wheelSpeedInputs[index]);
            }

            this.RaisePropertyChanged(nameof(this.WheelSpeedInputs));
        }

        /// <summary>The reverse of <see cref="CreateWheelSpeedInputs"/>.</summary>
        private static VCIUnit_t ToRecord(VciChannel channel)
        {
            var record = new VCIUnit_t
            {
                RequestID = Maths.ByteSwap(Convert.ToUInt32(channel.Identifier)),
                RequestLength = channel.Length,
                DLC = channel.DataLengthCode,
                Scale = Maths.ByteSwap(Convert.ToSingle(channel.Scale)),
                Offset = Maths.ByteSwap(Convert.ToSingle(channel.Offset)),
            };

            int start = channel.StartBit;
            if (channel.ByteOrder == ByteOrder.Motorola)
            {
                // the constructor's mirrored byte index is its own inverse
                start = (start % 8) + ((7 - (start / 8)) * 8);
            }

            record.RequestPositionStart = (byte)start;
            record.RequestDirection = (byte)((channel.ByteOrder == ByteOrder.Intel ? 128 : 0)
                | (channel.IsEncrypted ? 1 : 0)
                | (channel.DataFormat == DataFormat.Float ? 8 : channel.DataFormat == DataFormat.Signed ? 16 : channel.DataFormat == DataFormat.Text ? 32 : channel.DataFormat == DataFormat.Hexadecimal ? 64 : 0));
            return record;
        }
    }
}
