/*
 * Extends the default API module for a unit whose first two EEPROM bytes hold the bit-timing pair
 * for the vehicle CAN bus. The constructor reads those bytes once. When they are present and not
 * both zero, they enable VehicleCanBaudRate and the SetVehicleCanBaudRate command, which opens a
 * SetCanBaudRateViewModel for a custom timing. Either path can write the pair back to EEPROM
 * address 0. Each then recomputes the displayed kHz value, using CanBaudRateCalculator for an
 * Intel chip with 16 as the other argument.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using Melmevo.Core.Win;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Permissions;
using Melmevo.Utilities;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
	public class ExternalCan02ApiModule : DefaultVBoxApiModule
	{
		/// <summary>
		/// Stays empty unless the constructor finds two usable bytes, and SupportsVehicleBaudRate
		/// tests exactly that length.
		/// </summary>
		private byte[] BtrData { get; set; } = new byte[0];
		private DefaultBaudRate vehicleCanBaudRate = DefaultBaudRate.Baud500;
		private double vehicleCanBaudRateKhz = 500.0;

		public ExternalCan02ApiModule(IVBoxApi vboxApi, RecordId id, ushort unitType,     int serialNumber, Version version,                ApiProtocol.ResponseCode code, ComPort port) : base(vboxApi, id, unitType, serialNumber, version, code)
		{
			var response = port.Api.GetModuleEepromSize(id);
			if (response.success && response.size >= 2)
			{
				var newData = port.Api.GetModuleEeprom(id, 0, 2).ToArray();
				if (newData.Length == 2)
				{
					// Two zero bytes count as no stored timing: BtrData stays empty and
					// SetVehicleCanBaudRate is never assigned, so it remains null.
					if (newData[0] != 0 || newData[1] != 0)
					{
						BtrData = new byte[2];
						BtrData[0]            = newData[0];
						BtrData[1]            = newData[1];
						// Besides returning the enum, VehicleCanBaudDateFromBtr sets the kHz
						// property as a side effect.
						vehicleCanBaudRate    = VehicleCanBaudDateFromBtr(BtrData[0], BtrData[1]);
						vehicleCanBaudRateKhz = CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16, BtrData[0], BtrData[1]).BaudRateKHz;
						SetVehicleCanBaudRate = new Melmevo.Core.Win.MelmevoCommand(ExecuteSetVehicleCanBaudRate, CanSetVehicleCanBaudRate);
					}
				}
			}
		}

		public ICommand SetVehicleCanBaudRate { get; private set; }

		public bool SupportsVehicleBaudRate => BtrData.Length == 2;

		public DefaultBaudRate VehicleCanBaudRate
		{
			get => vehicleCanBaudRate;
			set
			{
				if (SupportsVehicleBaudRate)
				{
					vehicleCanBaudRate = value;
					var newData        = new byte[2];
					switch (vehicleCanBaudRate)
					{
						// Custom keeps the stored pair, so the comparison below finds no change
						// and nothing is written; each standard rate has a fixed first byte with
						// 0x32 as the second.
						case DefaultBaudRate.Custom:
							newData[0] = BtrData[0];
							newData[1] = BtrData[1];
							break;
						case DefaultBaudRate.Baud1000:
							newData[0] = 0x80;
							newData[1] = 0x32;
							break;
						case DefaultBaudRate.Baud500:
							newData[0] = 0x81;
							newData[1] = 0x32;
							break;
						case DefaultBaudRate.Baud250:
							newData[0] = 0x83;
							newData[1] = 0x32;
							break;
						case DefaultBaudRate.Baud125:
							newData[0] = 0x87;
							newData[1] = 0x32;
							break;
					}

					// EEPROM is written only when the pair changes; e.g. choosing Baud250 over a
					// stored 0x81, 0x32 writes 0x83, 0x32 and then recomputes the kHz value.
					if (newData[0] != BtrData[0] || newData[1] != BtrData[1])
					{
						BtrData[0] = newData[0];
						BtrData[1] = newData[1];
						VBoxApi.SetModuleEeprom(VbbId, 0, BtrData.ToList(), 1000);
						VehicleCanBaudRateKhz = CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16, BtrData[0],
							BtrData[1]).BaudRateKHz;
					}
				}
			}
		}

		public double VehicleCanBaudRateKhz
		{
			get => vehicleCanBaudRateKhz;
			private set
			{
				vehicleCanBaudRateKhz = value;
				RaisePropertyChangedOnUI(nameof(VehicleCanBaudRateKhz));
			}
		}

		private SetCanBaudRateViewModel vehicleCanBaudRateViewModel;
		
		public SetCanBaudRateViewModel VehicleCanBaudRateViewModel
		{
			get => vehicleCanBaudRateViewModel;
			set
			{
				vehicleCanBaudRateViewModel = value;
				RaisePropertyChanged(nameof(VehicleCanBaudRateViewModel));
			}
		}

		private bool CanSetVehicleCanBaudRate(object param)
		{
			return SupportsVehicleBaudRate;
		}

		private void ExecuteSetVehicleCanBaudRate(object param)
		{
			// The dialog model starts from the current pair and kHz value; assigning it raises a
			// property change, and VehicleCanBaudRateViewModel_OnClose clears it again.
			VehicleCanBaudRateViewModel = new SetCanBaudRateViewModel(new BitTimingSetting(BtrData[0], BtrData[1], vehicleCanBaudRateKhz), CanChipType.Intel, 16, VehicleCanBaudRateViewModel_OnClose);
		}

		private DefaultBaudRate VehicleCanBaudDateFromBtr(byte btr0, byte btr1)
		{
			var returnValue = DefaultBaudRate.Baud500;
			// 50 equals 0x32, the second byte of every standard rate; any other second byte, or an
			// unlisted first byte, maps to Custom.
			if (btr1 == 50)
			{
				switch (btr0)
				{
					case 0x80:
						returnValue = DefaultBaudRate.Baud1000;
						break;
					case 0x81:
						returnValue = DefaultBaudRate.Baud500;
						break;
					case 0x83:
						returnValue = DefaultBaudRate.Baud250;
						break;
					case 0x87:
						returnValue = DefaultBaudRate.Baud125;
						break;
					default:
						returnValue = DefaultBaudRate.Custom;
						break;
				}
			}
			else
			{
				returnValue = DefaultBaudRate.Custom;
			}
			// The kHz property is updated on every call, whatever enum value is returned.
			VehicleCanBaudRateKhz = CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16, btr0, btr1).BaudRateKHz;
			return returnValue;
		}

		private void VehicleCanBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
		{
			// A null BitTimingSetting leaves the stored pair and EEPROM unchanged; the dialog
			// model is cleared in both cases.
			if (!(e.BitTimingSetting is null))
			{
				BtrData[0] = e.BitTimingSetting.Btr[0];
				BtrData[1] = e.BitTimingSetting.Btr[1];
				vehicleCanBaudRate = VehicleCanBaudDateFromBtr(BtrData[0], BtrData[1]);
				RaisePropertyChangedOnUI(nameof(VehicleCanBaudRate));
				// The dialog's kHz value replaces the one VehicleCanBaudDateFromBtr just set, and
				// the enum change is raised by hand because the field was assigned directly.
				VehicleCanBaudRateKhz = e.BitTimingSetting.BaudRateKHz;
				VBoxApi.SetModuleEeprom(VbbId, 0, BtrData.ToList(), 1000);
			}
			VehicleCanBaudRateViewModel = null;
		}
	}
}
