using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading; 
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Registers this view model only for unit type 3888.
    /// </summary>
    [MelmevoModule(UnitType = new short[] { 3888 })]
    public partial class ViewModel : MelmevoModule
    {
        #region Fields

        // Snapshot taken by BeginEdit and restored by CancelEdit.
        private Model _backupModel;

        private Model _model;
        private ObservableCollection<ExternalModuleChannelDefinition> channels;
        private ExternalModuleChannelDefinition selectedChannel;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class.
        /// </summary>
        /// <param name="moduleSetup">The module setup.</param>
        [ImportingConstructor]
        public ViewModel(
            [Import("ModuleSetup")]
            ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Reads _model, so the base constructor must already have created the model through
            // CreateModel.
            CreateChannels();
        }
        #endregion

        private delegate void CheckValue();

        #region Properties
        // Derived from the version string bytes stored in the EEPROM image.
        public override Version Version { get { return GetVersion(_model.eeprom.EepromVersionString); } }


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
                return new ReadOnlyCollection<DefaultBaudRate>(
                    new List<DefaultBaudRate>
                    {
                        DefaultBaudRate.Baud1000, 
                        DefaultBaudRate.Baud500, 
                        DefaultBaudRate.Baud250, 
                        DefaultBaudRate.Baud125 
                    });
            }
        }

        /// <summary>
        /// Gets or sets the baud rate for output.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public DefaultBaudRate BaudRate
        {
            get
            {
                // An unrecognised stored baud value shows as 500 without changing the stored value
                // until the user sets one.
                return Enum.IsDefined(typeof(DefaultBaudRate), (int)_model.eeprom.VBoxCanSettings.Baud)
                           ? (DefaultBaudRate)_model.eeprom.VBoxCanSettings.Baud
                           : DefaultBaudRate.Baud500;
            }

            set
            {
                _model.eeprom.VBoxCanSettings.Baud = (UInt16)value;
                RaisePropertyChanged("BaudRate");
            }
        }
        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public ObservableCollection<ExternalModuleChannelDefinition> Channels
        {
            get
            {
                return channels;
            }
            set
            {
                channels = value;
                RaisePropertyChanged("Channels");
            }
        }
        /// <summary>
        /// Gets or sets the conversion identifier.
        /// </summary>
        /// <value>
        /// The conversion identifier.
        /// </value>
        public double ConversionIdentifier
        {
            get
            {
                return _model.eeprom.ConversionIdentifier;
            }

            set
            {
                // The cast truncates any fraction and the value is stored before the range check
                // runs.
                _model.eeprom.ConversionIdentifier = (UInt32)value;
                RaisePropertyChanged("ConversionIdentifier");

                // The clamp is queued on the UI dispatcher so it runs after the binding has
                // finished this set; setting the property again inside the setter would re-enter
                // while the binding is still updating.
                CheckValue check = delegate
                {
                    // 0x1FFFFFFF is the largest 29-bit extended CAN identifier, so e.g. 0x20000000
                    // becomes 0x1FFFFFFF.
                    if (_model.eeprom.ConversionIdentifier > 0x1FFFFFFF)
                    {
                        ConversionIdentifier = 0x1FFFFFFF;
                    }
                };
                UiDispatcher.BeginInvoke(check);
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
                // Byte 2 of ModuleData holds the data format; undefined values show as Motorola.
                return Enum.IsDefined(typeof(CanModuleDataType), (int)_model.eeprom.ModuleData[2])
                           ? (CanModuleDataType)_model.eeprom.ModuleData[2]
                           : CanModuleDataType.Motorola;
            }

            set
            {
                _model.eeprom.ModuleData[2] = (byte)value;
                RaisePropertyChanged("DataFormat");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewModel"/> is packed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if packed; otherwise, <c>false</c>.
        /// </value>
        public bool IsPacked
        {
            get
            {
                return _model.eeprom.IsPacked != 0;
            }

            set
            {
                // True is stored as 0xFF, but any non-zero byte reads back as true.
                _model.eeprom.IsPacked = value ? (byte)0xFF : (byte)0x00;
                RaisePropertyChanged("IsPacked");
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
                return Enum.IsDefined(typeof(CANModes), (int)_model.eeprom.VBoxCanSettings.Mode)
                           ? (CANModes)_model.eeprom.VBoxCanSettings.Mode
                           : CANModes.OutputDisabled;
            }
            set
            {
                _model.eeprom.VBoxCanSettings.Mode = (byte)value;
                RaisePropertyChanged("OutputMode");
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
                return selectedChannel;
            }
            set
            {
                selectedChannel = value;
                RaisePropertyChanged("SelectedChannel");
            }
        }

        /// <summary>
        /// Gets or sets the timer milli seconds.
        /// </summary>
        /// <value>
        /// The timer milli seconds.
        /// </value>
        public UInt16 TimerMilliSeconds
        {
            get
            {
                return _model.eeprom.VBoxCanSettings.Timer;
            }
            set
            {
                _model.eeprom.VBoxCanSettings.Timer = value;
                RaisePropertyChanged("TimerMilliSeconds");
            }
        }

        /// <summary>
        /// Gets or sets the tx count.
        /// </summary>
        /// <value>
        /// The tx count.
        /// </value>
        public byte TxCount
        {
            get
            {
                return _model.eeprom.VBoxCanSettings.TxCount;
            }
            set
            {
                _model.eeprom.VBoxCanSettings.TxCount = value;
                RaisePropertyChanged("TxCount");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use extended identifiers].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use extended identifiers]; otherwise, <c>false</c>.
        /// </value>
        public bool UseExtendedIdentifiers
        {
            get
            {
                return _model.eeprom.VBoxCanSettings.ExtendedIdents != 0;
            }
            set
            {
                _model.eeprom.VBoxCanSettings.ExtendedIdents = value ? (byte)0xFF : (byte)0x00;
                RaisePropertyChanged("UseExtendedIdentifiers");
                // Channels may not exist yet, and every channel must follow the module-wide
                // identifier setting.
                if (channels != null)
                {
                    foreach (var channel in channels)
                    {
                        channel.IsExtended = value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Starts an edit operation.
        /// </summary>
        public override void BeginEdit()
        {
            // Only the first BeginEdit takes a snapshot, so nested calls keep the original state.
            if (!IsEditing)
            {
                // Serialising and re-parsing gives a deep copy, so the backup shares no arrays
                // with the live model.
                _backupModel = new Model(StructureFunctions.StructureToByteArray(_model.eeprom));
                IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels changes made to the module.
        /// </summary>
        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // The model is swapped back, so the channel objects must be rebuilt to show the
                // restored values.
                CancelEdit(ref _model, ref _backupModel);
                CreateChannels();
            }
        }

        /// <summary>
        /// Ends an edit operation.
        /// </summary>
        public override void EndEdit()
        {
            if (IsEditing)
            {
                // Parsing an empty array leaves the backup as a default struct that holds no
                // previous state.
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        /// <summary>
        /// Creates the model required. This method is virtual so each module can 
        /// create the correct model.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void CreateModel(byte[] data)
        {
            _model = new Model(data);
            // The base keeps the untouched bytes for comparison with later edits.
            base.CreateCopyOfOriginalEeprom(data);
        }

        /// <summary>
        /// Executes the load operation. Override this method to provide a custom
        /// operation
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void ExecuteLoadSettings(object param)
        {
            // CreateChannels runs after the load so the channel list reflects the loaded image.
            LoadStandAloneModuleSettings(CreateChannels, true, 0xAA);       
        }

        /// <summary>
        /// Executes the Save operation. Override this method to provide a custom
        /// operation. 
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void ExecuteSaveSettings(object param)
        {
            // Save the settings to file
            OnSettingsSaved(
                MelmevoSettingsFiles.Save(
                    UnitType, SubType, Version, SerialNumber, GetEepromDataAsByteList().ToArray()));
        }

        /// <summary>
        /// Gets the eeprom data as byte list. Override this method to provide a custom
        /// operation. 
        /// </summary>
        /// <returns>EEPROM data as a byte list.</returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            return new List<byte>(StructureFunctions.StructureToByteArray(_model.eeprom));
        }

        /// <summary>
        /// Gets the size of the required eeprom as defined by the model.
        /// </summary>
        /// <returns>Size of internal Eeprom.</returns>
        protected override int GetEepromSize()
        {
            // Marshalled size of the packed struct, which the unit's EEPROM image is expected to
            // match.
            return Marshal.SizeOf(_model.eeprom);
        }

        /// <summary>
        /// Sets the eeprom special code.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            var eepromSize = GetEepromSize();
            // Data shorter than the struct cannot hold the regions copied below, so it is rejected
            // before any write.
            if (data.Count < eepromSize)
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Bytes 1 to 65 from the unit replace the file's copy, so these fields always reflect
            // the connected unit and not the file.
            var modData = Port.DownloadFromUnit_StandardProtocol(1, 65);
            for (var index = 0; index < modData.Count; index++)
            {
                data[1 + index] = modData[index];
            }

            // Bytes 688 to 751 are likewise taken from the unit.
            modData = Port.DownloadFromUnit_StandardProtocol(688, 64);
            for (var index = 0; index < modData.Count; index++)
            {
                data[688 + index] = modData[index];
            }
        }

        private void CreateChannels()
        {
            var list = new List<ExternalModuleChannelDefinition>();
            // One channel per ChannelName entry; the other per-channel arrays are assumed to have
            // the same length.
            for (short index = 0; index < _model.eeprom.ChannelName.Length; index++)
            {
                list.Add(
                    new ExternalModuleChannelDefinition(
                        _model.eeprom.ChannelName[index].Data,
                        _model.eeprom.ChannelUnits[index].Data,
                        _model.eeprom.ChannelScaleOffset[index].Scale,
                        _model.eeprom.ChannelScaleOffset[index].Offset,
                        _model.eeprom.CanSlotConfiguration[index].ResponseIdentifier,
                        _model.eeprom.CanSlotConfiguration[index].RequestIdentifier,
                        UseExtendedIdentifiers,
                        UiDispatcher,
                        null,
                        false));
            }

            foreach (var channel in list)
            {
                // Any change on one channel rewrites all channels into the model, keeping the
                // EEPROM image and the list in step.
                channel.PropertyChanged += (s, e) =>
                    {
                        for (var i = 0; i < channels.Count; i++)
                        {
                            // Guards against a channel list longer than the fixed eight-entry
                            // arrays.
                            if (i < _model.eeprom.ChannelName.Length)
                            {
                                _model.eeprom.ChannelName[i].Data = channels[i].Name;
                                _model.eeprom.ChannelUnits[i].Data = channels[i].Units;
                                _model.eeprom.ChannelScaleOffset[i].Scale = (float)channels[i].Scale;
                                _model.eeprom.ChannelScaleOffset[i].Offset = (float)channels[i].Offset;
                                _model.eeprom.CanSlotConfiguration[i].RequestIdentifier = channels[i].RequestIdentifier.Value;
                                _model.eeprom.CanSlotConfiguration[i].ResponseIdentifier = channels[i].ResponseIdentifier.Value;
                                // Volts channels are forced to scale 1 and offset 0; these sets
                                // raise PropertyChanged again, and the handler then writes the
                                // same values back.
                                if (String.Equals(channels[i].Units, Properties.ADC03Resources.Volts, StringComparison.OrdinalIgnoreCase))
                                {
                                    channels[i].Scale = 1;
                                    channels[i].Offset = 0;
                                }
                            }
                        }
                    };
            }

            // Handlers are attached before publishing, so channels read through the field always
            // have them.
            Channels = new ObservableCollection<ExternalModuleChannelDefinition>(list);
        }
    }
}
