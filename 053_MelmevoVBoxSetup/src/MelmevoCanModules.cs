using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup.Properties;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Utilities;
using static Melmevo.Utilities.Extensions;
using Resources = Melmevo.VBox.Setup.Properties.Resources;
using DataFormat = Melmevo.DataSource.DataFormat;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Holds the collection of CAN modules connected to a unit and the channels they log or send over serial
    /// </summary>
    public class MelmevoCanModules : BasePropertyChanged, ISummary
    {
        /// <summary>
        /// The maximum number of serial channels supported for the external modules
        /// </summary>
        public static readonly int MaximumSerialCount = 32;

        /// <summary>
        /// The maximum number of channels supported for the DSP03 module
        /// </summary>
        public static readonly int MaximumDsp03ChannelCount = 32;

        #region Private Enums

        /// <summary>
        /// Defines how a module should be displayed in the console
        /// </summary>
        private enum ModuleDisplayType
        {
            /// <summary>
            /// Do not display this module in the settings
            /// </summary>
            None,

            /// <summary>
            /// Display as a standard CAN module
            /// </summary>
            Default,

            /// <summary>
            /// Display as a DSP03 module
            /// </summary>
            Dsp03,
        }

        #endregion Private Enums

        #region Private Properties

        /// <summary>
        /// Backing field for the IsModified property
        /// </summary>
        private bool isModified;

        /// <summary>
        /// The Kalman Filter module (can be null)
        /// </summary>
        private KalmanFilter m_KalmanFilter = null;

        private int maximumLogCount;

        /// <summary>
        /// The collection of modules
        /// </summary>
        private ObservableCollection<CanBaseModule> modules;

        /// <summary>
        /// Backing field for the TotalChannelsBeingLogged property
        /// </summary>
        private int totalChannelsBeingLogged;

        /// <summary>
        /// Backing field for the TotalChannelsBeingSentSerially property
        /// </summary>
        private int totalChannelsBeingSentSerially;

        /// <summary>
        /// The unit the modules are connected to
        /// </summary>
        private SpeedSensorModule vbox;

        #endregion Private Properties

        #region Public Properties, Indexers & Events

        /// <summary>
        /// This method does cleaning up work, remove any registered actions/events
        /// before destorying the instance of the class.
        /// </summary>
        public void Destroy()
        {
            // Destroy detaches every handler this class attached, so a discarded instance is no
            // longer reached through the collection or its channels. Call it before dropping the
            // instance.
            this.modules.CollectionChanged -= this.Modules_CollectionChangedUpdateSummary;

            // Modules_CollectionChanged is only subscribed when a Kalman filter was supplied, so
            // it is only removed in that case.
            if (this.m_KalmanFilter != null)
            {
                this.Modules.CollectionChanged -= this.Modules_CollectionChanged;
            }

            foreach (CanBaseModule module in this.Modules)
            {
                foreach (CanModuleChannel channel in module.Channels)
                {
                    channel.PropertyChanged -= this.Channel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Initialise the base modules loaded from the head unit
        /// </summary>
        /// <param name="vbox">An instance of Speed Sensor Module</param>
        /// <param name="checkLogEnabledStatus">Action to check log enabled status</param>
        /// <param name="calculateSerialUsage">Action to calculate serial usage</param>
        /// <param name="can_Modules">The CAN modules loaded from the head unit</param>
        /// <param name="canModulesConfiguration">The CAN module channel configuration loaded from the head unit</param>
        /// <param name="telemetryChannels2">The telemetry channels loaded from the head unit</param>
        /// <param name="moduleCount">The number of CAN modules</param>
        /// <param name="kalmanFilter">The kalman filter module</param>
        /// <param name="isLoggingEnabled">Func to check if logging is enabled</param>
        public MelmevoCanModules(SpeedSensorModule vbox, Action checkLogEnabledStatus, Action calculateSerialUsage, CanModulesDefinition[] can_Modules, CanModuleConfigurationDefinition[] canModulesConfiguration, uint telemetryChannels2, byte moduleCount, KalmanFilter kalmanFilter, Func<CanModuleChannel, bool> isLoggingEnabled)
        {
            // Initialize replaces Modules with a new empty collection, so it has to run before any
            // module is added.
            this.Initialize(vbox, checkLogEnabledStatus, calculateSerialUsage, kalmanFilter, isLoggingEnabled);
            // CheckForCanHub clears the hub's serial number and firmware version before the real
            // values are set below.
            var canHub = this.CheckForCanHub(vbox);

            var errorWhenInitializingCanHub = false;

            // The result is tested through UnitType rather than against null, so the default value
            // returned when no entry matches counts as "no hub".
            var canHubModule = can_Modules.FirstOrDefault(module => module.UnitType == 100);

            if (canHubModule.UnitType == 100)
            {
                // The firmware version is built as whole part plus hundredths. For example,
                // ExtraInformation[0] = 3 and ExtraInformation[1] = 25 give 3.25. If hub
                // initialisation fails, no modules or channels are loaded, but Finishup still
                // runs.
                errorWhenInitializingCanHub = !this.InitializeCanHub(canHub, canHubModule.SerialNumber, (Convert.ToDouble(canHubModule.ExtraInformation[1]) / 100) + canHubModule.ExtraInformation[0]);
            }

            // The definitions are copied so that sorting does not reorder the caller's array.
            var can_Modules_sorted = new CanModulesDefinition[can_Modules.Length];

            for (var i = 0; i < can_Modules.Length; i++)
            {
                can_Modules_sorted[i] = can_Modules[i];
            }

            // Only sort if using something other than v2
            if (vbox is IAdasV2 == false)
            {
                // This is an exchange sort into ascending serial number order. It covers only the
                // first moduleCount entries, and moduleCount must not exceed can_Modules.Length.
                // For example, serials 30, 10, 20 end as 10, 20, 30.
                for (var i = 0; i < moduleCount; i++)
                {
                    for (var j = 0; j < moduleCount; j++)
                    {
                        CanModulesDefinition moduleTemp;
                        if (can_Modules_sorted[i].SerialNumber < can_Modules_sorted[j].SerialNumber)
                        {
                            moduleTemp = can_Modules_sorted[i];
                            can_Modules_sorted[i] = can_Modules_sorted[j];
                            can_Modules_sorted[j] = moduleTemp;
                        }
                    }
                }
            }

            if (!errorWhenInitializingCanHub)
            {
                // A module count of 255 skips adding detected modules. The stored channel
                // configuration below is still processed.
                if (moduleCount != 255)
                {
                    for (var i = 0; i < moduleCount; i++)
                    {
                        // Unit types that map to None are not added to Modules.
                        switch (this.GetModuleDisplayType(can_Modules_sorted[i].UnitType))
                        {
                            case ModuleDisplayType.Default:
                                this.Modules.Add(new CanModule(this.Module_ReadWriteChannelData, this.vbox, can_Modules_sorted[i], checkLogEnabledStatus, isLoggingEnabled, VbbFile.RecordId.None));
                                break;
                            case ModuleDisplayType.Dsp03:
                                // A DSP03 is added only when its extra information has fewer than
                                // 6 bytes or byte 5 equals 0x30. Otherwise it is skipped.
                                if (can_Modules_sorted[i].ExtraInformation.Length < 6 || can_Modules_sorted[i].ExtraInformation[5] == 0x30)
                                {
                                    this.Modules.Add(new MultiFunctionDisplay(this.Module_ReadWriteChannelData, vbox, can_Modules_sorted[i], this.vbox.Port, checkLogEnabledStatus, isLoggingEnabled, false, VbbFile.RecordId.None));
                                }

                                break;
                        }
                    }
                }

                for (var i = 0; i < canModulesConfiguration.Length; i++)
                {
                    // Serial numbers 0 and -1 mark empty configuration slots.
                    if (canModulesConfiguration[i].SerialNumber != 0 && canModulesConfiguration[i].SerialNumber != -1)
                    {
                        var found = false;
                        // Matching is by serial number only. A configuration entry whose serial
                        // matches no module falls through to the placeholder module created below.
                        foreach (var module in this.Modules.Where(m => m.SerialNumber == canModulesConfiguration[i].SerialNumber))
                        {
                            found = true;
                            if (module.ModuleStatus == ModuleStatus.Detected)
                            {
                                if (canModulesConfiguration[i].ChannelNumber < module.Channels.Count)
                                {
                                    // Stored configuration slots are numbered from 32. For
                                    // example, slot 3 gets EepromIndex 35.
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].EepromIndex = 32 + i;
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].IsBeingLogged = true;
                                    // The telemetry mask holds 32 bits, so only slots 0 to 31 have
                                    // a serial flag to read.
                                    if (i < 32)
                                    {
                                        module.Channels[canModulesConfiguration[i].ChannelNumber].IsBeingSentOverSerial = ((telemetryChannels2 & (1 << i)) != 0);
                                    }

                                    // ForceEdit is set only around the name assignment and is
                                    // cleared straight after it.
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].ForceEdit = true;
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].Name = canModulesConfiguration[i].Name.Data;
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].ForceEdit = false;
                                    // Bit 7 of Status is set on loaded channels.
                                    // PropertyHasChanged writes the same 128 value into each
                                    // configuration entry it builds.
                                    module.Channels[canModulesConfiguration[i].ChannelNumber].Status |= 128;
                                    // This writes the stored name and units back to the detected
                                    // module through Module_ReadWriteChannelData. That call does
                                    // nothing while the port is closed.
                                    this.Module_ReadWriteChannelData(module, new ReadWriteCanChannelEventArgs(ReadWriteConfig.Write, canModulesConfiguration[i].ChannelNumber, CanModuleConfigBits.Name | CanModuleConfigBits.Units));
                                }
                            }
                            else
                            {
                                // A module that is present but not detected keeps its stored
                                // channels as UnknownModuleChannel entries, appended in
                                // configuration order.
                                module.Channels.Add(new UnknownModuleChannel(canModulesConfiguration[i].ChannelNumber, isLoggingEnabled));
                                module.Channels[module.Channels.Count - 1].EepromIndex = 32 + i;
                                module.Channels[module.Channels.Count - 1].IsBeingLogged = true;
                                if (i < 32)
                                {
                                    module.Channels[module.Channels.Count - 1].IsBeingSentOverSerial = ((telemetryChannels2 & (1 << i)) != 0);
                                }

                                module.Channels[module.Channels.Count - 1].ForceEdit = true;
                                module.Channels[module.Channels.Count - 1].Name = canModulesConfiguration[i].Name.Data;
                                module.Channels[module.Channels.Count - 1].ForceEdit = false;
                            }
                        }

                        if (!found)
                        {
                            // A configuration entry with no matching module creates a placeholder
                            // CanModule holding just that channel. Later entries with the same
                            // serial number then find this placeholder through the Where query
                            // above.
                            this.Modules.Add(new CanModule(canModulesConfiguration[i].SerialNumber, checkLogEnabledStatus, isLoggingEnabled));
                            this.Modules[this.Modules.Count - 1].Channels.Add(new UnknownModuleChannel(canModulesConfiguration[i].ChannelNumber, isLoggingEnabled));
                            this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].EepromIndex = 32 + i;
                            this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].IsBeingLogged = true;
                            if (i < 32)
                            {
                                this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].IsBeingSentOverSerial = ((telemetryChannels2 & (1 << i)) != 0);
                            }

                            this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].ForceEdit = true;
                            this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].Name = canModulesConfiguration[i].Name.Data;
                            this.Modules[this.Modules.Count - 1].Channels[this.Modules[modules.Count - 1].Channels.Count - 1].ForceEdit = false;
                        }
                    }
                }

                // Limits, old values and handlers are attached only after every module and channel
                // has been added, so the loading steps above raise no limit checks.
                this.InitializeChannels();
            }

            this.Finishup();
        }

        /// <summary>
        /// Performs a few actions that are necessary to complete initialization.
        /// </summary>
        private void Finishup()
        {
            // The summary is built from the loaded modules before the collection handler is
            // attached.
            this.Summary = new Summary(BaseModulesResources.Modules, this.GetExternalModuleSummary(ModuleStatus.Detected), this.GetExternalModuleSummary(ModuleStatus.NotDetected));
            // Subscribing here, after loading, keeps the summary from being rebuilt once for every
            // module added during construction.
            this.modules.CollectionChanged += this.Modules_CollectionChangedUpdateSummary;
            // Loading sets channel properties, so the modified flag is reset afterwards.
            // Module-level change flags are still read by the IsModified getter.
            this.IsModified = false;
        }

        /// <summary>
        /// Each channel in CAN Modules knows the state it was loaded from the head unit, this is stored in the OldNames/Units/Scale/Offset properties.
        /// Each channel also has a lambda for determining if the channel is allowed to be logged or sent over serial, hooked up to the PropertyChanged event
        /// for when the channel is attempted to be modified.
        /// </summary>
        private void InitializeChannels()
        {
            foreach (CanBaseModule module in this.Modules)
            {
                foreach (CanModuleChannel channel in module.Channels)
                {
                    // Stores the loaded state so later edits can be compared against it.
                    channel.SetOldValues();
                    // Each channel asks these methods before allowing logging or serial output, so
                    // the limits are checked against the current totals.
                    channel.LogChannelLimitNotReached = this.CanLogChannels;
                    channel.SendOverSerialLimitNotReached = this.CanSendChannelsOverSerial;
                    channel.PropertyChanged += this.Channel_PropertyChanged;
                }
            }

            // Setting the totals runs CheckChannelLogStatus and CheckForSerialEnabled on every
            // channel.
            this.TotalChannelsBeingLogged = this.GetChannelsBeingLogged().Total;
            this.TotalChannelsBeingSentSerially = this.GetChannelsBeingSentSerially().Total;
            // Without a Kalman filter, no IMU check or collection handler is attached. Destroy
            // relies on the same null test.
            if (this.m_KalmanFilter != null)
            {
                this.modules.CollectionChanged += this.Modules_CollectionChanged;
                this.m_KalmanFilter.CheckIfImuDetected(this.Modules);
            }
        }

        /// <summary>
        /// Gets or sets the maximum log count of all the modules
        /// </summary>
        public int MaximumLogCount
        {
            get
            {
                return this.maximumLogCount;
            }

            set
            {
                this.maximumLogCount = value;
                this.RaisePropertyChanged("MaximumLogCount");
            }
        }

        /// <summary>
        /// Gets the collection of modules
        /// </summary>
        public ObservableCollection<CanBaseModule> Modules
        {
            get
            {
                // The collection is created on first access, so the getter never returns null.
                return this.modules ?? (this.modules = new ObservableCollection<CanBaseModule>());
            }

            private set
            {
                this.modules = value;
                this.RaisePropertyChanged("Modules");
            }
        }

        /// <summary>
        /// Gets the summary
        /// </summary>
        public Summary Summary { get; private set; }

        /// <summary>
        /// Gets the total number of channels being logged by all the modules
        /// </summary>
        public int TotalChannelsBeingLogged
        {
            get
            {
                return this.totalChannelsBeingLogged;
            }

            private set
            {
                this.totalChannelsBeingLogged = value;
                this.RaisePropertyChanged("TotalChannelsBeingLogged");
                // Any change to the logged total rechecks whether each channel may still be
                // logged.
                this.CheckChannelLogStatus();
            }
        }

        /// <summary>
        /// Gets the total number of channels being sent serially by all the modules
        /// </summary>
        public int TotalChannelsBeingSentSerially
        {
            get
            {
                return this.totalChannelsBeingSentSerially;
            }

            private set
            {
                this.totalChannelsBeingSentSerially = value;
                this.RaisePropertyChanged("TotalChannelsBeingSentSerially");

                // The number of channels being sent serially has changed, run through the modules again and re-check the properties.
                foreach (CanBaseModule module in this.Modules)
                {
                    foreach (CanModuleChannel channel in module.Channels)
                    {
                        channel.CheckForSerialEnabled();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is modified
        /// </summary>
        public bool IsModified
        {
            get
            {
                var modified = false;

                // The loop stops at the first modified module. DSP03 modules report through
                // IsModified and others through ModuleDataHasChanged. The private flag is OR-ed in
                // afterwards.
                foreach (var item in this.modules)
                {
                    if (item is MultiFunctionDisplay dsp)
                    {
                        modified = dsp.IsModified;
                    }
                    else
                    {
                        modified = item.ModuleDataHasChanged;
                    }

                    if (modified)
                    {
                        break;
                    }
                }

                return this.isModified || modified;
            }

            private set
            {
                this.isModified = value;
            }
        }

        /// <summary>
        /// Action to check log enabled status
        /// </summary>
        private Action CheckLogEnabledStatus { get; set; }

        /// <summary>
        /// Action to calculate serial usage
        /// </summary>
        private Action CalculateSerialUsage { get; set; }

        /// <summary>
        /// This function determines how to display a module in the console.
        /// <para>DSP03 Modules return the 'Dsp03' option, as their display is completely different to a normal module</para>
        /// <para>Include all new CAN modules in the 'Default' switch</para>
        /// <para>Do not include DSP03 Modules in the 'Default' switch</para>
        /// </summary>
        /// <param name="unitType">The unit type to process</param>
        /// <returns>An instance of the ModuleDisplayType enum</returns>
        private ModuleDisplayType GetModuleDisplayType(byte unitType)
        {
            // Unlisted unit types return None and are not shown. The DSP03 types here must match
            // the MultiFunctionDisplay cases in Module_ReadWriteChannelData, which cast to that
            // type.
            var moduleDisplayType = ModuleDisplayType.None;

            switch (unitType)
            {
                case 7:
                case 18:
                case 20:
                case 44:
                    moduleDisplayType = ModuleDisplayType.Dsp03;
                    break;

                case 4:
                case 5:
                case 11:
                case 15:
                case 17:
                case 19:
                case 21:
                case 23:
                case 25:
                case 27:
                case 28:
                case 32:
                case 35:
                case 36:
                case 40:
                case 41:
                case 43:
                case 58:
                case 63:
                case 77:
                case 85:
                case 87:
                case 98:
                case 101:
                    moduleDisplayType = ModuleDisplayType.Default;
                    break;

                default:
                    break;
            }

            return moduleDisplayType;
        }

        /// <summary>
        /// An instance of the Func which is used to determine if logging is enabled.
        /// <para>This instance is passed to the various modules so the log enabled status can be checked within the modules</para>
        /// </summary>
        private Func<CanModuleChannel, bool> IsLoggingEnabled { get; set; }

        /// <summary>
        /// When this method is invoked, it indicates the properties are to be saved and this should process all code to get the data ready for saving.
        /// </summary>
        public void Create()
        {
            //empty body
        }

        /// <summary>
        /// Gets the CAN signals
        /// </summary>
        /// <returns>A collection of CAN signals</returns>
        public Collection<CanFullSignal> GetCanSignals()
        {
            var signals = new Collection<CanFullSignal>();
            foreach (var module in this.Modules)
            {
                // Only logged channels produce signals, in module order and then channel order.
                foreach (var channel in module.Channels.Where(c => c.IsBeingLogged))
                {
                    this.AddSignalToCollection(signals, module, channel);
                }
            }

            return signals;
        }

        public List<AvailableChannel> GetLoggedCanChannelsAsAvailableChannels()
        {
            List<AvailableChannel> channels = new List<AvailableChannel>();

            foreach (CanBaseModule module in this.Modules)
            {
                foreach (CanModuleChannel channel in module.Channels)
                {
                    // Add the channel to the list of available channels
                    if (channel.IsBeingLogged)
                    {
                        // Channels are added in module order and then channel order.
                        channels.Add(new AvailableChannel(channel.ChannelIndex, channel, channel.IsBeingSentOverSerial, module.SerialNumber, module.UnitType, module.SubType));
                    }

                    // EEPROM has changed - clear out the index of this channel for next save
                    channel.EepromIndex = -1;
                }
            }

            return channels;
        }

        /// <summary>
        /// Handle CAN Channel property changes
        /// </summary>
        /// <param name="propertyName">The name of the updated property</param>
        /// <param name="canModules">The main collection of CAN Modules</param>
        /// <param name="canModuleConfigurationDefinition">The CAN Channel Settings</param>
        /// <param name="logChannels2a">The CAN log Channel 0 to 31 settings</param>
        /// <param name="telemetryChannels2a">The CAN telemetry Channel 0 to 31 settings</param>
        public void PropertyHasChanged(string propertyName, MelmevoCanModules canModules, ref CanModuleConfigurationDefinition[] canModuleConfigurationDefinition, ref uint logChannels2a, ref uint telemetryChannels2a)
        {
            // This overload discards the bits for channels 32 to 63. Callers only receive the mask
            // for channels 0 to 31.
            uint logChannels2b = 0, telemetryChannels2b = 0;
            this.PropertyHasChanged(propertyName, canModules, ref canModuleConfigurationDefinition, ref logChannels2a, ref telemetryChannels2a, ref logChannels2b, ref telemetryChannels2b);
        }

        /// <summary>
        /// Handle CAN Channel property changes
        /// </summary>
        /// <param name="propertyName">The name of the updated property</param>
        /// <param name="canModules">The main collection of CAN Modules</param>
        /// <param name="canModuleConfigurationDefinition">The CAN Channel Settings</param>
        /// <param name="logChannels2a">The CAN log Channel 0 to 31 settings</param>
        /// <param name="telemetryChannels2a">The CAN telemetry Channel 0 to 31 settings</param>
        /// <param name="logChannels2b">The CAN log Channel 32 to 63 settings</param>
        /// <param name="telemetryChannels2b">The CAN telemetry Channel 32 to 63 settings</param>
        public void PropertyHasChanged(string propertyName, MelmevoCanModules canModules, ref CanModuleConfigurationDefinition[] canModuleConfigurationDefinition, ref uint logChannels2a, ref uint telemetryChannels2a, ref uint logChannels2b, ref uint telemetryChannels2b)
        {
            // Properties where just need to re-calculate the channels
            switch (propertyName)
            {
                case "Name":
                case "Units":
                case "Scale":
                case "Offset":
                case "Status":
                case "IsBeingLogged":
                case "IsBeingSentOverSerial":
                    // All four masks are rebuilt from scratch on every relevant change. Bits from
                    // earlier settings are never kept.
                    logChannels2a = 0;
                    telemetryChannels2a = 0;
                    logChannels2b = 0;
                    telemetryChannels2b = 0;

                    var channelNumber = 0;
                    var canModuleConfigurationDefinitions = new List<CanModuleConfigurationDefinition>();

                    // Channels are numbered in four passes: external sent serially, internal sent
                    // serially, external logged only, internal logged only. Serial channels
                    // therefore take the lowest numbers, which fall in the 0 to 31 mask. Modules
                    // that are not CanModule are skipped.
                    for (var CAN_Bit = 0; CAN_Bit < 4; CAN_Bit++)
                    {
                        foreach (CanBaseModule module in canModules.Modules)
                        {
                            if (module is CanModule)
                            {
                                foreach (CanModuleChannel channel in module.Channels)
                                {
                                    if (channel.IsBeingLogged)
                                    {
                                        if (((CAN_Bit == 0) && channel.IsBeingSentOverSerial && (channel.IsInternal == false)) ||
                                            ((CAN_Bit == 1) && channel.IsBeingSentOverSerial && channel.IsInternal) ||
                                            ((CAN_Bit == 2) && (channel.IsBeingSentOverSerial == false) && (channel.IsInternal == false)) ||
                                            ((CAN_Bit == 3) && (channel.IsBeingSentOverSerial == false) && channel.IsInternal))
                                        {
                                            ((CanModule)module).GroupPollIdentifier = 1024;
                                            // Only channels that are logged get a log bit. Each
                                            // one is checked in exactly one of the four passes.
                                            SetBitFlag(ref logChannels2a, ref logChannels2b, channelNumber);
                                            if (channel.IsBeingSentOverSerial)
                                            {
                                                SetBitFlag(ref telemetryChannels2a, ref telemetryChannels2b, channelNumber);
                                            }

                                            var conf = new CanModuleConfigurationDefinition
                                            {
                                                Name = { Data = channel.Name },
                                                Units = { Data = channel.Units },
                                                SerialNumber = module.SerialNumber,
                                                Status = 128,
                                                ChannelNumber = (byte)channel.ChannelIndex
                                            };

                                            canModuleConfigurationDefinitions.Add(conf);

                                            // For example, with two serial channels and three
                                            // logged-only channels, the serial ones get numbers 0
                                            // and 1 and the rest get 2 to 4.
                                            channelNumber++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The caller's array keeps its length. Built entries beyond its length are not
                    // written, and unused slots are blanked.
                    for (var i = 0; i < canModuleConfigurationDefinition.Length; i++)
                    {
                        if (i < canModuleConfigurationDefinitions.Count)
                        {
                            canModuleConfigurationDefinition[i].Name = canModuleConfigurationDefinitions[i].Name;
                            canModuleConfigurationDefinition[i].Units = canModuleConfigurationDefinitions[i].Units;
                            canModuleConfigurationDefinition[i].SerialNumber = canModuleConfigurationDefinitions[i].SerialNumber;
                            canModuleConfigurationDefinition[i].ChannelNumber = canModuleConfigurationDefinitions[i].ChannelNumber;
                            // Filled slots get DataType 4 and blanked slots get 0.
                            canModuleConfigurationDefinition[i].DataType = 4;
                        }
                        else
                        {
                            canModuleConfigurationDefinition[i].Name.Data = string.Empty;
                            canModuleConfigurationDefinition[i].Units.Data = string.Empty;
                            canModuleConfigurationDefinition[i].SerialNumber = 0;
                            canModuleConfigurationDefinition[i].ChannelNumber = 0;
                            canModuleConfigurationDefinition[i].DataType = 0;
                        }
                    }

                    // Every change in this group marks the set as modified, even when the masks
                    // come out the same.
                    canModules.IsModified = true;
                    break;

                // A baud rate change needs no channel rebuild, only the modified flag.
                case "VehicleCanBaudRateKhz":
                    canModules.IsModified = true;
                    break;

                // Non-handled properties
                case "Data":
                // Any new property name raised on a channel or module must be added to one of
                // these lists. Otherwise a message box appears.
                case "IsBusy":
                case "Length":
                case "Active":
                case "VersionString":
                case "CanEditOffset":
                case "WheelDiameter":
                case "AvailableScaledUnits":
                case "WriteChannelSettings":
                case "AdvancedLoggingUsage":
                case "AvailableOutputModes":
                case "IsSmoothingAvailable":
                case "IsLoggingEnabled":
                case "ExtraInformation":
                case "IsSerialEnabled":
                case "MaximumLogCount":
                case "IsWritingToUnit":
                case "UnitDescription":
                case "SelectedChannel":
                case "FuelSpeedSource":
                case "CanExecuteSelectDeSelectLog":
                case "VehicleCanBaudRateViewModel":
                case "CanExecuteSelectDeSelectSendOverSerial":
                case "CanExecuteSelectDeSelectLogSendOverSerial":
                case "IsModified":
                case "ModuleData":
                case "Identifier":
                case "DataFormat":
                case "IsExtended":
                case "OutputMode":
                case "IsExtraInformationModified":
                case "ResetCounterOnBrakeTrigger":
                case "IsFuelSpeedSourceAvailable":
                case "ChannelsBeingLogged":
                case "GroupPollIdentifier":
                case "CanPassThroughUsage":
                case "AssemblyInformation":
                case "PulsesPerRevolution":
                case "CanExecuteWriteChannelSettings":
                case "TotalChannelsBeingSentSerially":
                case "Channels":
                case "DataType":
                case "Revision":
                case "UnitType":
                case "StartBit":
                case "LiveData":
                case "ModuleStatus":
                case "SerialNumber":
                case "CanEditUnits":
                case "CanEditScale":
                case "ChannelIndex":
                case "LoadSettings":
                case "SaveSettings":
                case "BuildNumber":
                case "CanEditName":
                case "IsEncrypted":
                case "PulsesPerCC":
                case "SelectDeSelectLog":
                case "SelectDeSelectSendOverSerial":
                case "IsBeingUsedByOutputConfigure":
                case "HasApplyChangesBeenRequested":
                case "SelectDeSelectLogSendOverSerial":
                case "Version":
                case "SubType":
                case "CanEdit":
                case "Maximum":
                case "Minimum":
                case "Modules":
                case "ByteOrder":
                case "Smoothing":
                case "DataLengthCode":
                case "AvailableUnits":
                case "TotalChannelsBeingLogged":
                case "IsPulsesPerCCAvailable":
                case "RequestingInitialValue":
                case "IsLiveDataRequired":
                case "VehicleCanBaudRate":
                case "Mim01EdgeDetection":
                    break;

                // properties that start with _ are those that don't get saved so can be disregarded
                default:
                    // Names starting with an underscore are not saved, so they are ignored without
                    // a message.
                    if (!propertyName.StartsWith("_"))
                    {
                        MessageBox.Show("Unhandled property in MelmevoCanModules.PropertyHasChanged - " + propertyName);
                    }

                    break;
            }
        }

        #endregion Public Properties, Indexers & Events

        #region Private Static Methods

        /// <summary>
        /// Adds the signal to the collection provided, configured with the information provided
        /// </summary>
        /// <param name="signals">The collection we are adding to</param>
        /// <param name="module">The module</param>
        /// <param name="channel">The channel</param>
        private void AddSignalToCollection(Collection<CanFullSignal> signals, CanBaseModule module, CanModuleChannel channel)
        {
            int channelIndex = channel.ChannelIndex;
            // For the unit's own internal module, channel numbers are shifted by four before the
            // identifier is built.
            if (module.IsInternalModule && module.SerialNumber == vbox.SerialNumber)
            {
                // Increment the channel number by four as we start at embd_Can channel 4
                channelIndex += 4;
            }

            // The identifier is the serial number shifted left by 11 bits, OR-ed with the channel
            // index rounded down to even. Each pair of channels shares one 8-byte frame. For
            // example, serial 5 and channel 3 give 10240 | 2 = 10242, and the channel takes the
            // second half of the frame.
            var identifier = (module.SerialNumber) << 11;
            identifier = identifier | (channelIndex - (channelIndex % 2));
            signals.Add(new CanFullSignal
            {
                Identifier = identifier,
                IsExtended = true,
                ByteOrder = ByteOrder.BigEndian,
                StartBit = channelIndex % 2 == 0 ? (byte)24 : (byte)56, // As we're adding half an 8 byte message per channel need to select to correct half
                Length = 32,
                DataFormat = DataFormat.Float32,
                Name = channel.Name,
                Units = channel.Units,
                Scale = channel.Scale,
                Offset = channel.Offset,
                DataLengthCode = 8,
            });
        }

        #endregion Private Static Methods

        #region Private Methods

        /// <summary>
        /// Determines if a channel can be logged
        /// </summary>
        /// <param name="isInternal">True if the module is inbuilt, false otherwise</param>
        /// <returns>A value indicating if it can be logged or not</returns>
        private bool CanLogChannels(bool isInternal)
        {
            // For an internal channel, only the overall log limit applies.
            var allowed = this.TotalChannelsBeingLogged < this.MaximumLogCount;
            if (allowed && !isInternal)
            {
                var sends = this.GetChannelsBeingSentSerially();
                var totalCount = sends.Total;
                var externalCount = sends.External;
                // For an external channel, the count of external logged channels plus internal
                // serial channels must also stay below 32. For example, 20 external logged
                // channels and 11 internal serial channels give 31, which still allows one more.
                allowed = ((this.GetChannelsBeingLogged().External + (totalCount - externalCount)) < MaximumSerialCount);
            }

            return allowed;
        }

        /// <summary>
        /// Determines if a channel can be sent serially
        /// </summary>
        /// <param name="isInternal">True if the module is inbuilt, false otherwise</param>
        /// <returns>A value indicating if it can be sent or not</returns>
        private bool CanSendChannelsOverSerial(bool isInternal)
        {
            // The serial limit is checked against the unit-wide serial total, not only against
            // these modules.
            var allowed = (this.vbox.TotalChannelsBeingSentOverSerial < MaximumSerialCount);
            if (allowed && isInternal)
            {
                // For an internal channel, there is an additional check that external logged
                // channels are below 32.
                allowed = this.GetChannelsBeingLogged().External < MaximumSerialCount;
            }

            return allowed;
        }

        /// <summary>
        /// Event handler for when a property on a channel has changed
        /// </summary>
        /// <param name="sender">The object instance sending an event</param>
        /// <param name="e">The event arguments used in this event</param>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBeingLogged")
            {
                // The unit's available channel list is updated before the totals are recalculated.
                this.vbox.UpdateAvailableChannels((CanModuleChannel)sender);

                this.TotalChannelsBeingLogged = this.GetChannelsBeingLogged().Total;
            }
            else if (e.PropertyName == "IsBeingSentOverSerial")
            {
                // Setting this total runs CheckForSerialEnabled on every channel.
                TotalChannelsBeingSentSerially = GetChannelsBeingSentSerially().Total;

                // Update serial summary/channel selection (if not calibrating - instance won't exist)
                this.CalculateSerialUsage?.Invoke();

                // Listeners receive the property name together with the channel type.
                Messenger.Default.Send((e.PropertyName, typeof(CanModuleChannel)));
            }
            else if (e.PropertyName == "IsBeingSentOverCan")
            {
                Messenger.Default.Send((e.PropertyName, typeof(CanModuleChannel)));
            }
        }

        /// <summary>
        /// Checks the channel log status of each channel.
        /// <para>This also includes checking the Kalman Filter status.</para>
        /// </summary>
        private void CheckChannelLogStatus()
        {
            foreach (CanBaseModule module in this.Modules)
            {
                foreach (CanModuleChannel channel in module.Channels)
                {
                    channel.CheckForLogEnabled();
                }
            }

            if (this.m_KalmanFilter != null)
            {
                // IsKalmanFilterEnabled always returns true, so the filter is enabled whenever one
                // exists.
                this.m_KalmanFilter.IsEnabled = this.IsKalmanFilterEnabled();
            }
        }

        /// <summary>
        /// Checks if the Vbox unit passed in has the ICanHub interface, if so the can hub is returned
        /// </summary>
        /// <param name="vbox">An instance of Speed Sensor Module</param>
        /// <returns>An instance of ICanHub</returns>
        private ICanHub CheckForCanHub(SpeedSensorModule vbox)
        {
            var canHub = vbox as ICanHub;
            if (canHub != null)
            {
                string errorMessage;
                // A null serial number and version 0 clear the hub state before InitializeCanHub
                // sets the real values.
                canHub.CanHub.SetSerialNumberAndFirmwareVersion(null, 0, out errorMessage);
            }

            return canHub;
        }

        /// <summary>
        /// Returns the number of channels being logged by all modules and by the external modules only
        /// </summary>
        /// <returns>A value tuple containing the total count and the external count</returns>
        public (int Total, int External) GetChannelsBeingLogged()
        {
            int total = 0;
            int external = 0;
            foreach (CanBaseModule module in Modules)
            {
                // A module's logged channels count toward total, and toward external only when the
                // module is not internal.
                var fictfac = module.Channels.ToList().FindAll(c => c.IsBeingLogged).Count;
                total += fictfac;
                if (module.IsInternalModule == false)
                {
                    external += fictfac;
                }
            }

            return (total, external);
        }

        /// <summary>
        /// Returns the number of channels being sent serially by all modules and by the external modules only
        /// </summary>
        /// <returns>A value tuple containing the total count and the external count</returns>
        private (int Total, int External) GetChannelsBeingSentSerially()
        {
            int total = 0;
            int external = 0;
            foreach (CanBaseModule module in Modules)
            {
                var fictfac = module.Channels.ToList().FindAll(c => c.IsBeingSentOverSerial).Count;
                total += fictfac;
                if (module.IsInternalModule == false)
                {
                    external += fictfac;
                }
            }

            return (total, external);
        }

        /// <summary>
        /// Gets a string indicating which modules are in a particular state.
        /// <para>Remarks: Passing in the requiredStatus parameter as 'Detected' will produce a list of the modules which were detected.</para>
        /// <para>          Passing in the requiredStatus parameter as 'NotDetected' will produce a list of the modules which were not detected.</para>
        /// </summary>
        /// <param name="requiredStatus">The required status</param>
        /// <returns>A string representation of some modules</returns>
        private string GetExternalModuleSummary(ModuleStatus requiredStatus)
        {
            var summary = "";

            List<string> names = new List<string>();
            Dictionary<short, int> notFoundModuleTypesWithNumberOfIterations = new Dictionary<short, int>();
            // Internal modules are left out of both summaries.
            foreach (CanBaseModule module in this.Modules.Where(m => !m.IsInternalModule && m.ModuleStatus == requiredStatus))
            {
                if (requiredStatus == ModuleStatus.Detected)
                {
                    if (notFoundModuleTypesWithNumberOfIterations.ContainsKey(module.UnitType))
                    {
                        notFoundModuleTypesWithNumberOfIterations[module.UnitType]++;
                    }
                    else
                    {
                        notFoundModuleTypesWithNumberOfIterations.Add(module.UnitType, 1);
                    }
                }
                else
                {
                    names.Add((module.SerialNumber).ToString());
                }
            }

            if (requiredStatus == ModuleStatus.Detected)
            {
                string multiplier;
                foreach (var found in notFoundModuleTypesWithNumberOfIterations)
                {
                    // A suffix appears only when a type occurs more than once. For example, three
                    // modules of one type give " (x3)".
                    multiplier = found.Value == 1 ? "" : $" (x{found.Value})";
                    // Each unit type adds one name for every matching definition in the module
                    // list. A type with no matching definition adds nothing.
                    foreach (var moduleDefinition in Melmevo.Core.Modules.List.Where(m => m.UnitType == found.Key))
                    {
                        MelmevoModule.GetExternalModuleDisplayName(moduleDefinition, out string fullName, out string displayName);
                        names.Add(displayName + multiplier);
                    }
                }

                // With no detected modules the summary is empty. Otherwise it is comma-separated
                // with a final full stop.
                summary = names.Count > 0 ? string.Join(", ", names) + "." : "";
            }
            else if (names.Count > 0)
            {
                // One missing module uses the singular resource and several use the plural. Either
                // way the result is capitalised and given a full stop.
                summary = (names.Count == 1
                               ? string.Format(BaseModulesResources.ModuleNotFound, names[0])
                               : string.Format(BaseModulesResources.ModulesNotFound, string.Join(", ", names))).FirstLetterToUpperCase() + ".";
            }

            return summary;
        }

        /// <summary>
        /// Initializes the specified instance
        /// </summary>
        /// <param name="vbox">An instance of Speed Sensor Module</param>
        /// <param name="checkLogEnabledStatus">Action to check log enabled status</param>
        /// <param name="calculateSerialUsage">Action to calculate serial usage</param>
        /// <param name="kalmanFilter">The kalman filter module</param>
        /// <param name="isLoggingEnabled">Func to check if logging is enabled</param>
        private void Initialize(SpeedSensorModule vbox, Action checkLogEnabledStatus, Action calculateSerialUsage, KalmanFilter kalmanFilter, Func<CanModuleChannel, bool> isLoggingEnabled)
        {
            this.vbox = vbox;
            this.CheckLogEnabledStatus = checkLogEnabledStatus;
            this.CalculateSerialUsage = calculateSerialUsage;
            this.IsLoggingEnabled = isLoggingEnabled;
            this.Modules = new ObservableCollection<CanBaseModule>();
            this.m_KalmanFilter = kalmanFilter;
        }

        /// <summary>
        /// Initializes CAN Hub
        /// </summary>
        /// <param name="canHub">Instance of the can hub if available</param>
        /// <param name="serialNumber">The can hubs serial number</param>
        /// <param name="firmwareVersion">The can hubs firmware version</param>
        /// <param name="vboxApi">Instance of the vbox api if available</param>
        /// <returns>True if everything is initialized, false otherwise</returns>
        private bool InitializeCanHub(ICanHub canHub, int serialNumber, double firmwareVersion, IVBoxApi vboxApi = null)
        {
            var @continue = true;
            if (canHub != null)
            {
                if (canHub.CanHub.SetSerialNumberAndFirmwareVersion(serialNumber, firmwareVersion, out string errorMessage))
                {
                    // We can use the bitmask if we're in unit settings and not reading from IVBoxAPI
                    @continue = vboxApi == null ? canHub.CanHub.SetFilter(false) : true;
                }
                else
                {
                    // When the serial number and version cannot be set, the message is shown but
                    // the method still returns true.
                    this.vbox.ShowMessageBoxAlwaysOnTop(errorMessage, Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
            }

            return @continue;
        }

        /// <summary>
        /// Indicates whether the Kalman filter is enabled
        /// </summary>
        /// <returns>True if the filter is enabled, false otherwise</returns>
        private bool IsKalmanFilterEnabled()
        {
            return true;
        }

        /// <summary>
        /// Read Write Channel Data Event
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param>
        private void Module_ReadWriteChannelData(object sender, ReadWriteCanChannelEventArgs e)
        {
            // Nothing is read or written while the port is closed, and no error is reported.
            if (this.vbox.Port.IsOpen)
            {
                var module = (CanBaseModule)sender;

                switch (module.UnitType)
                {
                    // These unit types are ignored for channel reads and writes.
                    case 30:
                    case 103:
                    case 104:

                        break;

                    case 7:
                    case 18:
                    case 20:
                    case 44:
                        if (e.ReadWrite == ReadWriteConfig.Read)
                        {
                            ((MultiFunctionDisplay)module).ReadMfdData(this.vbox.Port);
                        }
                        else
                        {
                            ((MultiFunctionDisplay)module).WriteMfdData(this.vbox.Port);
                        }

                        break;

                    default:
                        // A channel of -1 means all channels of the module.
                        if (e.Channel == -1)
                        {
                            CanModule.ReadWriteAllChannels(this.vbox, this.vbox.Port, (CanModule)sender, e.ReadWrite);
                        }
                        else
                        {
                            if (e.ConfigBit != null)
                            {
                                CanModule.ReadWriteChannel(this.vbox.Port, (CanModule)sender, e.ReadWrite, e.Channel, (CanModuleConfigBits)e.ConfigBit);
                            }
                            else
                            {
                                CanModule.ReadWriteChannel(this.vbox.Port, (CanModule)sender, e.ReadWrite, e.Channel);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Sets the channels extra information and initial value from Eeprom.
        /// </summary>
        /// <param name="channel">The channel to update</param>
        /// <param name="extraInformationIndex">The index of the extra information</param>
        /// <param name="apiExtraConfig">The API configuration bytes containing the extra configuration</param>
        /// <param name="extraConfigIndex">The index within the apiExtraConfig array where the extra configuration starts</param>
        private void SetExtraInformationFromApiExtraConfig(CanModuleChannel channel, byte extraInformationIndex, byte[] apiExtraConfig, int extraConfigIndex)
        {
            // The two bytes are read high byte first. For example, 0x01 and 0x2C give 300. The
            // array must hold index extraConfigIndex + 1.
            channel.ExtraInformation[extraInformationIndex] = (short)((apiExtraConfig[extraConfigIndex] << 8) | apiExtraConfig[extraConfigIndex + 1]);
            // This records the value as the initial one, so it does not count as a user change.
            channel.SetInitialExtraInformation(extraInformationIndex, channel.ExtraInformation[extraInformationIndex]);
        }

        /// <summary>
        /// Called when a module is added to or removed from the Modules collection.
        /// Used to update the summary.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param>
        private void Modules_CollectionChangedUpdateSummary(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Summary.Content = this.GetExternalModuleSummary(ModuleStatus.Detected);
            this.Summary.Error = this.GetExternalModuleSummary(ModuleStatus.NotDetected);
        }

        /// <summary>
        /// Called when a module is added to or removed from the Modules collection.
        /// Handles the Kalman Filter (can be null).
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param>
        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is cast to the collection type, so this handler must only be attached to
            // Modules.
            this.m_KalmanFilter.CheckIfImuDetected((ObservableCollection<CanBaseModule>)sender);
        }

        /// <summary>
        /// Sets the bit in the bits32_63 or bits0_31 variable depending on where the channel index is.
        /// </summary>
        /// <param name="bits0_31">The 0-31 flag</param>
        /// <param name="bits32_63">The 32-63 flag</param>
        /// <param name="channelIndex">The channel index we are toggling</param>
        private static void SetBitFlag(ref uint bits0_31, ref uint bits32_63, int channelIndex)
        {
            // Indices 0 to 31 go into the first mask and 32 to 63 into the second. For example,
            // index 35 sets bit 3 of the second mask.
            if (channelIndex < 32)
            {
                bits0_31 = bits0_31 | (uint)(1 << channelIndex);
            }
            else
            {
                bits32_63 = bits32_63 | (uint)(1 << (channelIndex - 32));
            }
        }

        #endregion Private Methods
    }
}
