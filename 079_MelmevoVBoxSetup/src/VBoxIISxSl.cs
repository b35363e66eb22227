/*
 * Serves as the setup view model for this unit family: it turns raw fields of the unit's eeprom
 * model into editable objects (standard channels, log options, CAN modules) and writes their
 * changes back. Each of those objects is built lazily on first read, and its PropertyChanged
 * events are wired to handlers that pass the edited value back into the eeprom fields, mostly by
 * ref. Static helpers convert between the eeprom's small rate codes and the LogRate and
 * SerialOutputRate enums, and these codes depend on the unit type. Other members report fixed
 * eeprom addresses and sizes and pack or unpack the CAN module configuration records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.VBox.Setup.VBoxModule;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The attribute lists four unit type codes that this class is tied to.
    /// </summary>
    [MelmevoModule(UnitType = new short[] { 10032, 10544, 12336, 15920 })]
    public class VBoxIISxSl : VBS_SxSlViewModel, IStandardChannels, ILogging, IVBoxSerialOutput, ISupportsMelmevoCanModules, IAccelerationSmoothing, IDebugMode, IVehicleDataBase
    {
        #region Fields
        // Backing fields for lazily built objects; each stays null until its property is first
        // read or assigned.
        private StandardVBoxChannels standardChannels;
        private LogOptions logOptions;
        private MelmevoCanModules canModules;
        // Only the public constructor creates this; the protected constructor leaves it null.
        private VehicleEcuDataBase vehicleDataBase;

        #endregion Fields

        #region Constructor

        // The composition container builds the class through this constructor, passing the export
        // named "ModuleSetup" and this class's own assembly to the base.
        [ImportingConstructor]
        public VBoxIISxSl([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Usage totals are worked out once base construction is done, before any lazy channel,
            // log or CAN object exists.
            CalculateLogUsage();
            CalculateSerialUsage();
            vehicleDataBase = new VehicleEcuDataBase(false);

            // A change to the database's Source is raised again under the name "CanDataBase", so
            // bindings on that name refresh.
            vehicleDataBase.PropertyChanged += (s, e) =>
            {
                if (string.Equals(e.PropertyName, nameof(VehicleDataBase.Source)))
                {
                    RaisePropertyChanged("CanDataBase");
                }
            };
        }

        // For derived classes that pass their own assembly; unlike the public constructor it
        // creates no vehicle database and hooks no event.
        protected VBoxIISxSl(ModuleSetup moduleSetup, Assembly assembly)
            : base(moduleSetup, assembly)
        {
            CalculateLogUsage();
            CalculateSerialUsage();
        }

        #endregion Constructor

        #region Public Properties

        // Reading this goes through the CanModules getter, which creates the CAN modules on first
        // use.
        public override int TotalChannelsBeingSentOverSerial => CanModules?.TotalChannelsBeingSentSerially ?? 0;

        // The version is parsed from the eeprom's version string each time it is read, and the
        // lazy getters below compare it against.
        public override Version Version => GetVersion(this._model.eeprom.EepromVersionString);

        /// <summary>
        /// Standard VBox channels
        /// </summary>
        public StandardVBoxChannels StandardChannels
        {
            get
            {
                // The set of channels is fixed on first read, so a later change of version or GPS
                // engine has no effect unless the property is assigned.
                if (this.standardChannels == null)
                {
                    // A comparison result other than -1 means version 1.8.0 or later; only those
                    // units get the extra serial number channel.
                    if (this.Version.CompareTo(new Version(1, 8, 0)) != -1)
                    {
                        // 66 matches the log address that GetLogTelemEepromInformation reports for
                        // LogChannels1, and the field is passed by ref so the constructor can
                        // write it in place.
                        this.standardChannels = new StandardVBoxChannels(
                            this.UnitType,
                            this.Port,
                            this.CalculateLogUsage,
                            this.CalculateSerialUsage,
                            ref this._model.eeprom.LogChannels1,
                            66,
                            this._model.eeprom.TelemetryChannels1,
                            this.KalmanFilter,
                            new StandardChannel[]
                            {
                                new StandardChannel(
                                    VBoxII_SX_SLResources.SerialNumber,
                                    0x15, // the serial number channel's index, as the VBOX 3i module gives it
                                    IsConfigurable.Yes,
                                    IsConfigurable.No,
                                    this._model.eeprom.LogChannels1,
                                    this._model.eeprom.TelemetryChannels1,
                                    false,
                                    true),
                            });
                    }
                    else
                    {
                        this.standardChannels = new StandardVBoxChannels(
                            this.UnitType,
                            this.Port,
                            this.CalculateLogUsage,
                            this.CalculateSerialUsage,
                            ref this._model.eeprom.LogChannels1,
                            66,
                            this._model.eeprom.TelemetryChannels1,
                            this.KalmanFilter);
                    }

                    // For the ProfilerV30 engine both satellite channels are removed; First throws
                    // InvalidOperationException if either name is missing from the list.
                    if (this.Gps.EngineType == GpsEngineType.ProfilerV30)
                    {
                        this.standardChannels.Channels.Remove(this.standardChannels.Channels.First(sc => string.Equals(sc.Name, BaseModulesResources.GlonassSatellites)));
                        this.standardChannels.Channels.Remove(this.standardChannels.Channels.First(sc => string.Equals(sc.Name, BaseModulesResources.GpsSatellites)));
                    }

                    // Handlers are attached only after the removals, so just the channels left in
                    // the list write back to LogChannels1 and TelemetryChannels1.
                    foreach (var item in this.standardChannels.Channels)
                    {
                        // The lambda reads this.standardChannels when the event fires, not when it
                        // was attached, so it always works on the current collection.
                        item.PropertyChanged += (s, e) => { StandardChannel.PropertyHasChanged(s, e, this.standardChannels, ref this._model.eeprom.LogChannels1, ref this._model.eeprom.TelemetryChannels1); };
                    }
                }

                return this.standardChannels;
            }

            // An assigned collection gets no write-back handlers here; only the collection built
            // by the getter is wired to the eeprom.
            set
            {
                this.standardChannels = value;
                RaisePropertyChanged(nameof(this.StandardChannels));
            }
        }

        /// <summary>
        /// Log Options
        /// </summary>
        public LogOptions LogOptions
        {
            get
            {
                if (this.logOptions == null)
                {
                    // The starting values come from eeprom codes converted by GetLogRate and
                    // GetSerialRate; GetDefaultLogRate throws for unit types it does not list.
                    this.logOptions = new LogOptions(
                        this.UnitType,
                        GetDefaultLogRate(this.UnitType),
                        GetLogRate(this.UnitType, this._model.eeprom.GpsSpeed),
                        GetSerialRate(this.UnitType, this._model.eeprom.SerialRate),
                        this._model.eeprom.KeepLoggingTime,
                        this._model.eeprom.GpsMinimumSpeed,
                        null,
                        this,
                        this.CheckLogEnabledStatus,
                        this.CalculateSerialUsage);

                    // Each handled property is turned back into its eeprom code; changes to any
                    // other property leave the eeprom untouched.
                    this.logOptions.PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case nameof(LogOptions.LogRate):
                                this._model.eeprom.GpsSpeed = SetLogRate(this.UnitType, this.logOptions.LogRate);
                                break;
                            case nameof(LogOptions.SerialOutputRate):
                                this._model.eeprom.SerialRate = SetSerialRate(this.UnitType, this.logOptions.SerialOutputRate);
                                break;
                            case nameof(LogOptions.LogCondition):
                                // The Kalman condition stores a minimum speed of 0; every other
                                // condition stores the fixed value 0x19.
                                this._model.eeprom.GpsMinimumSpeed = this.logOptions.LogCondition == LogCondition.Kalman ? (ushort)0 : (ushort)0x19;
                                break;
                            case nameof(LogOptions.StopLogDelay):
                                // The cast keeps only the low 8 bits, so a delay of 300 is stored
                                // as 44.
                                this._model.eeprom.KeepLoggingTime = (byte)this.logOptions.StopLogDelay;
                                break;
                        }
                    };
                }

                return this.logOptions;
            }

            set
            {
                // Only a different reference is stored and announced; the new object gets no
                // eeprom write-back handler.
                if (this.logOptions != value)
                {
                    this.logOptions = value;
                    this.RaisePropertyChanged(nameof(this.LogOptions));
                }
            }
        }

        /// <summary>
        /// Acceleration Smoothing is not supported by VBII SX-SL
        /// </summary>
        public AccelerationSmoothing AccelerationSmoothing => null;

        /// <inheritdoc/>
        public MelmevoCanModules CanModules
        {
            get
            {
                if (this.canModules == null)
                {
                    // CreateCanModules hooks the module, channel and collection events; this
                    // getter then keeps the result.
                    this.canModules = this.CreateCanModules();
                }

                return this.canModules;
            }

            set
            {
                // An assigned collection is not hooked to the handlers that CreateCanModules
                // attaches.
                this.canModules = value;
                this.RaisePropertyChanged(nameof(this.CanModules));
            }
        }

        /// <summary>
        /// Vehicle's database
        /// </summary>
        public VehicleEcuDataBase VehicleDataBase
        {
            get
            {
                return this.vehicleDataBase;
            }

            private set
            {
                this.vehicleDataBase = value;
                this.RaisePropertyChanged(nameof(this.VehicleDataBase));
            }
        }

        /// <summary>
        /// Vehicle's database
        /// </summary>
        public VehicleEcuDataBase VehicleEcuDataBaseInUse
        {
            // Returns the same instance as VehicleDataBase.
            get
            {
                return this.vehicleDataBase;
            }

            set
            {
            }
        }

        /// <summary>
        /// Vci module to use for any advanced logging and da bus communication.
        /// </summary>
        public CanBaseModule VciModule => (this.VBoxCan?.IsInternalVciModuleRequired == true) ? this.CanModules?.Modules?.FirstOrDefault(m => m.UnitType == (short)UnitTypes.Vci) : null;

        #endregion Public Properties

        #region Public Methods

        public virtual void GetAdvancedLoggingDataForEeprom()
        {
        }

        /// <summary>
        /// Returns the number of CAN module channels being logged, or the base count when there are no CAN modules.
        /// </summary>
        /// <returns>The number of log channels and telemetry channels</returns>
        public override (int, int) GetNumberOfCanChannelsBeingLogged() => this.CanModules?.GetChannelsBeingLogged() ?? base.GetNumberOfCanChannelsBeingLogged();

        // These fixed addresses, 70 and 78 in decimal, are the same as the second entry in
        // GetLogTelemEepromInformation.
        public void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            logChannels2 = 0x00000046;
            telemetryChannels2 = 0x0000004e;
        }

        // Undoes the hookups made in CreateCanModules (collection, then each CanModule, then its
        // channels) and then calls Destroy on the collection.
        public void DestroyCanModules()
        {
            if (this is ISupportsMelmevoCanModules vBoxIISxSlSupportingCanModules)
            {
                // This reads the lazy CanModules getter, so if no modules exist yet they are
                // created here and then destroyed.
                if (vBoxIISxSlSupportingCanModules.CanModules != null)
                {
                    vBoxIISxSlSupportingCanModules.CanModules.PropertyChanged -= this.CanModules_PropertyChanged;

                    for (int moduleCounter = 0; moduleCounter < vBoxIISxSlSupportingCanModules.CanModules.Modules.Count; moduleCounter++)
                    {
                        // Only CanModule instances had handlers attached, so the same type test
                        // picks what to unhook.
                        if (vBoxIISxSlSupportingCanModules.CanModules.Modules[moduleCounter] is CanModule module)
                        {
                            module.PropertyChanged -= this.Module_PropertyChanged;

                            for (int channelCounter = 0; channelCounter < module.Channels.Count; channelCounter++)
                            {
                                module.Channels[channelCounter].PropertyChanged -= this.ModuleChannel_PropertyChanged;
                            }
                        }
                    }

                    vBoxIISxSlSupportingCanModules.CanModules.Destroy();
                }
            }
        }

        // Builds a new collection from the eeprom's CAN module tables and hooks its events; it
        // does not store the result, so callers decide whether it replaces canModules.
        public MelmevoCanModules CreateCanModules()
        {
            // The module count is read from the eeprom's CanModules table, and IsCanLoggingEnabled
            // is handed over as the rule for whether a channel may be logged.
            MelmevoCanModules modules = new MelmevoCanModules(
                (SpeedSensorModule)this,
                this.CheckLogEnabledStatus,
                this.CalculateSerialUsage,
                this._model.eeprom.CanModules,
                this._model.eeprom.CanModuleConfiguration,
                this._model.eeprom.TelemetryChannels2a,
                VBoxModule.GetModuleCount(this._model.eeprom.CanModules),
                this.KalmanFilter,
                this.IsCanLoggingEnabled);

            modules.PropertyChanged += this.CanModules_PropertyChanged;

            for (int moduleCounter = 0; moduleCounter < modules.Modules.Count; moduleCounter++)
            {
                if (modules.Modules[moduleCounter] is CanModule module)
                {
                    module.PropertyChanged += this.Module_PropertyChanged;

                    for (int channelCounter = 0; channelCounter < module.Channels.Count; channelCounter++)
                    {
                        // Channels of plain CAN unit type are locked: name, units, scale and
                        // offset cannot be edited and live data is turned off. Every channel still
                        // gets the change handler below.
                        if (module.UnitType == (short)UnitTypes.Can)
                        {
                            module.Channels[channelCounter].CanEditName = false;
                            module.Channels[channelCounter].CanEditUnits = false;
                            module.Channels[channelCounter].CanEditScale = false;
                            module.Channels[channelCounter].CanEditOffset = false;
                            module.Channels[channelCounter].IsLiveDataSupported = false;
                        }

                        module.Channels[channelCounter].PropertyChanged += this.ModuleChannel_PropertyChanged;
                    }
                }
            }

            return modules;
        }

        // Passes the changed property name to CanModules.PropertyHasChanged with the group 2a and
        // 2b log and telemetry fields and the module configuration by ref, so the eeprom is
        // updated in place.
        private void ModuleChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        // Same write-back as the channel handler, for module-level changes.
        private void Module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        // Same write-back again, for changes raised by the collection itself.
        private void CanModules_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        /// <inheritdoc/>
        public CanModuleConfigurationDefinition[] GetCanModuleConfiguration() => this._model.eeprom.CanModuleConfiguration;

        /// <inheritdoc/>
        public CanModuleConfigurationDefinition[] GetCanModuleConfiguration(byte[] data)
        {
            // Records are 26 bytes each; 52 bytes give 2 entries read from offsets 0 and 26, 50
            // bytes return null, and an empty array returns an empty result.
            if (data.Length % 26 == 0)
            {
                CanModuleConfigurationDefinition[] canModuleConfiguration = new CanModuleConfigurationDefinition[data.Length / 26];
                for (int counter = 0; counter < canModuleConfiguration.Length; counter++)
                {
                    // Each slice is copied to its own array before StructureFunctions.Create turns
                    // it into a structure.
                    canModuleConfiguration[counter] = (CanModuleConfigurationDefinition)StructureFunctions.Create(data.Skip(counter * 26).Take(26).ToArray(), typeof(CanModuleConfigurationDefinition));
                }

                return canModuleConfiguration;
            }

            return null;
        }

        /// <inheritdoc/>
        public byte[] GetCanModuleConfigurationAsByteArray(CanModuleConfigurationDefinition[] canModuleConfiguration)
        {
            // Structures are added in array order, matching the order in which
            // GetCanModuleConfiguration(byte[]) reads records back.
            List<byte> resultToReturn = new List<byte>();
            foreach (var item in canModuleConfiguration)
            {
                resultToReturn.AddRange(StructureFunctions.StructureToByteArray(item));
            }

            return resultToReturn.ToArray();
        }

        /// <inheritdoc/>
        public void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress)
        {
            // The whole eeprom model is turned into bytes, and the three addresses are fixed for
            // this class.
            eepromData = StructureFunctions.StructureToByteArray(this._model.eeprom);
            canModuleCountAddress = 0x4FF;
            // The size is the marshalled size of the first entry times the entry count, so both
            // arrays must be non-empty or indexing [0] throws.
            canModulesSize = (Marshal.SizeOf<CanModulesDefinition>(this._model.eeprom.CanModules[0]) * this._model.eeprom.CanModules.Length);
            canModulesAddress = 0x100;
            canModuleConfigurationSize = (Marshal.SizeOf<CanModuleConfigurationDefinition>(this._model.eeprom.CanModuleConfiguration[0]) * this._model.eeprom.CanModuleConfiguration.Length);
            canModuleConfigurationAddress = 0x600;
        }

        // Each tuple holds a log address, the log channel field, a telemetry address and the
        // telemetry channel field, for groups 1, 2a and 2b in that order. The field values are
        // taken when this runs.
        public List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation()
        {
            return new List<Tuple<uint, uint, uint, uint>>
            {
                new Tuple<uint, uint, uint, uint>(
                    66,
                    this._model.eeprom.LogChannels1,
                    74,
                    this._model.eeprom.TelemetryChannels1),
                new Tuple<uint, uint, uint, uint>(
                    70,
                    this._model.eeprom.LogChannels2a,
                    78,
                    this._model.eeprom.TelemetryChannels2a),
                new Tuple<uint, uint, uint, uint>(
                    187,
                    this._model.eeprom.LogChannels2b,
                    191,
                    this._model.eeprom.TelemetryChannels2b)
            };
        }

        /// <inheritdoc/>
        public List<AvailableChannel> GetLoggedCanChannelsAsAvailableChannels()
        {
            // Goes through the lazy getter, so the CAN modules are created if they do not exist
            // yet.
            return this.CanModules.GetLoggedCanChannelsAsAvailableChannels();
        }

        /// <inheritdoc/>
        public void RestartComms(ComPort port)
        {
            RestartSerialComms(port, true);
        }

        public void ClearDebugMode()
        {
            // Clears debug mode by sending a two-byte zero payload with the standard protocol.
            this.Port.UploadToUnit_StandardProtocol(
                82,
                new List<byte>()
                {
                    0x00,
                    0x00
                },
                true);
        }

        // The guard reads the field, not the property, so no CAN modules are created here; until
        // they exist neither the check nor the log usage update runs.
        protected void CheckLogEnabledStatus()
        {
            if (this.canModules != null)
            {
                // Casts that do not apply pass null as the interface argument; this class does not
                // declare IAdas or ICanPassThrough itself.
                VBoxModule.CheckLogEnabledStatus(this.vBoxCan, this, this as IAdas, this as ICanPassThrough);
                CalculateLogUsage();
            }
        }

        // Gives the starting log rate per unit type: Sp gets 1000 Hz, VB2SXRLL_1 gets 2000 Hz, and
        // Sl, Sx2 and Gs1Sp get 500 Hz.
        private static LogRate GetDefaultLogRate(short unitType)
        {
            switch (unitType)
            {
                case (short)UnitTypes.Sp:
                    return LogRate.Log1000Hz;
                case (short)UnitTypes.VB2SXRLL_1:
                    return LogRate.Log2000Hz;
                case (short)UnitTypes.Sl:
                case (short)UnitTypes.Sx2:
                case (short)UnitTypes.Gs1Sp:
                    return LogRate.Log500Hz;
                // Any other unit type throws, and because the LogOptions getter calls this,
                // building log options for such a unit fails.
                default: throw new ArgumentOutOfRangeException("UnitType", "Unhandled unit type in VBII SX-SL LogOptions");
            }
        }

        /// <summary>
        /// Get the log rate from the eeprom value
        /// </summary>
        /// <param name="unitType">The type of unit SX-SL</param>
        /// <param name="gpsSpeed">The gps speed value 4 = 10kHz 3 = 5kHz 2 = 2Khz 1 = 1kHz 0 = 500Hz</param>
        /// <returns>The loggsrate, if the expected value is not found defaults to 500Hz</returns>
        private static LogRate GetLogRate(short unitType, byte gpsSpeed)
        {
            // Codes outside 0 to 4 fall through to this 500 Hz value.
            LogRate logRate = LogRate.Log500Hz;

            switch (gpsSpeed)
            {
                case 0:
                    logRate = LogRate.Log500Hz;
                    // Code 0 reads as the unit's lowest rate, so Sp shows 1000 Hz and VB2SXRLL_1
                    // shows 2000 Hz instead of 500 Hz.
                    if (unitType == (short)UnitTypes.Sp)
                    {
                        logRate = LogRate.Log1000Hz;
                    }
                    else if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        logRate = LogRate.Log2000Hz;
                    }

                    break;
                case 1:
                    logRate = LogRate.Log1000Hz;
                    // On VB2SXRLL_1, code 1 reads as 2000 Hz as well, the same as code 2.
                    if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        logRate = LogRate.Log2000Hz;
                    }

                    break;
                case 2:
                    logRate = LogRate.Log2000Hz;
                    break;
                case 3:
                    logRate = LogRate.Log5000Hz;
                    break;
                case 4:
                    logRate = LogRate.Log10000Hz;
                    break;
            }

            return logRate;
        }

        /// <summary>
        /// Get the eeprom value from the log rate
        /// </summary>
        /// <param name="unitType">Type of unit SX-SL</param>
        /// <param name="logRate">The <see cref="LogRate"/> enum value</param>
        /// <returns>If the rate match parasable value returns 1 = 1kHz 2 = 2kHz 3 = 5kHz 4 = 10kHz 0 = 500Hz</returns>
        private static byte SetLogRate(short unitType, LogRate logRate)
        {
            // The starting value is the code for the unit's lowest rate: 2 for VB2SXRLL_1, 1 for
            // Sp and 0 otherwise. Enum values no case handles keep it.
            byte logRateBeingUsed = unitType == (short)UnitTypes.VB2SXRLL_1 ? (byte)2 : unitType == (short)UnitTypes.Sp ? (byte)1 : (byte)0;

            switch (logRate)
            {
                case LogRate.Log500Hz:
                    // Only Sl, Sx2 and Gs1Sp set code 0 here; on Sp, 500 Hz keeps the starting
                    // code 1. Round trip on Sp: code 0 reads as 1000 Hz and is written back as 1.
                    if (unitType == (short)UnitTypes.Sl || unitType == (short)UnitTypes.Sx2 || unitType == (short)UnitTypes.Gs1Sp)
                    {
                        logRateBeingUsed = 0;
                    }

                    break;
                case LogRate.Log1000Hz:
                    // VB2SXRLL_1 has no code below 2, so 1000 Hz is stored as 2.
                    if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        logRateBeingUsed = 2;
                    }
                    else
                    {
                        logRateBeingUsed = 1;
                    }

                    break;
                case LogRate.Log2000Hz:
                    logRateBeingUsed = 2;
                    break;
                case LogRate.Log5000Hz:
                    logRateBeingUsed = 3;
                    break;
                case LogRate.Log10000Hz:
                    logRateBeingUsed = 4;
                    break;
            }

            return logRateBeingUsed;
        }

        /// <summary>
        /// Get the serial data rate from the eeprom value
        /// </summary>
        /// <param name="unitType">Type of unit SX-SL</param>
        /// <param name="serialRate">The eeprom serial rate value 4 = 25Hz 3 = 50Hz 2 = 100Hz 1 = all 0 = 10Hz</param>
        /// <returns>The serial output rate, if the expected value is not found defaults to 10Hz</returns>
        private static SerialOutputRate GetSerialRate(short unitType, byte serialRate)
        {
            // Codes outside 0 to 4 fall through to this 10 Hz value.
            SerialOutputRate serialOutputRate = SerialOutputRate.Serial10Hz;

            switch (serialRate)
            {
                case 0:
                    serialOutputRate = SerialOutputRate.Serial10Hz;
                    // As with log rates, code 0 reads as the unit's lowest setting: SerialAll on
                    // Sp and 100 Hz on VB2SXRLL_1.
                    if (unitType == (short)UnitTypes.Sp)
                    {
                        serialOutputRate = SerialOutputRate.SerialAll;
                    }
                    else if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        serialOutputRate = SerialOutputRate.Serial100Hz;
                    }

                    break;
                case 1:
                    serialOutputRate = SerialOutputRate.SerialAll;
                    // Code 1 on VB2SXRLL_1 also reads as 100 Hz, the same as code 2.
                    if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        serialOutputRate = SerialOutputRate.Serial100Hz;
                    }

                    break;
                case 2:
                    serialOutputRate = SerialOutputRate.Serial100Hz;
                    break;
                case 3:
                    serialOutputRate = SerialOutputRate.Serial50Hz;
                    break;
                case 4:
                    serialOutputRate = SerialOutputRate.Serial25Hz;
                    break;
            }

            return serialOutputRate;
        }

        /// <summary>
        /// Get the eeprom value from the serial output rate
        /// </summary>
        /// <param name="unitType">Type of unit SX-SL</param>
        /// <param name="serialRate">The <see cref="SerialOutputRate"/> enum value</param>
        /// <returns>If the rate match parasable value returns 1 = all 2 = 100Hz 3 = 50Hz 4 = 25Hz 0 = 10Hz</returns>
        private static byte SetSerialRate(short unitType, SerialOutputRate serialRate)
        {
            // Same starting codes as SetLogRate: 2 for VB2SXRLL_1, 1 for Sp, 0 otherwise.
            byte serialRateBeingUsed = unitType == (short)UnitTypes.VB2SXRLL_1 ? (byte)2 : unitType == (short)UnitTypes.Sp ? (byte)1 : (byte)0;

            switch (serialRate)
            {
                case SerialOutputRate.Serial10Hz:
                    // Only Sl, Sx2 and Gs1Sp store 0 for 10 Hz; the other unit types keep their
                    // starting code.
                    if (unitType == (short)UnitTypes.Sl || unitType == (short)UnitTypes.Sx2 || unitType == (short)UnitTypes.Gs1Sp)
                    {
                        serialRateBeingUsed = 0;
                    }

                    break;
                case SerialOutputRate.SerialAll:
                    // VB2SXRLL_1 stores SerialAll as 2, the same code it uses for 100 Hz.
                    if (unitType == (short)UnitTypes.VB2SXRLL_1)
                    {
                        serialRateBeingUsed = 2;
                    }
                    else
                    {
                        serialRateBeingUsed = 1;
                    }

                    break;
                case SerialOutputRate.Serial100Hz:
                    serialRateBeingUsed = 2;
                    break;
                case SerialOutputRate.Serial50Hz:
                    serialRateBeingUsed = 3;
                    break;
                case SerialOutputRate.Serial25Hz:
                    serialRateBeingUsed = 4;
                    break;
            }

            return serialRateBeingUsed;
        }

        // Passed to the CAN module collection as the test for whether a channel may be logged. A
        // channel qualifies only when no other feature uses it (pass-through, advanced logging,
        // serial output, output configuration) and its name is not blank.
        private bool IsCanLoggingEnabled(CanModuleChannel channel)
        {
            bool returnResult = channel.CanPassThroughUsage == CanPassThroughUsage.None
                && channel.AdvancedLoggingUsage == AdvancedLoggingUsage.None
                && !channel.IsBeingSentOverSerial
                && !channel.IsBeingUsedByOutputConfigure
                && !string.IsNullOrWhiteSpace(channel.Name);

            if (returnResult)
            {
                // Counts come from the canModules field, so no modules are created here.
                var (logChannels, telemetryChannels) = CanChannelsBeingLogged(this.canModules);

                // A channel already logged stays allowed whatever the counts. A new one must be
                // marked Needed and both counts must be below their limits; with a limit of 10, 9
                // logged channels allow one more and 10 do not.
                returnResult = channel.IsBeingLogged || ((channel.ModuleStatus == ModuleStatus.Needed) && logChannels < MaximumCanLogChannelsAllowed(this.UnitType, this.Version, this) && telemetryChannels < this.MaximumExternalCanChannelsToBeLogged);

                if (returnResult)
                {
                    // As a last step, serial and data bus bandwidth is checked; this.logOptions is
                    // the field, so it is null if LogOptions has not been read yet.
                    returnResult = CheckSerialAndCanBusBandWidthUsage(
                        this.UnitType,
                        this.vBoxCan,
                        this as IAdas,
                        this.canModules,
                        this as ICanPassThrough,
                        this as IInternalAnalogueToDigital,
                        this.logOptions,
                        CanBusType.DataBus);
                }
            }

            return returnResult;
        }
        #endregion Public Methods
    }
}
