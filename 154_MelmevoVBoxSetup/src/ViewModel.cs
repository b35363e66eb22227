/*
 * Exposes the IMU module's EEPROM settings to the setup UI and writes edits straight into the
 * model's struct. It builds one channel object per sensor output and pairs the channels into CAN
 * request/response slots. Each object's PropertyChanged is wired so that any edit copies the
 * affected values back into _model.eeprom. An edit session snapshots the struct as bytes and
 * restores it on cancel, after which the channels are rebuilt from the restored data. When started
 * with the argument text IMU Calibrate, it also creates a CalibrationSettings bound to the same
 * struct.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;
    using Melmevo.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    [MelmevoModuleAttribute(
        UnitType = new short[] { 5936, 5939, 22015, 21930, 6448, 6570 })]
    public class ViewModel : MelmevoModule
    {
        private Model _backupModel;
        private Model _model;
        private CalibrationSettings calibration;
        private ObservableCollection<ImuChannelDefinition> channels;
        private ObservableCollection<MuiltChannelRequestResponseIdentifier> requestResponseIdentifiers;
        private ExternalModuleChannelDefinition selectedChannel;
        private MuiltChannelRequestResponseIdentifier selectedRequestResponseIdentifier;

        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")]ModuleSetup moduleSetup) : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Index 0, the program path, is skipped; the other arguments are joined with single
            // spaces and the trailing space is trimmed, so the arguments IMU and Calibrate give
            // IMU Calibrate and turn on calibration mode. The comparison is ordinal and
            // case-sensitive.
            string[] arguments = Environment.GetCommandLineArgs();
            if (arguments.Length > 1)
            {
                StringBuilder argumentsBuilder = new StringBuilder();
                for (int i = 1; i < arguments.Length; i++)
                {
                    argumentsBuilder.Append(arguments[i] + " ");
                }

                this.IsCalibrationMode = string.Equals(argumentsBuilder.ToString().TrimEnd(Array.Empty<char>()), "IMU Calibrate");
            }

            // Runs after IsCalibrationMode is set because CreateChannels uses it to decide whether
            // to build the calibration object; it also reads _model, which must already exist at
            // this point.
            this.CreateChannels();
        }

        public override Version Version
        {
            get
            {
                return GetVersion(this._model.eeprom.EepromVersionString);
            }
        }

        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates
        {
            get
            {
                return new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate>() { DefaultBaudRate.BaudRate1000, DefaultBaudRate.BaudRate500, DefaultBaudRate.BaudRate250, DefaultBaudRate.BaudRate125 });
            }
        }

        public CANModes OutputMode
        {
            get
            {
                // A stored byte that is not a defined CANModes value reads as Off rather than as
                // an out-of-range enum.
                return Enum.IsDefined(typeof(CANModes), (int)this._model.eeprom.VBoxCanSettings.Mode) ? (CANModes)this._model.eeprom.VBoxCanSettings.Mode : CANModes.Off;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Mode = (byte)value;
                this.RaisePropertyChanged(nameof(this.OutputMode));
                // Turning output off makes every channel's scale and offset read-only, and through
                // UpdateChannelValues this also writes scale 1 and offset 0 into the EEPROM for
                // unit types other than 85.
                this.SetIsScaleOffsetReadonly(value == CANModes.Off);
            }
        }

        public ushort TimerMilliSeconds
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.Timer;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Timer = value;
                this.RaisePropertyChanged(nameof(this.TimerMilliSeconds));
            }
        }

        public DefaultBaudRate BaudRate
        {
            get
            {
                // Falls back to BaudRate500 when the stored ushort matches no DefaultBaudRate
                // value.
                return Enum.IsDefined(typeof(DefaultBaudRate), (int)this._model.eeprom.VBoxCanSettings.Baud) ? (DefaultBaudRate)this._model.eeprom.VBoxCanSettings.Baud : DefaultBaudRate.BaudRate500;
            }

            set
            {
                this._model.eeprom.VBoxCanSettings.Baud = (ushort)value;
                this.RaisePropertyChanged(nameof(this.BaudRate));
            }
        }

        public bool UseExtendedIdentifiers
        {
            get
            {
                return this._model.eeprom.VBoxCanSettings.ExtendedIdents != 0;
            }

            set
            {
                // True is stored as 255 and false as 0, while any nonzero byte reads back as true.
                // The null check covers this setter running before CreateChannels has built the
                // channels.
                this._model.eeprom.VBoxCanSettings.ExtendedIdents = value ? (byte)255 : (byte)0;
                this.RaisePropertyChanged(nameof(this.UseExtendedIdentifiers));

                if (this.channels != null)
                {
                    foreach (var channel in this.channels)
                    {
                        ((ExternalModuleChannelDefinition)channel).IsExtended = value;
                    }
                }
            }
        }

        public CanModuleDataType DataFormat
        {
            get { return Enum.IsDefined(typeof(CanModuleDataType), (int)this._model.eeprom.ModuleData[2]) ? (CanModuleDataType)this._model.eeprom.ModuleData[2] : CanModuleDataType.DataLogging; }
            set
            {
                this._model.eeprom.ModuleData[2] = (byte)value;
                this.RaisePropertyChanged(nameof(this.DataFormat));
            }
        }

        public byte InertialSmoothing
        {
            get { return this._model.eeprom.InertialSmoothing; }
            set { this._model.eeprom.InertialSmoothing = value; }
        }

        public ObservableCollection<ImuChannelDefinition> Channels
        {
            get { return this.channels; }
            set
            {
                this.channels = value;
                this.RaisePropertyChanged(nameof(this.Channels));
            }
        }

        public ExternalModuleChannelDefinition SelectedChannel
        {
            get { return this.selectedChannel; }

            set
            {
                this.selectedChannel = value;
                this.RaisePropertyChanged(nameof(this.SelectedChannel));
            }
        }

        public ObservableCollection<MuiltChannelRequestResponseIdentifier> RequestResponseIdentifiers
        {
            get { return this.requestResponseIdentifiers; }
            set
            {
                this.requestResponseIdentifiers = value;
                this.RaisePropertyChanged(nameof(this.RequestResponseIdentifiers));
            }
        }

        public MuiltChannelRequestResponseIdentifier SelectedRequestResponseIdentifier
        {
            get { return this.selectedRequestResponseIdentifier; }

            set
            {
                this.selectedRequestResponseIdentifier = value;
                this.RaisePropertyChanged(nameof(this.SelectedRequestResponseIdentifier));
            }
        }

        private bool IsCalibrationMode { get; set; }

        public override void BeginEdit()
        {
            // A second BeginEdit during an edit keeps the first snapshot. The backup is rebuilt
            // from serialized bytes instead of a plain struct copy, which would share the live
            // struct's array fields.
            if (!this.IsEditing)
            {
                this._backupModel = new Model(StructureFunctions.StructureToByteArray(this._model.eeprom));
                this.IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                this.CancelEdit<Model>(ref this._model, ref this._backupModel);
                // The channel objects were built with values from the discarded struct, so they
                // are rebuilt from the restored one.
                this.CreateChannels();
            }
        }

        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                this._backupModel = new Model(Array.Empty<byte>());
                this.IsEditing = false;
            }
        }

        public override void ReCreateModel(IEnumerable<byte> data)
        {
            // Unlike CreateModel, this neither records a copy of the original EEPROM nor rebuilds
            // the channels.
            this._model = new Model(data.ToArray());
        }

        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            this.CreateCopyOfOriginalEeprom(data);
        }

        public override List<byte> GetEepromDataAsByteList()
        {
            return new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom));
        }

        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // Data shorter than the struct size is rejected before any download.
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Each block downloaded from the unit overwrites data at the same offset it was read
            // from; the first covers the 66 bytes from offset 1, the version block laid out in
            // Model. Each loop copies buffer.Count bytes, so a short reply leaves the rest of its
            // range unchanged.
            List<byte> buffer = this.Port.DownloadFromUnit_StandardProtocol(1, 66);

            for (int i = 0; i < buffer.Count; i++)
            {
                data[1 + i] = buffer[i];
            }

            buffer = this.Port.DownloadFromUnit_StandardProtocol(125, 9);

            for (int i = 0; i < buffer.Count; i++)
            {
                data[125 + i] = buffer[i];
            }

            buffer = this.Port.DownloadFromUnit_StandardProtocol(455, 8);

            for (int i = 0; i < buffer.Count; i++)
            {
                data[455 + i] = buffer[i];
            }

            // This read runs from offset 465 to the end of data, so when data reaches past 4091
            // the final download writes those six bytes a second time, and its values are the ones
            // kept.
            buffer = this.Port.DownloadFromUnit_StandardProtocol(465, data.Count - 465);

            for (int i = 0; i < buffer.Count; i++)
            {
                data[465 + i] = buffer[i];
            }

            buffer = this.Port.DownloadFromUnit_StandardProtocol(4091, 6);

            for (int i = 0; i < buffer.Count; i++)
            {
                data[4091 + i] = buffer[i];
            }
        }

        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(this._model.eeprom);
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // Saves the current struct bytes together with the unit type, subtype, version and
            // serial number, and passes the save result to OnSettingsSaved.
            this.OnSettingsSaved(FileRoutines.Win.MelmevoSettingsFiles.Save(this.UnitType, this.SubType, this.Version, this.SerialNumber, this.GetEepromDataAsByteList().ToArray()));
        }

        protected override void ExecuteLoadSettings(object param)
        {
            this.LoadStandAloneModuleSettings(this.CreateChannels, true, this.SubType);
        }

        private void CreateChannels()
        {
            List<ImuChannelDefinition> tempChannels = new List<ImuChannelDefinition>();

            // Unit type 25 gets 4 channels (YawRate, PitchRate, RollRate, X_Accel); every other
            // type gets 7, adding Y_Accel, Z_Accel and Temp.
            short numberOfChannels = this.UnitType == 25 ? (short)4 : (short)7;

            for (short i = 0; i < numberOfChannels; i++)
            {
                uint? uintMax = null;
                uint? uintMin = null;
                string channelName = string.Empty;
                string channelUnit = string.Empty;
                // The index decides name and unit, and the same index selects the
                // ChannelInformation entry and the slot pairing below, so the order of these cases
                // ties each name to its data.
                switch (i)
                {
                    case 0:
                        channelName = "YawRate";
                        channelUnit = "°/s";
                        break;
                    case 1:
                        channelName = "PitchRate";
                        channelUnit = "°/s";
                        break;
                    case 2:
                        channelName = "RollRate";
                        channelUnit = "°/s";
                        break;
                    case 3:
                        channelName = "X_Accel";
                        channelUnit = "g";
                        break;
                    case 4:
                        channelName = "Y_Accel";
                        channelUnit = "g";
                        break;
                    case 5:
                        channelName = "Z_Accel";
                        channelUnit = "g";
                        break;
                    case 6:
                        channelName = "Temp";
                        channelUnit = "°C";
                        break;
                }

                // For unit type 85, scale and offset are fixed at 1 and 0 instead of being read
                // from ChannelInformation, and the two flags that follow them are true only for
                // that type.
                tempChannels.Add(
                    new ImuChannelDefinition(
                        channelName,
                        true,
                        channelUnit,
                        true,
                        this.UnitType != 85 ? this._model.eeprom.ChannelInformation[i].Scale : 1f,
                        this.UnitType == 85,
                        this.UnitType != 85 ? this._model.eeprom.ChannelInformation[i].Offset : 0f,
                        this.UnitType == 85,
                        uintMax,
                        uintMin,
                        this.UseExtendedIdentifiers,
                        this.UiDispatcher));
            }

            foreach (var channel in tempChannels)
            {
                // A change to any channel rewrites the scale and offset of all channels into the
                // struct.
                channel.PropertyChanged += (s, e) => this.UpdateChannelValues();
            }

            // Assigned before SetIsScaleOffsetReadonly and the slot loop, both of which read the
            // channel collection.
            this.Channels = new ObservableCollection<ImuChannelDefinition>(tempChannels);

            this.SetIsScaleOffsetReadonly(this.OutputMode == CANModes.Off);

            List<MuiltChannelRequestResponseIdentifier> tempRequestResponseIds = new List<MuiltChannelRequestResponseIdentifier>();

            // Two channels per slot, rounding up: 7 channels give 4 slots pairing 0-1, 2-3, 4-5
            // and 6 alone; 4 channels give 2 slots, 0-1 and 2-3. Only slot index 3 gets a null
            // second channel. The response identifier is passed before the request identifier.
            for (int i = 0; i < (numberOfChannels + 1) / 2; i++)
            {
                tempRequestResponseIds.Add(
                    new MuiltChannelRequestResponseIdentifier(
                        (ExternalModuleChannelDefinition)this.channels[i * 2],
                        i < 3 ? (ExternalModuleChannelDefinition)this.channels[(i * 2) + 1] : null,
                        this._model.eeprom.CanSlotConfiguration[i].ResponseIdentifier,
                        this._model.eeprom.CanSlotConfiguration[i].RequestIdentifier));
            }

            foreach (var channel in tempRequestResponseIds)
            {
                channel.PropertyChanged += (s, e) =>
                {
                    // A change in any slot writes every slot's identifiers back, reading them from
                    // the requestResponseIdentifiers field, which holds these same objects once it
                    // is assigned below.
                    for (int i = 0; i < tempRequestResponseIds.Count; i++)
                    {
                        this._model.eeprom.CanSlotConfiguration[i].RequestIdentifier = this.requestResponseIdentifiers[i].RequestIdentifier;
                        this._model.eeprom.CanSlotConfiguration[i].ResponseIdentifier = this.requestResponseIdentifiers[i].ResponseIdentifier;
                    }
                };
            }

            this.RequestResponseIdentifiers = new ObservableCollection<MuiltChannelRequestResponseIdentifier>(tempRequestResponseIds);

            // The calibration object is made only in calibration mode. Its events include the
            // relayed per-axis gyro edits, and each one writes all calibration values into the
            // live struct through a reference to the field.
            if (this.IsCalibrationMode)
            {
                this.calibration = new CalibrationSettings(this._model.eeprom);
                this.calibration.PropertyChanged += (s, e) => this.calibration.UpdateEeprom(ref this._model.eeprom);
            }
        }

        // Sets both flags on every channel, then pushes the result into the struct so that
        // read-only channels store 1 and 0.
        private void SetIsScaleOffsetReadonly(bool isReadOnly)
        {
            foreach (var channel in this.Channels)
            {
                channel.SetIsScaleReadonly(isReadOnly);
                channel.SetIsOffsetReadonly(isReadOnly);
            }

            this.UpdateChannelValues();
        }

        private void UpdateChannelValues()
        {
            for (int i = 0; i < this.channels.Count; i++)
            {
                // Only channels with an index below ChannelInformation.Length (9) have an entry,
                // and unit type 85 never writes here. A read-only scale stores 1 and a read-only
                // offset stores 0; for example, with output Off every channel stores scale 1 and
                // offset 0 whatever value it shows.
                if (i < this._model.eeprom.ChannelInformation.Length && this.UnitType != 85)
                {
                    this._model.eeprom.ChannelInformation[i].Scale = ((ImuChannelDefinition)this.channels[i]).IsScaleReadonly ? 1f : (float)((ImuChannelDefinition)this.channels[i]).Scale;
                    this._model.eeprom.ChannelInformation[i].Offset = ((ImuChannelDefinition)this.channels[i]).IsOffsetReadonly ? 0f : (float)((ImuChannelDefinition)this.channels[i]).Offset;
                }
            }
        }
    }
}
