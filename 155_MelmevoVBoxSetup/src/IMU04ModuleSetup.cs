/*
 * Edits the EEPROM settings of unit type 5940 through a view model composed by MEF. The raw EEPROM
 * bytes are marshalled into a packed EepromDefinition struct held by Model, and each bindable
 * property reads or writes a field of that struct directly. CreateChannels builds seven channel
 * objects and four request/response identifier pairs from the struct, then subscribes to their
 * change events so edits in the UI are written straight back into model.eeprom. BeginEdit
 * snapshots the struct into backupModel, CancelEdit hands both models to the base class and
 * rebuilds the channels, and EndEdit drops the snapshot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System;
using System.Reflection;
using Melmevo.VBox.Setup;
using Melmevo.FileRoutines;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 5940 })]
    public partial class ViewModel : MelmevoModule
    {
        #region Private members

        // The working EEPROM struct holder; every property and CreateChannels read it, so it must
        // exist before any of them run.
        private Model model;
        // Snapshot taken by BeginEdit and passed to the base class on CancelEdit.
        private Model backupModel;

        // The seven channel objects from CreateChannels; UpdateChannelValues copies them back into
        // slots 0 to 6 of the struct's name, units and scale/offset arrays.
        private ObservableCollection<ImuChannelDefinition> channels;
        private ExternalModuleChannelDefinition selectedChannel;

        // Four identifiers, each bound to one or two channels and to an even-numbered CAN slot.
        private ObservableCollection<MuiltChannelRequestResponseIdentifier> requestResponseIdentifiers;
        private MuiltChannelRequestResponseIdentifier selectedRequestResponseIdentifier;

        #endregion

        #region Constructors
        // MEF uses this constructor and supplies the export named ModuleSetup. CreateChannels
        // reads model.eeprom, so it relies on the model having been created before this body runs.
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")]ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // If using methods from the base class, they should be called after initialisation in the constructor, not on property changed events from the Model below.
            CreateChannels();
        }

        #endregion

        #region Can IO model
        #region Public properties
        public override System.Version Version
        {
            // Parsed from the version string stored in the EEPROM, so it follows the loaded data;
            // DataFormatAvailable and ExecuteSaveSettings depend on it.
            get { return GetVersion(model.eeprom.EepromVersionString); }
        }

        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates
        {
            get { return new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate> { DefaultBaudRate.RATE_1000, DefaultBaudRate.RATE_500, DefaultBaudRate.RATE_250, DefaultBaudRate.RATE_125 }); }
        }

        public CANModes OutputMode
        {
            // An undefined mode byte reads back as Standard, but the stored byte is left unchanged
            // until the setter runs.
            get { return Enum.IsDefined(typeof(CANModes), (int)model.eeprom.VBoxCanSettings.Mode) ? (CANModes)model.eeprom.VBoxCanSettings.Mode : CANModes.Standard; }
            set
            {
                model.eeprom.VBoxCanSettings.Mode = (byte)value;
                RaisePropertyChanged();
                // TxCount's getter depends on the mode, so bound views are told to read it again.
                RaisePropertyChanged("TxCount");
                // Packed follows the mode: 0x00 for Standard and 0xFF for any other mode.
                model.eeprom.VBoxCanSettings.Packed = (value == CANModes.Standard) ? (byte)0x00 : (byte)0xFF;
                // Standard mode locks scale and offset; through UpdateChannelValues this also
                // writes scale 1 and offset 0 into each channel slot.
                SetIsScaleOffsetReadonly(value == CANModes.Standard);
            }
        }

        public ushort TimerMilliSeconds
        {
            // Interval between messages in milliseconds; 0 means no timer, per the struct's field
            // notes.
            get { return model.eeprom.VBoxCanSettings.Timer; }
            set { model.eeprom.VBoxCanSettings.Timer = value; RaisePropertyChanged(); }
        }

        public DefaultBaudRate BaudRate
        {
            // An undefined baud value reads back as RATE_500 for display only; the stored value is
            // left as is.
            get { return Enum.IsDefined(typeof(DefaultBaudRate), (int)model.eeprom.VBoxCanSettings.Baud) ? (DefaultBaudRate)model.eeprom.VBoxCanSettings.Baud : DefaultBaudRate.RATE_500; }
            set { model.eeprom.VBoxCanSettings.Baud = (ushort)value; RaisePropertyChanged(); }
        }

        public bool UseExtendedIdentifiers
        {
            get { return model.eeprom.VBoxCanSettings.ExtendedIdents != 0; }
            set
            {
                // Stored as 0xFF or 0x00, while the getter treats any nonzero byte as true.
                model.eeprom.VBoxCanSettings.ExtendedIdents = (value == false) ? (byte)0x00 : (byte)0xFF;
                RaisePropertyChanged();
                // channels is null only before CreateChannels has run; in that case the flag is
                // stored without being pushed to any channel object.
                if (channels != null)
                {
                    foreach (ImuChannelDefinition channel in channels)
                    {
                        channel.IsExtended = value;
                    }
                }
            }
        }

        public CanModuleDataType DataFormat
        {
            // The format is kept in byte 2 of the generic ModuleData block; an undefined value
            // reads back as StandardCAN.
            get { return Enum.IsDefined(typeof(CanModuleDataType), (int)model.eeprom.ModuleData[2]) ? (CanModuleDataType)model.eeprom.ModuleData[2] : CanModuleDataType.StandardCAN; }
            set { model.eeprom.ModuleData[2] = (byte)value; RaisePropertyChanged(); }
        }

        public bool DataFormatAvailable
        {
            // Compares the EEPROM version with 1.2.394: for example 1.2.393 gives false, while
            // 1.2.394 or later gives true.
            get { return Version.CompareTo(new Version(1, 2, 394)) == -1 ? false : true; }
        }

        public ObservableCollection<ImuChannelDefinition> Channels
        {
            get { return channels; }
            set 
            { 
                channels = value;
                RaisePropertyChanged();
            }
        }

        public ExternalModuleChannelDefinition SelectedChannel
        {
            get { return selectedChannel; }
            set
            {
                selectedChannel = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<MuiltChannelRequestResponseIdentifier> RequestResponseIdentifiers
        {
            get { return requestResponseIdentifiers; }
            set
            {
                requestResponseIdentifiers = value;
                RaisePropertyChanged();
            }
        }

        public MuiltChannelRequestResponseIdentifier SelectedRequestResponseIdentifier
        {
            get { return selectedRequestResponseIdentifier; }
            set
            {
                selectedRequestResponseIdentifier = value;
                RaisePropertyChanged();
            }
        }

        // Upper bound applied by the TxCount setter.
        public byte MaximumTxCount
        { get { return 4; } }

        public byte? TxCount
        {
            // Null hides the count outside MultiMessage mode; in Standard mode the getter returns
            // null even though a count is still stored in the struct.
            get { return (OutputMode == CANModes.MultiMessage) ? model.eeprom.VBoxCanSettings.TxCount : (byte?)null; }
            set
            {
                // Values above 4 are clamped to 4. A null value (shown while the output mode is
                // not MultiMessage) keeps the stored count.
                if (value > MaximumTxCount)
                { value = MaximumTxCount; }
                // For example, 7 is stored as 4 and 3 as 3, while null falls through the ?? and
                // rewrites the stored count unchanged.
                model.eeprom.VBoxCanSettings.TxCount = value ?? model.eeprom.VBoxCanSettings.TxCount;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Public methods

        // Does nothing while an edit is already in progress, so repeated calls keep the first
        // snapshot.
        public override void BeginEdit()
        {
            if (!IsEditing)
            {
                //Make a dumb copy of the model
                backupModel = new Model(StructureFunctions.StructureToByteArray(model.eeprom));
                IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // The models are passed by reference so the base class can replace them; the
                // channel objects still hold the old values, hence the rebuild that follows.
                base.CancelEdit(ref model, ref backupModel);
                CreateChannels();
            }
        }

        public override void EndEdit()
        {
            if (IsEditing)
            {
                // The snapshot is dropped by replacing it with a model built from an empty byte
                // array.
                backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }
        #endregion

        #region Protected methods
        protected override void CreateModel(byte[] data)
        {
            // Replaces the working model with one parsed from the given bytes.
            model = new Model(data);
            // Create original copy of module's EEPROM data.
            CreateCopyOfOriginalEeprom(data);
        }

        public override List<byte> GetEepromDataAsByteList()
        {
            // Marshals the struct back to its packed byte layout, including every edit written
            // through the properties and the channel handlers.
            return new List<byte>(StructureFunctions.StructureToByteArray(model.eeprom));
        }

        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // Only a buffer shorter than the struct is rejected; a longer one is accepted and its
            // extra bytes are left alone.
            if (data.Count < GetEepromSize())
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");

            // The reply from the unit is copied over data from index 1, where EepromVersionString
            // begins after the 1-byte LocationZero; the number of bytes copied is however many the
            // unit returns.
            List<byte> uvData = Port.DownloadFromUnit_StandardProtocol(1, 2 + 64);
            for (int i = 0; i < uvData.Count; i++)
            {
                data[1 + i] = uvData[i];
            }

            // In the same way, bytes read back from the unit replace the outgoing data from index
            // 4072 onwards.
            List<byte> hardwareIDBytes = Port.DownloadFromUnit_StandardProtocol(4072, 2 + 20);
            for (int i = 0; i < hardwareIDBytes.Count; i++)
            {
                data[4072 + i] = hardwareIDBytes[i];
            }
        }

        protected override int GetEepromSize()
        {
            // With Pack = 1 this is the exact byte size of the layout, with no padding.
            return Marshal.SizeOf(model.eeprom);
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // The file is tagged with unit type, sub type, version and serial number alongside the
            // raw EEPROM bytes, and OnSettingsSaved receives the result of the save.
            OnSettingsSaved(MelmevoSettingsFiles.Save(UnitType, SubType, Version, SerialNumber, GetEepromDataAsByteList().ToArray()));
        }

        protected override void ExecuteLoadSettings(object param)
        {
            // CreateChannels is passed as the callback so the channel objects are rebuilt from the
            // loaded data.
            LoadStandAloneModuleSettings(CreateChannels, true, SubType);
        } 
        #endregion
        #endregion
        #region Private methods
        private void CreateChannels()
        {
            List<ImuChannelDefinition> channelData = new List<ImuChannelDefinition>();
            // Only the first seven of the sixteen channel slots are exposed.
            for (short i = 0; i < 7; i++)
            {
                channelData.Add(new ImuChannelDefinition(
                    model.eeprom.ChannelName[i].Data, true,
                    model.eeprom.ChannelUnits[i].Data, true,
                    model.eeprom.ChannelScaleOffset[i].Scale, false,
                    model.eeprom.ChannelScaleOffset[i].Offset, false,
                    null, null,
                    UseExtendedIdentifiers, UiDispatcher, null));
            }

            foreach (ImuChannelDefinition channel in channelData)
            {
                // A change on any channel rewrites all seven channels into the struct.
                channel.PropertyChanged += (s, e) => UpdateChannelValues();
            }
            Channels = new ObservableCollection<ImuChannelDefinition>(channelData);
            // Applies the current mode's lock; in Standard mode this immediately writes scale 1
            // and offset 0 to the struct.
            SetIsScaleOffsetReadonly(OutputMode == CANModes.Standard);

            List<MuiltChannelRequestResponseIdentifier> communicationIdentifiers = new List<MuiltChannelRequestResponseIdentifier>();
            // For i = 0 to 2, identifier i pairs channels 2i and 2i+1, while i = 3 takes channel 6
            // alone, matching the seven channels above. Only the even slots 0, 2, 4 and 6 of
            // CanSlotConfiguration are used.
            for (int i = 0; i < 4; i++)
            {
                communicationIdentifiers.Add(new MuiltChannelRequestResponseIdentifier(
                    channels[i * 2],
                    i < 3 ? channels[i * 2 + 1] : null,
                    model.eeprom.CanSlotConfiguration[i * 2].ResponseIdentifier,
                    model.eeprom.CanSlotConfiguration[i * 2].RequestIdentifier));
            }

            foreach (MuiltChannelRequestResponseIdentifier identifier in communicationIdentifiers)
            {
                // The handler reads the requestResponseIdentifiers field, which is assigned just
                // below, and writes all four identifiers back to their even slots whenever any one
                // of them changes.
                identifier.PropertyChanged += (s, e) => { for (int i = 0; i < communicationIdentifiers.Count; i++) { model.eeprom.CanSlotConfiguration[i * 2].RequestIdentifier = requestResponseIdentifiers[i].RequestIdentifier; model.eeprom.CanSlotConfiguration[i * 2].ResponseIdentifier = requestResponseIdentifiers[i].ResponseIdentifier; } };
            }
            RequestResponseIdentifiers = new ObservableCollection<MuiltChannelRequestResponseIdentifier>(communicationIdentifiers);
        }

        private void SetIsScaleOffsetReadonly(bool isReadOnly)
        {
            // Uses Channels, so CreateChannels must have assigned it first.
            foreach (ImuChannelDefinition channel in Channels)
            {
                channel.SetIsScaleReadonly(isReadOnly);
                channel.SetIsOffsetReadonly(isReadOnly);
            }
            UpdateChannelValues();
        }

        private void UpdateChannelValues()
        {
            for (int i = 0; i < channels.Count; i++)
            {
                // Keeps the index within the struct's channel arrays, which are marshalled with 16
                // entries.
                if (i < model.eeprom.ChannelInformation.Length)
                {
                    model.eeprom.ChannelName[i].Data = channels[i].Name;
                    model.eeprom.ChannelUnits[i].Data = channels[i].Units;
                    // A read-only scale is stored as 1 and a read-only offset as 0, whatever the
                    // channel shows; for example, a channel showing scale 2.5 in Standard mode is
                    // saved as 1.
                    model.eeprom.ChannelScaleOffset[i].Scale = channels[i].IsScaleReadonly ? 1 : (float)channels[i].Scale;
                    model.eeprom.ChannelScaleOffset[i].Offset = channels[i].IsOffsetReadonly ? 0 : (float)channels[i].Offset;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the EEPROM struct built from raw bytes; ViewModel assigns nested fields through
    /// model.eeprom in place, which compiles only because eeprom is a field and not a property.
    /// </summary>
    internal class Model
    {
        #region Private types
        /// <summary>
        /// Sequential layout with Pack = 1 makes the marshalled struct match the byte layout field
        /// by field; inserting, removing or resizing a field shifts every later offset, including
        /// the fixed index 4072 used in SetEepromSpecialCode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            #region Public members
            internal byte LocationZero;                                                       // 1 byte       // Location zero must be zero.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;                                             // 25 bytes       // Sensor/VBOX Version
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;                                               // 20 bytes        // Sensor Date
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;                                               // 20 bytes       // Sensor Time
            internal uint EepromSpecialCode;                                                  // 4 bytes      // Special Code  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal ChannelExtraInformationDefinition[] ChannelInformation;                  // Channel Information
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal StringTenBytes[] ChannelName;                                            // 16 x 10 = 160 bytes    // Channel name, can be any length presently
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal StringNineBytes[] ChannelUnits;                                          // 16 x 9 = 144 bytes  // Channel units, can be any length presently  
            internal uint GroupPollIdentifier;                                                // 1 DWORD      // Combined identifier on 64 series.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] ModuleData;                                                       // 8 bytes      // Generic data block for specific modules.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal ChannelScaleOffsetDefinition[] ChannelScaleOffset;                       // 16 x 8 = 128 bytes // Channel Scales and Offsets
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal CanSlotConfigurationDefinition[] CanSlotConfiguration;                   // 16 x 8 = 128 bytes // CAN specific settings.
            internal VBoxCanSettingsDefinition VBoxCanSettings;                               // 11 bytes // IMU specific settings.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3227)]
            internal byte[] Spare1;                                                           // 3227 bytes
            internal ushort Version;                                                          // 2 bytes   // Sensor firmware version number
            internal ushort VersionMinor;                                                     // 2 bytes
            internal uint VersionBuild;                                                       // 4 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] UpgradeMessage;                                                   // 8 bytes
            internal uint SerialNumber;                                                       // 4 bytes       // Serial Number
            internal byte UnitType;                                                           // 1 bytes      // Same as available from packet
            internal byte SubType;                                                            // 1 bytes      // Same as available from packet
            internal ushort Checksum;                                                         // 2 bytes      // Checksum
            #endregion
        }

        /// <summary>
        /// The explicit Size of 11 equals the sum of these fields, so a field added without
        /// enlarging Size would not fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
        internal struct VBoxCanSettingsDefinition
        {
            internal byte Mode;      //0 = Standard, 1 = Extended, 2 = Multi-message
            internal ushort Baud;      //Baudrate e.g. 500 = 500kbit/s
            internal byte TxCount;   //Channels per message when in multi-message mode
            internal ushort Timer;     //0 = no timer, >0 = interval between messages in msec
            internal byte LogRate;   //0 = follow VBox, 1 = 10Hz, 2 = 20Hz, 3 = 50Hz and 4 = 100Hz
            internal byte ConvertSlot;   //0 = no conversion, other = slot number to convert from engineering to raw
            internal byte ExtendedIdents;   //0 = standard 11bit IDs, 0xFF = extended 29 bit IDs
            internal byte DataFormat;    //0 = Default, 1 = Not Inverted, 2 = Byte Swapped, 3 = All of the Above
            internal byte Packed;    //0 = Padded, 0xFF = Packed
        }

        /// <summary>
        /// Two 4-byte identifiers per slot; ViewModel uses only the even-numbered slots.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
        internal struct CanSlotConfigurationDefinition
        {
            internal uint ResponseIdentifier;                                                 // 4 bytes. IDs assigned to each configurable slot. Response to request
            internal uint RequestIdentifier;                                                  // 4 bytes. IDs assigned to each configurable slot. Request from VBox
        }
        #endregion

        #region Internal members
        internal EepromDefinition eeprom;   // The copy of the EEPROM data
        #endregion

        #region Constructors
        internal Model(byte[] data)
        {
            // StructureFunctions.Create marshals the byte array into the struct.
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }
        #endregion
    }
}
