using Melmevo.Core;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Shared_Structures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Melmevo.Core;
    using Melmevo.FileRoutines.Win;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.VBox.Setup.Shared_Structures;

    /// <summary>
    /// Class <c>ViewModel</c> is an MVVM view model for the module
    /// </summary>
    /// <seealso cref="Melmevo.VBox.Setup.MelmevoModule" />
    [MelmevoModuleAttribute(UnitType = new short[] { 0x13AA, 0x2030, 0x20AA })]
    public class ViewModel : MelmevoModule
    {
        /// <summary>
        /// The backup model
        /// </summary>
        private Model _backupModel;
        
        /// <summary>
        /// The model
        /// </summary>
        private Model _model;

        /// <summary>
        /// The brake trigger setup
        /// </summary>
        private BrakeTriggerSettings brakeTriggerSetup;

        /// <summary>
        /// The channels
        /// </summary>
        private ObservableCollection<FimChannelDefinition> channels;

        /// <summary>
        /// The selected channel
        /// </summary>
        private ExternalModuleChannelDefinition selectedChannel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class.
        /// </summary>
        /// <param name="moduleSetup">The module setup.</param>
        [ImportingConstructorAttribute]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup) : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // The constructor relies on the base class having already filled _model from the unit,
            // because CreateChannels reads from it.
            this.CreateChannels();
        }

        #region Public Properties

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public override Version Version
        {
            get
            {
                // The major and minor versions come from bytes 1 and 2 of the version string; byte
                // 0 is not used.
                return new Version(this._model.eeprom.EepromVersionString[1], this._model.eeprom.EepromVersionString[2]);
            }
        }

        /// <summary>
        /// Gets the available baud rates.
        /// </summary>
        /// <value>
        /// The available baud rates.
        /// </value>
        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates
        {
            get
            {
                return new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate> { DefaultBaudRate.Baud1Mb, DefaultBaudRate.Baud500k, DefaultBaudRate.Baud250k, DefaultBaudRate.Baud125k });
            }
        }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public DefaultBaudRate BaudRate
        {
            get
            {
                // A stored baud code that is not defined is shown as 500k, but it is not written
                // back until the user sets a value.
                return Enum.IsDefined(typeof(DefaultBaudRate), (int)this._model.eeprom.VBoxCanSettings.Baud) ? (DefaultBaudRate)this._model.eeprom.VBoxCanSettings.Baud : DefaultBaudRate.Baud500k;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Baud = (ushort)value;
                this.RaisePropertyChanged("BaudRate");
            }
        }

        /// <summary>
        /// Gets or sets the brake trigger.
        /// </summary>
        /// <value>
        /// The brake trigger.
        /// </value>
        public BrakeTriggerSettings BrakeTriggerSetup
        {
            get
            {
                return this.brakeTriggerSetup;
            }

            set
            {
                this.brakeTriggerSetup = value;
                this.RaisePropertyChanged("BrakeTriggerSetup");
            }
        }

        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public ObservableCollection<FimChannelDefinition> Channels
        {
            get
            {
                return this.channels;
            }

            set
            {
                this.channels = value;
                this.RaisePropertyChanged("Channels");
            }
        }

        /// <summary>
        /// Gets or sets the conversion identifier.
        /// </summary>
        /// <value>
        /// The conversion identifier.
        /// </value>
        public uint ConversionIdentifier
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.ConversionIdentifier;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.ConversionIdentifier = value;
                this.RaisePropertyChanged("ConversionIdentifier");
                // The clamp to (1 << 29) - 1 = 536,870,911 is queued on the UI dispatcher, so the
                // bound UI first takes the typed value and then receives the corrected one.
                this.UiDispatcher.BeginInvoke(
                    (CheckValue)(() =>
                    {
                        // Using UI dispatcher to change this property will call its setter 2nd time
                        if (this._model.eeprom.VBoxCanSettings.ConversionIdentifier > ((1 << 29) - 1))
                        {
                            // This re-enters the setter, which queues one more check; that check
                            // passes and the recursion stops there.
                            this.ConversionIdentifier = (1 << 29) - 1;
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets or sets the data format.
        /// </summary>
        /// <value>
        /// The data format.
        /// </value>
        public CanModuleDataType DataFormat
        {
            get
            {
                return Enum.IsDefined(typeof(CanModuleDataType), (int)this._model.eeprom.ModuleData[2]) ? (CanModuleDataType)this._model.eeprom.ModuleData[2] : CanModuleDataType.Normal;
            }

            set
            {
                this._model.eeprom.ModuleData[2] = (byte)value;
                this.RaisePropertyChanged("DataFormat");
            }
        }

        /// <summary>
        /// Gets or sets the log rate.
        /// </summary>
        /// <value>
        /// The log rate.
        /// </value>
        public byte LogRate
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.LogRate;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.LogRate = value;
                this.RaisePropertyChanged("LogRate");
            }
        }

        /// <summary>
        /// Gets the maximum Tx Count.
        /// </summary>
        /// <value>
        /// The maximum Tx Count.
        /// </value>
        public byte MaximumTxCount
        {
            get
            {
                // Unit type 19 allows up to 4 transmissions; other unit types allow 5.
                return this.UnitType == 19 ? (byte)4 : (byte)5;
            }
        }

        /// <summary>
        /// Gets or sets the output mode.
        /// </summary>
        /// <value>
        /// The output mode.
        /// </value>
        public CANModes OutputMode
        {
            get
            {
                return Enum.IsDefined(typeof(CANModes), (int)this._model.eeprom.VBoxCanSettings.Mode) ? (CANModes)this._model.eeprom.VBoxCanSettings.Mode : CANModes.Broadcast;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Mode = (byte)value;
                this.RaisePropertyChanged("OutputMode");
            }
        }

        /// <summary>
        /// Gets or sets the selected channel.
        /// </summary>
        /// <value>
        /// The selected channel.
        /// </value>
        public ExternalModuleChannelDefinition SelectedChannel
        {
            get
            {
                return this.selectedChannel;
            }

            set
            {
                this.selectedChannel = value;
                this.RaisePropertyChanged("SelectedChannel");
            }
        }

        /// <summary>
        /// Gets or sets the timer - can transmit updates defined after how many transmits
        /// </summary>
        /// <value>
        /// The timer.
        /// </value>
        public ushort TimerMilliSeconds
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.Timer;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Timer = value;
                this.RaisePropertyChanged("TimerMilliSeconds");
            }
        }

        /// <summary>
        /// Gets or sets the Tx count.
        /// </summary>
        /// <value>
        /// The Tx count.
        /// </value>
        public byte TxCount
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.TxCount;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.TxCount = value;
                this.RaisePropertyChanged("TxCount");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use extended identifiers].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use extended identifiers]; otherwise, <c>false</c>.
        /// </value>
        public bool UseExtendedIdentifiers
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.ExtendedIdents != 0;
            }

            set
            {
                // The value is stored as 0xFF or 0; any nonzero value reads back as true.
                this._model.eeprom.VBoxCanSettings.ExtendedIdents = value ? byte.MaxValue : (byte)0;
                this.RaisePropertyChanged("UseExtendedIdentifiers");
                // Extended identifiers raise the identifier limits for every channel and for the
                // brake trigger, so the flag is passed on to each of them.
                if (this.channels != null)
                {
                    foreach (var channel in this.channels)
                    {
                        channel.IsExtended = value;
                    }
                }

                if (this.brakeTriggerSetup != null)
                {
                    this.brakeTriggerSetup.IsExtended = value;
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Begins the edit.
        /// </summary>
        public override void BeginEdit()
        {
            if (!this.IsEditing)
            {
                // The backup is a byte copy of the current image, so later edits to _model do not
                // affect it.
                this._backupModel = new Model(StructureFunctions.StructureToByteArray(this._model.eeprom));
                this.IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels the edit.
        /// </summary>
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                this.CancelEdit(ref this._model, ref this._backupModel);
                // The channels are rebuilt from the restored model, because the old channel
                // objects still hold the edited values.
                this.CreateChannels();
            }
        }

        /// <summary>
        /// Ends the edit.
        /// </summary>
        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                // The backup is replaced with an image built from zero bytes.
                this._backupModel = new Model(new byte[0]);
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Re-create the eeprom with byte array
        /// </summary>
        public override void ReCreateModel(IEnumerable<byte> data)
        {
            this._model = new Model(data.ToArray());
        }

        #endregion Public Methods

        /// <summary>
        /// Creates the model.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            this.CreateCopyOfOriginalEeprom(data);
        }

        #region Protected Methods

        /// <summary>
        /// Executes the command to load the settings.
        /// </summary>
        /// <param name="param">The param.</param>
        protected override void ExecuteLoadSettings(object param)
        {
            // 170 is passed as given to the base loader, and the channels are rebuilt after
            // loading.
            this.LoadStandAloneModuleSettings(this.CreateChannels, true, 170);
        }

        /// <summary>
        /// Executes the command to save the settings.
        /// </summary>
        /// <param name="param">The param.</param>
        protected override void ExecuteSaveSettings(object param)
        {
            var isSuccess = MelmevoSettingsFiles.Save(this.UnitType, this.SubType, this.Version, this.SerialNumber, this.GetEepromDataAsByteList().ToArray());

            this.OnSettingsSaved(isSuccess);
        }

        /// <summary>
        /// Gets the eeprom data as a byte array
        /// </summary>
        /// <returns>
        /// A List of bytes
        /// </returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            return new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom));
        }

        /// <summary>
        /// Gets the size of the eeprom.
        /// </summary>
        /// <returns>
        /// Int. Size
        /// </returns>
        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(this._model.eeprom);
        }

        /// <summary>
        /// Sets the EEPROM special code.
        /// This should be overridden to restore any 'special' data within the eeprom that's not shown as a property
        /// e.g. the Special GPS Code
        /// </summary>
        /// <param name="data">The data.</param>
        /// <exception cref="ArgumentException">SetEepromSpecialCode length of data does not match EEPROM structure</exception>
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // The incoming image must be at least as large as the struct; extra bytes are allowed.
            if (data.Count < this.GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // The first 4 bytes of the unit's own memory are downloaded and overwrite the start of
            // the image, so those bytes always come from the device rather than from the file.
            List<byte> response = this.Port.DownloadFromUnit_StandardProtocol(0, 4);
            for (int i = 0; i < response.Count; i++)
            {
                data[i] = response[i];
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Creates the channels.
        /// </summary>
        private void CreateChannels()
        {
            var tempChannels = new List<FimChannelDefinition>();

            for (var i = 0; i < 4; i++)
            {
                var availableTypes = new List<FimDataType> { FimDataType.Frequency, FimDataType.Speed, FimDataType.VehicleSeparation, FimDataType.VehicleSeparationMph, FimDataType.RPM };
                // Only channel 1 offers Fuel, and only channel 2 offers FuelUsed; the save handler
                // relies on the same indexes.
                if (i == 1)
                {
                    availableTypes.Add(FimDataType.Fuel);
                }
                else if (i == 2)
                {
                    availableTypes.Add(FimDataType.FuelUsed);
                }

                // Channel i uses CAN slot i, so only slots 0 to 3 of the 8 are used here.
                tempChannels.Add(new FimChannelDefinition(this._model.eeprom.Channel[i], this._model.eeprom.FimSettings[i], this._model.eeprom.CanSlotConfiguration[i], availableTypes, this.UseExtendedIdentifiers, this.UiDispatcher));
            }

            foreach (var channel in tempChannels)
            {
                channel.PropertyChanged += this.HandleChannelPropertyChanged;
            }

            this.Channels = new ObservableCollection<FimChannelDefinition>(tempChannels);

            // The brake trigger exists only for unit type 32; on other units BrakeTriggerSetup
            // stays null.
            if (this.UnitType == 32)
            {
                this.BrakeTriggerSetup = new BrakeTriggerSettings(this._model.eeprom.VBoxCanSettings.BrakeTriggerIdentifier, this._model.eeprom.VBoxCanSettings.BrakeTriggerByte, this._model.eeprom.VBoxCanSettings.BrakeTriggerBit, this._model.eeprom.VBoxCanSettings.BrakeTriggerPolarity != 0, this.UseExtendedIdentifiers, this.UiDispatcher);
                this.BrakeTriggerSetup.PropertyChanged += this.HandleBrakeTriggerChanged;
            }
        }

        /// <summary>
        /// Handles the channel property changed.
        /// </summary>
        /// <param name="s">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void HandleChannelPropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every change to any channel rewrites all four channels in the image, so the image
            // never goes out of step with the channel list.
            for (var i = 0; i < this.channels.Count; i++)
            {
                this._model.eeprom.Channel[i].Name.Data = this.channels[i].Name;
                this._model.eeprom.Channel[i].Units.Data = this.channels[i].Units;
                this._model.eeprom.Channel[i].ScaleOffset.Scale = (float)this.channels[i].Scale;
                this._model.eeprom.Channel[i].ScaleOffset.Offset = (float)this.channels[i].Offset;
                // .Value throws if a channel's identifier is null.
                this._model.eeprom.CanSlotConfiguration[i].RequestIdentifier = this.channels[i].RequestIdentifier.Value;
                this._model.eeprom.CanSlotConfiguration[i].ResponseIdentifier = this.channels[i].ResponseIdentifier.Value;
                // Fuel is saved under code 6; the channel constructor reads code FuelUsed back as
                // Fuel on a channel that offers Fuel.
                this._model.eeprom.FimSettings[i].DataType = this.channels[i].Type == FimDataType.Fuel ? (byte)6 : (byte)this.channels[i].Type;
                this._model.eeprom.FimSettings[i].PulsesPerRevolution = this.channels[i].PulsesPerRevolution;
                this._model.eeprom.FimSettings[i].WheelDiameter = this.channels[i].WheelDiameter;
                var extraInfoOffsetTwelve = this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[4];
                // Only bit 0x10 is changed; the other bits of ExtraInfo[4] are kept.
                extraInfoOffsetTwelve = this.channels[i].ResetOnBrakeTrigger ? (ushort)(extraInfoOffsetTwelve | 0x10) : (ushort)(extraInfoOffsetTwelve & ~0x10);
                this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[4] = extraInfoOffsetTwelve;
                // This recomputes the scale from pulses per cc and overrides the scale copied
                // above. For example, with UK gallons at 1 pulse per cc: 1 / ((1000 /
                // 0.2199687986) * 1) ≈ 0.00022.
                if (i == 1 && this.channels[i].Type == FimDataType.Fuel)
                {
                    double conversionFactor = 1;
                    if (string.Equals(this.channels[i].Units, BaseModulesResources.FuelUnitsGallonUK))
                    {
                        conversionFactor = 0.2199687986;
                    }

                    if (string.Equals(this.channels[i].Units, BaseModulesResources.FuelUnitsGallonUS))
                    {
                        conversionFactor = 0.2641720524;
                    }

                    var pulsesPerCc = this.channels[i].PulsesPerCc;
                    conversionFactor = 1000 / conversionFactor;
                    conversionFactor = 1 / (conversionFactor * pulsesPerCc);
                    this._model.eeprom.Channel[i].ScaleOffset.Scale = (float)conversionFactor;
                }

                if (i == 2 && this.channels[i].Type == FimDataType.FuelUsed)
                {
                    // The speed source is shifted into the top 4 bits and the smoothing is ORed
                    // into the low 12 bits, the reverse of the channel constructor.
                    this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[2] = (byte)this.channels[i].SpeedSource.Value;
                    this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[2] = (ushort)(this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[2] << 12);
                    this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[2] = (ushort)(this._model.eeprom.Channel[i].ExtraInformationAndStatus.ExtraInfo[2] | this.channels[i].Smoothing.Value);
                    // The factor starts at 3600 for per-hour units, then applies the gallon
                    // conversion, matching GetPulsesPerCCScale.
                    var conversionFactor = 3600.0;
                    if (string.Equals(this.channels[i].Units, BaseModulesResources.GallonPerHourUK))
                    {
                        conversionFactor *= 0.2199687986;
                    }

                    if (string.Equals(this.channels[i].Units, BaseModulesResources.GallonPerHourUS))
                    {
                        conversionFactor *= 0.2641720524;
                    }

                    var pulsesPerCc = this.channels[i].PulsesPerCc;
                    conversionFactor = 1000 / conversionFactor;
                    conversionFactor = 1 / (conversionFactor * pulsesPerCc);
                    this._model.eeprom.Channel[i].ScaleOffset.Scale = (float)conversionFactor;
                }
            }
        }

        /// <summary>
        /// Handles the brake trigger changed.
        /// </summary>
        /// <param name="s">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void HandleBrakeTriggerChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // All four fields are copied whichever property changed.
            this._model.eeprom.VBoxCanSettings.BrakeTriggerIdentifier = this.brakeTriggerSetup.BrakeTriggerIdentifier;
            this._model.eeprom.VBoxCanSettings.BrakeTriggerByte = this.brakeTriggerSetup.BrakeTriggerByte;
            this._model.eeprom.VBoxCanSettings.BrakeTriggerBit = this.brakeTriggerSetup.BrakeTriggerBit;
            this._model.eeprom.VBoxCanSettings.BrakeTriggerPolarity = this.brakeTriggerSetup.BrakeTriggerPolarity ? (byte)1 : (byte)0;
        }

        #region Delegates

        /// <summary>
        /// Dispatch on the ui thread
        /// </summary>
        private delegate void CheckValue();

        #endregion Delegates

        #endregion Private Methods
    }
}
