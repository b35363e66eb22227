namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using FileRoutines;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Core;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// The VBox II view model class.
    /// </summary>
    [MelmevoModule(UnitType = new short[] { 560 })]
    public partial class VBoxIIViewModel : VBoxModule, IInternalRam, IDebugMode
    {
        /// <summary>
        /// The clear ram button command.
        /// </summary>
        private ICommand clearRam;

        /// <summary>
        /// The download ram button command.
        /// </summary>
        private ICommand downloadRam;

        /// <summary>
        /// The system log channels.
        /// </summary>
        private uint iInternalRamLogChannels1; 

        /// <summary>
        /// The user log channels.
        /// </summary>
        private uint iInternalRamLogChannels2;

        /// <summary>
        /// The log rate.
        /// </summary>
        private LogRate iInternalRamLogRate;

        /// <summary>
        /// The list containing the Can logging channels for the VBV file.
        /// </summary>
        private List<Tuple<string, string>> iInternalRamCanChannels;

        /// <summary>
        /// True when the last internal RAM download saved its data, or there was none to save.
        /// </summary>
        private bool internalRamSaved;

        /// <summary>
        /// Reference to EEPROM or other model object
        /// </summary>
        private Model _model;

        /// <summary>
        /// Reference to EEPROM or other model object.  This is used as a backup for when we cancel editing.
        /// </summary>
        private Model _backupModel;

        /// <summary>
        /// Initializes a new instance of the VBoxIIViewModel class.
        /// </summary>
        /// <param name="moduleSetup">
        /// The module setup.
        /// </param>
        [ImportingConstructor]
        public VBoxIIViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // This is a snapshot of the settings that the data currently in the unit's RAM was
            // logged with. ClearRamRequired compares against it, and DownloadInternalRam uses it
            // to decode the downloaded bytes into a VBO file. It relies on _model having been
            // created by the base constructor through CreateModel.
            this.iInternalRamLogRate = this.GetLogRate(this._model.eeprom.SkipCounterReload);
            this.iInternalRamLogChannels1 = this._model.eeprom.LogChannels1;
            this.iInternalRamLogChannels2 = this._model.eeprom.LogChannels2a;
            this.iInternalRamCanChannels = new List<Tuple<string, string>>();
            // Reading CanModules here builds it lazily from the EEPROM. The recorded order, module
            // by module and then channel by channel, is the order later compared in
            // ClearRamRequired.
            foreach (CanBaseModule canBaseModule in this.CanModules.Modules)
            {
                foreach (CanModuleChannel canModuleChannel in canBaseModule.Channels.Where(c => c.IsBeingLogged))
                {
                    this.iInternalRamCanChannels.Add(new Tuple<string, string>(canModuleChannel.Name, canModuleChannel.Units));
                }
            }
        }

        #region Accessor Properties

        #region Standard Channels

        /// <summary>
        /// Gets or sets StandardChannels.
        /// </summary>
        public override StandardVBoxChannels StandardChannels
        {
            get
            {
                if (this.standardChannels == null)
                {
                    // The channel list is bound by ref to the EEPROM LogChannels1 field. Toggling
                    // a channel in the UI therefore edits the model directly. The handlers keep
                    // the log and telemetry bitmasks in step with each channel's state.
                    this.standardChannels = new StandardVBoxChannels(base.UnitType, base.Port, this.CalculateLogUsage, this.CalculateSerialUsage, ref this._model.eeprom.LogChannels1, 66, this._model.eeprom.TelemetryChannels1, null, null);
                    foreach (StandardChannel c in this.standardChannels.Channels)
                    {
                        c.PropertyChanged += (s, e) => StandardChannel.PropertyHasChanged(s, e, standardChannels, ref this._model.eeprom.LogChannels1, ref this._model.eeprom.TelemetryChannels1);
                    }
                }

                return this.standardChannels;
            }

            set
            {
                this.standardChannels = value;
                this.RaisePropertyChanged(() => this.StandardChannels);
            }
        }

        #endregion

        #region GPS Engine

        /// <summary>
        /// Gets or sets value of the current GPS engine being used.
        /// </summary>
        public override GpsEngine Gps
        {
            get
            {
                if (this.gps == null)
                {
                    // The default fix value depends on the receiver optimisation read from the
                    // unit: 0.3 for Fast, 0.5 for High, and 0.4 otherwise.
                    float DefaultFix = 0.4f;
                    switch (Ashtech.GetGpsOptimisation(this))
                    {
                        case GpsOptimisation.Fast:
                            DefaultFix = 0.3f;
                            break;
                        case GpsOptimisation.High:
                            DefaultFix = 0.5f;
                            break;
                    }

                    this.gps = new GpsEngine(this, base.GetGpsRevisionCallBack, DefaultFix, 0.5f, 0.4f, 0.3f, 10.0f);
                    this.RaisePropertyChanged(() => this.Gps);
                }

                return this.gps;
            }

            set
            {
                this.gps = value;
                this.RaisePropertyChanged(() => this.Gps);
            }
        }

        #endregion

        #region Can Options

        /// <summary>
        /// Gets or sets value for the VBoxCan object used to setup the VCI.
        /// </summary>
        public override VBoxCan VBoxCan
        {
            get
            {
                if (this.vBoxCan == null)
                {
                    this.vBoxCan = new VBoxCan(
                        this,
                        this.CheckLogEnabledStatus,
                        this.IsVBoxCanEnabled,
                        this._model.eeprom.ClosedCanBus == 0,
                        this.UpdateVciMode,
                        CanChipType.SJA1000,
                        16.0,
                        this._model.eeprom.CanBtr0,
                        this._model.eeprom.CanBtr1,
                        NumberOfSamples.One,
                        this._model.eeprom.CanOutputIdentifier1,
                        true,
                        this._model.eeprom.CanOutputIdentifier2,
                        true,
                        this._model.eeprom.CanOutputIdentifier3,
                        true,
                        this._model.eeprom.CanOutputIdentifier4,
                        true,
                        this._model.eeprom.CanOutputIdentifier5,
                        true);
                    // Each of the five CAN output slots writes back to its own identifier field.
                    // The index order 0 to 4 must match identifiers 1 to 5 passed to the
                    // constructor above.
                    this.vBoxCan.Output[0].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier1);
                    this.vBoxCan.Output[1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier2);
                    this.vBoxCan.Output[2].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier3);
                    this.vBoxCan.Output[3].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier4);
                    this.vBoxCan.Output[4].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier5);
                    // This subscribes through the VBoxCan property, which at this point returns
                    // the instance just created rather than recursing. VCI mode is stored
                    // inverted: 0x00 means VCI mode is enabled (closed bus), and 0xFF covers both
                    // disabled and unknown. This matches the ClosedCanBus == 0 test used at
                    // construction.
                    this.VBoxCan.PropertyChanged += (s, e) =>
                    {
                        if (string.Equals(e.PropertyName, "IsVciModeEnabled"))
                        {
                            bool? isVciModeEnabled = this.vBoxCan.IsVciModeEnabled;
                            if (isVciModeEnabled != null)
                            {
                                this._model.eeprom.ClosedCanBus = this.vBoxCan.IsVciModeEnabled.Value ? (byte)0x00 : (byte)0xFF;
                            }
                            else
                            {
                                this._model.eeprom.ClosedCanBus = 0xFF;
                            }
                        }
                        else
                        {
                            // Every other property change is assumed to concern bus timing, so the
                            // two bit-timing register bytes are updated.
                            this.VBoxCan.PropertyHasChanged(ref this._model.eeprom.CanBtr0, ref this._model.eeprom.CanBtr1, e);
                        }
                    };
                }

                return this.vBoxCan;
            }

            set
            {
                this.vBoxCan = value;
                this.RaisePropertyChanged(() => this.VBoxCan);
            }
        }

        #endregion

        #region Can Modules

        /// <summary>
        /// Gets or sets value of the collection of predefined Can Modules.
        /// </summary>
        public override MelmevoCanModules CanModules
        {
            get
            {
                if (this.canModules == null)
                {
                    this.canModules = this.CreateCanModules();
                }

                return this.canModules;
            }

            set
            {
                this.canModules = value;
                this.RaisePropertyChanged(() => this.CanModules);
            }
        }

        /// <summary>
        /// Creates a Melmevo Can modules object.
        /// </summary>
        /// <returns>A Melmevo Can modules object.</returns>
        public override MelmevoCanModules CreateCanModules()
        {
            MelmevoCanModules result = new MelmevoCanModules(this, this.CheckLogEnabledStatus, this.CalculateSerialUsage, this._model.eeprom.CanModules, this._model.eeprom.CanModuleConfiguration, this._model.eeprom.TelemetryChannels2a, GetModuleCount(this._model.eeprom.CanModules), null, this.IsCanLoggingEnabled);
            // The same handler is attached at collection, module and channel level. A change
            // anywhere rewrites the module configuration and the CAN log and telemetry masks. Only
            // CanModule instances have their channels wired.
            result.PropertyChanged += (s, e) => result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this._model.eeprom.CanModuleConfiguration, ref this._model.eeprom.LogChannels2a, ref this._model.eeprom.TelemetryChannels2a);

            for (int moduleCount = 0; moduleCount < result.Modules.Count; moduleCount++)
            {
                var module = result.Modules[moduleCount];
                module.PropertyChanged += (s, e) => result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this._model.eeprom.CanModuleConfiguration, ref this._model.eeprom.LogChannels2a, ref this._model.eeprom.TelemetryChannels2a);
                if (result.Modules[moduleCount] is CanModule)
                {
                    var thisModule = (CanModule)result.Modules[moduleCount];
                    for (int channelCount = 0; channelCount < thisModule.Channels.Count; channelCount++)
                    {
                        var channel = thisModule.Channels[channelCount];
                        channel.PropertyChanged += (s, e) => result.PropertyHasChanged(e.PropertyName, this.CanModules, ref this._model.eeprom.CanModuleConfiguration, ref this._model.eeprom.LogChannels2a, ref this._model.eeprom.TelemetryChannels2a);
                    }
                }
            }

            return result;
        }

        #endregion

        #region Log Options

        /// <summary>
        /// Gets or sets log options which define rate and skip values.
        /// </summary>
        public override LogOptions LogOptions
        {
            get
            {
                if (this.logOptions == null)
                {
                    LogRate logRate = this.GetLogRate(this._model.eeprom.SkipCounterReload);
                    SerialOutputRate serialOutputRate = SerialOutputRate.Off;
                    // Serial rate flags are tested from the highest bit down, so the fastest set
                    // flag wins. For example, 0x0A (0x08 | 0x02) yields Maximum, and a value with
                    // none of 0x02, 0x04 or 0x08 means Off.
                    if ((this._model.eeprom.SerialRate & 0x08) == 0x08)
                    {
                        serialOutputRate = SerialOutputRate.Maximum;
                    }
                    else if ((this._model.eeprom.SerialRate & 0x04) == 0x04)
                    {
                        serialOutputRate = SerialOutputRate.Moderate;
                    }
                    else if ((this._model.eeprom.SerialRate & 0x02) == 0x02)
                    {
                        serialOutputRate = SerialOutputRate.Minimum;
                    }

                    this.logOptions = new LogOptions(base.UnitType, LogRate.Rate500, logRate, serialOutputRate, this._model.eeprom.KeepLoggingTime, this._model.eeprom.GpsMinimumSpeed, null, this, this.CheckLogEnabledStatus, this.CalculateSerialUsage);
                    this.logOptions.PropertyChanged += (s, e) => this.logOptions.PropertyHasChangedVBoxII(ref this._model.eeprom.SkipCounterReload, ref this._model.eeprom.SerialRate, ref this._model.eeprom.KeepLoggingTime, ref this._model.eeprom.GpsMinimumSpeed, e);
                }

                return this.logOptions;
            }

            set
            {
                if (this.logOptions != value)
                {
                    this.logOptions = value;
                }

                this.RaisePropertyChanged(() => this.LogOptions);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets an instance of an OutputConfigure object.
        /// </summary>
        public override OutputConfigure OutputConfigure
        {
            get
            {
                if (this.outputConfigure == null)
                {
                    this.outputConfigure = new OutputConfigure(this.ApplyOutputConfigureChanges, this, this._model.eeprom.OutputConfigureFrequencySettings, this._model.eeprom.OutputConfigureAnalogueSettings, false);
                }

                return this.outputConfigure;
            }

            set
            {
                this.outputConfigure = value;
                this.RaisePropertyChanged(() => this.OutputConfigure);
            }
        }

        /// <summary>
        /// Gets the ClearRam Command.
        /// </summary>
        public ICommand ClearRam
        {
            get { return this.clearRam ?? (this.clearRam = new MelmevoCommand(this.ExecuteClearRam, this.CanExecuteClearRam)); }
        }

        /// <summary>
        /// Gets the DownloadRam Command.
        /// </summary>
        public ICommand DownloadRam
        {
            get { return downloadRam ?? (downloadRam = new MelmevoCommand(ExecuteDownloadRam, CanExecuteDownloadRam)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the CAN LogTelem addresses.
        /// </summary>
        /// <param name="logChannels2">The log channels 2 address.</param>
        /// <param name="telemetryChannels2">The telemetry channels 2 address.</param>
        public override void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            // These are fixed EEPROM byte offsets for this unit type, not values read from the
            // device.
            logChannels2 = 70;
            telemetryChannels2 = 78;
        }

        /// <summary>
        /// Determines the GPS firmware version of the GPS engine
        /// </summary>
        /// <param name="gpsRevision">Outputs the GPS version</param>
        /// <returns>The type of the GPS engine.</returns>
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            GpsEngineType result = Javad.GetRevision(this, out gpsRevision);
            if (result == GpsEngineType.None)
            {
                result = GpsEngineType.GSV4004A;
                gpsRevision = base.Port.GetGpsRevision();
            }

            return result;
        }

        /// <summary>
        /// Gets the version number of the software.
        /// </summary>
        public override Version Version
        {
            get { return this.GetVersion(this._model.eeprom.EepromVersionString); }
        }

        #region AddtionalCanModule

        /// <summary>
        /// Get Can Module EEPROM information from corresponding AddtionalCanModuleViewModel.
        /// </summary>
        /// <param name="eepromData">Outputs the eeprom data.</param>
        /// <param name="canModuleCountAddress">Outputs the can module count address.</param>
        /// <param name="canModulesSize">Outputs the can modules size.</param>
        /// <param name="canModulesAddress">Outputs the can modules address.</param>
        /// <param name="canModuleConfigurationSize">Outputs the can module configuration size.</param>
        /// <param name="canModuleConfigurationAddress">Outputs the can module configuration address.</param>
        public override void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress)
        {
            // The offsets are fixed for this EEPROM layout. Sizes are derived from the marshalled
            // element size times the array length, so resizing the arrays changes them
            // automatically.
            eepromData = this._model.eeprom.StructureToByteArray();
            canModuleCountAddress = 1279;
            canModulesSize = Marshal.SizeOf(this._model.eeprom.CanModules[0]) * this._model.eeprom.CanModules.Length;
            canModulesAddress = 256;
            canModuleConfigurationSize = Marshal.SizeOf(this._model.eeprom.CanModuleConfiguration[0]) * this._model.eeprom.CanModuleConfiguration.Length;
            canModuleConfigurationAddress = 1536;
        }
        #endregion

        #region IDebugMode

        /// <summary> Sets the frequency test debug mode velocity. </summary>
        /// <param name="value">Test Velocity</param>
        /// <returns><c>true</c> if set successfully, otherwise <c>false</c>.</returns>
        public override bool SetTestValue(double value)
        { 
            return OutputConfigure.SetFrequencyOutputDebugVelocity(base.Port, value);
        }

        /// <summary> Starts the stop test mode. </summary>
        /// <param name="startTest">True to start stop test mode, otherwise false.</param>
        /// <returns> e returns true if the action was accepted by the unit </returns>
        public override bool StartStopTestMode(bool startTest, bool stopGpsRequired)
        {
            return OutputConfigure.EnterTestMode(base.Port, startTest, this, stopGpsRequired);
        }

        #endregion

        /// <summary> Applies the output configuration changes and uploads them when not writing to the unit. </summary>
        /// <returns><c> True</c> if the operation is successful, otherwise <c>false</c>.</returns>
        public override bool ApplyOutputConfigureChanges()
        {
            bool returnValue = true;

            // Update the EEPROM contents representing the current OutputConfigure settings.
            this._model.eeprom.OutputConfigureFrequencySettings = this.OutputConfigure.UpdateFrequencySetup(this._model.eeprom.OutputConfigureFrequencySettings);
            this._model.eeprom.OutputConfigureAnalogueSettings = this.OutputConfigure.UpdateAnalogueSetup(this._model.eeprom.OutputConfigureAnalogueSettings);
            // While a full EEPROM write is in progress, the settings go out with that write.
            // Otherwise each block is uploaded immediately, and the result is true only if the
            // frequency upload succeeded.
            if (!IsWritingToUnit)
            {
                returnValue = false;

                // Update the Unit's current OutputConfigure Frequency settings.
                if (base.Port.UploadToUnit_StandardProtocol(132, this._model.eeprom.OutputConfigureFrequencySettings.StructureToByteArray().ToList()))
                {
                    // If the Unit is updated successfully then any edits will be undone when Exiting so we should update the structures with the new values.
                    if (this._backupModel != null)
                    {
                        // The new values are copied into the backup so that a later CancelEdit
                        // does not roll back settings the unit already holds. Only these four
                        // fields are carried over.
                        this._backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant1 = this._model.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant1;
                        this._backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant2 = this._model.eeprom.OutputConfigureFrequencySettings.NewFrequencyConstant2;
                        this._backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyMaxSpeed = this._model.eeprom.OutputConfigureFrequencySettings.NewFrequencyMaxSpeed;
                        this._backupModel.eeprom.OutputConfigureFrequencySettings.NewFrequencyMinSpeed = this._model.eeprom.OutputConfigureFrequencySettings.NewFrequencyMinSpeed;
                    }

                    // Update the Unit's current OutputConfigure Analogue settings.
                    if (base.Port.UploadToUnit_StandardProtocol(144, this._model.eeprom.OutputConfigureAnalogueSettings.StructureToByteArray().ToList()) && this._backupModel != null)
                    {
                        // If the Unit is updated successfully then any edits will be undone when Exiting so we should update the structures with the new values.
                        this._backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant1 = this._model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant1;
                        this._backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant2 = this._model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyConstant2;
                        this._backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMaxSpeed = this._model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMaxSpeed;
                        this._backupModel.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMinSpeed = this._model.eeprom.OutputConfigureAnalogueSettings.NewFrequencyMinSpeed;
                    }

                    returnValue = true;
                }
            }

            return returnValue;
        }

        #region Editing

        /// <summary>
        /// Stores any previous changes to the eeprom incase a rollback is required
        /// </summary>
        public override void BeginEdit()
        {
            // A nested BeginEdit keeps the first backup, so cancel always returns to the state
            // from before the first edit.
            if (!IsEditing)
            {
                // The backup is a byte-level copy of the EEPROM structure. Later edits to _model
                // through ref bindings cannot alter it.
                this._backupModel = new Model(this._model.eeprom.StructureToByteArray());
                IsEditing = true;
            }
        }

        /// <summary>
        /// Reverts all changes the user has made since starting to edit
        /// </summary>
        public override void CancelEdit()
        {
            if (IsEditing)
            {
                this.CancelEdit(ref this._model, ref this._backupModel);
            }
        }

        /// <summary>
        /// Indicates that the user has finished making all changes and does not require the rollback. 
        /// </summary>
        public override void EndEdit()
        {
            if (IsEditing)
            {
                // An empty-byte model replaces the backup rather than null.
                // ApplyOutputConfigureChanges still sees a non-null backup and writes into it.
                this._backupModel = new Model(new byte[] { });
                IsEditing = false;
            }
        }

        #endregion

        /// <summary>
        /// Returns true if either the log rate has changed, the system can channels have changed or can channel ordering has changed
        /// </summary>
        public bool ClearRamRequired
        {
            get
            {
                // Data already in RAM was recorded with the log rate and system channel mask
                // captured at construction. If either differs from the current settings, the
                // stored data can no longer be decoded against the new layout. Note that
                // LogChannels2a is not compared here.
                bool clearRamRequired = this.iInternalRamLogRate != this.LogOptions.LogRate || this._model.eeprom.LogChannels1 != iInternalRamLogChannels1;

                if (!clearRamRequired)
                {
                    List<Tuple<string, string>> canChannels = new List<Tuple<string, string>>();
                    foreach (CanBaseModule canBaseModule in this.CanModules.Modules)
                    {
                        foreach (CanModuleChannel canModuleChannel in canBaseModule.Channels.Where(c => c.IsBeingLogged))
                        {
                            canChannels.Add(new Tuple<string, string>(canModuleChannel.Name, canModuleChannel.Units));
                        }
                    }

                    if (canChannels.Count != this.iInternalRamCanChannels.Count)
                    {
                        clearRamRequired = true;
                    }
                    else
                    {
                        // The order of CAN channels matters as well as their membership. The same
                        // name/unit pairs in a different order still force a clear, because the
                        // logged records are laid out in this order.
                        for (int i = 0; i < canChannels.Count; i++)
                        {
                            if (!string.Equals(canChannels[i].Item1, this.iInternalRamCanChannels[i].Item1) || !string.Equals(canChannels[i].Item2, this.iInternalRamCanChannels[i].Item2))
                            {
                                clearRamRequired = true;
                                break;
                            }
                        }
                    }
                }

                // When the unit holds no logged data there is nothing to lose. In that case no
                // clear is required, even though the log layout changed. This query talks to the
                // unit, so reading this property costs a port round trip.
                if (clearRamRequired && this.GetInternalRamUsed() == 0)
                {
                    clearRamRequired = false;
                }

                return clearRamRequired;
            }
        }

        /// <summary>
        /// This method clears the current state of the StandardProtocolDebugMode.
        /// </summary>
        public void ClearDebugMode()
        {
            // The two zero bytes sent with command 0x52 reset the unit's standard-protocol debug
            // mode state.
            base.Port.UploadToUnit_StandardProtocol(0x52, new List<byte> { 0x00, 0x00 });
        }

        /// <summary>
        /// Standard method called from base class to do anything required when the upgrade was succesful.  Usually used to roll over the new current values
        /// for other items that have been upgraded manually.
        /// </summary>
        /// <param name="message">The message, which will either be the empty string, "database" or "file" depending on the type of upgrade</param>
        protected override void OnUpdateSuccess(string message = "", Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // After a successful write, the new rate and channel mask become the baseline for the
            // next clear-RAM check, together with the CAN channel snapshot and LogChannels2
            // snapshot.
            this.iInternalRamLogRate = this.LogOptions.LogRate;
            this.iInternalRamLogChannels1 = this._model.eeprom.LogChannels1;
            this.iInternalRamLogChannels2 = this._model.eeprom.LogChannels2a;
            this.iInternalRamCanChannels = new List<Tuple<string, string>>();
            foreach (CanBaseModule canBaseModule in this.CanModules.Modules)
            {
                foreach (CanModuleChannel canModuleChannel in canBaseModule.Channels.Where(c => c.IsBeingLogged))
                {
                    this.iInternalRamCanChannels.Add(new Tuple<string, string>(canModuleChannel.Name, canModuleChannel.Units));
                }
            }
            base.OnUpdateSuccess(message, onRcfSaveComplete, checkKalmanFilterInitialised);
        }

        /// <summary>
        /// This method returns the byte type copy of the Model
        /// </summary>
        /// <returns>The EEPROM contents as a list of bytes</returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            return this._model.eeprom.StructureToByteArray().ToList();
        }

        /// <summary>
        /// This method returns the size of the EEPROM structure
        /// </summary>
        /// <returns>Size of the EEPROM structure</returns>
        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(this._model.eeprom);
        }

        /// <summary>
        /// Creates the model with the given array of bytes
        /// </summary>
        /// <param name="data">Array of bytes representing an EEPROM structure</param>
        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            CreateCopyOfOriginalEeprom(data);
        }

        /// <summary>
        /// Sets the special code for the Eeprom
        /// </summary>
        /// <param name="data">Eeprom data to upload</param>
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // The data must be at least one full EEPROM structure long. The 65 serial bytes from
            // the unit are written at offsets 1 to 65, so shorter data would index out of range.
            if (data.Count < this.GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            List<byte> serial = base.Port.DownloadFromUnit_StandardProtocol(0x01, 65);
            for (int i = 0; i < serial.Count; i++)
            {
                data[1 + i] = serial[i];
            }
        }

        /// <summary>
        /// This method starts a new thread (to prevent the UI from freezing),
        /// prepares and sires the custom EEPROM settings to the connected unit
        /// </summary>
        /// <param name="param"> The param.</param>
        protected override void ExecuteWriteEepromSettingsToUnit(object param)
        {
            this.WriteEepromSettingsToUnitSuccess = false;

            // This runs on a worker thread so the port traffic does not block the UI. Success is
            // reset first so a stale true is not reported while the write is pending.
            Task.Factory.StartNew(() => UpdateUnitEeprom(param));
        }

        /// <summary> Prepare and sends the custom EEPROM settings to the connected unit </summary>
        /// <param name="param">The param.</param>
        private void UpdateUnitEeprom(object param)
        {
            base.IsBusy = true;

            // Quiet mode is set before the RAM-used query in ClearRamRequired.
            // DownloadInternalRam(false) relies on this, because it does not set quiet itself.
            base.Port.SetQuiet_StandardProtocol(true, false);

            if (this.ClearRamRequired)
            {
                var message = new MessageBoxMessage(res =>
                {
                    if (res == MessageBoxResult.Yes)
                    {
                        // The download must finish before RAM is cleared. ContinueWith also runs
                        // if the download faults, so RAM is cleared and settings written only when
                        // the data was saved.
                        Task.Factory.StartNew(() => this.DownloadInternalRam(false)).ContinueWith(x =>
                        {
                            if (!x.IsFaulted && this.internalRamSaved)
                            {
                                this.ClearRamAndWriteEepromSettings(param);
                            }
                            else
                            {
                                base.Port.SetQuiet_StandardProtocol(false, false);
                                base.IsBusy = false;
                            }
                        });
                    }
                    else
                    {
                        // Answering No discards the logged data, because the new settings need RAM
                        // cleared before they are written.
                        base.Port.ClearRam();
                        base.ExecuteWriteEepromSettingsToUnit(param);
                    }
                });

                message.Buttons = MessageBoxButton.YesNo;
                message.Title = BaseModulesResources.Confirmation;
                message.Text = BaseModulesResources.LogSettingsHaveChanged + Environment.NewLine + BaseModulesResources.RamNeedsToBeCleared + Environment.NewLine + BaseModulesResources.DownloadFirstQuery;

                Messenger.Default.Send(message, "SlidingMessageBoxMessage");
            }
            else
            {
                base.ExecuteWriteEepromSettingsToUnit(param);
            }
        }

        /// <summary>
        /// Sends the data to RiMS to update the Vci Mode
        /// If it is in Vci mode only CAN1 
        /// If it is not in Vci mode CAN1 and CAN2
        /// </summary> 
        /// <returns>True if the command to the RiMS was succesful, false if not</returns> 
        private bool UpdateVciMode()
        {
            // The single byte sent is the stored ClosedCanBus value, so it must be updated before
            // this is invoked.
            return base.Port.UploadToUnit_StandardProtocol(177, new List<byte> { this._model.eeprom.ClosedCanBus });
        }

        /// <summary>
        /// A delegate used to assign a check to ensure correct can data can be enabled
        /// </summary>
        /// <param name="canBus">The canbus being setup</param>
        /// <returns>Returns false</returns>
        private bool IsVBoxCanEnabled(CanBusType canBus)
        {
            // This always reports false for every bus.
            return false;
        }

        /// <summary>
        /// This method is clears internal RAM after the user has opted to download it.
        /// </summary>
        /// <param name="param">Unused.</param>
        private void ClearRamAndWriteEepromSettings(object param)
        {
            base.Port.ClearRam();
            base.ExecuteWriteEepromSettingsToUnit(null);
        }

        /// <summary>
        /// Returns the correct LogRate for the logskipcounter provided
        /// </summary>
        /// <param name="skipCounterValue">skip counter log value</param>
        /// <returns>Log rate</returns>
        private LogRate GetLogRate(byte skipCounterValue)
        {
            // The skip counter is the reload value that was stored. Unlisted values fall back to
            // Rate500, the same as a value of 2.
            LogRate logRate = LogRate.Rate500;
            switch (skipCounterValue)
            {
                case 1:
                    logRate = LogRate.Rate1000;
                    break;
                case 2:
                    logRate = LogRate.Rate500;
                    break;
                case 3:
                    logRate = LogRate.Rate2000;
                    break;
                case 9:
                    logRate = LogRate.Rate5000;
                    break;
                case 19:
                    logRate = LogRate.Rate10000;
                    break;
                case 39:
                    logRate = LogRate.Rate20000;
                    break;
            }

            return logRate;
        }

        /// <summary>
        /// A delegate that uses an external referance to indicate if the clear ram command can be executed.
        /// </summary>
        /// <param name="param">Unused</param>
        /// <returns>True if the port is open and we are not busy, otherwise false</returns>
        private bool CanExecuteClearRam(object param)
        {
            return base.Port.IsOpen && !base.IsBusy;
        }

        /// <summary>
        /// A delegate that executes the clear ram command.
        /// </summary>
        /// <param name="param">Unused</param>
        private void ExecuteClearRam(object param)
        {
            var message = new MessageBoxMessage(res =>
            {
                if (res == MessageBoxResult.Yes)
                {
                    Task.Factory.StartNew(() =>
                    {
                        base.IsBusy = true;
                        // IsBusy is cleared before any error is shown, so the commands become
                        // available again even when the clear fails.
                        bool result = base.Port.ClearRam();
                        base.IsBusy = false;
                        if (!result)
                        {
                            var error = new MessageBoxMessage(null);
                            error.Buttons = MessageBoxButton.OK;
                            error.DefaultResult = MessageBoxResult.OK;
                            error.Title = BaseModulesResources.Information;
                            error.Text = BaseModulesResources.ClearRamError;
                            Messenger.Default.Send(error, "SlidingMessageBoxMessage");
                        }
                    });
                }
            });

            message.Buttons = MessageBoxButton.YesNo;
            message.Title = BaseModulesResources.Confirmation;
            message.Text = BaseModulesResources.ClearRamConfirmation;

            Messenger.Default.Send(message, "SlidingMessageBoxMessage");
        }

        /// <summary>
        /// A delegate that uses an external referance to indicate if the download ram command can be executed.
        /// </summary>
        /// <param name="param">Unused</param>
        /// <returns>True if the port is open and we are not busy, otherwise false</returns>
        private bool CanExecuteDownloadRam(object param)
        {
            return base.Port.IsOpen && !base.IsBusy;
        }

        /// <summary>
        /// A delegate that executes the download ram command.
        /// </summary>
        /// <param name="param">Unused</param>
        private void ExecuteDownloadRam(object param)
        {
            Task.Factory.StartNew(() => DownloadInternalRam(true));
        }

        /// <summary>
        /// Downloads the VBox II's internal RAM and saves it to VBO.
        /// </summary>
        /// <param name="makeQuiet">
        /// Specifies whether the operation should be done in the background.
        /// If true, the VBox II will not send any data until the operation has completed.
        /// If false, the VBox II will still send its data. Only set to false if the port is already in quiet mode.
        /// </param>
        private void DownloadInternalRam(bool makeQuiet)
        {
            base.IsBusy = true;
            if (makeQuiet)
            {
                base.Port.SetQuiet_StandardProtocol(true, false);
            }

            this.internalRamSaved = false;
            int internalRamUsed = this.GetInternalRamUsed();
            this.internalRamSaved = internalRamUsed == 0;
            if (internalRamUsed != 0)
            {
                List<byte> internalRamData = base.Port.DownloadFromUnit_StandardProtocol(
                    0x21000,
                    internalRamUsed,
                    true);
                // The file is saved only when the full count arrives. A short read is dropped
                // silently, and RAM is not cleared here.
                if (internalRamData.Count == internalRamUsed)
                {
                    // The bytes are decoded with the snapshot settings the data was logged under,
                    // not the settings currently being edited.
                    MelmevoDataFile.SaveToVbo(internalRamData, this.iInternalRamLogChannels1, this.iInternalRamLogChannels2, this.iInternalRamCanChannels);
                    this.internalRamSaved = true;
                }
            }

            // Quiet mode is released only if this method set it. When called from
            // UpdateUnitEeprom, the eventual EEPROM write path owns the port state.
            if (makeQuiet)
            {
                base.Port.SetQuiet_StandardProtocol(false, false);
            }

            base.IsBusy = false;
        }

        /// <summary>
        /// Gets the number of bytes of the VBox II's internal RAM that are used.
        /// </summary>
        /// <returns>The number of bytes of the VBox II's internal RAM that are used.</returns>
        private int GetInternalRamUsed()
        {
            int internalRamUsed = 0;
            List<byte> RAMused = base.Port.DownloadFromUnit_StandardProtocol(
                0x110801,
                3);

            foreach (byte b in RAMused)
            {
                // Each of the three bytes read from the unit is folded in most-significant first,
                // so bytes 0x01, 0x02, 0x03 give 0x010203 = 66051 bytes used. Three bytes cap the
                // result at 16777215, which is far below int overflow.
                internalRamUsed = internalRamUsed << 8;
                internalRamUsed |= b;
            }

            // A count above 1048576 bytes (1 MiB) is treated as unusable. The unit's RAM is
            // cleared and zero is returned, so callers never try to download or prompt about a
            // bogus amount.
            if (internalRamUsed > 1048576)
            {
                base.Port.ClearRam();
                internalRamUsed = 0;
            }

            return internalRamUsed;
        }
        #endregion
    }
}
