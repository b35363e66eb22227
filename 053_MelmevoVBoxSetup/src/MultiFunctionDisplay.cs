/*
 * Drives one display module. It reads the EEPROM image either as raw bytes plus parameter names
 * over the serial port (standard model) or through the VBox API (API model), exposes it through
 * the MfdData wrapper, and writes it back when IsModified is set. Wrapper changes set IsModified
 * unless the Initialising flag is up, which reads and the standard write raise. Settings come in
 * as RSF files, holding a whole EEPROM image, or as RCF text lines, parsed one at a time behind a
 * version gate and then a parameter-boundaries gate. BeginEdit and CancelEdit back up and restore
 * the image.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Eeprom.ApiModels;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
using MelmevoSettingsFiles = Melmevo.FileRoutines.MelmevoSettingsFiles;
using Resources = Melmevo.VBox.Setup.Properties.Resources;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A view model wrapper for the DSP-03 CAN Protocol Converter specifically
    /// </summary>
    public partial class MultiFunctionDisplay : CanBaseModule
    {
        /// <summary>
        /// Used to flag whether or not the configuration file format can be upgraded.
        /// </summary>
        public static readonly int ConfigVersion = 2;
        /// <summary>
        /// The port given at construction. Writes and the write-command check use it, while the
        /// read methods take a port argument.
        /// </summary>
        readonly ComPort Port;
        bool isSendOverCanSupported;
        /// <summary>
        /// Set by OnPropertyChanged and cleared only after a successful write.
        /// </summary>
        bool isModified;
        MfdData data;
        ICommand loadSettings;
        ICommand saveSettings;
        /// <summary>
        /// Raised while a settings file dialog and load or save run; both file commands test it.
        /// </summary>
        bool isSettingsFileBusy;

        /// <summary>
        /// Gets the version of the EEPROM data
        /// </summary>
        public byte EepromVersion { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFunctionDisplay"/> class.
        /// </summary>
        /// <param name="readWriteChannelData">The event handler to use when reading or writing data.</param>
        /// <param name="VBox">The parent VBox module.</param>
        /// <param name="canModuleDefinition">A struct that holds information about the unit.</param>
        /// <param name="port">The 'Root' port through which the unit's connection was established.</param>
        public MultiFunctionDisplay(EventHandler<ReadWriteCanChannelEventArgs> readWriteChannelData, MelmevoModule VBox, CanModulesDefinition canModuleDefinition, ComPort port, Action checkLogEnabledStatus, Func<CanModuleChannel, bool> isLoggingEnabled, bool isSendOverCanSupported = false, RecordId vbbId = default)
            : base(readWriteChannelData, VBox, canModuleDefinition.SerialNumber, (short)canModuleDefinition.UnitType, canModuleDefinition.ExtraInformation, ModuleStatus.Detected, checkLogEnabledStatus, isLoggingEnabled, vbbId)
        {
            this.Port = port;
            // Initialising starts false, so any change raised after construction counts as an
            // edit.
            this.Initialising = false;

            // The flag is stored on the wrapper, where CanParametersStandard reads it to choose
            // its channel source.
            this.Data.IsSendOverCanSupported = isSendOverCanSupported;
        }

        /// <summary>
        /// The configuration data structure.
        /// Ensure the data has been read first.
        /// </summary>
        [SuppressMessage("Style", "CA1822: Mark members as static")]
        public MfdData Data
        {
            get
            {
                // Built on first use from _Model if that is set, otherwise from ApiModel. Both the
                // wrapper and its first main screen are hooked to OnPropertyChanged, so edits in
                // either set IsModified.
                if (this.data is null)
                {
                    this.data = this._Model != null
                        ? new MfdData(_Model, SetInitialising)
                        : new MfdData(ApiModel, VBox as VBoxModule, SetInitialising);
                    this.data.PropertyChanged += this.OnPropertyChanged;
                    this.data.MainScreen1.PropertyChanged += this.OnPropertyChanged;
                }
                return this.data;
            }
            set
            {
                // Setting null, as LoadRsfFile does, makes the next read build a fresh wrapper
                // around the current model.
                this.data = value;
                base.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Gets the save settings command
        /// </summary>
        public ICommand SaveSettings
        {
            get
            {
                // Created on first read and then reused. Its CanExecute is re-queried whenever
                // IsSettingsFileBusy changes.
                return this.saveSettings ??= new MelmevoCommand(this.ExecuteSaveSettings, this.CanExecuteSaveSettings);
            }
        }

        /// <summary>
        /// Gets the load settings command
        /// </summary>
        public ICommand LoadSettings
        {
            get
            {
                return this.loadSettings ??= new MelmevoCommand(this.ExecuteLoadSettings, this.CanExecuteLoadSettings);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the configuration has been modified.
        /// </summary>
        public bool IsModified
        {
            get { return this.isModified; }
            private set
            {
                // Raised through the base class so bindings, such as a write button, see the
                // change.
                this.isModified = value;
                base.RaisePropertyChanged("IsModified");
            }
        }

        internal byte[] EepromAsByteArray
        {
            get
            {
                // Only the API model can supply a byte image here.
                if (_Model == null)
                    return ApiModel.EepromAsByteArray;

                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Whichever of these is non-null selects the code path; where both are tested, _Model is
        /// checked first.
        /// </summary>
        Dsp03ApiModel ApiModel { get; set; }
        Dsp03ApiModel BackupApiModel { get; set; }
        MultiFunctionDisplayModel _Model { get; set; }
        /// <summary>
        /// Snapshot that BeginEdit takes and CancelEdit restores from. EndEdit replaces it with an
        /// empty model.
        /// </summary>
        MultiFunctionDisplayModel BackupModel { get; set; }
        #region private attributes

        // A flag for preventing the IsModified property changing when initialising

        bool Initialising { get; set; }

        /// <summary>
        /// Handed to MfdData and to each preset, so they can raise Initialising while they build or
        /// re-derive their state.
        /// </summary>
        void SetInitialising(bool newValue) => Initialising = newValue;

        /// <summary>
        /// Copy of the wrapper's beep flag, taken by BeginEdit and restored by CancelEdit. The flag
        /// is held by the wrapper, not in the EEPROM bytes.
        /// </summary>
        bool BeepAtSpeedIsEnabled { get; set; }

        bool IsSettingsFileBusy
        {
            get { return this.isSettingsFileBusy; }
            set
            {
                this.isSettingsFileBusy = value;
                // Changing the busy flag re-queries every command's CanExecute, which enables or
                // disables the save and load buttons.
                CommandHelper.RefreshCommands();
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Saves a copy of the data incase any edits are cancelled.
        /// </summary>
        public override void BeginEdit()
        {
            // Only the first call takes a snapshot. The standard model is copied by serialising
            // its EEPROM struct to bytes and building a new model, so later edits to the live
            // model do not reach the copy.
            if (this.IsEditing == false)
            {
                if (_Model != null)
                    this.BackupModel = new MultiFunctionDisplayModel(StructureFunctions.StructureToByteArray(this._Model.Eeprom),
                                                                                                            this._Model.Parameters);

                if (ApiModel != null)
                    throw new NotImplementedException();

                this.BeepAtSpeedIsEnabled = this.Data.BeepAtSpeedIsEnabled;

                this.IsEditing = true;
            }
        }

        /// <summary>
        /// Restores the saved data to the view model.
        /// </summary>
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                // Restores the EEPROM struct from the snapshot, then reapplies the beep flag
                // through the wrapper. Its setter rewrites the speed, so with the flag restored to
                // off the beep speed becomes 0.
                if (_Model != null)
                    this._Model.Eeprom = this.BackupModel.Eeprom;
                if (ApiModel != null)
                    this.ApiModel.Eeprom = this.BackupApiModel.Eeprom;
                this.Data.BeepAtSpeedIsEnabled = this.BeepAtSpeedIsEnabled;
            }
        }

        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                // Drops the snapshot by replacing it with an empty model and ends editing, so the
                // next BeginEdit takes a new copy.
                this.BackupModel = new MultiFunctionDisplayModel(new byte[0], null);
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Reads the DSP-03 CAN Protocol Converter  configuration data from the device.
        /// </summary>
        /// <param name="port">The port the device is connect to.</param>
        public bool ReadMfdData(ComPort port)
        {
            // Initialising stays up for the whole read, so the notifications from re-pointing the
            // wrapper and from RaiseAllPropertiesChanged do not set IsModified.
            bool result = false;
            this.Initialising = true;

            List<byte> bytes = new List<byte>();
            List<string> lineByLines = new List<string>();
            byte eepromVersion;
            // MfdReadData fills the raw bytes and the parameter-name lines and reports the EEPROM
            // version. On failure nothing is replaced and false is returned.
            if (port.MfdReadData(this.SerialNumber, bytes, lineByLines, 2680, 200, out eepromVersion))
            {
                result = true;
                this._Model = new MultiFunctionDisplayModel(bytes.ToArray(), lineByLines);
                // If the wrapper has not been built yet, nothing is re-pointed; it is built from
                // the new model the first time Data is read.
                this.data?.Initialise(this._Model);
                this.EepromVersion = eepromVersion;
                this.RaiseAllPropertiesChanged();
            }

            this.Initialising = false;
            return result;
        }

        public bool ReadMfdDataApi(ComPort port)
        {
            bool result = false;
            this.Initialising = true;

            // Requests exactly the size of the marshalled EEPROM definition, starting at offset 0.
            // The reply is accepted only if its length matches, so a short or long reply leaves
            // the old model in place.
            var modelSize = Marshal.SizeOf(typeof(Dsp03ApiModel.EepromDefinition));
            var bytes = port.Api.GetModuleEeprom((RecordId)this.ModuleVbbId, 0, modelSize).ToArray();
            if (bytes.Length == modelSize)
            {
                this.ApiModel = new Dsp03ApiModel(bytes, this.VBox as IVBoxApi, this.ModuleVbbId);
                this.data?.Initialise(this.ApiModel);

                result = true;
                this.RaiseAllPropertiesChanged();
            }

            this.Initialising = false;
            return result;
        }

        /// <summary>
        /// Writes the DSP-03 CAN Protocol Converter  configuration data to the device
        /// </summary>
        /// <param name="port">The port the DSP-03 CAN Protocol Converter  is connected to.</param>
        public void WriteMfdData(ComPort port)
        {
            // The standard model is checked first; the API write path is chosen only when no
            // standard model is loaded.
            if (this._Model != null)
            {
                WriteMfdDataStandard(port);
                return;
            }

            if (ApiModel != null)
            {
                WriteMfdDataApi(port);
                return;
            }

            throw new NotImplementedException();
        }

        private void WriteMfdDataApi(ComPort port)
        {
            throw new NotImplementedException();
        }

        private void WriteMfdDataStandard(ComPort port)
        {
            // Initialising is raised around the write so that changes made while preparing the
            // image do not set IsModified.
            this.Initialising = true;

            this.GetWriteDataToModule().Invoke();

            this.Initialising = false;
        }

        void PrepareToWriteData()
        {
            // Ensure the BeepAtSpeed is disabled if required.
            if (this.Data.BeepAtSpeedIsEnabled == false)
                this.Data.BeepAtSpeed = 0u;

            // Only UploadToMfd and DownloadFromMfd do anything here; NoSynchronisation leaves both
            // split lists alone.
            switch (this.Data.LapTiming.SynchroniseSplits)
            {
                case MfdSynchroniseSplits.UploadToMfd:
                    // Upload the splits into the eeprom
                    this.Data.LapTiming.Splits.Clear();
                    for (int i = 0; i < DataSource.Global.Instance.Splits.Count; i++)
                    {
                        if (i < (_Model != null ? _Model.Eeprom.Splits.Length : ApiModel.Eeprom.Splits.Length))
                            this.Data.LapTiming.Splits.Add(new SplitPoint(DataSource.Global.Instance.Splits[i]));
                    }

                    break;

                case MfdSynchroniseSplits.DownloadFromMfd:
                    // Download the splits from the eeprom
                    DataSource.Global.Instance.Splits.Clear();
                    // Each split rebuilt by the Splits getter, which leaves out empty slots and
                    // slot 7, is copied into the global split list after that list is cleared.
                    foreach (SplitPoint item in this.Data.LapTiming.Splits)
                    {
                        DataSource.Global.Instance.Splits.Add(new SplitPoint(item));
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes only when something has changed and no other operation holds IsBusy. The whole
        /// serialised EEPROM struct is sent, not just the changed fields.
        /// </summary>
        internal override void WriteDataToModule()
        {
            if (_Model == null)
                throw new NotImplementedException();

            if (this.IsModified && !this.IsBusy)
            {
                this.IsBusy = true;
                // Preparation runs after IsBusy is set. The beep speed is forced to 0 when beep is
                // disabled, and splits are synchronised, in the image about to be sent.
                PrepareToWriteData();
                if (this.Port.MfdWriteData(this.SerialNumber, StructureFunctions.StructureToByteArray(_Model.Eeprom), 200))
                {
                    // The sync mode is reset before IsModified is cleared, because resetting it
                    // raises a change that would otherwise leave the module flagged as modified
                    // after a successful write. On failure both stay as they were.
                    this.Data.LapTiming.SynchroniseSplits = MfdSynchroniseSplits.NoSynchronisation;
                    this.IsModified = false;
                }
                this.IsBusy = false;
            }
        }

        internal override void WriteDataToModuleVboxApi()
        {
            if (ApiModel == null)
                throw new NotImplementedException();

            if (this.IsModified && !this.IsBusy)
            {
                this.IsBusy = true;
                PrepareToWriteData();
                // Same sequence as the standard write, except that the whole struct goes through
                // the API starting at offset 0.
                if (this.Port.Api.SetModuleEeprom((RecordId)this.ModuleVbbId, 0,
                    StructureFunctions.StructureToByteArray(ApiModel.Eeprom).ToList(), 2500))
                {
                    this.Data.LapTiming.SynchroniseSplits = MfdSynchroniseSplits.NoSynchronisation;
                    this.IsModified = false;
                }
                this.IsBusy = false;
            }

        }

        #endregion

        protected override bool CanExecuteWriteChannelSettings(object param)
        {
            // Also requires the stored port to be open, unlike the settings-file commands.
            return (this.IsBusy == false) && this.IsModified && this.Port.IsOpen;
        }

        protected override void ExecuteWriteChannelSettings(object param)
        {
            // Runs whichever write action the base class provides.
            this.GetWriteDataToModule().Invoke();
        }

        #region Private Methods

        /// <summary>
        /// Creates a new thread culture setting dot to be the decimal separator if it is not already.
        /// </summary>
        /// <param name="ci">If dot is not already the decimal separator this is the thread's new culture info.</param>
        /// <param name="decimalSeparator">The thread's existing decimal separator.</param>
        static void CheckDecimalSeparator(string value, out CultureInfo ci, out string decimalSeparator)
        {
            // When the current culture's decimal separator is not ".", the thread's culture is
            // replaced by a writable copy that uses ".". ci comes back null when nothing was
            // changed, which tells ResetDecimalSeparator to do nothing.
            ci = null;
            decimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            // Ensure that we have dots as decimal separators
            if (string.Equals(decimalSeparator, ".") == false)
            {
                ci = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
                ci.NumberFormat.NumberDecimalSeparator = ".";
                Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        /// <summary>
        /// If required, it resets the decimal separator in the thread to be the system's.
        /// </summary>
        /// <param name="ci">The CultureInfo to overwrite, if not null.</param>
        /// <param name="decimalSeparator">The exsiting thread's decimal separator.</param>
        static void ResetDecimalSeparator(CultureInfo ci, string decimalSeparator)
        {
            if (ci != null)
            {
                // The original separator is put back on the same copied culture, and that copy
                // stays as the thread culture.
                ci.NumberFormat.NumberDecimalSeparator = decimalSeparator;
                Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        /// <summary>
        /// Sets a FixedLengthString of a given length from a float number.
        /// </summary>
        /// <param name="store">The store to update</param>
        /// <param name="value">The float number to set</param>
        static void SetString(ref StringFiveBytes store, float value)
        {
            // Ensure that we have dots as decimal separators
            CultureInfo ci;
            string decimalSeparator;
            // SingleToFixedLengthString formats with the current culture, which is why "." is
            // forced as the separator around it.
            CheckDecimalSeparator(Convert.ToString(value), out ci, out decimalSeparator);

            store.Data = SingleToFixedLengthString(value, 5);

            // Reset the decimal separator if we have had to change the culture info
            ResetDecimalSeparator(ci, decimalSeparator);
        }

        /// <summary>
        /// Sets a FixedLengthString of a given length from an unsigned integer.
        /// </summary>
        /// <param name="store">The store to update</param>
        /// <param name="value">The unsigned integer to set</param>
        static void SetString(ref StringThreeBytes store, uint value)
        {
            // Ensure that we have dots as decimal separators
            CultureInfo ci;
            string decimalSeparator;
            CheckDecimalSeparator(Convert.ToString(value), out ci, out decimalSeparator);

            // Zero-padded to at least three digits, so 7 gives "007". A value above 999 gives more
            // digits; AccelDecelSettings clamps its speeds to 0 to 999 before calling this.
            store.Data = value.ToString("000");

            // Reset the decimal separator if we have had to change the culture info
            ResetDecimalSeparator(ci, decimalSeparator);
        }

        /// <summary>
        /// Returns a string of length 'length' from a single float value.
        /// </summary>
        /// <param name="value">The float value</param>
        /// <param name="length">The required string length</param>
        static string SingleToFixedLengthString(float value, int length)
        {
            // Examples: 12.5 at length 5 becomes "12.50", because zeros are appended after a
            // decimal part; 7 becomes "00007", because zeros are prepended. -3 becomes "-0003":
            // the sign is swapped for '0' while padding at the front and restored afterwards, so
            // it stays first.
            StringBuilder stringBuilder = new StringBuilder(value.ToString(), length);

            bool isDecimalSpecified = stringBuilder.ToString().Contains(".");

            // Position a 0 at the front (unless we have a negative value)
            if (value < 0)
                stringBuilder[0] = '0';

            // Insert up to the required length
            while (stringBuilder.Length < length)
            {
                // If there's a decimal place add a 0 at the end, otherwise add a 0 at the start.
                if (isDecimalSpecified)
                    stringBuilder.Append('0');
                else
                    stringBuilder.Insert(0, '0');
            }

            // Position - at the front now if we have a negative value
            if (value < 0)
                stringBuilder[0] = '-';

            // A text already at or over the length is returned as formatted, so 123.456 at length
            // 5 stays "123.456".
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Main conversion function. Creates a single float value from a FixedLengthString string.
        /// </summary>
        /// <param name="value">The string to convert</param>
        /// <returns>The value from the conversion of the string</returns>
        static float GetSingleFromFixedLengthString(string value)
        {
            // Grab the string as a float
            float returnValue = 0.0f;

            string fixedLengthString = string.Empty;
            bool isDecimalPoint = false;

            // Only negative texts are handled. After the '-', leading zeros collapse to one until
            // a non-zero digit or the point appears, and everything from the point on is kept.
            // "-0003" builds "-03", which parses as -3, and "-1.50" parses as -1.5. A text that
            // does not start with '-' throws below.
            if (value[0] == '-')
            {
                fixedLengthString += "-";
                for (int i = 1; i < value.Length; i++)
                {
                    if (isDecimalPoint || value[i] == '.')
                    {
                        fixedLengthString += value[i].ToString();
                        isDecimalPoint = true;
                    }
                    else if (value[i] != '0')
                    {
                        fixedLengthString += value[i].ToString();
                    }
                    else if (fixedLengthString[fixedLengthString.Length - 1] != '0')
                    {
                        fixedLengthString += value[i].ToString();
                    }
                }
            }
            else
            {
                throw new Exception("Melmevo.VBox.Setup.MultiFunctionDisplay.GetSingleFromFixedLengthString() Unhandled string format - " + value);
            }

            // Parsed with the invariant culture, so "." is the decimal point whatever the thread
            // culture is.
            returnValue = float.Parse(fixedLengthString, CultureInfo.InvariantCulture);
            return returnValue;
        }

        /// <summary>
        /// Gets a file filter string for loading or saving a settings file.
        /// </summary>
        /// <param name="isLoad">True for a load operation, false for a save operation.</param>
        /// <returns>The file filter.</returns>
        static string GetSettingsFileFilter(bool isLoad)
        {
            // The load filter adds an all-configuration entry at the front and an all-files entry
            // at the end. The save filter offers only RSF and RCF.
            StringBuilder filter = new StringBuilder();

            if (isLoad)
            {
                filter.Append(Resources.AllConfigFilesFilter);
                filter.Append('|');
            }

            filter.Append(Resources.RsfFilter);
            filter.Append('|');
            filter.Append(Resources.RcfFilter);

            if (isLoad)
            {
                filter.Append('|');
                filter.Append(Resources.AllFilesFilter);
            }

            return filter.ToString();
        }

        /// <summary>
        /// Marks the configuration as modified when a property changes outside of initialisation.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change from the wrapper lands here. Setting IsModified re-enables the write
            // command through its CanExecute.
            if (this.Initialising == false)
                this.IsModified = true;
        }

        #endregion

        #region Bar Commands

        /// <summary>
        /// Determines whether the save settings command can execute.
        /// </summary>
        bool CanExecuteSaveSettings(object param)
        {
            // Requires the standard model, since saving serialises _Model's EEPROM struct.
            return (IsBusy == false) && (IsWritingToUnit == false) && (IsSettingsFileBusy == false) && (_Model != null);
        }

        /// <summary>
        /// Executes the save settings command.
        /// </summary>
        void ExecuteSaveSettings(object param)
        {
            if (_Model == null)
                throw new NotImplementedException();

            this.IsSettingsFileBusy = true;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = GetSettingsFileFilter(false),
                AddExtension = true
            };

            // ShowDialog returns a nullable bool, and only true writes the file.
            if (saveFileDialog.ShowDialog().Value)
            {
                // The file gets the raw EEPROM bytes plus the module's type, subtype, version and
                // serial number; no extra data is written.
                MelmevoSettingsFiles.Save(saveFileDialog.FileName, this.UnitType, this.SubType, this.Version, this.SerialNumber, StructureFunctions.StructureToByteArray(_Model.Eeprom).ToArray(), null);
            }

            this.IsSettingsFileBusy = false;
        }

        /// <summary>
        /// Determines whether the load settings command can execute.
        /// </summary>
        bool CanExecuteLoadSettings(object param)
        {
            return (IsBusy == false) && (IsWritingToUnit == false) && (IsSettingsFileBusy == false);
        }

        /// <summary>
        /// Executes the load settings command.
        /// </summary>
        void ExecuteLoadSettings(object param)
        {
            // The busy flag is cleared in the finally block, so the commands are re-enabled even
            // if loading throws.
            this.IsSettingsFileBusy = true;
            try
            {

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = GetSettingsFileFilter(true)
            };

            if (openFileDialog.ShowDialog().Value)
            {
                byte[] data = null;
                List<(MelmevoSettingsFiles.RsfExtraData, object)> extraData = null;

                // The extension is compared in lower case. A known extension loads with errors
                // shown. Any other extension tries RSF and then RCF without messages, and reports
                // a problem only when neither loader accepts the file.
                switch (Path.GetExtension(openFileDialog.FileName.ToLower()))
                {
                    case ".rsf":
                        LoadRsfFile(openFileDialog.FileName, this.UnitType, ref data, ref extraData, true);
                        break;
                    case ".rcf":
                        LoadRcfFile(openFileDialog.FileName, true);
                        break;
                    default:
                        if ((LoadRsfFile(openFileDialog.FileName, this.UnitType, ref data, ref extraData, false) == false)
                            && (LoadRcfFile(openFileDialog.FileName, false) == false))
                        {
                            Messenger.Default.Send(new InformationMessage(Resources.ProblemOccurredLoadingFile + Environment.NewLine + Resources.FileFormatNotRecognised, BaseModulesResources.Information), "SlidingInformationMessage");
                        }
                        break;
                }
            }
            }
            finally
            {
                this.IsSettingsFileBusy = false;
            }
        }

        #endregion

        #region Load From RCF

        /// <summary>
        /// Adds an error to the running list of errors.
        /// </summary>
        /// <param name="errorMessage">The existing string of errors.</param>
        /// <param name="newError">The new error to add.</param>
        static void AddError(StringBuilder errorMessage, string newError)
        {
            // Errors are separated by line breaks, so the message shows one error per line.
            if (string.IsNullOrEmpty(errorMessage.ToString()) == false)
                errorMessage.AppendLine();
            errorMessage.Append(newError);
        }

        static bool GetRcfData(string line, string startOfString, int expectedArrayLength, string incorrectArrayLengthError, StringBuilder errorMessage, out string[] data)
        {
            bool result = false;
            data = new string[0];
            // The line must start with the section prefix and end with '}'. "Config - {1 2 3}"
            // splits on '-', '{' and '}' into "Config ", " " and "1 2 3".
            if (line.StartsWith(startOfString) && line.EndsWith("}"))
            {
                data = line.Split(new char[] { '-', '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly three pieces are needed. Empty braces, or a '-' inside the data, change
                // the count, and the line is then skipped with no error.
                if (data.Length == 3)
                {
                    data = data[2].Split(new char[] { ' ' });
                    // int.MaxValue accepts any count; it is used for the Splits line, whose length
                    // depends on the number of slots. A count mismatch adds the given error and
                    // returns false, so ParseRcfLine goes on testing the next prefix.
                    if ((data.Length == expectedArrayLength) || (expectedArrayLength == int.MaxValue))
                    {
                        result = true;
                    }
                    else
                    {
                        AddError(errorMessage, incorrectArrayLengthError);
                    }
                }
            }

            return result;
        }

        bool IsRcfVersionOk(string line, ref StringBuilder errorMessage)
        {
            bool result = false;
            try
            {
                // "MFD ConfigVer-2" splits into two tokens, the second parsing as 2. int.TryParse
                // allows surrounding spaces, so "MFD ConfigVer - 2" matches as well.
                var tokens = line.Split(new char[] { '-' });
                int iVersion = 0;
                if (tokens.Length == 2 && int.TryParse(tokens[1], out iVersion))
                {
                    // A different or unreadable number returns false without adding an error.
                    // ParseRcfLine then ignores every data line until another version line
                    // arrives.
                    result = (iVersion == ConfigVersion);
                }
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidVersionInformation);
            }
            return result;
        }

        bool AreBoundariesOk(string[] strings, (byte s1, byte e1) general, (byte s2, byte e2) accel, (byte s3, byte e3) decel, (byte s4, byte e4) lapTiming, ref StringBuilder errorMessage)
        {
            bool result = false;

            try
            {
                // Tokens 2 to 9 must equal the model's four start and end pairs, in the order
                // general, acceleration, deceleration, lap timing; tokens 0 and 1 are not checked.
                // For ranges 0–9, 10–14, 15–20 and 21–24, tokens 2 to 9 must read "0 9 10 14 15 20
                // 21 24".
                if ((int.Parse(strings[2]) == general.s1) && (int.Parse(strings[3]) == general.e1) && (int.Parse(strings[4]) == accel.s2) && (int.Parse(strings[5]) == accel.e2)
                    && (int.Parse(strings[6]) == decel.s3) && (int.Parse(strings[7]) == decel.e3) && (int.Parse(strings[8]) == lapTiming.s4)
                    && (int.Parse(strings[9]) == lapTiming.e4))
                {
                    result = true;
                }
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidDataInEepromSection);
            }

            // A mismatch adds two errors. A token that fails to parse also adds the invalid-data
            // error before them.
            if (result == false)
            {
                AddError(errorMessage, BaseModulesResources.MfdParameterListDifferent);
                AddError(errorMessage, BaseModulesResources.MfdUnableToUpdateParameters);
            }

            return result;
        }

        void SetConfigurationData(string[] s, StringBuilder errorMessage)
        {
            try
            {
                // if your having problems check the config process on device and match the vValue types, this was a blocking point me as default is larger buffer for int or as we now have a enum so need cast
                this.Data.Configuration.Display.Brightness = byte.Parse(s[0]);
                // Token order: brightness, contrast, speed units, distance units, parameter count,
                // language, split-from-start flag, digital output mode, CAN baud rate. Each value
                // goes through its wrapper's setter, so range checks and notifications apply.
                this.Data.Configuration.Display.Contrast = byte.Parse(s[1]);
                // Enum.Parse accepts the numeric text in the file, such as "1". A failure part way
                // through leaves the earlier assignments applied and skips the rest.
                this.Data.Configuration.Units.Speed = (MfdSpeedUnits)Enum.Parse(typeof(MfdSpeedUnits), s[2]);
                this.Data.Configuration.Units.Distance = (MfdDistanceUnits)Enum.Parse(typeof(MfdDistanceUnits), s[3]);
                this.Data.Configuration.Miscellaneous.NumberOfParameters = (DisplayParameterCount)Enum.Parse(typeof(DisplayParameterCount), s[4]);
                this.Data.Configuration.Miscellaneous.Language = (MfdLanguage)Enum.Parse(typeof(MfdLanguage), s[5]);
                this.Data.LapTiming.IsSplitTimeFromStartFinish = byte.Parse(s[6]) != 0;
                this.Data.LapTiming.DigitalOutputMode = (MfdDigitalOutputMode)Enum.Parse(typeof(MfdDigitalOutputMode), s[7]);
                this.Data.Configuration.Miscellaneous.CanBaudRate = (MfdCanBaudRate)Enum.Parse(typeof(MfdCanBaudRate), s[8]);
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidDataInConfigSection);
            }
        }

        void SetTargetData(string[] s, StringBuilder errorMessage)
        {
            try
            {
                // Token 0 is the buzzer flag, where non-zero means on. Tokens 1 to 5 and 6 to 10
                // each hold one character of the minimum and target texts, rejoined before
                // parsing.
                this.Data.Target.IsBuzzerActive = byte.Parse(s[0]) != 0;
                StringBuilder build = new StringBuilder();

                for (int i = 1; i < 6; i++)
                {
                    build.Append(s[i]);
                }

                // The file is written with '.', so the values are parsed with the invariant
                // culture.
                this.Data.Target.Minimum = float.Parse(build.ToString(), CultureInfo.InvariantCulture);

                build.Clear();

                for (int i = 6; i < 11; i++)
                {
                    build.Append(s[i]);
                }

                this.Data.Target.Value = float.Parse(build.ToString(), CultureInfo.InvariantCulture);
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidDataInTargetSection);
            }
        }

        void SetAccelDecelData(string[] s, StringBuilder errorMessage)
        {
            try
            {
                // Tokens 0–2 hold the acceleration end speed, 3–5 its start speed, 6–8 the
                // deceleration end speed, 9–11 its start speed and 12–16 the acceleration
                // distance, one digit per token.
                StringBuilder build = new StringBuilder();

                for (int i = 0; i < 3; i++)
                {
                    build.Append(s[i]);
                }

                // Three single-digit tokens make each speed, so "0 8 0" gives "080", which is 80.
                // The setter then clamps it to 0 to 999.
                this.Data.AccelerationTest.EndSpeedKmh = uint.Parse(build.ToString());

                build.Clear();

                for (int i = 3; i < 6; i++)
                {
                    build.Append(s[i]);
                }
                this.Data.AccelerationTest.StartSpeedKmh = uint.Parse(build.ToString());

                build.Clear();

                for (int i = 6; i < 9; i++)
                {
                    build.Append(s[i]);
                }

                this.Data.DecelerationTest.EndSpeedKmh = uint.Parse(build.ToString());

                build.Clear();

                for (int i = 9; i < 12; i++)
                {
                    build.Append(s[i]);
                }

                this.Data.DecelerationTest.StartSpeedKmh = uint.Parse(build.ToString());

                build.Clear();

                for (int i = 12; i < 17; i++)
                {
                    build.Append(s[i]);
                }

                // Only the acceleration distance is in the line; five digit tokens allow up to
                // 99999.
                this.Data.AccelerationTest.DistanceMetres = uint.Parse(build.ToString());
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidDataInAccelDecelSection);
            }
        }

        void SetSplitData(string[] s, StringBuilder errorMessage)
        {
            try
            {
                List<SplitPoint> points = new List<SplitPoint>();
                double x2, x1, y2, y1;
                int temp = 0;
                int count = 0;
                // Tokens are read in groups of 16, one group per split slot. A trailing group of
                // fewer than 16 tokens is ignored.
                for (int i = 0; i <= s.Length - 16; i += 16)
                {
                    // Each four-token group is assembled with the last token as the most
                    // significant byte, so "57 48 0 0" gives 48 × 256 + 57 = 12345. temp is not
                    // cleared between groups, but four 8-bit shifts push the previous value out of
                    // the 32-bit int.
                    for (int j = 3; j >= 0; j--)
                    {
                        temp <<= 8;
                        temp |= int.Parse(s[j + i]);
                    }

                    // The four groups land in x2, y2, x1 and y1, in that order.
                    x2 = temp;

                    for (int j = 7; j >= 4; j--)
                    {
                        temp <<= 8;
                        temp |= int.Parse(s[j + i]);
                    }

                    y2 = temp;

                    for (int j = 11; j >= 8; j--)
                    {
                        temp <<= 8;
                        temp |= int.Parse(s[j + i]);
                    }

                    x1 = temp;

                    for (int j = 15; j >= 12; j--)
                    {
                        temp <<= 8;
                        temp |= int.Parse(s[j + i]);
                    }

                    y1 = temp;

                    // Points beyond the model's number of split slots are dropped. The first group
                    // becomes the start/finish point and the rest become plain splits, and each
                    // value is divided by 100000, so 12345 gives 0.12345.
                    if (points.Count < (Data._Model != null ? Data._Model.Eeprom.Splits.Length : Data.ApiModel.Eeprom.Splits.Length))
                        points.Add(new SplitPoint(count == 0 ? SplitType.StartFinish : SplitType.Split, count == 0 ? Resources.StartFinish : Resources.Split, x2 / 100000, y2 / 100000, x1 / 100000, y1 / 100000));
                    count++;
                }
                // Assigning through LapTiming.Splits clears every slot in the model and writes the
                // points in again.
                this.Data.LapTiming.Splits = new ObservableCollection<SplitPoint>(points);
            }
            catch
            {
                AddError(errorMessage, BaseModulesResources.MfdInvalidDataInSplitsSection);
            }
        }

        /// <summary>
        /// Extracts the PreSet test data associated with an index.
        /// </summary>
        /// <param name="s">The array of strings containing preSet data</param>
        /// <param name="index">The PreSet test sub-section to get.</param>
        /// <returns>The data for the given PreSet test sub-section.</returns>
        (bool success, string name, string distance, string startSpeed, string endSpeed, byte trigger) ExtractPreSetTestData(string[] s, int index)
        {
            bool success = true;
            string resultName = "";
            string resultDistance = "";
            string resultStartSpeed = "";
            string resultEndSpeed = "";
            byte resultTrigger = 0;

            try
            {
                // Each preset occupies 23 tokens: 11 name bytes, 5 distance, 3 start speed, 3 end
                // speed and 1 trigger, so preset 2 starts at token 46. The bytes are decoded as
                // ASCII, so the name keeps any padding bytes it was stored with.
                ASCIIEncoding enc = new ASCIIEncoding();

                byte[] bytes = new byte[11];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(s[i + (index * 23)]);
                }

                resultName = enc.GetString(bytes);

                bytes = new byte[5];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(s[i + 11 + (index * 23)]);
                }

                resultDistance = enc.GetString(bytes);

                bytes = new byte[3];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(s[i + 16 + (index * 23)]);
                }

                resultStartSpeed = enc.GetString(bytes);

                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(s[i + 19 + (index * 23)]);
                }

                resultEndSpeed = enc.GetString(bytes);

                resultTrigger = byte.Parse(s[22 + (index * 23)]);
            }
            catch
            {
                // Any missing or non-byte token marks the whole entry as failed, and the partly
                // filled strings are returned alongside that flag.
                success = false;
            }

            return (success, resultName, resultDistance, resultStartSpeed, resultEndSpeed, resultTrigger);
        }

        void SetPreSetTestData(string[] s, StringBuilder errorMessage)
        {
            // Entries are written straight into the EEPROM structs, bypassing the wrappers, so no
            // notifications fire. The first failed entry adds one error and stops the loop,
            // leaving earlier entries written. If the array holds eight entries, tokens 0 to 183
            // are read and the last six of the 190 are not used here.
            for (int i = 0; (_Model != null ? i < _Model.Eeprom.PreSetTests.Length : i < ApiModel.Eeprom.PreSetTest.Length); i++)
            {
                (bool success, string name, string distance, string startSpeed, string endSpeed, byte trigger) returnValue = this.ExtractPreSetTestData(s, i);

                if (returnValue.success)
                {
                    if (_Model != null)
                    {
                        this._Model.Eeprom.PreSetTests[i].Name.Data = returnValue.name;
                        this._Model.Eeprom.PreSetTests[i].Distance.Data = returnValue.distance;
                        this._Model.Eeprom.PreSetTests[i].StartSpeed.Data = returnValue.startSpeed;
                        this._Model.Eeprom.PreSetTests[i].EndSpeed.Data = returnValue.endSpeed;
                        this._Model.Eeprom.PreSetTests[i].UseTrigger = returnValue.trigger;
                    }
                    else
                    {
                        this.ApiModel.Eeprom.PreSetTest[i].Name.Data = returnValue.name;
                        this.ApiModel.Eeprom.PreSetTest[i].Distance.Data = returnValue.distance;
                        this.ApiModel.Eeprom.PreSetTest[i].StartSpeed.Data = returnValue.startSpeed;
                        this.ApiModel.Eeprom.PreSetTest[i].EndSpeed.Data = returnValue.endSpeed;
                        this.ApiModel.Eeprom.PreSetTest[i].Trigger = returnValue.trigger;
                    }

                }
                else
                {
                    AddError(errorMessage, BaseModulesResources.MfdInvalidDataInPreSetSection);
                    break;
                }
            }
        }

        /// <summary>
        /// Parses a single line of an RCF file into the API model.
        /// </summary>
        void ParseRcfLine(Dsp03ApiModel model, string line, ref bool versionOK, ref StringBuilder errorMessage, ref bool boundariesOK)
        {
            // Called once per line with the running state. The version line sets versionOK, the
            // EEPROM line sets boundariesOK, and the remaining sections are matched by prefix in
            // turn.
            if (model == null)
                throw new NotImplementedException();

            if (line.StartsWith("MFD ConfigVer"))
            {
                versionOK = this.IsRcfVersionOk(line, ref errorMessage);
                return;
            }

            if (versionOK)
            {
                string[] strings;

                // Only the Display section also needs matching boundaries, because its tokens are
                // indices into the parameter lists that the boundaries check compares. The other
                // sections hold values and load whenever the version matched.
                if (GetRcfData(line, "EEPROM - {", 10, BaseModulesResources.MfdInvalidDataInEepromSection, errorMessage, out strings))
                {
                    boundariesOK = this.AreBoundariesOk(strings, model.GeneralParameters, model.AccelParameters, model.DecelParameters, model.LapTimingParameters, ref errorMessage);
                }
                else if (GetRcfData(line, "Display - {", 13, BaseModulesResources.MfdInvalidDataInDisplaySection, errorMessage, out strings)
                         && boundariesOK)
                {
                    // Tokens 0 to 8 are RCF channel indices, converted back to channel structs for
                    // screen 1, screen 2 and the target; tokens 9 to 12 are the lap timing slots'
                    // plain byte indices. All are written directly into the EEPROM struct without
                    // going through the wrappers.
                    model.Eeprom.Screen1TL = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[0]));
                    model.Eeprom.Screen1TR = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[1]));
                    model.Eeprom.Screen1BL = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[2]));
                    model.Eeprom.Screen1BR = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[3]));
                    model.Eeprom.Screen2TL = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[4]));
                    model.Eeprom.Screen2TR = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[5]));
                    model.Eeprom.Screen2BL = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[6]));
                    model.Eeprom.Screen2BR = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[7]));
                    model.Eeprom.ScreenTarget = AvailableChannel.GetChannel_tFromRcfChannelIndex(int.Parse(strings[8]));
                    model.Eeprom.ScreenLapTimingTL = byte.Parse(strings[9]);
                    model.Eeprom.ScreenLapTimingTR = byte.Parse(strings[10]);
                    model.Eeprom.ScreenLapTimingBL = byte.Parse(strings[11]);
                    model.Eeprom.ScreenLapTimingBR = byte.Parse(strings[12]);
                }
                else if (GetRcfData(line, "Config - {", 9, BaseModulesResources.MfdInvalidDataInConfigSection, errorMessage, out strings))
                {
                    this.SetConfigurationData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Target - {", 11, BaseModulesResources.MfdInvalidDataInTargetSection, errorMessage, out strings))
                {
                    this.SetTargetData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Accel/Decel - {", 17, BaseModulesResources.MfdInvalidDataInAccelDecelSection, errorMessage, out strings))
                {
                    this.SetAccelDecelData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Splits - {", int.MaxValue, BaseModulesResources.MfdInvalidDataInSplitsSection, errorMessage, out strings))
                {
                    this.SetSplitData(strings, errorMessage);
                }
                else if (GetRcfData(line, "PreSet - {", 190, BaseModulesResources.MfdInvalidDataInPreSetSection, errorMessage, out strings))
                {
                    this.SetPreSetTestData(strings, errorMessage);
                }
            }
        }

        /// <summary>
        /// Parses a single line of an RCF file into the EEPROM model.
        /// </summary>
        void ParseRcfLine(MultiFunctionDisplayModel model, string line, ref bool versionOK, ref StringBuilder errorMessage, ref bool boundariesOK)
        {
            if (model == null)
                throw new NotImplementedException();
            if (line.StartsWith("MFD ConfigVer"))
            {
                versionOK = this.IsRcfVersionOk(line, ref errorMessage);
                return;
            }

            if (versionOK)
            {
                string[] strings;

                if (GetRcfData(line, "EEPROM - {", 10, BaseModulesResources.MfdInvalidDataInEepromSection, errorMessage, out strings))
                {
                    // The standard model's eight stored range bytes are paired up as tuples so
                    // that AreBoundariesOk can compare them with the API model's ranges in the
                    // same way.
                    boundariesOK = this.AreBoundariesOk(strings, (model.Eeprom.GeneralParameterStart, model.Eeprom.GeneralParameterEnd), (model.Eeprom.AccelParameterStart, model.Eeprom.AccelParameterEnd), (model.Eeprom.DecelParameterStart, model.Eeprom.DecelParameterEnd), (model.Eeprom.LapParameterStart, model.Eeprom.LapParameterEnd), ref errorMessage);
                }
                else if (GetRcfData(line, "Display - {", 22, BaseModulesResources.MfdInvalidDataInDisplaySection, errorMessage, out strings)
                         && boundariesOK)
                {
                    // Tokens come in index and IsCan pairs for screen 1 (0–7), screen 2 (8–15) and
                    // the target (16–17), then four lap timing indices (18–21) with no IsCan. An
                    // index outside model.Parameters throws and is reported as invalid display
                    // data, after the earlier slots have already been set.
                    try
                    {
                        // What can channels are available depend on which array is being used, i.e. the main loaded configuration, or the config being sent over can
                        this.Data.MainScreen1.TopLeft.Parameter = model.Parameters[int.Parse(strings[0])];
                        // Each Parameter assignment runs DisplayParameter.SetParameter, which
                        // looks the name up and infers IsCan. The IsCan token assigned right after
                        // overrides that inference, so this order matters.
                        this.Data.MainScreen1.TopLeft.IsCan = int.Parse(strings[1]) != 0;
                        this.Data.MainScreen1.TopRight.Parameter = model.Parameters[int.Parse(strings[2])];
                        this.Data.MainScreen1.TopRight.IsCan = int.Parse(strings[3]) != 0;
                        this.Data.MainScreen1.BottomLeft.Parameter = model.Parameters[int.Parse(strings[4])];
                        this.Data.MainScreen1.BottomLeft.IsCan = int.Parse(strings[5]) != 0;
                        this.Data.MainScreen1.BottomRight.Parameter = model.Parameters[int.Parse(strings[6])];
                        this.Data.MainScreen1.BottomRight.IsCan = int.Parse(strings[7]) != 0;
                        this.Data.MainScreen2.TopLeft.Parameter = model.Parameters[int.Parse(strings[8])];
                        this.Data.MainScreen2.TopLeft.IsCan = int.Parse(strings[9]) != 0;
                        this.Data.MainScreen2.TopRight.Parameter = model.Parameters[int.Parse(strings[10])];
                        this.Data.MainScreen2.TopRight.IsCan = int.Parse(strings[11]) != 0;
                        this.Data.MainScreen2.BottomLeft.Parameter = model.Parameters[int.Parse(strings[12])];
                        this.Data.MainScreen2.BottomLeft.IsCan = int.Parse(strings[13]) != 0;
                        this.Data.MainScreen2.BottomRight.Parameter = model.Parameters[int.Parse(strings[14])];
                        this.Data.MainScreen2.BottomRight.IsCan = int.Parse(strings[15]) != 0;
                        this.Data.Target.Parameter.Parameter = model.Parameters[int.Parse(strings[16])];
                        this.Data.Target.Parameter.IsCan = int.Parse(strings[17]) != 0;
                        // Lap timing slots are set by name only; their screen has no CAN flag.
                        this.Data.LapTimingScreen.TopLeft.Parameter = model.Parameters[int.Parse(strings[18])];
                        this.Data.LapTimingScreen.TopRight.Parameter = model.Parameters[int.Parse(strings[19])];
                        this.Data.LapTimingScreen.BottomLeft.Parameter = model.Parameters[int.Parse(strings[20])];
                        this.Data.LapTimingScreen.BottomRight.Parameter = model.Parameters[int.Parse(strings[21])];
                    }
                    catch
                    {
                        AddError(errorMessage, BaseModulesResources.MfdInvalidDataInDisplaySection);
                    }
                }
                else if (GetRcfData(line, "Config - {", 9, BaseModulesResources.MfdInvalidDataInConfigSection, errorMessage, out strings))
                {
                    this.SetConfigurationData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Target - {", 11, BaseModulesResources.MfdInvalidDataInTargetSection, errorMessage, out strings))
                {
                    this.SetTargetData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Accel/Decel - {", 17, BaseModulesResources.MfdInvalidDataInAccelDecelSection, errorMessage, out strings))
                {
                    this.SetAccelDecelData(strings, errorMessage);
                }
                else if (GetRcfData(line, "Splits - {", int.MaxValue, BaseModulesResources.MfdInvalidDataInSplitsSection, errorMessage, out strings))
                {
                    this.SetSplitData(strings, errorMessage);
                }
                else if (GetRcfData(line, "PreSet - {", 190, BaseModulesResources.MfdInvalidDataInPreSetSection, errorMessage, out strings))
                {
                    this.SetPreSetTestData(strings, errorMessage);
                }
            }
        }

        internal void LoadRcfData(List<string> strings)
        {
            // Parses lines already in memory with fresh state, so the version line must come
            // before the data lines in the list. Errors are shown but do not stop loading.
            bool versionOK = false;
            bool boundariesOK = false;
            StringBuilder errorMessage = new StringBuilder();

            if (strings != null)
            {
                foreach (string line in strings)
                {
                    if(_Model != null)
                        ParseRcfLine(_Model, line, ref versionOK, ref errorMessage, ref boundariesOK);
                    else
                        ParseRcfLine(ApiModel, line, ref versionOK, ref errorMessage, ref boundariesOK);
                }

                if (errorMessage.Length != 0)
                {
                    Messenger.Default.Send(new InformationMessage(Resources.ProblemOccurredLoadingFile + Environment.NewLine + errorMessage.ToString(), BaseModulesResources.Information), "SlidingInformationMessage");
                }

                // Re-initialising re-points the children and refreshes the beep placeholder,
                // because preset and display fields were written straight into the EEPROM.
                if(_Model != null)
                    Data.Initialise(_Model);
                else
                    data.Initialise(ApiModel);
            }
        }

        /// <summary>
        /// Loads an RCF file.
        /// </summary>
        /// <param name="fileName">The filename and patch.</param>
        /// <param name="showError">Whether to highlight errors or not.</param>
        /// <returns>True if the file could be loaded, or false if not.</returns>
        bool LoadRcfFile(string fileName, bool showError)
        {
            if (_Model == null)
                throw new NotImplementedException(); 

            bool versionOK = false;
            bool boundariesOK = false;
            StringBuilder errorMessage = new StringBuilder();

            // Lines are fed in file order with the same running state that LoadRcfData uses.
            using (TextReader tr = new StreamReader(fileName))
            {
                string line = null;

                while ((line = tr.ReadLine()) != null)
                {
                    if (_Model != null)
                        ParseRcfLine(_Model, line, ref versionOK, ref errorMessage, ref boundariesOK);
                    else
                        ParseRcfLine(ApiModel, line, ref versionOK, ref errorMessage, ref boundariesOK);
                }
            }

            // Success means no error text was collected while parsing.
            bool isSuccess = (errorMessage.Length == 0);

            if (isSuccess == false && showError)
            {
                Messenger.Default.Send(new InformationMessage(Resources.ProblemOccurredLoadingFile + Environment.NewLine + errorMessage.ToString(), BaseModulesResources.Information), "SlidingInformationMessage");
            }

            return isSuccess;
        }

        #endregion

        #region Load From RSF

        /// <summary>
        /// Loads an RSF file.
        /// </summary>
        /// <param name="fileName">The filename and patch.</param>
        /// <param name="unitType">The unit type.</param>
        /// <param name="data">The data structure of the file.</param>
        /// <param name="extraData">The extra data of hte file.</param>
        /// <param name="showError">Whether to highlight errors or not.</param>
        /// <returns>True if the file could be loaded, or false if not.</returns>
        bool LoadRsfFile(string fileName, short unitType, ref byte[] data, ref List<(MelmevoSettingsFiles.RsfExtraData, object)> extraData, bool showError)
        {
            if (_Model == null)
                throw new NotImplementedException();

            string errorMessage = string.Empty;
            bool itemNotForThisModule;
            // MelmevoSettingsFiles.Load extracts the EEPROM bytes for this unit type into data and
            // reports whether the file belongs to another module.
            bool successfulExtractionOfEeprom = MelmevoSettingsFiles.Load(fileName, unitType, (byte)170, new Version(0, 0, 0), null, ref data, ref extraData, out errorMessage, out itemNotForThisModule);

            if (successfulExtractionOfEeprom)
            {
                // The image is accepted only when its length equals the current Eeprom struct
                // size. On a mismatch the model is not touched and false is returned.
                if (StructureFunctions.StructureToByteArray(_Model.Eeprom).Length == data.Length)
                {
                    // The new model keeps the current parameter names. Data is nulled so that the
                    // next read builds wrappers, and their baselines, from the loaded image.
                    _Model = new MultiFunctionDisplayModel(data, _Model.Parameters);
                    this.Data = null;
                    return successfulExtractionOfEeprom;
                }

                if (showError)
                    Messenger.Default.Send(new InformationMessage(Resources.ProblemOccurredLoadingFile, BaseModulesResources.Information), "SlidingInformationMessage");
                return false;
            }
            else if (itemNotForThisModule == false)
            {
                // A failed extraction is reported regardless of showError, unless the file belongs
                // to another module.
                Messenger.Default.Send(new InformationMessage(Resources.ProblemOccurredLoadingFile + Environment.NewLine + errorMessage, BaseModulesResources.Information), "SlidingInformationMessage");
            }

            return successfulExtractionOfEeprom;
        }

        #endregion
    }
}
