/*
 * Edits the CAN configuration stored in the EEPROM structure of a module registered for unit type
 * 9008, and exposes it to a WPF view. Initialize decodes the slot tables in the model into
 * VehicleCAN signals and one OutgoingId per slot. UpdateOutgoingChannels pairs those signals with
 * outgoing IDs, one signal per channel or two when packed. UpdateVehicleCan encodes the signals
 * back into the slot tables, so edits to a signal, adds, removes and mode changes all end up in
 * the structure. Baud-rate properties read and write the two timing bytes in ModuleData directly.
 * Saving and writing to the unit are only allowed while no two outgoing channels share a response
 * ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    [MelmevoModuleAttribute(UnitType = new short[] { 9008 })]
    public partial class ViewModel : MelmevoModule
    {
        #region Fields
        // Byte-level snapshot of the structure taken by BeginEdit, handed back by CancelEdit, and
        // replaced with an empty model by EndEdit.
        private Model _backupModel;

        // Owns the EEPROM structure; nearly every property reads or writes its fields directly
        // instead of keeping its own copy.
        private Model _model;

        private CanFullSignal _selectedChannel;

        // Holds a lazy OfType query over whatever the view passed to SelectedChannels, so it is
        // re-evaluated each time it is enumerated.
        private IEnumerable<CanFullSignal> _selectedChannels;

        private ICommand add;

        // Filled by OutgoingCanIdOk; an empty string means the outgoing configuration has no
        // duplicate response ID.
        private string configurationErrorMessage;

        // Non-null only while the custom baud-rate dialog is open; CustomBaudRateViewModel_OnClose
        // sets it back to null.
        private SetCanBaudRateViewModel customBaudRateViewModel;

        // Remembers a non-standard timing while a standard rate is selected, so choosing NA again
        // restores it (see ApplyBaudRate).
        private BitTimingSetting customBitTimingSetting = new BitTimingSetting(0, 118, 500.0f);

        private ICommand export;

        // Replaced as a whole by UpdateOutgoingChannels rather than edited in place.
        private ObservableCollection<OutgoingChannel> outgoingChannels;

        // One entry per EEPROM slot, built in Initialize; entry i supplies the request and
        // response IDs for VehicleCAN[i].
        private ObservableCollection<OutgoingId> outgoingIDs;

        private ICommand remove;

        private string saveConfigurationToolTip;

        private OutgoingChannel selectedOutgoingChannel;

        private ICommand setCustomBaudRate;

        // Decoded vehicle signals, at most 16 (CanAdd); list position i is written back to slot i.
        private ObservableCollection<CanFullSignal> vehicleCAN;
        #endregion

        #region Constructors
        // Initialize reads _model, so the model must already be assigned (CreateModel assigns it)
        // before this body runs.
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            Initialize();
            LoadCanDataBase = new MelmevoCommand(ExecuteLoadCanDataBase, CanExecuteLoadCanDataBase);
        }
        #endregion

        #region Properties

        public ICommand AddSignal
        {
            get
            {
                return add ?? (add = new MelmevoCommand(ExecuteAdd, CanAdd));
            }
        }

        // Not stored: the getter maps the current timing bytes to a named rate, or NA when they
        // match none of them.
        public DefaultBaudRate BaudRate
        {
            get
            {
                return GetBaudRate(BitTimingSetting);
            }

            set
            {
                ApplyBaudRate(value);
                RaisePropertyChanged("BaudRate");
            }
        }

        // Only the two register bytes ModuleData[0] and ModuleData[1] are stored; the getter
        // recomputes the whole setting, including the rate, from them. Writing raises BaudRate as
        // well, because that value is derived from the same bytes.
        public BitTimingSetting BitTimingSetting
        {
            get
            {
                return CanBaudRateCalculator.GetBaudRateKhz(CanChipType.MCP2515, 16, _model.eeprom.ModuleData[0], _model.eeprom.ModuleData[1]);
            }

            set
            {
                _model.eeprom.ModuleData[0] = value.Btr[0];
                _model.eeprom.ModuleData[1] = value.Btr[1];
                RaisePropertyChanged("BitTimingSetting");
                RaisePropertyChanged("BaudRate");
            }
        }

        public SetCanBaudRateViewModel CustomBaudRateViewModel
        {
            get
            {
                return customBaudRateViewModel;
            }

            set
            {
                customBaudRateViewModel = value;

                RaisePropertyChanged("CustomBaudRateViewModel");
            }
        }

        public string ConfigurationErrorMessage
        {
            get
            {
                return configurationErrorMessage;
            }

            private set
            {
                configurationErrorMessage = value;
                // Both tooltips show the error text while there is an error and fall back to their
                // default resources when the message is empty.
                SaveConfigurationToolTip = string.IsNullOrEmpty(value) ? Properties.BaseModulesResources.SaveConfigurationToolTip : value;
                this.WriteToUnitToolTip = string.IsNullOrEmpty(value) ? Properties.BaseModulesResources.WriteToUnitToolTip : value;
            }
        }

        // Raises no change notification; only ApplyBaudRate reads and writes it.
        public BitTimingSetting CustomBitTimingSetting
        {
            get
            {
                return customBitTimingSetting;
            }

            set
            {
                customBitTimingSetting = value;
            }
        }

        public ICommand ExportChannels
        {
            get
            {
                return export ?? (export = new MelmevoCommand(ExecuteExport, CanExport));
            }
        }

        // Shown and edited as hex text. The setter raises no notification, so callers such as
        // OutputMode raise GroupPollIDHex themselves.
        public string GroupPollIDHex
        {
            get
            {
                return HexValue.IntToHex(_model.eeprom.GroupPollID, 1);
            }

            set
            {
                _model.eeprom.GroupPollID = (int)HexValue.HexToInt(value);
            }
        }

        // Stored as a byte, 255 for true and 0 for false; any nonzero value reads as true.
        // Changing it rebuilds the outgoing channels, because that clamps IDs to 0x7FF or
        // 0x1FFFFFFF.
        public bool IsExtended
        {
            get
            {
                return _model.eeprom.CanSettings.extendedIdents != 0;
            }

            set
            {
                _model.eeprom.CanSettings.extendedIdents = value ? (byte)255 : (byte)0;
                RaisePropertyChanged("IsExtended");
                UpdateOutgoingChannels();
            }
        }

        // This and the other Visibility properties are derived from OutputMode, whose setter
        // raises change notifications for all of them.
        public Visibility IsNotPolledMelmevo
        {
            get
            {
                return OutputMode == CANModes.Polled ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        // Stored as 255 or 0 like IsExtended. Toggling it rebuilds the outgoing channels, because
        // packing puts two signals into one channel.
        public bool IsPacked
        {
            get
            {
                return _model.eeprom.CanSettings.packed != 0;
            }

            set
            {
                _model.eeprom.CanSettings.packed = value ? (byte)255 : (byte)0;
                RaisePropertyChanged("IsPacked");
                UpdateOutgoingChannels();
            }
        }

        public Visibility IsPolledMelmevo
        {
            get
            {
                return OutputMode == CANModes.Polled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsTimedMode
        {
            get
            {
                return OutputMode == CANModes.Timed ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsUserPolledMode
        {
            get
            {
                return OutputMode == CANModes.User_Polled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ObservableCollection<OutgoingChannel> OutgoingChannels
        {
            get
            {
                return outgoingChannels;
            }

            set
            {
                if (outgoingChannels != value)
                {
                    outgoingChannels = value;
                    RaisePropertyChanged("OutgoingChannels");
                }
            }
        }

        public ObservableCollection<OutgoingId> OutgoingIDs
        {
            get
            {
                return outgoingIDs;
            }

            set
            {
                if (outgoingIDs != value)
                {
                    outgoingIDs = value;
                    RaisePropertyChanged("OutgoingIDs");
                }
            }
        }

        // Setting the mode pushes the user-polled visibility into each existing outgoing channel
        // and clears ModuleData[2] for User_Polled and Timed, the same rule Initialize applies on
        // load. Switching to Polled also resets the group poll ID to hex 400.
        public CANModes OutputMode
        {
            get
            {
                return (CANModes)_model.eeprom.CanSettings.mode;
            }

            set
            {
                _model.eeprom.CanSettings.mode = (byte)value;
                foreach (var item in OutgoingChannels)
                {
                    item.IsUserPolled = OutputMode == CANModes.User_Polled ? Visibility.Visible : Visibility.Collapsed;
                }

                if (value == CANModes.User_Polled || value == CANModes.Timed)
                {
                    _model.eeprom.ModuleData[2] = 0;
                }

                RaisePropertyChanged("OutputMode");
                RaisePropertyChanged("IsTimedMode");
                RaisePropertyChanged("IsPolledMelmevo");
                RaisePropertyChanged("IsNotPolledMelmevo");
                RaisePropertyChanged("IsUserPolledMode");
                if (value == CANModes.Polled)
                {
                    GroupPollIDHex = "400";
                    RaisePropertyChanged("GroupPollIDHex");
                }
            }
        }

        public ICommand RemoveSignal
        {
            get
            {
                return remove ?? (remove = new MelmevoCommand(ExecuteRemove, CanRemove));
            }
        }

        public string SaveConfigurationToolTip
        {
            get
            {
                return saveConfigurationToolTip;
            }

            private set
            {
                saveConfigurationToolTip = value;
                RaisePropertyChanged("SaveConfigurationToolTip");
            }
        }

        // Selecting a single channel also replaces SelectedChannels with a one-element array, so
        // RemoveSignal works the same for single and multiple selection.
        public CanFullSignal SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }

            set
            {
                if (_selectedChannel != value)
                {
                    _selectedChannel = value;
                    SelectedChannels = new[] { _selectedChannel };
                    RaisePropertyChanged("SelectedChannel");
                }
            }
        }

        // Accepts the view's untyped multi-selection; OfType keeps only CanFullSignal items and
        // drops nulls.
        public IEnumerable SelectedChannels
        {
            get
            {
                return _selectedChannels;
            }

            set
            {
                if (_selectedChannels != value)
                {
                    _selectedChannels = value.OfType<CanFullSignal>();
                    RaisePropertyChanged("SelectedChannels");
                    RaisePropertyChanged("SelectedChannel");
                }
            }
        }

        public OutgoingChannel SelectedOutgoingChannel
        {
            get
            {
                return selectedOutgoingChannel;
            }

            set
            {
                if (selectedOutgoingChannel != value)
                {
                    selectedOutgoingChannel = value;
                    RaisePropertyChanged("SelectedOutgoingChannel");
                }
            }
        }

        public ICommand SetCustomBaudRate
        {
            get
            {
                return setCustomBaudRate ?? (setCustomBaudRate = new MelmevoCommand(ExecuteSetCustomBaudRate, CanExecuteSetCustomBaudRate));
            }

            set
            {
                setCustomBaudRate = value;
            }
        }

        public ushort TimedModeTimer
        {
            get
            {
                return _model.eeprom.CanSettings.timer;
            }

            set
            {
                _model.eeprom.CanSettings.timer = value;
                RaisePropertyChanged("TimedModeTimer");
            }
        }

        public ObservableCollection<CanFullSignal> VehicleCAN
        {
            get
            {
                return vehicleCAN;
            }

            set
            {
                if (vehicleCAN != value)
                {
                    vehicleCAN = value;
                    RaisePropertyChanged("VehicleCAN");
                }
            }
        }

        // Derived from the version string held in the EEPROM structure.
        public override Version Version { get { return this.GetVersion(_model.eeprom.EepromVersionString); } }
        #endregion

        #region Methods

        #region Implemented
        // Serialises the structure to bytes and builds a separate Model from them, so later edits
        // to _model leave the snapshot untouched. Repeated calls while already editing keep the
        // first snapshot.
        public override void BeginEdit()
        {
            if (!IsEditing)
            {
                _backupModel = new Model(StructureFunctions.StructureToByteArray(this._model.eeprom));
                IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // Passes both models by reference to the base overload, which performs the
                // restore.
                CancelEdit(ref _model, ref _backupModel);
            }
        }

        public override void EndEdit()
        {
            if (IsEditing)
            {
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        // Checked whenever the command state is queried; as a side effect it refreshes the error
        // message and the tooltips.
        protected override bool CanExecuteSaveSettings(object param)
        {
            return base.CanExecuteSaveSettings(param) && OutgoingCanIdOk();
        }

        protected override bool CanExecuteWriteEepromSettingsToUnit(object param)
        {
            return base.CanExecuteWriteEepromSettingsToUnit(param) && OutgoingCanIdOk();
        }

        protected override void CreateModel(byte[] data)
        {
            // The base also keeps a copy of the unmodified bytes alongside the working model.
            this._model = new Model(data);
            base.CreateCopyOfOriginalEeprom(data);
        }

        // Loads a settings file for this unit type and lays its bytes over the current structure,
        // then decodes everything again through Initialize. If the load fails without being
        // cancelled, an information message with the file name is sent on the sliding-message
        // channel.
        protected override void ExecuteLoadSettings(object param)
        {
            byte[] loadedSettings = null;
            string fullyQualifiedFileName;
            bool wasCancelled;
            if (MelmevoSettingsFiles.Load(
                    UnitType,
                    170,
                    new Version(0, 0, 0),
                    null,
                    ref loadedSettings,
                    out fullyQualifiedFileName,
                    out wasCancelled))
            {
                var bytes = this.GetEepromDataAsByteList().ToArray();
                // A shorter file only replaces the start. For example, 150 loaded bytes over a
                // 200-byte structure replace bytes 0 to 149 and keep 150 to 199. A file longer
                // than the structure copies nothing, so the model is rebuilt from the current
                // bytes.
                if (loadedSettings.Length <= bytes.Length)
                {
                    for (var i = 0; i < loadedSettings.Length; i++)
                    {
                        bytes[i] = loadedSettings[i];
                    }
                }

                this._model = new Model(bytes);
                this.Initialize();
            }
            else if (!wasCancelled)
            {
                Messenger.Default.Send(
                    new InformationMessage(
                        string.Format("{0}{1}{2}", Melmevo.FileRoutines.Properties.Resources.ProblemOccurredLoadingFile, Environment.NewLine, fullyQualifiedFileName),
                        Properties.BaseModulesResources.Information),
                    "SlidingInformationMessage");
            }
        }

        protected override void ExecuteSaveSettings(object param)
        {
            this.OnSettingsSaved(MelmevoSettingsFiles.Save(this.UnitType, this.SubType, this.Version, base.SerialNumber, this.GetEepromDataAsByteList().ToArray()));
        }

        // Marshals the structure, so the list length equals GetEepromSize.
        public override List<byte> GetEepromDataAsByteList()
        {
            return new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom));
        }

        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(this._model.eeprom);
        }

        // Fails when data is shorter than the structure. The received bytes are copied into data
        // from index 1 onward, and data[0] is left as it was.
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            if (data.Count < this.GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            var packetReceived = base.Port.DownloadFromUnit_StandardProtocol(1, 65);

            for (var i = 0; i < packetReceived.Count; i++)
            {
                data[1 + i] = packetReceived[i];
            }
        }

        /// <summary>
        /// Applies the given baud rate to the model.
        /// </summary>
        private void ApplyBaudRate(DefaultBaudRate baudRate)
        {
            // Defaults to the Baud500 prescaler; every standard rate uses 50 as the second byte,
            // which is the value GetBaudRate checks for.
            byte brp = 129;
            const byte phaseBuffer1 = 50;

            if (baudRate == DefaultBaudRate.NA)
            {
                // Load user settings
                BitTimingSetting = CustomBitTimingSetting;
                return;
            }

            // If the current timing is non-standard, it is stashed before being overwritten, so
            // selecting NA later brings it back.
            if (GetBaudRate(BitTimingSetting) == DefaultBaudRate.NA)
            {
                // Save user settings
                CustomBitTimingSetting = BitTimingSetting;
            }

            switch (baudRate)
            {
                case DefaultBaudRate.Baud125:
                    brp = 135;
                    break;

                case DefaultBaudRate.Baud250:
                    brp = 131;
                    break;

                case DefaultBaudRate.Baud500:
                    brp = 129;
                    break;

                case DefaultBaudRate.Baud1000:
                    brp = 128;
                    break;
            }

            // The enum's numeric value is passed as the rate in kHz, the same value GetBaudRate
            // compares against. For example, Baud250 stores the bytes {131, 50}.
            BitTimingSetting = new BitTimingSetting(brp, phaseBuffer1, (double)baudRate);
        }

        private bool CanAdd(object param)
        {
            // Limited to 16 signals, the same slot count Initialize decodes.
            return VehicleCAN.Count < 16;
        }

        private bool CanExecuteSetCustomBaudRate(object param)
        {
            return BaudRate == DefaultBaudRate.NA;
        }

        // True as soon as one unencrypted signal exists; false when the list is empty or every
        // signal is encrypted.
        private bool CanExport(object param)
        {
            // Can only export VehicleCAN if they are not all encrypted
            foreach (var item in VehicleCAN.Where(c => !c.IsEncrypted))
            {
                return true;
            }

            return false;
        }

        private bool CanRemove(object param)
        {
            return _selectedChannels != null && _selectedChannels.Any();
        }

        private void CustomBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
        {
            // When the close arguments carry no timing, the current bytes are left unchanged; the
            // dialog view model is cleared either way.
            if (e.BitTimingSetting != null)
            {
                BitTimingSetting = e.BitTimingSetting;
            }

            CustomBaudRateViewModel = null;
        }

        // The new signal is subscribed to UpdateVehicleCan, so any later edit to it is encoded
        // into the structure. It is then selected, and the outgoing channels are rebuilt, which
        // also writes its slot.
        private void ExecuteAdd(object param)
        {
            // Create new CanFullSignal
            var newCanFullSignal = new CanFullSignal
            {
                Length = 1,
                Name = Properties.Can02Resources.NewChannel
            };

            // Add new signal
            VehicleCAN.Add(newCanFullSignal);

            ((BasePropertyChanged)vehicleCAN[vehicleCAN.Count - 1]).PropertyChanged += UpdateVehicleCan;

            SelectedChannel = newCanFullSignal;

            // Now update the Outgoing Channels with this new data
            UpdateOutgoingChannels();
        }

        // Exports the VehicleCan to a CanDataBase(.dbc file)
        private void ExecuteExport(object param)
        {
            // Populate collection with channels that are not encrypted
            var channels = new Collection<CanFullSignal>();
            // Encrypted signals are left out of the exported database.
            foreach (var item in VehicleCAN.Where(c => !c.IsEncrypted))
            {
                channels.Add(item);
            }

            // Started without being awaited; control returns before the file is written.
            Melmevo.FileRoutines.Win.CanDataBase.SaveToDbcAsync(channels, null);
        }

        // CanRemove guarantees a non-empty selection, which Max needs. The next selection is the
        // signal after the highest selected index. For example, with five signals and indices 1
        // and 2 selected, the old index 3 is chosen, which sits at index 1 after removal. If the
        // highest index is the last one, or is not found, the last remaining signal is selected
        // instead.
        private void ExecuteRemove(object param)
        {
            var index = _selectedChannels.Select(c => vehicleCAN.IndexOf(c)).Max();
            var selPos = index < 0 || index == vehicleCAN.Count - 1 ? null : vehicleCAN[index + 1];
            // The selection is copied first, because it is a lazy query over a view-owned
            // collection that can change while items are being removed.
            foreach (var item in _selectedChannels.ToArray())
            {
                ((BasePropertyChanged)item).PropertyChanged -= UpdateVehicleCan;
                this.VehicleCAN.Remove(item);
                // Re-encodes the slots after each removal, so the freed trailing slot is cleared
                // in the structure.
                UpdateVehicleCan(null, new PropertyChangedEventArgs(string.Empty));
            }

            SelectedChannel = selPos ?? vehicleCAN.LastOrDefault();
            UpdateOutgoingChannels();
        }

        private void ExecuteSetCustomBaudRate(object param)
        {
            // Opens the dialog seeded with the current timing; the callback applies the result and
            // closes it.
            CustomBaudRateViewModel = new SetCanBaudRateViewModel(BitTimingSetting, CanChipType.MCP2515, 16, CustomBaudRateViewModel_OnClose);
        }

        // A named rate is returned only when the second byte is 50, the computed rate equals an
        // enum value, and the first byte equals the prescaler ApplyBaudRate writes for that rate.
        // For example, {131, 50} at 250 kHz gives Baud250, while {130, 50} gives NA.
        private static DefaultBaudRate GetBaudRate(BitTimingSetting bitTimingSetting)
        {
            if (bitTimingSetting.Btr[1] == 50)
            {
                foreach (DefaultBaudRate baudRate in Enum.GetValues(typeof(DefaultBaudRate)).OfType<DefaultBaudRate>())
                {
                    if (Maths.Compare(bitTimingSetting.BaudRateKHz, (double)baudRate) == ValueIs.Equal)
                    {
                        switch (baudRate)
                        {
                            case DefaultBaudRate.Baud125:
                                if (bitTimingSetting.Btr[0] == 135)
                                {
                                    return baudRate;
                                }

                                break;

                            case DefaultBaudRate.Baud250:
                                if (bitTimingSetting.Btr[0] == 131)
                                {
                                    return baudRate;
                                }

                                break;

                            case DefaultBaudRate.Baud500:
                                if (bitTimingSetting.Btr[0] == 129)
                                {
                                    return baudRate;
                                }

                                break;

                            case DefaultBaudRate.Baud1000:
                                if (bitTimingSetting.Btr[0] == 128)
                                {
                                    return baudRate;
                                }

                                break;
                        }
                    }
                }
            }

            return DefaultBaudRate.NA;
        }

        /// <summary>
        /// Initialises the model.
        /// </summary>
        private void Initialize()
        {
            // Fresh collections discard the previous signals; the baud field in CanSettings is
            // forced to 500 on every decode.
            VehicleCAN = new ObservableCollection<CanFullSignal>();
            OutgoingChannels = new ObservableCollection<OutgoingChannel>();
            OutgoingIDs = new ObservableCollection<OutgoingId>();
            _model.eeprom.CanSettings.baud = 500;

            byte start;
            for (var i = 0; i < 16; i++)
            {
                // A slot becomes a signal only when its identifier is nonzero and status bit 0x80
                // is set. Skipped slots are not kept as gaps, so list positions can differ from
                // slot numbers, and the next write-back stores the signals compacted into slots 0
                // onward.
                if (_model.eeprom.VehicleSlotConfiguration[i].Identifier != 0 && (_model.eeprom.ChannelInfo[i].Status & 128) == 128)
                {
                    var firstCanFullSignal = new CanFullSignal()
                    {
                        Identifier = (int)_model.eeprom.VehicleSlotConfiguration[i].Identifier & int.MaxValue,
                        ByteOrder = (_model.eeprom.VehicleSlotConfiguration[i].Direction & 128) == 128 ? ByteOrder.MSB : ByteOrder.LSB,
                        DataFormat = DataFormat.Unsigned
                    };

                    var canFullSignal = firstCanFullSignal;
                    // Format flags in Direction are tested in order signed, float, double and
                    // coded; if several are set, the last matching one wins.
                    if ((_model.eeprom.VehicleSlotConfiguration[i].Direction & 64) == 64)
                    {
                        canFullSignal.DataFormat = DataFormat.SignedBit;
                    }

                    if ((_model.eeprom.VehicleSlotConfiguration[i].Direction & 8) == 8)
                    {
                        canFullSignal.DataFormat = DataFormat.Float;
                    }

                    if ((_model.eeprom.VehicleSlotConfiguration[i].Direction & 16) == 16)
                    {
                        canFullSignal.DataFormat = DataFormat.Double;
                    }

                    if ((_model.eeprom.VehicleSlotConfiguration[i].Direction & 32) == 32)
                    {
                        canFullSignal.DataFormat = DataFormat.Coded;
                    }

                    start = _model.eeprom.VehicleSlotConfiguration[i].Start;

                    // For LSB order the byte index of the start bit is mirrored and the bit within
                    // the byte is kept, computed as 56 - (start / 8) * 16 + start. For example, a
                    // stored 10 (byte 1, bit 2) becomes 50 (byte 6, bit 2), and a stored 60
                    // becomes 4.
                    if (canFullSignal.ByteOrder == ByteOrder.LSB)
                    {
                        int minus = start;
                        minus = 56 - minus / 8 * 16;
                        minus += start;
                        start = (byte)minus;
                    }

                    canFullSignal.StartBit = start;
                    canFullSignal.Length = _model.eeprom.VehicleSlotConfiguration[i].Length;
                    canFullSignal.Scale = _model.eeprom.VehicleSlotConfiguration[i].Scale;
                    canFullSignal.Offset = _model.eeprom.VehicleSlotConfiguration[i].Offset;
                    canFullSignal.IsExtended = (_model.eeprom.VehicleSlotConfiguration[i].Identifier & 0x80000000) == 0x80000000;
                    canFullSignal.Name = _model.eeprom.ChannelInfo[i].Name.Data;
                    canFullSignal.Units = _model.eeprom.ChannelInfo[i].Units.Data;
                    canFullSignal.IsEncrypted = (_model.eeprom.VehicleSlotConfiguration[i].Direction & 0x01) == 0x01;

                    VehicleCAN.Add(canFullSignal);

                    ((BasePropertyChanged)vehicleCAN[vehicleCAN.Count - 1]).PropertyChanged += UpdateVehicleCan;
                }

                // Added for all 16 slots whether or not a signal was decoded, so OutgoingIDs[i]
                // exists for every signal index that UpdateOutgoingChannels and UpdateVehicleCan
                // read.
                OutgoingIDs.Add(new OutgoingId(_model.eeprom.CANSlotConfiguration[i].RequestIdentifier, _model.eeprom.CANSlotConfiguration[i].ResponseIdentifier, _model, outgoingIDs.Count));
            }

            if (_model.eeprom.CanSettings.mode == (byte)CANModes.User_Polled || _model.eeprom.CanSettings.mode == (byte)CANModes.Timed)
            {
                _model.eeprom.ModuleData[2] = 0;
            }

            // Also encodes the decoded signals straight back, so the structure immediately matches
            // the compacted list.
            UpdateOutgoingChannels();

            RaisePropertyChanged("VehicleCAN");
            RaisePropertyChanged("OutgoingChannels");
            RaisePropertyChanged("IsPacked");
            RaisePropertyChanged("IsExtended");
            RaisePropertyChanged("OutgoingIDs");
            RaisePropertyChanged("OutputMode");
            RaisePropertyChanged("IsTimedMode");
            RaisePropertyChanged("IsPolledMelmevo");
            RaisePropertyChanged("IsNotPolledMelmevo");
            RaisePropertyChanged("TimedModeTimer");
            RaisePropertyChanged("IsTimedMode");
            RaisePropertyChanged("GroupPollIDHex");
            RaisePropertyChanged("IsUserPolledMode");
            RaisePropertyChanged("BitTimingSetting");
            RaisePropertyChanged("BaudRate");
        }

        // Walks the outgoing channels in order and stops at the first response ID already seen.
        // For example, 0x100, 0x101 and 0x100 fail on the third channel. When not packed, a hint
        // to select the pack option is added to the message. An empty list yields no error.
        private bool OutgoingCanIdOk()
        {
            var occupiedIDs = new List<uint>();
            var errorString = new StringBuilder();
            foreach (OutgoingChannel item in this.outgoingChannels)
            {
                if (occupiedIDs.Contains(item.ID.Response))
                {
                    errorString.Append(Properties.Can02Resources.DuplicatedIdOnOutgoingCanError);
                    if (IsPacked)
                    {
                        break;
                    }
                    else
                    {
                        errorString.AppendLine();
                        errorString.Append(Properties.Can02Resources.SelectPackOption);
                    }

                    break;
                }

                occupiedIDs.Add(item.ID.Response);
            }

            ConfigurationErrorMessage = errorString.ToString();
            return string.IsNullOrEmpty(ConfigurationErrorMessage);
        }

        /// <summary>
        /// Updates the OutgoingChannels and _model.eeprom where appropriate.
        /// </summary>
        private void UpdateOutgoingChannels()
        {
            // Don't do anything if this is executed before Initialized is called.
            if (VehicleCAN != null && OutgoingChannels != null)
            {
                // Maximum ID is 0x1FFFFFFF with extended identifiers and 0x7FF without.
                uint maximum = (uint)(this._model.eeprom.CanSettings.extendedIdents != 0 ? 0x1fffffff : 0x7ff);
                var newOutgoingChannels = new List<OutgoingChannel>();

                OutgoingChannel outgoingChannel;

                for (int i = 0; i < this.VehicleCAN.Count; i++)
                {
                    // Unpacked, each signal gets its own channel. Packed, even-indexed signals
                    // open a channel using OutgoingIDs at that index, and the following odd signal
                    // fills its Data4_7 half. For example, five packed signals give three
                    // channels, the last with only Data0_3.
                    if (!this.IsPacked || i % 2 == 0)
                    {
                        outgoingChannel = new OutgoingChannel();
                        outgoingChannel.ID = this.OutgoingIDs[i];
                        outgoingChannel.Data0_3 = this.VehicleCAN[i];
                        outgoingChannel.IsUserPolled = this.OutputMode == CANModes.User_Polled ? Visibility.Visible : Visibility.Collapsed;
                        newOutgoingChannels.Add(outgoingChannel);
                    }
                    else
                    {
                        newOutgoingChannels[newOutgoingChannels.Count - 1].Data4_7 = this.vehicleCAN[i];
                    }
                }

                this.OutgoingChannels = new ObservableCollection<OutgoingChannel>(newOutgoingChannels);
                // Packed, the count is twice the channel count even when the last channel is half
                // full, so five packed signals store 6 and five unpacked store 5.
                this._model.eeprom.CanSettings.txCount = this.IsPacked ? (byte)(newOutgoingChannels.Count * 2) : (byte)newOutgoingChannels.Count;

                foreach (OutgoingChannel item in OutgoingChannels)
                {
                    // IDs above the current maximum are clamped. For example, turning off extended
                    // IDs changes a response of 0x12345 to 0x7FF.
                    if (item.ID.Request > maximum)
                    {
                        item.ID.Request = maximum;
                    }

                    if (item.ID.Response > maximum)
                    {
                        item.ID.Response = maximum;
                    }
                }
            }

            // Runs after the rebuild so the slot tables pick up clamped IDs and the new signal
            // order.
            UpdateVehicleCan(null, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Updates the VehicleCAN and _model.eeprom where appropriate.
        /// </summary>
        /// <param name="sender">The sender of the method.</param>
        /// <param name="e">Arguments not used.</param>
        private void UpdateVehicleCan(object sender, PropertyChangedEventArgs e)
        {
            // Subscribed to every signal's PropertyChanged and also called directly; it ignores
            // its arguments and re-encodes every slot from the current list.
            byte start;
            for (int i = 0; i < vehicleCAN.Count; i++)
            {
                _model.eeprom.ChannelInfo[i].Status |= 128;
                _model.eeprom.ChannelInfo[i].Name.Data = vehicleCAN[i].Name;
                _model.eeprom.ChannelInfo[i].Units.Data = VehicleCAN[i].Units;
                // Stores the extended flag in the top identifier bit, the inverse of the masking
                // done in Initialize.
                _model.eeprom.VehicleSlotConfiguration[i].Identifier = (uint)vehicleCAN[i].Identifier | (vehicleCAN[i].IsExtended ? 0x80000000u : 0u);

                start = vehicleCAN[i].StartBit;

                // Invert the start bit to comply with Intel Byte order
                if (vehicleCAN[i].ByteOrder == ByteOrder.LSB)
                {
                    // Inverse of the mirroring in Initialize: (63 - start) / 8 * 16 - 56 is added
                    // to the start. For example, 50 gives (13 / 8) * 16 - 56 = -40, so 10 is
                    // stored. For 56 the offset is -56, and byte wrap-around turns 56 + 200 into 0
                    // in the default unchecked context.
                    int minus = start;
                    minus = ((8 * 8) - 1 - minus) / 8;
                    minus *= 16;
                    minus -= 7 * 8;
                    start += (byte)minus;
                }

                _model.eeprom.VehicleSlotConfiguration[i].Start = start;
                _model.eeprom.VehicleSlotConfiguration[i].Length = vehicleCAN[i].Length;
                _model.eeprom.VehicleSlotConfiguration[i].Scale = (float)vehicleCAN[i].Scale;
                _model.eeprom.VehicleSlotConfiguration[i].Offset = (float)vehicleCAN[i].Offset;
                // Direction is rebuilt from zero, so flags from an earlier data format do not
                // survive a change of format.
                _model.eeprom.VehicleSlotConfiguration[i].Direction = this.vehicleCAN[i].ByteOrder == ByteOrder.MSB ? (byte)0x80 : (byte)0x00;

                switch (this.vehicleCAN[i].DataFormat)
                {
                    case DataFormat.SignedBit:
                        _model.eeprom.VehicleSlotConfiguration[i].Direction |= 0x40;
                        break;
                    case DataFormat.Float:
                        _model.eeprom.VehicleSlotConfiguration[i].Direction |= 0x08;
                        break;
                    case DataFormat.Double:
                        _model.eeprom.VehicleSlotConfiguration[i].Direction |= 0x10;
                        break;
                    case DataFormat.Coded:
                        _model.eeprom.VehicleSlotConfiguration[i].Direction |= 0x20;
                        break;
                    default:
                        break;
                }

                if (this.vehicleCAN[i].IsEncrypted)
                {
                    _model.eeprom.VehicleSlotConfiguration[i].Direction |= 0x01;
                }

                // Outgoing IDs are taken by list position, matching the pairing used in
                // UpdateOutgoingChannels.
                _model.eeprom.CANSlotConfiguration[i].RequestIdentifier = outgoingIDs[i].Request;
                _model.eeprom.CANSlotConfiguration[i].ResponseIdentifier = outgoingIDs[i].Response;
            }

            // Unselect all Data Channels
            for (int i = vehicleCAN.Count; i < _model.eeprom.VehicleSlotConfiguration.Length; i++)
            {
                // Slots past the last signal are cleared, with scale reset to 1. Their outgoing
                // IDs are still copied, so outgoingIDs needs an entry for every slot index up to
                // the array length.
                _model.eeprom.ChannelInfo[i].Status &= ~128;
                _model.eeprom.VehicleSlotConfiguration[i].Identifier = 0;
                _model.eeprom.VehicleSlotConfiguration[i].Start = 0;
                _model.eeprom.VehicleSlotConfiguration[i].Length = 0;
                _model.eeprom.VehicleSlotConfiguration[i].Scale = 1;
                _model.eeprom.VehicleSlotConfiguration[i].Offset = 0;

                _model.eeprom.CANSlotConfiguration[i].RequestIdentifier = outgoingIDs[i].Request;
                _model.eeprom.CANSlotConfiguration[i].ResponseIdentifier = outgoingIDs[i].Response;
            }
        }
        #endregion

        #endregion
    }
}
