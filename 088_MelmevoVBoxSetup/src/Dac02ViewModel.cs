/*
 * Decodes the EEPROM image of a DAC-type module into a packed structure and presents it as
 * bindable state: CAN bit timing, the acknowledge bit, eleven output channels and a four-channel
 * analogue calibration. Bytes come in through CreateModel, ReCreateModel or ExecuteLoadSettings,
 * are decoded into Model, and leave again through GetEepromDataAsByteList when settings are saved.
 * CreateChannels builds one DacCanChannel for each EEPROM channel slot, and each channel's
 * PropertyChanged writes that channel back into the structure, which keeps the list and the image
 * in step. The firmware version parsed from the EEPROM version string decides whether the
 * encrypted channel slots (1.0.5 and later) and the acknowledge bit (1.0.7 and later) are used.
 * Calibration is a state machine that moves forward one step for each Calibrate command, on a
 * background task, using serial port commands to the unit.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.Win;
    using Melmevo.Setup.ModulesBase;
    using Melmevo.Setup.ModulesContract;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.WPF.Utilities;
    using DataFormat = Melmevo.DataSource.DataFormat;

    /// <summary>
    /// Holds the EEPROM image as a marshalled structure; the whole image is read from bytes in the
    /// constructor and turned back into bytes with StructureFunctions.StructureToByteArray when
    /// saving or taking a backup.
    /// </summary>
    internal class Model
    {
        /// <summary>
        /// A mutable struct field, so the setters in Dac02ViewModel change this copy in place
        /// through model.eeprom; a local copy of it would not change the model.
        /// </summary>
        internal EepromDefinition eeprom;

        /// <summary>
        /// Builds the structure from a raw byte image; CreateModel trims longer images to the
        /// structure size before they reach this point.
        /// </summary>
        internal Model(byte[] data)
        {
            eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
        }
        /// <summary>
        /// Sequential layout with Pack = 1 puts every field directly after the one before it, so
        /// the declaration order and each SizeConst set the byte offsets; changing any size or the
        /// order moves every later field and changes GetEepromSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EepromDefinition
        {
            /// <summary>
            /// Text stored as signed bytes; GetVersion converts it to ASCII and reads the firmware
            /// version from it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            internal sbyte[] EepromVersionString;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            internal sbyte[] EepromVersionTime;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 191)]
            internal byte[] Spare;

            internal DacFrameConfigurationDefinition FrameConfiguration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            internal byte[] Spare2;

            /// <summary>
            /// Four entries, one for each analogue output.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal DacCalibrationDefinition[] DacCalibration;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            internal byte[] Spare3;

            internal byte Timer1Scaling;

            internal byte Timer2Scaling;
			
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 123)]
            internal byte[] Spare4;

            /// <summary>
            /// Only bit 1 is used here, and it is inverted: a clear bit means acknowledge is
            /// enabled (see the IsCanAcknowledgeEnabled property).
            /// </summary>
            internal byte IsCanAcknowledgeEnabled;

            /// <summary>
            /// Btr0 and Btr1 are the two bit-timing bytes that the BitTimingSetting property reads
            /// and writes.
            /// </summary>
            internal byte Btr0;

            internal byte Btr1;
            
            /// <summary>
            /// Eleven plain channel slots; index i here matches index i in EncryptedChannelSetup
            /// and in the Channels collection.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            internal DacChannelSetupDefinition[] ChannelSetup;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 931)]
            internal byte[] Spare5;

            /// <summary>
            /// The alternate slot for each channel, used only when SupportsEncryptedData is true;
            /// UpdateCanChannels clears both slots of a channel and then writes only one of them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            internal DacChannelSetupDefinition[] EncryptedChannelSetup;
        }
    }

    /// <summary>
    /// Represents the view model for DAC01 and DAC02 modules
    /// </summary>
    [MelmevoModule(UnitType = new short[] { DAC })]
    public partial class Dac02ViewModel : MelmevoModule
    {
        // Unit type code passed to the MelmevoModule attribute and used to select this module.
        private const short DAC = 0x2630;
        
        // Snapshot taken by BeginEdit and restored by CancelEdit.
        private Model backupModel;
        private ICommand calibrate;
        // Always four entries (created in Initialize); the Store step of calibration reads indexes
        // 0 to 3.
        private DacCalibration[] calibrationData;
        // Current step of the calibration state machine; it starts at the enum default and goes
        // back to Start after CloseTransaction.
        private DacCalibrationState calibrationState;
        private ObservableCollection<DacCanChannel> channels;
        // Remembers the last custom timing so that choosing Custom in BaudRate can restore it
        // after a preset has replaced the EEPROM bytes.
        private BitTimingSetting customBitTimingSetting = new BitTimingSetting(0, 118, 500.0f);
        private SetCanBaudRateViewModel customBaudRateViewModel;
        private bool isCalibrating;
        // True from the moment a calibration step is requested until that step finishes;
        // CanExecuteCalibrate uses it to block a second step from running at the same time.
        private bool isCalibrationAwaitingResponseFromVBox;
        private Model model;
        private DacCanChannel selectedChannel;
        private ICommand setCustomBaudRate;
        // Cache for the Version property; it stays null until the first read of Version.
        private Version version;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Dac02ViewModel"/> class.
        /// </summary>
        /// <param name="moduleSetup">The module setup.</param>
        [ImportingConstructor]
        public Dac02ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Builds the commands, the calibration slots and the channel list.
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dac02ViewModel"/> class.
        /// </summary>
        /// <param name="moduleSetup">The module setup.</param>
        /// <param name="assembly">The assembly.</param>
        protected Dac02ViewModel(ModuleSetup moduleSetup, Assembly assembly)
            : base(moduleSetup, assembly)
        {
            this.Initialize();
        }
        
        /// <summary>
        /// Gets the module version number
        /// </summary>
        public override Version Version
        {
            // Parsed only once; a model loaded later does not change the cached version.
            get { return version ?? (version = GetVersion()); }
        }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        public DefaultBaudRate BaudRate
        {
            get
            {
                // Maps the current EEPROM timing bytes back to a preset through GetBaudRate.
                return GetBaudRate(this.BitTimingSetting);
            }

            set
            {
                ApplyBaudRate(value);

                // Channel indexed properties do not properly update by bitTimingSetting, so make sure
                // BaudRate is updated
                RaisePropertyChanged(nameof(this.BaudRate));
            }
        }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        public BitTimingSetting BitTimingSetting
        {
            get
            {
                // Computes the timing from the two stored bytes on every read, so the value always
                // matches model.eeprom.
                return CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Mcp2515, 16, model.eeprom.Btr0, model.eeprom.Btr1);
            }

            set
            {
                // Only the two timing bytes are kept in the EEPROM; other members of the setting
                // object are worked out again on the next read.
                this.model.eeprom.Btr0 = value.Btr[0];
                this.model.eeprom.Btr1 = value.Btr[1];
                RaisePropertyChanged(nameof(this.BitTimingSetting));

                // Channel indexed properties do not properly update by bitTimingSetting, so make sure
                // BaudRate is updated
                RaisePropertyChanged(nameof(this.BaudRate));
            }
        }

        /// <summary>
        /// Gets the calibrate.
        /// </summary>
        public ICommand Calibrate
        {
            get { return calibrate; }
        }

        /// <summary>
        /// Gets or sets the calibration data.
        /// </summary>
        public DacCalibration[] CalibrationData
        {
            get
            {
                return this.calibrationData;
            }

            set
            {
                this.calibrationData = value;
                RaisePropertyChanged(nameof(this.CalibrationData));
            }
        }

        /// <summary>
        /// Gets or sets the calibration state.
        /// </summary>
        public DacCalibrationState CalibrationState
        {
            get
            {
                return this.calibrationState;
            }

            private set
            {
                this.calibrationState = value;
                RaisePropertyChanged(nameof(this.CalibrationState));
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the unit is in CAN acknowledge mode
        /// </summary>
        public bool? IsCanAcknowledgeEnabled
        {
            get
            {
                // Firmware older than 1.0.7 has no acknowledge bit, so null is returned to show
                // the option is not available.
                if (this.version.CompareTo(new Version(1, 0, 7)) == -1)
                {
                    return null;
                }

                // Example: a stored byte of 0x02 has bit 1 set and returns false, and 0x00 returns
                // true; other bits do not change the result.
                return (this.model.eeprom.IsCanAcknowledgeEnabled & (byte)(1 << 1)) == 0;
            }

            set
            {
                // On older firmware the setter changes nothing but still raises the notification,
                // so the binding reads null again; on newer firmware value must be non-null
                // because value.Value is read.
                if (this.version.CompareTo(new Version(1, 0, 7)) != -1)
                {
                    if (value.Value)
                    {
                        //reset bit 1 (clear bit)
                        this.model.eeprom.IsCanAcknowledgeEnabled &= unchecked((byte)~(1 << 1));
                    }
                    else
                    {
                        //set bit 1
                        this.model.eeprom.IsCanAcknowledgeEnabled |= (byte)(1 << 1);
                    }
                }

                RaisePropertyChanged(nameof(IsCanAcknowledgeEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the can channels.
        /// </summary>
        public ObservableCollection<DacCanChannel> Channels
        {
            get
            {
                return this.channels;
            }

            set
            {
                // The notification is raised only when a different collection instance is
                // assigned.
                if (this.channels != value)
                {
                    this.channels = value;
                    RaisePropertyChanged(nameof(this.Channels));
                }
            }
        }

        /// <summary>
        /// Gets or sets the custom baud rate view model.
        /// </summary>
        public SetCanBaudRateViewModel CustomBaudRateViewModel
        {
            get
            {
                return this.customBaudRateViewModel;
            }

            set
            {
                this.customBaudRateViewModel = value;
                RaisePropertyChanged(nameof(this.CustomBaudRateViewModel));
            }
        }

        /// <summary>
        /// Gets or sets the custom bit timing setting.
        /// </summary>
        public BitTimingSetting CustomBitTimingSetting
        {
            get
            {
                return this.customBitTimingSetting;
            }

            set
            {
                // Raises no change notification; it is only the stored value that ApplyBaudRate
                // reads and writes.
                this.customBitTimingSetting = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is calibrating.
        /// </summary>
        public bool IsCalibrating
        {
            get
            {
                return this.isCalibrating;
            }

            private set
            {
                this.isCalibrating = value;
                // Makes WPF query CanExecute again for the commands, because this setter can run
                // on the calibration background task.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is calibrating awaiting response from vbox.
        /// </summary>
        public bool IsCalibrationAwaitingResponseFromVBox
        {
            get
            {
                return this.isCalibrationAwaitingResponseFromVBox;
            }

            private set
            {
                this.isCalibrationAwaitingResponseFromVBox = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets or sets the selected channel.
        /// </summary>
        public DacCanChannel SelectedChannel
        {
            get { return this.selectedChannel; }

            set
            {
                selectedChannel = value;
                RaisePropertyChanged(nameof(this.SelectedChannel));
            }
        }

        /// <summary>
        /// Gets the set one can baud rate.
        /// </summary>
        public ICommand SetCustomBaudRate
        {
            get { return setCustomBaudRate; }
        }

        private Version GetVersion()
        {
            // new Version() is 0.0, which is returned when the prefix does not match or the parse
            // fails.
            Version version = new Version();
            ASCIIEncoding enc = new ASCIIEncoding();

            // The stored characters are signed bytes; each one is cast to a byte so ASCIIEncoding
            // can decode the array.
            byte[] versionNumberArray = new byte[this.model.eeprom.EepromVersionString.Length];

            for (int i = 0; i < this.model.eeprom.EepromVersionString.Length; i++)
            {
                versionNumberArray[i] = (byte)this.model.eeprom.EepromVersionString[i];
            }

            // Sets the base class VersionString to the raw decoded text, including any trailing
            // NUL characters.
            VersionString = enc.GetString(versionNumberArray);

            // The version number is read only from strings that start with "DAC0", in any letter
            // case; the text after the first space is parsed once trailing NULs are removed.
            if (VersionString.StartsWith("DAC0", StringComparison.OrdinalIgnoreCase))
            {
                // Parse the version number in the EEPROM VersionString.
                if (!Version.TryParse(VersionString.Substring(VersionString.IndexOf(' ')).TrimEnd('\0'), out version))
                {
                    version = new Version();
                }
            }

            return version;
        }

        // True for firmware 1.0.5 or later; below that, the encrypted channel slots are ignored
        // both when reading and when writing.
        private bool SupportsEncryptedData => !(this.Version.CompareTo(new Version(1, 0, 5)) == -1);

        /// <summary>
        /// Begins the edit process
        /// Take a backup before any changes are made
        /// </summary>
        public override void BeginEdit()
        {
            // A second BeginEdit while editing keeps the first snapshot, so a cancel goes back to
            // the state from before the first change.
            if (!IsEditing)
            {
                // Turning the structure into bytes and back gives a backup with its own arrays, so
                // changes to the live model's arrays do not reach the backup.
                this.backupModel = new Model(StructureFunctions.StructureToByteArray(this.model.eeprom));
                IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels the edit process
        /// Restore the backup
        /// </summary>
        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // The base class puts the backup model back in place; the channels are then
                // rebuilt because the current DacCanChannel objects still show the edited values.
                base.CancelEdit<Model>(ref this.model, ref this.backupModel);

                // Passing true raises the Channels notification, because CreateChannels sets the
                // field directly and skips the property setter.
                this.CreateChannels(true);
            }
        }

        /// <summary>
        /// Confirms the edit process
        /// Delete backup
        /// </summary>
        public override void EndEdit()
        {
            if (IsEditing)
            {
                // Clear the reference to the backup file
                this.backupModel = new Model(new byte[0]);
                // The backup reference is replaced with a model built from an empty array, so the
                // earlier snapshot is no longer held.
                IsEditing = false;
            }
        }

        public override void ReCreateModel(IEnumerable<byte> data)
        {
            // Unlike CreateModel, this neither trims the data nor makes an original copy, and the
            // channels are not rebuilt.
            model = new Model(data.ToArray());
        }

        /// <summary>
        /// Creates the model from the serialised version of the input list
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void CreateModel(byte[] data)
        {
            // GetEepromSize is the marshalled size of EepromDefinition; shorter data is passed on
            // unchanged.
            int eepromSize = GetEepromSize();
            if (data.Length > eepromSize)
            {
                // Extra bytes past the end of the structure are dropped.
                data = data.Take(eepromSize).ToArray();
            }
            // The trimmed image becomes the live model and is also kept as the original copy.
            this.model = new Model(data);
            CreateCopyOfOriginalEeprom(data);
        }

        /// <summary>
        /// Loads the setting from a .rcl file
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void ExecuteLoadSettings(object param)
        {
            byte[] eepromData = null;
            string fileError;
            bool failedDueToResourceIssue;
            // The unit type and the fixed sub-type and version passed here select which settings
            // files can be loaded.
            if (Melmevo.FileRoutines.Win.MelmevoSettingsFiles.Load(this.UnitType, (byte)170, new System.Version(0, 0, 0), null, ref eepromData, out fileError, out failedDueToResourceIssue))
            {
                // Starts from the current image so that a shorter file changes only the bytes it
                // contains and keeps the rest.
                byte[] arrayToUpdateWith = GetEepromDataAsByteList().ToArray();
                // A file larger than the current image is not copied at all; the model is then
                // rebuilt from the current bytes without changes.
                if (eepromData.Length <= arrayToUpdateWith.Length)
                {
                    for (int i = 0; i < eepromData.Length; i++)
                    {
                        arrayToUpdateWith[i] = eepromData[i];
                    }
                }

                // The model is rebuilt and the channels recreated so the UI shows the loaded
                // values.
                this.model = new Model(arrayToUpdateWith);
                CreateChannels(true);
            }
            else
            {
                // A failure caused by resources shows no message; any other failure shows the file
                // error in a sliding information message.
                if (!failedDueToResourceIssue)
                {
                    Messenger.Default.Send(
                        new InformationMessage(
                            $"{Melmevo.FileRoutines.Properties.Resources.ProblemOccurredLoadingFile}{Environment.NewLine}" +
                            fileError,
                            BaseModulesResources.Information),
                        "SlidingInformationMessage");
                }
            }
        }

        /// <summary>
        /// Saves the settings
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected override void ExecuteSaveSettings(object param)
        {
            // Saves the current EEPROM bytes together with the unit's identity, and passes the
            // result of the save to OnSettingsSaved.
            this.OnSettingsSaved(Melmevo.FileRoutines.Win.MelmevoSettingsFiles.Save(this.UnitType, this.SubType, this.Version, this.SerialNumber, GetEepromDataAsByteList().ToArray()));
        }

        /// <summary>
        /// Gets the eeprom data in byte format. Must be unlocked and not encrypted. This method is used by saving settings and debugging saving.
        /// </summary>
        /// <returns>List of eeprom data</returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            // A new list is returned for each call, so changes to it do not reach the model.
            return new List<byte>(StructureFunctions.StructureToByteArray(this.model.eeprom));
        }

        /// <summary>
        /// Gets the size of the eeprom.
        /// </summary>
        /// <returns>The size of the eeprom as an integer</returns>
        protected override int GetEepromSize()
        {
            // Byte count of the marshalled layout, which is set by the SizeConst values and Pack =
            // 1.
            return Marshal.SizeOf(typeof(Model.EepromDefinition));
        }

        /// <summary>
        /// Sets the eeprom special code.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="unlockRequired">if set to <c>true</c> [unlock required].</param>
        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            // Only the length is checked here; the data is left unchanged, and input shorter than
            // the structure raises ArgumentException.
            if (data.Count < this.GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }
        }

        // Only four presets are recognised, and all of them need a second timing byte of 50; any
        // other combination returns the enum's zero value.
        private static DefaultBaudRate GetBaudRate(BitTimingSetting bitTimingSetting)
        {
            if (bitTimingSetting.Btr[1] == 50)
            {
                // The baud rate computed from the bytes must equal the enum value treated as a kHz
                // number, and the first byte must then match that preset.
                foreach (DefaultBaudRate x in Enum.GetValues(typeof(DefaultBaudRate)))
                {
                    // Example: bytes 131 and 50 give a rate equal to Baud_250Kbps, and the switch
                    // then confirms 131 and returns Baud_250Kbps.
                    if (Maths.Compare(bitTimingSetting.BaudRateKHz, (int)x) == ValueIs.Equals)
                    {
                        switch (x)
                        {
                            case DefaultBaudRate.Baud_125Kbps:
                                if (bitTimingSetting.Btr[0] == 135)
                                {
                                    return x;
                                }

                                break;

                            case DefaultBaudRate.Baud_250Kbps:
                                if (bitTimingSetting.Btr[0] == 131)
                                {
                                    return x;
                                }

                                break;

                            case DefaultBaudRate.Baud_500Kbps:
                                if (bitTimingSetting.Btr[0] == 129)
                                {
                                    return x;
                                }

                                break;

                            case DefaultBaudRate.Baud_1000Kbps:
                                if (bitTimingSetting.Btr[0] == 128)
                                {
                                    return x;
                                }

                                break;
                        }
                    }
                }
            }
            // Reached when the second byte is not 50 or no preset matches both the rate and the
            // first byte.
            return 0;
        }

        private void ApplyBaudRate(DefaultBaudRate baudRate)
        {
            // Used when the requested enum value is not one of the four listed presets.
            byte btr0 = 129; //by default set it to 500Kbps
            // Custom writes the remembered custom timing back into the EEPROM and skips the preset
            // table.
            if (baudRate == DefaultBaudRate.Custom)
            {
                BitTimingSetting = this.CustomBitTimingSetting;
                return;
            }
            else if (GetBaudRate(this.BitTimingSetting) == DefaultBaudRate.Custom)
            {
                // Saves the current custom timing before a preset overwrites it, so choosing
                // Custom again brings it back.
                CustomBitTimingSetting = this.BitTimingSetting;
            }

            // Each first byte here is the same value GetBaudRate checks for that preset, so
            // reading back a written preset gives the same enum value.
            switch (baudRate)
            {
                case DefaultBaudRate.Baud_125Kbps:
                    btr0 = 135;
                    break;

                case DefaultBaudRate.Baud_250Kbps:
                    btr0 = 131;
                    break;

                case DefaultBaudRate.Baud_500Kbps:
                    btr0 = 129;
                    break;

                case DefaultBaudRate.Baud_1000Kbps:
                    btr0 = 128;
                    break;
            }

            // 0x32 is 50, the second byte GetBaudRate requires; for example Baud_125Kbps writes
            // bytes 135 and 50.
            BitTimingSetting = new BitTimingSetting(btr0, 0x32, (int)baudRate);
        }

        // Runs one step for each call; after a success CalibrationState moves to the next step,
        // and after a failure it stays the same so the next Calibrate command retries that step.
        private void CalibrateAnalogueChannels()
        {
            var errorMessage = string.Empty;
            var showPleaseTryAgain = true;
            // Set at the start of every step and cleared again after CloseTransaction or any
            // failure.
            IsCalibrating = true;

            // Order: Start unlocks the unit and sends 255; SetMaximumOutput sends 254; Store sends
            // the four maximum values and then the four minimum values; CloseTransaction sends 0,
            // locks the unit and turns quiet mode off.
            switch (CalibrationState)
            {
                case DacCalibrationState.Start:

                    // Don't expect a response on the serial port for the next two commands.
                    Port.SetQuietNoWaitForResponse_StandardProtocol(true);
                    IsCalibrationAwaitingResponseFromVBox = true;

                    // Unlock the unit.
                    if (Port.Unlock_StandardProtocol(false))
                    {
                        // Initiate the Maximum Outputs.
                        if (Port.CalibrateDac(255)) //Start High Cal Mode.
                        {
                            // The next call will send the second high-output command.
                            CalibrationState = DacCalibrationState.SetMaximumOutput;
                        }
                        else
                        {
                            errorMessage = BaseModulesResources.ErrorCalibratingUnit;
                        }
                    }
                    else
                    {
                        errorMessage = BaseModulesResources.FailedToUnlockUnit;
                    }

                    break;

                case DacCalibrationState.SetMaximumOutput:
                    // Issue the command for all Analogues to Go to High.)
                    if (Port.CalibrateDac(254)) //High Cal Mode.
                    {
                        // The next call will send the values entered in CalibrationData.
                        CalibrationState = DacCalibrationState.Store;
                    }
                    else
                    {
                        errorMessage = BaseModulesResources.ErrorCalibratingUnit;
                    }

                    break;

                // Needs CalibrationData to hold at least four entries, which Initialize ensures.
                case DacCalibrationState.Store:

                    // Send the Calibration Data.
                    if (Port.CalibrateDac(
                        (float)this.CalibrationData[0].Maximum,
                        (float)this.CalibrationData[1].Maximum,
                        (float)this.CalibrationData[2].Maximum,
                        (float)this.CalibrationData[3].Maximum,
                        (float)this.CalibrationData[0].Minimum,
                        (float)this.CalibrationData[1].Minimum,
                        (float)this.CalibrationData[2].Minimum,
                        (float)this.CalibrationData[3].Minimum))
                    {
                        // The next call ends calibration.
                        CalibrationState = DacCalibrationState.CloseTransaction;
                    }
                    else
                    {
                        errorMessage = BaseModulesResources.ErrorCalibratingUnit;
                    }

                    break;

                // The state goes back to Start before the port commands are sent, so the next
                // Calibrate command begins a new calibration.
                case DacCalibrationState.CloseTransaction:

                    // End the Calibration.
                    CalibrationState = DacCalibrationState.Start;
                    // The results of the port commands in this step are not checked; the
                    // completion message is always shown.
                    IsCalibrating = false;

                    Port.CalibrateDac(0); //DisableCal Mode
                    Port.Lock_StandardProtocol();
                    Port.SetQuietNoWaitForResponse_StandardProtocol(false);

                    errorMessage = BaseModulesResources.CalibrationComplete;
                    showPleaseTryAgain = false;

                    break;
            }

            // Cleared after every step, so CanExecuteCalibrate allows the next step.
            IsCalibrationAwaitingResponseFromVBox = false;

            // Reached for every failure and for completion; a failure message gets the try-again
            // text added, and the completion message does not.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // Shown through the messenger with the "SlidingMessageBoxMessage" token, so it
                // does not block the background task.
                MessageBoxMessage messageBox = new MessageBoxMessage(null);
                IsCalibrating = false;
                messageBox.Buttons = MessageBoxButton.OK;
                messageBox.DefaultResult = MessageBoxResult.OK;
                messageBox.Title = BaseModulesResources.Information;
                messageBox.Text = showPleaseTryAgain
                    ? errorMessage + Environment.NewLine + BaseModulesResources.PleaseTryAgain
                    : errorMessage;

                Messenger.Default.Send(messageBox, "SlidingMessageBoxMessage");
            }
        }

        private bool CanExecuteCalibrate(object param)
        {
            // Blocks a new step while the one before it is still talking to the unit.
            return !isCalibrationAwaitingResponseFromVBox;
        }

        private bool CanExecuteSetCustomBaudRate(object param)
        {
            // The custom timing dialog can be opened only while the stored timing maps to Custom.
            return BaudRate == DefaultBaudRate.Custom;
        }

        // Resets a slot to an empty channel; the DLC is set to 1 and the scale to 1, which are the
        // same values ReadCanChannel uses when no valid value is stored.
        private void ClearCanChannel(ref DacChannelSetupDefinition dacChannel)
        {
            dacChannel.DbcElement.Name.Data = string.Empty;
            dacChannel.DbcElement.Identifier = 0;
            dacChannel.Flags = 0;
            dacChannel.DbcElement.BitLength = 0;
            dacChannel.DbcElement.BitOffset = 0;
            // ReadCanChannel replaces a DLC outside 1 to 8 with 1.
            dacChannel.DbcElement.DataLengthCode = 1; //minimum dlc is 1
            dacChannel.DbcElement.Flags = 0;
            dacChannel.DbcElement.OffsetValue = 0;
            dacChannel.DbcElement.ScalingValue = 1;
            dacChannel.DbcElement.MinimumValue = 0;
            dacChannel.DbcElement.MaximumValue = 0;
            dacChannel.DbcElement.MinimumXValue = 0;
            dacChannel.DbcElement.MaximumXValue = 0;
        }

        // Both slots are cleared so that, after UpdateCanChannels writes to one of them, the other
        // holds no old copy of the channel.
        private void ClearCurrentCanChannel(int i)
        {
            ClearCanChannel(ref this.model.eeprom.ChannelSetup[i]);
            ClearCanChannel(ref this.model.eeprom.EncryptedChannelSetup[i]);
        }

        private void CreateChannels(bool raiseChangedEvent = false)
        {
            // The field is set directly, so subscribers see the new collection only when
            // raiseChangedEvent is true or through a later Channels notification.
            this.channels = new ObservableCollection<DacCanChannel>();

            // One channel for each plain slot (eleven from the struct layout); the list index
            // matches the slot index.
            for (int i = 0; i < this.model.eeprom.ChannelSetup.Length; i++)
            {
                // The encrypted slot is used only when it is supported and has an identifier that
                // is neither 0 nor all ones; otherwise the plain slot is read.
                if (SupportsEncryptedData && 
                    this.model.eeprom.EncryptedChannelSetup[i].DbcElement.Identifier != 0 && 
                    this.model.eeprom.EncryptedChannelSetup[i].DbcElement.Identifier != 0xFFFFFFFF)
                {
                    this.channels.Add(this.ReadEncryptedCanChannels(i));   
                }
                else
                {
                    this.channels.Add(this.ReadNonEncryptedCanChannels(i));
                }

                // Only the first four channels have calibration entries, and those entries take
                // the channel name.
                if (i < this.calibrationData.Length)
                {
                    this.calibrationData[i].SetName(this.channels[this.channels.Count - 1].Name);
                }

                // Any later change to a channel rewrites that channel's EEPROM slots; the initial
                // Name and Units are set in the object initializer before this handler is
                // attached, so building the list does not write back.
                this.channels[this.channels.Count - 1].PropertyChanged += (s, e) =>
                {
                    this.UpdateCanChannels(((DacCanChannel)s).Index);
                };
            }

            // The first channel is selected after every rebuild.
            if (this.channels.Count > 0)
            {
                this.SelectedChannel = this.channels[0];
            }
        
            if (raiseChangedEvent)
            {
                RaisePropertyChanged(nameof(this.Channels));
            }
        }

        private void CustomBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
        {
            // A null setting means the dialog closed without a new timing, and the EEPROM stays as
            // it was.
            if (e.BitTimingSetting != null)
            {
                this.BitTimingSetting = e.BitTimingSetting;
            }

            // Clearing the view model closes the dialog bound to it.
            CustomBaudRateViewModel = null;
        }

        private void ExecuteCalibrate(object param)
        {
            // Set before the task starts, so the command is disabled at once and a quick second
            // click cannot start another step.
            IsCalibrationAwaitingResponseFromVBox = true;
            // The serial commands run away from the UI thread; the step updates the properties and
            // commands when it finishes.
            Task.Factory.StartNew(() => this.CalibrateAnalogueChannels());
        }
        
        private void ExecuteSetCustomBaudRate(object param)
        {
            // The dialog starts from the current EEPROM timing; CustomBaudRateViewModel_OnClose
            // gets the result.
            CustomBaudRateViewModel = new SetCanBaudRateViewModel(
                BitTimingSetting,
                CanChipType.Mcp2515,
                16,
                this.CustomBaudRateViewModel_OnClose,
                50,
                1000);
        }

        // i is zero-based; the first mode in the returned list is the default ReadCanChannel uses
        // when no flag chooses between modes.
        private List<DacChannelOutputMode> GetAvailableOutputModes(int i)
        {
            //channels 1 to 4 are analogue only; channles 5 to 8 can be CAN or analogue
            //channels 9 to 11 are CAN only
            var availableOutputModes = new List<DacChannelOutputMode>();

            if (i < 4) //analgue only
            {
                availableOutputModes.Add(DacChannelOutputMode.AnalogOnly);
            }
            else if (i < 8) //analogue or CAN
            {
                availableOutputModes.Add(DacChannelOutputMode.CAN);
                availableOutputModes.Add(DacChannelOutputMode.Analog);
            }
            else //CAN only
            {
                availableOutputModes.Add(DacChannelOutputMode.CAN);
            }

            return availableOutputModes;
        }

        private int GetChannelIndex(DacCanChannel channel)
        {
            // Returns -1 when the channel is not in the collection.
            return this.channels.IndexOf(channel);
        }

        private void Initialize()
        {
            // Set from the parsed firmware version, so the Version property is read here during
            // construction.
            this.SupportsRefFiles = this.SupportsEncryptedData;

            #region Commands

            this.setCustomBaudRate = new Melmevo.Core.Win.MelmevoCommand(
                this.ExecuteSetCustomBaudRate,
                this.CanExecuteSetCustomBaudRate);
            this.calibrate = new Melmevo.Core.Win.MelmevoCommand(
                this.ExecuteCalibrate,
                this.CanExecuteCalibrate);

            this.LoadCanDataBase =
                new Melmevo.Core.Win.MelmevoCommand(this.ExecuteLoadCanDataBase, this.CanExecuteLoadCanDataBase);

            #endregion

            // Four calibration slots, one for each analogue-only output (indexes 0 to 3).
            this.calibrationData = new DacCalibration[4];

            for (int i = 0; i < this.calibrationData.Length; i++)
            {
                this.calibrationData[i] = new DacCalibration();
            }

            // Called without a notification, because nothing is bound yet during construction.
            CreateChannels();
        }

        private DacCanChannel ReadEncryptedCanChannels(int i)
        {
            // Only CreateChannels calls this, and it checks SupportsEncryptedData first, so this
            // test adds protection for other callers.
            if (!this.SupportsEncryptedData)
            {
                // For older firmware versions, the EEPROM doesn't contain space to store these channels
                // so just need to set them all to be not encrypted. The user will then be able to disable
                // and re-enable encryption if they so wish.
                return this.ReadNonEncryptedCanChannels(i);
            }

            // The encrypted slot uses the same layout as a plain slot and is decoded the same way.
            var channel = this.ReadCanChannel(this.model.eeprom.EncryptedChannelSetup[i], i);
            
            // A named channel read from this slot is always marked encrypted, whatever bit 30 of
            // its identifier holds.
            if (!string.IsNullOrEmpty(channel.Name))
            {
                channel.IsEncrypted = true;
            }

            return channel;
        }

        private DacCanChannel ReadNonEncryptedCanChannels(int i)
        {
            return this.ReadCanChannel(this.model.eeprom.ChannelSetup[i], i);
        }

        /// <summary>Convert from DacChannelSetupDefinition to DacCanChannel</summary>
        /// <param name="dacChannel">Setup containing DBC information to read</param>
        /// <param name="i">Channel index number</param>
        /// <returns></returns>
        private DacCanChannel ReadCanChannel(DacChannelSetupDefinition dacChannel, int i)
        {
            // Index 0-3 gives AnalogOnly, 4-7 gives CAN and Analog, and 8 or more gives CAN.
            var availableOutputModes = GetAvailableOutputModes(i);
            var selectedOutputMode = availableOutputModes[0];

            // Channels with only one possible mode ignore the flag; for the others, bit 7 of the
            // slot flags chooses Analog when set and CAN when clear.
            if (availableOutputModes.Count > 1)
            {
                if ((dacChannel.Flags & (1 << 7)) == (1 << 7))
                {
                    selectedOutputMode = DacChannelOutputMode.Analog;
                }
                else
                {
                    selectedOutputMode = DacChannelOutputMode.CAN;
                }
            }

            // Name and Units are always copied; every other field is read only when the name is
            // not empty, so an unnamed slot gives a channel with default values.
            DacCanChannel channel = new DacCanChannel(
                i,
                selectedOutputMode,
                availableOutputModes)
            {
                Name = dacChannel.DbcElement.Name.Data,
                Units = dacChannel.DbcElement.Units.Data
            };

            if (!string.IsNullOrEmpty(channel.Name))
            {
                channel.Minimum = dacChannel.DbcElement.MinimumValue;
                channel.Maximum = dacChannel.DbcElement.MaximumValue;

                channel.MinimumThreshold = dacChannel.DbcElement.MinimumXValue;
                channel.MaximumThreshold = dacChannel.DbcElement.MaximumXValue;

                // Bits 0, 1 and 2 of the slot flags are the lower, middle and upper state switches
                // that UpdateCanChannels writes for CAN mode.
                channel.IsLowerStateOn = (dacChannel.Flags & (1 << 0)) == (1 << 0);
                channel.IsMiddleStateOn = (dacChannel.Flags & (1 << 1)) == (1 << 1);
                channel.IsUpperStateOn = (dacChannel.Flags & (1 << 2)) == (1 << 2);

                // Because subtraction is done before &, the mask is 2^30 - 1, which keeps only the
                // low 30 bits; for example 0x40000123 gives 0x123.
                channel.Identifier = (int)dacChannel.DbcElement.Identifier & (1 << 30) - 1 /* clear bits 31 and 30*/;
                channel.IsExtended = (dacChannel.DbcElement.DataLengthCode & (1 << 7)) == (1 << 7);
                // Bit 30 of the stored identifier marks an encrypted channel;
                // ReadEncryptedCanChannels may later set this to true anyway.
                channel.IsEncrypted = (dacChannel.DbcElement.Identifier & (1U << 30)) == (1U << 30);

                // Example: 0x88 gives IsExtended true (read from bit 7 above) and a length of 8.
                byte DataLengthCode = (byte)(dacChannel.DbcElement.DataLengthCode & 0x7f); //Clear bit 7 which is used for the extended flag.                

                // Any length outside 1 to 8 becomes 1; for example 0 or 9 both give 1.
                channel.DataLengthCode = (DataLengthCode <= 8 && DataLengthCode > 0) ? DataLengthCode : (byte)1;

                // Byte Order should be represented by the two bits from 6 to 7, only checks the bit 7.
                channel.ByteOrder = (dacChannel.DbcElement.Flags & (1 << 7)) == (1 << 7)
                                                                        ? ByteOrder.LittleEndian
                                                                        : ByteOrder.BigEndian;

                // The checks below run in order and each match replaces the previous one, so
                // double beats single, single beats ASCII, and ASCII beats sign-magnitude; for
                // example flags 0x41 give IEEESingle.
                channel.DataFormat = DataFormat.Unsigned;

                if ((dacChannel.DbcElement.Flags & (1 << 6)) == (1 << 6))
                {
                    channel.DataFormat = DataFormat.SignMagnitude; //Signed
                }

                if ((dacChannel.DbcElement.Flags & (1 << 5)) == (1 << 5))
                {
                    channel.DataFormat = DataFormat.ASCII; //ASCII
                }

                if ((dacChannel.DbcElement.Flags & (1 << 0)) == (1 << 0))
                {
                    channel.DataFormat = DataFormat.IEEESingle; //Float
                }

                if ((dacChannel.DbcElement.Flags & (1 << 1)) == (1 << 1))
                {
                    channel.DataFormat = DataFormat.IEEEDouble; //double
                }

                byte startBit = dacChannel.DbcElement.BitOffset; //Start bit in VBOX language
                
                // Start bit stored in Dac01 eeprom is Motorola format, everything is in VBox format, so it needs to be converted.
                if (channel.ByteOrder == ByteOrder.BigEndian)
                {
                    // Formula is:
                    // startBit' = 56 - (startBit div 8) x 16 + startBit
                    // where startBit is in Dac01 Eeprom style and staetBit' is in VBox Style
                    var temp = startBit;
                    // Worked example: a stored value of 7 gives 56 - (0 - 7) = 63, 0 gives 56, and
                    // 56 gives 56 - (112 - 56) = 0.
                    temp = (byte)(56 - (((temp / 8) * 16) - temp));

                    // The number of start bit of the little/big endian format represents the bit number of the data in byte.
                    // The first bit in the byte is 'bit 0'.
                    // Use bit numbering to represent the start bit when little/big endianness.
                    startBit = temp;
                }

                // For little-endian channels the stored value is used unchanged.
                channel.StartBit = startBit;
                channel.Length = dacChannel.DbcElement.BitLength;
                channel.Scale = dacChannel.DbcElement.ScalingValue;
                channel.Offset = dacChannel.DbcElement.OffsetValue;

                // An all-ones identifier replaces the decoded values with a fixed set of defaults,
                // while the name, units, ranges, thresholds and state switches read above are
                // kept.
                if (dacChannel.DbcElement.Identifier == 0xFFFFFFFF)
                {
                    channel.Identifier = 0;
                    channel.ByteOrder = ByteOrder.BigEndian;
                    channel.DataFormat = DataFormat.Unsigned;
                    channel.StartBit = 0;
                    channel.Length = 1;
                    channel.Scale = 1;
                    channel.Offset = 0;
                    channel.IsEncrypted = false;
                    channel.IsExtended = false;
                }
            }            

            return channel;
        }

        private void UpdateCanChannels(int i)
        {
            // Writes back only when the list is complete (one channel for each slot), so events
            // that arrive while the list is partly built are ignored.
            if (this.channels.Count == this.model.eeprom.ChannelSetup.Length)
            {
                // Keeps the calibration entry names the same as the first four channel names.
                if (i < this.calibrationData.Length)
                {
                    this.calibrationData[i].SetName(this.channels[i].Name);
                }

                // Both slots are cleared first, so the write below starts from empty values with
                // zero flags.
                ClearCurrentCanChannel(i);

                // Without encryption support, an encrypted channel is written to the plain slot,
                // which matches how ReadEncryptedCanChannels handles older firmware.
                if (this.channels[i].IsEncrypted && this.SupportsEncryptedData)
                {
                    UpdateEncryptedCanChannels(i);
                }
                else
                {
                    UpdateNonEncryptedCanChannels(i);
                }
            }
        }

        /// <summary>Write channel information into eeprom</summary>
        private void UpdateCanChannels(ref DacChannelSetupDefinition dacChannel, DacCanChannel channel)
        {
            // Ranges and thresholds are stored as float, so double values lose precision when
            // stored and read back.
            dacChannel.DbcElement.MaximumValue = (float)channel.Maximum;
            dacChannel.DbcElement.MinimumValue = (float)channel.Minimum;
            dacChannel.DbcElement.MaximumXValue = (float)channel.MaximumThreshold;
            dacChannel.DbcElement.MinimumXValue = (float)channel.MinimumThreshold;
            // Bit 7 of the slot flags is the reverse of how ReadCanChannel reads it: set for
            // Analog and cleared for every other mode.
            if (channel.OutputMode == DacChannelOutputMode.Analog)
            {
                //setup for analogue output
                dacChannel.Flags |= 1 << 7;
            }
            else
            {
                //setup for CAN output
                dacChannel.Flags &= unchecked((byte)~(1 << 7));

                //sets if high/low/medium hi or lo is enabled for a channel only needed for CAN
                //idea is that Gear returns 1,2,3 but we only want to display on LEDs
                //that gear message was 2 (255/255)
                //				1 (0/0)
                //			3 (0/255 or 255/0)

                if (channel.OutputMode == DacChannelOutputMode.CAN)
                {
                    // Each state bit is set or cleared separately and does not touch the other
                    // bits or bit 7.
                    dacChannel.Flags = (byte)(channel.IsLowerStateOn ? dacChannel.Flags | (1 << 0) : dacChannel.Flags & ~(1 << 0));

                    dacChannel.Flags = (byte)(channel.IsMiddleStateOn ? dacChannel.Flags | (1 << 1) : dacChannel.Flags & ~(1 << 1));

                    dacChannel.Flags = (byte)(channel.IsUpperStateOn ? dacChannel.Flags | (1 << 2) : dacChannel.Flags & ~(1 << 2));
                }
            }

            // Name and Units go to both kinds of slot; ReadCanChannel treats an empty name as an
            // unused channel.
            dacChannel.DbcElement.Name.Data = channel.Name;
            dacChannel.DbcElement.Units.Data = channel.Units;
            dacChannel.DbcElement.ScalingValue = (float)channel.Scale;
            dacChannel.DbcElement.OffsetValue = (float)channel.Offset;
            dacChannel.DbcElement.BitLength = channel.Length;
            dacChannel.DbcElement.DataLengthCode = (byte)channel.DataLengthCode;
            // The DBC flags are rebuilt from zero, so a format that matches none of the four tests
            // below stays Unsigned when read back.
            dacChannel.DbcElement.Flags = 0;

            //Byte Order should be represented by the two bits from 6 to 7, only checks the bit 7.
            dacChannel.DbcElement.Flags |= (byte)(channel.ByteOrder == ByteOrder.LittleEndian ? 1 << 7 : 0);

            // Exactly one of these format bits can be set, because each test compares against a
            // different single format value.
            dacChannel.DbcElement.Flags |= (byte)(channel.DataFormat == DataFormat.SignMagnitude ? 1 << 6 : 0);
            dacChannel.DbcElement.Flags |= (byte)(channel.DataFormat == DataFormat.IEEEDouble ? 1 << 1 : 0);
            dacChannel.DbcElement.Flags |= (byte)(channel.DataFormat == DataFormat.IEEESingle ? 1 << 0 : 0);
            dacChannel.DbcElement.Flags |= (byte)(channel.DataFormat == DataFormat.ASCII ? 1 << 5 : 0);

            // Start bit stored in Dac01 eeprom is Motorola format, everything is in VBox format, so it needs to be converted.
            var startBit = channel.StartBit;            
            if (channel.ByteOrder == ByteOrder.BigEndian)
            {
                // Formula is:
                // startBit' = startBit + ((63 - startBit) div 8) x 16 - 56
                // where startBit is in VBox Style and staetBit' is in Dac01 Eeprom style
                int temp = startBit;
                // Worked example: 63 gives (0 * 16) - 56 = -56, and adding it as a byte wraps 63 +
                // 200 to 7; 0 gives 7 * 16 - 56 = 56. These reverse the values in ReadCanChannel.
                temp = ((63 - temp) / 8);
                temp *= 16;
                temp -= 56;
                // The cast and the byte addition wrap modulo 256, which is how negative
                // adjustments lower the start bit.
                startBit += (byte)temp;
            }

            dacChannel.DbcElement.BitOffset = startBit;

            // The identifier is written as the channel gives it, so bit 30 is set here only when
            // channel.Identifier already contains it.
            dacChannel.DbcElement.Identifier = (uint)channel.Identifier;

            // Done after the DLC is written, so the extended flag is added to the stored length
            // instead of being overwritten by it.
            if (channel.IsExtended)
            {
                dacChannel.DbcElement.DataLengthCode |= (1 << 7); // Set the DataLengthCode bit 7 for Extended Id.
            }
        }

        private void UpdateEncryptedCanChannels(int i)
        {
            // Without encryption support nothing is written here; UpdateCanChannels(int) has
            // already sent such channels to the plain slot.
            if (this.SupportsEncryptedData)
            {
                UpdateCanChannels(ref this.model.eeprom.EncryptedChannelSetup[i], this.channels[i]);
            }
        }

        private void UpdateNonEncryptedCanChannels(int i)
        {
            // Writes into the model's array element through ref, so the change is made in place in
            // model.eeprom.
            UpdateCanChannels(ref this.model.eeprom.ChannelSetup[i], this.channels[i]);
        }
    }
}
