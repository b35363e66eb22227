/*
 * Builds and maintains the VBox API module list, caches each module's channel list, drives live
 * CAN preview with suspend and resume, and configures CAN hub or VBox CAN outputs and the CAN
 * pass-through slots fed by the IMU. ApiModules is created lazily through CreateModules, and
 * RefreshAvailableApiModules tears the modules down under ModuleLock, rebuilds them and prunes
 * AvailableChannels of entries from modules that disappeared. Create registers the Messenger
 * handlers and the one-shot preview timer that Destroy later stops and unregisters. Preview
 * changes pass through PreviewLock, and while preview is suspended the requested module id is held
 * in SuspendedId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core.Win;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.Modules.ModulesBase;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
	public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
	{
		#region Public Properties

		/// <summary>
		/// Takes one of three branches: a CAN hub with a port list, a CAN hub without one, or no
		/// hub check (or no hub serial), where the VBox's own CAN bus is switched off instead.
		/// ResetCanInterface then runs for every required identifier in all three branches.
		/// </summary>
		private void SetCanOptions(bool checkForCanHub, List<uint> requiredTxIdentifiers, bool userHasCancelledChanges)
		{
			//If we are connected to the CAN Hub
			if (checkForCanHub && CanHub.SerialNumber != null)
			{
				if (CanHub.Ports != null)
				{
					// First needs a port of each of these types in Ports, so all four port types
					// must be present before this branch runs.
					CanHub.Ports.First(p => p.PortType == CanPortType.Dsp03).Mode = CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.VBoxIII;
					CanHub.Ports.First(p => p.PortType == CanPortType.Dsp03Humminbird).Mode = CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.VBoxIII;
					CanHub.Ports.First(p => p.PortType == CanPortType.CanOut).Mode = CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.VBoxII;
					var port_vci2 = CanHub.Ports.First(p => p.PortType == CanPortType.Vci2);
					// The warning appears only when the user has not cancelled and the VCI2 port
					// currently has a non-zero mode.
					if (!userHasCancelledChanges && port_vci2.Mode != 0)
					{
						ShowMessageBoxAlwaysOnTop(VBox3iResources.CanDataWillBeTransmittedOnVci2PortOfCanHub, BaseModulesResources.Warning,
													 MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
					}
					// VCI2 is switched off, set to 500 and terminated whether or not the warning
					// was shown.
					port_vci2.Mode = CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.Off;
					port_vci2.BaudRate = DefaultBaudRate.FiveHundred;
					port_vci2.IsTerminationEnabled = true;
				}
				else
				{
					CanHub.CanOut.BaudRate = DefaultBaudRate.FiveHundred;
					// The compound OR adds the J11 32 ohm flag and keeps any termination flags
					// already set.
					CanHub.ActiveTermination |= CanTermination.J11_32_Ohms;
				}
			}
			else
			{
				// Also reached when checkForCanHub is false, even if a hub is connected.
				VBoxCan.CanBusConfiguration = CanBusConfiguration.Off;
				VBoxCan.BaudRate = DefaultBaudRate.FiveHundred;
				VBoxCan.ActiveTermination |= CanTermination.Terminated;
			}

			requiredTxIdentifiers.ForEach((uint txId) => ResetCanInterface(txId));
		}

		/// <summary>
		/// Runs only when this object is an IVBoxApi and ICanPassThrough, ImuOk passes and a module
		/// with ImuId is present. A first pass frees every pass-through slot already carrying an
		/// identifier from data, so repeated calls do not leave duplicates. A second pass writes
		/// each item into consecutive slots.
		/// </summary>
		private void SetImuAndCanPassThrough(bool serialImuOnly, List<(uint CanPassThroughIdentifier, bool IsExtended, List<(RecordId id, byte sourceIndex)> signals)> data)
		{
			ICanPassThrough canPassthrough = null;
			if (this is IVBoxApi api && (canPassthrough = this as ICanPassThrough) != null && this.ImuOk(serialImuOnly))
			{
				var imu = api.Modules.FirstOrDefault(m => m.VbbId == ImuId);
				if (imu != null)
				{
					foreach ((uint CanPassThroughIdentifier, bool IsExtended, List<(RecordId id, byte sourceIndex)> signals) item
						in data)
					{
						canPassthrough.CanPassThrough.Channels.Where(c => c.Identifier == item.CanPassThroughIdentifier)
						.ForEach(c =>
							{
								c.Channel0 = AvailableChannels.First();
								c.Channel1 = AvailableChannels.First();
								c.IsInUse = false;
							}
						);
					}

                    //Find first channel not in use
                    var firstChannelNotInUse = canPassthrough.CanPassThrough.Channels.FirstOrDefault(c => c.IsInUse == false);
                    // If every slot is in use, writing starts at slot 0.
                    int nextChannelToUse = firstChannelNotInUse == null ? 0 : canPassthrough.CanPassThrough.Channels.IndexOf(firstChannelNotInUse);
					foreach (var (CanPassThroughIdentifier, IsExtended, signals) in data)
					{
						{
							canPassthrough.CanPassThrough.Channels[nextChannelToUse].Identifier = CanPassThroughIdentifier;
							canPassthrough.CanPassThrough.Channels[nextChannelToUse].IsExtended = IsExtended;
							canPassthrough.CanPassThrough.Channels[nextChannelToUse].Channel0 = GetChannelOrFirstChannel(signals, 0);
							canPassthrough.CanPassThrough.Channels[nextChannelToUse].Channel1 = GetChannelOrFirstChannel(signals, 1);
							canPassthrough.CanPassThrough.Channels[nextChannelToUse].IsInUse = true;

							// Wraps to 0 after the last slot, and slots are taken in order whether
							// or not they are in use. For example, with 4 slots and the first free
							// one at index 3, two items land in slots 3 and 0.
							nextChannelToUse = (nextChannelToUse == canPassthrough.CanPassThrough.Channels.Count - 1) ? 0 : nextChannelToUse + 1;

						}
					}
				}
			}
		}
		private bool ImuOk(bool serialImuOnly)
		{
			// A serial IMU counts only when serialImuOnly is true, while IsImuValid is accepted
			// either way.
			return (serialImuOnly && IsSerialImuConnected) || IsImuValid;
		}


		private void UpdateRobotSummary()
		{
			RobotSummary.Content = GetBaseModuleSummary();
		}

		public Summary ExternalModuleSummary
		{
			// Created on first read with the Modules resource title.
			get { return externalModuleSummary ?? (externalModuleSummary = new Summary(VBox.Setup.Properties.BaseModulesResources.Modules, "", null)); }
			private set { externalModuleSummary = value; }
		}

		public bool IsUpdatingModuleInformation
		{
			get { return isUpdatingModuleInformation; }
			set
			{
				// Raises the change notification on the UI thread only when the value actually
				// changes.
				if (value != isUpdatingModuleInformation)
				{
					isUpdatingModuleInformation = value;
					RaisePropertyChangedOnUI("IsUpdatingModuleInformation");
				}
			}
		}
		public int MaximumNumberOfChannelPairsThatCanBeSentToDsp03
		{
			get
			{
				// The limit is 32 pairs when a CAN hub serial number is known, otherwise 16.
				return CanHub?.SerialNumber != null ? 32 : 16;
			}
		}

		public ObservableCollection<IVBoxApiModule> Modules
		{
			get { return modules; }
		}
		public int NumberOfChannelPairsBeingSentToDsp03
		{
			get
			{
				// A null module list or null PairedChannels counts as zero, and only pairs whose
				// flag is exactly true are counted.
				return Modules?.Sum(
					m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan == true ? 1 : 0) ?? 0) ?? 0;
			}
		}

		public int NumberOfChannelsBeingSentInNewCanSerialMessage
		{
			get
			{
				// Channels of the ADAS target database and vehicle database modules are left out
				// of the serial count.
				return Modules?.Where(m => m.VbbId != RecordId.AdasTargetDb && m.VbbId != RecordId.VehicleDB).Sum(m => m.Channels.Sum(c => c.IsBeingSentOverSerial == true ? 1 : 0)) ?? 0;
			}
		}
		public ICommand ZeroAllGyroRates { get; private set; }
		#endregion Public Properties

		#region Private Properties

		private IDictionary<VbbFile.RecordId, (ResponseCode responseCode, ushort serialNumber, int moduleNumber, Version version, byte moduleType)> ApiModules
		{
			get
			{
				// Setting this to null makes the next read call CreateModules again.
				if (apiModules == null) { CreateModules(); }
				return apiModules;
			}
			set { apiModules = value; }
		}
		RecordId PreviewModule
		{
			get
			{ return previewModule; }
			set
			{
				// The lock serializes preview changes, and any actual change clears the ADAS
				// target preview link timeout.
				lock (PreviewLock)
				{
					if (value != previewModule)
					{
						this.AdasTargetPreiviewLinkTimeTimeout = null;
						// While suspended, CAN preview is turned off and the requested id is kept
						// in SuspendedId so that resuming restores it.
						if (LivePreviewIsSuspended)
						{
							SetupPreviewCan(RecordId.Null);
							SuspendedId = value;
						}
						else
						{
							SetupPreviewCan(value);
						}
					}
				}
			}
		}

		bool LivePreviewIsSuspended
		{
			get { return livePreviewIsSuspended; }
			set
			{
				if (livePreviewIsSuspended != value)
				{
					livePreviewIsSuspended = value;
					if (value)
					{
						// The order matters. Setting PreviewModule to Null while suspended runs
						// its setter, which writes Null into SuspendedId, so the saved id has to
						// be assigned after that.
						RecordId currentId = PreviewModule;
						PreviewModule = RecordId.Null;
						SuspendedId = currentId;
						if (SuspendedId != RecordId.Null && modules.Any(m => m.VbbId == SuspendedId))
						{
							IVBoxApiModule module = modules.First(m => m.VbbId == SuspendedId);
							// Clears the suspended module's displayed preview by passing null.
							module.UpdatePreview(null);
						}
					}
					else
					{
						// livePreviewIsSuspended is already false at this point, so the setter
						// calls SetupPreviewCan with the saved id.
						PreviewModule = SuspendedId;
						SuspendedId = RecordId.Null;
					}
				}
			}
		}
		#endregion Private Properties
		#region Interface Implementations

		/// <summary>
		/// Null throws. A cache hit returns the cached list. On a miss the channels are read from
		/// the module, pair status bits are aligned, and GetKnownChannels of the result is cached,
		/// while the unfiltered list is returned for this call. Unknown modules get an empty list
		/// that is not cached.
		/// </summary>
		IList<(string Name, string Unit, float Scale, float Offset, ChannelStatusBits ChannelStatus, byte[] Data)> IVBoxApi.ApiModuleChannels(RecordId moduleId)
		{
			if (moduleId == RecordId.Null) throw new ArgumentException($"moduleId {moduleId} is not valid for this method");
			if (!AvailableChannelsCache.TryGetValue(moduleId, out var channels))
			{
				if (ApiModules == null) CreateModules();
				if (ApiModules.ContainsKey(moduleId))
				{
                    channels = GetApiModuleChannels(moduleId, ApiModules[moduleId].Item5).ToList();

					// Visits pairs (0,1), (2,3) and so on, so with 5 channels i takes the values 1
					// and 3 and the last channel stays unpaired.
					for (int i = 1; i < channels.Count; i += 2)
					{
						// Pairs whose first channel has the Unknown flag are left unchanged.
						if (!channels[i - 1].ChannelStatusBits.HasFlag(ChannelStatusBits.Unknown))
						{
							// The second channel of a pair must have the same MsbOrLsb setting as
							// the first; when they differ, the second is flipped and written back
							// to the module so the cached list and the device agree.
							if ((channels[i].ChannelStatusBits & ChannelStatusBits.MsbOrLsb) != (channels[i-1].ChannelStatusBits & ChannelStatusBits.MsbOrLsb))
							{
								//Flip the status bits and commit it back to the underlying module
								channels[i] = (channels[i].EmbeddedName, channels[i].DisplayedName, channels[i].MaxValue, channels[i].MinValue, channels[i].ChannelStatusBits ^ ChannelStatusBits.MsbOrLsb, channels[i].Data);
								// The channel index is sent to the device as a byte.
								Port.Api.SetChannelInformation(moduleId, (byte)i, ChannelRequests.SetChannelStatus, new object[] { channels[i].ChannelStatusBits });
							}
						}
					}

					AvailableChannelsCache[moduleId] = GetKnownChannels(channels);

				}
				else
				{
					// Nothing is cached here, so a later call checks ApiModules again.
					channels = new List<(string, string, float, float, ChannelStatusBits, byte[])>();
				}
			}

			return channels;
		}
		/// <summary>
		/// Modules are built before the message handlers are registered. The preview timer fires
		/// once per start because AutoReset is false.
		/// </summary>
		void IVBoxApi.Create()
		{
			CreateModules();
			Messenger.Default.Register<(RecordId moduleId, VBoxApiChannelBase channel, ushort unitType, int serialNumber)>(this, OnVBoxApiChannelChange);
			Messenger.Default.Register<(RecordId, ApiPreviewMode)>(this, OnPreviewModeChanged);
			Messenger.Default.Register<(string propertyName, bool)>(this, OnSetProperty);
			Messenger.Default.Register<PageId>(this, OnDisplayPageChanged);
			PreviewTimer = new System.Timers.Timer(PreviewTimerUpdate) { AutoReset = false, Enabled = false };
			PreviewTimer.Elapsed += PreviewTimer_Elapsed;
			ZeroAllGyroRates = new MelmevoCommand(ExecuteZeroAllGyroRates, CanZeroAllGyroRates);
			VBoxApiModuleBase.GetCanHubSerialNumber = GetCanHubSerialNumber;
		}

		private int? GetCanHubSerialNumber()
		{
			int? canHubSerialNumber = this.CanHub?.SerialNumber;
			// Both ternary branches yield the same nullable value.
			return canHubSerialNumber == null ? null : canHubSerialNumber;
		}

		void IVBoxApi.Destroy()
		{
			PreviewTimer.Stop();
			PreviewTimer.Elapsed -= PreviewTimer_Elapsed;
			// Tuple element names do not change the type, so this unregisters the same message
			// type that Create registered with names.
			Messenger.Default.Unregister<(RecordId, VBoxApiChannelBase, ushort, int)>(this, OnVBoxApiChannelChange);
			Messenger.Default.Unregister<(RecordId, ApiPreviewMode)>(this, OnPreviewModeChanged);
			Messenger.Default.Unregister<(string propertyName, bool)>(this, OnSetProperty);
			Messenger.Default.Unregister<PageId>(this, OnDisplayPageChanged);
		}
		bool IVBoxApi.ReloadEepromRequired { get; set; }

		public bool RefreshingModules { get; private set; }
		/// <summary>
		/// Preview is cleared before the teardown and restored afterwards only if a module with the
		/// old id still exists. RefreshingModules is true for the whole rebuild.
		/// </summary>
		void IVBoxApi.RefreshAvailableApiModules()
		{
			RefreshingModules = true;
			RecordId oldPreview = PreviewModule;
			PreviewModule = RecordId.Null;
			List<RecordId> existingModules = ApiModules?.Select(m => m.Key).ToList() ?? new List<RecordId>();
			List<(RecordId Id, int SerialNumber, float PitchCalibrationValue, float RollCalibrationValue, float YawCalibrationValue)> existingGyroCalibrations;
			existingGyroCalibrations = modules?.Where(m => m is IGyroCalibration gyroCalibration && gyroCalibration.CalibrationStatus == CalibrationStatusType.CalibrationCompleteNotSaved).Select(m => (m.VbbId, m.SerialNumber, ((IGyroCalibration)m).PitchCalibrationValue, ((IGyroCalibration)m).RollCalibrationValue, ((IGyroCalibration)m).YawCalibrationValue)).ToList();
			lock (ModuleLock)
			{
				ApiModules = null;
				// Removal and disposal run on the UI dispatcher because modules is an
				// ObservableCollection.
				Application.Current.Dispatcher.Invoke(() =>
				{
					while (modules?.Count > 0)
					{
						var module = modules[0];
						modules.RemoveAt(0);
						module.Dispose();
						module = null;
					}
				});
				modules = null;
				AvailableChannelsCache.Clear();
				CreateModules();
				//Remove these from the available channels
				foreach (var oldModule in existingModules)
				{
					// DefaultIfEmpty supplies a null element, and m?.VbbId handles it, so an empty
					// list also counts as the old module being gone.
					if (modules?.DefaultIfEmpty(null).FirstOrDefault(m => m?.VbbId == oldModule) is null)
					{
                        // i advances only when nothing was removed, because RemoveAt shifts the
                        // following entries down.
                        for (int i = 0; i < AvailableChannels.Count;)
                        {
                            if (AvailableChannels[i].Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> channel && channel.Item1 == oldModule)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    AvailableChannels.RemoveAt(i);
                                });
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }
				}
				// Re-adds the channels of every rebuilt module to the available list.
				modules?.ForEach(m => m.Channels.ForEach(c => UpdateAvailableChannels((m.VbbId, c, m.UnitType, m.SerialNumber))));
				if (oldPreview != RecordId.Null && modules != null)
				{
					// Loop with break is equivalent to restoring the preview when any rebuilt
					// module has the old id.
					foreach (IVBoxApiModule newModule in modules.Where(m => m.VbbId == oldPreview))
					{
						PreviewModule = oldPreview;
						break;
					}
				}
			}
			ShowHideCanId0x323();
			RaisePropertyChangedOnUI("Modules");

			((IRobotSetup)this).UpdateAvailableModes();
			this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanModules);

			RaisePropertyChanged(nameof(ImuId));
			// Broadcasts the current CAN hub to Messenger subscribers after the rebuild.
			if (this.CanHub != null) { Messenger.Default.Send(this.CanHub); }
			RefreshingModules = false;
		}
		void IVBoxApi.ResumeLivePreview() => LivePreviewIsSuspended = false;
		bool IVBoxApi.SetModuleEeprom(RecordId moduleId, int address, List<byte> data, int rxTimeoutMilliseconds)
		{
			// IsBusy stays set for the duration of the synchronous EEPROM write.
			IsBusy = true;
			var result = Port.Api.SetModuleEeprom(moduleId, address, data, rxTimeoutMilliseconds);
			IsBusy = false;
			return result;
		}
		async void IVBoxApi.SuspendLivePreview() => LivePreviewIsSuspended = true;
		/// <summary>
		/// Writes the channel at its own index together with the data GetModifiedData derives for
		/// it.
		/// </summary>
		bool IVBoxApi.UpdateApiChannel(RecordId moduleId, IVBoxApiChannel currentData) => SetApiChannelInformation(moduleId, currentData.Index, currentData, GetModifiedData(moduleId, currentData.Index, currentData));
	}
}
#endregion Interface Implementations
