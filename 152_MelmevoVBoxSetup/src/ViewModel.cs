/*
 * Presents the EEPROM of an ADC or temperature converter module as bindable properties and as a
 * collection of channel definitions. Each property reads and writes a field of _model.eeprom
 * directly, and shows undefined stored codes as a default enum value. The channel objects built by
 * CreateChannels copy their edits back into the same struct through a PropertyChanged handler.
 * BeginEdit serialises the struct into _backupModel so CancelEdit can restore it and rebuild the
 * channels. Saving starts from GetEepromDataAsByteList, which serialises the current struct.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    ///     Class containing all of the data and operations associated with the ADC-02-TC8 and Temperature Converter.
    /// </summary>
    [MelmevoModule(UnitType = new short[] { 1072, 1194, 1328, 1330, 1450 })]
    public partial class ViewModel : MelmevoModule
    {
        #region Fields

        // Unit type 4 is handled as the ADC and 5 as the temperature converter. These values
        // select the channel count, the frequency ranges and the unit handling.
        private const int AdcUnitType = 4;
        private const int TemperatureConverterUnitType = 5;
        private const int TemperatureConverterSubType = 50;
        private const byte StandAloneSubType = 170;
        // Values above this limit are pulled back to it by a check queued in the
        // ConversionIdentifier setter. The limit is 2^29 − 1.
        private const uint MaxConversionIdentifier = 536870911u;
        // The command and the offset are both 74, so the unit's reply to command 74 is copied into
        // the upload data starting at byte 74.
        private const int UniqueSerialNumberCommand = 74;
        private const int UniqueSerialNumberLength = 1;
        private const int UniqueSerialNumberOffset = 74;

        private Model _model;
        private Model _backupModel;
        private ObservableCollection<ExternalModuleChannelDefinition> channels;
        private ExternalModuleChannelDefinition selectedChannel;
        // Set once in the constructor: 10 for the ADC and 8 for any other unit type.
        private readonly int ChannelCount;

        #endregion

        #region Constructors

        /// <summary>
        ///     Create a new ViewModel using the given ModuleSetup.
        /// </summary>
        /// <param name="moduleSetup">The ModuleSetup to read from and write to.</param>
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup) : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Must come before CreateChannels, whose loop runs up to ChannelCount.
            ChannelCount = UnitType == AdcUnitType ? 10 : 8;
            CreateChannels();
        }

        #endregion

        #region Properties


        // A new list is built on every read.
        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates => new ReadOnlyCollection<DefaultBaudRate>(
            new List<DefaultBaudRate> { DefaultBaudRate.BAUD_1000, DefaultBaudRate.BAUD_500, DefaultBaudRate.BAUD_250, DefaultBaudRate.BAUD_125 });

        // Null for any unit other than the ADC, so a binding gets no choices.
        public ReadOnlyCollection<ADC02FrequencyRange> AvailableFrequencyRanges =>
            UnitType == AdcUnitType ? new ReadOnlyCollection<ADC02FrequencyRange>(Enum.GetValues(typeof(ADC02FrequencyRange)).Cast<ADC02FrequencyRange>().ToList()) : null;

        public DefaultBaudRate BaudRate
        {

            // A stored code that DefaultBaudRate does not define reads as BAUD_500, and the stored
            // byte is left unchanged.
            get => !Enum.IsDefined(typeof(DefaultBaudRate), (int)_model.eeprom.VBoxCanSettings.Baud) ? DefaultBaudRate.BAUD_500 : (DefaultBaudRate)_model.eeprom.VBoxCanSettings.Baud;
            set
            {
                _model.eeprom.VBoxCanSettings.Baud = (ushort)value;
                RaisePropertyChanged(nameof(BaudRate));
            }
        }

        /// <summary>
        ///     The channels of the ADC and Temperature Converter.
        /// </summary>
        public ObservableCollection<ExternalModuleChannelDefinition> Channels
        {
            get => channels;
            set
            {
                channels = value;
                RaisePropertyChanged(nameof(Channels));
            }
        }

        public uint ConversionIdentifier
        {
            get => _model.eeprom.ConversionIdentifier;
            set
            {
                _model.eeprom.ConversionIdentifier = value;
                RaisePropertyChanged(nameof(ConversionIdentifier));

                // The limit check is queued on the UI dispatcher instead of running inline. If it
                // runs with, say, 600000000, it assigns MaxConversionIdentifier through this
                // setter, which raises the change again and queues one more check that finds
                // nothing to do.
                CheckValue check = () =>
                {
                    if (_model.eeprom.ConversionIdentifier > MaxConversionIdentifier)
                    {
                        ConversionIdentifier = MaxConversionIdentifier;
                    }
                };
                UiDispatcher.BeginInvoke(check);
            }
        }

        public CanModuleDataType DataFormat
        {
            // ModuleData[2] holds the data format, and an undefined value reads as Intel.
            get => !Enum.IsDefined(typeof(CanModuleDataType), (int)_model.eeprom.ModuleData[2]) ? CanModuleDataType.Intel : (CanModuleDataType)_model.eeprom.ModuleData[2];
            set
            {
                _model.eeprom.ModuleData[2] = (byte)value;
                RaisePropertyChanged(nameof(DataFormat));
            }
        }

        // Backed by ExtraInfo[0] of ChannelExtraInformation entry 8. For other unit types it
        // always reads Category1 and writes are ignored.
        public ADC02FrequencyRange FrequencyRange1
        {
            get =>
                UnitType == AdcUnitType
                    ? !Enum.IsDefined(typeof(ADC02FrequencyRange), (int)_model.eeprom.ChannelExtraInformation[8].ExtraInfo[0])
                            ? ADC02FrequencyRange.Category1
                            : (ADC02FrequencyRange)_model.eeprom.ChannelExtraInformation[8].ExtraInfo[0]
                    : ADC02FrequencyRange.Category1;
            set
            {
                if (UnitType == AdcUnitType)
                {
                    _model.eeprom.ChannelExtraInformation[8].ExtraInfo[0] = (ushort)value;
                }
            }
        }

        // Works like FrequencyRange1 but uses entry 9.
        public ADC02FrequencyRange FrequencyRange3
        {
            get =>
                UnitType == AdcUnitType
                    ? !Enum.IsDefined(typeof(ADC02FrequencyRange), (int)_model.eeprom.ChannelExtraInformation[9].ExtraInfo[0])
                            ? ADC02FrequencyRange.Category1
                            : (ADC02FrequencyRange)_model.eeprom.ChannelExtraInformation[9].ExtraInfo[0]
                    : ADC02FrequencyRange.Category1;
            set
            {
                if (UnitType == AdcUnitType)
                {
                    _model.eeprom.ChannelExtraInformation[9].ExtraInfo[0] = (ushort)value;
                }
            }
        }

        public bool? IsPacked
        {
            // Null unless the unit is type 5 with sub type 50. In that case any non-zero byte
            // reads as true.
            get => UnitType == TemperatureConverterUnitType && SubType == TemperatureConverterSubType ? _model.eeprom.IsPacked != 0 : null as bool?;
            set
            {
                // Writes of null, and writes on any other unit, are dropped. True is stored as
                // 255.
                if (UnitType == TemperatureConverterUnitType && SubType == TemperatureConverterSubType && value != null)
                {
                    _model.eeprom.IsPacked = value.Value ? (byte)255 : (byte)0;
                }
            }
        }

        public CANModes OutputMode
        {
            get => !Enum.IsDefined(typeof(CANModes), (int)_model.eeprom.VBoxCanSettings.Mode) ? CANModes.Off : (CANModes)_model.eeprom.VBoxCanSettings.Mode;
            set
            {
                _model.eeprom.VBoxCanSettings.Mode = (byte)value;
                RaisePropertyChanged(nameof(OutputMode));
            }
        }

        /// <summary>
        ///     The selected channel of the ADC and Temperature Converter.
        /// </summary>
        public ExternalModuleChannelDefinition SelectedChannel
        {
            get => selectedChannel;
            set
            {
                selectedChannel = value;
                RaisePropertyChanged(nameof(SelectedChannel));
            }
        }

        public ushort TimerMilliSeconds
        {
            get => _model.eeprom.VBoxCanSettings.Timer;
            set
            {
                _model.eeprom.VBoxCanSettings.Timer = value;
                RaisePropertyChanged(nameof(TimerMilliSeconds));
            }
        }

        public byte TxCount
        {
            get => _model.eeprom.VBoxCanSettings.TxCount;
            set
            {
                _model.eeprom.VBoxCanSettings.TxCount = value;
                RaisePropertyChanged(nameof(TxCount));
            }
        }

        public bool UseExtendedIdentifiers
        {
            get => _model.eeprom.VBoxCanSettings.ExtendedIdents != 0;
            set
            {
                // Stored as 255 or 0, and then copied onto the IsExtended flag of each existing
                // channel.
                _model.eeprom.VBoxCanSettings.ExtendedIdents = value ? (byte)255 : (byte)0;
                RaisePropertyChanged(nameof(UseExtendedIdentifiers));

                // channels is null until CreateChannels has run for the first time.
                if (channels != null)
                {
                    foreach (ExternalModuleChannelDefinition channel in channels)
                    {
                        channel.IsExtended = value;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override Version Version => UnitType == TemperatureConverterUnitType && SubType == TemperatureConverterSubType
            ? GetVersion(_model.eeprom.EepromVersionString)
            : null;

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void BeginEdit()
        {
            // Only the first BeginEdit takes a snapshot, so repeated calls keep the earliest
            // backup.
            if (!IsEditing)
            {
                // The struct contains arrays, and a plain struct copy would share them with
                // _model. The snapshot is therefore taken through a byte round trip.
                _backupModel = new Model(StructureFunctions.StructureToByteArray(_model.eeprom));
                IsEditing = true;
            }
        }

        /// <inheritdoc />
        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // The base overload gets both models by reference. The channels are rebuilt
                // afterwards so they reflect whatever _model now holds.
                CancelEdit(ref _model, ref _backupModel);
                CreateChannels();
            }
        }

        /// <inheritdoc />
        public override void EndEdit()
        {
            if (IsEditing)
            {
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        /// <inheritdoc />
        protected override void CreateModel(byte[] data)
        {
            _model = new Model(data);
            // The same raw bytes are also passed to CreateCopyOfOriginalEeprom.
            CreateCopyOfOriginalEeprom(data);
        }

        /// <inheritdoc />
        protected override void ExecuteLoadSettings(object param)
        {
            // CreateChannels is passed to the loader together with StandAloneSubType (170),
            // because the channel list is built from _model.
            LoadStandAloneModuleSettings(CreateChannels, true, StandAloneSubType);
        }

        /// <inheritdoc />
        protected override void ExecuteSaveSettings(object param)
        {
            // Saves the serialised current struct together with the unit type, sub type, version
            // and serial number, and passes the result to OnSettingsSaved.
            OnSettingsSaved(MelmevoSettingsFiles.Save(UnitType, SubType, Version, SerialNumber, GetEepromDataAsByteList().ToArray()));
        }
        /// <inheritdoc />
        public override List<byte> GetEepromDataAsByteList()
        {
            return new List<byte>(StructureFunctions.StructureToByteArray(_model.eeprom));
        }

        /// <inheritdoc />
        protected override int GetEepromSize() => Marshal.SizeOf(_model.eeprom);

        /// <inheritdoc />
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // Data shorter than the struct is rejected; longer data is accepted.
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Reads from the unit over the standard protocol and overwrites data from offset 74
            // onwards, one byte per reply byte. For example, a one-byte reply replaces only
            // data[74].
            List<byte> adc_data = Port.DownloadFromUnit_StandardProtocol(UniqueSerialNumberCommand, UniqueSerialNumberLength);
            for (int k = 0; k < adc_data.Count; k++)
            {
                data[UniqueSerialNumberOffset + k] = adc_data[k];
            }
        }

        /// <summary>
        ///     Create all the Channels.
        /// </summary>
        private void CreateChannels()
        {
            // Only the temperature converter gets a fixed list of units (Celsius, Fahrenheit,
            // Kelvin). Other unit types pass null.
            List<string> inputUnitsToDisplay = null;
            if (UnitType == TemperatureConverterUnitType)
            {
                inputUnitsToDisplay = new List<string> { ADC02_TC8Resources.DegreesCelsius, ADC02_TC8Resources.DegreesFahrenheit, ADC02_TC8Resources.DegreesKelvin };
            }
            List<ExternalModuleChannelDefinition> collection = new List<ExternalModuleChannelDefinition>();
            for (short i = 0; i < ChannelCount; i++)
            {
                // Channel i uses slot i of the first slot array while i < 8, and slot i − 8 of the
                // second array after that. ADC channels 8 and 9 therefore use
                // CanSlotConfiguration9To12[0] and [1].
                if (i < _model.eeprom.CanSlotConfiguration1To8.Length)
                {
                    // Name, units, scale, offset and both identifiers are read from the struct at
                    // the same index. UseExtendedIdentifiers sets each channel's starting
                    // identifier mode.
                    collection.Add(new ExternalModuleChannelDefinition(_model.eeprom.ChannelName[i].Data, false, _model.eeprom.ChannelUnits[i].Data, UnitType == TemperatureConverterUnitType, _model.eeprom.ChannelScaleOffset[i].Scale, false, _model.eeprom.ChannelScaleOffset[i].Offset, false, _model.eeprom.CanSlotConfiguration1To8[i].ResponseIdentifier, _model.eeprom.CanSlotConfiguration1To8[i].RequestIdentifier, UseExtendedIdentifiers, UiDispatcher, inputUnitsToDisplay, false));
                }
                else
                {
                    collection.Add(new ExternalModuleChannelDefinition(_model.eeprom.ChannelName[i].Data, false, _model.eeprom.ChannelUnits[i].Data, UnitType == TemperatureConverterUnitType, _model.eeprom.ChannelScaleOffset[i].Scale, false, _model.eeprom.ChannelScaleOffset[i].Offset, false, _model.eeprom.CanSlotConfiguration9To12[i - _model.eeprom.CanSlotConfiguration1To8.Length].ResponseIdentifier, _model.eeprom.CanSlotConfiguration9To12[i - _model.eeprom.CanSlotConfiguration1To8.Length].RequestIdentifier, UseExtendedIdentifiers, UiDispatcher, inputUnitsToDisplay, false));
                }
            }

            foreach (ExternalModuleChannelDefinition channel in collection)
            {
                if (UnitType == TemperatureConverterUnitType)
                {
                    // Temperature converter channels hide scale and offset, because the handler
                    // below sets them from the chosen units.
                    channel.IsScaleVisible = false;
                    channel.IsOffsetVisible = false;
                }

                // Any change on a channel writes all of that channel's fields back into the
                // struct, not only the property that changed.
                channel.PropertyChanged += (s, e) =>
                {
                    // Resolves the index in channels, not in collection, so it relies on Channels
                    // being assigned at the end of this method. A channel that is not in channels
                    // gives −1 and is ignored.
                    int index = channels.IndexOf((ExternalModuleChannelDefinition)s);
                    if (index >= 0 && index < _model.eeprom.ChannelName.Length)
                    {
                        _model.eeprom.ChannelName[index].Data = channels[index].Name;
                        _model.eeprom.ChannelUnits[index].Data = channels[index].Units;
                        _model.eeprom.ChannelScaleOffset[index].Scale = (float)channels[index].Scale;
                        _model.eeprom.ChannelScaleOffset[index].Offset = (float)channels[index].Offset;
                        // Uses the same split as in construction: index 8 goes to
                        // CanSlotConfiguration9To12[0].
                        if (index < _model.eeprom.CanSlotConfiguration1To8.Length)
                        {
                            _model.eeprom.CanSlotConfiguration1To8[index].RequestIdentifier = channels[index].RequestIdentifier.Value;
                            _model.eeprom.CanSlotConfiguration1To8[index].ResponseIdentifier = channels[index].ResponseIdentifier.Value;
                        }
                        else
                        {
                            _model.eeprom.CanSlotConfiguration9To12[index - _model.eeprom.CanSlotConfiguration1To8.Length].RequestIdentifier = channels[index].RequestIdentifier.Value;
                            _model.eeprom.CanSlotConfiguration9To12[index - _model.eeprom.CanSlotConfiguration1To8.Length].ResponseIdentifier = channels[index].ResponseIdentifier.Value;
                        }
                        // ADC channels measured in volts are forced to scale 1 and offset 0.
                        if (UnitType == AdcUnitType && string.Equals(channels[index].Units, ADC02_TC8Resources.Volts, StringComparison.OrdinalIgnoreCase))
                        {
                            channels[index].Scale = 1;
                            channels[index].Offset = 0;
                        }
                        // For the temperature converter the chosen unit sets scale and offset.
                        // Celsius gets 1 and 0, Fahrenheit gets the pair below, and Kelvin gets 1
                        // and about 273.15.
                        if (UnitType == TemperatureConverterUnitType)
                        {
                            if (string.Equals(channels[index].Units, ADC02_TC8Resources.DegreesCelsius, StringComparison.OrdinalIgnoreCase))
                            {
                                channels[index].Scale = 1;
                                channels[index].Offset = 0;
                            }
                            if (string.Equals(channels[index].Units, ADC02_TC8Resources.DegreesFahrenheit, StringComparison.OrdinalIgnoreCase))
                            {
                                channels[index].Scale = 1.7992759943008423F;
                                channels[index].Offset = 32.072357177734375F;
                            }
                            if (string.Equals(channels[index].Units, ADC02_TC8Resources.DegreesKelvin, StringComparison.OrdinalIgnoreCase))
                            {
                                channels[index].Scale = 1;
                                channels[index].Offset = 273.1499938964844F;
                            }
                        }
                    }
                };
            }
            // Assigning through the property raises the Channels change, and the handlers above
            // look up indexes in this new collection.
            Channels = new ObservableCollection<ExternalModuleChannelDefinition>(collection);
        }

        // Gives the clamp lambda in ConversionIdentifier a concrete delegate type so it can be
        // passed to UiDispatcher.BeginInvoke.
        private delegate void CheckValue();

        #endregion
    }
}
