/*
 * Holds the settings model for one connected unit, built from an EEPROM byte image, and drives
 * reading, loading, saving and writing those settings over the serial port. The constructor fills
 * the unit details from ModuleSetup and calls the abstract CreateModel. It then calls Create on
 * each feature object whose interface this instance implements. A copy of the EEPROM kept in
 * OriginalEeprom is compared with GetEepromDataAsByteList to report IsChanged, and OnUpdateSuccess
 * replaces it after each successful write. Writes go through UpdateUnitEeprom, which quiets the
 * port, uploads, reloads, rescans CAN and restarts the GPS engine as the implemented interfaces
 * require.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.Permissions;
using Microsoft.Win32;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Resources = Melmevo.FileRoutines.Resources;
using MelmevoSettingsFiles = Melmevo.FileRoutines.MelmevoSettingsFiles;

namespace Melmevo.VBox.Setup
{
    public abstract partial class MelmevoModule : BaseModule, IChangeTracking
    {
        /// <summary>
        /// Sentinel message that UpdateUnitEeprom passes to OnUpdateSuccess when
        /// showMessageOnComplete is false. While the message still equals it, OnUpdateSuccess does
        /// not add the completion text or send the notice.
        /// </summary>
        private const string DoNotShowMessageOnSuccess = "DoNotShowMessageOnSuccess";

        /// <summary>
        /// Operation value handed to CanModule.ReadWriteChannel when UpdateCanModules writes each
        /// channel's configuration.
        /// </summary>
        private const ReadWriteConfig WriteChannelConfig = (ReadWriteConfig)32;

        /// <summary>
        /// Configuration bits passed with WriteChannelConfig on every channel write in
        /// UpdateCanModules.
        /// </summary>
        private const CanModuleConfigBits ChannelConfigBits = (CanModuleConfigBits)5;

        /// <summary>
        /// This flag is used to indicate whether the eeprom version does not match the setup version.
        /// </summary>
        protected bool eepromVersionError;
        /// <summary>
        /// Unlike the other command fields, this one is never created lazily here, so
        /// LoadCanDataBase returns null until something assigns it.
        /// </summary>
        protected ICommand loadCanDataBase;
        private ICommand readEepromSettingsFromUnit;

        private ICommand writeEepromSettingsToUnit;
        /// <summary>
        /// This is used to show an error message on screen to the user.
        /// Originally developed for defining CAN BaudRages.
        /// It it is empty or null then use BaseModulesResources.WriteToUnitToolTip.
        /// </summary>
        protected string writeToUnitToolTip = BaseModulesResources.WriteToUnitToolTip;

        /// <summary>
        /// Set by CanDataBase_LoadComplete after ExecuteLoadCanDataBase. The CanDataBase getter may
        /// return a vehicle ECU database instead of this one.
        /// </summary>
        private SelectedCanDataBase canDataBase;
        private ICommand deleteCanSettings;
        private ObservableCollection<string> information;
        private ICommand loadSettings;
        private ICommand saveSettings;
        private ICommand scanCanBus;
        /// <summary>
        /// True for the whole of ScanCanBus. Bound views are notified through the UI-thread variant
        /// of the property-changed call.
        /// </summary>
        private bool isScanningCanBus;
        private CanFullSignal selectedCanDataBaseSignal;
        /// <summary>
        /// Firmware version cached by GetVersion on its first call. Later calls return it and
        /// ignore their argument.
        /// </summary>
        private Version version;
        private bool writeEepromSettingsToUnitSuccess;
        /// <summary>
        /// Null means the RTK state is not known. It is only set through the protected internal
        /// setter of IsRtk.
        /// </summary>
        private bool? isRtk;
        /// <summary>
        /// Chooses the file type in ExecuteLoadCanDataBase: CanDbc when true, Dbc when false.
        /// </summary>
        private bool supportsRefFiles = true;
        /// <summary>
        /// Clamps value into the range from minimum to maximum. For example, minimum 0, maximum 10
        /// and value 12 returns 10, and value -3 returns 0. If minimum is greater than maximum, the
        /// maximum check runs last, so the result is always maximum: with 5 and 2, the value 3
        /// becomes 5 and then 2.
        /// </summary>
        private static Func<double, double, double, double> checkValueInRange = (minimum, maximum, value) =>
     {
         if (value < minimum)
         {
             value = minimum;
         }

         if (value > maximum)
         {
             value = maximum;
         }

         return value;
     };

        /// <summary>
        /// Null and empty strings come back unchanged, as do strings no longer than maxLength.
        /// Longer strings are cut with Substring.
        /// </summary>
        private static Func<string, int, string> checkLengthOfString = (value, maxLength) =>
        {
            return (!string.IsNullOrEmpty(value)) ? ((value.Length > maxLength) ? value.Substring(0, maxLength - 1) : value) : value;
        };

        /// <summary>
        /// A null assembly makes the main constructor use the executing assembly for the help file
        /// and the version information.
        /// </summary>
        protected MelmevoModule(ModuleSetup moduleSetup)
            : this(moduleSetup, null)
        {
        }

        protected MelmevoModule(ModuleSetup moduleSetup, Assembly assembly)
        {
            // The shared logger is set up only once per process. If a log file name is already
            // set, an earlier module has already initialised it.
            if (string.IsNullOrWhiteSpace(RLLogger.GetLogger().LogFileName))
            {
                RLLogger.GetLogger().AddProvider(new ExceptionSerialization());
                RLLogger.GetLogger().Initialize("VBOXSetup.log", true, 100, false);
                RLLogger.GetLogger().LogUnhandledExceptions();
            }

            // The help file path is the assembly location with its extension changed to .xml.
            // MindTouchFile is set only when that file exists.
            string helpFile = Path.ChangeExtension((assembly ?? Assembly.GetExecutingAssembly()).Location, ".xml");
            if (File.Exists(helpFile))
            {
                MindTouchFile = helpFile;
            }

            ModuleSetup = moduleSetup;
            OldIsChanged = false;
            IsCheckingForChanges = false;
            Permissions = moduleSetup.Permissions;
            // The supported function ids are copied into a new array, so later edits to the
            // setup's array do not reach this module.
            SupportedFunctions = new int[moduleSetup.SupportedFunctions.Length];
            for (int index = 0; index < moduleSetup.SupportedFunctions.Length; index++)
            {
                SupportedFunctions[index] = moduleSetup.SupportedFunctions[index];
            }

            Port = moduleSetup.Port;
            // Without a serial number, SerialNumber becomes -1 and UnitType and SubType are not
            // set here.
            if (!moduleSetup.UnitInfo.SerialNumber.HasValue)
            {
                SerialNumber = -1;
            }
            else
            {
                SerialNumber = moduleSetup.UnitInfo.SerialNumber.Value;
                // Nullable.Value throws if UnitType or SubType is null while a serial number is
                // present.
                UnitType = moduleSetup.UnitInfo.UnitType.Value;
                SubType = (byte)moduleSetup.UnitInfo.SubType.Value;
            }

            // The model is built from the setup's EEPROM bytes before any feature object below is
            // created.
            CreateModel(moduleSetup.Data);
            // Only the first module definition matching UnitType is used, because the loop breaks
            // after one pass. If several subtypes match, the last one sets the text. A subtype
            // whose description is the Default text falls back to the module name.
            foreach (ModuleDefinition moduleDefinition in Modules.List.Where(m => m.UnitType == UnitType))
            {
                string unitTypeText = BaseModulesResources.UnitType + " : " + moduleDefinition.MelmevoName;
                if (moduleDefinition.SubTypes != null)
                {
                    foreach (SubTypeDefinition subTypeDefinition in moduleDefinition.SubTypes.Where(s => s.Value == SubType))
                    {
                        unitTypeText = BaseModulesResources.UnitType + " : " + (string.Equals(BaseModulesResources.Default, subTypeDefinition.Description) ? moduleDefinition.MelmevoName : subTypeDefinition.Description);
                    }
                }

                Information.Add(unitTypeText);
                break;
            }

            if (assembly != null)
            {
                AssemblyInformation = new Melmevo.Core.Updater.AssemblyInfo(assembly);
            }
            else
            {
                AssemblyInformation = new Melmevo.Core.Updater.AssemblyInfo(Assembly.GetExecutingAssembly());
            }

            // Wildcard parts of the assembly version are read as 0 so that Version can parse them.
            // The build number is padded to three digits, so build 7 shows as b007.
            Version softwareVersion = new Version(AssemblyInformation.Version.Replace('*', '0'));
            Information.Add(string.Format("{0} : V{1}.{2} b{3}", BaseModulesResources.SoftwareVersion, softwareVersion.Major, softwareVersion.Minor, softwareVersion.Build.ToString("000")));
            Information.Add(string.Format("{0} : {1}", BaseModulesResources.SerialNumber, SerialNumber));

            // Units with CAN modules create either the API object or their CAN modules, and their
            // GPS engine is not stopped here. Other GPS units stop the engine, but only when
            // AllowsStoppingOfGpsEngine is true.
            if (this is ISupportsMelmevoCanModules supportsCanModules)
            {
                if (this is IVBoxApi vboxApi)
                {
                    vboxApi.Create();
                }
                else
                {
                    supportsCanModules.CanModules?.Create();
                }
            }
            else if (this is IGpsEngine && AllowsStoppingOfGpsEngine)
            {
                Port.StopGPS(true, true);
            }

            if (this is IMediaApi mediaApi)
            {
                mediaApi.Create();
            }

            // If a revision read fails, 0 is stored for that revision.
            if (this is MelmevoGpsModule gpsModule)
            {
                byte revision;
                gpsModule.FirmwareRevision = moduleSetup.Port.GetFirmwareRevision(out revision) ? revision : (byte)0;
                gpsModule.HardwareRevision = moduleSetup.Port.GetHardwareRevision(out revision) ? revision : (byte)0;
            }

            if (this is IDebugMode debugMode)
            {
                debugMode.ClearDebugMode();
            }

            // IGetRevisions supplies its own revision lines. Otherwise Version, when it is not
            // null, is added as one firmware line.
            if (this is IGetRevisions getRevisions)
            {
                foreach (string revisionText in getRevisions.GetRevisions())
                {
                    Information.Add(revisionText);
                }
            }
            else if (Version != null)
            {
                Information.Add(VersionAsString(Version));
            }

            if (this is IFrontPanel frontPanel)
            {
                Information.Add(frontPanel.GetFrontPanelHardwareRevision());
            }

            if (this is IBluetooth bluetooth)
            {
                Information.Add(bluetooth.GetBluetoothFirmware());
            }

            // Binds the callback to the engine's revision method, so other code can query the GPS
            // revision through the delegate.
            if (this is IGpsEngine gpsEngine)
            {
                GetGpsRevisionCallBack = gpsEngine.GetGpsRevision;
                gpsEngine.Gps.Create();
            }

            if (this is IKalmanFilter kalmanFilter)
            {
                kalmanFilter.KalmanFilter.Create();
            }

            if (this is IAdas hasAdas)
            {
                hasAdas.Adas.Create();
            }

            if (this is ILogging logging)
            {
                logging.LogOptions.Create();
            }

            if (this is IStandardChannels standardChannels)
            {
                standardChannels.StandardChannels.Create();
            }

            if (this is IInternalAnalogueToDigital analogueToDigital)
            {
                analogueToDigital.InternalAnalogueToDigital.Create();
            }

            if (this is IRealTimeClock realTimeClock)
            {
                realTimeClock.RealTimeClock.Create();
            }

            // Unit type 16 does not create OutputConfigure, even when it implements the interface.
            if (this is IOutputConfigure outputConfigure && UnitType != 16)
            {
                outputConfigure.OutputConfigure.Create();
            }

            if (this is IVBoxCanOutput canOutput)
            {
                canOutput.VBoxCan.Create();
            }

            if (this is ICanPassThrough passThrough)
            {
                passThrough.CanPassThrough.Create();
            }

            // CovarianceData can be null here, so it is checked before Create is called.
            if (this is ICovarianceData covarianceData && covarianceData.CovarianceData != null)
            {
                covarianceData.CovarianceData.Create();
            }
        }

        public static Func<double, double, double, double> CheckValueInRange
        {
            get { return checkValueInRange; }
        }

        public static Func<string, int, string> CheckLengthOfString
        {
            get { return checkLengthOfString; }
        }

        protected GetGpsRevisionCallBackDelegate GetGpsRevisionCallBack
        {
            get;
            set;
        }

        public bool EepromVersionError
        {
            get { return eepromVersionError; }
            protected set
            {
                eepromVersionError = value;
                RaisePropertyChanged(nameof(EepromVersionError));
            }
        }

        public SelectedCanDataBase CanDataBase
        {
            // Every read first clears any search on the stored database. When the vehicle database
            // source is CanSource.User, the in-use vehicle ECU database is returned instead of the
            // stored one.
            get
            {
                canDataBase?.ClearSearch.Execute(null);
                return this is Melmevo.VBox.Setup.IVehicleDataBase h && h.VehicleDataBase.Source == CanSource.User ? h.VehicleEcuDataBaseInUse : canDataBase;
            }

            set
            {
                canDataBase = value;
                RaisePropertyChanged(nameof(CanDataBase));
            }
        }

        public ICommand DeleteCanSettings
        {
            // Deleting CAN settings uses the same enable rule as rescanning,
            // CanExecuteReScanCanBus.
            get { return deleteCanSettings ?? (deleteCanSettings = new MelmevoCommand(ExecuteDeleteCanSettings, CanExecuteReScanCanBus)); }
        }

        /// <summary>
        /// This is used to store a list of information about the selected unit, to be displayed to 
        /// the user via a listbox.
        /// </summary>
        public ObservableCollection<string> Information
        {
            // Created empty on first access, so the constructor can add lines without setting it
            // first.
            get { return information ?? (information = new ObservableCollection<string>()); }

            protected set
            {
                information = value;
                RaisePropertyChanged("Information");
            }
        }

        public bool IsChanged
        {
            // Compares the current EEPROM image with OriginalEeprom, then checks the CAN module,
            // ADAS, robot and GPS flags in turn, stopping at the first change found. Throws if no
            // baseline copy exists yet.
            get
            {
                if (OriginalEeprom == null)
                {
                    throw new ArgumentNullException(nameof(OriginalEeprom), "OriginalEeprom is null, check CreateCopyOfOriginalEeprom() has been called");
                }

                // A call made while a check is already running returns the previous result instead
                // of computing again.
                if (IsCheckingForChanges)
                {
                    return OldIsChanged;
                }

                IsCheckingForChanges = true;

                var hasChanged = false;

                byte[] newEeprom = GetEepromDataAsByteList().ToArray();

                // Images of different lengths are reported as unchanged and are not compared byte
                // by byte.
                if (newEeprom.Length != OriginalEeprom.Length)
                {
                    IsCheckingForChanges = false;
                    return false;
                }

                for (int index = 0; index < newEeprom.Length; index++)
                {
                    if (newEeprom[index] != OriginalEeprom[index])
                    {
                        hasChanged = true;
                        break;
                    }
                }

                if (!hasChanged)
                {
                    // For IVBoxApi units, CanModules.IsModified is not consulted.
                    if (!(this is IVBoxApi))
                    {
                        if (this is ISupportsMelmevoCanModules supportConvertedCans)
                        {
                            hasChanged = supportConvertedCans.CanModules.IsModified;
                        }
                    }

                    if (!hasChanged)
                    {
                        if (this is IAdasV2 hasAdas)
                        {
                            hasChanged = hasAdas.Adas.HasChanged;
                        }
                    }
                }

                if (!hasChanged)
                {
                    if (this is IRobotSetup hasRobotSettings)
                    {
                        if (hasRobotSettings.HasChanged)
                        {
                            hasChanged = true;
                        }
                    }
                }

                if (!hasChanged)
                {
                    // GPS changes count only when the engine may be stopped: either the DGPS mode
                    // changed or the optimisation setting changed.
                    if (this is IGpsEngine gpsEngine && AllowsStoppingOfGpsEngine)
                    {
                        hasChanged = (gpsEngine.Gps.Dgps != null && gpsEngine.Gps.Dgps.ModeChanged) || gpsEngine.Gps.OptimistaionChanged;
                    }
                }

                // The result is stored so that a re-entrant read during the next check can return
                // it.
                OldIsChanged = hasChanged;
                IsCheckingForChanges = false;
                return hasChanged;
            }
        }

        public bool IsLoadingSettings { get; set; }

        public virtual bool? IsDualAntenna
        {
            // The base answer is null, meaning unknown. Derived modules may override it.
            get { return null; }
        }

        public bool? IsRtk
        {
            get
            {
                return isRtk;
            }

            protected internal set
            {
                isRtk = value;
            }
        }

        public bool IsScanningCanBus
        {
            get { return isScanningCanBus; }

            private set
            {
                isScanningCanBus = value;
                // Notifies on the UI thread, since ScanCanBus also runs on worker tasks started by
                // ExecuteReScanCanBus.
                RaisePropertyChangedOnUI("IsScanningCanBus");
            }
        }

        public ICommand LoadCanDataBase
        {
            get
            {
                return loadCanDataBase;
            }

            set
            {
                loadCanDataBase = value;
                RaisePropertyChanged("LoadCanDataBase");
            }
        }

        public ICommand LoadSettings
        {
            get
            {
                // Created on first use. Loading is enabled only when the module is idle and has no
                // EEPROM version error.
                return loadSettings ?? (loadSettings = new MelmevoCommand(ExecuteLoadSettings, CanExecuteLoadSettings));
            }
        }

        public SupportedPermissions.Permission Permissions { get; private set; }

        public ComPort Port { get; protected set; }

        public ICommand ReadEepromSettingsFromUnit
        {
            get
            {
                // Created on first use unless a command was assigned through the setter. It is
                // enabled when the module is idle and the port is open.
                return readEepromSettingsFromUnit ?? (readEepromSettingsFromUnit = new MelmevoCommand(ExecuteReadEepromSettingsFromUnit, CanExecuteReadEepromSettingsToUnit));
            }
            set
            {
                readEepromSettingsFromUnit = value;
            }
        }

        /// <summary>
        /// Rescans the CAN modules attached to the unit.
        /// </summary>
        public ICommand ReScanCanBus
        {
            get
            {
                // Created on first use. The command runs RescanCan on a worker task.
                return scanCanBus ?? (scanCanBus = new MelmevoCommand(ExecuteReScanCanBus, CanExecuteReScanCanBus));
            }
        }

        public ICommand SaveSettings
        {
            get
            {
                // Created on first use. Saving is enabled when the module is idle and has no
                // EEPROM version error.
                return saveSettings ?? (saveSettings = new MelmevoCommand(ExecuteSaveSettings, CanExecuteSaveSettings));
            }
        }

        public CanFullSignal SelectedCanDataBaseSignal
        {
            get { return selectedCanDataBaseSignal; }
            set
            {
                selectedCanDataBaseSignal = value;
                RaisePropertyChanged("SelectedCanDataBaseSignal");
            }
        }

        public virtual ICommand WriteEepromSettingsToUnit
        {
            get
            {
                // Created on first use unless a command was assigned first. Derived classes may
                // override the property itself.
                return writeEepromSettingsToUnit ?? (writeEepromSettingsToUnit = new MelmevoCommand(
                ExecuteWriteEepromSettingsToUnit, CanExecuteWriteEepromSettingsToUnit));
            }

            set
            {
                writeEepromSettingsToUnit = value;
            }
        }

        public bool WriteEepromSettingsToUnitSuccess
        {
            get { return writeEepromSettingsToUnitSuccess; }
            protected set
            {
                writeEepromSettingsToUnitSuccess = value;
                RaisePropertyChanged(nameof(WriteEepromSettingsToUnitSuccess));
            }
        }

        public string WriteToUnitToolTip
        {
            get
            {
                // An empty or null tooltip falls back to the default write text. This lets
                // CanExecuteWriteEepromSettingsToUnit clear it when nothing blocks writing.
                if (!string.IsNullOrEmpty(writeToUnitToolTip))
                {
                    return writeToUnitToolTip;
                }

                return BaseModulesResources.WriteToUnitToolTip;
            }

            protected set
            {
                writeToUnitToolTip = value;
                // No change notification is raised while IsCheckingCanExecute is true.
                if (!IsCheckingCanExecute)
                {
                    RaisePropertyChanged(nameof(WriteToUnitToolTip));
                }
            }
        }

        protected bool IsCheckingCanExecute { get; set; }

        protected ModuleSetup ModuleSetup { get; set; }

        protected internal bool PreventAutoUpdateOfSettingsToUnit { get; set; }

        protected bool SupportsRefFiles
        {
            get { return supportsRefFiles; }
            set { supportsRefFiles = value; }
        }

        /// <summary>
        /// Gets the supported functions as a List of ids.
        /// </summary>
        protected internal int[] SupportedFunctions { get; private set; }

        /// <summary>
        /// Re-entrancy guard for IsChanged, set for the duration of one check.
        /// </summary>
        private bool IsCheckingForChanges { get; set; }

        /// <summary>
        /// Last result of IsChanged, returned while a check is in progress.
        /// </summary>
        private bool OldIsChanged { get; set; }

        /// <summary>
        /// Baseline EEPROM image, set by CreateCopyOfOriginalEeprom, SetOriginalEeprom and
        /// OnUpdateSuccess. IsChanged compares against it, and UpdateUnitEeprom passes it to
        /// UploadEEPROM.
        /// </summary>
        private byte[] OriginalEeprom { get; set; }

        /// <summary>
        /// Builds the settings model from an EEPROM image. It is called by the constructor, by
        /// LoadStandAloneModuleSettings and by ScanCanBus after the CAN bytes are refreshed.
        /// </summary>
        protected abstract void CreateModel(byte[] data);

        public abstract void ReCreateModel(IEnumerable<byte> data);

        /// <summary>
        /// Serialises the current model into an EEPROM image. The image is used for change
        /// detection, for uploading, and as the new baseline after a successful write.
        /// </summary>
        public abstract List<byte> GetEepromDataAsByteList();

        /// <summary>
        /// Number of bytes that ExecuteReadEepromSettingsFromUnit downloads from address 0.
        /// </summary>
        protected abstract int GetEepromSize();

        /// <summary>
        /// By default ignores unlockRequired and forwards to the one-argument SetEepromSpecialCode.
        /// </summary>
        protected virtual void SetEepromSpecialCode(List<byte> data, bool unlockRequired) => this.SetEepromSpecialCode(data);

        public static void GetExternalModuleDisplayName(ModuleDefinition module, out string tabHeaderText, out string tabTitle)
        {
            // The listed external unit types map to shared resource titles, and for them the
            // header and the title are the same text. Types 15 and 17 share one title. Any other
            // type uses the module's own name as the header and its user-friendly name as the
            // title.
            switch (module.UnitType)
            {
                case 4:
                    tabHeaderText = BaseModulesResources.ADC02Modules;
                    tabTitle = tabHeaderText;
                    break;
                case 5:
                    tabHeaderText = BaseModulesResources.TC8Modules;
                    tabTitle = tabHeaderText;
                    break;
                case 15:
                case 17:
                    tabHeaderText = BaseModulesResources.ADC03Modules;
                    tabTitle = tabHeaderText;
                    break;
                case 19:
                    tabHeaderText = BaseModulesResources.FIM02Modules;
                    tabTitle = tabHeaderText;
                    break;
                case 23:
                    tabHeaderText = BaseModulesResources.ImuModules;
                    tabTitle = tabHeaderText;
                    break;
                case 32:
                    tabHeaderText = BaseModulesResources.FIM03Modules;
                    tabTitle = tabHeaderText;
                    break;
                case 35:
                    tabHeaderText = BaseModulesResources.CanInput;
                    tabTitle = tabHeaderText;
                    break;
                case 40:
                    tabHeaderText = BaseModulesResources.MiniInputModule;
                    tabTitle = tabHeaderText;
                    break;
                default:
                    tabHeaderText = module.MelmevoName;
                    tabTitle = module.UserFriendlyName;
                    break;
            }
        }

        public static AvailableChannel GetAvailableChannel(ObservableCollection<AvailableChannel> availableChannels, byte index)
        {
            // Decodes a stored channel index. Values below 32, and 255, select an internal channel
            // (serial number 0) with that Index. Values of 32 and above select the (index - 32)th
            // external channel in list order. For example, index 34 counts down 2, 1, 0 and
            // returns the third channel with a non-zero serial number. If nothing matches, the
            // first list entry is returned.
            AvailableChannel availableChannel = availableChannels[0] != null ? availableChannels[0] : null;
            if (availableChannels != null)
            {
                if (index < 32 || index == 255)
                {
                    foreach (AvailableChannel channel in availableChannels.Where(c => c.SerialNumber == 0 && c.Index == index))
                    {
                        availableChannel = channel;
                        break;
                    }
                }
                else
                {
                    index -= 32;
                    foreach (AvailableChannel channel in availableChannels.Where(c => c.SerialNumber != 0))
                    {
                        if (index == 0)
                        {
                            availableChannel = channel;
                            break;
                        }

                        index--;
                    }
                }
            }

            return availableChannel;
        }

        public static byte GetAvailableChannelIndex(CanModuleConfigurationDefinition[] canConfiguration, AvailableChannel channel)
        {
            // Internal channels encode as their own Index. External channels encode as 32 plus
            // their position in canConfiguration, matched on serial and channel number, so a match
            // at position 3 gives 35. No channel, or no match, gives 0xFF.
            byte returnValue = 0xFF;
            if (channel != null)
            {
                if (channel.SerialNumber == 0)
                {
                    returnValue = channel.Index;
                }
                else
                {
                    for (int index = 0; index < canConfiguration.Length; index++)
                    {
                        if (canConfiguration[index].SerialNumber == channel.SerialNumber && canConfiguration[index].ChannelNumber == channel.Index)
                        {
                            returnValue = (byte)(index + 32);
                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        public static string VersionAsString(Version version)
        {
            // Formats, for example, version 1.2.45 as the firmware label followed by V1.2 b45.
            // Unlike the software line, the build number is not padded.
            return $"{BaseModulesResources.FirmwareVersion} : V{version.Major}.{version.Minor} b{version.Build}";
        }

        public void AcceptChanges()
        {
            EndEdit();
        }

        public override byte[] GetOriginalEeprom()
        {
            return OriginalEeprom;
        }

        public override bool IsOriginalEepromNull
        {
            get
            {
                return OriginalEeprom == null;
            }
        }

        public virtual void OnAfterGpsColdStart()
        {
            // Only units with CAN modules act here. They quiet the port and stop GPS unless the
            // engine must keep running, fetch the engine type if it is still unknown, and rescan
            // the CAN bus.
            if (this is ISupportsMelmevoCanModules)
            {
                var alwaysRunningGpsEngine = this as IGpsEngineAlwaysRunning;
                if (alwaysRunningGpsEngine == null || !alwaysRunningGpsEngine.KeepGpsEngineRunning)
                {
                    Port.SetQuiet_StandardProtocol(true, false, true);
                    Port.StopGPS(true, true);
                }

                IGpsEngine gpsEngine = this as IGpsEngine;
                if (gpsEngine != null)
                {
                    if (gpsEngine.Gps.EngineType == GpsEngineType.Unknown)
                    {
                        gpsEngine.Gps.GetGpsEngineAndRevision();
                    }
                }

                ScanCanBus();
            }

            // Every call blocks its thread for three seconds, whatever the unit type.
            Thread.Sleep(3000);
        }

        public override void RestartSerialCommsOnExit(ComPort port, bool isAppClosing, bool restartLogging = true)
        {
            // Acts only when the port is open and the unit supports CAN modules. The CAN hub
            // filter is set only for non-API units.
            if (port.IsOpen && this is ISupportsMelmevoCanModules)
            {
                IsBusy = true;
                var vbox = this as IVBoxApi;
                var canHub = this as ICanHub;
                if (canHub != null && vbox == null)
                {
                    canHub.CanHub.SetFilter(true);
                }

                if (this is IGpsEngine && AllowsStoppingOfGpsEngine)
                {
                    var alwaysRunningGpsEngine = this as IGpsEngineAlwaysRunning;
                    if (alwaysRunningGpsEngine == null || !alwaysRunningGpsEngine.KeepGpsEngineRunning)
                    {
                        // Runs both the overridable hook and the shared engine restart. The flag
                        // passed to the shared restart is false when the application is closing.
                        RestartGpsEngine(true);
                        GpsEngine.RestartGpsEngine(Port, !isAppClosing);
                    }
                }

                if (restartLogging && this is ILogging)
                {
                    // Logging is closed only when restartLogging is true. The last flag passed is
                    // false when the application is closing.
                    Port.CloseLogFile(false, false, !isAppClosing);
                }

                if (this is IVBoxSerialOutput)
                {
                    Port.SetQuiet_StandardProtocol(false, false, false);
                }

                IsBusy = false;
            }
        }

        public override void SetOriginalEeprom(byte[] data)
        {
            // Stores its own copy, so later changes to the caller's array do not alter the
            // baseline.
            OriginalEeprom = new byte[data.Length];
            data.CopyTo(OriginalEeprom, 0);
        }

        public override void SetOriginalEeprom(int address, List<byte> data)
        {
            // Patches the baseline in place from the given address onward. OriginalEeprom must
            // already exist. The call throws if the data would run past the end; for example,
            // address 10 with 5 bytes needs a length of at least 15.
            if (address + data.Count > OriginalEeprom.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            foreach (var item in data)
            {
                OriginalEeprom[address++] = item;
            }
        }

        /// <summary>
        /// Empty hook for derived modules that configure the IMU Kalman filter.
        /// </summary>
        public virtual void SetupImuKalmanFilter(bool isImuInUse, bool fromRcf)
        {
        }

        /// <summary>
        /// Appends a String to a StringBuilder and adds a new line if the String already exists in the StringBuilder.
        /// </summary>
        /// <param name="message">The string being appended to.</param>
        /// <param name="messageToAppend">The string to append.</param>
        protected static void AppendString(StringBuilder message, string messageToAppend)
        {
            // Separates each appended entry with a line break, so the first entry has no leading
            // blank line.
            if (message.Length > 0)
            {
                message.AppendLine();
            }

            message.Append(messageToAppend);
        }

        protected bool CanExecuteLoadCanDataBase(object param)
        {
            // Also serves as the rule for loading a CAN database when a derived class creates that
            // command.
            return !IsBusy && !EepromVersionError;
        }

        protected virtual bool CanExecuteLoadSettings(object param)
        {
            return !IsBusy && !EepromVersionError;
        }

        protected bool CanExecuteReScanCanBus(object param)
        {
            // Rescanning needs an idle, CAN-capable unit on an open port, no EEPROM version error,
            // and no channel editing in progress.
            return !IsBusy && this is ISupportsMelmevoCanModules && Port.IsOpen && !EepromVersionError && !IsEditingChannels;
        }

        protected virtual bool CanExecuteReadEepromSettingsToUnit(object param)
        {
            return !IsBusy && Port.IsOpen;
        }

        protected virtual bool CanExecuteSaveSettings(object param)
        {
            return !IsBusy && !EepromVersionError;
        }

        /// <summary>
        /// Determines whether the settings can be written to the unit and updates the write to unit tool tip.
        /// </summary>
        /// <param name="param">Unused.</param>
        protected virtual bool CanExecuteWriteEepromSettingsToUnit(object param)
        {
            // A version mismatch blocks writing before the tooltip is rebuilt, so the previous
            // tooltip text is kept.
            if (EepromVersionError)
            {
                return false;
            }

            // Adds one tooltip line for each blocking reason; a busy unit on a closed port gives
            // two lines. When nothing blocks, the empty tooltip makes WriteToUnitToolTip show the
            // default text.
            var tip = new StringBuilder();
            if (IsBusy)
            {
                AppendString(tip, BaseModulesResources.UnitIsBusy);
            }

            if (!Port.IsOpen)
            {
                AppendString(tip, BaseModulesResources.PortClosed);
            }

            var isInTestMode = false;
            if (this is IOutputConfigure hasOutputConfigure && hasOutputConfigure.OutputConfigure != null && hasOutputConfigure.OutputConfigure.IsInTestMode)
            {
                isInTestMode = true;
                AppendString(tip, BaseModulesResources.InTestMode);
            }

            WriteToUnitToolTip = tip.ToString();
            return !IsBusy && Port.IsOpen && !isInTestMode;
        }

        protected void CreateCopyOfOriginalEeprom(byte[] data)
        {
            // Skipped while the module is being recreated, so a recreate keeps the earlier
            // baseline.
            if (!this.ModuleSetup.IsRecreatingModule)
            {
                OriginalEeprom = new byte[data.Length];
                data.CopyTo(OriginalEeprom, 0);
            }
        }

        protected virtual bool ExecuteDeleteCanSettings()
        {
            // Asks the user to confirm, and returns true only when Yes is chosen.
            return ShowMessageBoxAlwaysOnTop(BaseModulesResources.DeleteCanSettingsDescription,
                BaseModulesResources.Confirmation,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Opens the file to load.
        /// </summary>
        /// <param name="param">Unused, so pass null.</param>
        protected virtual void ExecuteLoadSettings(object param)
        {
            // Runs on a worker task because LoadStandAloneModuleSettings shows a dialog and must
            // not run on the UI thread. ReCreateModule is passed in as the channel-creation step.
            Task.Factory.StartNew(() => LoadStandAloneModuleSettings(ReCreateModule, false));
        }

        protected virtual void ExecuteReadEepromSettingsFromUnit(object param)
        {
            IsBusy = true;
            // The download blocks the calling thread, and IsBusy stays true for its whole length.
            Port.DownloadEEPROM(ProtocolTypes.Unlocked_protocol, 0, GetEepromSize());
            IsBusy = false;
        }

        protected void ExecuteLoadCanDataBase(object param)
        {
            IsBusy = true;
            // Subscribes before starting the load. The handler removes itself when the load
            // completes.
            Melmevo.FileRoutines.CanDataBase.LoadComplete += CanDataBase_LoadComplete;
            if (this.supportsRefFiles)
            {
                Melmevo.FileRoutines.Win.CanDataBase.Load(Melmevo.FileRoutines.CanDataBase.FileType.CanDbc, string.Empty, false);
            }
            else
            {
                Melmevo.FileRoutines.Win.CanDataBase.Load(Melmevo.FileRoutines.CanDataBase.FileType.Dbc, string.Empty, false);
            }

            IsBusy = false;
        }

        protected virtual void ExecuteSaveSettings(object param)
        {
            var rcf = new RcfFile();
            // The save result is reported through OnSettingsSaved(RcfFileEventArgs).
            rcf.Save(this, OnSettingsSaved);
        }

        protected internal virtual void OnSettingsSaved(RcfFileEventArgs args)
        {
            // Success and failure are shown as sliding messages. A cancelled save shows nothing,
            // and an unsupported file version gets its own text.
            if (args.Status == RcfFileStatus.Success)
            {
                Messenger.Default.Send(new InformationMessage($"{BaseModulesResources.ConfigurationFileSaved}{Environment.NewLine}{args.TheFile.FullName}", BaseModulesResources.Information), "SlidingInformationMessage");
            }
            else if (args.Status != RcfFileStatus.Cancelled)
            {
                switch (args.Status)
                {
                    case RcfFileStatus.FileVersionNotSupported:
                        Messenger.Default.Send(new InformationMessage($"{BaseModulesResources.ErrorSavingConfigurationFile}{Environment.NewLine}{BaseModulesResources.UnitDoesNotSupportRcfFiles}", BaseModulesResources.Information), "SlidingInformationMessage");
                        break;
                    default:
                        Messenger.Default.Send(new InformationMessage($"{BaseModulesResources.ErrorSavingConfigurationFile}{Environment.NewLine}{BaseModulesResources.PleaseTryAgain}", BaseModulesResources.Information), "SlidingInformationMessage");
                        break;
                }
            }
        }

        protected virtual void ExecuteWriteEepromSettingsToUnit(object param)
        {
            // Writing goes ahead when the settings changed, when param carries file details (a
            // string pair, or a name with a callback), or when an API unit needs an EEPROM reload.
            // Otherwise OnUpdateSuccess runs directly, reporting completion without writing.
            bool proceed = IsChanged || param is Tuple<string, string> || param is Tuple<string, Action<RcfFileEventArgs>> || (this is IVBoxApi && (this as Melmevo.VBox.Setup.IVBoxApi).ReloadEepromRequired);

            var supressActivateOnWriteToUnit = false;
            if (proceed)
            {
                // A logging channel load above 100 percent needs the user to press OK. The CAN bus
                // warning below is only a notice and never cancels the write.
                if (this is ILogging logging && logging.LogOptions?.LogChannelUsagePercent > 100)
                {
                    proceed = ShowMessageBoxAlwaysOnTop(BaseModulesResources.ProcessorLoadingExceeds100Percent, BaseModulesResources.Information, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel) == MessageBoxResult.OK;
                }

                if (this is ICanBusUsage canBus && canBus.CanBusUsage >= canBus.CanBusUsageMaximumPercentage)
                {
                    ShowMessageBoxAlwaysOnTop(string.Format(BaseModulesResources.CanBusExceedsRecommendedPercentage, canBus.CanBusUsageMaximumPercentage.ToString("0")) + Environment.NewLine + BaseModulesResources.CanBusMayBecomeUnstableAndSamplesMayBeLost + Environment.NewLine + BaseModulesResources.BusLoadCanBeReducedByIncreasingBaudRateOrDecreasingNumberOfOutputIds, BaseModulesResources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }

                if (proceed)
                {
                    // Changed robot settings are applied first. For API units, live preview is
                    // suspended here and not suspended again below. If the mode settings are
                    // incomplete, the user may cancel.
                    if (this is IRobotSetup enableRobotSettingsMethods && enableRobotSettingsMethods.HasChanged)
                    {
                        if (this is IVBoxApi asAponeVbox)
                        {
                            asAponeVbox.SuspendLivePreview();
                            supressActivateOnWriteToUnit = true;
                        }

                        if (!enableRobotSettingsMethods.UpdateModeSettings(false, false, false))
                        {
                            if (!enableRobotSettingsMethods.ContinueWhenSelectionIncomplete())
                            {
                                proceed = false;
                            }
                        }
                    }
                }

                if (proceed)
                {
                    IsWritingToUnit = true;
                    if (this is IVBoxApi asVbox)
                    {
                        if (!supressActivateOnWriteToUnit)
                        {
                            asVbox.SuspendLivePreview();
                        }
                    }
                    else
                    {
                        Messenger.Default.Send("general");
                    }

                    WriteEepromSettingsToUnitSuccess = false;
                    // There are three dispatch paths. A string pair writes on a task with the
                    // completion message, then announces Item2 and adds Item1 to the recent files.
                    // A true bool writes synchronously on the calling thread. Anything else writes
                    // on a task, passing param as the save callback tuple, or null.
                    if (param is Tuple<string, string>)
                    {
                        var result = param as Tuple<string, string>;
                        Task.Factory.StartNew(() => this.UpdateUnitEeprom(null, true)).ContinueWith(_ =>
                       {
                           Messenger.Default.Send(new InformationMessage($"{BaseModulesResources.ConfigurationFileLoaded}{Environment.NewLine}{result.Item2}", BaseModulesResources.Information), "SlidingInformationMessage");
                           Messenger.Default.Send(new UpdateRecentFileListMessage(result.Item1, true, RecentFileAction.Load));
                       });
                    }
                    else if (param is bool && (bool)param)
                    {
                        UpdateUnitEeprom(null, false);
                    }
                    else
                    {
                        Task.Factory.StartNew(() => UpdateUnitEeprom(param as Tuple<string, Action<RcfFileEventArgs>>));
                    }
                }
            }
            else
            {
                // With nothing to write, the success path still runs: the baseline is refreshed
                // and the completion notice is shown.
                this.OnUpdateSuccess();
            }
        }

        protected Version GetVersion(sbyte[] eepromVersionString)
        {
            return this.version ?? (this.version = eepromVersionString.GetMelmevoModuleFirmwareVersion());
        }

        /// <summary>
        /// Used to load an RSF file on a stand alone module.
        /// Must be called from a thread other than the UI thread, otherwise it will lock.
        /// </summary>
        /// <param name="createChannels">Method called to create the channels specific on a standalone module, for example ImuModule.</param>
        /// <param name="raiseAllPropertiesChangedRequired">If true, calls RaiseAllPropertiesChanged.</param>
        /// <param name="requiredSubType">The required sub type, defaults to 170. Only used to load RSF files.</param>
        /// <param name="filename">Name of the settings file to open (default=null, show a File-Open dialog box to browse for it).</param>
        /// <remarks>WARNING: Ensure that this is called from a thread other than the UI thread to avoid lockups.</remarks>
        protected void LoadStandAloneModuleSettings(Action createChannels, bool raiseAllPropertiesChangedRequired, byte requiredSubType = 170, string filename = null)
        {
            // With no file name, an open-file dialog is shown. Cancelling leaves filename null,
            // File.Exists then returns false, and nothing happens.
            if (string.IsNullOrWhiteSpace(filename))
            {
                var openFileDialog = new OpenFileDialog();
                StringBuilder filter = new StringBuilder();
                filter.Append(Resources.StandAloneModuleSettingsFilter);
                filter.Append('|');
                filter.Append(Resources.RsfFilter);
                filter.Append('|');
                filter.Append(Resources.RmsFilter);
                filter.Append('|');
                filter.Append(Resources.AllFilesFilter);
                openFileDialog.Filter = filter.ToString();
                if (openFileDialog.ShowDialog().Value)
                {
                    filename = openFileDialog.FileName;
                }
            }

            if (System.IO.File.Exists(filename))
            {
                IsBusy = true;
                byte[] newData = null;
                List<(MelmevoSettingsFiles.RsfExtraData, object)> extraDataInFile = null;
                var oldFileVersion = false;
                string errorMessage = string.Empty;
                bool success = false;
                // .rsf and .rms files use their own loaders. Any other extension tries the RSF
                // loader first, then the RMS loader, and reports an unrecognised format if both
                // fail.
                switch (Path.GetExtension(filename.ToLower()))
                {
                    case ".rsf":
                        success = MelmevoSettingsFiles.Load(filename, UnitType, requiredSubType, new Version(0, 0, 0), null, ref newData, ref extraDataInFile, out errorMessage, out oldFileVersion);
                        break;
                    case ".rms":
                        success = LoadRmsFile(filename, UnitType, null, ref newData, out errorMessage);
                        break;
                    default:
                        success = MelmevoSettingsFiles.Load(filename, UnitType, requiredSubType, new Version(0, 0, 0), null, ref newData, ref extraDataInFile, out errorMessage, out oldFileVersion);
                        if (!success)
                        {
                            success = LoadRmsFile(filename, UnitType, null, ref newData, out errorMessage);
                        }

                        if (!success)
                        {
                            errorMessage = Resources.FileFormatNotRecognised;
                        }

                        break;
                }

                // On failure the model is left untouched and the loader's error text is shown.
                if (!success)
                {
                    Messenger.Default.Send(new InformationMessage($"{Resources.ProblemOccurredLoadingFile}{Environment.NewLine}{errorMessage}", BaseModulesResources.Information), "SlidingInformationMessage");
                }
                else
                {
                    // The baseline is saved before CreateModel and restored after it, so the
                    // loaded settings count as changes against the unit's copy.
                    var eeprom = GetOriginalEeprom();
                    this.CreateModel(newData);
                    this.SetOriginalEeprom(eeprom);
                    if (createChannels != null)
                    {
                        createChannels();
                    }

                    if (raiseAllPropertiesChangedRequired)
                    {
                        RaiseAllPropertiesChanged();
                    }

                    // Only successful loads are added to the recent-file list.
                    Messenger.Default.Send(new UpdateRecentFileListMessage(filename, true, RecentFileAction.Load));
                }

                // IsBusy is cleared whether the load succeeded or failed.
                IsBusy = false;
            }
        }

        protected virtual void OnSettingsSaved(Tuple<bool, string> args)
        {
            // Only a successful save shows a message. A failed save shows nothing here.
            if (args.Item1)
            {
                var infoMessage = new InformationMessage(string.Format(BaseModulesResources.SavedFile, args.Item2), BaseModulesResources.Information);
                Messenger.Default.Send(infoMessage, "SlidingInformationMessage");
            }
        }

        /// <summary>
        /// When it has subscribers, OnUpdateSuccess raises it with the save details instead of
        /// showing its own completion message.
        /// </summary>
        public event EventHandler<SaveRcfFileEventArgs> OnEepromSettingsUpdated;

        protected virtual void OnUpdateSuccess(string message = "", Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // The written image becomes the new baseline, so the EEPROM comparison in IsChanged
            // finds no difference until further edits.
            OriginalEeprom = GetEepromDataAsByteList().ToArray();
            if (this is Melmevo.VBox.Setup.IInternalAnalogueToDigital hasInternalAnalogueToDigital)
            {
                foreach (InternalAnalogueToDigitalChannel channel in hasInternalAnalogueToDigital.InternalAnalogueToDigital.Channels)
                {
                    if (channel is ILiveData asLiveData)
                    {
                        // Live analogue channels record the written scale and offset as their old
                        // values.
                        asLiveData.UpdateOldScaleOffset(channel.Scale, channel.Offset);
                    }
                }
            }

            if (this is Melmevo.VBox.Setup.IAdasV2 hasAdasV2)
            {
                hasAdasV2.Adas.UpdateSettingsOnWriteSuccess(hasAdasV2.GetAdasEeprom());
            }

            if (!string.Equals(message, DoNotShowMessageOnSuccess))
            {
                message = string.IsNullOrEmpty(message) ? BaseModulesResources.UnitUpdateComplete : BaseModulesResources.UnitUpdateComplete + Environment.NewLine + message;
            }

            var showPowerCycleUnitMessage = false;
            // Only the first module definition for this unit type is checked. If bit value 128 is
            // set in its ModuleFunctions, the power-cycle notice is added; a value of 0x81, for
            // example, has that bit.
            foreach (ModuleDefinition module in Modules.List.Where(m => m.UnitType == UnitType))
            {
                if (((int)module.ModuleFunctions & 128) == 128)
                {
                    message += Environment.NewLine + BaseModulesResources.PowerCycleUnit;
                    showPowerCycleUnitMessage = true;
                }

                break;
            }

            // Without subscribers, a CAN configuration change can also add the power-cycle notice
            // if it was not already added, and the message is then shown. With subscribers,
            // nothing is shown here, and the event fires only when onRcfSaveComplete is given.
            if (OnEepromSettingsUpdated == null)
            {
                if (!showPowerCycleUnitMessage)
                {
                    if (this is IVBoxCanOutput hasVBoxCanOutput)
                    {
                        if (hasVBoxCanOutput.VBoxCan.CanConfigurationChanged)
                        {
                            message += Environment.NewLine + BaseModulesResources.PowerCycleUnit;
                        }
                    }
                }

                if (!string.Equals(message, DoNotShowMessageOnSuccess))
                {
                    // API units whose Kalman filter was initialised before the write but is not
                    // initialised now get a dedicated notice instead of the generic one.
                    if (checkKalmanFilterInitialised && this is IVBoxApi asAponeVBox && !asAponeVBox.IsImuKalmanFilterInitialised())
                    {
                        asAponeVBox.InformUserKalmanFilterHasBeenReset(message);
                    }
                    else
                    {
                        InformationMessage infoMessage = new InformationMessage(message, BaseModulesResources.Information);
                        Messenger.Default.Send(infoMessage, "SlidingInformationMessage");
                    }
                }
            }
            else
            {
                if (onRcfSaveComplete != null)
                {
                    OnEepromSettingsUpdated?.Invoke(this, new SaveRcfFileEventArgs(onRcfSaveComplete.Item1, onRcfSaveComplete.Item2));
                }
            }

            WriteEepromSettingsToUnitSuccess = true;
        }

        protected virtual void ReCreateModule()
        {
            // Hands the current model's EEPROM image to ModuleSetup to rebuild the module.
            this.ModuleSetup.RecreateModule(this.GetEepromDataAsByteList().ToArray());
        }

        /// <summary>
        /// Empty hook, called just before the shared GPS engine restart.
        /// </summary>
        protected virtual void RestartGpsEngine(bool showError)
        {
        }
        /// <summary>
        /// API units rescan through the standard protocol and then refresh their module list,
        /// instead of rebuilding from EEPROM bytes.
        /// </summary>
        private void VBoxApiScanCanBus(IVBoxApi vboxApi)
        {
            this.Port.ReScanCan_StandardProtocol();
            vboxApi.RefreshAvailableApiModules();
        }

        protected internal void ScanCanBus(bool makeQuiet = true, bool shouldReQueryLogAndTelemetry2ab = false)
        {
            IsScanningCanBus = true;
            if (this is IVBoxApi asVBoxApi)
            {
                VBoxApiScanCanBus(asVBoxApi);
            }
            else
            {
                if (this is ISupportsMelmevoCanModules supportsMelmevoCan)
                {
                    Port.ReScanCan_StandardProtocol();
                    // Fetches the module's EEPROM buffer and the addresses of the baud rate,
                    // channel and message blocks. The outputs named as counts are used as the byte
                    // lengths of those blocks.
                    supportsMelmevoCan.GetCanModuleEepromInformation(out byte[] eeprom, out int vehicleSerialBaudRateAddress, out int canChannelCountAddress, out int canChannelInformationAddress, out int canMessageCountAddress, out int canMessageInformationAddress);
                    List<byte> baudRate = Port.DownloadFromUnit_StandardProtocol(vehicleSerialBaudRateAddress, 1);
                    // When requested, reads four bytes at 70, four at 78 and eight at 187 from the
                    // unit into the buffer.
                    if (shouldReQueryLogAndTelemetry2ab)
                    {
                        List<byte> logOutputIds = Port.DownloadFromUnit_StandardProtocol(70, 4);
                        List<byte> telemetry2OutputIds = Port.DownloadFromUnit_StandardProtocol(78, 4);
                        List<byte> closeCanBusAndLoggingOverSerial = Port.DownloadFromUnit_StandardProtocol(187, 8);
                        for (int index = 0; index < 4; index++)
                        {
                            eeprom[index + 70] = logOutputIds[index];
                            eeprom[index + 78] = telemetry2OutputIds[index];
                        }

                        for (int index = 0; index < 8; index++)
                        {
                            eeprom[index + 187] = closeCanBusAndLoggingOverSerial[index];
                        }
                    }

                    // Each block is copied only if the unit returned exactly the requested byte
                    // count. The model is rebuilt only after both the message and the channel
                    // blocks arrive in full; a short read leaves the model as it was.
                    if (baudRate.Count == 1)
                    {
                        eeprom[vehicleSerialBaudRateAddress] = baudRate[0];

                        var messages = Port.DownloadFromUnit_StandardProtocol(canMessageInformationAddress, canMessageCountAddress);
                        if (messages.Count == canMessageCountAddress)
                        {
                            for (int index = 0; index < canMessageCountAddress; index++)
                            {
                                eeprom[index + canMessageInformationAddress] = messages[index];
                            }

                            var channels = Port.DownloadFromUnit_StandardProtocol(canChannelInformationAddress, canChannelCountAddress);
                            if (channels.Count == canChannelCountAddress)
                            {
                                for (int index = 0; index < canChannelCountAddress; index++)
                                {
                                    eeprom[index + canChannelInformationAddress] = channels[index];
                                }

                                CreateModel(eeprom);
                            }
                        }
                    }

                    // The CAN module objects are rebuilt in this branch even when a download fell
                    // short.
                    supportsMelmevoCan.DestroyCanModules();
                    supportsMelmevoCan.CanModules = supportsMelmevoCan.CreateCanModules();
                    RaisePropertyChanged("CanModules");

                    // Units with the first ADAS interface get a new Adas object. IAdasV2 units
                    // keep theirs.
                    if (this is IAdas hasAdasSettings)
                    {
                        if (!(this is IAdasV2))
                        {
                            Adas adas = hasAdasSettings.CreateAdas();
                            hasAdasSettings.Adas = adas;
                        }
                    }
                }
            }

            IsScanningCanBus = false;
        }

        /// <summary>
        /// Reloads the settings from the unit.
        /// </summary>
        /// <param name="baudRate">
        /// The baud rate currently being used.
        /// If null it will use the port baud rate.
        /// </param>
        protected internal bool ReloadEeprom(SerialBaudRate? baudRate = null)
        {
            // Uses the port's current baud rate when none is given. Non-API GPS units also stop
            // GPS, and both steps must succeed before ReloadEepromRequired is cleared.
            bool success = Port.ReloadEEPROM_StandardProtocol(baudRate ?? Port.BaudRate);
            if (this is IGpsEngine && !(this is IVBoxApi))
            {
                success &= Port.StopGPS(true, true);
            }

            if (success)
            {
                this.ReloadEepromRequired = false;
            }

            return success;
        }
        public virtual void WriteCanInformationToEeprom(ISupportsMelmevoCanModules melmevoModules, bool unlockRequired)
        {
            // Uploads only the CAN-related blocks from the module's EEPROM buffer, each in its own
            // upload: four log bytes, four telemetry bytes, the baud rate byte, the channel block
            // and the message block. API units return at once. The cast to ILogging requires this
            // module to implement that interface.
            if (this is IVBoxApi)
            {
                return;
            }

            melmevoModules.GetCanModuleEepromInformation(out byte[] eeprom, out int vehicleSerialBaudRateAddress, out int canChannelCountAddress, out int canChannelInformationAddress, out int canMessageCountAddress, out int canMessageInformationAddress);
            ((ILogging)this).GetCanLogTelemAddresses(out uint logAddress, out uint telemAddress);
            byte[] logOutputArray = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                logOutputArray[i] = eeprom[i + logAddress];
            }

            Port.UploadToUnit_StandardProtocol((int)logAddress, logOutputArray.ToList(), unlockRequired);

            for (int i = 0; i < 4; i++)
            {
                logOutputArray[i] = eeprom[i + telemAddress];
            }

            Port.UploadToUnit_StandardProtocol((int)telemAddress, logOutputArray.ToList(), unlockRequired);
            byte[] baudRateArray = new byte[1];
            baudRateArray[0] = eeprom[vehicleSerialBaudRateAddress];
            Port.UploadToUnit_StandardProtocol(vehicleSerialBaudRateAddress, baudRateArray.ToList(), unlockRequired);
            byte[] config = new byte[canChannelCountAddress];
            for (int i = 0; i < canChannelCountAddress; i++)
            {
                config[i] = eeprom[i + canChannelInformationAddress];
            }

            Port.UploadToUnit_StandardProtocol(canChannelInformationAddress, config.ToList(), unlockRequired);
            byte[] logIdsArray = new byte[canMessageCountAddress];
            for (int i = 0; i < canMessageCountAddress; i++)
            {
                logIdsArray[i] = eeprom[i + canMessageInformationAddress];
            }

            Port.UploadToUnit_StandardProtocol(canMessageInformationAddress, logIdsArray.ToList(), unlockRequired);
        }

        protected internal void UpdateNewCanInformation(bool unlockRequired)
        {
            // Writes the CAN data only when the CAN modules report a modification, then pushes
            // each detected module's channel settings.
            if (this is ISupportsMelmevoCanModules melmevoModules && melmevoModules.CanModules.IsModified)
            {
                WriteCanInformationToEeprom(melmevoModules, unlockRequired);
                this.UpdateCanModules();
            }
        }
        protected internal virtual void ExecuteReScanCanBus(object param)
        {
            // Runs on a worker task, since RescanCan can block while waiting for the user's
            // answer.
            Task.Factory.StartNew(() =>
            {
                RescanCan();
            });
        }

        protected internal void RescanCan()
        {
            var needsToRequeryLogAndTelemetry = false;
            // For non-API units with unsaved changes, the question is sent through the messenger,
            // and the thread waits on the AutoResetEvent until the callback fires. No cancels the
            // rescan; Yes rescans and reads the log and telemetry bytes again.
            if (!(this is IVBoxApi) && IsChanged)
            {
                var resetEvent = new AutoResetEvent(false);
                var message = new MessageBoxMessage(res =>
                {
                    if (res == MessageBoxResult.Yes)
                    {
                        needsToRequeryLogAndTelemetry = true;
                    }

                    resetEvent.Set();
                })
                {
                    Buttons = MessageBoxButton.YesNo,
                    DefaultResult = MessageBoxResult.Yes,
                    Title = BaseModulesResources.Confirmation,
                    Text = BaseModulesResources.ModuleSettingsChangedDoYouWantToRescan,
                    CloseButtonVisibility = Visibility.Collapsed
                };

                Messenger.Default.Send(message, "SlidingMessageBoxMessage");
                resetEvent.WaitOne();
                if (!needsToRequeryLogAndTelemetry)
                {
                    return;
                }
            }

            ScanCanBus(true, needsToRequeryLogAndTelemetry);
        }

        internal void UpdateCanModules()
        {
            // First counts the channels of detected modules for the progress figure. Then it
            // writes each module's data and, for non-API units, writes every channel one by one,
            // stopping the channel writes at the first failure.
            int totalChannels = 0;
            int channelsWritten = 0;
            int oldPercent = 0;
            double percent = 0d;
            long timeStamp = DateTime.Now.Ticks;
            Port.ProgressText = BaseModulesResources.UpdatingExternalModules;
            IVBoxApi vboxApi = this as IVBoxApi;
            foreach (CanBaseModule module in ((ISupportsMelmevoCanModules)this).CanModules.Modules.Where(m => m.ModuleStatus == ModuleStatus.Detected))
            {
                totalChannels += module.Channels.Count;
            }

            bool success = true;
            foreach (CanBaseModule module in ((ISupportsMelmevoCanModules)this).CanModules.Modules.Where(m => m.ModuleStatus == ModuleStatus.Detected))
            {
                module.GetWriteDataToModule().Invoke();
                if (vboxApi == null)
                {
                    for (int i = 0; i < module.Channels.Count; i++)
                    {
                        if (!success)
                        {
                            break;
                        }

                        int channelIndex = i;
                        // The logged flag is copied into bit value 128 of the channel Status on
                        // the UI thread before that channel is written.
                        UiDispatcher.Invoke(() =>
                        {
                            if (module.Channels[channelIndex].IsBeingLogged)
                            {
                                module.Channels[channelIndex].Status |= 128;
                            }
                            else
                            {
                                module.Channels[channelIndex].Status &= ~128;
                            }
                        });

                        if (!CanModule.ReadWriteChannel(Port, (CanModule)module, WriteChannelConfig, i, ChannelConfigBits))
                        {
                            success = false;
                            break;
                        }

                        channelsWritten++;
                        // Progress is the share of channels written, computed as 100 minus
                        // remaining/total times 100. For example, 3 of 12 written gives 100 -
                        // 9/12*100 = 25.
                        percent = 100d - (double)(totalChannels - channelsWritten) / totalChannels * 100d;
                        UpdateProgress(ref oldPercent, percent, ref timeStamp);
                    }
                }
            }

            // Progress text and percentage are reset when the loop ends, including after a failed
            // channel write.
            Port.ProgressText = string.Empty;
            Port.PercentComplete = 0d;
        }

        private void CanDataBase_LoadComplete(object sender, Melmevo.FileRoutines.CanDataBase.LoadCompleteEventArgs e)
        {
            // Removes the handler from the static event first, so it does not run again on a later
            // load.
            Melmevo.FileRoutines.CanDataBase.LoadComplete -= CanDataBase_LoadComplete;
            this.CanDataBase = new SelectedCanDataBase(e.TheFile, e.CanSignals);
        }

        private void DeleteModuleLogSerialSettings(bool fromRcf)
        {
            // Acts only for SpeedSensorModule instances that support CAN modules.
            ISupportsMelmevoCanModules canModules = this as ISupportsMelmevoCanModules;
            var startingChannel = this as SpeedSensorModule;
            // Clears the serial and logging flags on every CAN channel. Output analogue, frequency
            // and level settings that used one of these channels are pointed at the channel with
            // Index 4; pass-through selections are pointed at Index 0. The CAN data is then
            // written.
            if (startingChannel != null && canModules != null)
            {
                AvailableChannel MileCountAvailableChannel = startingChannel.AvailableChannels.FirstOrDefault(c => c.Index == 4);
                AvailableChannel PositionLampAvailableChannel = startingChannel.AvailableChannels.FirstOrDefault(c => c.Index == 0);
                IsBusy = true;
                var sentOverComs = Port.IsReceivingComms;
                // Comms are quieted during the change only if the port was receiving, and are
                // restored afterwards.
                if (sentOverComs)
                {
                    Port.SetQuiet_StandardProtocol(true);
                }

                var outputConfigure = this as IOutputConfigure;
                var passThrough = this as ICanPassThrough;
                foreach (CanBaseModule module in canModules.CanModules.Modules)
                {
                    foreach (CanModuleChannel channel in module.Channels)
                    {
                        channel.IsBeingSentOverSerial = false;

                        if (outputConfigure != null)
                        {
                            foreach (OutputConfigureAnalogueSettings analogue in outputConfigure.OutputConfigure.AnalogueSettings)
                            {
                                if (analogue.Channel?.Channel == channel)
                                {
                                    analogue.Channel = MileCountAvailableChannel;
                                }
                            }

                            foreach (OutputConfigureFrequencySettings frequency in outputConfigure.OutputConfigure.FrequencySettings)
                            {
                                if (frequency.Channel?.Channel == channel)
                                {
                                    frequency.Channel = MileCountAvailableChannel;
                                }
                            }

                            if (outputConfigure.OutputConfigure.LevelSettings != null)
                            {
                                foreach (OutputConfigureLevelSettings level in outputConfigure.OutputConfigure.LevelSettings)
                                {
                                    if (level.Channel?.Channel == channel)
                                    {
                                        level.Channel = MileCountAvailableChannel;
                                    }
                                }
                            }
                        }

                        if (passThrough != null)
                        {
                            foreach (CanPassThroughChannel passThroughChannel in passThrough.CanPassThrough.Channels)
                            {
                                if (passThroughChannel?.Channel0?.Channel == channel)
                                {
                                    passThroughChannel.Channel0 = PositionLampAvailableChannel;
                                }

                                if (passThroughChannel?.Channel1?.Channel == channel)
                                {
                                    passThroughChannel.Channel1 = PositionLampAvailableChannel;
                                }
                            }
                        }

                        channel.IsBeingLogged = false;
                    }
                }

                UpdateNewCanInformation(true);
                // A fresh scan follows unless the deletion came from an RCF load.
                if (!fromRcf)
                {
                    ScanCanBus();
                }

                if (sentOverComs)
                {
                    Port.SetQuiet_StandardProtocol(false);
                }

                IsBusy = false;
            }
        }

        private void ExecuteDeleteCanSettings(object param)
        {
            // A true bool deletes at once on the calling thread without asking. Otherwise the user
            // must confirm, and the deletion runs on a task.
            if (param is bool && (bool)param)
            {
                DeleteModuleLogSerialSettings(true);
            }
            else
            {
                if (ExecuteDeleteCanSettings())
                {
                    Task.Factory.StartNew(() => DeleteModuleLogSerialSettings(false));
                }
            }
        }

        /// <summary>
        /// Reads the .RMS file to check matches loaded unit.
        /// </summary>
        /// <param name="fileName">The .rms file to open.</param>
        /// <param name="unitType">The unit type of the unit attached.</param>
        /// <param name="serialNumber">The serial number of the unit that is attached, if null ignore this paramter.</param>
        /// <param name="newData">Returns the setting in the .rms file.</param>
        /// <param name="errorMessage">An error message string.</param>
        /// <returns>True if success, false otherwise.</returns>
        private bool LoadRmsFile(string fileName, short unitType, int? serialNumber, ref byte[] newData, out string errorMessage)
        {
            var success = false;
            errorMessage = string.Empty;
            var unknownEepromFile = File.ReadAllBytes(fileName);
            List<byte> lineBytes = new List<byte>();
            int index = 0;
            // Splits the file into lines at LF bytes. Each complete line is split on " - " and
            // needs at least three parts. The second part, after dropping its first character, is
            // read as the unit type in hex. The serial number is the third part, or the fourth
            // when there are four or more parts. A line that fails to parse is skipped.
            foreach (var eachByte in unknownEepromFile)
            {
                if (eachByte != 0x0A)
                {
                    lineBytes.Add(eachByte);
                    index++;
                }
                else
                {
                    var settingString = Encoding.ASCII.GetString(lineBytes.ToArray()).Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
                    if (settingString.Length >= 3)
                    {
                        try
                        {
                            var fileUnitType = short.Parse(settingString[1].Remove(0, 1), System.Globalization.NumberStyles.HexNumber);
                            if (unitType == fileUnitType)
                            {
                                var sn = settingString.Length == 3 ? int.Parse(settingString[2]) : int.Parse(settingString[3]);
                                // A serial number of 0 in the file, or no requested serial,
                                // matches any unit.
                                if (!serialNumber.HasValue || sn == 0 || serialNumber.Value == sn)
                                {
                                    // The rest of the file from offset index becomes newData, and
                                    // the scan stops.
                                    index++;
                                    newData = new byte[unknownEepromFile.Length - index];
                                    for (int i = index; i < unknownEepromFile.Length; i++)
                                    {
                                        newData[i - index] = unknownEepromFile[i];
                                    }

                                    success = true;
                                    break;
                                }
                                else
                                {
                                    errorMessage = $"{Resources.RsfFileForIncorrectUnit}{Environment.NewLine}{Environment.NewLine}{Resources.RsfFileFor} {Resources.SerialNumber}: {serialNumber}{Environment.NewLine}{Resources.UnitConnectedIs} {Resources.SerialNumber}: {serialNumber}";
                                }
                            }
                            else
                            {
                                // For a different unit type, the message names the file's unit and
                                // the connected unit using their user-friendly names from
                                // Modules.List.
                                foreach (var currentUnit in Modules.List.Where(m => m.UnitType == unitType))
                                {
                                    foreach (var requiredUnit in Modules.List.Where(m => m.UnitType == fileUnitType))
                                    {
                                        errorMessage = $"{Resources.RsfFileForIncorrectUnit}{Environment.NewLine}{Environment.NewLine}{Resources.RsfFileFor} {requiredUnit.UserFriendlyName}{Environment.NewLine}{Resources.UnitConnectedIs} {currentUnit.UserFriendlyName}";
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return success;
        }
        private void UpdateProgress(ref int oldPercent, double percent, ref long TimeStamp)
        {
            // Publishes progress only when the rounded value rises and it either jumps by more
            // than 10 points or two seconds have passed since the last publish. From 20, a value
            // of 25 waits for the timer, while 31 is published at once.
            if ((Math.Round(percent) > oldPercent))
            {
                if ((percent - oldPercent > 10) || TimeSpan.FromTicks(DateTime.Now.Ticks - TimeStamp) > TimeSpan.FromSeconds(2))
                {
                    TimeStamp = DateTime.Now.Ticks;
                    oldPercent = (int)(Math.Round(percent));
                    Port.PercentComplete = percent;
                }
            }
        }

        /// <summary>
        /// Returns true only when the upload succeeded and, if a reload was requested, the reload
        /// succeeded too. The steps run in a fixed order: prepare feature data, stop GPS where
        /// allowed, unlock, write ADAS, write CAN, upload against the baseline, lock, reload,
        /// reinitialise CAN, rescan, restart logging and GPS, then report.
        /// </summary>
        protected internal bool UpdateUnitEeprom(Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete, bool showMessageOnComplete = true, bool callReloadEepromOnSuccess = true)
        {
            Thread.Sleep(250);
            IsBusy = true;
            IsWritingToUnit = true;
            ISupportsMelmevoCanModules canModules = this as ISupportsMelmevoCanModules;
            // Only units without CAN modules are quieted here. At the end the port is released
            // again only for serial-output units that have no CAN modules and no ADAS.
            if (canModules == null)
            {
                Port.SetQuiet_StandardProtocol(true);
            }

            IVBoxApi vbox = this as IVBoxApi;
            // The Kalman filter state is captured before writing, so OnUpdateSuccess can tell
            // whether the write reset it.
            bool isKalmanFilterInitialised = vbox != null ? vbox.IsImuKalmanFilterInitialised() : false;
            ILogging logging = this as ILogging;
            if (logging != null)
            {
                logging.GetAdvancedLoggingDataForEeprom();
                if (canModules == null)
                {
                    Port.CloseLogFile(true, false, true);
                }
            }

            IOutputConfigure outputConfigure = this as IOutputConfigure;
            if (outputConfigure != null && outputConfigure.OutputConfigure != null)
            {
                outputConfigure.ApplyOutputConfigureChanges();
                outputConfigure.StartStopTestMode(false, false);
            }

            ICanPassThrough passThrough = this as ICanPassThrough;
            if (passThrough != null)
            {
                passThrough.GetCanPassThroughDataForEeprom();
            }

            IAdasV2 ADAS = this as IAdasV2;
            IGpsEngine gpsEngine = this as IGpsEngine;
            bool keepGpsEngineRunning = this is IGpsEngineAlwaysRunning ? ((IGpsEngineAlwaysRunning)this).KeepGpsEngineRunning : false;
            if (gpsEngine != null && AllowsStoppingOfGpsEngine)
            {
                // GPS stops before the change check unless the unit has CAN modules without ADAS,
                // or must keep the engine running. With ADAS, a second stop call follows the
                // check.
                if ((canModules == null || ADAS != null) && !keepGpsEngineRunning)
                {
                    Port.StopGPS(true);
                }

                gpsEngine.Gps.CheckForChanges();
                if (ADAS != null && !keepGpsEngineRunning)
                {
                    Port.StopGPS(false, true);
                }
            }

            // unlock is true when Unlock_StandardProtocol returned false. The same flag is passed
            // to every later upload.
            bool unlock = Port.Unlock_StandardProtocol(false) == false;
            bool success = true;
            List<byte> origEeprom = OriginalEeprom.ToList();
            if (ADAS != null)
            {
                // An ADAS failure skips the main EEPROM upload, but the lock, rescan and restart
                // steps still run.
                if (!ADAS.WriteSettingsToUnit(unlock, origEeprom))
                {
                    success = false;
                    RLLogger.GetLogger().LogMessage("Error occurred writing ADAS settings.");
                }
            }

            List<byte> newEeprom = this.GetEepromDataAsByteList();
            this.SetEepromSpecialCode(newEeprom, unlock);
            // canModules becomes null when there is no CAN module list, so the later steps treat
            // the unit as having no CAN modules.
            if (canModules != null && canModules.CanModules != null && canModules.CanModules.Modules != null)
            {
                UpdateNewCanInformation(unlock);
            }
            else
            {
                canModules = null;
            }

            if (success && !Port.UploadEEPROM(ProtocolTypes.Unlocked_protocol, 0, newEeprom, origEeprom, unlock))
            {
                success = false;
                RLLogger.GetLogger().LogMessage("Error occurred Uploading EEPROM.");
            }

            // The port is locked again whether or not the upload succeeded.
            Port.Lock_StandardProtocol();
            bool reloadedAfterWrite = false;
            if (success && callReloadEepromOnSuccess)
            {
                // Units that changed baud rate reload at the new rate. ReloadEepromRequired is
                // cleared once a reload has been attempted.
                if (this is ISupportsMultipleBaudRates hasAlteredBaudRate)
                {
                    reloadedAfterWrite = Port.ReloadEEPROM_StandardProtocol(hasAlteredBaudRate.NewBaudRate);
                }
                else
                {
                    reloadedAfterWrite = ReloadEeprom();
                }

                if (!reloadedAfterWrite)
                {
                    RLLogger.GetLogger().LogMessage("Error occurred on Reload EEPROM.");
                }

                this.ReloadEepromRequired = false;
            }

            if (this is ICanPorts hasCanPorts && hasCanPorts.CanPorts != null)
            {
                // Requires a port of type CanPortType.Can, since First throws when none exists.
                // The CAN bus is reinitialised only when its baud rate changed.
                ICanPortSettings canPort = hasCanPorts.CanPorts.First(c => c.PortType == CanPortType.Can);
                if (canPort.BaudRateChanged)
                {
                    Port.ReinitialiseCAN_StandardProtocol();
                    canPort.ClearBaudRateChanged();
                }
            }
            else if (this is IVBoxCanOutput && ((IVBoxCanOutput)this).VBoxCan != null && ((IVBoxCanOutput)this).VBoxCan.BaudRateChanged)
            {
                Port.ReinitialiseCAN_StandardProtocol();
                ((IVBoxCanOutput)this).VBoxCan.ClearBaudRateChanged();
            }

            // After CAN or ADAS writes the module list is refreshed: API units refresh their
            // modules, and other units rescan without quieting the port.
            if (canModules != null || ADAS != null)
            {
                if (vbox != null)
                {
                    vbox.RefreshAvailableApiModules();
                }
                else
                {
                    ScanCanBus(false);
                }
            }

            if (logging != null && canModules == null && !keepGpsEngineRunning)
            {
                Port.CloseLogFile(false, false, true);
            }

            if (gpsEngine != null && (ADAS != null || (AllowsStoppingOfGpsEngine && canModules == null)))
            {
                if (!keepGpsEngineRunning)
                {
                    RestartGpsEngine(true);
                    GpsEngine.RestartGpsEngine(Port, true);
                }
            }

            if ((this is IVBoxSerialOutput && canModules == null && ADAS == null))
            {
                Port.SetQuiet_StandardProtocol(false);
            }

            // On success, OnUpdateSuccess resets the baseline. On failure, a warning box is sent
            // and the baseline stays, so IsChanged still reports the edits.
            if (success && (reloadedAfterWrite || !callReloadEepromOnSuccess))
            {
                if (vbox != null && callReloadEepromOnSuccess)
                {
                    vbox.ReloadEepromRequired = false;
                }

                OnUpdateSuccess(showMessageOnComplete ? string.Empty : DoNotShowMessageOnSuccess, onRcfSaveComplete, isKalmanFilterInitialised);
            }
            else
            {
                var message = new MessageBoxMessage(null)
                {
                    Buttons = MessageBoxButton.OK,
                    Title = BaseModulesResources.Warning,
                    Text = BaseModulesResources.ErrorWritingToUnitTryAgain,
                    CloseButtonVisibility = Visibility.Collapsed
                };

                Messenger.Default.Send(message, "SlidingMessageBoxMessage");
            }

            IsWritingToUnit = false;
            if (vbox != null)
            {
                vbox.ResumeLivePreview();
            }

            // IsBusy is cleared only when showMessageOnComplete is true. Callers passing false
            // leave it set.
            if (showMessageOnComplete)
            {
                IsBusy = false;
            }

            return success && (reloadedAfterWrite || !callReloadEepromOnSuccess);
        }
        /// <summary>
        /// Returns the GPS engine type and outputs the revision text. GetGpsRevisionCallBack holds
        /// an instance bound in the constructor.
        /// </summary>
        public delegate GpsEngineType GetGpsRevisionCallBackDelegate(out string gpsRevision);
    }
}
