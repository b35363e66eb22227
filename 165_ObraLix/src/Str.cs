/*
 * Runs firmware updates and debug-security operations against units on a ComPort, and reports
 * progress through two static events. Update works through numbered steps: it sets the baud rate,
 * enters the bootloader, reads the bootloader version, identifies the unit and prepares the image.
 * It then hands off to DoUpdate for raw images or to DoUpdateUpgradeFile for ".UPGRADE" packages.
 * Every step loop stops at the first non-empty result string, and that string is the error
 * returned to the caller. The nested CanGateway, HdLite and Vips classes handle unit types
 * 102–109: finding a gateway, building flash-layout and unit-information structures, and rebooting
 * or programming the rover position engine. CanGateway.ConnectedUnit is static state that
 * CheckForPort sets and Update reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using ObraLix.ViewModels;
using Melmevo.Comms.Serial;
using System.IO;
using System.Media;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using FTD2XX_NET;
using ObraLix.Update;
using static ObraLix.FileRoutines;

namespace ObraLix
{
	internal static class Str
	{
		/// <summary>
		/// Raised by both ProgressUpdate overloads with a null sender. The arguments carry the
		/// status text, the percent for the current stage and the overall percent.
		/// </summary>
		internal static event EventHandler<UpdateProgressChangedEventArgs> OnProgressChanged;
		/// <summary>
		/// Raised only from Update step 3, and only after Shared.CheckValidUnit returns an empty
		/// string for the unit just read.
		/// </summary>
		internal static event EventHandler<ModuleFoundEventArgs> OnModuleFound;

		/// <summary>
		/// Read in Update step 3 when the upgrade sets a serial number, where its SetStatusText is
		/// passed to SetIdentityViewModel; it must be assigned before such an upgrade runs.
		/// </summary>
		internal static MainViewModel MainVM { get; set; }

		#region Debug security

		/// <summary>
		/// Runs DebugSecurity in read mode; the string returned by Str_GetSecurity, or an error
		/// message, comes back to the caller.
		/// </summary>
		internal static string GetSecurity(ComPort port, Func<ComPort, List<MelmevoPort>> checkForUsbUnits)
		{
			return DebugSecurity(true, port, checkForUsbUnits);
		}

		/// <summary>
		/// Runs DebugSecurity in clear mode; an empty string means no error was recorded.
		/// </summary>
		internal static string ClearSecurity(ComPort port, Func<ComPort, List<MelmevoPort>> checkForUsbUnits)
		{
			return DebugSecurity(false, port, checkForUsbUnits);
		}

		/// <summary>
		/// Needs exactly one unit from checkForUsbUnits: it opens that unit's port at 1,000,000
		/// baud, then runs commands at 115200. With zero or several units it returns a prompt or a
		/// "multiple units" message instead. When the port is already open and the count is not
		/// one, nothing is sent and the result stays empty.
		/// </summary>
		private static string DebugSecurity(bool getSecurity, ComPort port, Func<ComPort, List<MelmevoPort>> checkForUsbUnits)
		{
			string result = string.Empty;
			List<MelmevoPort> usbUnits = checkForUsbUnits(port);

			// A CAN Gateway may be connected as a mass storage device
			if (usbUnits.Count == 0)
			{
				// With no unit found, a gateway may show up as a removable drive. Writing the
				// request file costs 5 s inside WriteBootloaderFile, plus the 5 s sleep here,
				// before the unit list is read again.
				CanGateway canGateway = new CanGateway();
				string drive;
				if (canGateway.IsCanGatewayMassStorageDevicePresent(out drive))
				{
					canGateway.WriteBootloaderFile(drive, null);
					Thread.Sleep(5000);
					usbUnits = checkForUsbUnits(port);
				}
			}

			if (usbUnits.Count == 1)
			{
				port.Settings.BaudRate = SerialBaudRate.br1000000;
				port.Open(usbUnits[0].PortName);
			}

			if (port.IsOpen)
			{
				if (usbUnits.Count == 1)
				{
					// Opening the port uses 1,000,000 baud; every command after this point runs at
					// 115200.
					port.Settings.BaudRate = SerialBaudRate.br115200;
					if (!port.Str_Unlock(false))
					{
						result = Properties.Resources.MemoryUnlockFail;
					}

					UnitInformation unitInfo = new UnitInformation();
					bool unitFlag = false;
					bool isCanGateway = false;
					if (string.IsNullOrEmpty(result))
					{
						// A successful serial read that reports type 102 marks the unit as a
						// gateway before either mode branches.
						if (port.Str_GetSerial(unitInfo, true, out unitFlag, false) && unitInfo.UnitType == 102)
						{
							isCanGateway = true;
						}

						if (getSecurity)
						{
							result = port.Str_GetSecurity(false);
						}
						else
						{
							if (!isCanGateway)
							{
								// The serial is read again here. A failed read, a missing type or
								// type 255 all count as unknown, and the user is then asked to
								// choose.
								bool unitTypeUnknown = !port.Str_GetSerial(unitInfo, true, out unitFlag, false)
									|| !unitInfo.UnitType.HasValue
									|| unitInfo.UnitType.Value == 255;

								if (unitTypeUnknown)
								{
									isCanGateway = MessageBox.Show(Application.Current.MainWindow,
										"Unable to determine connected unit type." + Environment.NewLine + "Is the unit a CAN Gateway?",
										"Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
								}
								else
								{
									isCanGateway = unitInfo.UnitType == 102;
								}
							}

							// Gateways get a mass erase instead of a security clear, and only
							// after the user confirms. Declining leaves the result empty.
							if (isCanGateway)
							{
								if (MessageBox.Show(Application.Current.MainWindow,
									"This will completely erase your device." + Environment.NewLine +
									"Device will need to have bootloader re-programmed." + Environment.NewLine +
									"Do you want to continue?",
									"Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
								{
									if (!port.Str_MassErase())
									{
										result = "An error occurred whilst clearing debug security.";
									}
								}
							}
							else
							{
								// For other units the string from Str_ClearSecurity becomes the
								// result as it is.
								result = port.Str_ClearSecurity();
							}
						}
					}

					// The port is closed only on the single-unit path, because that is the only
					// path that opened it.
					if (port.IsOpen)
					{
						port.Close();
					}
				}
			}
			else
			{
				result = usbUnits.Count > 1
					? "Located multiple units." + Environment.NewLine + Environment.NewLine + "Please remove unrequired units"
					: "Please connect a Velotrak USB device or select the COM port for a serial device.";
			}

			// Every normal return leaves the port set to 115200, whichever branch ran.
			port.Settings.BaudRate = SerialBaudRate.br115200;
			return result;
		}

		#endregion

		#region Update

		/// <summary>
		/// Works on the object returned by Clone, so the later steps that replace FlashData,
		/// MainFirmware or VipsPositionEngineFirmware act on that object. Each pass runs the case
		/// given by step++. Setting step to 3 therefore makes the next pass run case 3, and 255
		/// falls through to default, which finishes. A non-empty result ends the loop at once.
		/// </summary>
		internal static string Update(UpgradeOptions upgradeOptions, UpgradeUnitInformation upgradeFileInfoOriginal, ComPort port)
		{
			UpgradeUnitInformation upgradeFileInfo = upgradeFileInfoOriginal.Clone();
			string result = string.Empty;
			UnitInformation unitInfo = new UnitInformation();
			bool bootloaderFlag = false;
			bool finished = false;
			int step = 0;
			ModuleDefinition connectedUnit = null;
			int unitType = upgradeFileInfo.Module.UnitType;
			// The extension test decides the path. A ".UPGRADE" package goes through CanGateway
			// setup (for types 102–109) and DoUpdateUpgradeFile; any other file goes through
			// SetupDataToUpload and DoUpdate.
			bool isUpgradeFile = upgradeFileInfo.FileName.EndsWith(".UPGRADE", StringComparison.OrdinalIgnoreCase);
			bool isCanGatewayFamily = unitType == 102 || unitType == 104 || unitType == 105 || unitType == 108 || unitType == 109;

			while (string.IsNullOrEmpty(result) && !finished)
			{
				switch (step++)
				{
					case 0:
						// Type 56 first receives a fixed three-byte sequence at 19200, then gets a
						// 500 ms pause before the module's default rate is applied.
						if (unitType == 56)
						{
							port.Settings.BaudRate = SerialBaudRate.br19200;
							port.TxData(new byte[] { 82, 85, 13 });
							Thread.Sleep(500);
						}
						// The module's DefaultBaudRate integer is cast straight to SerialBaudRate,
						// so it must hold one of that enum's values.
						port.Settings.BaudRate = (SerialBaudRate)upgradeFileInfo.Module.DefaultBaudRate;
						break;

					case 1:
						switch (unitType)
						{
							case 102:
							case 105:
								break;
							case 104:
								// stayInBoot 1 makes Reboot keep the VIPS unit in its bootloader.
								// For an STM subtype this also switches the port to even parity.
								Vips.Reboot(port, true, (byte)upgradeFileInfo.SubType, 1);
								// The STM position engine has no bootloader version to read
								if (((byte)upgradeFileInfo.SubType & 0x80) == 0x80)
									step = 3;
								// With bit 0x80 set, step was moved to 3 above, so the next pass
								// skips case 2 and goes straight to identification.
								break;
							case 108:
							case 109:
								Vips.RebootNtripModem(port, true);
								break;
							default:
								// Modules flagged NoBootloaderMode skip this block, so no
								// bootloader entry is attempted for them.
								if (!upgradeFileInfo.Module.ModuleFunctions.HasFlag(ModuleFunctions.NoBootloaderMode))
								{
									ProgressUpdate(Properties.Resources.EnterBootloaderMode);
									if (unitType == 54)
									{
										// Type 54 throws instead of setting a result, so the
										// exception leaves Update and the caller sees no message
										// string.
										throw new NotSupportedException("Str serial products - Enter bootloader");
									}

									if (unitType == 83 || unitType == 73)
									{
										result = VB05_100SPSEnterBootloader(port, upgradeFileInfo);
									}
									else if (unitType == 60 && upgradeFileInfo.SubType == 'S')
									{
										result = port.EnterBootloader_StandardProtocol(upgradeFileInfo.Module) ? string.Empty : Properties.Resources.BootloaderFailed;
										if (string.Equals(result, Properties.Resources.BootloaderFailed))
										{
											// Retry at the higher baud rate
											SerialBaudRate baudRate = port.BaudRate;
											// The original rate is put back after the retry. If
											// the port closed during the retry, it is reopened
											// through MainViewModel.OpenPort.
											port.BaudRate = SerialBaudRate.br230400;
											Thread.Sleep(1000);
											result = port.EnterBootloader_StandardProtocol(upgradeFileInfo.Module) ? string.Empty : Properties.Resources.BootloaderFailed;
											port.BaudRate = baudRate;
											if (!port.IsOpen)
											{
												MainViewModel.OpenPort(port, (byte)unitType, "");
											}
										}
									}
									else
									{
										result = port.EnterBootloader_StandardProtocol(upgradeFileInfo.Module) ? string.Empty : Properties.Resources.BootloaderFailed;
									}
									// A second progress event with the same text follows the
									// attempt, whatever its outcome.
									ProgressUpdate(Properties.Resources.EnterBootloaderMode);

									// For types 83, 73, 78 and 71, a failed entry falls back to
									// quiet mode plus Str_Awake. When the awake succeeds there is
									// a 2 s settle before the next step.
									if (!string.IsNullOrEmpty(result) && (unitType == 83 || unitType == 73 || unitType == 78 || unitType == 71))
									{
										if (unitType != 60 || upgradeFileInfo.SubType != 'S')
										{
											port.SetQuiet_StandardProtocol(true, false, true);
										}
										result = port.Str_Awake() ? string.Empty : Properties.Resources.BootloaderFailed;
										if (string.IsNullOrEmpty(result))
										{
											Thread.Sleep(2000);
										}
									}
									else if (unitType == 60)
									{
										// Type 60 always waits 5 s after its attempt, whether or
										// not it succeeded.
										Thread.Sleep(5000);
									}
								}
								break;
						}

						// A failure to enter the bootloader is not fatal here
						if (!string.IsNullOrEmpty(result))
						{
							result = string.Empty;
						}

						// Uses the same type/subtype test as the absolute-address rule in
						// DoUpdate, but without type 100. These units get an extra second before
						// the version read.
						if ((unitType == 23 && (upgradeFileInfo.SubType == '4' || upgradeFileInfo.SubType == '5' || upgradeFileInfo.SubType == '6' || upgradeFileInfo.SubType == '7'))
							|| (unitType == 5 && upgradeFileInfo.SubType == '2'))
						{
							Thread.Sleep(1000);
						}
						break;

					case 2:
						ProgressUpdate(Properties.Resources.RetrievingBootloaderVersion);
						// The bootloaderFlag filled here is passed to Str_GetSerial in step 3 for
						// units that use the default serial read.
						if (!port.Str_GetBootloaderVersion(unitType, out bootloaderFlag, false))
						{
							result = Properties.Resources.UnableToDetermineBootloaderVersion;
						}
						break;

					case 3:
						{
							ProgressUpdate(Properties.Resources.GetSerialNumber);
							bool unitFlag = false;
							if (isUpgradeFile)
							{
								if (upgradeFileInfo.SetSerialNumber)
								{
									// Only the first entry of SerialList is written. The GPS
									// engine and 65535 arguments are fixed for every call made
									// here.
									SetIdentityViewModel setIdentity = new SetIdentityViewModel(port, upgradeFileInfo, null, MainVM.SetStatusText);
									if (!setIdentity.SetIdentity(port, upgradeFileInfo.Module, (byte)upgradeFileInfo.SubType, new StringBuilder(upgradeFileInfo.SerialList[0].ToString()), false, false, false, GPSEngine.SX2, 65535, ""))
									{
										result = Properties.Resources.FailedToSetSerialNumber;
									}
								}

								if (!isCanGatewayFamily)
								{
									// uint.MaxValue from the unit means no hardware version is
									// stored. That is an error unless the package supplies one,
									// which is written after unlocking.
									uint hardwareVersion = port.Str_GetHardwareVersion(false, ComPort.EncryptionType.None);
									if (hardwareVersion == uint.MaxValue && !upgradeFileInfo.SetHardwareRevision)
									{
										result = Properties.Resources.ErrorHardwareVersionNotSet;
									}
									else if (upgradeFileInfo.SetHardwareRevision)
									{
										if (!port.Str_Unlock(false) || !port.Str_SetHardwareVersion(upgradeFileInfo.HardwareRevision, false))
										{
											result = Properties.Resources.FailedToSetHardwareVersion;
										}
									}
								}
							}

							if (string.IsNullOrEmpty(result))
							{
								if (unitType == 102)
								{
									if (!upgradeFileInfo.SetSerialNumber)
									{
										// The unit is not queried for type 102. The last module
										// with a matching type becomes connectedUnit. The PCB
										// version check reads CanGateway.ConnectedUnit, which
										// CheckForPort must have filled in earlier.
										foreach (ModuleDefinition module in Modules.List.Where(m => m.UnitType == upgradeFileInfo.Module.UnitType))
										{
											connectedUnit = module;
											if (upgradeFileInfo.FileVersion == UpgradeFileVersions.CanGatewayV1_0 && CanGateway.ConnectedUnit.PcbInformation.Version > 1)
											{
												result = Properties.Resources.UpdateFileIsNotForThisUnit + Environment.NewLine + Properties.Resources.HardwareVersionRequiresLaterFirmware;
											}
										}
									}
								}
								else
								{
									bool unitFound;
									switch (unitType)
									{
										case 104:
											// Types 104, 108 and 109 read identity through Vips,
											// type 105 through HdLite, and everything else through
											// Str_GetSerial.
											unitFound = Vips.GetUnitInformation(port, unitInfo, unitType, (byte)upgradeFileInfo.SubType);
											break;
										case 105:
											unitFound = HdLite.GetUnitInformation(port, unitInfo);
											break;
										case 108:
										case 109:
											unitFound = Vips.GetUnitInformation(port, unitInfo, unitType, (byte)upgradeFileInfo.SubType);
											break;
										default:
											unitFound = port.Str_GetSerial(unitInfo, bootloaderFlag, out unitFlag, false);
											break;
									}

									if (unitFound)
									{
										// The module event fires only for a valid unit.
										// connectedUnit is still looked up from the type the unit
										// reported, even when the check fails.
										result = Shared.CheckValidUnit(unitInfo, upgradeFileInfo, unitFlag);
										if (string.IsNullOrEmpty(result))
										{
											OnModuleFound?.Invoke(null, new ModuleFoundEventArgs(unitInfo));
										}
										foreach (ModuleDefinition module in Modules.List.Where(m => m.UnitType == unitInfo.UnitType))
										{
											connectedUnit = module;
										}
									}
									else
									{
										result = Properties.Resources.FailedToFindUnit;
									}
								}

								(Application.Current as App).DebugFileWriteStartOfUpgrade(upgradeFileInfo.FileName, unitInfo);
							}
						}
						break;

					case 4:
						// Raw images are laid out into FlashData here. Packages for types 102–109
						// are decrypted and padded by CanGateway.SetupDataToUpload; other packages
						// need no preparation.
						if (!isUpgradeFile)
						{
							result = SetupDataToUpload(connectedUnit, upgradeFileInfo);
						}
						else if (isCanGatewayFamily)
						{
							// A VIPS subtype with bit 0x80 set means its position engine is
							// upgraded first over the STM path. After that comes a Go command back
							// to the LPC side, and then, if present, the main firmware.
							if (unitType == 104 && ((byte)upgradeFileInfo.SubType & 0x80) == 0x80)
							{
								if (upgradeFileInfo.VipsPositionEngineFirmware.HasValue)
								{
									result = Vips.UpgradeRoverPositionEngine(port, upgradeFileInfo);
									Thread.Sleep(100);
									if (result != "")
									{
										// 255 sends the next pass to default, although the
										// non-empty result already ends the loop.
										step = 255;
										break;
									}
								}

								if (!Vips.Reboot(port, unitType == 104, (byte)upgradeFileInfo.SubType, 0, true))
									result = Properties.Resources.PositionEngineFirmwareFail;

								if (result == "")
								{
									if (upgradeFileInfo.MainFirmware.HasValue)
									{
										if (Vips.EnterLpcMode(port))
										{
											// Clearing bit 7 turns the STM subtype into its LPC
											// subtype, for example 0x81 becomes 0x01, for the
											// reboot and the identity check.
											byte lpcSubType = (byte)(upgradeFileInfo.SubType & 0x7F);
											Vips.Reboot(port, unitType == 104, lpcSubType, 1);
											if (Vips.GetUnitInformation(port, unitInfo, unitType, lpcSubType))
												result = Shared.CheckValidUnit(unitInfo, upgradeFileInfo, false);
											else
												result = Properties.Resources.FailedToFindUnit;
										}
										else
										{
											result = Properties.Resources.FailedToEnterLpcPassThroughMode;
										}
									}
									else
									{
										// Only the position engine was upgraded
										step = 255;
										// With step 255 and an empty result, Update finishes with
										// success after only the position engine was programmed.
										break;
									}
								}
							}

							if (result == "")
							{
								// Runs for every type in the family, including VIPS after its
								// position-engine stage, and replaces MainFirmware with a padded
								// image.
								result = new CanGateway().SetupDataToUpload(connectedUnit, upgradeFileInfo);
							}
						}
						break;

					case 5:
						if (!isUpgradeFile)
						{
							result = DoUpdate(upgradeOptions, connectedUnit, upgradeFileInfo, port);
						}
						else
						{
							result = DoUpdateUpgradeFile(connectedUnit, upgradeFileInfo, port);
						}
						break;

					default:
						finished = true;
						break;
				}
			}

			return result;
		}

		private static string VB05_100SPSEnterBootloader(ComPort port, UpgradeUnitInformation upgradeFileInfo)
		{
			// The non-empty start value makes the loop run at least once. Each pass sets one rate
			// and then tries to enter the bootloader: 115200, 4800, 9600, 19200, 38400, then
			// 230400. The loop stops at the first success. The default pass sets finished but
			// still makes one more attempt at the last rate.
			string result = "not done";
			bool finished = false;
			int step = 0;

			// Try each baud rate until the unit enters the bootloader
			while (!string.IsNullOrEmpty(result) && !finished)
			{
				switch (step++)
				{
					case 0:
						port.BaudRate = SerialBaudRate.br115200;
						break;
					case 1:
						port.BaudRate = SerialBaudRate.br4800;
						break;
					case 2:
						port.BaudRate = SerialBaudRate.br9600;
						break;
					case 3:
						port.BaudRate = SerialBaudRate.br19200;
						break;
					case 4:
						port.BaudRate = SerialBaudRate.br38400;
						break;
					case 5:
						port.BaudRate = SerialBaudRate.br230400;
						// If the port closed, the rate is set back to 115200 before reopening, so
						// the attempt on this pass runs at 115200 and not at 230400.
						if (!port.IsOpen)
						{
							port.BaudRate = SerialBaudRate.br115200;
							MainViewModel.OpenPort(port, (byte)upgradeFileInfo.Module.UnitType, "");
						}
						break;
					default:
						finished = true;
						break;
				}

				ProgressUpdate(string.Format(Properties.Resources.AutoDetectBaudRate, port.BaudRate.LocalisedString(false)), 0, 0);
				port.SetQuiet_StandardProtocol(true, false, true);
				result = port.EnterBootloader_StandardProtocol(upgradeFileInfo.Module) ? string.Empty : Properties.Resources.BootloaderFailed;
			}

			// The port is left at 115200 whatever rate succeeded.
			port.BaudRate = SerialBaudRate.br115200;
			return result;
		}

		/// <summary>
		/// Programs a raw flash image in ten steps: unlock, initialise, erase, initialise, write,
		/// initialise, read back and compare, write the checksum, reset, and restart GPS for types
		/// 73 and 83. Overall progress runs 0–33 during erase, 33–66 during writing and 66–100
		/// during verification. The first failure stops the sequence and its message is returned.
		/// </summary>
		private static string DoUpdate(UpgradeOptions upgradeOptions, ModuleDefinition connectedUnit, UpgradeUnitInformation upgradeFileInfo, ComPort port)
		{
			App app = Application.Current as App;
			bool eraseApplication = false;
			// Must match the same test in SetupDataToUpload, which decides where FlashData places
			// the records.
			bool usesAbsoluteAddress = (connectedUnit.UnitType == 23 && (upgradeFileInfo.SubType == '4' || upgradeFileInfo.SubType == '5' || upgradeFileInfo.SubType == '6' || upgradeFileInfo.SubType == '7'))
				|| (connectedUnit.UnitType == 5 && upgradeFileInfo.SubType == '2')
				|| connectedUnit.UnitType == 100;
			bool isArm = connectedUnit.Processor == Processor.Arm;
			// On ARM parts every address packet begins with 0x40. Elsewhere it begins with 0.
			byte addressPrefix = isArm ? (byte)0x40 : (byte)0;
			uint maxReadChunk = 1024;
			uint minReadChunk = 32;
			uint chunkSize = 1024;
			string result = string.Empty;
			bool finished = false;
			int crcCount = 0;
			byte[] aCrc = new byte[4];
			uint crcTemp = 0;
			uint checksum = 0;
			int step = 0;
			// The defaults of 6 sectors and size 512 apply to ARM. Type 83 uses 4 and 8, and other
			// non-ARM units use 8 and 128. Non-ARM absolute-address units erase the whole
			// application instead of sectors.
			short sectorCount = 6;
			short eraseSize = 512;
			// The last byte of FlashData is never sent. For a 524288-byte image, dataLength is
			// 524287.
			int dataLength = upgradeFileInfo.FlashData.Length - 1;
			int transferLength = dataLength;

			if (!isArm)
			{
				if (connectedUnit.UnitType == 83)
				{
					sectorCount = 4;
					eraseSize = 8;
				}
				else
				{
					if (usesAbsoluteAddress)
					{
						eraseApplication = true;
					}
					sectorCount = 8;
					eraseSize = 128;
				}
			}
			else
			{
				// For ARM, the 770048-byte image gives 770047 - 0x7FFFF = 245760 as the length
				// passed to the transfer initialisation.
				transferLength -= 0x7FFFF;
			}

			double currentProgress = 0;
			double totalProgress = 0;
			List<byte> packet = new List<byte>();
			List<byte> readData = null;
			// Non-ARM units that use relative addressing have 0x400000 added to every address.
			uint addressOffset = isArm || usesAbsoluteAddress ? 0u : 0x400000u;
			// The start address combines the first record's Offset as the upper 16 bits with
			// Address plus LinearOffset as the lower bits. For example, Offset 0x0001 and Address
			// 0x2000 give 0x00012000, which becomes 0x00412000 once the relative offset is added.
			uint address = (upgradeFileInfo.StrData[0].Offset << 16) | (uint)(upgradeFileInfo.StrData[0].Address + upgradeFileInfo.StrData[0].LinearOffset);
			uint baseAddress = usesAbsoluteAddress ? address : 0u;
			address += addressOffset;
			// The start address and offset are kept so the verification pass in step 6 reads from
			// the same addresses that step 4 wrote.
			uint startAddress = address;
			uint startOffset = addressOffset;
			uint dataIndex;
			uint chunkLength = 0;
			bool inRegion;
			bool downloaded;
			int retries;

			while (string.IsNullOrEmpty(result) && !finished)
			{
				switch (step++)
				{
					case 0:
						if (!port.Str_Unlock(false))
						{
							result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.MemoryUnlockFail;
						}
						break;

					case 1:
						ProgressUpdate(Properties.Resources.ErasingFlash);
						if (!port.Str_InitialiseTransfer(sectorCount, false))
						{
							result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToInitialiseTransfer;
						}
						break;

					case 2:
						if (!eraseApplication)
						{
							currentProgress = 0;
							totalProgress = 0;
							// After each successful erase the size argument halves: 128, 64, …, 1
							// across 8 sectors, or 512 down to 16 across 6 on ARM. Progress
							// reaches 100 at the last sector, for example sector 7 * 100 / 7.
							for (int sector = 0; sector < sectorCount; sector++)
							{
								Thread.Sleep(100);
								if (port.Str_Erase(eraseSize, false))
								{
									eraseSize >>= 1;
									currentProgress = (double)(sector * 100) / (sectorCount - 1);
									totalProgress = currentProgress / 3;
									ProgressUpdate(Properties.Resources.ErasingFlash, currentProgress, totalProgress);
								}
								else
								{
									result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseFlash;
									app.DebugFileWriteLine(string.Format("Failed to erase sector {0} of {1}", sector + 1, sectorCount));
									break;
								}
							}
						}
						else
						{
							if (!port.Str_EraseApplication(false, ComPort.EncryptionType.None))
							{
								result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseFlash;
								app.DebugFileWriteLine("Failed to erase application");
							}
						}
						break;

					case 3:
						ProgressUpdate(Properties.Resources.UpdatingFlash, 0, totalProgress);
						if (!port.Str_InitialiseTransfer(transferLength, false))
						{
							result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToInitialiseTransfer;
						}
						break;

					case 4:
						dataIndex = 0;
						crcCount = 0;
						crcTemp = 0;
						checksum = 0;
						while (dataLength - dataIndex > 0 && string.IsNullOrEmpty(result))
						{
							// Chunks are up to 1024 bytes. The final chunk carries whatever
							// remains.
							chunkLength = dataLength - dataIndex < chunkSize ? (uint)dataLength - dataIndex : chunkSize;

							if (isArm)
							{
								// On ARM, addresses from 0x40000 to 0xBFFFF are skipped. The data
								// index and the address still advance past them, so FlashData
								// stays aligned with flash.
								inRegion = address < 0x40000 || address >= 0xC0000;
							}
							else if (usesAbsoluteAddress)
							{
								inRegion = address < dataLength + addressOffset + baseAddress;
							}
							else
							{
								inRegion = address < dataLength + addressOffset;
							}

							downloaded = false;
							if (inRegion)
							{
								// The packet is the prefix byte, then the low 24 bits of the
								// address most significant first, then the data. For 0x00412000
								// the address bytes are 0x41, 0x20, 0x00.
								packet = new List<byte>((int)chunkLength + 4) { addressPrefix };
								for (int i = 0; i < 3; i++)
								{
									packet.Add((byte)(address >> (8 * (2 - i))));
								}

								// A chunk that is all 0xFF is counted as downloaded without
								// sending. Its bytes still go into the running checksum.
								bool hasData = false;
								for (int i = 0; i < chunkLength; i++)
								{
									byte value = upgradeFileInfo.FlashData[dataIndex + i];
									if (!hasData)
									{
										hasData = value != 0xFF;
									}
									packet.Add(value);
									CalculateChecksum(value, aCrc, ref checksum, ref crcCount, ref crcTemp);
								}

								// Post-decrementing from 2 allows three attempts, at retries
								// values 2, 1 and 0, before giving up.
								retries = 2;
								while (!downloaded && retries-- >= 0)
								{
									app.DebugFileWriteLine(string.Format("Programming address 0x{0}", address.ToString("X8")));
									downloaded = hasData ? port.Str_Download(packet, false, ComPort.EncryptionType.None) : true;
									if (!downloaded)
									{
										app.DebugFileWriteLine(string.Format("Error programming address 0x{0}", address.ToString("X8")));
									}
								}

								if (!downloaded && string.IsNullOrEmpty(result))
								{
									result = Properties.Resources.FlashFail;
									app.DebugFileWriteLine(string.Format("Failed to program address 0x{0}", address.ToString("X8")));
								}
							}

							dataIndex += chunkLength;
							// The divisor is dataLength - 1, so the final figure can pass 100
							// slightly, for example 524287 * 100 / 524286.
							currentProgress = (double)(dataIndex * 100) / (dataLength - 1);
							totalProgress = currentProgress / 3 + 33;
							ProgressUpdate(Properties.Resources.UpdatingFlash, currentProgress, totalProgress);
							Helper.WaitForPriority();
							address += chunkLength;
							if (downloaded)
							{
								// The per-type pause follows only chunks counted as downloaded,
								// blank ones included.
								Delay(connectedUnit.UnitType);
							}
						}
						break;

					case 5:
						ProgressUpdate(Properties.Resources.ReadingFlash, 0, totalProgress);
						if (!port.Str_InitialiseTransfer(transferLength, false))
						{
							result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToInitialiseTransfer;
						}
						break;

					case 6:
						{
							string readError = string.Empty;
							// The address, offset and index are reset so the read-back covers
							// exactly the range that was written.
							address = startAddress;
							addressOffset = startOffset;
							dataIndex = 0;
							packet = new List<byte>(6);
							readData = null;
							bool readOk;
							while (dataLength - dataIndex > 0 && string.IsNullOrEmpty(result))
							{
								chunkSize = maxReadChunk;
								readOk = false;
								inRegion = true;
								chunkLength = dataLength - dataIndex < chunkSize ? (uint)dataLength - dataIndex : chunkSize;

								// Halve the read size on each read failure
								while (!readOk && chunkSize > minReadChunk)
								{
									// Each failed read halves chunkSize. The tries are therefore
									// 1024, 512, 256, 128 and 64, and once chunkSize reaches 32
									// the loop stops with readOk still false.
									chunkLength = dataLength - dataIndex < chunkSize ? (uint)dataLength - dataIndex : chunkSize;

									if (isArm)
									{
										inRegion = address < 0x40000 || address >= 0xC0000;
									}
									else
									{
										inRegion = address < dataLength + addressOffset;
									}

									if (inRegion)
									{
										packet.Clear();
										packet.Add(addressPrefix);
										for (int i = 0; i < 3; i++)
										{
											packet.Add((byte)(address >> (8 * (2 - i))));
										}
										// The read request adds a two-byte big-endian length to
										// the address header, for example 1024 becomes 0x04, 0x00.
										packet.Add((byte)(chunkLength >> 8));
										packet.Add((byte)chunkLength);

										readOk = port.Str_Upload(packet, out readData, false, app.debugFile, ComPort.EncryptionType.None);
										if (readOk)
										{
											for (int i = 0; i < readData.Count; i++)
											{
												// The first mismatching byte sets the result and is
												// logged together with the written and read values.
												// That sets readOk, and the non-empty result ends
												// the outer loop.
												if (readData[i] != upgradeFileInfo.FlashData[dataIndex + i])
												{
													result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.UploadDataVerifyFail;
													string message = new StringBuilder()
														.AppendLine("Failed program verification address 0x" + address.ToString("X8"))
														.AppendLine("Data written 0x" + upgradeFileInfo.FlashData[dataIndex + i].ToString("X2") + "     Data read 0x" + readData[i].ToString("X2"))
														.ToString();
													port.LogOnError.ExtraInfo.Add(message);
													app.DebugFileWriteLine(message);
													break;
												}
											}
										}
										else
										{
											port.LogOnError.ExtraInfo.Add("Error reading address 0x" + address.ToString("X8"));
											readError = "Error reading address 0x" + address.ToString("X8");
											app.DebugFileWriteLine(readError);
											Delay(connectedUnit.UnitType);
											chunkSize >>= 1;
										}
									}
									else
									{
										readOk = true;
									}
								}

								if (!readOk)
								{
									result = string.IsNullOrEmpty(readError) ? "Failed program verification. Unable to read data" : readError;
								}

								// The index advances by the length of the last chunk tried, which
								// is the chunk that succeeded when readOk is true.
								dataIndex += chunkLength;
								currentProgress = (double)(dataIndex * 100) / (dataLength - 1);
								totalProgress = currentProgress / 3 + 66;
								ProgressUpdate(Properties.Resources.ReadingFlash, currentProgress, totalProgress);
								Helper.WaitForPriority();
								address += chunkLength;
								if (inRegion)
								{
									Delay(connectedUnit.UnitType);
								}
							}
						}
						break;

					case 7:
						{
							ProgressUpdate(Properties.Resources.WriteChecksum, 0, 100);
							// Negating in unsigned arithmetic makes the image's word sum plus this
							// value wrap to zero. For example, a sum of 0x00000010 is stored as
							// 0xFFFFFFF0.
							checksum = 0u - checksum;
							packet.Clear();
							packet.Add(addressPrefix);

							// The checksum goes in the last four bytes of the image area: 0xC3FFC
							// on ARM, otherwise 0x3FFFC (type 83) or 0x7FFFC plus the address
							// offset, for example 0x47FFFC.
							uint checksumAddress = 0xC3FFC;
							if (!isArm)
							{
								if (connectedUnit.UnitType == 83)
								{
									checksumAddress = 0x3FFFC + addressOffset;
								}
								else
								{
									checksumAddress = 0x7FFFC + addressOffset;
								}
							}

							for (int i = 0; i < 3; i++)
							{
								packet.Add((byte)(checksumAddress >> (8 * (2 - i))));
							}
							// The checksum is written least significant byte first. The read-back
							// below rebuilds it in the same order before comparing.
							for (int i = 0; i < 4; i++)
							{
								packet.Add((byte)(checksum >> (8 * i)));
							}

							app.DebugFileWriteLine(string.Format("Programming address 0x{0}", checksumAddress.ToString("X8")));
							if (port.Str_Download(packet, false, ComPort.EncryptionType.None))
							{
								// Read the checksum back
								packet.Clear();
								packet.Add(addressPrefix);
								for (int i = 0; i < 3; i++)
								{
									packet.Add((byte)(checksumAddress >> (8 * (2 - i))));
								}
								// The read request asks for four bytes at the checksum address,
								// with length bytes 0x00, 0x04.
								packet.Add(0);
								packet.Add(4);

								if (port.Str_Upload(packet, out readData, false, (TextWriter)null, ComPort.EncryptionType.None) && readData.Count == 4)
								{
									uint readChecksum = 0;
									for (int i = 3; i >= 0; i--)
									{
										readChecksum <<= 8;
										readChecksum |= readData[i];
									}

									if (checksum != readChecksum)
									{
										app.DebugFileWriteLine("Failed to write checksum - verification fail");
										result = Properties.Resources.UploadDataVerifyFail;
									}
								}
								else
								{
									app.DebugFileWriteLine("Failed to read checksum");
									result = Properties.Resources.FlashFail;
								}
							}
							else
							{
								result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.WriteChecksumFail;
							}
						}
						break;

					case 8:
						if (!port.Str_Reset())
						{
							app.DebugFileWriteLine("Reset fail.");
							result = Properties.Resources.UpdateFail + Environment.NewLine + Properties.Resources.FailedToUpdateUnit;
						}
						break;

					case 9:
						// Types 73 and 83 were put into quiet mode during bootloader entry. This
						// step calls StopGPS with false and clears quiet mode again.
						if (connectedUnit.UnitType == 73 || connectedUnit.UnitType == 83)
						{
							ProgressUpdate(Properties.Resources.StartGps, 0, 0);
							port.StopGPS(false, true);
							port.SetQuiet_StandardProtocol(false, false, true);
						}
						break;

					default:
						finished = true;
						break;
				}
			}

			return result;
		}

		private static string DoUpdateUpgradeFile(ModuleDefinition connectedUnit, UpgradeUnitInformation upgradeFileInfo, ComPort port)
		{
			// Only the main firmware image is programmed. A package that also holds a bootloader,
			// front-panel or other image throws NotSupportedException, and the checks run in that
			// order. result starts as null and the inner overload writes into it by reference.
			string result = null;

			if (upgradeFileInfo.Bootloader.HasValue)
			{
				throw new NotSupportedException("DoUpdateUpgradeFile - Bootloader image not supported");
			}

			if (upgradeFileInfo.MainFirmware.HasValue)
			{
				DoUpdateUpgradeFile(connectedUnit, upgradeFileInfo.MainFirmware.Value, port, upgradeFileInfo.TdesIV, ref result);
			}

			if (upgradeFileInfo.FrontPanel.HasValue)
			{
				throw new NotSupportedException("DoUpdateUpgradeFile - FrontPanel image not supported");
			}

			if (upgradeFileInfo.Xylinx.HasValue)
			{
				throw new NotSupportedException("DoUpdateUpgradeFile - Xylinx image not supported");
			}

			return result;
		}

		/// <summary>
		/// Programs one image from a package. The family types 102–109 erase a sector mask and then
		/// verify by reading back; other units erase numbered 128k sectors and rely on
		/// Str_Initialise, the checksum and DownloadEnd. stageCount splits overall progress into
		/// thirds (erase, write, read-back) or halves (erase, write). TDES is used when the module
		/// has the TdesEncryption flag.
		/// </summary>
		private static void DoUpdateUpgradeFile(ModuleDefinition connectedUnit, UpgradeFileInfo fileInfo, ComPort port, byte[] ivValue, ref string result)
		{
			App app = Application.Current as App;
			ulong sectors = 0;
			ulong imageLength;
			bool finished = false;
			int step = 0;
			double currentProgress = 0;
			double totalProgress = 0;
			bool success;
			bool isCanGateway = connectedUnit.UnitType == 102;
			bool isVips = connectedUnit.UnitType == 104;
			bool isHdLite = connectedUnit.UnitType == 105;
			bool isNtripModem = connectedUnit.UnitType == 108;
			bool isAudibleSensor = connectedUnit.UnitType == 109;
			bool isCanGatewayFamily = isCanGateway || isHdLite || isVips || isNtripModem || isAudibleSensor;
			double stageCount = isCanGatewayFamily ? 3 : 2;
			ComPort.EncryptionType encryption = connectedUnit.ModuleFunctions.HasFlag(ModuleFunctions.TdesEncryption) ? ComPort.EncryptionType.TDES : ComPort.EncryptionType.None;
			int lastDataIndex;

			// Maps the image type to its failure message and appends the reason when one is given.
			// It returns null for other types, which is why callers write "?? result".
			string ImageFailure(string reason)
			{
				string failure;
				switch (fileInfo.FileType)
				{
					case UpgradeFileInfoType.MainFirmware:
						failure = Properties.Resources.MainFirmwareFail;
						break;
					case UpgradeFileInfoType.Bootloader:
						failure = Properties.Resources.BootloaderFail;
						break;
					case UpgradeFileInfoType.FrontPanel:
						failure = Properties.Resources.FrontPanelFail;
						break;
					case UpgradeFileInfoType.Xylinx:
						failure = Properties.Resources.XylinxFail;
						break;
					default:
						return null;
				}
				return reason == null ? failure : failure + Environment.NewLine + reason;
			}

			// Family units take the image length from their application layout. Sector size is 32k
			// by default, 4k for HD Lite and 256k for NTRIP modem and audible sensor.
			if (isCanGatewayFamily)
			{
				CanGateway.FlashLayoutEntryDefinition appLayout = new CanGateway().GetApplicationEntryDefinition();
				if (isHdLite)
					appLayout = HdLite.ApplicationEntryDefinition;
				if (isNtripModem || isAudibleSensor)
					appLayout = Vips.NtripModemApplicationEntryDefinition;

				imageLength = appLayout.Length;

				int sectorSizeKb = 32;
				if (isHdLite)
					sectorSizeKb = 4;
				else if (isNtripModem || isAudibleSensor)
					sectorSizeKb = 256;

				// The layout length must be a whole number of sectors. For example, 0x20000 is
				// exactly four 32k sectors.
				if (imageLength % (ulong)(sectorSizeKb * 1024L) != 0)
				{
					throw new ArgumentException(string.Format("DoUpdateUpgradeFile - image size must be divisible by {0}k", sectorSizeKb));
				}

				// Build a bit mask of the sectors covered by the application
				sectors = 0;
				// Bit n is set when sector n starts inside the region, checked over 16 sectors.
				// The gateway layout (0x8000, length 0x20000) gives bits 1–4, which is 0x1E; HD
				// Lite gives bits 4–15, which is 0xFFF0; NTRIP gives 0xFFFF.
				ulong sectorBit = 1;
				for (int sector = 0; sector < 16; sector++)
				{
					int sectorAddress = sectorSizeKb * 1024 * sector;
					if (sectorAddress >= appLayout.StartOffset && sectorAddress < appLayout.StartOffset + appLayout.Length)
					{
						sectors |= sectorBit;
					}
					sectorBit <<= 1;
				}
			}
			else
			{
				// For other units the erase and initialise length is twice the unencrypted length,
				// and it must fit in 32 bits.
				imageLength = fileInfo.UnEncryptedLength * 2ul;

				if (fileInfo.FileType != UpgradeFileInfoType.MainFirmware && fileInfo.FileType != UpgradeFileInfoType.Bootloader)
				{
					throw new ArgumentException("DoUpdateUpgradeFile - image must be for Main firmware or bootloader");
				}

				if (fileInfo.StartAddress > uint.MaxValue)
				{
					throw new ArgumentOutOfRangeException(string.Format("DoUpdateUpgradeFile - Image address (0x{0}) exceeds maximum value", fileInfo.StartAddress.ToString("X16")));
				}

				if (imageLength > uint.MaxValue)
				{
					throw new ArgumentOutOfRangeException(string.Format("DoUpdateUpgradeFile - Data length (0x{0}) exceeds maximum value", imageLength.ToString("X16")));
				}

				// 128k sectors
				sectors = imageLength / 0x20000;
				// Rounds up to whole 128k sectors. For example, 0x50000 bytes gives 2 with a
				// remainder, so 3 sectors.
				if (sectors * 0x20000 < imageLength)
				{
					sectors++;
				}

				ulong maxSectors = 0;
				switch (fileInfo.FileType)
				{
					case UpgradeFileInfoType.MainFirmware:
						maxSectors = 121;
						break;
					case UpgradeFileInfoType.Bootloader:
						maxSectors = 7;
						break;
				}

				// The count must be strictly below the limit, so main firmware can use up to 120
				// sectors and a bootloader up to 6.
				if (sectors >= maxSectors)
				{
					throw new ArgumentOutOfRangeException("DoUpdateUpgradeFile - Sector count out of valid range");
				}
			}

			lastDataIndex = 0;
			uint dataIndex;
			uint chunkLength;
			uint chunkSize;
			uint address;
			int dataLength;
			int retries;

			while (string.IsNullOrEmpty(result) && !finished)
			{
				switch (step++)
				{
					case 0:
						if (!port.Str_Unlock(false))
						{
							result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.MemoryUnlockFail;
						}
						break;

					case 1:
						ProgressUpdate(Properties.Resources.ErasingFlash);
						currentProgress = 0;
						if (isCanGatewayFamily)
						{
							// The 16-bit mask is passed as a short. A mask such as 0xFFF0 becomes
							// a negative number, but its bit pattern is unchanged.
							if (!port.Str_Erase((short)sectors, false))
							{
								result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseFlash;
							}
							else
							{
								currentProgress = 100;
								totalProgress = currentProgress / stageCount;
								ProgressUpdate(Properties.Resources.ErasingFlash, currentProgress, totalProgress);
								Helper.WaitForPriority();
							}
						}
						else
						{
							if (port.Str_InitialiseTransfer((int)sectors, false))
							{
								// Sectors are erased one at a time, and progress is reported after
								// each one.
								for (short sector = 0; sector < (short)sectors; sector++)
								{
									// Bootloader sectors follow the 120 application sectors
									if (!port.Str_EraseSectorNumber(fileInfo.FileType == UpgradeFileInfoType.Bootloader ? (short)(sector + 120) : sector, false))
									{
										result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseFlash;
										break;
									}
									currentProgress = 100d * (sector + 1) / sectors;
									totalProgress = currentProgress / stageCount;
									ProgressUpdate(Properties.Resources.ErasingFlash, currentProgress, totalProgress);
									Helper.WaitForPriority();
								}
							}
							else
							{
								result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseFlash;
							}
						}
						break;

					case 2:
						ProgressUpdate(Properties.Resources.UpdatingFlash, 0, totalProgress);
						if (!isCanGatewayFamily)
						{
							// Non-family units need both the transfer length and the start
							// address, image length and IV before any data is written.
							if (!port.Str_InitialiseTransfer(fileInfo.Data.Length, false) || !port.Str_Initialise((int)fileInfo.StartAddress, (int)imageLength, ivValue, false))
							{
								result = ImageFailure(Properties.Resources.FailedToInitialiseTransfer) ?? result;
							}
						}
						break;

					case 3:
						dataIndex = 0;
						dataLength = fileInfo.Data.Length;
						// Types 102, 104 and 105 take 256-byte chunks; the others take 1024.
						chunkSize = isCanGateway || isVips || isHdLite ? 256u : 1024u;
						address = (uint)fileInfo.StartAddress;
						while (dataLength - dataIndex > 0 && string.IsNullOrEmpty(result))
						{
							chunkLength = dataLength - dataIndex < chunkSize ? (uint)dataLength - dataIndex : chunkSize;

							List<byte> packet = new List<byte>((int)chunkLength + 4);
							// The header here is a full 4-byte big-endian address, unlike the
							// prefix byte plus 3 address bytes used in DoUpdate.
							for (int i = 3; i >= 0; i--)
							{
								packet.Add((byte)(address >> (8 * i)));
							}

							bool hasData = false;
							for (int i = 0; i < chunkLength; i++)
							{
								packet.Add(fileInfo.Data[dataIndex + i]);
								if (packet[packet.Count - 1] != 0xFF)
									hasData = true;
							}

							// Blank chunks are not sent
							success = false;
							// Up to three attempts, as in DoUpdate. A blank chunk succeeds on the
							// first pass without sending.
							retries = 2;
							while (!success && retries-- >= 0)
							{
								success = !hasData || port.Str_Download(packet, false, encryption);
							}

							if (!success && string.IsNullOrEmpty(result))
							{
								result = ImageFailure(null) ?? result;
							}

							dataIndex += chunkLength;
							// Remembers where the last non-blank chunk ends. NTRIP modem and
							// audible sensor read back only up to this point.
							if (hasData)
								lastDataIndex = (int)dataIndex;
							currentProgress = (double)(dataIndex * 100) / (dataLength - 1);
							totalProgress = currentProgress / stageCount + 100d / stageCount;
							address += chunkLength;
							ProgressUpdate(Properties.Resources.UpdatingFlash, currentProgress, totalProgress);
							Helper.WaitForPriority();
							// Types 60, 108 and 109 skip the pause between chunks.
							if (success && connectedUnit.UnitType != 60 && connectedUnit.UnitType != 108 && connectedUnit.UnitType != 109)
							{
								Delay(connectedUnit.UnitType);
							}
						}
						break;

					case 4:
						if (isCanGatewayFamily)
						{
							dataIndex = 0;
							dataLength = isNtripModem || isAudibleSensor ? lastDataIndex : fileInfo.Data.Length;
							chunkSize = isNtripModem || isAudibleSensor ? 1024u : 256u;
							address = (uint)fileInfo.StartAddress;
							List<byte> request = new List<byte>(4);
							List<byte> readData = null;
							string readError = null;
							string previousReadError = null;
							// The read-back runs only for family units. It compares each decrypted
							// chunk with the file data at the same offset.
							while (dataLength - dataIndex > 0 && string.IsNullOrEmpty(result))
							{
								chunkLength = dataLength - dataIndex < chunkSize ? (uint)dataLength - dataIndex : chunkSize;

								request.Clear();
								for (int i = 3; i >= 0; i--)
								{
									request.Add((byte)(address >> (8 * i)));
								}
								request.Add((byte)(chunkLength >> 8));
								request.Add((byte)chunkLength);

								success = false;
								retries = 2;
								while (!success && retries-- >= 0)
								{
									success = port.Str_Upload(request, out readData, false, (TextWriter)null, encryption);
								}

								if (success)
								{
									if (encryption == ComPort.EncryptionType.TDES)
										readData = new TripleDESEncryption().Decrypt(readData);

									for (int i = 0; i < readData.Count; i++)
									{
										if (readData[i] != fileInfo.Data[i + dataIndex])
										{
											result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.UploadDataVerifyFail;
											app.DebugFileWriteLine("Failed program verification address 0x" + address.ToString("X8") + Environment.NewLine +
												"Data written 0x" + fileInfo.Data[dataIndex + i].ToString("X2") + "   Data read 0x" + readData[i].ToString("X2"));
											break;
										}
									}
								}
								else
								{
									// Fail if the same address cannot be read twice
									readError = "Error reading address 0x" + address.ToString("X8");
									// Address and index advance only on success, so a failed chunk
									// is retried at the same address with half the size. chunkSize
									// is not restored afterwards. A second failure at the same
									// address ends the pass.
									if (Equals(previousReadError, readError))
									{
										result = readError;
									}
									previousReadError = readError;
									app.DebugFileWriteLine(readError);
									Delay(connectedUnit.UnitType);
									chunkSize >>= 1;
								}

								if (success)
								{
									address += chunkLength;
									dataIndex += chunkLength;
								}
								currentProgress = (double)(dataIndex * 100) / (dataLength - 1);
								totalProgress = currentProgress / stageCount + 2 * (100d / stageCount);
								ProgressUpdate(Properties.Resources.ReadingFlash, currentProgress, totalProgress);
								Helper.WaitForPriority();
								if (success && connectedUnit.UnitType != 60 && connectedUnit.UnitType != 108 && connectedUnit.UnitType != 109)
								{
									Delay(connectedUnit.UnitType);
								}
							}
						}
						break;

					case 5:
						if (isCanGatewayFamily)
						{
							// The unit checksums its application region. Because
							// CanGateway.SetupDataToUpload stored the negated word sum in the
							// region's last four bytes, a correct image sums to zero.
							CanGateway.FlashLayoutEntryDefinition checkLayout = isHdLite ? HdLite.ApplicationEntryDefinition : new CanGateway().GetApplicationEntryDefinition();
							int layoutChecksum;
							if (port.Str_GetChecksum((int)checkLayout.StartOffset, (int)(checkLayout.StartOffset + checkLayout.Length), out layoutChecksum, false))
							{
								if (layoutChecksum != 0)
								{
									result = Properties.Resources.MainFirmwareFail;
								}
							}
							else
							{
								result = Properties.Resources.MainFirmwareFail;
							}
						}
						else
						{
							// For other units the local sum uses CalculateChecksum over the
							// decrypted file data. It is compared, cast to int, with the value the
							// unit reports for the programmed range.
							int crcCount = 0;
							byte[] aCrc = new byte[4];
							uint crcTemp = 0;
							uint calculatedChecksum = 0;
							int unitChecksum;
							if (port.Str_GetChecksum((int)fileInfo.StartAddress, (int)(fileInfo.StartAddress + imageLength), out unitChecksum, false))
							{
								foreach (byte value in UpgradeFile.DecryptData(fileInfo.Data, ivValue))
								{
									CalculateChecksum(value, aCrc, ref calculatedChecksum, ref crcCount, ref crcTemp);
								}
								success = (int)calculatedChecksum == unitChecksum;
							}
							else
							{
								success = false;
							}

							if (!success)
							{
								result = ImageFailure(null) ?? result;
							}
						}
						break;

					case 6:
						// Only non-family units get DownloadEnd, and a failure there is reported
						// as a checksum failure.
						if (!isCanGatewayFamily && !port.Str_DownloadEnd(false, ComPort.EncryptionType.None))
						{
							result = ImageFailure(Properties.Resources.ChecksumFail) ?? result;
						}
						break;

					case 7:
						if (!port.Str_Reset())
						{
							result = Properties.Resources.UpdateFail + Environment.NewLine + Properties.Resources.FailedToUpdateUnit;
						}
						break;

					case 8:
						if (connectedUnit.UnitType == 73 || connectedUnit.UnitType == 83)
						{
							ProgressUpdate(Properties.Resources.StartGps, 0, 0);
							port.StopGPS(false, true);
							port.SetQuiet_StandardProtocol(false, false, true);
						}
						break;

					default:
						finished = true;
						break;
				}
			}

			// Append the unit's own error code
			if (!string.IsNullOrEmpty(result) && isCanGatewayFamily)
			{
				// A code starting with "0 - " is dropped. Any other code is appended to the
				// message on a new line.
				string errorCode = port.GetLastErrorCode();
				if (errorCode.StartsWith("0 - "))
					errorCode = "";
				if (!string.IsNullOrEmpty(errorCode))
					result = result + Environment.NewLine + errorCode;
			}
		}

		/// <summary>
		/// Gathers four bytes at a time and adds them to the running sum as one little-endian word,
		/// wrapping at 2^32. For example, the bytes 01 02 03 04 add 0x04030201. The caller keeps
		/// aCrc, crcCount and crcTemp between calls. One to three trailing bytes that never fill a
		/// word are not added.
		/// </summary>
		private static void CalculateChecksum(byte data, byte[] aCrc, ref uint calculatedChecksum, ref int crcCount, ref uint crcTemp)
		{
			aCrc[crcCount++] = data;
			if (crcCount > 3)
			{
				crcTemp = 0;
				crcCount = 3;
				for (; crcCount >= 0; crcCount--)
				{
					crcTemp <<= 8;
					crcTemp |= aCrc[crcCount];
				}
				calculatedChecksum += crcTemp;
				crcCount = 0;
			}
		}

		/// <summary>
		/// Waits 250 ms after a chunk for types 55, 61, 64, 65, 66 and 68, and 50 ms for every
		/// other type.
		/// </summary>
		private static void Delay(int unitType)
		{
			switch (unitType)
			{
				case 55:
				case 61:
				case 64:
				case 65:
				case 66:
				case 68:
					Thread.Sleep(250);
					break;
				default:
					Thread.Sleep(50);
					break;
			}
		}

		/// <summary>
		/// Builds FlashData as an image filled with 0xFF, sized by unit: 770048 (ARM), 262144 (type
		/// 83), 491520 (absolute addressing) or 524288. Each StrData record is copied at its
		/// address relative to the first record. For example, with a first record at 0x1000, a
		/// record at 0x1800 lands at index 0x800.
		/// </summary>
		private static string SetupDataToUpload(ModuleDefinition connectedUnit, UpgradeUnitInformation upgradeFileInfo)
		{
			bool usesAbsoluteAddress = (connectedUnit.UnitType == 23 && (upgradeFileInfo.SubType == '4' || upgradeFileInfo.SubType == '5' || upgradeFileInfo.SubType == '6' || upgradeFileInfo.SubType == '7'))
				|| (connectedUnit.UnitType == 5 && upgradeFileInfo.SubType == '2')
				|| connectedUnit.UnitType == 100;
			bool isArm = connectedUnit.Processor == Processor.Arm;
			string result = string.Empty;

			if (isArm)
			{
				upgradeFileInfo.FlashData = new byte[770048];
			}
			else if (connectedUnit.UnitType == 83)
			{
				upgradeFileInfo.FlashData = new byte[262144];
			}
			else if (usesAbsoluteAddress)
			{
				upgradeFileInfo.FlashData = new byte[491520];
			}
			else
			{
				upgradeFileInfo.FlashData = new byte[524288];
			}

			for (int i = 0; i < upgradeFileInfo.FlashData.Length; i++)
			{
				upgradeFileInfo.FlashData[i] = 0xFF;
			}

			uint addressOffset = isArm || usesAbsoluteAddress ? 0u : 0x400000u;
			uint startAddress = (upgradeFileInfo.StrData[0].Offset << 16) | (uint)(upgradeFileInfo.StrData[0].Address + upgradeFileInfo.StrData[0].LinearOffset);
			startAddress += addressOffset;
			uint address = 0;

			foreach (StrData strData in upgradeFileInfo.StrData)
			{
				address = (strData.Offset << 16) | (uint)(strData.Address + strData.LinearOffset);
				address = address - startAddress + addressOffset;

				// A record that starts beyond the image only beeps and is skipped. A record that
				// starts before the first one wraps around in unsigned arithmetic and lands here
				// as well. A record that starts inside but runs past the end is cut off.
				if (address >= upgradeFileInfo.FlashData.Length)
				{
					SystemSounds.Beep.Play();
				}
				else
				{
					for (int i = 0; i < strData.Data.Length; i++)
					{
						if (address + i < upgradeFileInfo.FlashData.Length)
						{
							upgradeFileInfo.FlashData[address + i] = strData.Data[i];
						}
					}
				}

				// A start address at or above 0x40000000 sets the error, but the image is still
				// filled in.
				if (startAddress >= 0x40000000)
				{
					result = Properties.Resources.AddressOffsetError + Environment.NewLine + Properties.Resources.ContactMelmevo;
				}
			}

			return result;
		}

		private static void ProgressUpdate(string status)
		{
			ProgressUpdate(status, 0, 0);
		}

		private static void ProgressUpdate(string status, double currentProgress, double totalProgress)
		{
			// The percentages pass through unchanged; the single-argument overload sends 0 for
			// both.
			OnProgressChanged?.Invoke(null, new UpdateProgressChangedEventArgs(status, currentProgress, totalProgress));
		}

		#endregion

		internal class CanGateway
		{
			/// <summary>
			/// Set by CheckForPort from the unit's decrypted information whenever identity is not
			/// being set, even when the type or subtype does not match. Update step 3 reads its PCB
			/// version.
			/// </summary>
			internal static UnitInformationDefinition ConnectedUnit { get; private set; }

			/// <summary>
			/// Both flags are polled by the busy loops in GetMassStorage and WaitForPort. The
			/// drive-change callback and Port_PropertyChanged set them, and the loops clear them
			/// before acting.
			/// </summary>
			private bool CheckDrivesRequired { get; set; } = false;
			private bool CheckPortsRequired { get; set; } = false;

			/// <summary>
			/// Tries the listed ports first. If none matches and no error was reported, it waits
			/// for the gateway as a drive or a port. When a drive appears, it writes the request
			/// file and waits for the port. A mismatched unit returns null at once, and the error
			/// is shown through setStatusText.
			/// </summary>
			internal string GetCanGatewayPort(ComPort port, byte unitType, byte subType, bool isSettingIdentity = false, Action<string> setStatusText = null)
			{
				string portName = null;
				string error = null;

				// Check for ports connected
				portName = CheckForPort(port, unitType, subType, isSettingIdentity, setStatusText, out error);
				if (string.IsNullOrEmpty(portName))
				{
					// No port found
					if (string.IsNullOrEmpty(error))
					{
						// Check for mass storage device
						string massStorageDevice = GetMassStorage(port, setStatusText, isSettingIdentity, unitType, subType, out portName);
						if (string.IsNullOrEmpty(portName))
						{
							WriteBootloaderFile(massStorageDevice, setStatusText);

							// Looking for port again
							portName = WaitForPort(port, unitType, subType, isSettingIdentity, setStatusText);
						}
						// else port found while waiting for the mass storage device
					}
				}

				setStatusText?.Invoke(error ?? "");

				return portName;
			}

			internal FlashLayoutEntryDefinition GetApplicationEntryDefinition()
			{
				// Region 1 starts at 0x8000 and is 0x20000 bytes long. The constructor also fills
				// in the layout checksum.
				return new FlashLayoutEntryDefinition(1, 0x8000, 0x20000);
			}

			/// <summary>
			/// Parses text such as "PCB1133-1-1b" into PCB 1133, version 1, variant 1 and BOM 'b',
			/// then builds a version-1 unit record.
			/// </summary>
			internal UnitInformationDefinition GetUnitInformarion(string pcbInformation, uint serialNumber, byte unitType, byte subType)
			{
				uint pcb;
				ushort version;
				ushort variant;
				char bomRevision;
				ExtractPcbInformation(pcbInformation, out pcb, out version, out variant, out bomRevision);

				return new UnitInformationDefinition(1, serialNumber, unitType, subType, pcb, version, variant, bomRevision);
			}

			internal bool IsCanGatewayMassStorageDevicePresent(out string drive)
			{
				bool result = false;
				drive = "";
				DriveInfo[] driveInfo = DriveInfo.GetDrives();
				// The first ready removable drive labelled "cangateway", compared in lower case,
				// is chosen. The drive name is its root path.
				foreach (DriveInfo di in driveInfo.Where(d => (d.DriveType == DriveType.Removable) && (d.IsReady) && (string.Equals(d.VolumeLabel.ToLower(), "cangateway"))))
				{
					result = true;
					drive = di.Name;
					break;
				}

				return result;
			}

			internal void WriteBootloaderFile(string drive, Action<string> setStatusText)
			{
				setStatusText?.Invoke("Requesting CAN gateway to enter bootloader mode.");

				// The file is created empty at the drive root, then a 5 s wait follows.
				using (StreamWriter sw = new StreamWriter(Path.Combine(drive, "GWUPDATE.RBT"))) { }

				Thread.Sleep(5000);
			}

			private void CheckDrives()
			{
				CheckDrivesRequired = true;
			}

#pragma warning disable IDE0060 // Remove unused parameter
			/// <summary>
			/// Needs exactly three dash-separated parts, with the first being "PCB" followed by
			/// digits. For example, "PCB0000-0-0a" gives 0, 0, 0 and 'a'. A bad value shows a
			/// message box and then throws ArgumentException.
			/// </summary>
			private void ExtractPcbInformation(string pcbInformation, out uint pcb, out ushort version, out ushort variant, out char bomRevision)
			{
				string[] pcbInfoArray = pcbInformation.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

				uint pcbValue;
				ushort versionValue, variantValue;
				char bomRevisionValue;
				if (pcbInfoArray.Length == 3
					&& pcbInfoArray[0].StartsWith("PCB")
					&& uint.TryParse(pcbInfoArray[0].Remove(0, 3), out pcbValue)
					&& ushort.TryParse(pcbInfoArray[1], out versionValue)
					&& ParseVariant(pcbInfoArray[2], out variantValue, out bomRevisionValue))
				{
					pcb = pcbValue;
					version = versionValue;
					variant = variantValue;
					bomRevision = bomRevisionValue;
				}
				else
				{
					MessageBox.Show("CanGateway.ExtractPcbInformation() - pcbInformation in incorrect format." + Environment.NewLine + "Correct format is PCB1133-1-1b.  Actual value was " + pcbInformation);
					throw new ArgumentException("CanGateway.ExtractPcbInformation() - pcbInformation in incorrect format.  Correct format is PCB1133-1-1{b}, where {b} is optional");
				}

			}
#pragma warning restore IDE0060 // Remove unused parameter

			private string GetMassStorage(ComPort port, Action<string> setStatusText, bool isSettingIdentity, byte unitType, byte subType, out string portName)
			{
				// Initialise portName
				portName = null;

				setStatusText?.Invoke(isSettingIdentity ? "Waiting for CAN Gateway as mass storage device." : Properties.Resources.ConnectCanGateway);

				string result = null;
				bool usbDeviceFound = false;

				// Drive-change monitoring is registered through the UI dispatcher. Each
				// notification sets CheckDrivesRequired.
				Application.Current.Dispatcher.Invoke(() =>
				{
					DiskUtils.RemovableMediaRegisterForChangeNotificationsAndStartMonitoring(
						Application.Current.MainWindow,
						() =>
						{
							CheckDrives();
						},
						null);
				});

				// Both flags start set, so the first pass checks drives and ports straight away.
				// The loop returns only once a drive or a matching port is found.
				CheckDrivesRequired = true;
				CheckPortsRequired = true;

				port.PropertyChanged += Port_PropertyChanged;

				string error = null;
				while (!usbDeviceFound)
				{
					// If a drive has been attached, check for mass storage device
					if (CheckDrivesRequired)
					{
						CheckDrivesRequired = false;
						usbDeviceFound = IsCanGatewayMassStorageDevicePresent(out result);
					}

					// If a port has been found and CAN Gateway identified
					if (!usbDeviceFound && CheckPortsRequired)
					{
						CheckPortsRequired = false;
						portName = CheckForPort(port, unitType, subType, isSettingIdentity, setStatusText, out error);
						if (!string.IsNullOrEmpty(portName))
						{
							// found port
							usbDeviceFound = true;
							// When a port is found, the drive name is cleared so GetCanGatewayPort
							// does not write the request file; the port comes back through
							// portName.
							result = null;
							break;
						}
					}
				}
				// removed registered device change event
				port.PropertyChanged -= Port_PropertyChanged;

				// Stop monitoring for removable drives
				DiskUtils.RemovableMediaStopMonitoring();

				return result;
			}

			private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Listens for changes to the available COM ports list
				if (sender is ComPort port)
				{
					Console.WriteLine(e.PropertyName);
					// Any of the three port-list property names sets CheckPortsRequired, whatever
					// the new value. Each property name is also written to the console.
					if (e.PropertyName == "ComPorts" || e.PropertyName == "IsRefreshingPortsList" || e.PropertyName == "IsRefreshingPortDetails")
					{
						CheckPortsRequired = true;
					}
				}
			}

			/// <summary>
			/// Opens each port described as "Melmevo COM Port" and returns the first that
			/// identifies correctly. Each port is closed after it is tried. When setting identity,
			/// the unit information must be all 0xFF. Otherwise the unit type and subtype must
			/// match, and a mismatch returns an empty name with the error set.
			/// </summary>
			private string CheckForPort(ComPort Port, byte unitType, byte subType, bool isSettingIdentity, Action<string> setStatusText, out string error)
			{
				// The port is opened in the shared ComPort by name and closed again after each
				// try, including the one that matches. Callers get only the name and must reopen
				// the port.
				string result = null;
				error = null;
				foreach (AvailablePort port in Port.ComPorts)
				{
					if (port.Description != null && port.Description.Contains("Melmevo COM Port"))
					{
						MainViewModel.OpenPort(Port, unitType, port.Name);

						if (Port.Str_Awake())
						{
							// TDES is always chosen here, so the information is always decrypted
							// before it is checked.
							ComPort.EncryptionType encryption = ComPort.EncryptionType.TDES;
							byte[] unitInfoArr;
							if (Port.Str_GetUnitInformation(out unitInfoArr, encryption))
							{
								if (encryption == ComPort.EncryptionType.TDES)
									unitInfoArr = new TripleDESEncryption().Decrypt(unitInfoArr);

								result = port.Name;
								if (isSettingIdentity)
								{
									// Check is blank
									foreach (byte b in unitInfoArr.Where(b => b != 0xFF))
									{
										result = "";
										error = "Error - CAN Gateway identity is not blank.";
										setStatusText?.Invoke(error);
										break;
									}
								}
								else
								{
									ConnectedUnit = (UnitInformationDefinition)Melmevo.Core.StructureFunctions.Create(unitInfoArr, typeof(UnitInformationDefinition));
									// Check is unit with correct Unit Type and Subtype
									if ((ConnectedUnit.UnitType != unitType) || (ConnectedUnit.SubType != subType))
									{
										// Type and subtype both 0xFF mean the identity was never
										// set, which gets its own message.
										if ((ConnectedUnit.UnitType == 0xFF) && (ConnectedUnit.SubType == 0xFF))
										{
											// New device
											error = Properties.Resources.IncorrectUnitTypeFound + Environment.NewLine +
												Properties.Resources.IdentityNotSet;
										}
										else
										{
											error = Properties.Resources.IncorrectUnitTypeFound + Environment.NewLine +
												"Expected 0x" + unitType.ToString("X2") + subType.ToString("X2") + Environment.NewLine +
												"Found 0x" + ConnectedUnit.UnitType.ToString("X2") + ConnectedUnit.SubType.ToString("X2");
										}
										setStatusText?.Invoke(error);

										// Clear the port name so that this port is not returned from this routine
										result = "";
									}
								}
							}
						}
						Port.Close();


						// If the Port name is populated, then this Unit has been correctly identified
						if (!String.IsNullOrEmpty(result))
						{
							break;
						}
					}
				}

				return result;
			}

			/// <summary>
			/// Loops until a matching port appears. On passes with no port change, it looks for the
			/// gateway drive and, if found, writes the request file again and rechecks ports. The
			/// event is unsubscribed and the status cleared before returning.
			/// </summary>
			private string WaitForPort(ComPort Port, byte unitType, byte subType, bool isSettingIdentity, Action<string> setStatusText)
			{
				bool portFound = false;
				string error = null;
				string portName = null;

				string usbName = "";

				Port.PropertyChanged += Port_PropertyChanged;
				// Check for already available ports
				CheckPortsRequired = true;

				setStatusText?.Invoke("Waiting for CAN Gateway as Velotrak COM Port.");

				while (!portFound)
				{
					if (CheckPortsRequired)
					{
						CheckPortsRequired = false;
						portName = CheckForPort(Port, unitType, subType, isSettingIdentity, setStatusText, out error);
						if (!string.IsNullOrEmpty(portName))
						{
							// found port
							break;
						}
					}

					else
					{
						if (IsCanGatewayMassStorageDevicePresent(out usbName))
						{
							WriteBootloaderFile(usbName, setStatusText);
							setStatusText?.Invoke("Waiting for CAN Gateway as Velotrak COM Port.");
							CheckPortsRequired = true;
						}
					}
				}

				// Unregister event
				Port.PropertyChanged -= Port_PropertyChanged;

				// Clear status
				setStatusText?.Invoke("");

				return portName;
			}

			/// <summary>
			/// Decrypts the main firmware with the package IV and pads it with 0xFF to the layout
			/// length, for example 0xC000 bytes for HD Lite. It then replaces MainFirmware with an
			/// image at the layout start offset, which DoUpdateUpgradeFile uses as its address.
			/// Data longer than the layout returns "Data length is invalid" and changes nothing.
			/// </summary>
			internal string SetupDataToUpload(ModuleDefinition connectedUnit, UpgradeUnitInformation upgradeFileInfo)
			{
				string error = string.Empty;
				FlashLayoutEntryDefinition appLayout = GetApplicationEntryDefinition();

				switch (upgradeFileInfo.Module.UnitType)
				{
					case 105:
						appLayout = HdLite.ApplicationEntryDefinition;
						break;
					case 108:
						appLayout = Vips.NtripModemApplicationEntryDefinition;
						break;
					case 109:
						// Audible sensor - use same application entry as NTRIP Modem
						appLayout = Vips.NtripModemApplicationEntryDefinition;
						break;
				}

				// Decrypt data
				byte[] data = new TripleDESEncryption().Decrypt(new MemoryStream(upgradeFileInfo.MainFirmware.Value.Data), upgradeFileInfo.TdesIV);

				// Fit data to flash region start
				if (data.Length > appLayout.Length)
				{
					error = "Data length is invalid";
				}
				else
				{
					byte[] dataOut = Enumerable.Repeat((byte)0xFF, (int)appLayout.Length).ToArray();

					for (int i = 0; i < data.Length; i++)
					{
						dataOut[i] = data[i];
					}

					// NTRIP modem checksum is calculated by hardware
					if (connectedUnit.UnitType != 108 && connectedUnit.UnitType != 109)
					{
						// Update CRC in received data
						Union checksum = new Union() { utemp = CalculateChecksum(dataOut) };
						// The word that makes the region sum zero is stored little-endian in the
						// last four bytes. Types 108 and 109 skip this step.
						dataOut[dataOut.Length - 1] = checksum.b3_MSB;
						dataOut[dataOut.Length - 2] = checksum.b2;
						dataOut[dataOut.Length - 3] = checksum.b1;
						dataOut[dataOut.Length - 4] = checksum.b0_LSB;
					}

					// Update TDES IV
					// We do not know it but it is not used when talking to this bootloader
					// It must just be non null
					// SEE THIS UNITS BOOTLOADER
					upgradeFileInfo.MainFirmware = new UpgradeFileInfo(dataOut, appLayout.Length, appLayout.StartOffset, upgradeFileInfo.MainFirmware.Value.ExtraInformation, 0, UpgradeFileInfoType.MainFirmware);
				}

				return error;
			}

			/// <summary>
			/// Sums 32-bit little-endian words over all bytes except the last four, then returns
			/// the negated sum. For example, a sum of 0x12345678 returns 0xEDCBA988. Storing that
			/// value in the last four bytes makes the whole region sum to zero when its length is a
			/// multiple of four.
			/// </summary>
			internal static uint CalculateChecksum(byte[] data)
			{
				int crcCount = 0;
				uint CRC_Temp = 0;
				byte[] aCrc = new byte[4];
				uint calculatedChecksum = 0;
				for (int i = 0; i < data.Length - 4; i++)
				{
					aCrc[crcCount++] = data[i];
					if (crcCount > 3)
					{
						CRC_Temp = 0;
						crcCount = 3;
						for (; crcCount >= 0; crcCount--)
						{
							CRC_Temp <<= 8;
							CRC_Temp |= aCrc[crcCount];
						}
						calculatedChecksum += CRC_Temp;
						crcCount = 0;
					}
				}

				return (uint)(0 - calculatedChecksum);
			}

#pragma warning disable IDE0060 // Remove unused parameter
			/// <summary>
			/// "1" gives variant 1 with no BOM character, and "1b" gives variant 1 with 'b'. An
			/// empty string would fail in Remove, but ExtractPcbInformation removes empty parts
			/// before calling.
			/// </summary>
			internal static bool ParseVariant(string variantString, out ushort variantValue, out char pcbBomRevision)
			{
				variantValue = 0;
				pcbBomRevision = '\0';
				bool isValid = false;

				// Check if it's a number with no BOM revision
				if (ushort.TryParse(variantString, out variantValue))
				{
					pcbBomRevision = '\0';
					isValid = true;
				}
				else
				{
					// Check if there's a BOM revision character
					if (ushort.TryParse(variantString.Remove(variantString.Length - 1), out variantValue))
					{
						pcbBomRevision = variantString[variantString.Length - 1];
						isValid = true;
					}
				}

				return isValid;
			}
#pragma warning restore IDE0060 // Remove unused parameter

			#region Struct declarations

			/// <summary>
			/// Packed with no padding. The constructor computes the 16-bit checksum over every byte
			/// except the final two, with 0xAB14 as the seed argument.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			internal struct FlashLayoutEntryDefinition
			{
				internal UInt32 RegionIdentifier;
				internal UInt32 StartOffset;
				internal UInt32 Length;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
				internal byte[] Spare;
				internal UInt16 Checksum;

				internal FlashLayoutEntryDefinition(UInt32 regionIdentifier, UInt32 startOffset, UInt32 length)
				{
					RegionIdentifier = regionIdentifier;
					StartOffset = startOffset;
					Length = length;
					Spare = Enumerable.Repeat((byte)0xFF, 2).ToArray();
					Checksum = 0;

					// The checksum field is zeroed before the struct is turned into bytes.
					byte[] dataBytes = StructureFunctions.StructureToByteArray(this);
					Checksum = (UInt16)Melmevo.Core.Checksum.Calculate(dataBytes.ToList(), (uint)(dataBytes.Length - 2), 0xAB14);
				}
			}

			/// <summary>
			/// Packed unit-information record. Its declared field sizes add up to 256 bytes, with a
			/// 16-bit checksum at the end that covers the bytes before it.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 1)]
			internal struct UnitInformationDefinition
			{
				internal UInt16 Version;
				internal byte UnitType;
				internal byte SubType;
				internal UInt32 SerialNumber;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
				internal byte[] Name;
				internal PcbInformationDefinition PcbInformation;
				internal UInt32 Modem;
				internal byte Radio;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = 209)]
				internal byte[] Spare;
				internal UInt16 Checksum;

				internal UnitInformationDefinition(ushort version, uint serialNumber, byte unitType, byte subType = 0xFF, uint pcb = 1133, ushort pcbVersion = 1, ushort pcbVariant = 1, char pcbBomRevision = 'b')
				{
					Version = version;
					UnitType = unitType;
					SubType = subType;
					SerialNumber = serialNumber;
					Modem = uint.MaxValue;
					Radio = 0xFF;
					Name = new byte[16];
					byte[] name;

					// Type 104 is named "R VIPS" when subtype bit 0x80 is set and "B VIPS"
					// otherwise. Other types use the name of the first module with that type, and
					// First throws when there is none. At most 16 bytes are copied.
					switch (UnitType)
					{
						case 104:
							name = new ASCIIEncoding().GetBytes((subType & 0x80) == 0x80 ? "R VIPS" : "B VIPS");
							break;
						default:
							name = new ASCIIEncoding().GetBytes(Modules.List.First(m => m.UnitType == unitType).MelmevoName);
							break;
					}
					for (int i = 0; i < Math.Min(name.Length, Name.Length); i++)
					{
						Name[i] = name[i];
					}
					PcbInformation = new PcbInformationDefinition(pcb, pcbVersion, pcbVariant, pcbBomRevision);
					Spare = Enumerable.Repeat((byte)0xFF, 214).ToArray();
					Checksum = 0;
					UpdateChecksum();
				}

				/// <summary>
				/// Must be called again after any field changes, because the checksum covers every
				/// byte before it.
				/// </summary>
				internal void UpdateChecksum()
				{
					Checksum = 0;
					byte[] dataBytes = StructureFunctions.StructureToByteArray(this);
					Checksum = (UInt16)Melmevo.Core.Checksum.Calculate(dataBytes.ToList(), (uint)(dataBytes.Length - 2), 0xAB14);
				}

				#region Pcb Information Struct

				[StructLayout(LayoutKind.Sequential, Pack = 1)]
				internal struct PcbInformationDefinition
				{
					internal UInt32 Pcb;
					internal ushort Version;
					internal ushort Variant;
					internal byte BomRevision;
					[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
					internal byte[] Spare;

					internal PcbInformationDefinition(uint pcb = 1133, ushort version = 1, ushort variant = 1, char bomRevision = 'b')
					{
						Pcb = pcb;
						Version = version;
						Variant = variant;
						// The BOM character is stored as one byte; for example 'b' is stored as
						// 0x62.
						BomRevision = Convert.ToByte(bomRevision);
						Spare = Enumerable.Repeat((byte)0xFF, 7).ToArray();
					}
				}

				#endregion
			}

			#endregion
		}

		/// <summary>
		/// Holds fixed addresses, the application layout and identity reads for unit type 105.
		/// </summary>
		internal class HdLite
		{
			/// <summary>
			/// Bootloader address.
			/// </summary>
			internal static readonly uint BootloaderAddress = 0x00000000; //page 0
			/// <summary>
			/// Unit information address.
			/// 
			/// 0x3E00
			/// </summary>
			internal static readonly uint UnitInformationAddress = 0x3E00;
			/// <summary>
			/// Flash layout address.
			/// 
			/// 0x3F00
			/// </summary>
			internal static readonly uint FlashLayoutAddress = 0x3F00;
			/// <summary>
			/// Unit Information size.
			/// Get the size of UnitInformation structure using this executing assembly.
			/// </summary>
			internal static readonly int UnitInformationSize = (StructureFunctions.StructureToByteArray(new CanGateway().GetUnitInformarion("PCB0000-0-0a", 123, 105, 1))).Length;

			internal static CanGateway.FlashLayoutEntryDefinition ApplicationEntryDefinition
			{
				// The application region starts at 0x4000 and is 0xC000 bytes long, which is 12 of
				// the 4k sectors used in DoUpdateUpgradeFile.
				get => new CanGateway.FlashLayoutEntryDefinition(1, 0x4000, 0xC000);
			}

			/// <summary>
			/// Checking for basic info and identity of a device
			/// </summary>
			/// <param name="port">Device comm port</param>
			/// <returns>Error message</returns>
			internal static string CheckIdentityIsBlank(ComPort port)
			{
				// Returns an empty string when the decrypted information is all 0xFF. Otherwise it
				// returns a message listing the stored type, subtype, serial and PCB. A failed
				// read returns FailedToReadUnitInformation.
				string error = "";
				byte[] unitInfoArr;

				if (GetUnitInformation(port, out unitInfoArr, ComPort.EncryptionType.TDES))
				{
					foreach (byte b in unitInfoArr.Where(b => b != 0xFF))
					{
						CanGateway.UnitInformationDefinition currentlyConnected = (CanGateway.UnitInformationDefinition)StructureFunctions.Create(unitInfoArr, typeof(CanGateway.UnitInformationDefinition));
						error = string.Format("Error - HD Lite unit identity is not blank." +
							"{0}UnitType 0x{1}  SubType 0x{2} S/N {3}  PCB {4}-{5}-{6}{7}",
							Environment.NewLine,
							currentlyConnected.UnitType.ToString("X2"),
							currentlyConnected.SubType.ToString("X2"),
							currentlyConnected.SerialNumber,
							currentlyConnected.PcbInformation.Pcb,
							currentlyConnected.PcbInformation.Version,
							currentlyConnected.PcbInformation.Variant,
							Convert.ToChar(currentlyConnected.PcbInformation.BomRevision));
						break;
					}
				}
				else
					error = Properties.Resources.FailedToReadUnitInformation;
				return error;
			}

			/// <summary>
			/// Populates UnitInformation using the connected port and information from Str_GetUnitInformation
			/// </summary>
			/// <param name="port">Port of Unit connected</param>
			/// <param name="unitInfo">Populated with current received information</param>	
			internal static bool GetUnitInformation(ComPort port, UnitInformation unitInfo)
			{
				// Copies type, subtype (as a char) and serial into unitInfo. Serials above
				// int.MaxValue come out negative after the cast.
				bool result;
				byte[] unitInfoArr;

				result = GetUnitInformation(port, out unitInfoArr, ComPort.EncryptionType.TDES);

				if (result)
				{
					// Update the unit information
					CanGateway.UnitInformationDefinition unitInformation = (CanGateway.UnitInformationDefinition)StructureFunctions.Create(unitInfoArr, typeof(CanGateway.UnitInformationDefinition));
					unitInfo.UnitType = unitInformation.UnitType;
					unitInfo.SubType = (char)unitInformation.SubType;
					unitInfo.SerialNumber = (int)unitInformation.SerialNumber;
				}

				return result;
			}

			/// <summary>
			/// Gets unit information from the HD Lite
			/// </summary>
			/// <param name="port">Port converstation with HD 2 Lite</param>
			/// <param name="unitInfo">Returned unit information structure</param>
			/// <param name="encryption">Encryption type for port conversation</param>
			/// <returns>Successful</returns>
			private static bool GetUnitInformation(ComPort port, out byte[] unitInfo, ComPort.EncryptionType encryption)
			{
				// Success depends only on getting a non-empty array. The array is always decrypted
				// with TDES, whatever the encryption argument.
				bool result = false;
				unitInfo = null;

				port.Str_GetUnitInformation(out unitInfo, encryption);

				if (unitInfo?.Length > 0)
				{
					unitInfo = new TripleDESEncryption().Decrypt(unitInfo);
					result = true;
				}

				return result;
			}
		}

		internal class Vips
		{
			/// <summary>
			/// These three small structs bundle arguments for the helpers at the end of the class,
			/// which take them by ref.
			/// </summary>
			[StructLayout(LayoutKind.Auto)]
			internal struct Thing
			{
				public bool isAudibleSensor;
				public bool isVips;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct GetUnitInformation_STruct
			{
				public int unitTypeToUpgrade;
				public byte subtype;
			}

			[StructLayout(LayoutKind.Auto)]
			internal struct ProgramRoverStmState
			{
				public byte[] data;
				public UInt32 offset;
				public ComPort port;
				public UInt32 address;
				public string result;
			}

			/// <summary>
			/// Bootloader address.
			/// </summary>
			internal static readonly uint RoverBootloaderAddress = 0x08000000; //Bootloader address
			/// <summary>
			/// Unit information address.
			/// 
			/// 0x0801FE00
			/// </summary>
			internal static readonly uint RoverUnitInformationAddress = 0x0801FE00; //Unit info address
			/// <summary>
			/// Flash layout address.
			/// BankMap address is UnitInfoAddress + 0x100
			/// </summary>
			internal static readonly uint RoverFlashLayoutAddress = 0x0801FF00; //BankMap address
			/// <summary>
			/// Unit Information size.
			/// Get the size of UnitInformation structure using this executing assembly.
			/// </summary>
			internal static readonly int UnitInformationSize = (StructureFunctions.StructureToByteArray(new CanGateway().GetUnitInformarion("PCB1133-1-1b", 123, 104, 129))).Length;

			internal static CanGateway.FlashLayoutEntryDefinition GetRoverStmApplicationEntryDefinition()
			{
				// Pages 1–4 of the 128k pages counted from 0x08000000 make up this 0x80000-byte
				// region, as UpgradeRoverSTM computes.
				return new CanGateway.FlashLayoutEntryDefinition(1, 0x08020000, 0x80000);
			}

			internal static CanGateway.FlashLayoutEntryDefinition NtripModemApplicationEntryDefinition
			{
				// Covers 0x400000 bytes from address 0, which is sixteen 256k sectors in
				// DoUpdateUpgradeFile.
				get => new CanGateway.FlashLayoutEntryDefinition(1, 0x00000000, 0x00400000);
			}


			/// <summary>
			/// Entering LPC standard protocol.
			/// </summary>
			/// <param name="port"></param>
			/// <returns></returns>
			internal static bool EnterLpcMode(ComPort port)
			{
				// Sends a fixed command, waits 500 ms, then searches the unrecognised-data buffer
				// for a fixed six-byte reply at any offset. With 8 bytes buffered, offsets 0 to 2
				// are checked. A further 100 ms wait follows the search.
				bool result = false;

				port.FlushUnrecognisedBuffer();

				port.LogOnError.TxCmd = "Enter LPC mode";
				port.TxData(new List<byte>() { 7, 5, 64, 50, 161 });
				Thread.Sleep(500);//give time for simulation

				if (port.UnrecognisedRxCount >= 6)
				{
					for (int endMarker = 0; endMarker <= (port.UnrecognisedRxCount - 6); endMarker++)
					{
						result = (port.UnrecognisedReceivedDataBuffer[endMarker] == 0xff) &&
							(port.UnrecognisedReceivedDataBuffer[endMarker + 1] == 0x05) &&
							(port.UnrecognisedReceivedDataBuffer[endMarker + 2] == 0x40) &&
							(port.UnrecognisedReceivedDataBuffer[endMarker + 3] == 0x01) &&
							(port.UnrecognisedReceivedDataBuffer[endMarker + 4] == 0xBD) &&
							(port.UnrecognisedReceivedDataBuffer[endMarker + 5] == 0xBE);
						if (result)
						{
							break;
						}
					}
				}

				Thread.Sleep(100);
				return result;
			}

			/// <summary>
			/// Gets unit information from a Rover.
			/// </summary>
			/// <param name="port">Port on which the converstaion is occuring</param>
			/// <param name="unitInfo">Fills the unit information structure for easy data access</param>
			/// <param name="unitTypeToUpgrade">The unit type to be upgraded</param>
			/// <param name="subtype">subtype to check is it's STM or LPC, as STM has it set</param>
			/// <returns>True when done successfully</returns>
			internal static bool GetUnitInformation(ComPort port, UnitInformation unitInfo, int unitTypeToUpgrade, byte subtype)
			{
				// Same copy into unitInfo as the HD Lite version, but the read depends on whether
				// the VIPS subtype has bit 0x80 set.
				bool result;
				byte[] unitInfoArr;

				result = GetUnitInformation(unitTypeToUpgrade, subtype, port, out unitInfoArr, ComPort.EncryptionType.TDES);

				if (result)
				{
					// Update the unit information
					CanGateway.UnitInformationDefinition unitInformation = (CanGateway.UnitInformationDefinition)StructureFunctions.Create(unitInfoArr, typeof(CanGateway.UnitInformationDefinition));
					unitInfo.UnitType = unitInformation.UnitType;
					unitInfo.SubType = (char)unitInformation.SubType;
					unitInfo.SerialNumber = (int)unitInformation.SerialNumber;
				}

				return result;
			}

			/// <summary>
			/// Checking for basic info and identity of a device
			/// </summary>
			/// <param name="port">Device comm port</param>
			/// <param name="unitTypeToUpgrade">The unit type for VIPS or NTRIP modem</param>
			/// <param name="subtype">Subtype of the unit</param>
			/// <param name="requiredIdentity">For VIPS - it is a required number to check it is started by the PC application</param>
			/// <param name="alreadySet"></param>
			/// <param name="informationRead"></param>
			/// <returns>Error message</returns>
			internal static string CheckIdentityIsBlank(ComPort port, int unitTypeToUpgrade, byte subtype, byte[] requiredIdentity, out bool alreadySet, out bool informationRead)
			{
				// An empty string means the identity is blank. For VIPS, a non-blank identity
				// whose leading bytes equal requiredIdentity counts as already set: alreadySet
				// becomes true and the error is cleared. informationRead reports whether any
				// information was read.
				Thing _this;
				_this.isVips = unitTypeToUpgrade == 104;
				_this.isAudibleSensor = unitTypeToUpgrade == 109;

				string error = "";
				alreadySet = false;
				informationRead = false;
				byte[] unitInfo;
				if (GetUnitInformation(unitTypeToUpgrade, subtype, port, out unitInfo, ComPort.EncryptionType.TDES))
				{
					informationRead = true;
					foreach (byte b in unitInfo.Where(b => b != 0xFF))
					{
						string unitName = getThingName(ref _this);
						CanGateway.UnitInformationDefinition currentlyConnected = (CanGateway.UnitInformationDefinition)StructureFunctions.Create(unitInfo, typeof(CanGateway.UnitInformationDefinition));
						error = string.Format("Error - {0} unit identity is not blank." +
							"{1}UnitType 0x{2}  SubType 0x{3} S/N {4}  PCB {5}-{6}-{7}{8}",
							unitName,
							Environment.NewLine,
							currentlyConnected.UnitType.ToString("X2"),
							currentlyConnected.SubType.ToString("X2"),
							currentlyConnected.SerialNumber,
							currentlyConnected.PcbInformation.Pcb,
							currentlyConnected.PcbInformation.Version,
							currentlyConnected.PcbInformation.Variant,
							Convert.ToChar(currentlyConnected.PcbInformation.BomRevision));
						break;
					}
				}
				else
					error = _this.isVips && (subtype & 0x80) == 0x80 ?
					Properties.Resources.FailedToReadStmUnitInformation :
					Properties.Resources.FailedToReadUnitInformation;

				if (_this.isVips && informationRead && !string.IsNullOrEmpty(error))
				{
					alreadySet = true;
					// Only as many leading bytes as requiredIdentity holds are compared, so that
					// array must not be longer than the unit information.
					for (int i = 0; i < requiredIdentity.Length; i++)
					{
						if (unitInfo[i] != requiredIdentity[i])
						{
							alreadySet = false;
							break;
						}
					}
					if (alreadySet)
						error = "";
				}

				return error;
			}

			/// <summary>
			/// Gets unit information from a Rover.
			/// </summary>
			/// <param name="unitTypeToUpgrade">The unit type to be upgraded</param>
			/// <param name="subtype">subtype to check is it's STM or LPC, as STM has it set</param>
			/// <param name="port">Port on which the converstaion is occuring</param>
			/// <param name="unitInfo">Returns unit info if returning true</param>
			/// <param name="encryption">Encryption for implementation</param>
			/// <returns></returns>
			private static bool GetUnitInformation(int unitTypeToUpgrade, byte subtype, ComPort port, out byte[] unitInfo, ComPort.EncryptionType encryption)
			{
				// STM subtypes read the raw unit-information block from memory,
				// UnitInformationSize bytes, and it is not decrypted. Other types use the standard
				// command, with a 2 s wait first for types 108 and 109, and are decrypted.
				GetUnitInformation_STruct _this;
				_this.unitTypeToUpgrade = unitTypeToUpgrade;
				_this.subtype = subtype;

				bool result = false;
				unitInfo = null;

				if (getIsVipsStm(ref _this))
				{
					unitInfo = port.Stm_ReadMemory(RoverUnitInformationAddress, UnitInformationSize).ToArray();
				}
				else
				{
					if (getIsNtripModem(ref _this) || getIsAudibleSensor(ref _this))
					{
						// Give time to reset into standard protocol
						Thread.Sleep(2000);
					}

					port.Str_GetUnitInformation(out unitInfo, encryption);
				}

				if (unitInfo?.Length > 0)
				{
					if (getIsEncrypted(ref _this))
					{
						unitInfo = new TripleDESEncryption().Decrypt(unitInfo);
					}
					result = true;
				}

				return result;
			}

			#region setting baud etc.

			internal static void SetPortParity(ComPort port, ZylSoft.Serial.SerialParityBits parityBits, bool checkParity, ZylSoft.Serial.SerialDataWidth dataWidth)
			{
				// The parity value is cast straight to System.IO.Ports.Parity. The replace byte is
				// '?' when parity is checked and 0 otherwise.
				port.Settings.Port.Parity = (Parity)parityBits;
				port.Settings.Port.ParityReplace = checkParity ? (byte)'?' : (byte)0;
				port.Settings.Port.DataBits = (int)dataWidth;
			}

			#endregion

			#region rebooting the device

			///<summary>
			///Reboot with specific receive timeout so bootloader waits or not
			///</summary>
			///<param name="port">Port to talk on</param>
			///<param name="isVips">UnitType is VIPS</param>
			///<param name="subtype">Subtype from unit information</param>
			///<param name="stayInBoot">Whether to stay in boot (0 or 1)</param>
			///<param name="sendStmGo">Send Go command instead of reset</param>
			///<returns>When done successfully</returns>
			internal static bool Reboot(ComPort port, bool isVips, byte subtype, byte stayInBoot, bool sendStmGo = false)
			{
				// On an STM subtype with sendStmGo, it issues Go at the bootloader address,
				// restores 8 data bits with no parity and waits 4 s. Otherwise stayInBoot 0 or 1
				// selects a fixed frame; any other value throws. Non-STM units get one of two
				// fixed frames. The final 1 s wait applies to every path, and the method returns
				// true on every path.
				bool result = true;

				if (isVips && (subtype & 0x80) == 0x80)
				{
					if (sendStmGo)
					{
						if (port.Stm_Go(RoverBootloaderAddress))
						{
							// Set port back to 8 data bits, no parity for LPC
							SetPortParity(port, ZylSoft.Serial.SerialParityBits.None, false, ZylSoft.Serial.SerialDataWidth.dw8);
							Thread.Sleep(4000);
							result = true;
						}
					}
					else
					{
						switch (stayInBoot)
						{
							case 0:
								//Reboot STM (to LPC) without staying in boot
								port.LogOnError.TxCmd = "Reboot without staying in bootloader";
								port.TxData(new byte[] { 0x07, 0x06, 0x7f, 0x02, 0xDB, 0xA8 });
								SetPortParity(port, ZylSoft.Serial.SerialParityBits.None, false, ZylSoft.Serial.SerialDataWidth.dw8);
								break;
							case 1:
								//Reboot STM (to STM) with no response expected
								port.LogOnError.TxCmd = "Reboot to STM bootloader";
								port.TxData(new byte[] { 0x07, 0x06, 0x7f, 0x00, 0xFB, 0xEA }); //reset STM and run STM bootloader (no response)
								// The STM bootloader link uses even parity, set before the flush
								// and the single initialisation byte.
								SetPortParity(port, ZylSoft.Serial.SerialParityBits.Even, false, ZylSoft.Serial.SerialDataWidth.dw8);
								port.FlushRxTx();
								Thread.Sleep(500); //give time for the STM to clock up (default is 8MHz)
								port.LogOnError.TxCmd = "Initialise STM serial interface";
								port.TxData(new byte[] { 0x7F }); //initialise serial interface for STM bootloader
								break;
							default:
								throw new ArgumentOutOfRangeException("stayInBoot");
						}
					}
				}
				else
				{
					// Reboot Beacon
					// Set stay in boot flag on Beacon REBOOT MSG
					port.LogOnError.TxCmd = string.Format("Reboot Beacon Stay in boot = {0}", stayInBoot == 1);
					port.TxData(stayInBoot == 1 ?
						new byte[] { 0x53, 0x20, 0x52, 0x20, 0x03, 0x00, 0x00, 0x00, 0x01, 0x21, 0x10 } :
						new byte[] { 0x53, 0x20, 0x52, 0x20, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
				}

				Thread.Sleep(1000);
				return result;
			}

			#endregion

			#region NTRIP modem

			internal static bool RebootNtripModem(ComPort port, bool enterRegrogramming)
			{
				port.LogOnError.TxCmd = "Reboot NTRIP modem";
				// Sends the newline-terminated text "upgrade app" to enter and "upgrade exit" to
				// leave, then waits 1 s and returns the TxData result.
				bool result = port.TxData(enterRegrogramming ? Encoding.ASCII.GetBytes("upgrade app\n") : Encoding.ASCII.GetBytes("upgrade exit\n"));
				Thread.Sleep(1000);
				return result;
			}

			#endregion

			#region upgrade rover

			static void UpdateProgress(string text, int done, int total)
			{
				// Maps STM progress onto the second half of the overall bar. For example, 128 of
				// 512 gives 25 current and 62.5 overall.
				double currentProgress = (double)done * 100 / (double)total;
				const int childProcessMod = 2;
				double overallProgress = currentProgress / childProcessMod + 100 / childProcessMod;
				ProgressUpdate(Properties.Resources.UpdatingStmFlash, currentProgress, overallProgress);
				Helper.WaitForPriority();
			}


			/// <summary>
			/// Writes the image in 256-byte chunks through writeChunk and stops at the first error.
			/// For example, 0x80000 bytes take 2048 chunks. Offset and progress advance only after
			/// a chunk succeeds.
			/// </summary>
			private static string ProgramRoverSTM(ComPort port, UInt32 address, byte[] data)
			{
				ProgramRoverStmState _this;
				_this.data = data;
				_this.port = port;
				_this.address = address;

				_this.result = "";
				_this.offset = 0;

				int dataLen = _this.data.Length;
				int bytesLeftToTransfer = dataLen;

				while (_this.result == "" && bytesLeftToTransfer > 0)
				{
					int currentBytesToTx = bytesLeftToTransfer >= 256 ? 256 : bytesLeftToTransfer;

					writeChunk(currentBytesToTx, ref _this);
					if (_this.result == "")
					{
						bytesLeftToTransfer -= currentBytesToTx;
						_this.offset += (UInt32)currentBytesToTx;
						UpdateProgress(Properties.Resources.UpdatingStmFlash, (int)_this.offset, dataLen);
					}
				}

				return _this.result;
			}

			/// <summary>
			/// Complete the upgrade of rover STM firmware
			/// </summary>
			/// <param name="port"></param>
			/// <param name="upgradeFileInfo"></param>
			/// <returns></returns>
			private static string UpgradeRoverSTM(ComPort port, UpgradeUnitInformation upgradeFileInfo)
			{
				// Erases the 128k pages whose start falls inside the application region, then
				// programs the padded image at the region start. An erase failure returns a
				// message without programming anything.
				string result = "";

				CanGateway.FlashLayoutEntryDefinition appLayout = GetRoverStmApplicationEntryDefinition();

				// Select the 128k pages covered by the application region
				List<UInt16> pages = new List<UInt16>();

				int startBankAddress = 0x08000000;

				for (UInt16 page = 0; page < 16; page++)
				{
					startBankAddress = (int)(0x08000000 + 0x00020000 * page);
					if (startBankAddress >= appLayout.StartOffset && startBankAddress < appLayout.StartOffset + appLayout.Length)
					{
						pages.Add(page);
					}
				}

				ProgressUpdate(Properties.Resources.ErasingStmFlash);
				if (port.Stm_Erase(pages))
				{
					ProgressUpdate(Properties.Resources.UpdatingStmFlash, 0, 50);
					Thread.Sleep(100);
					Helper.WaitForPriority();

					result = ProgramRoverSTM(port, appLayout.StartOffset, upgradeFileInfo.VipsPositionEngineFirmware.Value.Data);
				}
				else
					result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToEraseStmFlash;

				return result;
			}

			/// <summary>
			/// Same preparation as CanGateway.SetupDataToUpload, but for the position-engine
			/// firmware against the rover layout, and the checksum word is always written.
			/// </summary>
			private static string SetupDataToUpload(UpgradeUnitInformation upgradeFileInfo)
			{
				string error = string.Empty;
				CanGateway.FlashLayoutEntryDefinition appLayout = GetRoverStmApplicationEntryDefinition();

				// Decrypt data
				byte[] data = new TripleDESEncryption().Decrypt(new MemoryStream(upgradeFileInfo.VipsPositionEngineFirmware.Value.Data), upgradeFileInfo.TdesIV);

				// Fit data to flash region start
				if (data.Length > appLayout.Length)
				{
					error = "Data length is invalid";
				}
				else
				{
					byte[] dataOut = Enumerable.Repeat((byte)0xFF, (int)appLayout.Length).ToArray();

					for (int i = 0; i < data.Length; i++)
					{
						dataOut[i] = data[i];
					}

					// Update CRC in received data
					Union checksum = new Union() { utemp = CanGateway.CalculateChecksum(dataOut) };
					dataOut[dataOut.Length - 1] = checksum.b3_MSB;
					dataOut[dataOut.Length - 2] = checksum.b2;
					dataOut[dataOut.Length - 3] = checksum.b1;
					dataOut[dataOut.Length - 4] = checksum.b0_LSB;

					// Update TDES IV
					// We do not know it but it is not used when talking to this bootloader
					// It must just be non null
					// SEE THIS UNITS BOOTLOADER
					upgradeFileInfo.VipsPositionEngineFirmware = new UpgradeFileInfo(dataOut, appLayout.Length, appLayout.StartOffset, upgradeFileInfo.VipsPositionEngineFirmware.Value.ExtraInformation, 0, UpgradeFileInfoType.MainFirmware);
				}

				return error;
			}

			internal static string UpgradeRoverPositionEngine(ComPort port, UpgradeUnitInformation upgradeFileInfo)
			{
				string result = "";
				try
				{
					// Any exception from setup or programming is caught below. Its message chain
					// is shown to the user and a fixed failure message is returned.
					result = SetupDataToUpload(upgradeFileInfo);
					if (result == "")
						result = UpgradeRoverSTM(port, upgradeFileInfo);
				}
				catch (Exception ex)
				{
					StringBuilder sb = new StringBuilder();
					Exception error = ex;
					while (error != null)
					{
						sb.AppendLine(error.Message);
						error = error.InnerException;
					}

					MessageBox.Show(sb.ToString());
					result = Properties.Resources.FlashFail + Environment.NewLine + Properties.Resources.FailedToProgramPositionEngineFirmware;
				}

				return result;
			}

			#endregion

			static string getThingName(ref Thing T)
			{
				// Checked in order: audible sensor, then VIPS, otherwise NTRIP modem.
				return T.isAudibleSensor ? "Audible Sensor" : T.isVips ? "VIPS" : "Ntrip modem";
			}

			static bool getIsVipsStm(ref GetUnitInformation_STruct GUI_ST)
			{
				return GUI_ST.unitTypeToUpgrade == 104 && (GUI_ST.subtype & 0x80) == 0x80;
			}

			static bool getIsVipsLpc(ref GetUnitInformation_STruct GUI_ST)
			{
				return GUI_ST.unitTypeToUpgrade == 104 && (GUI_ST.subtype & 0x80) != 0x80;
			}

			static bool getIsNtripModem(ref GetUnitInformation_STruct GUI_ST)
			{
				return GUI_ST.unitTypeToUpgrade == 108;
			}

			static bool getIsAudibleSensor(ref GetUnitInformation_STruct GUI_ST)
			{
				return GUI_ST.unitTypeToUpgrade == 109;
			}

			static bool getIsEncrypted(ref GetUnitInformation_STruct GUI_ST)
			{
				// The STM read returns raw memory, so only the LPC, NTRIP modem and audible sensor
				// reads need decrypting.
				return getIsVipsLpc(ref GUI_ST) || getIsNtripModem(ref GUI_ST) || getIsAudibleSensor(ref GUI_ST);
			}
			static void writeChunk(int numberOfBytesToWrite, ref ProgramRoverStmState TDSTM_ST)
			{
				int i = 0;
				// The chunk is taken from the current offset. Only a chunk holding a byte other
				// than 0xFF is written, and then it is written whole, read back at the same length
				// and compared. The address in each message is the chunk's start address, because
				// i stays 0.
				byte[] writebuffer = TDSTM_ST.data.Skip((int)TDSTM_ST.offset).Take(numberOfBytesToWrite).ToArray();
				foreach (byte b in writebuffer)
				{
					if (b != 0xff)
					{
						if (TDSTM_ST.port.Stm_WriteMemory(TDSTM_ST.address + TDSTM_ST.offset, writebuffer))
						{
							byte[] readbuffer = TDSTM_ST.port.Stm_ReadMemory(TDSTM_ST.address + TDSTM_ST.offset, writebuffer.Length).ToArray();
							if (readbuffer.Length == writebuffer.Length)
							{
								for (int j = 0; j < readbuffer.Length; j++)
								{
									if (readbuffer[j] != writebuffer[j])
									{
										TDSTM_ST.result = Properties.Resources.PositionEngineFirmwareFail + Environment.NewLine + Properties.Resources.UploadDataVerifyFail + " " + Properties.Resources.Address + " : 0x" + (TDSTM_ST.address + TDSTM_ST.offset + i).ToString("X8");
										break;
									}
								}
							}
							else
								TDSTM_ST.result = Properties.Resources.PositionEngineFirmwareFail + Environment.NewLine + Properties.Resources.FailedToReadFlash + " " + Properties.Resources.Address + " : 0x" + (TDSTM_ST.address + TDSTM_ST.offset + i).ToString("X8");
						}
						else
							TDSTM_ST.result = Properties.Resources.PositionEngineFirmwareFail + Environment.NewLine + Properties.Resources.FailedToWriteFlash + " " + Properties.Resources.Address + " : 0x" + (TDSTM_ST.address + TDSTM_ST.offset + i).ToString("X8");

						// Only the first non-blank byte triggers the write of the whole chunk
						break;
					}
				}
			}


		}

	}
}
