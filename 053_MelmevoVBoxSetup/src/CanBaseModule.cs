namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>
    /// This class represents a CAN module.  CAN modules all share some information.  They also have channels.  Each 
    /// CAN module type will have different supported channels/capabilities, so need to add the required channels to the
    /// CAN module
    /// </summary>
    public abstract class CanBaseModule : BaseModule
    {
        /// <summary>
        /// Internal CAN channel collection
        /// </summary>
        private ObservableCollection<CanModuleChannel> channels;

        /// <summary>
        /// Internal module data
        /// </summary>
        private ObservableCollection<byte> moduleData;

        /// <summary>
        /// Internal selected channel
        /// </summary>
        private CanModuleChannel selectedChannel;

        /// <summary>
        /// Internal Version field
        /// </summary>
        private Version version;

        /// <summary>
        /// Icommand for vehicle can baudrate, isxsl version
        /// </summary>
        private ICommand setVehicleCanBaudRate = null;

        /// <summary>
        /// HS Inernal can viewmodel
        /// </summary>
        private SetCanBaudRateViewModel vehicleCanBaudRateViewModel = null;

        private DefaultBaudRate vehicleCanBaudRate = DefaultBaudRate._500;

        private double vehicleCanBaudRateKhz = 500;

        /// <summary>
        /// Icommand for write channel settings
        /// </summary>
        private ICommand writeChannelSettings = null;

        /// <summary>
        /// A method which has to be passed from main setup program and should be called when log enabled or internal/interface
        /// module status changes.  Allows main program to notify user and warn about conflicting settings.
        /// </summary>
        protected Action CheckLogEnabledStatus { get; private set; }

        /// <summary>
        /// Gets the module vbb identifier.
        /// </summary>
        /// <value>
        /// The module vbb identifier.
        /// </value>
        protected internal readonly RecordId ModuleVbbId;

        /// <summary>
        /// A reference to the VBox used to handle internal modules and NVP implement module
        /// </summary>
        protected internal MelmevoModule VBox { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanBaseModule"/> class.
        /// </summary>
        public CanBaseModule()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanBaseModule"/> class and adds the channels supported by the module type.
        /// </summary>
        /// <param name="readWriteChannelData">Handler used to read/write the channel data.</param>
        /// <param name="vbox">The VBox the module is connected to.</param>
        /// <param name="serialNumber">The module serial number.</param>
        /// <param name="unitType">The module unit type.</param>
        /// <param name="extraInfo">The extra information fed back from the module.</param>
        /// <param name="moduleStatus">The module status.</param>
        /// <param name="checkLogEnabledStatus">Method to call when the log enabled status changes.</param>
        /// <param name="isLoggingEnabled">Function telling whether logging is enabled for a channel.</param>
        /// <param name="vbbId">The module vbb identifier.</param>
        public CanBaseModule(
            EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData,
            MelmevoModule vbox,
            int serialNumber,
            short unitType,
            byte[] extraInfo,
            ModuleStatus moduleStatus,
            Action checkLogEnabledStatus,
            Func<CanModuleChannel, bool> isLoggingEnabled,
            RecordId vbbId = 0)
        {
            this.ModuleVbbId = vbbId;
            this.VBox = vbox;
            this.CheckLogEnabledStatus = checkLogEnabledStatus;

            bool isInternal;
            // Internal status is decided before anything else because AddChannels copies
            // IsInternalModule onto each channel and case 35 tests it.
            if (vbox == null)
            {
                isInternal = false;
            }
            else if (vbox.SerialNumber == serialNumber)
            {
                isInternal = true;
            }
            else if (serialNumber == 30006 || Helper.IsSerialNumberValid((uint)serialNumber, out _))
            {
                // A type 35 module is treated as internal only when its serial number is exactly
                // one above the VBox serial. For example, VBox 12345 with module 12346 counts as
                // internal. Any other valid serial means it is an external module.
                isInternal = unitType == 35 && vbox.SerialNumber + 1 == serialNumber;
            }
            else
            {
                isInternal = true;
            }

            this.IsInternalModule = isInternal;
            if (readWriteChannelData != null)
            {
                this.ReadWriteChannelData += readWriteChannelData;
            }

            this.ModuleStatus = moduleStatus;
            this.SerialNumber = serialNumber;
            this.UnitType = (byte)unitType;
            // Version is built from the first four bytes of extraInfo, with bytes 2 and 3 forming
            // a 16-bit build number. For example {1, 10, 0x02, 0x05} gives 1.10.517, because (2 <<
            // 8) | 5 = 517. extraInfo[6] is read next, so the array needs at least seven bytes or
            // an IndexOutOfRangeException is thrown.
            this.version = new Version(extraInfo[0], extraInfo[1], extraInfo[2] << 8 | extraInfo[3]);
            this.ChannelCount = extraInfo[6];
            this.RaisePropertyChanged("Version");

            foreach (var definition in Modules.List.Where(m => m.UnitType == unitType))
            {
                if (!string.Equals(definition.UserFriendlyName, "(No unit)", StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(definition.MelmevoName, "N/A", StringComparison.OrdinalIgnoreCase))
                {
                    this.UnitDescription = definition.UserFriendlyName;
                    break;
                }
            }

            // Without a VBox no channels are built and no baud rate support is set up. Channels
            // then stays null until it is first read, and the subscription loop at the end is
            // skipped.
            if (vbox == null)
            {
                return;
            }

            switch (this.UnitType)
            {
                case 4:
                    this.AddChannels(typeof(Adc02Channel), serialNumber, this.ChannelCount == 0 ? 10 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 5:
                    this.AddChannels(typeof(TC8Channel), serialNumber, this.ChannelCount == 0 ? 8 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 7:
                case 18:
                case 20:
                case 44:
                    // These unit types build no channels here. They only ask the handler to read
                    // all channels, so any channels come from the handler.
                    readWriteChannelData?.Invoke(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.ReadAllChannels, 0));
                    break;

                case 11:
                    this.AddChannels(typeof(VciChannel), serialNumber, this.ChannelCount == 0 ? 8 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 15:
                    this.AddChannels(typeof(Adc03Channel), serialNumber, this.ChannelCount == 0 ? 8 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 17:
                case 19:
                    this.AddChannels(typeof(FimChannel), serialNumber, this.ChannelCount == 0 ? 4 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 21:
                    this.AddChannels(typeof(ElveRexAdc03Channel), serialNumber, this.ChannelCount == 0 ? 7 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 23:
                    {
                        int imuChannelCount = this.ChannelCount == 0 ? 9 : this.ChannelCount;
                        // The IMU count is capped at 7 unless the VBox reports supported function
                        // 22. For example, a ChannelCount of 0 defaults to 9, which becomes 7.
                        imuChannelCount = vbox.SupportedFunctions.Contains(22) ? imuChannelCount : (imuChannelCount > 7 ? 7 : imuChannelCount);
                        this.AddChannels(typeof(ImuChannel), serialNumber, imuChannelCount, isLoggingEnabled);
                        break;
                    }

                case 25:
                    this.AddChannels(typeof(Yaw02Channel), serialNumber, this.ChannelCount == 0 ? 4 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 27:
                    this.AddChannels(typeof(SlipAngleSensorChannel), serialNumber, this.ChannelCount == 0 ? 8 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 28:
                    this.AddChannels(typeof(SlipAngleSensorMarkIIChannel), serialNumber, this.ChannelCount == 0 ? 8 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 32:
                    if (this.ChannelCount > 0)
                    {
                        this.AddChannels(typeof(FimChannel), serialNumber, this.ChannelCount, isLoggingEnabled);
                    }
                    else if (this.Version.CompareTo(new Version(1, 10)) < 0)
                    {
                        this.AddChannels(typeof(FimChannel), serialNumber, 4, isLoggingEnabled);
                    }
                    else
                    {
                        this.AddChannels(typeof(FimChannel), serialNumber, 6, isLoggingEnabled);
                        // This handler indexes Channels[4] and [5], which is only valid because
                        // exactly six channels were just added on this branch. LiveData changes
                        // are ignored so the frequent live updates do not rewrite names and units.
                        this.Channels[1].PropertyChanged += (s, e) =>
                            {
                                if (string.Equals(e.PropertyName, "LiveData"))
                                {
                                    return;
                                }

                                var fuelChannel = (FimChannel)s;
                                if (fuelChannel.OutputMode != FimDataType.FuelUsed)
                                {
                                    return;
                                }

                                this.Channels[4].Name = BaseModulesResources.FlowRate1;
                                this.Channels[5].Name = BaseModulesResources.FlowRate2;
                                if (string.Equals(fuelChannel.Units, BaseModulesResources.FuelUnitsLitres))
                                {
                                    this.Channels[4].Units = BaseModulesResources.LitresPer100Kilometres;
                                    this.Channels[4].Scale = 1;
                                    this.Channels[5].Units = BaseModulesResources.KilometresPerLitre;
                                    this.Channels[5].Scale = 1;
                                }
                                else if (string.Equals(fuelChannel.Units, BaseModulesResources.FuelUnitsGallonUK))
                                {
                                    this.Channels[4].Units = BaseModulesResources.GallonUKPer100Miles;
                                    // The flow rate scale is the reciprocal of the km/h-to-mph
                                    // constant and the economy scale is the constant itself,
                                    // because one unit is per distance and the other is distance
                                    // per fuel.
                                    this.Channels[4].Scale = 1 / Melmevo.DataSource.SpeedConstants.KilometresPerHourToMilesPerHour;
                                    this.Channels[5].Units = BaseModulesResources.MilesPerGallonUK;
                                    this.Channels[5].Scale = Melmevo.DataSource.SpeedConstants.KilometresPerHourToMilesPerHour;
                                }
                                else if (string.Equals(fuelChannel.Units, BaseModulesResources.FuelUnitsGallonUS))
                                {
                                    this.Channels[4].Units = BaseModulesResources.GallonUSPer100Miles;
                                    this.Channels[4].Scale = 1 / Melmevo.DataSource.SpeedConstants.KilometresPerHourToMilesPerHour;
                                    this.Channels[5].Units = BaseModulesResources.MilesPerGallonUS;
                                    this.Channels[5].Scale = Melmevo.DataSource.SpeedConstants.KilometresPerHourToMilesPerHour;
                                }
                            };
                    }

                    break;

                case 35:
                    this.AddChannels(typeof(VciChannel), serialNumber, this.ChannelCount == 0 ? 16 : this.ChannelCount, isLoggingEnabled);
                    // External type 35 modules and ISXSL hosts expose the vehicle baud rate
                    // command. IsVBIISXSL needs VBox, which is known to be non-null past the
                    // earlier return.
                    if (!this.IsInternalModule || this.IsVBIISXSL)
                    {
                        this.SuppportsVehicleBaudRate = true;
                        // ModuleData has not been read from the module at this point unless
                        // something set it. The lazy getter returns eight zero bytes, which decode
                        // as _default here.
                        this.vehicleCanBaudRate = this.VehicleCanBaudDateFromBtr(this.ModuleData[0], this.ModuleData[1]);
                        this.SetVehicleCanBaudRate = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSetVehicleCanBaudRate, this.CanSetVehicleCanBaudRate);
                    }

                    break;

                case 36:
                    this.AddChannels(typeof(SpeedSensorWithSlipChannel), serialNumber, this.ChannelCount == 0 ? 12 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 40:
                    this.AddChannels(typeof(InputModuleChannel), serialNumber, this.ChannelCount == 0 ? 13 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 41:
                    this.AddChannels(typeof(VB20SLChannel), serialNumber, this.ChannelCount == 0 ? 12 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 43:
                    switch (vbox.UnitType)
                    {
                        case 41:
                            this.AddChannels(typeof(InternalSlipModuleChannel), serialNumber, this.ChannelCount == 0 ? 5 : this.ChannelCount, isLoggingEnabled);
                            break;

                        case 58:
                            this.AddChannels(typeof(InternalSlipModuleChannel), serialNumber, this.ChannelCount == 0 ? 6 : this.ChannelCount, isLoggingEnabled);
                            break;

                        case 60:
                        case 107:
                            if (this.ChannelCount > 0)
                            {
                                if (vbox is IVBoxApi)
                                {
                                    // API VBoxes get no logging function and their channels are
                                    // locked against editing and live data.
                                    this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, this.ChannelCount, null);
                                    foreach (var channel in this.channels)
                                    {
                                        SetChannelEditStatus(channel, false, false);
                                    }
                                }
                                else
                                {
                                    this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, this.ChannelCount, isLoggingEnabled);
                                }
                            }
                            else if (vbox.Version.CompareTo(new Version(1, 9, 0)) >= 0)
                            {
                                this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 12, isLoggingEnabled);
                            }
                            else if (vbox.Version.CompareTo(new Version(1, 8, 14)) >= 0)
                            {
                                this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 7, isLoggingEnabled);
                            }
                            else
                            {
                                this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 5, isLoggingEnabled);
                            }

                            break;

                        default:
                            // An internal slip module on any other VBox type is rejected, so
                            // construction fails rather than building the wrong channels.
                            throw new ArgumentException(
                                "Unhandled Vbox type with InternalSlipModule in Melmevo.VBox.Setup.CanModule.cs - 0x" + vbox.UnitType.ToString("X2"));
                    }

                    break;

                case 58:
                    this.AddChannels(typeof(VB20SL3Channel), serialNumber, this.ChannelCount == 0 ? 13 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 63:
                    if (this.ChannelCount > 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, this.ChannelCount, isLoggingEnabled);
                    }
                    else if (this.Version.CompareTo(new Version(1, 1)) < 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 8, isLoggingEnabled);
                    }
                    else if (this.Version.CompareTo(new Version(3, 0)) < 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 11, isLoggingEnabled);
                    }
                    else if (this.Version.CompareTo(new Version(4, 0)) < 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 14, isLoggingEnabled);
                    }
                    else
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 16, isLoggingEnabled);
                    }

                    break;

                case 77:
                    this.AddChannels(typeof(InternalLaneDepartureChannel), serialNumber, this.ChannelCount == 0 ? 4 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 85:
                    this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, this.ChannelCount == 0 ? 10 : this.ChannelCount, isLoggingEnabled);
                    foreach (var channel in this.channels)
                    {
                        // These channels are read-only but still allow live data.
                        SetChannelEditStatus(channel, false, true);
                    }

                    break;

                case 87:
                    if (this.ChannelCount > 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, this.ChannelCount, isLoggingEnabled);
                    }
                    else if (vbox.Version.CompareTo(new Version(1, 8, 14)) >= 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 10, isLoggingEnabled);
                    }
                    else if (vbox.Version.CompareTo(new Version(1, 5, 1)) >= 0)
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 9, isLoggingEnabled);
                    }
                    else
                    {
                        this.AddChannels(typeof(InternalVehicleSeparationChannel), serialNumber, 8, isLoggingEnabled);
                    }

                    foreach (var channel in this.channels)
                    {
                        SetChannelEditStatus(channel, false, true);
                    }

                    break;

                case 98:
                    this.AddChannels(typeof(ImuChannel), serialNumber, this.ChannelCount == 0 ? 3 : this.ChannelCount, isLoggingEnabled);
                    break;

                case 101:
                    {
                        this.AddChannels(typeof(ImuChannel), serialNumber, this.ChannelCount == 0 ? 4 : this.ChannelCount, isLoggingEnabled);
                        // Channels are read-only when extraInfo[5] is between 3 and 7 inclusive.
                        // Otherwise they stay editable.
                        var isReadOnly = extraInfo.Length > 5 && extraInfo[5] >= 3 && extraInfo[5] <= 7;
                        foreach (var channel in this.channels)
                        {
                            SetChannelEditStatus(channel, !isReadOnly, true);
                        }

                        break;
                    }

                case 30:
                case 103:
                case 104:
                    break;

                default:
                    // An unknown unit type fails construction. Types 30, 103 and 104 are accepted
                    // above with no channels.
                    throw new ArgumentException("Unhandled unit type in Melmevo.VBox.Setup.CanModule.cs - 0x" + this.UnitType.ToString("X2"));
            }

            // Every channel reports to Channel_PropertyChanged, which drives log status checks,
            // live data and applying changes.
            if (this.channels != null)
            {
                foreach (var channel in this.channels)
                {
                    channel.PropertyChanged += this.Channel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Event raised when the data in the channel needs to be read/written
        /// </summary>
        internal event EventHandler<ReadWriteCanChannelEventArgs> ReadWriteChannelData;

        #region *** Properties    ***
        /// <summary>
        /// Gets the target rate can module view model.
        /// </summary>
        /// <value>
        /// The target rate can module view model.
        /// </value>
        public SetCanBaudRateViewModel VehicleCanBaudRateViewModel
        {
            get
            {
                return this.vehicleCanBaudRateViewModel;
            }

            set
            {
                this.vehicleCanBaudRateViewModel = value;
                this.RaisePropertyChanged("VehicleCanBaudRateViewModel");
            }
        }

        /// <summary>
        /// Gets the build number of the module - not currently used, but available if needed
        /// </summary>
        public short BuildNumber { get; private set; }

        /// <summary>
        /// Gets the number of channels the module has
        /// </summary>
        public byte ChannelCount { get; private set; }

        /// <summary>
        /// Gets or sets the channels of the CAN module.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public ObservableCollection<CanModuleChannel> Channels
        {
            get
            {
                // Created on first read so callers never see null, even when the constructor
                // returned early.
                return this.channels ?? (this.channels = new ObservableCollection<CanModuleChannel>());
            }

            set
            {
                this.channels = value;
                this.RaisePropertyChanged("Channels");
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the module is an internal/interface module belonging to another VBox
        /// </summary>
        public bool IsInternalModule { get; private set; }

        /// <summary>
        /// Gets or sets the module data held by the module
        /// </summary>
        public ObservableCollection<byte> ModuleData
        {
            get
            {
                // Defaults to eight zero bytes, matching the eight entries OldModuleData is given
                // in SetModuleDataCopy.
                return this.moduleData ?? (this.moduleData = new ObservableCollection<byte>(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }));
            }

            set
            {
                this.moduleData = value;
                this.RaisePropertyChanged("ModuleData");
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the module data has been changed - either module data and / or a channel
        /// </summary>
        public bool ModuleDataHasChanged
        {
            get
            {
                var channelChanged = false;
                if (this.ModuleData != null && this.OldModuleData != null)
                {
                    // ModuleData holds bytes while OldModuleData holds shorts. A length mismatch
                    // is not treated as a change here, so only the channel flags decide it then.
                    if (this.ModuleData.Count == this.OldModuleData.Length)
                    {
                        for (var i = 0; i < this.ModuleData.Count; i++)
                        {
                            if (this.ModuleData[i] != this.OldModuleData[i])
                            {
                                channelChanged = true;
                                break;
                            }
                        }
                    }
                }

                if (!channelChanged)
                {
                    foreach (var c in this.Channels.Where(c => c.ExtraInformationHasChanged))
                    {
                        channelChanged = true;
                        break;
                    }
                }

                return channelChanged;
            }
        }

        /// <summary>
        /// Gets the module status message fed back from the module
        /// </summary>
        public ModuleStatus ModuleStatus { get; private set; }

        /// <summary>
        /// Gets the module revision number
        /// </summary>
        public double Revision { get; private set; }

        /// <summary>
        /// Gets or sets the selected channel.  To be used when GUI needs to write a particular channel to the module
        /// </summary>
        public CanModuleChannel SelectedChannel
        {
            get
            {
                return this.selectedChannel;
            }

            set
            {
                this.selectedChannel = value;
                this.RaisePropertyChanged("CanExecuteWriteChannelSettings");
                // Forces WPF to re-query CanExecute so the write command enables or disables as
                // soon as the selection changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets a ICommand to set baudrate isxsl only
        /// </summary>
        public ICommand SetVehicleCanBaudRate { get => this.setVehicleCanBaudRate; private set => this.setVehicleCanBaudRate = value; }

        /// <summary>
        /// Gets a value indicating whether [suppports target rate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [suppports target rate]; otherwise, <c>false</c>.
        /// </value>
        public bool SuppportsVehicleBaudRate { get; private set; }

        /// <summary>
        /// Gets the module unit description as per the list in config.xml
        /// </summary>
        public string UnitDescription { get; internal set; }

        /// <summary>
        /// Gets the module version
        /// </summary>
        public override Version Version
        {
            get
            {
                return this.version ?? (this.version = new Version());
            }
        }

        /// <summary>
        /// Gets or sets the vehicle can target rate.
        /// </summary>
        /// <value>
        /// The target rate.
        /// </value>
        public DefaultBaudRate VehicleCanBaudRate
        {
            get
            {
                return this.vehicleCanBaudRate;
            }

            set
            {
                // Writes are ignored unless the baud rate is supported, and an unchanged value
                // does nothing. The byte pairs written below must stay identical to those decoded
                // in VehicleCanBaudDateFromBtr, or a rate would not read back as itself.
                if (this.SuppportsVehicleBaudRate || this.IsVBIISXSL)
                {
                    if (value != this.vehicleCanBaudRate)
                    {
                        this.vehicleCanBaudRate = value;
                        if (!this.IsVBIISXSL)
                        {
                            // _default has no case here, so ModuleData keeps whatever bit timing
                            // was set, for example by the dialog.
                            switch (this.vehicleCanBaudRate)
                            {
                                case DefaultBaudRate._1000:
                                    {
                                        ModuleData[0] = 0x80;
                                        ModuleData[1] = 0x32;
                                        break;
                                    }

                                case DefaultBaudRate._500:
                                    {
                                        ModuleData[0] = 0x81;
                                        ModuleData[1] = 0x32;
                                        break;
                                    }

                                case DefaultBaudRate._250:
                                    {
                                        ModuleData[0] = 0x83;
                                        ModuleData[1] = 0x32;
                                        break;
                                    }

                                case DefaultBaudRate._125:
                                    {
                                        ModuleData[0] = 0x87;
                                        ModuleData[1] = 0x32;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            switch (this.vehicleCanBaudRate)
                            {
                                case DefaultBaudRate._1000:
                                    {
                                        ModuleData[0] = 0x00;
                                        ModuleData[1] = 0x14;
                                        break;
                                    }

                                case DefaultBaudRate._500:
                                    {
                                        ModuleData[0] = 0x00;
                                        ModuleData[1] = 0x1C;
                                        break;
                                    }

                                case DefaultBaudRate._250:
                                    {
                                        ModuleData[0] = 0x01;
                                        ModuleData[1] = 0x1C;
                                        break;
                                    }

                                case DefaultBaudRate._125:
                                    {
                                        ModuleData[0] = 0x03;
                                        ModuleData[1] = 0x1c;
                                        break;
                                    }
                            }
                        }

                        this.RaisePropertyChanged("VehicleCanBaudRate");
                        this.VehicleCanBaudDateFromBtr(moduleData[0], moduleData[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets baud rate in KHz.
        /// </summary>
        public double VehicleCanBaudRateKhz
        {
            get => vehicleCanBaudRateKhz;
            private set
            {
                vehicleCanBaudRateKhz = value;
                this.RaisePropertyChanged("VehicleCanBaudRateKhz");
            }
        }

        /// <summary>
        /// Gets or sets the command to write the channel settings to the module
        /// </summary>
        public ICommand WriteChannelSettings
        {
            get
            {
                return this.writeChannelSettings ??
                       (this.writeChannelSettings = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteWriteChannelSettings, this.CanExecuteWriteChannelSettings));
            }

            set
            {
                this.writeChannelSettings = value;
            }
        }

        /// <summary>
        /// Gets a copy of the module data that was last fed back from the module - useful to compare any changes made as not committed to
        /// module
        /// </summary>
        protected short[] OldModuleData { get; set; }

        protected ObservableCollection<byte> OldModuleDataCopy { get; set; }

        private bool IsVBIISXSL
        {
            get
            {
                // Reading this needs a non-null VBox, or a NullReferenceException is thrown. It
                // selects between the two bit timing tables.
                return this.VBox.UnitType == 0x27 || this.VBox.UnitType == 0x29 || this.VBox.UnitType == 0x30 || this.VBox.UnitType == 0x3E;
            }
        }
        #endregion

        /// <summary>
        /// Writes the module settings to the module.
        /// </summary>
        internal abstract void WriteDataToModule();

        /// <summary>
        /// Writes the module settings to the module through the VBox API.
        /// </summary>
        internal abstract void WriteDataToModuleVboxApi();

        /// <summary>
        /// The can execute write channel settings.
        /// </summary>
        /// <param name="param">
        /// The param.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected virtual bool CanExecuteWriteChannelSettings(object param)
        {
            // Writing needs a selected channel with pending modifications and no operation in
            // progress.
            return this.SelectedChannel != null && this.SelectedChannel.IsModified && !this.IsBusy;
        }

        /// <summary>
        /// The execute write channel settings.
        /// </summary>
        /// <param name="param">
        /// The param.
        /// </param>
        protected virtual void ExecuteWriteChannelSettings(object param)
        {
            // IsBusy is held true for the write so CanExecuteWriteChannelSettings reports false
            // meanwhile.
            this.IsBusy = true;
            this.WriteChannelDataToModule((int)this.SelectedChannel.ChannelIndex);
            this.IsBusy = false;
        }

        /// <summary>
        /// Sets the module data copy index to value
        /// </summary>
        /// <param name="index">
        /// Module bytes can change with serial number range so uses copy of module data with only values that are 
        /// known at this module level
        /// </param>
        /// <param name="value">
        /// THe value to be set into the copy
        /// </param>
        protected virtual void SetModuleDataCopy(int index, short value)
        {
            if (this.OldModuleData == null)
            {
                // Created lazily with eight entries. An index past the end is ignored rather than
                // growing the array.
                this.OldModuleData = new short[8];
            }

            if (index < this.OldModuleData.Length)
            {
                this.OldModuleData[index] = value;
            }
        }

        /// <summary>
        /// Writes the module data to the module
        /// </summary>
        protected bool WriteModuleData()
        {
            var moduleDataChanged = false;
            if (ReadWriteChannelData != null && this.ModuleData != null)
            {
                // With no snapshot, or a length mismatch, the module data is assumed changed and
                // is written.
                if (this.OldModuleData == null || this.ModuleData.Count != this.OldModuleData.Length)
                {
                    moduleDataChanged = true;
                }
                else
                {
                    for (var i = 0; i < this.ModuleData.Count; i++)
                    {
                        if (this.ModuleData[i] != this.OldModuleData[i])
                        {
                            moduleDataChanged = true;
                            break;
                        }
                    }
                }

                if (moduleDataChanged)
                {
                    // Module bytes are written through channel 0 with the ModuleBits flag rather
                    // than a channel's own bits.
                    this.ReadWriteChannelData(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.WriteSingleChannel, 0, CanModuleConfigBits.ModuleBits));
                }
            }

            return moduleDataChanged;
        }

        /// <summary>
        /// Sends instruction to write the channels settings to module - for channels which can not be written while reading/logging
        /// </summary>
        /// <param name="channelNumber">
        /// The number of the channel to write the settings to
        /// </param>
        protected void WriteChannelDataToModule(int channelNumber)
        {
            this.ReadWriteChannelData?.Invoke(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.WriteSingleChannel, channelNumber));
        }

        /// <summary>
        /// Sends instruction to write the channels settings to module - for channels which can not be written while reading/logging
        /// </summary>
        /// <param name="channelNumber">
        /// The number of the channel to write the settings to
        /// </param>
        /// <param name="configBit">Which bit to write to module on the 3 byte chunk for each channel</param>
        protected void WriteChannelDataToModule(int channelNumber, CanModuleConfigBits configBit)
        {
            this.ReadWriteChannelData?.Invoke(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.WriteSingleChannel, channelNumber, configBit));
        }

        /// <summary>
        /// This method adds channels of the passed channel type to the CAN module
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="moduleSerialNumber">
        /// The module serial number.
        /// </param>
        /// <param name="channelCount">The channel count.</param>
        /// <param name="isLoggingEnabled">The is logging enabled.</param>
        private void AddChannels(
            Type channelType, int moduleSerialNumber, int channelCount, Func<CanModuleChannel, bool> isLoggingEnabled)
        {
            // Every channel type passed in must have a public (int index, Func<CanModuleChannel,
            // bool>) constructor, or an ArgumentException is thrown.
            var constructorInfo = channelType.GetConstructor(new[] { typeof(int), typeof(Func<CanModuleChannel, bool>) });
            if (constructorInfo != null)
            {
                for (var i = 0; i < channelCount; i++)
                {
                    this.Channels.Add((CanModuleChannel)constructorInfo.Invoke(new object[] { i, isLoggingEnabled }));
                    this.Channels[this.Channels.Count - 1].IsInternal = this.IsInternalModule;
                }

                if (this.ReadWriteChannelData != null)
                {
                    // Index -1 asks the handler to read every channel just added before their
                    // status is checked.
                    this.ReadWriteChannelData(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.ReadAllChannels, -1));
                    foreach (var channel in this.Channels)
                    {
                        // There is mysterious channel.Status bit - 7 which it gets set after reading alllchannel which this mysterious
                        // bit get falsely pick for rate mode if betsel module is being configured.
                        // Channel status bit 7 seems to be set constantly when menu opens, fixing this by
                        // clearing bit 7 of the channel status and then
                        // writing that individual channel details to the module.
                        if ((channel.Status & 0x80) == 0x80)
                        {
                            // Bit 7 is cleared locally first, so the single channel write that
                            // follows sends the corrected status.
                            channel.Status &= ~0x80;
                            this.ReadWriteChannelData(this, new ReadWriteCanChannelEventArgs(ReadWriteConfig.WriteSingleChannel, (int)channel.ChannelIndex, CanModuleConfigBits.Channel));
                        }

                        // Marked as read even when no handler is attached, since this only runs
                        // after the read request.
                        channel.DataRead = true;
                    }
                }
            }
            else
            {
                throw new ArgumentException(
                    string.Format("Channel type does not have correct constructor in Melmevo.VBox.Setup.CanModule.cs - 0x{0}", channelType));
            }
        }

        /// <summary>
        /// Can execute the set vehicle CAN baud rate command
        /// </summary>
        /// <param name="param"></param>
        /// <returns>true or false</returns>
        private bool CanSetVehicleCanBaudRate(object param)
        {
            return this.SuppportsVehicleBaudRate || this.IsVBIISXSL;
        }

        /// <summary>
        /// The channel PropertyChanged event handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var selectedChannel = sender as CanModuleChannel;
            if (selectedChannel == null)
            {
                // Only channels are subscribed, so any other sender is treated as an error.
                throw new ArgumentException();
            }

            switch (e.PropertyName)
            {
                case "IsBeingLogged":
                    {
                        this.CheckLogEnabledStatus?.Invoke();
                        break;
                    }

                case "IsLiveDataRequired":
                    {
                        //  This somehow has to work with multiple modules.  If we close channel level live data this method is called and then we call again - we need to pass the module
                        //  in here so that the correct module is used when getting readings.  The following code needs to stop the same module being called over and over again so that
                        //  it can get the live data.  There can no doubt be places where this is not optimised - but any other attempt to do something similar has been prevente by
                        //  modules holding onto the previous module instance - this was not even getting disposed of by the run time environment.

                        Task.Factory.StartNew(
                            () =>
                                {
                                    if (selectedChannel.IsLiveDataRequired)
                                    {
                                        //  Need to clear other channels of their live data request.  The code should stop the GetLiveData task
                                        foreach (var channel in this.Channels.Where(c => c.ChannelIndex != selectedChannel.ChannelIndex))
                                        {
                                            channel.ClearLiveDataRequests();
                                        }

                                        if (this.VBox.Port.CanChannelSetupLiveDataRequest(this.SerialNumber, (int)selectedChannel.ChannelIndex))
                                        {
                                            RequestLiveData(
                                                this,
                                                selectedChannel,
                                                this.SerialNumber,
                                                (this.ModuleData[2] & 0x04) == 0x04,
                                                this.VBox.Port,
                                                this.ReadWriteChannelData);
                                        }
                                    }
                                    else
                                    {
                                        this.VBox.Port.CanChannelClearLiveDataRequest();
                                    }
                                });

                        break;
                    }

                case "HasApplyChangesBeenRequested":
                    {
                        // While live data is running, RequestLiveData applies the change between
                        // reads instead, so the port is not written from two places.
                        if (!selectedChannel.IsLiveDataRequired)
                        {
                            ApplyChannelChanges(this, selectedChannel, this.ReadWriteChannelData);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Execute set vehicle CAN baud rate command
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteSetVehicleCanBaudRate(object param)
        {
            if (!this.IsVBIISXSL)
            {
                {
                    // An unrecognised rate opens the dialog at 500 kHz. The chip type and the 16
                    // must match those used in VehicleCanBaudDateFromBtr so the dialog and the
                    // decode agree.
                    this.VehicleCanBaudRateViewModel = new SetCanBaudRateViewModel(new Melmevo.VBox.Setup.BitTimingSetting(moduleData[0], moduleData[1], (double)(this.VehicleCanBaudRate == DefaultBaudRate._default ? 500 : (int)this.VehicleCanBaudRate)), CanChipType.Intel, 16, VehicleCanBaudRateViewModel_OnClose, 25, 1000);
                }
            }
            else
            {
                // ISXSL hosts start the dialog from the kHz value computed from the current bytes,
                // including non-standard rates.
                this.VehicleCanBaudRateViewModel = new SetCanBaudRateViewModel(new BitTimingSetting(moduleData[0], moduleData[1], this.vehicleCanBaudRateKhz), CanChipType.Intel, 16, VehicleCanBaudRateViewModel_OnClose, 25, 1000);
            }
        }

        /// <summary>
        /// Gets the vehicle CAN baud rate matching the bit timing registers and updates the baud rate in KHz.
        /// </summary>
        /// <param name="btr0">The BTR0.</param>
        /// <param name="btr1">The BTR1.</param>
        private DefaultBaudRate VehicleCanBaudDateFromBtr(byte btr0, byte btr1)
        {
            // Any pair not in the table gives _default, but the kHz value below is still computed
            // from the raw bytes.
            var vehicleCanBaudRate = DefaultBaudRate._500;
            if (!this.IsVBIISXSL)
            {
                if (btr1 == 0x32)
                {
                    switch (btr0)
                    {
                        case 128:
                            {
                                vehicleCanBaudRate = DefaultBaudRate._1000;
                                break;
                            }

                        case 129:
                            {
                                vehicleCanBaudRate = DefaultBaudRate._500;
                                break;
                            }

                        case 131:
                            {
                                vehicleCanBaudRate = DefaultBaudRate._250;
                                break;
                            }

                        case 135:
                            {
                                vehicleCanBaudRate = DefaultBaudRate._125;
                                break;
                            }

                        default:
                            {
                                vehicleCanBaudRate = DefaultBaudRate._default;
                                break;
                            }
                    }
                }
                else
                {
                    vehicleCanBaudRate = DefaultBaudRate._default;
                }
            }
            else
            {
                if (btr0 == 0x00 && btr1 == 0x14)
                {
                    vehicleCanBaudRate = DefaultBaudRate._1000;
                }
                else if (btr0 == 0x00 && btr1 == 0x1c)
                {
                    vehicleCanBaudRate = DefaultBaudRate._500;
                }
                else if (btr0 == 0x01 && btr1 == 0x1c)
                {
                    vehicleCanBaudRate = DefaultBaudRate._250;
                }
                else if (btr0 == 0x03 && btr1 == 0x1c)
                {
                    vehicleCanBaudRate = DefaultBaudRate._125;
                }
                else
                {
                    vehicleCanBaudRate = DefaultBaudRate._default;
                }
            }

            // This is computed for every byte pair, so VehicleCanBaudRateKhz also reflects custom
            // timings that map to _default.
            VehicleCanBaudRateKhz = CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16, btr0, btr1).BaudRateKHz;
            return vehicleCanBaudRate;
        }

        /// <summary>
        /// OnSaveWindow Close event handler.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event argument.</param>
        private void VehicleCanBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
        {
            if (e.BitTimingSetting != null)
            {
                // The dialog bytes are stored before the setter runs. For a standard rate the
                // setter rewrites the same pair, and for _default it leaves them as they are.
                ModuleData[0] = e.BitTimingSetting.Btr[0];
                ModuleData[1] = e.BitTimingSetting.Btr[1];
                this.VehicleCanBaudRate = VehicleCanBaudDateFromBtr(e.BitTimingSetting.Btr[0], e.BitTimingSetting.Btr[1]);
            }

            // Clearing the view model closes the dialog whether it was confirmed or cancelled.
            this.VehicleCanBaudRateViewModel = null;
        }

        /// <summary>
        /// The get live data.
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="isMelmevoFloat">The is melmevo float.</param>
        /// <param name="port">The port.</param>
        /// <param name="readWriteChannelData">The read write channel data.</param>
        private static void GetLiveData(CanBaseModule module, CanModuleChannel channel, int serialNumber, bool isMelmevoFloat, ComPort port, EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData)
        {
            if (port.IsReceivingComms)
            {
                // Standard protocol traffic is quietened so the live data request gets the port.
                port.SetQuietNoWaitForResponse_StandardProtocol(true);
            }

            float liveDataValue;
            if (port.CanChannelRequestLiveData(serialNumber, (int)channel.ChannelIndex, isMelmevoFloat, out liveDataValue))
            {
                // The raw value is converted back through the old offset and scale, then forward
                // through the new ones. For example, raw 12 with old offset 2 and old scale 5
                // gives (12 - 2) / 5 = 2, and with new scale 10 and offset 1 this becomes 21. An
                // old scale of 0 skips the division.
                double value = liveDataValue;
                value -= channel.OldOffset.Value;
                if (channel.OldScale.Value != 0)
                {
                    value /= channel.OldScale.Value;
                }

                value *= channel.Scale;
                value += channel.Offset;
                channel.LiveData = value;
                // Polls about five times a second.
                Thread.Sleep(200);
                // The next poll is started from the UI thread. The loop continues while
                // IsLiveDataRequired stays true.
                Application.Current.Dispatcher.Invoke(
                    () =>
                        {
                            RequestLiveData(
                                module,
                                channel,
                                serialNumber,
                                isMelmevoFloat,
                                port,
                                readWriteChannelData);
                        });
            }
            else
            {
                // A failed read stops polling and blanks the display.
                channel.IsLiveDataRequired = false;
                channel.LiveData = null;
            }
        }

        /// <summary>
        /// The set channel edit status.
        /// </summary>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <param name="canEdit">
        /// The can edit.
        /// </param>
        /// <param name="supportsLiveData">Whether the module supports live data display</param>
        public static void SetChannelEditStatus(CanModuleChannel channel, bool canEdit, bool supportsLiveData = true)
        {
            // Name, units, scale and offset are always locked or unlocked together.
            channel.CanEditName = canEdit;
            channel.CanEditUnits = canEdit;
            channel.CanEditScale = canEdit;
            channel.CanEditOffset = canEdit;
            channel.IsLiveDataSupported = supportsLiveData;
        }

        /// <summary>
        /// The request live data.
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="isMelmevoFloat">The is melmevo float.</param>
        /// <param name="port">The port.</param>
        /// <param name="readWriteChannelData">The read write channel data.</param>
        private static void RequestLiveData(CanBaseModule module, CanModuleChannel channel, int serialNumber, bool isMelmevoFloat, ComPort port, EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData)
        {
            if (channel.HasApplyChangesBeenRequested)
            {
                // The live request is cleared before writing so the write does not collide with
                // polling.
                port.CanChannelClearLiveDataRequest();
                ApplyChannelChanges(module, channel, readWriteChannelData);

                // Only resetup the live data if we actually applied the settings because
                // of the inhibition of changes while reading/logging data, we may not be able to apply the live data settings
                // so the following check prevents the messing up of live data bits set on module
                if (!channel.IsModified)
                {
                    port.CanChannelSetupLiveDataRequest(serialNumber, (int)channel.ChannelIndex);
                }
            }

            // Each pass starts one more GetLiveData task, which in turn calls back here, forming
            // the polling loop.
            if (channel.IsLiveDataRequired)
            {
                Task.Factory.StartNew(
                    () =>
                    {
                        GetLiveData(module, channel, serialNumber, isMelmevoFloat, port, readWriteChannelData);
                    });
            }
        }

        /// <summary>
        /// Applies the channel changes.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="readWriteChannelData">The read write channel data.</param>
        private static void ApplyChannelChanges(CanBaseModule module, CanModuleChannel channel, EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData)
        {
            if (readWriteChannelData != null)
            {
                readWriteChannelData(module, new ReadWriteCanChannelEventArgs(ReadWriteConfig.WriteSingleChannel, channel.ChannelIndex));
            }

            // IsModified is false only once the write has been accepted. While it stays true, the
            // request flag is kept so the change is retried.
            if (!channel.IsModified)
            {
                channel.RequestRaisePropertyChanged("IsModified");
                channel.RequestRaisePropertyChanged("IsExtraInformationModified");
                channel.HasApplyChangesBeenRequested = false;
            }
        }
    }
}
