/*
 * Keeps the modules reached through the VBox API, the live preview of one selected module, and the
 * count of channels sent over serial. Create registers the messenger handlers, builds the modules
 * and the preview timer, and Destroy stops the timer and removes those same registrations, so the
 * two must be called as a pair. PreviewModule, SuspendedId and LivePreviewIsSuspended share one
 * preview state: suspending parks the previewed id and resuming restores it.
 * RefreshAvailableApiModules disposes and rebuilds the modules under ModuleLock, removes available
 * channels of modules that have gone, and restores the preview. ApiModuleChannels caches each
 * module's channel list in AvailableChannelsCache, and the refresh clears that cache.
 */
#region Melmevo.Setup.VBox4\ViewModel.cs
using GalaSoft.MvvmLight.Messaging;
using Melmevo;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Setup.ChannelFormatModels;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule,
       IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts,
      ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask,
      IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter,
      IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration,
      IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration,
      ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged,
      IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2,
      IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
   {
      /// <summary>
      /// Raises the change notification only when the value actually changes. The prompt appears on
      /// each such change that lands at or above the limit, so going from the limit to the limit
      /// plus one prompts again.
      /// </summary>
      public int NumberOfChannelsBeingSentInNewCanSerialMessage
      {
         get => numberOfChannelsBeingSentInNewCanSerialMessage;
         set
         {
            if (value != numberOfChannelsBeingSentInNewCanSerialMessage)
            {
               numberOfChannelsBeingSentInNewCanSerialMessage = value;
               if (value >= MaximumNumberOfChannelsThatCanBeSentOverSerial)
               {
                  Messenger.Default.Send(ShowUserPromptMessage.Create(
                     Properties.Resources.Information,
                     Properties.BaseModulesResources.SendOverSerialLimitReached,
                     ShowUserPromptMessage.UserPromptButtons.OK,
                     ShowUserPromptMessage.UserPromptImage.Information));
               }
               RaisePropertyChanged(nameof(NumberOfChannelsBeingSentInNewCanSerialMessage));
            }
         }
      }

      /// <summary>
      /// Updates the number of channels being sent over serial.
      /// </summary>
      private void UpdateNumberOfChannelsBeingSentInNewCanSerialMessage()
      {
         // Counts the channels flagged IsBeingSentOverSerial across every module except the two
         // TPro3 input records. For example, modules with 3 and 2 flagged channels give 5. A null
         // Modules gives 0.
         NumberOfChannelsBeingSentInNewCanSerialMessage = Modules?
            .Where(m => m.VbbId != RecordId.VBoxDevice_Tpro3USB && m.VbbId != RecordId.Module_CanHubVct22_Tp3) // Can't send on TPro3 input
            .Sum(m => m.Channels.Sum(c => c.IsBeingSentOverSerial ? 1 : 0)) ?? 0;
      }

      public ICommand ZeroAllGyroRates { get; private set; }
      /// <summary>
      /// Lazily built: reading it while the backing field is null calls CreateModules. Setting it
      /// to null, as the refresh does, forces a rebuild on the next read. Each entry holds the
      /// record's response code, unit type, serial number, firmware version and hardware revision.
      /// </summary>
      private IDictionary<RecordId, (ResponseCode responseCode, ushort unitType, int serialNumber, Version firmwareVersion, byte hardwareRevision)> ApiModules
      {
         get
         {
            if (apiModules == null)
            {
               CreateModules();
            }

            return apiModules;
         }
         set => apiModules = value;
      }

      private RecordId PreviewCanHubVci2Id { get; set; }
      private bool PreviewGnssRequired { get; set; }

      /// <summary>
      /// Reads and writes go through PreviewLock. The setter does nothing when the value is
      /// unchanged.
      /// </summary>
      private RecordId PreviewModule
      {
         get { lock (PreviewLock) { return previewModule; } }

         set
         {
            // Runs with PreviewLock already held. It stops the timer and clears the CAN Hub VCI2
            // id before switching, so no tick is left scheduled for the old module.
            void SetPreviewModule(RecordId newValue)
            {
               RecordId oldValue = previewModule;
               previewModule = newValue;

               PreviewTimer.Stop();
               PreviewCanHubVci2Id = 0;

               if (oldValue != RecordId.None)
               {
                  IVBoxApiModule canHubOld = Modules?.FirstOrDefault(m => m.VbbId == oldValue);
                  canHubOld?.UpdatePreview(null); // Reset live preview for this module
               }

               if (newValue != RecordId.None)
               {
                  // previewModule already holds newValue here, so this finds the newly selected
                  // module.
                  IVBoxApiModule newModule = Modules?
                     .FirstOrDefault(m => m.VbbId == previewModule);

                  // The timer starts only for a module that supports preview. Otherwise it stays
                  // stopped.
                  if (newModule?.SupportsPreview == true)
                  {
                     // Record the CAN Hubs VCI2
                     if (newModule is VBoxApiCanHubModule newCanhub)
                     {
                        PreviewCanHubVci2Id = newCanhub.CanHubVci2;
                     }

                     // Start an update timer
                     PreviewTimer.Interval = PreviewModule == RecordId.Module_CanHubVct22_Tp3
                        && ((ISupportsInternalA2DCalibration)this).InternalAnalogueToDigitalCalibration.IsInternalA2DCalibrationEnabled ? A2DCalibrationPreviewTimerUpdate : PreviewTimerUpdate;

                     // Before this start, the interval is set to the A2D calibration value only
                     // when the CAN Hub VCT22 TP3 is previewed with internal A2D calibration
                     // enabled. Reading PreviewModule takes PreviewLock again, which works because
                     // C# locks are re-entrant on the same thread.
                     PreviewTimer.Start();
                  }
               }
            }

            lock (PreviewLock)
            {
               if (value != previewModule)
               {
                  AdasTargetPreiviewLinkTimeTimeout = null;

                  // While suspended, the actual preview stays None and the requested id is parked
                  // in SuspendedId, so resuming later selects it.
                  if (LivePreviewIsSuspended)
                  {
                     // Suspend Live Preview
                     SetPreviewModule(RecordId.None);
                     SuspendedId = value;
                  }
                  else
                  {
                     SetPreviewModule(value);
                  }
               }
            }
         }
      }

      public bool IsUpdatingChannels { get; set; }

      /// <summary>
      /// Switching to suspended parks the current preview id. Switching back applies the parked id
      /// through PreviewModule and then clears it.
      /// </summary>
      private bool LivePreviewIsSuspended
      {
         get => livePreviewIsSuspended;
         set
         {
            if (livePreviewIsSuspended != value)
            {
               livePreviewIsSuspended = value;

               if (value)
               {
                  // The order matters. The flag is already true, so setting PreviewModule to None
                  // takes the suspended branch, which sets SuspendedId to None. The next line then
                  // restores the captured id.
                  RecordId previewModuleToSuspend = PreviewModule;
                  PreviewModule = RecordId.None;
                  SuspendedId = previewModuleToSuspend;

                  // As we've just suspended, clear the last CAN Hub Live Preview packet data
                  if (modules?.Count > 0 && SuspendedId != RecordId.None
                     && modules?.Any(m => m.VbbId == SuspendedId) == true)
                  {
                     modules?.First(m => m.VbbId == SuspendedId).UpdatePreview(null);
                  }
               }
               else
               {
                  // The flag is already false here, so the setter applies this id directly instead
                  // of parking it again.
                  PreviewModule = SuspendedId;
                  SuspendedId = RecordId.None;
               }
            }
         }
      }

      /// <summary>
      /// Holds the preview module to restore on resume, and None when nothing is parked.
      /// </summary>
      private RecordId SuspendedId { get; set; }

      /// <summary>
      /// Must run before the preview timer, ZeroAllGyroRates or messenger handling is used, because
      /// it creates them.
      /// </summary>
      void IVBoxApi.Create()
      {
         VBoxApiCan02Channel.CANInputChannelsAlwaysLogged = false;

         CreateModules();

         // The handlers are keyed by these tuple types, and Destroy unregisters exactly the same
         // types.
         Messenger.Default.Register<(RecordId vBoxApiModuleVbbId,
            VBoxApiChannelBase channel, ushort moduleUnitType, int moduleSerialNumber)>(this, OnVBoxApiChannelChange);

         Messenger.Default.Register<(RecordId vBoxApiModuleVbbId, ApiPreviewMode apiPreviewMode)>(this, OnPreviewModeChanged);

         Messenger.Default.Register<(Messages message, bool value)>(this, OnSetProperty);

         Messenger.Default.Register<PageId>(this, OnDisplayPageChanged);

         Messenger.Default.Register<(Messages, Dispatcher)>(this, OnCheckCan02SendOverCanChannelsInOrder);

         // The timer is one-shot (AutoReset false) and starts disabled. Each Start gives a single
         // Elapsed, and the preview setter starts it.
         PreviewTimer = new System.Timers.Timer(PreviewTimerUpdate) { AutoReset = false, Enabled = false };
         PreviewTimer.Elapsed += PreviewTimer_Elapsed;

         ZeroAllGyroRates = new Melmevo.Core.Win.MelmevoCommand(ExecuteZeroAllGyroRates, CanZeroAllGyroRates);
         // Sets a static delegate, so module classes can ask this instance for the CAN Hub serial
         // number.
         VBoxApiModuleBase.GetCanHubSerialNumber = GetCanHubSerialNumber;
      }

      /// <summary>
      /// Returns the serial number only when this object is an ICanHub with a non-null CanHub whose
      /// SerialNumber has a value. Otherwise it returns null.
      /// </summary>
      private int? GetCanHubSerialNumber() => (this as ICanHub) is ICanHub ch && ch.CanHub is CanHub c && c.SerialNumber is int sn ? (int?)ch.CanHub.SerialNumber.Value : null;

      void IVBoxApi.Destroy()
      {
         // Stops the timer and detaches its handler before the message registrations are removed.
         PreviewTimer.Stop();
         PreviewTimer.Elapsed -= PreviewTimer_Elapsed;

         Messenger.Default.Unregister<(RecordId vBoxApiModuleVbbId,
            VBoxApiChannelBase channel, ushort moduleUnitType, int moduleSerialNumber)>(this, OnVBoxApiChannelChange);

         Messenger.Default.Unregister<(RecordId vBoxApiModuleVbbId, ApiPreviewMode apiPreviewMode)>(this, OnPreviewModeChanged);

         Messenger.Default.Unregister<(Messages message, bool value)>(this, OnSetProperty);

         Messenger.Default.Unregister<PageId>(this, OnDisplayPageChanged);

         Messenger.Default.Unregister<(Messages, Dispatcher)>(this, OnCheckCan02SendOverCanChannelsInOrder);
      }

      bool IVBoxApi.ReloadEepromRequired { get; set; }
      public bool RefreshingModules { get; private set; } = false;

      /// <summary>
      /// Hands the dispatcher to each module, and each module checks its own send-over-CAN order.
      /// </summary>
      void CheckSendOverCanChannels(Dispatcher dispatcher)
      {
         // Check sending to another module over CAN in the correct order
         ((IVBoxApi)this).Modules.ForEach(m => m.CheckSendOverCanChannels(dispatcher));
      }

      void IVBoxApi.RefreshAvailableApiModules()
      {
         // Stays true for the whole rebuild, so other code can tell that modules are being
         // replaced.
         RefreshingModules = true;

         // Clearing the preview first stops the timer and resets the old module's preview before
         // the modules are disposed. The old id is kept so the preview can be restored afterwards.
         RecordId oldPreview = PreviewModule;
         PreviewModule = RecordId.None;
         // Remembers the old module ids, so their channels can be removed from AvailableChannels
         // if those modules don't come back.
         var oldModules = ApiModules?.Select(m => m.Key)?.ToList() ?? new List<RecordId>();

         // Re-initialising the list will re-detect raw API modules
         lock (ModuleLock)
         {
            // Remove modules & channels (FF-3398)
            ApiModules = null;

            // Disposes each module on the UI thread, taking them from the front of the list until
            // it is empty.
            Application.Current.Dispatcher.Invoke(() =>
            {
               while (modules?.Count > 0)
               {
                  IVBoxApiModule m = modules[0];
                  modules.RemoveAt(0);
                  m.Dispose();
                  m = null;
               }
            });

            // Re-populate changed modules
            modules = null;
            // Clearing the cache makes ApiModuleChannels read fresh channel data from the rebuilt
            // modules.
            AvailableChannelsCache.Clear();
            CreateModules();

            // Check channels (FF-3353)
            foreach (RecordId oldModule in oldModules)
            {
               //Workaround after plugging in Tpro3, then plugging in a 20k Unlimited. FF-5716
               //The unlimited was added then ViewModel.cs was disposed and new module was added.
               //This causes ViewModel.cs to still have a channel list with Tpro3 and unlimited in it.
               //Then if Tpro3 was removed it was cleared out - but then the 20Kulitmitted is never cleared out.
               //When a new module is added to the available modules is will remove the target module out of the ViewModel.cs)
               if (this.modules?.FirstOrDefault((IVBoxApiModule m) => m.VbbId == oldModule) == null)
               {
                  // Scans for channel entries whose tuple names a module that no longer exists.
                  for (int i = 0; i < AvailableChannels.Count; i++)
                  {
                     if(AvailableChannels[i].Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> c)
                     {
                        if (c.Item1 == oldModule)
                        {
                           // Copies the index, so the UI-thread removal uses the value from this
                           // iteration.
                           int indexWorkaround = i;
                           Application.Current.Dispatcher.Invoke(() =>
                           {
                              AvailableChannels.RemoveAt(indexWorkaround);
                           });
                           // Steps back after a removal so the next entry isn't skipped. Removing
                           // index 2 moves index 3 to 2, and the decrement makes the loop check 2
                           // again.
                           i--;
                        }
                     }
                  }
               }
            }

            if (modules != null)
            {
               // Adds each rebuilt module's channels to the available channels again.
               modules.ForEach(m => m.Channels.ForEach(c => UpdateAvailableChannels((m.VbbId, c, m.UnitType, m.SerialNumber))));

               if (oldPreview != RecordId.None)
               {
                  // The preview comes back only if a module with the old id exists after the
                  // rebuild. The break stops after the first match.
                  foreach (IVBoxApiModule canHub in modules.Where(m => m.VbbId == oldPreview))
                  {
                     PreviewModule = oldPreview;
                     break;
                  }
               }
            }
         }

         ShowHideCanId0x323();
         RaisePropertyChangedOnUI(nameof(Modules));
         (this as IRobotSetup).UpdateAvailableModes();
         AreRobotModeSettingsStillOk(RobotSettingToCheck.AssignedModel);
         RaisePropertyChanged(nameof(ImuId));
         RaisePropertyChanged(nameof(ImuCanOutput));

         // Whenever VBox modules change, send the CAN Hub on
         if ((this as ICanHub) is ICanHub ch && ch.CanHub != null)
         {
            // Passes the current CAN Hub on to listeners after each module refresh.
            Messenger.Default.Send<CanHub>(ch.CanHub);
         }

         RefreshingModules = false;
      }

      void IVBoxApi.ResumeLivePreview()
      {
         LivePreviewIsSuspended = false;
      }

      void IVBoxApi.SuspendLivePreview()
      {
         LivePreviewIsSuspended = true;
      }

      IList<(string Name, string Unit, float Scale, float Offset, ChannelStatusBits ChannelStatus, byte[] Data)> IVBoxApi.ApiModuleChannels(RecordId moduleId)
      {
         // RecordId.None is rejected with an ArgumentException.
         if (moduleId == RecordId.None)
         {
            throw new ArgumentException($"moduleId {moduleId} is not valid for this method");
         }

         // A cache hit returns the stored list without any device traffic.
         if (!AvailableChannelsCache.TryGetValue(moduleId, out IList<(string Name, string Units, float Min, float Max, ChannelStatusBits ChannelStatusBits, byte[] customSettings)> channels))
         {
            if (ApiModules == null) CreateModules();
            if (ApiModules.ContainsKey(moduleId))
            {
               // Fetches the module's channels, passing the hardware revision recorded for it in
               // ApiModules.
               IEnumerable<(string Name, string Units, float Min, float Max, ChannelStatusBits ChannelStatusBits, byte[] customSettings)> apiModuleChannels = GetApiModuleChannels(moduleId, ApiModules[moduleId].hardwareRevision);
               channels = apiModuleChannels.ToList();

               // CAN1 + CAN2 setup: Make sure the 'send over can' is 'correctly paired'.
               if (moduleId.IsInternalCanInput() == false && moduleId.IsExternalModule() == false) // Not the internal CAN
               {
                  // Walks the channels in pairs (0,1), (2,3) and so on. With an odd count, the
                  // last channel has no partner and is left as it is.
                  for (int i = 1; i < channels.Count; i += 2)
                  {
                     // Channels (Odd) : A COUPLE
                     if (!channels[i - 1].ChannelStatusBits.HasFlag((ChannelStatusBits)128))
                     {
                        // .. BUT the 'even' scalar is not 'currently selected', make the odd scalar match it
                        if (((int)channels[i].ChannelStatusBits & (int)ChannelStatusBits.ValueIsSentOverCAN2) != ((int)channels[i - 1].ChannelStatusBits & (int)ChannelStatusBits.ValueIsSentOverCAN2))
                        {
                           // XOR flips ValueIsSentOverCAN2 on the odd channel so it matches its
                           // even partner. For example, if the even channel has the bit set and
                           // the odd one doesn't, the odd one gets it set. The next line writes
                           // the new status to the device for that index.
                           channels[i] = (channels[i].Name, channels[i].Units, channels[i].Min, channels[i].Max, channels[i].ChannelStatusBits ^ ChannelStatusBits.ValueIsSentOverCAN2, channels[i].customSettings);
                           Port.Api.SetChannelInformation(moduleId, (byte)i, ChannelRequests.IsBeingSentOverSerial, new object[] { channels[i].ChannelStatusBits });
                        }
                     }
                  }
               }

               // The cache stores a copy of the list. An unknown module instead gets an empty
               // list, which is not cached.
               AvailableChannelsCache[moduleId] = channels.ToList();
            }
            else
            {
               channels = new List<(string Name, string Units, float Min, float Max, ChannelStatusBits channelStatusBits, byte[] customSettings)>();
            }
         }
         return channels;
      }

      bool IVBoxApi.SetModuleEeprom(RecordId moduleId, int address, List<byte> data, int rxTimeoutMilliseconds)
      {
         // Both flags stay set, and live preview stays suspended, for the whole EEPROM write.
         IsBusy = true;
         IsUpdatingChannels = true;

         ((IVBoxApi)this).SuspendLivePreview();
         // The OR means one successful write marks a reload as required, and a later failed write
         // does not clear that mark.
         bool success = Port.Api.SetModuleEeprom(moduleId, address, data, rxTimeoutMilliseconds);
         ((IVBoxApi)this).ReloadEepromRequired |= success;
         ((IVBoxApi)this).ResumeLivePreview();

         IsUpdatingChannels = false;
         IsBusy = false;

         return success;
      }

      /// <summary>
      /// Takes the channel index from the IApiChannel view of currentData, builds the changed data
      /// for that index, and sends it with SetApiChannelInformation.
      /// </summary>
      bool IVBoxApi.UpdateApiChannel(RecordId moduleId, IVBoxApiChannel currentData) => SetApiChannelInformation(moduleId, ((IApiChannel)currentData).Index, currentData, GetModifiedData(moduleId, ((IApiChannel)currentData).Index, currentData));
   }
}
#endregion
