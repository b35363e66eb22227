/*
 * Handles three jobs for a VBOX unit: browsing directories on its removable media through the
 * media API, editing the frequency, analogue and pulse output configuration held in the EEPROM
 * model, and loading that EEPROM image. The OutputConfigure getter builds editor definitions from
 * _model.eeprom.DigitalOutput. Each edit raises PropertyChanged, and the matching update method
 * copies the values back into _model. ApplyOutputConfigureChanges syncs all three groups again,
 * uploads the serialised DigitalOutput block at address 728 and mirrors it into _backupModel.
 * Channel usage flags on VBoxApiChannelBase objects are cleared on a channel when it is dropped
 * and set on the channel that replaces it. A snapshot of Kalman filter settings decides whether
 * pitch/roll calibration is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Libraries.Adas;
using Melmevo.Core;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Geodetics;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using static Melmevo.VBox.Setup.Eeprom.VBox4;
using Melmevo.FileRoutines.MelmevoDataFile.VbbPacket;
using Melmevo.Utilities.Win;
using Melmevo.Core.Win;
using Melmevo.VBox.Setup.Properties;
using MediaEntry = Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi.MediaEntry;
using Melmevo.Setup.Eeprom;
using Melmevo.Core.CanPackage;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup
{
	public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
	{
		#region Modules Class Overrides

		/// <summary>
		/// The current working directory is read first so that it can be reselected after the
		/// listing, which is always taken from the root. On ApiError the media is marked absent.
		/// The ApiError message is sent to "MediaApi" recipients only when the refresh came from a
		/// refresh message.
		/// </summary>
		private void RefreshDirectoryList(bool showError, bool fromRefreshMessage)
		{
			var (workingDirectory, responseCode) = GetWorkingDirectory();
			if (responseCode == ResponseCode.ApiError)
			{
				MediaDetected = false;
				if (fromRefreshMessage)
				{
					Messenger.Default.Send(Messages.ApiError, "MediaApi");
				}
			}
			else
			{
				// The working directory moves to the root before ListEntries runs, so the entries
				// returned are the root's and not those of the previously selected directory.
				ChangeWorkingDirectory(MediaEntry.RootDirectory);
				if (fromRefreshMessage)
				{
					// Only on the refresh-message path, the calling thread is blocked for 2.5
					// seconds before the listing is requested.
					Thread.Sleep(2500);
				}

				var media = GetDirectoryList();
				UpdateDirectoryList(media, showError);

				// Both names are trimmed at the end, so trailing padding on either side does not
				// prevent a match. If the previous directory has gone, selection falls back to the
				// root entry. If neither is found, SelectedMedia is left unchanged.
				if (DirectoryList.Any(m => string.Equals(m.Name.TrimEnd(), workingDirectory.TrimEnd())))
				{
					ChangeWorkingDirectory(workingDirectory);
					SelectedMedia = DirectoryList.First(m => string.Equals(m.Name.TrimEnd(), workingDirectory.TrimEnd()));
				}
				else if (DirectoryList.Any(m => string.Equals(m.Name.TrimEnd(), MediaEntry.RootDirectory)))
				{
					ChangeWorkingDirectory(MediaEntry.RootDirectory);
					SelectedMedia = DirectoryList.First(m => string.Equals(m.Name.TrimEnd(), MediaEntry.RootDirectory));
				}

				// A failed listing leaves DirectoryList empty, so MediaDetected becomes false in
				// that case.
				MediaDetected = DirectoryList.Count > 0;
			}
		}

		/// <summary>
		/// When the call fails, the response is not OK, or the name is blank, the root is returned
		/// in place of the name. The real response code is still returned, so the caller can detect
		/// ApiError even when the directory has fallen back to the root.
		/// </summary>
		private (string, ResponseCode) GetWorkingDirectory()
		{
			var (getStatus, responseCode, workingDirectory) = Port.Api.Media.GetCurrentWorkingDirectory();
			if (!getStatus || responseCode != ResponseCode.OK || string.IsNullOrWhiteSpace(workingDirectory))
			{
				return (MediaEntry.RootDirectory, responseCode);
			}

			return (workingDirectory, responseCode);
		}

		private (bool Success, ResponseCode Response) ChangeWorkingDirectory(string directory)
		{
			return Port.Api.Media.ChangeDirectory(directory);
		}

		private (bool getStatus, ResponseCode responseCode, List<MediaEntry> mediaEntries) GetDirectoryList()
		{
			return Port.Api.Media.ListEntries("*.*");
		}

		/// <summary>
		/// The list is cleared before the status is checked, so a failed listing leaves it empty.
		/// On success the root entry always comes first. After it come only directories that are
		/// not system or hidden, excluding "." and the SYSTEM~1 entry, whose name is compared after
		/// trimming NUL characters and whitespace. The error box is shown only when showError is
		/// true.
		/// </summary>
		private void UpdateDirectoryList((bool getStatus, ResponseCode responseCode, List<MediaEntry> mediaEntries) media, bool showError)
		{
			UiDispatcher.Invoke(() =>
			{
				DirectoryList.Clear();
				if (media.getStatus && media.responseCode == ResponseCode.OK)
				{
					DirectoryList.Add(MediaEntry.CreateRootDirectoryMediaEntry(RootDirectory));
					foreach (var i in media.mediaEntries.Where(i => i.IsDirectory && !i.IsSystem && !i.IsHidden && !string.Equals(i.Name.TrimEnd(), ".") && !string.Equals(i.Name.TrimEnd('\0').TrimEnd(), "SYSTEM~1")))
					{
						DirectoryList.Add(i);
					}

					RaisePropertyChanged("DirectoryLimitReached");
				}
				else
				{
					if (showError)
					{
						ShowMediaError("Error retrieving data.", media.responseCode);
					}
				}
			});
		}
		#endregion

		#region Properties

		/// <summary>
		/// The editor model is built lazily from the EEPROM on first access. Speeds are stored as
		/// floats and handed to the editor as ushort hundredths: a MaxSpeed of 250.0 becomes 25000.
		/// </summary>
		public override OutputConfigure OutputConfigure
		{
			get
			{
				if (outputConfigure == null)
				{
					var frequency = new OutputConfigureFrequencyDefinition
						{
							NewFrequencyConstant1 =
							_model.eeprom.DigitalOutput.Frequency.Constant1,
							NewFrequencyConstant2 =
							_model.eeprom.DigitalOutput.Frequency.Constant2,
							NewFrequencyMaxSpeed =
							(ushort)(_model.eeprom.DigitalOutput.Frequency.MaxSpeed * 100.0),
							NewFrequencyMinSpeed =
							(ushort)(_model.eeprom.DigitalOutput.Frequency.MinSpeed * 100.0)
						};
					// The channel index is resolved only for channels whose module is GpsEngine.
					// Any other module passes byte.MaxValue as the channel number.
					var statusChannel =
						_model.eeprom.DigitalOutput.Pulse.Channel.ModuleId == MelmevoDataFile.VbbFile.RecordId.GpsEngine
							? AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels,
								_model.eeprom.DigitalOutput.Pulse.Channel).Index
							: byte.MaxValue;
					var status = new DigitalPulseOutputDefinition
						{
							StatusFlags = (byte)_model.eeprom.DigitalOutput.Pulse.StatusFlags,
							Hysteresis = _model.eeprom.DigitalOutput.Pulse.Hysteresis,
							TriggerValue = _model.eeprom.DigitalOutput.Pulse.TriggerValue,
							ChannelNumber = statusChannel
						};
					var analogue = new VBox3AnalogueOutputDefinition[_model.eeprom.DigitalOutput.Analogue.Length];
					for (var i = 0; i < _model.eeprom.DigitalOutput.Analogue.Length; i++)
						analogue[i] = new VBox3AnalogueOutputDefinition
							{
								Scale = _model.eeprom.DigitalOutput.Analogue[i].Scale,
								Offset = _model.eeprom.DigitalOutput.Analogue[i].Offset,
								TestValue =
								_model.eeprom.DigitalOutput.Analogue[i].TestValue,
								ChannelNumber =
								_model.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId == MelmevoDataFile.VbbFile.RecordId.GpsEngine
									? AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels,
										_model.eeprom.DigitalOutput.Analogue[i].Channel).Index
									: byte.MaxValue
							};
					// Unlike ChannelNumber above, every analogue channel is resolved here,
					// whatever its module id.
					var analogueChannels = new AvailableChannel[_model.eeprom.DigitalOutput.Analogue.Length];
					for (var i = 0; i < analogueChannels.Length; i++)
						analogueChannels[i] = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Analogue[i].Channel);

					// The constructor receives ApplyOutputConfigureChanges as its apply callback,
					// along with whether the firmware is at least 6.5.60.
					outputConfigure = new OutputConfigure(ApplyOutputConfigureChanges, this, frequency,
						analogue, analogueChannels, status, AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels,
							_model.eeprom.DigitalOutput.Pulse.Channel), IsFirmwareVersionHigherOrEquals(6, 5, 60));

					// The handler is attached only here, on lazy creation. An instance assigned
					// through the setter is not subscribed by this code.
					outputConfigure.PropertyChanged += OutputConfigure_PropertyChanged;

				}

				return outputConfigure;
			}
			set
			{
				outputConfigure = value;
				RaisePropertyChanged();
			}
		}
		#endregion

		#region Command Handlers

		/// <summary>
		/// The three update methods run first so that _model reflects the editor. While
		/// IsWritingToUnit is true, the method stops there and returns true. Otherwise the result
		/// depends entirely on the upload at address 728.
		/// </summary>
		public override bool ApplyOutputConfigureChanges()
		{
			var success = true;
			OutputConfigure_UpdateFrequencySetup();
			OutputConfigure_UpdateAnalogueSetup();
			OutputConfigure_UpdateLevelSettingsSetup();

			if (IsWritingToUnit == false)
			{
				success = false;
				// success is reset to false here, so a failed upload returns false and leaves the
				// original EEPROM copy and _backupModel untouched.
				var data = StructureFunctions.StructureToByteArray(_model.eeprom.DigitalOutput).ToList();
				if (Port.UploadToUnit_StandardProtocol(728, data, true))
				{
					// The uploaded bytes are recorded as the original at the same address, so they
					// are no longer treated as a pending change.
					SetOriginalEeprom(728, data);
					ReloadEepromRequired = true;
					success = true;
					// Only the DigitalOutput fields written above are mirrored, one field at a
					// time. Other parts of the backup model are left as they were.
					if (_backupModel != null)
					{
						_backupModel.eeprom.DigitalOutput.Frequency.Constant1 = _model.eeprom.DigitalOutput.Frequency.Constant1;
						_backupModel.eeprom.DigitalOutput.Frequency.Constant2 = _model.eeprom.DigitalOutput.Frequency.Constant2;
						_backupModel.eeprom.DigitalOutput.Frequency.MaxSpeed = _model.eeprom.DigitalOutput.Frequency.MaxSpeed;
						_backupModel.eeprom.DigitalOutput.Frequency.MinSpeed = _model.eeprom.DigitalOutput.Frequency.MinSpeed;
						for (var i = 0; i < _model.eeprom.DigitalOutput.Analogue.Length; i++)
						{
							_backupModel.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId = _model.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId;
							_backupModel.eeprom.DigitalOutput.Analogue[i].Channel.Index = _model.eeprom.DigitalOutput.Analogue[i].Channel.Index;
							_backupModel.eeprom.DigitalOutput.Analogue[i].Scale = _model.eeprom.DigitalOutput.Analogue[i].Scale;
							_backupModel.eeprom.DigitalOutput.Analogue[i].Offset = _model.eeprom.DigitalOutput.Analogue[i].Offset;
							_backupModel.eeprom.DigitalOutput.Analogue[i].TestValue = _model.eeprom.DigitalOutput.Analogue[i].TestValue;
						}
						_backupModel.eeprom.DigitalOutput.Pulse.Channel.ModuleId = _model.eeprom.DigitalOutput.Pulse.Channel.ModuleId;
						_backupModel.eeprom.DigitalOutput.Pulse.Channel.Index = _model.eeprom.DigitalOutput.Pulse.Channel.Index;
						_backupModel.eeprom.DigitalOutput.Pulse.StatusFlags = _model.eeprom.DigitalOutput.Pulse.StatusFlags;
						_backupModel.eeprom.DigitalOutput.Pulse.TriggerValue = _model.eeprom.DigitalOutput.Pulse.TriggerValue;
						_backupModel.eeprom.DigitalOutput.Pulse.Hysteresis = _model.eeprom.DigitalOutput.Pulse.Hysteresis;
					}
				}
			}

			return success;
		}

		public override bool SetTestValue(double value)
		{
			return OutputConfigure.SetFrequencyOutputDebugVelocity(Port, value, true);
		}

		public override bool StartStopTestMode(bool startTest, bool stopGpsRequired)
		{
			return Melmevo.VBox.Setup.OutputConfigure.EnterTestMode(Port, startTest, this, false, true);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Edits are written into _model as soon as the editor reports them, not only on apply.
		/// Property names not listed here are ignored.
		/// </summary>
		private void OutputConfigure_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "FrequencySettings":
					OutputConfigure_UpdateFrequencySetup();
					break;
				case "AnalogueSettings":
					OutputConfigure_UpdateAnalogueSetup();
					break;
				case "LevelSettings":
					OutputConfigure_UpdateLevelSettingsSetup();
					break;
			}
		}

		/// <summary>
		/// Blank definitions go in and the editor fills them. The loop indexes the EEPROM analogue
		/// array with the returned array's length, so the editor must not return more entries than
		/// the EEPROM holds.
		/// </summary>
		private void OutputConfigure_UpdateAnalogueSetup()
		{
			// Update Analouge Settings
			var analogueExisting = new VBox3AnalogueOutputDefinition[_model.eeprom.DigitalOutput.Analogue.Length];
			for (var i = 0; i < analogueExisting.Length; i++)
				analogueExisting[i] = new VBox3AnalogueOutputDefinition();
			var analogue = OutputConfigure.UpdateAnalogueSetup(new CanModuleConfigurationDefinition[0], analogueExisting);

			for (var i = 0; i < analogue.Length; i++)
			{
				// Scale and offset are overwritten only when either differs by more than the
				// 0.00001 tolerance, so values that differ by a rounding error stay as stored.
				// TestValue is always copied.
				if (Melmevo.Core.Maths.Compare(_model.eeprom.DigitalOutput.Analogue[i].Scale, analogue[i].Scale, 0.00001f) != ValueIs.Equal || Melmevo.Core.Maths.Compare(_model.eeprom.DigitalOutput.Analogue[i].Offset, analogue[i].Offset, 0.00001f) != ValueIs.Equal)
				{
					_model.eeprom.DigitalOutput.Analogue[i].Scale = analogue[i].Scale;
					_model.eeprom.DigitalOutput.Analogue[i].Offset = analogue[i].Offset;
				}
				_model.eeprom.DigitalOutput.Analogue[i].TestValue = analogue[i].TestValue;

				var originalChannel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels,
		_model.eeprom.DigitalOutput.Analogue[i].Channel);
				// Entry 0 carries the WheelSpeedAnalogOutput usage flag and every later entry
				// carries WheelSpeedAltSignAnalogOutput.
				var outputConfigureUsage = i == 0 ? OutputConfigureUsage.WheelSpeedAnalogOutput : OutputConfigureUsage.WheelSpeedAltSignAnalogOutput;
				// The flag is cleared on the old channel before the new one is assigned and set
				// again afterwards. An unchanged channel therefore ends with the flag still set,
				// and only channels of this tuple type are tagged.
				if (originalChannel?.Channel is ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort> gpsChannel1)
				{
					gpsChannel1.Item2.OutputConfigureUsage &= ~outputConfigureUsage;
				}

				_model.eeprom.DigitalOutput.Analogue[i].Channel = AvailableChannel.GetChannel_tFromAvailableChannel(OutputConfigure.AnalogueSettings[i].Channel);

				if (OutputConfigure.AnalogueSettings[i].Channel.Channel is ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort> gpsChannel2)
				{
					gpsChannel2.Item2.OutputConfigureUsage |= outputConfigureUsage;
				}
			}
		}

		/// <summary>
		/// This reverses the getter's scaling: a NewFrequencyMinSpeed of 1250 is stored as 12.5f.
		/// </summary>
		private void OutputConfigure_UpdateFrequencySetup()
		{
			// Update Frequency Settings
			var frequency = OutputConfigure.UpdateFrequencySetup(new OutputConfigureFrequencyDefinition());
			_model.eeprom.DigitalOutput.Frequency.Constant1 = frequency.NewFrequencyConstant1;
			_model.eeprom.DigitalOutput.Frequency.Constant2 = frequency.NewFrequencyConstant2;
			_model.eeprom.DigitalOutput.Frequency.MaxSpeed = frequency.NewFrequencyMaxSpeed / 100f;
			_model.eeprom.DigitalOutput.Frequency.MinSpeed = frequency.NewFrequencyMinSpeed / 100f;
		}

		/// <summary>
		/// The editor fills a blank status definition. ChannelRequired is added whenever the first
		/// level setting uses a channel of this tuple type.
		/// </summary>
		private void OutputConfigure_UpdateLevelSettingsSetup()
		{
			// Update Level Settings
			var status = OutputConfigure.UpdateLevelSettingsSetup(new CanModuleConfigurationDefinition[0], new DigitalPulseOutputDefinition());

			if (OutputConfigure.LevelSettings[0].Channel.Channel is ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort>)
			{
				status.StatusFlags |= OutputConfigureStatus.ChannelRequired;
			}

			_model.eeprom.DigitalOutput.Pulse.StatusFlags = (ushort)status.StatusFlags;
			_model.eeprom.DigitalOutput.Pulse.TriggerValue = status.TriggerValue;
			_model.eeprom.DigitalOutput.Pulse.Hysteresis = status.Hysteresis;


			var originalChannel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels,
			_model.eeprom.DigitalOutput.Pulse.Channel);
			// The pulse output's channel carries the SolidStateRelay usage flag, using the same
			// clear-old, set-new order as the analogue outputs.
			const OutputConfigureUsage outputConfigureUsage = OutputConfigureUsage.SolidStateRelay;
			if (originalChannel?.Channel is ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort> gpsChannel1)
			{
				gpsChannel1.Item2.OutputConfigureUsage &= ~outputConfigureUsage;
			}

			_model.eeprom.DigitalOutput.Pulse.Channel = AvailableChannel.GetChannel_tFromAvailableChannel(OutputConfigure.LevelSettings[0].Channel);

			if (OutputConfigure.LevelSettings[0].Channel.Channel is ValueTuple<MelmevoDataFile.VbbFile.RecordId, VBoxApiChannelBase, ushort> gpsChannel2)
			{
				gpsChannel2.Item2.OutputConfigureUsage |= outputConfigureUsage;
			}
		}

		private void ShowCalibrationLossWarning([CallerMemberName] string propertyName = null)
		{
		}

		/// <summary>
		/// This snapshot is taken after a successful settings write. It must be set before
		/// CanPerformPitchRollCalibration runs, because that method dereferences it.
		/// </summary>
		private KalmanFilterAlignSettings OldKalmanFilterSettings { get; set; }

		/// <summary>
		/// Returns true only if the IMU and roof-mount lever arms, the roof-mount enable and the
		/// robot blend all match the snapshot. On non-ADAS units the ADAS low-dynamics mode must
		/// match too; ADAS units skip that check.
		/// </summary>
		bool ISupportsPitchRollCalibration.CanPerformPitchRollCalibration()
		{
			return
				!LeverArmOffsetsChanged(OldKalmanFilterSettings.ImuLeverArmOffset, KalmanFilter.ImuLeverArmCorrection) &&
				!LeverArmOffsetsChanged(OldKalmanFilterSettings.RoofMountLeverArmOffset, KalmanFilter.RoofMountOptions.LeverArmOffset) &&
				OldKalmanFilterSettings.RoofMountEnabled == KalmanFilter.RoofMountOptions.IsInUse &&
				OldKalmanFilterSettings.RobotBlendEnabled == RobotBlend &&
				(IsAdasUnit || OldKalmanFilterSettings.AdasModeEnabled == KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode);
		}

		/// <summary>
		/// Only ImuIntegrationSettings is written, at address 4144. The snapshot is refreshed only
		/// when the write succeeds, so after a failure the comparison still uses the previous
		/// snapshot.
		/// </summary>
		void ISupportsPitchRollCalibration.UpdateRequiredSettingsToEnablePitchRollCalibration()
		{
			List<(int, List<byte>)> nonContiguousDataToWrite =
			[
				(4144, StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList())
			];
			if (UpdateEeprom(nonContiguousDataToWrite))
			{
				CreateOldKalmanFilterSettings();
			}
		}

		private void CreateOldKalmanFilterSettings()
		{
			// Roof mount and robot blend are taken from the EEPROM as nonzero tests. The lever
			// arms and the ADAS mode are taken from the KalmanFilter editor.
			OldKalmanFilterSettings = new KalmanFilterAlignSettings(_model.eeprom.ImuIntegrationSettings.RoofMount != 0,
				_model.eeprom.ImuIntegrationSettings.AbdSmoothing != 0,
				IsAdasUnit || KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode, KalmanFilter.ImuLeverArmCorrection, KalmanFilter.RoofMountOptions.LeverArmOffset);
		}

		/// <summary>
		/// The three signed components are compared exactly, so any difference in one of them
		/// counts as changed.
		/// </summary>
		private bool LeverArmOffsetsChanged(ImuLeverArmOffsets value1, ImuLeverArmOffsets value2)
		{
			return !(value1.SignedAboveBelowValue == value2.SignedAboveBelowValue &&
				value1.SignedAheadBehindValue == value2.SignedAheadBehindValue &&
				value1.SignedRightLeftValue == value2.SignedRightLeftValue
				);
		}

		/// <summary>
		/// When the supplied image does not match the structure size, the missing bytes are fetched
		/// from the unit, starting at data.Length. For example, with a 5000-byte structure and 4096
		/// bytes supplied, 904 bytes are requested from offset 4096. They are appended only if all
		/// of them arrive.
		/// </summary>
		protected override void CreateModel(byte[] data)
		{
			var requiredSize = GetEepromSize();
			if (requiredSize != data.Length)
			{
				requiredSize -= data.Length;
				var extraData = Port.DownloadEEPROM(ProtocolTypes.VBOX, data.Length, requiredSize);
				if (extraData.Count == requiredSize)
				{
					extraData.InsertRange(0, data);
					data = extraData.ToArray();
				}
			}
			// This first model is used only to read the layout id. _model is rebuilt below from
			// data, which the conversion may have rewritten through ref.
			var model = new Model(data);

			if (model.eeprom.EepromLayout != VBox4.EepromLayoutId)
			{
				// A layout newer than the supported one, or a conversion that fails, sets
				// EepromVersionError. The message then asks for a software upgrade for a newer
				// layout and a firmware upgrade otherwise.
				if (model.eeprom.EepromLayout > VBox4.EepromLayoutId || !VBox4.Helper.ConvertEeepromData(VBox4.EepromLayoutId, ref data))
				{
					EepromVersionError = true;
				}
			}
			if (EepromVersionError)
			{
				ShowMessageBoxAlwaysOnTop(model.eeprom.EepromLayout > VBox4.EepromLayoutId
											  ? "Software does not support the firmware in your VBOX." + Environment.NewLine + "Please upgrade your software."
											  : "Software does not support the firmware in your VBOX." + Environment.NewLine + "Please upgrade your VBOX firmware.", "Information",
										  MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
			}

			_model = new Model(data);
			// The original copy is made only once. Later reloads do not replace it.
			if (IsOriginalEepromNull)
			{
				CreateCopyOfOriginalEeprom(data);
			}
		}

		public override Version Version => GetVersion(_model.eeprom.EepromVersionString);

		public override List<byte> GetEepromDataAsByteList()
		{
			return StructureFunctions.StructureToByteArray(_model.eeprom).ToList();
		}

		public override void ReCreateModel(IEnumerable<byte> data)
		{
			_model = new Model(data.ToArray());
		}

		/// <summary>
		/// The size comes from the marshalled layout of the EEPROM structure, which is also the
		/// length SetEepromSpecialCode requires.
		/// </summary>
		protected override int GetEepromSize()
		{
			return Marshal.SizeOf(typeof(VBox4.EepromDefinition));
		}

		/// <summary>
		/// The list is modified in place. For each fixed location, the unit's current bytes replace
		/// the same offsets in data, so those regions keep the unit's values. A read that returns
		/// the wrong count leaves that region unchanged.
		/// </summary>
		protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
		{

			if (data.Count != GetEepromSize())
				throw new ArgumentException(
											"SetEepromSpecialCode length of data does not match EEPROM structure");
			foreach (var fixedLocation in VBox4.FixedLocations)
				SetEepromSpecialCode(fixedLocation.Address, fixedLocation.Length);

			void SetEepromSpecialCode(int address, int count)
			{
				var eepromSpecialData = Port.DownloadFromUnit_StandardProtocol(address, count, true, unlockRequired);
				if (eepromSpecialData.Count == count)
				{
					// ReSharper disable once AccessToModifiedClosure
					for (var i = 0; i < count; i++)
						data[address + i] = eepromSpecialData[i];
				}
			}
		}

		/// <summary>
		/// The base rescan does not run here. It runs only when the message's callback invokes
		/// OnChannelsCheckForChanges.
		/// </summary>
		protected override void ExecuteReScanCanBus(object param)
		{
			Messenger.Default.Send(CheckForModifiedChannelsMessage.Create(OnChannelsCheckForChanges, param));
		}

		private void OnChannelsCheckForChanges(object param, bool b)
		{
			base.ExecuteReScanCanBus(param);
		}
		public RealTimeClock RealTimeClock
		{
			// The clock is created on the first read if none has been assigned.
			get { return realTimeClock ?? (realTimeClock = new RealTimeClock(this, false)); }
			set
			{
				realTimeClock = value;
				RaisePropertyChanged();
			}
		}

		#endregion  // Properies

		#region IRobotSetup / IRobotBlend Members

		public bool RobotBlend
		{
			// Any nonzero AbdSmoothing counts as enabled. The setter stores exactly 1.0 or 0.0.
			get => _model.eeprom.ImuIntegrationSettings.AbdSmoothing != 0f;
			set
			{
				// Changing this value makes CanPerformPitchRollCalibration false until the
				// snapshot is refreshed, because it compares against the snapshot's
				// RobotBlendEnabled.
				ShowCalibrationLossWarning();
				_model.eeprom.ImuIntegrationSettings.AbdSmoothing = value ? 1.0f : 0.0f;
				RaisePropertyChanged();
				AreRobotModeSettingsStillOk(RobotSettingToCheck.RobotBlendCheckConstants);
				KalmanFilter?.UpdateSummary();
			}
		}

		/// <summary>
		/// ADAS units always report low-dynamics mode, whatever the roof-mount option says.
		/// </summary>
		bool IRobotSetup.IsAdasLowDynamicsMode => IsAdasUnit || KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode;

		/// <summary>
		/// ADAS units always use the ADAS optimisation instead of the GPS setting.
		/// </summary>
		private GpsOptimisation Robot_GPSOptimisation => (IsAdasUnit ? GpsOptimisation.ADAS : Gps.Optimisation);

		/// <summary>
		/// Returns true only when the user answers Yes. No is the default result.
		/// </summary>
		private bool RobotConfigContinueWithNewSettingsConfirmation(string setting)
		{
			return ShowMessageBoxAlwaysOnTop(string.Format(RobotResources.SettingsChangedWarning, RobotSetup.RobotModeDescription(Robot), setting), BaseModulesResources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
		}

		public bool IsRtcmv3Supported => true;

		/// <summary>
		/// True only when this instance implements ICanHubV2 and its hub reports a serial number.
		/// </summary>
		public bool CanHubDetected => this is ICanHubV2 canHubV2 && canHubV2.CanHub?.SerialNumber != null;

		ICommand IRobotSetup.Disable => DisableRobotModeCommand;

		ICommand IRobotSetup.SaveSetupForAbdPedestrianTarget => SaveSetupForAbdPedestrianTargetCommand;

		#endregion // IRobotSetup Members
	}
}
