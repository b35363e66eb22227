using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Core.Win;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// CAN module class.
    /// </summary>
    public class CanModule : CanBaseModule, ICanLogAndSendOverSerial
    {
        private CanModuleDataType dataType;
        private ObservableCollection<byte> extraData;
        private int groupPollIdentifier;
        private ObservableCollection<CanModuleChannel> oldChannels;
        private CanModuleDataType oldDataType;
        private ObservableCollection<byte> oldExtraData;
        private int oldGroupPollIdentifierCopy;
        private ICommand selectDeSelectLogAll;
        private ICommand selectDeSelectSendOverSerialAll;

        /// <summary>
        /// Initialises a new instance of the <see cref="Melmevo.VBox.Setup.CanModule"/> class.
        /// </summary>
        /// <param name="moduleSerialNumber">Module serial number.</param>
        /// <param name="checkLogEnabledStatus">Action to check if settings are changed.</param>
        /// <param name="isLoggingEnabled">Func to check if Logging is enabled.</param>
        public CanModule(int moduleSerialNumber, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled)
            : this(null, null, moduleSerialNumber, -1, new byte[7], ModuleStatus.NotDetected, checkLogEnabledStatus, isLoggingEnabled, default)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Melmevo.VBox.Setup.CanModule"/> class.
        /// </summary>
        /// <param name="readWriteChannelData">An event handler that is passed up from the VBox, used for comms.</param>
        /// <param name="vbox">The Melmevo.VBox.Setup.MelmevoModule that passed this module up.</param>
        /// <param name="canModuleDefinition">CAN module data.</param>
        /// <param name="checkLogEnabledStatus">Action to check if settings are changed.</param>
        /// <param name="isLoggingEnabled">Func to check if Logging is enabled.</param>
        /// <param name="vbbId">The VBB record id.</param>
        public CanModule(EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData, MelmevoModule vbox, CanModulesDefinition canModuleDefinition, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled, RecordId vbbId = default)
            : this(readWriteChannelData, vbox, canModuleDefinition.SerialNumber, (short)canModuleDefinition.UnitType, canModuleDefinition.ExtraInformation, ModuleStatus.Detected, checkLogEnabledStatus, isLoggingEnabled, vbbId)
        {
        }

        private CanModule(EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData, MelmevoModule vbox, int serialNumber, short unitType, byte[] extraInfo, ModuleStatus moduleStatus, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled, RecordId vbbId)
            : base(readWriteChannelData, vbox, serialNumber, unitType, extraInfo, moduleStatus, checkLogEnabledStatus, isLoggingEnabled, vbbId)
        {
            this.OldGroupPollIdentifier = null;
            this.ExtraData = new ObservableCollection<byte>(extraInfo);
            // The handler is attached to the channels present when the module is built.
            // CancelEdit attaches it to the channels it restores.
            foreach (CanModuleChannel channel in this.Channels)
            {
                channel.PropertyChanged += this.Channels_PropertyChanged;
            }
        }

        /// <summary>
        /// Gets or sets the Data_Type.
        /// </summary>
        public CanModuleDataType DataType
        {
            get
            {
                return this.dataType;
            }

            set
            {
                this.dataType = value;
                this.RaisePropertyChanged(nameof(this.DataType));
            }
        }

        /// <summary>
        /// Gets or sets the bytes read from the module when the module was read for data in the EEPROM port.
        /// These are displayed in the Channel properties.
        /// If this is the first time it has been read Count = 0.
        /// When comms are open this will return the selected unit 'extra' information.
        /// </summary>
        public ObservableCollection<byte> ExtraData
        {
            get
            {
                // The collection is created on first access, so this property never returns null.
                return this.extraData ?? (this.extraData = new ObservableCollection<byte>());
            }

            set
            {
                this.extraData = value;
                this.RaisePropertyChanged(nameof(this.ExtraData));
            }
        }

        /// <summary>
        /// Gets the value of the CAN sub type read from the module.
        /// </summary>
        [SuppressMessage("Performance", "CA1819:Properties should not return arrays", Justification = "Ignore")]
        public override byte SubType
        {
            get
            {
                // The sub type is byte 5 of the extra data whenever at least 6 bytes are present;
                // otherwise the base value is used.
                if (this.ExtraData.Count >= 6)
                {
                    return this.ExtraData[5];
                }

                return base.SubType;
            }
        }

        /// <summary>
        /// Gets or sets the Group poll identifier.
        /// </summary>
        public int GroupPollIdentifier
        {
            get
            {
                return this.groupPollIdentifier;
            }

            set
            {
                if (this.groupPollIdentifier != value)
                {
                    this.groupPollIdentifier = value;
                    this.RaisePropertyChanged(nameof(this.GroupPollIdentifier));
                }

                // The first value ever assigned becomes the baseline. After that, only
                // SetDataOnSave changes it.
                if (!this.OldGroupPollIdentifier.HasValue)
                {
                    this.OldGroupPollIdentifier = value;
                }
            }
        }

        /// <summary>
        /// Gets the last value of the GroupPollIdentifier that was read from eeprom.
        /// This is used in the summary file, eg Common.Consts.StructSttgCan.wGroupPollIdentifier,
        /// </summary>
        public int? OldGroupPollIdentifier { get; private set; }

        /// <summary>
        /// Gets or sets an ICommand to select/deselect all channels for logging.
        /// </summary>
        public ICommand SelectDeSelectLog
        {
            get { return this.selectDeSelectLogAll ?? (this.selectDeSelectLogAll = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSelectDeSelectLog, this.CanExecuteSelectDeSelectLog)); }
            set { this.selectDeSelectLogAll = value; }
        }

        /// <summary>
        /// Gets or sets an ICommand to select/deselect all channels for sending over Serial.
        /// </summary>
        public ICommand SelectDeSelectSendOverSerial
        {
            get { return this.selectDeSelectSendOverSerialAll ?? (this.selectDeSelectSendOverSerialAll = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSelectDeSelectSendOverSerial, this.CanExecuteSelectDeSelectSendOverSerial)); }
            set { this.selectDeSelectSendOverSerialAll = value; }
        }

        /// <summary>
        /// Used for comms, read or writes all the required data to/from a single channel depending on the readWrite variable.
        /// </summary>
        /// <param name="port">The ComPort that is being used.</param>
        /// <param name="module">The module containing the channels.</param>
        /// <param name="readWrite">Either reading or writing.</param>
        /// <param name="channel">The index of the channel.</param>
        /// <param name="configBit">Which data to read/write.</param>
        /// <returns>Returns true if completed, false if an error occurred.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore")]
        public static bool ReadWriteChannel(ComPort port, CanModule module, ReadWriteConfig readWrite, int channel, CanModuleConfigBits configBit)
        {
            bool returnValue = false;
            bool isReceivingComms = port.IsReceivingComms;
            // If the port is already receiving, it is set quiet for this exchange and restored
            // afterwards. If it cannot be set quiet, nothing is sent and false is returned.
            if (isReceivingComms == false || port.SetQuiet_StandardProtocol(true, false))
            {
                var readData = GetChannelData(module, readWrite, channel, configBit);
                // A copy of the outgoing bytes is kept because the port call may fill readData
                // with the reply. A write counts as successful only when the echoed bytes match
                // what was sent.
                var writtenData = new List<byte>(readData);
                if (port.CanModuleReadWriteChannelData(module.SerialNumber, channel, readWrite, configBit, readData))
                {
                    if (readWrite == ReadWriteConfig.ReadCommand)
                    {
                        returnValue = true;
                        SetChannelData(module, channel, configBit, readData);
                    }
                    else
                    {
                        // A reply shorter than what was sent leaves returnValue false.
                        if (readData.Count >= writtenData.Count)
                        {
                            returnValue = true;
                            for (int count = 0; count < writtenData.Count; count++)
                            {
                                if (readData[count] != writtenData[count])
                                {
                                    returnValue = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A failed transfer only beeps here and returns false; the caller decides how
                    // to recover.
                    SystemSounds.Beep.Play();
                }

                if (isReceivingComms)
                {
                    port.SetQuiet_StandardProtocol(false, false);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Makes a copy of the module, when editing it is this copy that can be edited.
        /// The original is updated when EndEdit is called.
        /// </summary>
        public override void BeginEdit()
        {
            if (!this.IsEditing)
            {
                // Snapshots are deep copies: the byte collections are copied and each channel is
                // cloned, so edits to the live objects do not reach them.
                this.oldGroupPollIdentifierCopy = this.GroupPollIdentifier;
                this.oldDataType = this.DataType;
                this.oldExtraData = new ObservableCollection<byte>(this.ExtraData);
                this.OldModuleDataCopy = new ObservableCollection<byte>(this.ModuleData);
                this.oldChannels = new ObservableCollection<CanModuleChannel>();
                foreach (CanModuleChannel channel in this.Channels)
                {
                    this.oldChannels.Add((CanModuleChannel)channel.Clone());
                }

                this.IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels any changes to the copy.
        /// </summary>
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                this.GroupPollIdentifier = this.oldGroupPollIdentifierCopy;
                this.DataType = this.oldDataType;
                this.ExtraData.Clear();
                foreach (byte item in this.oldExtraData)
                {
                    this.ExtraData.Add(item);
                }

                this.oldExtraData = null;
                this.ModuleData.Clear();
                foreach (byte item in this.OldModuleDataCopy)
                {
                    this.ModuleData.Add(item);
                }

                this.OldModuleDataCopy = null;
                this.Channels.Clear();
                this.Channels.Clear();
                foreach (CanModuleChannel channel in this.oldChannels)
                {
                    // Each channel is cast to the concrete type for the module's unit type. A unit
                    // type that is not listed throws, and the module is left half restored and
                    // still in edit mode.
                    switch (this.UnitType)
                    {
                        case 0x04:
                            this.Channels.Add((Adc02Channel)channel.Clone());
                            break;

                        case 0x05:
                            this.Channels.Add((TC8Channel)channel.Clone());
                            break;

                        case 0x0B:
                        case 0x23:
                            this.Channels.Add((VciChannel)channel.Clone());
                            break;

                        case 0x0F:
                            this.Channels.Add((Adc03Channel)channel.Clone());
                            break;

                        case 0x11:
                        case 0x13:
                        case 0x20:
                            this.Channels.Add((FimChannel)channel.Clone());
                            break;

                        case 0x15:
                            this.Channels.Add((ElveRexAdc03Channel)channel.Clone());
                            break;

                        case 0x17:
                            this.Channels.Add((ImuChannel)channel.Clone());
                            break;

                        case 0x19:
                            this.Channels.Add((Yaw02Channel)channel.Clone());
                            break;

                        case 0x1B:
                            this.Channels.Add((SlipAngleSensorChannel)channel.Clone());
                            break;

                        case 0x1C:
                            this.Channels.Add((SlipAngleSensorMarkIIChannel)channel.Clone());
                            break;

                        case 0x24:
                            this.Channels.Add((SpeedSensorWithSlipChannel)channel.Clone());
                            break;

                        case 0x28:
                            this.Channels.Add((InputModuleChannel)channel.Clone());
                            break;

                        case 0x29:
                            this.Channels.Add((VB20SLChannel)channel.Clone());
                            break;

                        case 0x2B:
                            this.Channels.Add((InternalSlipModuleChannel)channel.Clone());
                            break;

                        case 0x3A:
                            this.Channels.Add((VB20SL3Channel)channel.Clone());
                            break;

                        case 0x3F:
                            this.Channels.Add((InternalVehicleSeparationChannel)channel.Clone());
                            break;

                        case 0x4D:
                            this.Channels.Add((InternalLaneDepartureChannel)channel.Clone());
                            break;

                        case 0x55:
                        case 0x57:
                            this.Channels.Add((InternalVehicleSeparationChannel)channel.Clone());
                            break;

                        case 0x62:
                            this.Channels.Add((ImuChannel)channel.Clone());
                            break;

                        default:
                            throw new ArgumentException("Unhandled unit type in Melmevo.VBox.Setup.CanModule.CancelEdit - 0x" + this.UnitType.ToString("X2", CultureInfo.CurrentCulture));
                    }
                }

                foreach (CanModuleChannel channel in this.Channels)
                {
                    channel.PropertyChanged -= this.Channels_PropertyChanged;
                    channel.PropertyChanged += this.Channels_PropertyChanged;
                }

                this.oldChannels = null;
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Ends the editing mode for the Module and all its Channels.
        /// Accepts any changes made to the copy from the call to BeginEdit.
        /// </summary>
        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                // Accepting the edit only drops the snapshots; the live values are already the
                // edited ones.
                this.OldModuleDataCopy = null;
                this.oldExtraData = null;
                this.oldChannels = null;
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Used for Serial/Comms, sends & receives data to/from ALL the channel on the module.
        /// </summary>
        /// <param name="vbox">The vbox.</param>
        /// <param name="port">The port.</param>
        /// <param name="module">The module.</param>
        /// <param name="readWrite">The read write.</param>
        /// <returns>Returns true if completed, false if an error occurred.</returns>
        internal static bool ReadWriteAllChannels(SpeedSensorModule vbox, ComPort port, CanModule module, ReadWriteConfig readWrite)
        {
            bool returnValue = true;
            bool isReceivingComms = port.IsReceivingComms;
            // Values saved for this module, if any, are used instead of reading the module over
            // the link.
            ReadOnlyModule? savedData = ReadOnlyModules.GetModule(module, vbox);

            if (isReceivingComms == false || port.SetQuiet_StandardProtocol(true, false))
            {
                var config = (CanModuleConfigBits[])Enum.GetValues(typeof(CanModuleConfigBits));
                if (savedData.HasValue)
                {
                    module.GroupPollIdentifier = savedData.Value.GroupPollIdentifier;
                    for (int index = 0; index < module.ModuleData.Count; index++)
                    {
                        module.ModuleData[index] = savedData.Value.ModuleData[index];
                    }

                    // Save data read from Modules.
                    module.SetDataOnSave(CanModuleConfigBits.GroupPollIdentifier);
                    // SetModuleDataCopy(0, 0) is called once only, whatever the number of
                    // ModuleData bytes.
                    module.SetModuleDataCopy(0, 0);

                    module.SetDataOnSave(CanModuleConfigBits.ModuleSpecificData);
                }

                for (int count = 0; count < module.Channels.Count; count++)
                {
                    if (!returnValue)
                    {
                        break;
                    }

                    // Only channels beyond the saved list, or every channel when nothing is saved,
                    // are fetched from the module.
                    if (!savedData.HasValue || savedData.Value.Channels.Count <= count)
                    {
                        // The overload taking a channel count runs every config section for this
                        // channel.
                        returnValue = ReadWriteChannel(port, module, readWrite, count, module.Channels.Count);
                    }
                    else
                    {
                        // ForceEdit is raised around these assignments so the channel takes the
                        // saved values outside edit mode, and it is lowered again afterwards.
                        module.Channels[count].ForceEdit = true;
                        module.Channels[count].Name = savedData.Value.Channels[count].Name;
                        module.Channels[count].Units = savedData.Value.Channels[count].Units;
                        module.Channels[count].Scale = savedData.Value.Channels[count].Scale;
                        module.Channels[count].Offset = savedData.Value.Channels[count].Offset;
                        module.Channels[count].ForceEdit = false;
                    }
                }

                if (isReceivingComms)
                {
                    port.SetQuiet_StandardProtocol(false, false);
                }

                // The progress shown on the port is reset once all channels are done, even after a
                // failure.
                port.ProgressText = string.Empty;
                port.PercentComplete = 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Used for Serial/Comms, sends & receives data to/from ALL the channel on the module.
        /// </summary>
        /// <param name="port">Com port.</param>
        /// <param name="module">CAN module.</param>
        /// <param name="readWrite">Read / write.</param>
        /// <param name="channel">Channel index.</param>
        /// <returns>Returns true if completed, false if an error occurred.</returns>
        internal static bool ReadWriteChannel(ComPort port, CanModule module, ReadWriteConfig readWrite, int channel)
        {
            return ReadWriteChannel(port, module, readWrite, channel, null);
        }

        /// <summary>
        /// Reads/writes all the channels using the Serial com port.
        /// </summary>
        /// <param name="port">The Serial com port to use.</param>
        /// <param name="module">The module containing the channels.</param>
        /// <param name="readWrite">To read or write channel data.</param>
        /// <param name="channel">The index of the channel.</param>
        /// <param name="channelCount">The number of channels.</param>
        /// <param name="configBit">If null sends & receives the following,<br />
        /// ChannelName+Units+ExtraInformation(0 1 2 3)<br />
        /// Otherwise it decodes the read value.</param>
        /// <returns>Returns true if completed, false if an error occurred.</returns>
        internal static bool ReadWriteChannel(ComPort port, CanModule module, ReadWriteConfig readWrite, int channel, int? channelCount, CanModuleConfigBits? configBit = null)
        {
            bool returnValue = true;
            bool isReceivingComms = port.IsReceivingComms;
            bool modified;
            bool nameOrUnitsChanged = false;

            if (isReceivingComms == false || port.SetQuiet_StandardProtocol(true, false))
            {
                // The sections run in enum declaration order. SetChannelData uses TempName and
                // TempUnits, stored by the Name and Units reads, when it handles
                // NameUnitsExtraInfo, so the enum has to declare Name and Units first.
                foreach (CanModuleConfigBits config in (CanModuleConfigBits[])Enum.GetValues(typeof(CanModuleConfigBits)))
                {
                    if (!returnValue)
                    {
                        break;
                    }
                    
                    switch (config)
                    {
                        case CanModuleConfigBits.ModuleIdentification:
                        case CanModuleConfigBits.Diagnostic:
                        case CanModuleConfigBits.ExtraInformationNonVolatile:
                        case CanModuleConfigBits.Pad:
                            // These sections are never sent per channel.
                            // ExtraInformationNonVolatile is written separately by
                            // WriteDataToModule.
                            continue;
                    }

                    // Due to pull all capabilities, Read has to be actioned always
                    if (readWrite == ReadWriteConfig.ReadCommand)
                    {
                        modified = true;
                    }
                    else
                    {
                        modified = false;

                        switch (config)
                        {
                            case CanModuleConfigBits.Name:
                                if (string.Equals(module.Channels[channel].Name, module.Channels[channel].OldName) == false)
                                {
                                    modified = true;
                                    nameOrUnitsChanged = true;
                                }

                                break;

                            case CanModuleConfigBits.Units:
                                if (string.Equals(module.Channels[channel].Units, module.Channels[channel].OldUnits) == false)
                                {
                                    modified = true;
                                    nameOrUnitsChanged = true;
                                }

                                break;

                            case CanModuleConfigBits.NameUnitsExtraInfo:
                                // Bytes 8 and 9 of the name, byte 8 of the units, and
                                // ExtraInformation[4] are all carried in this block, so a change
                                // to the name or units has to resend it too.
                                if (nameOrUnitsChanged == true ||
                                    string.Equals(module.Channels[channel].Name, module.Channels[channel].OldName) == false ||
                                    string.Equals(module.Channels[channel].Units, module.Channels[channel].OldUnits) == false ||
                                    module.Channels[channel].ExtraInformation[4] != module.Channels[channel].OldExtraInformation[4])
                                {
                                    modified = true;
                                }

                                break;

                            case CanModuleConfigBits.Scale:
                                modified = module.Channels[channel].CanEditScale || module.Channels[channel].CanEditOffset;
                                break;

                            case CanModuleConfigBits.ExtraInformation:
                                for (int count = 0; count < 4; count++)
                                {
                                    if (module.Channels[channel].ExtraInformation[count] != module.Channels[channel].OldExtraInformation[count])
                                    {
                                        modified = true;
                                    }
                                }

                                break;

                            case CanModuleConfigBits.GroupPollIdentifier:
                                // The group poll identifier is always written, whether it changed
                                // or not.
                                modified = true;
                                break;

                            case CanModuleConfigBits.ModuleSpecificData:
                                for (int count = 0; count < module.ModuleData.Count; count++)
                                {
                                    if (module.ModuleData[count] != module.OldModuleData[count])
                                    {
                                        modified = true;
                                    }
                                }

                                break;
                        }
                    }

                    if (modified)
                    {
                        returnValue = ReadWriteChannel(port, module, readWrite, channel, config);
                    }

                    // After a successful transfer, or when the section was skipped because it had
                    // not changed, the current values are stored as the saved baseline.
                    if (returnValue)
                    {
                        if (config is CanModuleConfigBits.GroupPollIdentifier or CanModuleConfigBits.ModuleSpecificData)
                        {
                            module.SetDataOnSave(config);
                        }
                        else
                        {
                            module.Channels[channel].SetDataOnSave(config);
                        }
                    }
                }

                if (isReceivingComms)
                {
                    port.SetQuiet_StandardProtocol(false, false);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the data back to the modules.
        /// </summary>
        internal override void WriteDataToModule()
        {
            if (this.ModuleStatus == ModuleStatus.Detected)
            {
                bool modified = this.WriteModuleData();

                foreach (CanModuleChannel channel in this.Channels)
                {
                    if (channel.IsModified)
                    {
                        modified = true;
                        this.WriteChannelDataToModule((int)channel.ChannelIndex);
                    }
                }

                // For unit type 0x28, any modification ends with a write of the non-volatile extra
                // information block through channel 0.
                if (this.UnitType == 0x28 && modified == true)
                {
                    this.WriteChannelDataToModule(0, CanModuleConfigBits.ExtraInformationNonVolatile);
                }
            }
        }

        /// <summary>
        /// Writes the data back to the modules, uses VSI API.
        /// </summary>
        internal override void WriteDataToModuleVboxApi()
        {
        }

        /// <summary>
        /// Handles property changes of the channels.
        /// </summary>
        /// <param name="sender">The channel.</param>
        /// <param name="e">The event arguments.</param>
        private void Channels_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanModuleChannel senders are expected; any other sender throws.
            if (!(sender is CanModuleChannel))
            {
                throw new ArgumentException();
            }

            switch (e.PropertyName)
            {
                case "IsBeingLogged":
                    CommandHelper.RefreshCommands();
                    // A change to logging can change whether logging settings are valid, so the
                    // owner is asked to check again.
                    this.CheckLogEnabledStatus?.Invoke();
                    break;

                case "IsBeingSentOverSerial":
                    CommandHelper.RefreshCommands();
                    break;
            }
        }

        /// <summary>
        /// Used for comms, takes the union.datablock and converts it to the correct form to be sent to the module.<br />
        /// For example the Name has to be expanded from a 10 byte string (CString) into an 8 byte list, extra padding 0x00 is added.<br />
        /// The Scale/Offset float has to be broken down into four bytes.<br />
        /// msg.Data refers to the Union, struct that has lots of ways of accessing the same 10 bytes.<br />
        /// Each is used in a different way depending how the data is represented, eg, string, float, byte etc.
        /// </summary>
        /// <param name="module">The module to get the channel data from.</param>
        /// <param name="readWrite">Whether the data is being read from the module or being sent to the module.</param>
        /// <param name="channel">The index of the channel.</param>
        /// <param name="configBit">Config.</param>
        /// <returns>Returns a list of Data to send.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore")]
        private static List<byte> GetChannelData(CanModule module, ReadWriteConfig readWrite, int channel, CanModuleConfigBits configBit)
        {
            Union msg = new ();
            List<byte> returnValue = new ();

            if (readWrite == ReadWriteConfig.WriteCommand)
            {
                msg.b3_MSB = 0x00;
                msg.b2 = 0x00;
                msg.b1 = 0x00;
                msg.b0_LSB = 0x00;

                byte[] bytes;

                switch (configBit)
                {
                    case CanModuleConfigBits.Name:
                        // The first 8 bytes of the name go in this block, padded with zeros. Bytes
                        // 8 and 9 go in the NameUnitsExtraInfo block.
                        bytes = Helper.StringToByteArray(module.Channels[channel].Name);
                        for (int count = 0; count < 8; count++)
                        {
                            if (count < bytes.Length)
                            {
                                returnValue.Add(bytes[count]);
                            }
                            else
                            {
                                returnValue.Add(0x00);
                            }
                        }

                        break;

                    case CanModuleConfigBits.Units:
                        bytes = Helper.StringToByteArray(module.Channels[channel].Units);
                        for (int count = 0; count < 8; count++)
                        {
                            if (count < bytes.Length)
                            {
                                returnValue.Add(bytes[count]);
                            }
                            else
                            {
                                returnValue.Add(0x00);
                            }
                        }

                        break;

                    case CanModuleConfigBits.Scale:
                        // Scale and offset are each sent as a 4-byte single-precision float, low
                        // byte first, which makes 8 bytes in total.
                        msg.data = (float)(module.Channels[channel].Scale);
                        returnValue.Add(msg.b0_LSB);
                        returnValue.Add(msg.b1);
                        returnValue.Add(msg.b2);
                        returnValue.Add(msg.b3_MSB);

                        msg.data = (float)(module.Channels[channel].Offset);
                        returnValue.Add(msg.b0_LSB);
                        returnValue.Add(msg.b1);
                        returnValue.Add(msg.b2);
                        returnValue.Add(msg.b3_MSB);
                        break;

                    case CanModuleConfigBits.ExtraInformation:
                        // Each of the four 16-bit values is sent little-endian. For example,
                        // 0x1234 is sent as 0x34, 0x12.
                        returnValue.Add((byte)module.Channels[channel].ExtraInformation[0]);
                        returnValue.Add((byte)(module.Channels[channel].ExtraInformation[0] >> 8));
                        returnValue.Add((byte)module.Channels[channel].ExtraInformation[1]);
                        returnValue.Add((byte)(module.Channels[channel].ExtraInformation[1] >> 8));
                        returnValue.Add((byte)module.Channels[channel].ExtraInformation[2]);
                        returnValue.Add((byte)(module.Channels[channel].ExtraInformation[2] >> 8));
                        returnValue.Add((byte)module.Channels[channel].ExtraInformation[3]);
                        returnValue.Add((byte)(module.Channels[channel].ExtraInformation[3] >> 8));

                        break;

                    case CanModuleConfigBits.NameUnitsExtraInfo:
                        bytes = Helper.StringToByteArray(module.Channels[channel].Name);
                        for (int count = 8; count < 10; count++)
                        {
                            if (count < bytes.Length)
                            {
                                returnValue.Add(bytes[count]);
                            }
                            else
                            {
                                returnValue.Add(0x00);
                            }
                        }

                        bytes = Helper.StringToByteArray(module.Channels[channel].Units);
                        if (bytes.Length > 8)
                        {
                            returnValue.Add(bytes[8]);
                        }
                        else
                        {
                            returnValue.Add(0x00);
                        }

                        // The block holds 2 name bytes, 1 unit byte, ExtraInformation[4] (2 bytes)
                        // and Status (2 bytes), making 7 bytes that are padded to 8 below.
                        returnValue.Add((byte)module.Channels[channel].ExtraInformation[4]);
                        returnValue.Add((byte)(module.Channels[channel].ExtraInformation[4] >> 8));

                        returnValue.Add((byte)module.Channels[channel].Status);
                        returnValue.Add((byte)(module.Channels[channel].Status >> 8));

                        break;

                    case CanModuleConfigBits.GroupPollIdentifier:
                        // The identifier is sent as 4 bytes, low byte first, through the union.
                        msg.temp = module.GroupPollIdentifier;
                        returnValue.Add(msg.b0_LSB);
                        returnValue.Add(msg.b1);
                        returnValue.Add(msg.b2);
                        returnValue.Add(msg.b3_MSB);
                        break;

                    case CanModuleConfigBits.ModuleSpecificData:
                        for (int count = 0; count < 8; count++)
                        {
                            returnValue.Add(module.ModuleData[count]);
                        }

                        break;

                    case CanModuleConfigBits.ExtraInformationNonVolatile:
                        msg.temp = module.GroupPollIdentifier;
                        returnValue.Add(msg.b0_LSB);
                        returnValue.Add(msg.b1);
                        returnValue.Add(msg.b2);
                        returnValue.Add(msg.b3_MSB);
                        returnValue.Add(0x00); // Unit type not used for the write
                        returnValue.Add(0xFF); // Unit type not used for the write
                        returnValue.Add(0x00); // Sub type not used for the write
                        returnValue.Add(0x00); // Non volatile 0 - No
                        break;

                    default:
                        break;
                }
            }

            // Every frame is padded with zeros to at least 8 bytes, so a read request, which adds
            // no data, is 8 zero bytes.
            while (returnValue.Count < 8)
            {
                returnValue.Add(0x00);
            }

            return returnValue;
        }

        /// <summary>
        /// Called after reading data, this method converts the received bytes into usable values.
        /// </summary>
        /// <param name="module">The module from the data block is read or written to.<br />
        /// The EEPROM address to start reading from. Usually ConfigTables.BC2010Tables start address. Often the Relative Address.</param>
        /// <param name="channel">The index of the channel.</param>
        /// <param name="configBit">Selects which section of data to read/write.</param>
        /// <param name="data">The data to set on the channel.</param>
        private static void SetChannelData(CanModule module, int channel, CanModuleConfigBits configBit, List<byte> data)
        {
            Union msg = default(Union);

            switch (configBit)
            {
                case CanModuleConfigBits.ExtraInformation:
                    // These are the little-endian pairs written by GetChannelData, rebuilt as
                    // signed shorts. For example, 0x34, 0x12 becomes 0x1234. The value read is
                    // also stored as the initial value, so a later write counts as unmodified.
                    module.Channels[channel].ExtraInformation[0] = (short)((data[1] << 8) | data[0]);
                    module.Channels[channel].SetInitialExtraInformation(0, module.Channels[channel].ExtraInformation[0]);

                    module.Channels[channel].ExtraInformation[1] = (short)((data[3] << 8) | data[2]);
                    module.Channels[channel].SetInitialExtraInformation(1, module.Channels[channel].ExtraInformation[1]);

                    module.Channels[channel].ExtraInformation[2] = (short)((data[5] << 8) | data[4]);
                    module.Channels[channel].SetInitialExtraInformation(2, module.Channels[channel].ExtraInformation[2]);

                    module.Channels[channel].ExtraInformation[3] = (short)((data[7] << 8) | data[6]);
                    module.Channels[channel].SetInitialExtraInformation(3, module.Channels[channel].ExtraInformation[3]);

                    module.Channels[channel].RequestRaisePropertyChanged(nameof(CanModuleChannel.ExtraInformation));

                    break;

                case CanModuleConfigBits.GroupPollIdentifier:
                    msg.b0_LSB = data[0];
                    msg.b1 = data[1];
                    msg.b2 = data[2];
                    msg.b3_MSB = data[3];
                    module.GroupPollIdentifier = msg.temp;
                    break;

                case CanModuleConfigBits.ModuleSpecificData:
                    for (int count = 0; count < 8; count++)
                    {
                        module.ModuleData[count] = data[count];
                        module.SetModuleDataCopy(count, data[count]);
                    }

                    break;

                case CanModuleConfigBits.NameUnitsExtraInfo:
                    byte[] bytes;
                    byte[] newBytes;

                    // Name
                    bytes = Helper.StringToByteArray(module.Channels[channel].TempName);
                    newBytes = new byte[10];
                    for (int count = 0; count < bytes.Length; count++)
                    {
                        newBytes[count] = bytes[count];
                    }

                    newBytes[8] = data[0];
                    newBytes[9] = data[1];
                    module.Channels[channel].ForceEdit = true;
                    module.Channels[channel].Name = Helper.ByteArrayToString(newBytes).TrimEnd('\0', ' ');
                    module.Channels[channel].ForceEdit = false;

                    // Units
                    bytes = Helper.StringToByteArray(module.Channels[channel].TempUnits);
                    // The units hold 9 bytes: 8 from the earlier Units read and 1 from this block.
                    newBytes = new byte[9];
                    for (int count = 0; count < bytes.Length; count++)
                    {
                        newBytes[count] = bytes[count];
                    }

                    newBytes[8] = data[2];
                    module.Channels[channel].ForceEdit = true;
                    module.Channels[channel].Units = Helper.ByteArrayToString(newBytes).TrimEnd('\0', ' ');

                    // Change special °C back to maths character
                    if (newBytes[0] == 253)
                    {
                        newBytes[0] = 176;
                        module.Channels[channel].Units = Helper.ByteArrayToString(newBytes).TrimEnd('\0', ' ');
                    }

                    module.Channels[channel].ForceEdit = false;

                    // ExtraInformation
                    module.Channels[channel].ExtraInformation[4] = (short)((data[4] << 8) | data[3]);
                    module.Channels[channel].SetInitialExtraInformation(4, module.Channels[channel].ExtraInformation[4]);

                    // Status
                    module.Channels[channel].Status = (short)(((data[6] << 8) & 0xFF00) | (data[5] & 0x00FF));
                    break;

                case CanModuleConfigBits.Name:
                    // Only the first part of the name is kept here; the Name property is set
                    // later, when NameUnitsExtraInfo is read.
                    module.Channels[channel].TempName = (Helper.ByteArrayToString(data.ToArray()));
                    break;

                case CanModuleConfigBits.Scale:
                    msg.b0_LSB = data[0];
                    msg.b1 = data[1];
                    msg.b2 = data[2];
                    msg.b3_MSB = data[3];
                    module.Channels[channel].Scale = msg.data;

                    msg.b0_LSB = data[4];
                    msg.b1 = data[5];
                    msg.b2 = data[6];
                    msg.b3_MSB = data[7];
                    module.Channels[channel].Offset = msg.data;
                    break;

                case CanModuleConfigBits.Units:
                    module.Channels[channel].TempUnits = (Helper.ByteArrayToString(data.ToArray())).TrimEnd('\0', ' ');
                    break;
            }
        }

        /// <summary>
        /// Determines whether [can execute select dese lect log] [the specified parameter].
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [can execute select dese lect log] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Ignore")]
        private bool CanExecuteSelectDeSelectLog(object param)
        {
            return this.CanExecuteSelectDeSelectLogSendOverSerial(param);
        }

        /// <summary>
        /// Determines whether [can execute select dese lect send over serial] [the specified parameter].
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [can execute select dese lect send over serial] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Ignore")]
        private bool CanExecuteSelectDeSelectLogSendOverSerial(object param)
        {
            if (param == null)
            {
                return false;
            }

            // A bool parameter is always allowed; the real check is made later, in
            // ExecuteSelectDeSelectLogSendOverSerial.
            if (param is bool)
            {
                return true;
            }

            // Command refresh is held off while the channels are scanned, and resumed before
            // returning, so that reading channel state does not start a refresh in the middle of
            // the scan.
            CommandHelper.SuspendCommandRefresh();
            bool returnValue = false;
            // Any other parameter has to be one of the four command names; another string throws,
            // and a non-string type makes the cast throw.
            string input = (string)param;
            foreach (CanModuleChannel channel in this.Channels)
            {
                switch (input)
                {
                    case "SelectLogAll":
                        if (channel.IsLoggingEnabled && !channel.IsBeingLogged)
                        {
                            returnValue = true;
                        }

                        break;

                    case "DeSelectLogAll":
                        if (channel.IsBeingLogged && !channel.IsBeingSentOverSerial)
                        {
                            returnValue = true;
                        }

                        break;

                    case "SelectSendOverSerialAll":
                        if (channel.IsSerialEnabled && !channel.IsBeingSentOverSerial)
                        {
                            returnValue = true;
                        }

                        break;

                    case "DeSelectSendOverSerialAll":
                        if (channel.IsBeingSentOverSerial)
                        {
                            returnValue = true;
                        }

                        break;

                    default:
                        throw new ArgumentException("CanExecuteSelectDeSelectLogAll - Unrecognised param value - " + input);
                }
            }

            CommandHelper.ResumeCommandRefresh(false);
            return returnValue;
        }

        /// <summary>
        /// Determines whether [can execute select dese lect send over serial] [the specified parameter].
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// <c>true</c> if [can execute select dese lect send over serial] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteSelectDeSelectSendOverSerial(object param)
        {
            return this.CanExecuteSelectDeSelectLogSendOverSerial(param);
        }

        /// <summary>
        /// Executes the select dese lect log.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteSelectDeSelectLog(object param)
        {
            this.ExecuteSelectDeSelectLogSendOverSerial(param, InternalAnalogueToDigital.ActionType.Log);
        }

        /// <summary>
        /// Executes the select dese lect send over serial.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteSelectDeSelectSendOverSerial(object param)
        {
            this.ExecuteSelectDeSelectLogSendOverSerial(param, InternalAnalogueToDigital.ActionType.Serial);
        }

        /// <summary>
        /// Executes the select / de-select log or select / de-select send over serial.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="action">Select / de-select log or send over serial.</param>
        [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Ignore")]
        private void ExecuteSelectDeSelectLogSendOverSerial(object param, InternalAnalogueToDigital.ActionType action)
        {
            string input = string.Empty;
            // A bool parameter is turned into the matching command name so the same can-execute
            // check runs first. If that check says nothing would change, the method returns
            // without setting IsBusy.
            if (param is bool)
            {
                switch (action)
                {
                    case InternalAnalogueToDigital.ActionType.Log:
                        input = (bool)param ? "SelectLogAll" : "DeSelectLogAll";
                        break;

                    case InternalAnalogueToDigital.ActionType.Serial:
                        input = (bool)param ? "SelectSendOverSerialAll" : "DeSelectSendOverSerialAll";
                        break;
                }

                if (!this.CanExecuteSelectDeSelectLogSendOverSerial(input))
                {
                    return;
                }
            }

            bool set = false;
            bool logUsageExceeded = false;
            // This reads param again, so for a bool parameter input becomes null here and the bool
            // branch below picks the value.
            input = param as string;
            if (!string.IsNullOrEmpty(input))
            {
                switch (input)
                {
                    case "SelectLogAll":
                    case "SelectSendOverSerialAll":
                    case "SelectSendOverCanAll":
                        set = true;
                        break;

                    case "DeSelectLogAll":
                    case "DeSelectSendOverSerialAll":
                    case "DeSelectSendOverCanAll":
                        set = false;
                        break;

                    default:
                        throw new ArgumentException("ExecuteSelectDeSelectLogAll - Unrecognised param value - " + (string)param);
                }
            }
            else if (param is bool)
            {
                set = (bool)param;
            }
            else
            {
                throw new ArgumentException("ExecuteSelectDeSelectLogAll - Unrecognised param type");
            }

            if (this.VBox != null)
            {
                this.VBox.IsBusy = true;
            }

            // The work is queued at idle priority and then run on a pool thread, so the caller
            // returns at once and IsBusy stays true until the final dispatcher call clears it.
            UiDispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        Task.Factory.StartNew(
                            () =>
                            {
                                using (IEnumerator<CanModuleChannel> enumerator = this.Channels.GetEnumerator())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        CanModuleChannel channel = enumerator.Current;
                                        // Each channel is changed on the UI thread, one call per
                                        // channel, with a short pause between them so the
                                        // dispatcher can handle other work while many channels
                                        // change.
                                        Thread.Sleep(5);
                                        UiDispatcher.Invoke(
                                            new Action(
                                                () =>
                                                {
                                                    switch (action)
                                                    {
                                                        case InternalAnalogueToDigital.ActionType.Log:
                                                            if (channel.IsLoggingEnabled)
                                                            {
                                                                channel.IsBeingLogged = set;
                                                            }
                                                            else
                                                            {
                                                                // A channel that cannot be logged, but whose state
                                                                // differs from the one asked for, sets the flag, and
                                                                // the message box is then shown. Only the last such
                                                                // channel decides the value, because each one
                                                                // overwrites it.
                                                                logUsageExceeded = channel.IsBeingLogged != set;
                                                            }

                                                            break;

                                                        case InternalAnalogueToDigital.ActionType.Serial:
                                                            if (channel.IsSerialEnabled)
                                                            {
                                                                channel.IsBeingSentOverSerial = set;
                                                            }

                                                            break;
                                                    }
                                                }));
                                    }
                                }

                                // This runs after every channel has been handled, because each
                                // UiDispatcher.Invoke above is synchronous and waits for its
                                // channel.
                                UiDispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (this.VBox != null)
                                            {
                                                this.VBox.IsBusy = false;
                                            }

                                            if (logUsageExceeded)
                                            {
                                                ShowMessageBoxAlwaysOnTop(BaseModulesResources.UnableToLogAllChannels, BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }
                                        }));
                            });
                    }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Sets the data on save.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SetDataOnSave(CanModuleConfigBits item)
        {
            switch (item)
            {
                case CanModuleConfigBits.GroupPollIdentifier:
                    // After a successful save the current values become the baseline, so later
                    // writes send only newer changes.
                    this.OldGroupPollIdentifier = this.GroupPollIdentifier;
                    break;
                
                case CanModuleConfigBits.ModuleSpecificData:
                    for (int count = 0; count < this.OldModuleData.Length; count++)
                    {
                        this.OldModuleData[count] = this.ModuleData[count];
                    }

                    break;
            }
        }
    }
}
