/*
 * Serves as the setup view model for a GPS module. It holds a Model built from the raw EEPROM
 * image and exposes lazily built settings and definition lists (users, ECUs, broadcast and OBD
 * requests, vehicles, VIN extraction, test, internet and radio settings), all of which read from
 * and write into that one shared eeprom structure. BeginEdit, CancelEdit and EndEdit snapshot the
 * EEPROM bytes and forward the call, through reflection, to every GalviVan property. Writing to
 * the unit serialises the structure, then lets each IGalviVan property append its data from offset
 * 512, with Users placed last. Settings can also be saved to and loaded from XML, gate positions
 * come from split files, and WiFi or radio commands run on background tasks guarded by IsBusy.
 */
#region Using

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;

#endregion Using

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 23809, 23808 })]
    public class ViewModel : MelmevoGpsModule
    {
        // Offset in the EEPROM byte image where the configuration data written by the IGalviVan
        // properties begins. GetEepromDataAsByteList starts its write cursor here, and
        // _configurationDataSize is measured from it.
        private const int _configurationStartLocation = 512;

        // Exclusive end of the configuration area, fixed in the constructor from the EEPROM
        // signature. Together with the start offset it bounds how many definitions the Add and
        // Copy commands allow.
        private readonly int _configurationEndLocation;
        // Bytes available for configuration data, end minus start: 16378 - 512 = 15866 for
        // signatures below the constructor's threshold, or 15360 - 512 = 14848 otherwise. Every
        // capacity check in the CanExecuteAdd and CanExecuteCopy methods compares against this
        // value.
        private readonly int _configurationDataSize;

        // Current EEPROM image. Every lazily built settings object is handed its eeprom, so all of
        // them edit this one structure, and replacing the model does not rebuild objects that were
        // already created.
        private Model _model;
        // Byte snapshot taken by BeginEdit so that CancelEdit can restore it. EndEdit resets it to
        // a Model over an empty array.
        private Model _backupModel;

        private TestSettings testSettings;
        private InternetSettings internetSettings;
        private RadioSettings radioSettings;

        private bool SupportsObdRequest = false;
        private Ecu availableEcu;

        private BroadcastRequestDefinition ignitionTest;
        private BroadcastRequest availableBroadcastRequest;

        private ObdRequest availableObdRequest;

        private Vehicles availableVehicles;

        private VinExtraction vinExtractionList;
        private Users availableUsers;
        private Units displayUnits;

        // Tri-state result of the last WiFi or radio status check or test message. It is null
        // before any check and while a configure runs.
        private bool? wiFiStatus = null;
        private string configurationErrorMessage = string.Empty;
        private string saveConfigurationToolTip = Properties.GalviVan_JapanResources.SaveConfigurationToolTip;

        // Backing field for LoadingSplits. It is true from the start of a split-file load until
        // that load's completion callback runs, which keeps the LoadSplits command disabled
        // meanwhile.
        private bool loadingSplits = false;

        private DebugMode debugMode;

        // Configuration variant. The value "JP" switches validation, XML save, split handling,
        // new-vehicle defaults and the elevation mask default. Any other value, including the
        // empty default, takes the standard path.
        public string ConfigType { get; set; } = null;

        // Created through MEF with the imported ModuleSetup. The signature read and every lazy
        // getter touched below dereference _model, and nothing in this body assigns it, so the
        // model must already be populated when the body runs.
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup, string configType = "")
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            ConfigType = configType;

            // Signatures below 16778240 get a configuration area ending at 16378. Signatures at or
            // above that value end at 15360, which leaves them 1018 fewer bytes for definitions.
            if (_model.EepromSignature < 16778240)
            {
                _configurationEndLocation = 16378;
            }
            else
            {
                _configurationEndLocation = 15360;
            }

            _configurationDataSize = _configurationEndLocation - _configurationStartLocation;

            // OBD request support is a plain threshold on the same signature: a value of 16778752
            // or higher enables it.
            SupportsObdRequest = _model.EepromSignature >= 16778752;

            // Force a refresh of the queued commands whenever the number of Users change
            Users.Defined.CollectionChanged += (s, e) => { CommandHelper.RefreshCommands(); };

            // Force a refresh of the queued commands whenever the selected User changes
            Users.PropertyChanged += (s, e) =>
            {
                // Only selection changes matter here. Other property notifications from the list
                // are ignored, so command state is not re-queried on every field edit.
                if (e.PropertyName == "SelectedItem")
                {
                    CommandHelper.RefreshCommands();
                }
            };

            // Force a refresh of the queued commands whenever the number of Ecu's change
            Ecu.Defined.CollectionChanged += (s, e) => { CommandHelper.RefreshCommands(); };

            // Force a refresh of the queued commands whenever the selected Ecu changes
            Ecu.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    CommandHelper.RefreshCommands();
                }
            };

            // Force a refresh of the queued commands whenever the number of vehicles change
            Vehicles.Defined.CollectionChanged += (s, e) => { CommandHelper.RefreshCommands(); };

            // Force a refresh of the queued commands whenever the number of requests change
            BroadcastRequest.Defined.CollectionChanged += (s, e) => { CommandHelper.RefreshCommands(); };

            // Force a refresh of the queued commands whenever the selected broadcast request changes
            BroadcastRequest.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    CommandHelper.RefreshCommands();
                }
            };

            // Force a refresh of the queued commands whenever the number of OBD requests change
            ObdRequest.Defined.CollectionChanged += (s, e) => { CommandHelper.RefreshCommands(); };

            // Force a refresh of the queued commands whenever the selected OBD request changes
            ObdRequest.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    CommandHelper.RefreshCommands();
                }
            };

            // Force a refresh of the queued commands whenever the port IsBusy property changes
            this.PropertyChanged += (s, e) =>
            {
                // IsBusy is raised around every background WiFi task in this class, so this
                // handler is what re-enables the WiFi commands once a task finishes and clears the
                // flag.
                if (e.PropertyName == "IsBusy")
                {
                    CommandHelper.RefreshCommands();
                }
            };

            // When the display units report that an upgrade is needed, the cached per-user folders
            // for this executable are removed from local application data. This only happens if
            // the Melmevo folder exists.
            if (DisplayUnits.UpgradeRequired == true)
            {
                string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo");
                if (Directory.Exists(appDataPath))
                {
                    // The pattern matches each folder whose name starts with the executing
                    // assembly name followed by ".exe", and each match is deleted recursively
                    // together with its contents.
                    DirectoryInfo[] directories = (new DirectoryInfo(appDataPath)).GetDirectories(Assembly.GetExecutingAssembly().GetName().Name + ".exe*");
                    foreach (DirectoryInfo directory in directories)
                    {
                        directory.Delete(true);
                    }
                }
            }

            // At start-up the module needs to ensure that the GPS engine is stopped
            if (!Port.StopGPS(false, true))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Properties.BaseModulesResources.StartGpsEngineError);
                sb.Append(Properties.BaseModulesResources.ContactMelmevoIfProblemPersists);
                // Failing to stop the engine does not abort construction. The user only sees a
                // sliding information message, sent through the MVVM Light messenger under the
                // "SlidingInformationMessage" token.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(sb.ToString(), Properties.BaseModulesResources.Information), "SlidingInformationMessage");
            }
        }

        public override Version Version
        {
            get
            {
                // Parsed by the base GetVersion from the version string stored in the EEPROM, so
                // the value follows whichever model is current.
                return GetVersion(_model.eeprom.EepromVersionString);
            }
        }

        public override GpsEngine Gps
        {
            get
            {
                // Built on first read with GetGpsRevisionCallBack as its revision source. A change
                // notification is raised so that bindings pick up the newly created engine.
                if (gps == null)
                {
                    gps = new GpsEngine(this, GetGpsRevisionCallBack, null);
                    RaisePropertyChanged("Gps");
                }

                return gps;
            }

            set
            {
                // Assigning null makes the next read build a fresh engine through the lazy path
                // above.
                gps = value;
                RaisePropertyChanged("Gps");
            }
        }

        public bool SupportsBarCodeScanner
        {
            get
            {
                // True for SubType 1 at any version; for other SubTypes only when the EEPROM
                // version is 0.86 or later. Example: SubType 0 at version 0.85 gives false.
                return SubType == 1 || Version >= new Version(0, 86);
            }
        }

        public bool HasInternet
        {
            get
            {
                // HasInternet and HasRadio are mutually exclusive by SubType (0 and 1). Any other
                // SubType has neither, so both InternetSettings and RadioSettings return null for
                // it.
                return SubType == 0;
            }
        }

        public bool HasRadio
        {
            get
            {
                return SubType == 1;
            }
        }

        public TestSettings TestSettings
        {
            get
            {
                // Built once from the eeprom, the display units, SubType, Version and ConfigType.
                // Later changes to any of those inputs do not rebuild it.
                return testSettings ?? (testSettings = new TestSettings(_model.eeprom, DisplayUnits, SubType, Version, ConfigType));
            }
        }

        public InternetSettings InternetSettings
        {
            get
            {
                // Null for units that are not internet units. On first creation the getter
                // subscribes to two request notifications from the settings object, mapping
                // WifiVersionRequest to a background version read and WifiUpdateRequest to a
                // background update.
                if (HasInternet)
                {
                    if (internetSettings == null)
                    {
                        internetSettings = new InternetSettings(_model.eeprom, Port);
                        internetSettings.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
                        {
                            switch (e.PropertyName)
                            {
                                case "WifiVersionRequest": GetWifiVersion(); break;
                                case "WifiUpdateRequest": UpdateWiFi(); break;
                            }
                        };

                        // Because this call sits inside the getter, simply reading
                        // InternetSettings for the first time starts a background port task,
                        // unless ObtainingDataAsList is set.
                        GetWifiVersion();
                    }

                    return internetSettings;
                }

                return null;
            }
        }

        public RadioSettings RadioSettings
        {
            get
            {
                if (HasRadio)
                {
                    // Same single-creation pattern as InternetSettings, but for radio units. It is
                    // null for every other SubType.
                    return radioSettings ?? (radioSettings = new RadioSettings(_model.eeprom));
                }

                return null;
            }
        }

        public DebugMode DebugMode
        {
            get
            {
                // Debug mode exists only for signatures of 16779264 or higher. Below that the
                // property is null, and the reflection loops skip it because their type tests fail
                // on null.
                if (_model.EepromSignature >= 16779264)
                {
                    return debugMode ?? (debugMode = new DebugMode(Port));
                }

                return null;
            }
        }

        private bool SupportsElevationMask
        {
            get
            {
                // There are three ways to qualify: SubType 1 with a signature of 16779264 or
                // higher, an EEPROM version of 0.86 or later, or SubType 0 when the module setup
                // is offline-only. Example: SubType 0 at version 0.80 while online gives false, so
                // ElevationMask reads null and ignores writes.
                if (SubType == 1 && _model.EepromSignature >= 16779264)
                    return true;

                return ((Version >= new Version(0, 86)) || ((SubType == 0) && ModuleSetup.IsOfflineModeOnly));
            }
        }

        public byte? ElevationMask
        {
            get
            {
                if (SupportsElevationMask)
                {
                    var elevationMask = _model.eeprom.ElevationMask;
                    // For JP, a stored 0 is shown as 5 degrees. The getter does not write this
                    // back, so the EEPROM keeps 0 until the property is assigned, although an XML
                    // save records 5 because it reads through this getter.
                    if (ConfigType == "JP")
                    {
                        if (elevationMask == 0)
                            elevationMask = 5; // We default to 5 degrees
                    }   

                    return elevationMask;
                }

                return null;
            }

            set
            {
                if (SupportsElevationMask)
                {
                    // A null value is ignored rather than clearing the mask, so loading a file
                    // whose ElevationMask attribute is missing or "null" leaves the current mask
                    // unchanged. A non-null value passes through CheckValueInRange with bounds 0
                    // and 90 before the byte cast.
                    if (value.HasValue)
                    {
                        _model.eeprom.ElevationMask = (byte)CheckValueInRange(0, 90, value.Value);
                        RaisePropertyChanged("ElevationMask");
                    }
                }
            }
        }

        public Ecu Ecu
        {
            get
            {
                return availableEcu ?? (availableEcu = new Ecu(_model.eeprom));
            }
        }

        public BroadcastRequest BroadcastRequest
        {
            get
            {
                return availableBroadcastRequest ?? (availableBroadcastRequest = new BroadcastRequest(_model.eeprom));
            }
        }

        public ObdRequest ObdRequest
        {
            get
            {
                // The OBD list is built against the ECU list, and the ECU list is then given the
                // OBD definitions back with a false flag. ExecuteLoadSettings makes the same link
                // with true after reading a file.
                if (availableObdRequest == null)
                {
                    availableObdRequest = new ObdRequest(_model.eeprom, Ecu.Defined);
                    Ecu.SetObdRequest(availableObdRequest.Defined, false);
                }

                return availableObdRequest;
            }
        }

        public Units DisplayUnits
        {
            get
            {
                // Built without the eeprom, so it does not depend on the model. The constructor
                // reads its UpgradeRequired flag.
                return displayUnits ?? (displayUnits = new Units());
            }
        }

        public Vehicles Vehicles
        {
            get
            {
                // Reading Vehicles first forces creation of BroadcastRequest, ObdRequest (and
                // through it Ecu), DisplayUnits and TestSettings, because the vehicle list is
                // built from their lists and settings.
                return availableVehicles ?? (availableVehicles = new Vehicles(_model.eeprom, BroadcastRequest.Defined, ObdRequest.Defined, DisplayUnits, TestSettings, ConfigType));
            }
        }

        public VinExtraction VinExtractionList
        {
            get
            {
                // Holds the ECU and OBD definition lists that exist when it is first built.
                // ExecuteLoadSettings re-points it with SetEcuList and SetObdRequestList after a
                // file load replaces those lists' contents.
                return vinExtractionList ?? (vinExtractionList = new VinExtraction(_model.eeprom, Ecu.Defined, ObdRequest.Defined));
            }
        }

        public Users Users
        {
            get
            {
                // Users is serialised last by GetEepromDataAsByteList, so its bytes follow every
                // other configuration block in the image.
                return availableUsers ?? (availableUsers = new Users(_model.eeprom));
            }
        }

        public BroadcastRequestDefinition IgnitionTest
        {
            get
            {
                return ignitionTest;
            }

            set
            {
                // The setter also raises CanExecuteRemoveBroadcastRequest, because the selected
                // broadcast request cannot be removed while it is the ignition test.
                ignitionTest = value;
                RaisePropertyChanged("IgnitionTest");
                RaisePropertyChanged("CanExecuteRemoveBroadcastRequest");
            }
        }

        public bool? WiFiStatus
        {
            get
            {
                return wiFiStatus;
            }

            set
            {
                // The value is mirrored into InternetSettings. Reading that property here creates
                // it on an internet unit if it does not exist yet, which also starts a version
                // read. This setter runs on task threads as well as on the caller's thread.
                wiFiStatus = value;
                RaisePropertyChanged("WiFiStatus");

                if (InternetSettings != null)
                {
                    InternetSettings.WifiStatus = value;
                }
            }
        }

        public string ConfigurationErrorMessage
        {
            get
            {
                return configurationErrorMessage;
            }

            // This private setter raises no change notification of its own; instead it drives the
            // two tooltips, which fall back to their default resource text when the message is
            // empty. Example: a single ECU error makes both the save and the write tooltips show
            // that error text.
            private set
            {
                configurationErrorMessage = value;

                SaveConfigurationToolTip = string.IsNullOrEmpty(value) ? Properties.GalviVan_JapanResources.SaveConfigurationToolTip : value;
                WriteToUnitToolTip = string.IsNullOrEmpty(value) ? Properties.BaseModulesResources.WriteToUnitToolTip : value;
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

        // Each command below is created on first access and pairs an Execute method with a
        // CanExecute method from the Command methods region. CommandHelper.RefreshCommands is what
        // re-queries the CanExecute side.
        private ICommand addUser;

        public ICommand AddUser
        {
            get
            {
                return addUser ?? (addUser = new Core.Win.MelmevoCommand(ExecuteAddUser, CanExecuteAddUser));
            }
        }

        private ICommand removeUser;

        public ICommand RemoveUser
        {
            get
            {
                return removeUser ?? (removeUser = new Core.Win.MelmevoCommand(ExecuteRemoveUser, CanExecuteRemoveUser));
            }
        }

        private ICommand addEcu;

        public ICommand AddEcu
        {
            get
            {
                return addEcu ?? (addEcu = new Core.Win.MelmevoCommand(ExecuteAddEcu, CanExecuteAddEcu));
            }
        }

        private ICommand copyEcu;

        public ICommand CopyEcu
        {
            get
            {
                return copyEcu ?? (copyEcu = new Core.Win.MelmevoCommand(ExecuteCopyEcu, CanExecuteCopyEcu));
            }
        }

        private ICommand removeEcu;

        public ICommand RemoveEcu
        {
            get
            {
                return removeEcu ?? (removeEcu = new Core.Win.MelmevoCommand(ExecuteRemoveEcu, CanExecuteRemoveEcu));
            }
        }

        private ICommand addVehicle;

        public ICommand AddVehicle
        {
            get
            {
                return addVehicle ?? (addVehicle = new Core.Win.MelmevoCommand(ExecuteAddVehicle, CanExecuteAddVehicle));
            }
        }

        private ICommand copyVehicle;

        public ICommand CopyVehicle
        {
            get
            {
                return copyVehicle ?? (copyVehicle = new Core.Win.MelmevoCommand(ExecuteCopyVehicle, CanExecuteCopyVehicle));
            }
        }

        private ICommand removeVehicle;

        public ICommand RemoveVehicle
        {
            get
            {
                return removeVehicle ?? (removeVehicle = new Core.Win.MelmevoCommand(ExecuteRemoveVehicle, CanExecuteRemoveVehicle));
            }
        }

        private ICommand addBroadcastRequest;

        public ICommand AddBroadcastRequest
        {
            get
            {
                return addBroadcastRequest ?? (addBroadcastRequest = new Core.Win.MelmevoCommand(ExecuteAddBroadcastRequest, CanExecuteAddBroadcastRequest));
            }
        }

        private ICommand copyBroadcastRequest;

        public ICommand CopyBroadcastRequest
        {
            get
            {
                return copyBroadcastRequest ?? (copyBroadcastRequest = new Core.Win.MelmevoCommand(ExecuteCopyBroadcastRequest, CanExecuteCopyBroadcastRequest));
            }
        }

        private ICommand removeBroadcastRequest;

        public ICommand RemoveBroadcastRequest
        {
            get
            {
                return removeBroadcastRequest ?? (removeBroadcastRequest = new Core.Win.MelmevoCommand(ExecuteRemoveBroadcastRequest, CanExecuteRemoveBroadcastRequest));
            }
        }

        private ICommand addObdRequest;

        public ICommand AddObdRequest
        {
            get
            {
                return addObdRequest ?? (addObdRequest = new Core.Win.MelmevoCommand(ExecuteAddObdRequest, CanExecuteAddObdRequest));
            }
        }

        private ICommand copyObdRequest;

        public ICommand CopyObdRequest
        {
            get
            {
                return copyObdRequest ?? (copyObdRequest = new Core.Win.MelmevoCommand(ExecuteCopyObdRequest, CanExecuteCopyObdRequest));
            }
        }

        private ICommand removeObdRequest;

        public ICommand RemoveObdRequest
        {
            get
            {
                return removeObdRequest ?? (removeObdRequest = new Core.Win.MelmevoCommand(ExecuteRemoveObdRequest, CanExecuteRemoveObdRequest));
            }
        }

        private ICommand loadSplits;

        public ICommand LoadSplits
        {
            get
            {
                return loadSplits ?? (loadSplits = new Core.Win.MelmevoCommand(ExecuteLoadSplits, CanExecuteLoadSplits));
            }
        }

        private ICommand configureWiFi;

        public ICommand WiFiConfigure
        {
            get
            {
                // Exposed as WiFiConfigure but stored in configureWiFi. The same command serves
                // radio units, because its methods branch on HasInternet and HasRadio.
                return configureWiFi ?? (configureWiFi = new Core.Win.MelmevoCommand(ExecuteConfigureWiFi, CanExecuteConfigureWiFi));
            }
        }

        private ICommand statusCheck;

        public ICommand WiFiStatusCheck
        {
            get
            {
                return statusCheck ?? (statusCheck = new Core.Win.MelmevoCommand(ExecuteStatusCheck, CanExecuteStatusCheck));
            }
        }

        private ICommand sendTestMessage;

        public ICommand WiFiSendTestMessage
        {
            get
            {
                return sendTestMessage ?? (sendTestMessage = new Core.Win.MelmevoCommand(ExecuteSendTestMessage, CanExecuteSendTestMessage));
            }
        }

        // Setting this refreshes all commands, so LoadSplits is disabled while a load is in
        // progress and re-enabled once a callback clears the flag.
        private bool LoadingSplits
        {
            get
            {
                return loadingSplits;
            }

            set
            {
                loadingSplits = value;
                CommandHelper.RefreshCommands();
            }
        }

        // True only while GetEepromDataAsByteList walks the properties. GetWifiVersion checks it
        // so that the reflection read of InternetSettings does not start a port task in the middle
        // of serialisation.
        private bool ObtainingDataAsList { get; set; }

        // The EEPROM is snapshotted only on the first call of an edit session, but BeginEdit is
        // forwarded to the GalviVan properties on every call, whether or not editing was already
        // under way.
        public override void BeginEdit()
        {
            if (!IsEditing)
            {
                // We need to take a backup of the model, in case an edit is cancelled, and we need to revert back
                _backupModel = new Model(StructureFunctions.StructureToByteArray(_model.eeprom));
                IsEditing = true;
            }

            // Loop through all the properties of the current object (including inherited), and any
            // of them that inherits from "GalviVan" we need to call the "BeginEdit" on.
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                // Reading each public property through reflection runs its getter. That also
                // creates every lazily built member not created yet, including settings objects,
                // lists, commands and the GPS engine.
                object value = pi.GetValue(this, null);
                if (value is GalviVan)
                {
                    ((GalviVan)value).BeginEdit();
                }
            }
        }

        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // Both the live model and the backup are passed by reference to the base
                // CancelEdit<Model>, which may therefore replace either instance.
                CancelEdit<Model>(ref _model, ref _backupModel);
            }

            // Loop through all the properties of the current object (including inherited), and any
            // of them that inherits from "GalviVan" we need to call the "CancelEdit" on.
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                object value = pi.GetValue(this, null);
                if (value is GalviVan)
                {
                    ((GalviVan)value).CancelEdit();
                }
            }
        }

        public override void EndEdit()
        {
            if (IsEditing)
            {
                // Reset the backup ready for the next Edit
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }

            // Loop through all the properties of the current object (including inherited), and any
            // of them that inherits from "GalviVan" we need to call the "EndEdit" on.
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                object value = pi.GetValue(this, null);
                if (value is GalviVan)
                {
                    ((GalviVan)value).EndEdit();
                }
            }
        }

        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            // Reads the revision for engine number 3 through SxSl.GetRevision. It returns the
            // engine type and passes the revision text back through the out parameter.
            return SxSl.GetRevision(this, out gpsRevision, Comms.Serial.GpsEngineNumber.GpsEngineNumber_3);
        }

        protected override bool CanExecuteWriteEepromSettingsToUnit(object param)
        {
            // Writing to the unit also requires ConfiguredOK. That call runs the standard checks
            // whatever the ConfigType, and it refreshes ConfigurationErrorMessage and the tooltips
            // each time the command state is queried.
            return base.CanExecuteWriteEepromSettingsToUnit(param) && ConfiguredOK();
        }

        // Replaces the model from raw bytes only. Unlike CreateModel, it neither stores an
        // original copy nor re-derives IgnitionTest.
        public override void ReCreateModel(IEnumerable<byte> data) => _model = new Model(data.ToArray());

        protected override void CreateModel(byte[] data)
        {
            _model = new Model(data);
            // CreateCopyOfOriginalEeprom keeps the unedited bytes in the base class alongside the
            // new model.
            CreateCopyOfOriginalEeprom(data);

            // TestIgnition holds the broadcast index minus one, so a stored 2 selects Defined[3].
            // When the stored value plus one is not below Count, for example the 32767 written for
            // "no ignition test", the first entry is used instead.
            if (_model.eeprom.TestIgnition + 1 < BroadcastRequest.Defined.Count)
            {
                IgnitionTest = BroadcastRequest.Defined[_model.eeprom.TestIgnition + 1];
            }
            else
            {
                IgnitionTest = BroadcastRequest.Defined[0];
            }
        }

        public override List<byte> GetEepromDataAsByteList()
        {
            ObtainingDataAsList = true;
            // This is the reverse mapping: no test, or a test with a null name, is stored as
            // 32767, and anything else as its index minus one. Example: the ignition test at index
            // 3 stores 2, while an entry at index 0 gives -1, which the unchecked ushort cast
            // turns into 65535.
            _model.eeprom.TestIgnition = IgnitionTest == null || IgnitionTest.Name == null ? (ushort)32767 : (ushort)(BroadcastRequest.Defined.IndexOf(IgnitionTest) - 1);

            // The serialised structure is the base image. The AddData calls below write into this
            // list from offset 512 onward and move eepromPosition through the ref parameter.
            List<byte> data = StructureFunctions.StructureToByteArray(_model.eeprom).ToList();

            // This is the position in the EEPROM that the configuration data should be put into
            int eepromPosition = _configurationStartLocation;

            // Loop through all the properties of the current object (including inherited), and any
            // of them that inherits from "GalviVan" we need to ask them to add their data.
            Users usersToAddLast = null;
            // The order here is the order in which the properties are returned by reflection,
            // except that Users is held back. Adding a new IGalviVan property therefore changes
            // the layout of the configuration area.
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                // Each property is read here, which builds any lazy member not built yet.
                // Properties whose getter returns null, such as RadioSettings on an internet unit
                // or DebugMode on older signatures, fail the type test and add nothing.
                object value = pi.GetValue(this, null);
                if (value is IGalviVan)
                {
                    // This is a reference comparison against the Users property, whose getter
                    // returns the same cached instance.
                    if (value == Users)
                    {
                        // The Users must be added last
                        usersToAddLast = (Users)value;
                    }
                    else
                    {
                        ((IGalviVan)(pi.GetValue(this, null))).AddData(data, ref eepromPosition);
                    }
                }
            }

            if (usersToAddLast != null)
            {
                // The write cursor left by the last non-user block is where the user data begins.
                usersToAddLast.AddData(data, ref eepromPosition);
            }

            ObtainingDataAsList = false;

            return _model.GetDataAsByteList(data);
        }

        // Before a write, bytes that are live on the unit are copied into the outgoing image so
        // they go back unchanged: 65 bytes from address 1 land at data[1] to data[65], then 4
        // bytes from address 16378 land at data[16378] to data[16381]. The length check guarantees
        // the list is at least the marshalled EEPROM size, and these indexes rely on that size
        // reaching past 16381.
        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Get the revision from the unit and put this into the data to send to the unit
            List<byte> addressData = Port.DownloadFromUnit_StandardProtocol(1, 65, true, unlockRequired);

            for (int i = 0; i < addressData.Count; i++)
            {
                data[1 + i] = addressData[i];
            }

            // Also read to Baud Rate on the unit - we do this because when the unit is loaded with a new version of firmware, 
            // the default baud rate can change, so we need to be sure we are sending the correct data back to it.
            addressData = Port.DownloadFromUnit_StandardProtocol(16378, 4, true, unlockRequired);

            for (int i = 0; i < addressData.Count; i++)
            {
                data[16378 + i] = addressData[i];
            }
        }

        protected override int GetEepromSize()
        {
            // The size is taken from the marshalled eeprom structure, so it follows the struct
            // layout rather than the configuration bounds.
            return Marshal.SizeOf(_model.eeprom);
        }

        protected override void ExecuteWriteEepromSettingsToUnit(object param)
        {
            // Only the existence of one valid VIN extraction entry matters here. When there is
            // none, the write waits on a Yes/No prompt, and the base write runs from the callback
            // only on Yes, which is the default button.
            VinExtractionDefinition vinExtractionDefinition = VinExtractionList.Defined.FirstOrDefault(v => v.IsValid);
            if (vinExtractionDefinition == null)
            {
                var messageBoxMessage = new WPF.Utilities.MessageBoxMessage((res) => {
                if (res == System.Windows.MessageBoxResult.Yes)
                {
                    base.ExecuteWriteEepromSettingsToUnit(param);
                }
                })
                {
                    Buttons = System.Windows.MessageBoxButton.YesNo,
                    DefaultResult = System.Windows.MessageBoxResult.Yes,
                    Title = Properties.BaseModulesResources.Confirmation,
                    Text = Properties.GalviVan_JapanResources.VinExtractionNotDefinedWarning
                };
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(messageBoxMessage, "SlidingMessageBoxMessage");
            }
            else
            {
                base.ExecuteWriteEepromSettingsToUnit(param);
            }
        }

        // Runs the three standard checks into one buffer, and the text becomes
        // ConfigurationErrorMessage. Each check appends its own lines, so several problems are
        // reported together, and an empty buffer means the configuration is valid.
        private bool ConfiguredOK()
        {
            StringBuilder errorString = new StringBuilder();

            TestsConfiguredOK(errorString);
            EcusConfiguredOK(errorString);
            VinExtractionListConfigureOK(errorString);

            ConfigurationErrorMessage = errorString.ToString();

            return string.IsNullOrEmpty(ConfigurationErrorMessage);
        }

        private void GetWifiVersion()
        {
            // Skipped while the properties are being serialised. Otherwise IsBusy goes true here
            // on the calling thread and back to false on the task thread, and both changes refresh
            // the commands through the constructor's IsBusy handler.
            if (!ObtainingDataAsList)
            {
                IsBusy = true;

                Task.Factory.StartNew(delegate
                {
                    InternetSettings.GetWifiVersion();
                    IsBusy = false;
                });
            }
        }

        private void UpdateWiFi()
        {
            // Same busy pattern as GetWifiVersion but without the ObtainingDataAsList guard. It
            // runs when the settings object raises WifiUpdateRequest.
            IsBusy = true;

            Task.Factory.StartNew(delegate
            {
                InternetSettings.UpdateWiFi();
                IsBusy = false;
            });
        }

        // Checks that each named vehicle's enabled tests have valid gates for the driving sides it
        // uses. Nothing is checked until the TestSettings property has been created, because the
        // guard tests the testSettings field. After one vehicle fails, later vehicles are not
        // examined, but every error of the failing vehicle is reported.
        private void TestsConfiguredOK(StringBuilder errorString)
        {
            bool configuredOK = true;

            if (Vehicles != null && testSettings != null)
            {
                foreach (VehicleDefinition vehicleDefinition in Vehicles.Defined.Where(it => it != null && it.Name != null))
                {
                    // If any of the vehicles are configured incorrectly we exit this loop
                    if (!configuredOK)
                    {
                        break;
                    }

                    // A vehicle that is not right-hand drive, or that supports the non-default
                    // drive, goes through this block, and one supporting both sides goes through
                    // both blocks. In this block the clear-vision and centreline checks read the
                    // plain splits, while the speedometer and brake checks read the RightHand
                    // gates.
                    if (!vehicleDefinition.IsRightHandDrive || vehicleDefinition.VehicleSupportsNonDefaultDrive)
                    {
                        // Check Clear Vision Test
                        if (vehicleDefinition.ClearVisionTestEnabled && !testSettings.ClearVisionTestSplit.IsValid)
                        {
                            configuredOK = false;
                            errorString.AppendLine(Properties.GalviVan_JapanResources.ClearVisionTestStartGateNotDefined);
                        }

                        // Check Centreline Test
                        if (vehicleDefinition.CentrelineTestEnabled && !testSettings.CentrelineTestSplit.IsValid)
                        {
                            configuredOK = false;
                            errorString.AppendLine(Properties.GalviVan_JapanResources.CentrelineTestStartGateNotDefined);
                        }

                        // Check Speedometer Text
                        if (vehicleDefinition.SpeedoTestEnabled && TestSettings.SpeedometerTest != null)
                        {
                            if (!TestSettings.SpeedometerTest.RightHandStartGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.SpeedoTestStartGateNotDefined);
                            }

                            if (!TestSettings.SpeedometerTest.RightHandEndGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.SpeedoTestEndGateNotDefined);
                            }
                        }

                        // Check Brake Test
                        if (vehicleDefinition.BrakeTestEnabled && TestSettings.BrakeTest != null)
                        {
                            if (!TestSettings.BrakeTest.RightHandStartGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.BrakeTestStartGateNotDefined);
                            }

                            if (!TestSettings.BrakeTest.RightHandEndGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.BrakeTestEndGateNotDefined);
                            }
                        }
                    }

                    // Right-hand drive vehicles, or those supporting both sides, are checked here.
                    // This block reads the right-hand clear-vision and centreline splits and the
                    // plain StartGate and EndGate of the speedometer and brake tests.
                    if (vehicleDefinition.IsRightHandDrive || vehicleDefinition.VehicleSupportsNonDefaultDrive)
                    {

                        if (vehicleDefinition.ClearVisionTestEnabled && !testSettings.ClearVisionTestRightHandSplit.IsValid)
                        {
                            configuredOK = false;
                            errorString.AppendLine(Properties.GalviVan_JapanResources.ClearVisionTestRightHandStartGateNotDefined);
                        }

                        // Check Centreline Test
                        if (vehicleDefinition.CentrelineTestEnabled && !testSettings.CentrelineTestRightHandSplit.IsValid)
                        {
                            configuredOK = false;
                            errorString.AppendLine(Properties.GalviVan_JapanResources.CentrelineTestRightHandStartGateNotDefined);
                        }

                        // Check Speedometer Text
                        if (vehicleDefinition.SpeedoTestEnabled && TestSettings.SpeedometerTest != null)
                        {
                            if (!TestSettings.SpeedometerTest.StartGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.SpeedoTestRightHandStartGateNotDefined);
                            }

                            if (!TestSettings.SpeedometerTest.EndGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.SpeedoTestRightHandEndGateNotDefined);
                            }
                        }

                        // Check Brake Test
                        if (vehicleDefinition.BrakeTestEnabled && TestSettings.BrakeTest != null)
                        {
                            if (!TestSettings.BrakeTest.StartGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.BrakeTestRightHandStartGateNotDefined);
                            }

                            if (!TestSettings.BrakeTest.EndGate.IsValid)
                            {
                                configuredOK = false;
                                errorString.AppendLine(Properties.GalviVan_JapanResources.BrakeTestRightHandEndGateNotDefined);
                            }
                        }
                    }
                }
            }
        }

        // Validates each named ECU and appends one line per problem, formatted with the ECU name.
        // Wakeup and close-session requests must come as a pair, and a keep-alive needs both. In
        // errorFlag, bit 0x01 marks a wakeup error already reported and 0x02 a close-session
        // error, so one ECU never gets the same wakeup or close-session line twice.
        private void EcusConfiguredOK(StringBuilder errorString)
        {
            // Check all the ECU's have valid settings
            foreach (EcuDefinition ecuDefinition in Ecu.Defined.Where(e => e.Name != null))
            {
                int errorFlag = 0;

                if (ecuDefinition.TxId == 0)
                {
                    errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidTxId, ecuDefinition.Name));
                }

                if (ecuDefinition.RxId == 0)
                {
                    // A zero RxId is accepted only with TxId 0x7DF or a TxId from 0x7E8 to 0x7EF
                    // inclusive. Example: TxId 0x7EA with RxId 0 passes, while TxId 0x7E0 with
                    // RxId 0 reports an invalid RxId. A TxId of 0 with RxId 0 reports both errors.
                    if (ecuDefinition.TxId != 0x7DF && ((ecuDefinition.TxId < 0x7E8) || (ecuDefinition.TxId > 0x7EF)))
                    {
                        errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidRxId, ecuDefinition.Name));
                    }
                }

                // Check the obd wakeup and close session requests are correct
                if (ecuDefinition.ObdWakeupRequest != null && !string.IsNullOrEmpty(ecuDefinition.ObdWakeupRequest.Name))
                {
                    if (ecuDefinition.ObdCloseSessionRequest == null || string.IsNullOrEmpty(ecuDefinition.ObdCloseSessionRequest.Name))
                    {
                        if ((errorFlag & 0x02) != 0x02)
                        {
                            errorFlag = errorFlag | 0x02;
                            errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidCloseSessionRequest, ecuDefinition.Name));
                        }
                    }
                }

                // Example: with a close-session request and a keep-alive set but no wakeup, this
                // block reports the wakeup error and sets bit 0x01. The keep-alive block below
                // then adds only its own period check.
                if (ecuDefinition.ObdCloseSessionRequest != null && !string.IsNullOrEmpty(ecuDefinition.ObdCloseSessionRequest.Name))
                {
                    if (ecuDefinition.ObdWakeupRequest == null || string.IsNullOrEmpty(ecuDefinition.ObdWakeupRequest.Name))
                    {
                        if ((errorFlag & 0x01) != 0x01)
                        {
                            errorFlag = errorFlag | 0x01;
                            errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidWakeupRequest, ecuDefinition.Name));
                        }
                    }
                }

                if (ecuDefinition.ObdKeepAliveRequest != null && !string.IsNullOrEmpty(ecuDefinition.ObdKeepAliveRequest.Name))
                {
                    // A keep-alive with RequestPeriod 0 is reported, and a keep-alive also needs
                    // both a wakeup and a close-session request.
                    if (ecuDefinition.ObdKeepAliveRequest.RequestPeriod == 0)
                    {
                        errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidKeepAliveRequest, ecuDefinition.Name));
                    }

                    if (ecuDefinition.ObdWakeupRequest == null || string.IsNullOrEmpty(ecuDefinition.ObdWakeupRequest.Name))
                    {
                        if ((errorFlag & 0x01) != 0x01)
                        {
                            errorFlag = errorFlag | 0x01;
                            errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidWakeupRequest, ecuDefinition.Name));
                        }
                    }

                    if (ecuDefinition.ObdCloseSessionRequest == null || string.IsNullOrEmpty(ecuDefinition.ObdCloseSessionRequest.Name))
                    {
                        if ((errorFlag & 0x02) != 0x02)
                        {
                            errorFlag = errorFlag | 0x02;
                            errorString.AppendLine(string.Format(Properties.GalviVan_JapanResources.EcuInvalidCloseSessionRequest, ecuDefinition.Name));
                        }
                    }
                }
            }
        }

        private bool IsVinExtractionDefined()
        {
            var isVinExtractionDefined = false;

            return isVinExtractionDefined;
        }

        // Only valid entries are examined. The first one whose Ecu or ObdRequest is missing or
        // unnamed stops the scan, and a single generic line is then added for the whole list.
        private void VinExtractionListConfigureOK(StringBuilder errorString)
        {
            bool configuredOK = true;

            foreach (VinExtractionDefinition item in VinExtractionList.Defined.Where(v => v.IsValid))
            {
                if (item.Ecu == null || string.IsNullOrEmpty(item.Ecu.Name) || item.ObdRequest == null || string.IsNullOrEmpty(item.ObdRequest.Name))
                {
                    configuredOK = false;
                    break;
                }
            }

            if (!configuredOK)
            {
                errorString.AppendLine(Properties.GalviVan_JapanResources.VinExtractionListInvalid);
            }
        }

        // JP counterpart of ConfiguredOK. It swaps in JPTestsConfiguredOK for the test check but
        // shares the ECU and VIN extraction checks, with the same effect on
        // ConfigurationErrorMessage and the tooltips.
        private bool JPConfiguredOK()
        {
            StringBuilder errorString = new StringBuilder();

            JPTestsConfiguredOK(errorString);
            EcusConfiguredOK(errorString);
            VinExtractionListConfigureOK(errorString);

            ConfigurationErrorMessage = errorString.ToString();

            return string.IsNullOrEmpty(ConfigurationErrorMessage);
        }

        // In JP mode the centreline gate lives on each vehicle rather than in TestSettings, so
        // only the vehicle's own CentrelineTestSplit is checked, and only for vehicles with the
        // centreline test enabled. Scanning stops after the first vehicle that fails.
        private void JPTestsConfiguredOK(StringBuilder errorString)
        {
            bool configuredOK = true;

            if (Vehicles != null)
            {
                foreach (VehicleDefinition vehicleDefinition in Vehicles.Defined.Where(it => it != null && it.Name != null))
                {
                    // If any of the vehicles are configured incorrectly we exit this loop
                    if (!configuredOK)
                    {
                        break;
                    }

                    // Check Centreline Tests
                    if (vehicleDefinition.CentrelineTestEnabled)
                    {
                        if (!vehicleDefinition.CentrelineTestSplit.IsValid)
                        {
                            configuredOK = false;
                            errorString.Append(Properties.GalviVan_JapanResources.CentrelineTestStartGateNotDefined);
                        }
                    }
                }
            }
        }

        // Sums GetDataSize over every IGalviVan property, Users included, giving the bytes the
        // current definitions need. The Add and Copy capacity checks add one more structure to
        // this total and compare it with _configurationDataSize.
        private int GetConfigurationDataSize()
        {
            int dataSize = 0;

            // Loop through all the properties of the current object (including inherited), and any
            // of them that inherits from "GalviVan" we need to ask them to add their data.
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                if (pi.GetValue(this, null) is IGalviVan)
                {
                    dataSize += ((IGalviVan)(pi.GetValue(this, null))).GetDataSize();
                }
            }

            return dataSize;
        }

        #region Command methods

        // Saving is gated by the JP or the standard configuration check, depending on ConfigType.
        // Either one refreshes the error tooltips whenever the command state is queried.
        protected override bool CanExecuteSaveSettings(object param)
        {
            switch(ConfigType)
            {
                case "JP":
                    return base.CanExecuteSaveSettings(param) && JPConfiguredOK();

                default:
                    return base.CanExecuteSaveSettings(param) && ConfiguredOK();
            }
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // Nothing is written if the dialog is cancelled. ShowDialog returns a nullable bool,
            // and only true continues.
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = ".XML";
            sfd.AddExtension = true;
            sfd.Filter = Properties.GalviVan_JapanResources.SettingsFileFilter;
            if (sfd.ShowDialog().Value)
            {
                // The culture is forced to en-GB while writing, so numbers serialised by the child
                // WriteXml calls use one fixed format. The previous culture is restored after the
                // file is closed.
                CultureInfo currentCultureInfo = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                using (FileStream moduledatafile = new FileStream(sfd.FileName, FileMode.Create))
                {
                    XmlWriterSettings INVISet = new XmlWriterSettings();
                    INVISet.Indent = true;
                    using (XmlWriter INVIxmlWriter = XmlWriter.Create(moduledatafile, INVISet))
                    {
                        INVIxmlWriter.WriteStartDocument();
                        // The root element carries version, elevation mask and ignition-test name
                        // as attributes. ExecuteLoadSettings reads the same three and parses
                        // "01.02.0003" as version 1.2.3.
                        INVIxmlWriter.WriteStartElement("GalviVan");

                        switch (ConfigType)
                        {
                            case "JP":
                                INVIxmlWriter.WriteAttributeString("ConfigType", "JP");
                                INVIxmlWriter.WriteAttributeString("version", "01.02.0003");
                                // The mask is written as the string "null" when it is unsupported.
                                // On load that string fails byte.TryParse, which leaves the mask
                                // unchanged.
                                INVIxmlWriter.WriteAttributeString("ElevationMask", ElevationMask.HasValue ? ElevationMask.Value.ToString() : "null");
                                INVIxmlWriter.WriteAttributeString("IgnitionTest", IgnitionTest == null ? string.Empty : IgnitionTest.Name);

                                // Runs after the root attributes but before the child sections, so
                                // the zeroed and defaulted values are what the file records. It
                                // also changes the live settings and empties the broadcast request
                                // list, so the saved file holds no broadcast definitions even
                                // though the ignition-test name was recorded just above.
                                JPOverwriteTestSettings();
                                break;

                            default:
                                INVIxmlWriter.WriteAttributeString("version", "01.02.0003");
                                INVIxmlWriter.WriteAttributeString("ElevationMask", ElevationMask.HasValue ? ElevationMask.Value.ToString() : "null");
                                INVIxmlWriter.WriteAttributeString("IgnitionTest", IgnitionTest == null ? string.Empty : IgnitionTest.Name);
                                break;
                        }

                        // Sections are written in a fixed order, with TestSettings ahead of the
                        // vehicle definitions. The loader depends on that order when it checks
                        // centreline settings right after reading the vehicles.
                        DisplayUnits.WriteXml(INVIxmlWriter);
                        TestSettings.WriteXml(INVIxmlWriter);

                        if (HasInternet)
                        {
                            InternetSettings.WriteXml(INVIxmlWriter);
                        }

                        if (HasRadio)
                        {
                            RadioSettings.WriteXml(INVIxmlWriter);
                        }

                        Users.WriteXml(INVIxmlWriter);
                        Ecu.WriteXml(INVIxmlWriter);
                        BroadcastRequest.WriteXml(INVIxmlWriter);
                        ObdRequest.WriteXml(INVIxmlWriter);
                        Vehicles.WriteXml(INVIxmlWriter);
                        VinExtractionList.WriteXml(INVIxmlWriter);
                    }
                }

                Thread.CurrentThread.CurrentCulture = currentCultureInfo;

                // Reports success, with the chosen path, to the base class.
                OnSettingsSaved(new Tuple<bool, string>(true, sfd.FileName));
            }
        }

        // Zeroes the names, widths and coordinates of the twelve gate definitions and the listed
        // timing values in TestSettings, and sets pressure units to kPa. It then rewrites each
        // named vehicle to the JP profile: centreline test type off, the listed tests disabled,
        // left-hand drive only, and the listed tolerances and limits set to zero. Finally it
        // empties the broadcast request list.
        private void JPOverwriteTestSettings()
        {
            TestSettings.AbortTests = false;
            TestSettings.RepeatTests = false;

            DisplayUnits.PressureUnits = PressureUnit.Kpa;
            TestSettings.CentrelineTestPreEndDistance = 0;
            TestSettings.CentrelineTestDistance = 0;
            TestSettings.CentrelineTestPreStartDistance = 0;
            TestSettings.CentrelineTestSplit.GateWidth = 0;
            TestSettings.CentrelineTestSplit.Name = "";
            TestSettings.CentrelineTestSplit.LongitudeMinutes = 0;
            TestSettings.CentrelineTestSplit.LongitudeMinutesMinus10 = 0;
            TestSettings.CentrelineTestSplit.LatitudeMinutes = 0;
            TestSettings.CentrelineTestSplit.LatitudeMinutesMinus10 = 0;
            TestSettings.CentrelineTestRightHandSplit.GateWidth = 0;
            TestSettings.CentrelineTestRightHandSplit.Name = "";
            TestSettings.CentrelineTestRightHandSplit.LongitudeMinutes = 0;
            TestSettings.CentrelineTestRightHandSplit.LongitudeMinutesMinus10 = 0;
            TestSettings.CentrelineTestRightHandSplit.LatitudeMinutes = 0;
            TestSettings.CentrelineTestRightHandSplit.LatitudeMinutesMinus10 = 0;
            TestSettings.PowerBackDoorTest.MessageDisplayTime = 0;
            TestSettings.PowerBackDoorTest.AbortCalibrationTimeout = 0;
            TestSettings.PowerBackDoorTest.CalibrationTimeout = 0;
            TestSettings.ClearVisionTestTime = 0;
            TestSettings.DriveTrainSelectionMessageDisplayTime = 0;
            TestSettings.AlertDisplayTime = 0;
            TestSettings.MessageDisplayTime = 0;
            TestSettings.DriveTrainSelectionMessageDisplayTime = 0;
            TestSettings.RepeatTestsMessageDisplayTime = 0;
            TestSettings.ClearVisionTestSplit.GateWidth = 0;
            TestSettings.ClearVisionTestSplit.Name = "";
            TestSettings.ClearVisionTestSplit.LongitudeMinutes = 0;
            TestSettings.ClearVisionTestSplit.LongitudeMinutesMinus10 = 0;
            TestSettings.ClearVisionTestSplit.LatitudeMinutes = 0;
            TestSettings.ClearVisionTestSplit.LatitudeMinutesMinus10 = 0;
            TestSettings.ClearVisionTestRightHandSplit.GateWidth = 0;
            TestSettings.ClearVisionTestRightHandSplit.Name = "";
            TestSettings.ClearVisionTestRightHandSplit.LongitudeMinutes = 0;
            TestSettings.ClearVisionTestRightHandSplit.LongitudeMinutesMinus10 = 0;
            TestSettings.ClearVisionTestRightHandSplit.LatitudeMinutes = 0;
            TestSettings.ClearVisionTestRightHandSplit.LatitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.StartGate.GateWidth = 0;
            TestSettings.SpeedometerTest.StartGate.Name = "";
            TestSettings.SpeedometerTest.StartGate.LongitudeMinutes = 0;
            TestSettings.SpeedometerTest.StartGate.LongitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.StartGate.LatitudeMinutes = 0;
            TestSettings.SpeedometerTest.StartGate.LatitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.EndGate.GateWidth = 0;
            TestSettings.SpeedometerTest.EndGate.Name = "";
            TestSettings.SpeedometerTest.EndGate.LongitudeMinutes = 0;
            TestSettings.SpeedometerTest.EndGate.LongitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.EndGate.LatitudeMinutes = 0;
            TestSettings.SpeedometerTest.EndGate.LatitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.RightHandStartGate.GateWidth = 0;
            TestSettings.SpeedometerTest.RightHandStartGate.Name = "";
            TestSettings.SpeedometerTest.RightHandStartGate.LongitudeMinutes = 0;
            TestSettings.SpeedometerTest.RightHandStartGate.LongitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.RightHandStartGate.LatitudeMinutes = 0;
            TestSettings.SpeedometerTest.RightHandStartGate.LatitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.RightHandEndGate.GateWidth = 0;
            TestSettings.SpeedometerTest.RightHandEndGate.Name = "";
            TestSettings.SpeedometerTest.RightHandEndGate.LongitudeMinutes = 0;
            TestSettings.SpeedometerTest.RightHandEndGate.LongitudeMinutesMinus10 = 0;
            TestSettings.SpeedometerTest.RightHandEndGate.LatitudeMinutes = 0;
            TestSettings.SpeedometerTest.RightHandEndGate.LatitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.StartGate.GateWidth = 0;
            TestSettings.BrakeTest.StartGate.Name = "";
            TestSettings.BrakeTest.StartGate.LongitudeMinutes = 0;
            TestSettings.BrakeTest.StartGate.LongitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.StartGate.LatitudeMinutes = 0;
            TestSettings.BrakeTest.StartGate.LatitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.EndGate.GateWidth = 0;
            TestSettings.BrakeTest.EndGate.Name = "";
            TestSettings.BrakeTest.EndGate.LongitudeMinutes = 0;
            TestSettings.BrakeTest.EndGate.LongitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.EndGate.LatitudeMinutes = 0;
            TestSettings.BrakeTest.EndGate.LatitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.RightHandStartGate.GateWidth = 0;
            TestSettings.BrakeTest.RightHandStartGate.Name = "";
            TestSettings.BrakeTest.RightHandStartGate.LongitudeMinutes = 0;
            TestSettings.BrakeTest.RightHandStartGate.LongitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.RightHandStartGate.LatitudeMinutes = 0;
            TestSettings.BrakeTest.RightHandStartGate.LatitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.RightHandEndGate.GateWidth = 0;
            TestSettings.BrakeTest.RightHandEndGate.Name = "";
            TestSettings.BrakeTest.RightHandEndGate.LongitudeMinutes = 0;
            TestSettings.BrakeTest.RightHandEndGate.LongitudeMinutesMinus10 = 0;
            TestSettings.BrakeTest.RightHandEndGate.LatitudeMinutes = 0;
            TestSettings.BrakeTest.RightHandEndGate.LatitudeMinutesMinus10 = 0;

            foreach (VehicleDefinition vehicleDefinition in Vehicles.Defined.Where(it => it != null && it.Name != null))
            {
                vehicleDefinition.CalculateLocalHeading = true;
                // The driver-interference speed is 20 km/h converted to the current speed units
                // and rounded to three decimals, so it depends on DisplayUnits.SpeedUnits at save
                // time.
                vehicleDefinition.CentreLineDriverInterferenceValueKmh = Maths.Round(DataSource.GpsUnitsConverter.SpeedKmhToUserUnits(20, DisplayUnits.SpeedUnits), 3);
                vehicleDefinition.CentreLineDriverInterferenceValueSeconds = 12;
                vehicleDefinition.SelectedMaskType = VinMaskType.Asterisk;
                vehicleDefinition.CentrelineInitialHeading.Value = 0;
                vehicleDefinition.CentrelineInitialHeading.Tolerance = 5;
                vehicleDefinition.TyrePressureTestEnabled = false;
                vehicleDefinition.SpeedoTestEnabled = false;
                vehicleDefinition.BrakeTestEnabled = false;
                vehicleDefinition.ClearVisionTestEnabled = false;
                vehicleDefinition.PowerBackDoorCalibrationEnabled = false;
                vehicleDefinition.ClearVisionCvAngleRightHandDrivePositive = 0;
                vehicleDefinition.ClearVisionCvAngleRightHandDriveNegative = 0;
                vehicleDefinition.ClearVisionCvAngleLeftHandDrivePositive = 0;
                vehicleDefinition.ClearVisionCvAngleLeftHandDriveNegative = 0;
                vehicleDefinition.ClearVisionSteeringAngleSensorRateOfChangeDetectionTime = 0;
                vehicleDefinition.ClearVisionSteeringAngleSensorRateOfChangeLimit = 0;
                vehicleDefinition.CentrelineRightHandLateralSpeedNegative = 0;
                vehicleDefinition.CentrelineRightHandLateralSpeed = 0;
                vehicleDefinition.BrakeRequiredDistance = 0; 
                vehicleDefinition.BrakeRequiredSpeed = 0;
                vehicleDefinition.BrakeLowerSpeedLimit = 0;
                vehicleDefinition.BrakeUpperSpeedLimit = 0;
                vehicleDefinition.RequiredSpeed = 0;
                vehicleDefinition.LowerSpeedLimit = 0;
                vehicleDefinition.UpperSpeedLimit = 0;
                vehicleDefinition.VehicleSupportsNonDefaultDrive = false;
                vehicleDefinition.IsRightHandDrive = false;
                vehicleDefinition.RearDifferenceTolerance = 0;
                vehicleDefinition.FrontDifferenceTolerance = 0;
                vehicleDefinition.BatteryVoltageMaximum = 0;
                vehicleDefinition.BatteryVoltageMinimum = 0;
                vehicleDefinition.RequiredBatteryVoltage = 0;
                vehicleDefinition.ClearVisionStandardDeviationTolerance = 0;
                vehicleDefinition.FrontTyrePressure.Value = 0;
                vehicleDefinition.FrontTyrePressure.Tolerance = 0;
                vehicleDefinition.RearTyrePressure.Value = 0;
                vehicleDefinition.RearTyrePressure.Tolerance = 0;
                vehicleDefinition.CentrelineTestType = CentrelineTestType.Off;
            }

            // Clearing the list removes every broadcast definition from the live model as well,
            // not only from the saved file.
            BroadcastRequest.Defined.Clear();
        }

        protected override bool CanExecuteLoadSettings(object param)
        {
            return base.CanExecuteLoadSettings(param);
        }

        // Loads an XML settings file from the path passed as the command parameter, or from an
        // open-file dialog when the parameter is not a non-empty string. Elements are dispatched
        // by name as the reader meets them, and unknown names are skipped. Afterwards the
        // cross-references between lists are rebuilt, and any exception is shown as an information
        // message instead of propagating.
        protected override void ExecuteLoadSettings(object param)
        {
            string ignitionTestRequestName = null;
            string elevationMask = null;
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.DefaultExt = ".XML";
            ofd.AddExtension = true;
            ofd.Filter = Properties.GalviVan_JapanResources.SettingsFileFilter;
            Version moduleVersion = new Version(1, 0, 0); // If we cannot retrieve the module details

            string fileName = param as string;
            if (string.IsNullOrEmpty(fileName))
            {
                if (ofd.ShowDialog().Value)
                {
                    fileName = ofd.FileName;
                }
            }

            // File.Exists returns false for a null or empty name, so a cancelled dialog ends the
            // command without any message.
            if (File.Exists(fileName))
            {
                try
                {
                    CultureInfo currentCultureInfo = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
                    // Matches the en-GB culture used when saving, so numbers written by
                    // ExecuteSaveSettings parse back the same way.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                    using (XmlTextReader reader = new XmlTextReader(fileName))
                    {
                        // Clearing the resolver stops the reader from fetching any external DTD or
                        // entity that the file references.
                        reader.XmlResolver = null;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "GalviVan":
                                        // A file without a version attribute keeps 1.0.0. The
                                        // parsed version is passed to the ECU and broadcast
                                        // readers, so this root element must precede those
                                        // sections, as it does in files written by
                                        // ExecuteSaveSettings.
                                        moduleVersion = reader.GetAttribute("version") != null ? new Version(reader.GetAttribute("version")) : moduleVersion;
                                        ignitionTestRequestName = reader.GetAttribute("IgnitionTest");
                                        elevationMask = reader.GetAttribute("ElevationMask");
                                        break;

                                    case "Units":
                                        DisplayUnits.ReadXml(reader);
                                        break;

                                    case "Operator_Definitions":
                                        Users.ReadXml(reader);
                                        break;

                                    case "ECU_Definitions":
                                        Ecu.ReadXml(reader, moduleVersion);
                                        break;

                                    case "BroadcastRequest_Definitions":
                                        BroadcastRequest.ReadXml(reader, moduleVersion);
                                        break;

                                    case "ObdRequest_Definitions":
                                        ObdRequest.ReadXml(reader);
                                        break;

                                    case "Vehicle_Definitions":
                                        Vehicles.ReadXml(reader);
                                        // The centreline check uses whatever TestSettings hold at
                                        // this moment. For the file's own values to be used, its
                                        // TestSettings element must come earlier, and
                                        // ExecuteSaveSettings writes it before the vehicles.
                                        Vehicles.CheckCentrelineSettings(TestSettings.CentrelineTestSplit, TestSettings.CentrelineTestRightHandSplit, TestSettings.CentrelineTestDistance, TestSettings.CentrelineTestPreStartDistance);
                                        break;

                                    case "VinExtraction_Definitions":
                                        VinExtractionList.ReadXml(reader);
                                        break;

                                    case "TestSettings":
                                        TestSettings.ReadXml(reader);
                                        break;

                                    case "InternetSettings":
                                        // Sections for the other communication type are ignored.
                                        // For example, a file holding RadioSettings loaded on an
                                        // internet unit skips that section.
                                        if (HasInternet)
                                        {
                                            InternetSettings.ReadXml(reader);
                                        }
                                        break;

                                    case "RadioSettings":
                                        if (HasRadio)
                                        {
                                            RadioSettings.ReadXml(reader);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    Thread.CurrentThread.CurrentCulture = currentCultureInfo;

                    // Lists rebuilt by ReadXml are re-linked here: the OBD requests and VIN
                    // extraction receive the loaded ECU list, and VIN extraction also receives the
                    // loaded OBD list, so their references point at the new definitions.
                    ObdRequest.SetEcuList(Ecu.Defined);
                    VinExtractionList.SetEcuList(Ecu.Defined);
                    VinExtractionList.SetObdRequestList(ObdRequest.Defined);

                    // The ignition test is matched by name among the loaded broadcast requests.
                    // When the name is missing or matches nothing, IgnitionTest becomes a fresh
                    // empty definition rather than null.
                    IgnitionTest = BroadcastRequest.Defined.FirstOrDefault(b => b.Name == ignitionTestRequestName) ?? new BroadcastRequestDefinition();

                    // A numeric attribute goes through the ElevationMask setter, so it is still
                    // subject to SupportsElevationMask and the 0 to 90 range check. Any other text
                    // assigns null, which the setter ignores.
                    if (byte.TryParse(elevationMask, out byte elevationMaskValue))
                    {
                        ElevationMask = elevationMaskValue;
                    }
                    else
                    {
                        ElevationMask = null;
                    }

                    // Vehicle and ECU request references are re-resolved last, after every list
                    // has been loaded. Ecu receives the OBD list here with the true flag.
                    Vehicles.SetRequests();
                    Ecu.SetObdRequest(ObdRequest.Defined, true);
                }
                catch (Exception ex)
                {
                    // An error from parsing or from any section reader ends the load with the
                    // exception text shown. Sections already read before the error stay applied to
                    // the live objects.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(ex.Message, Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                }
            }
        }

        private bool CanExecuteLoadSplits(object param)
        {
            return !LoadingSplits;
        }

        // The parameter selects which of twelve gates the loaded split goes to, and each gate has
        // its own callback. SplitFile.Load reports back through that callback, and every callback
        // here sets LoadingSplits to false whether or not a usable split was found.
        private void ExecuteLoadSplits(object param)
        {
            LoadingSplits = true;
            // Each test type needs to load a split every time, so we check the type of split to load
            if ((string)param == "ClearVisionTest")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(ClearVisionTestSplitLoaded);
            }
            else if ((string)param == "ClearVisionRightHandTest")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(ClearVisionTestRightHandSplitLoaded);
            }
            else if ((string)param == "CentreLineTest")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(CentreLineTestSplitLoaded);
            }
            else if ((string)param == "CentreLineRightHandTest")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(CentreLineTestRightHandSplitLoaded);
            }
            else if ((string)param == "SpeedoTestStartGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(SpeedoTestStartGateLoaded);
            }
            else if ((string)param == "SpeedoTestEndGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(SpeedoTestEndGateLoaded);
            }
            else if ((string)param == "SpeedoTestRightHandStartGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(SpeedoTestRightHandStartGateLoaded);
            }
            else if ((string)param == "SpeedoTestRightHandEndGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(SpeedoTestRightHandEndGateLoaded);
            }
            else if ((string)param == "BrakeTestStartGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(BrakeTestStartGateLoaded);
            }
            else if ((string)param == "BrakeTestEndGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(BrakeTestEndGateLoaded);
            }
            else if ((string)param == "BrakeTestRightHandStartGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(BrakeTestRightHandStartGateLoaded);
            }
            else if ((string)param == "BrakeTestRightHandEndGate")
            {
                Melmevo.FileRoutines.Win.SplitFile.Load(BrakeTestRightHandEndGateLoaded);
            }

        }

        // Shared success notice naming the file and the gate label. Callers invoke it only after a
        // split was applied.
        private void SplitFileLoaded(string fileName, string gate)
        {
            string message = $"{fileName} {Properties.GalviVan_JapanResources.SuccessfullyLoadedSplitInto} {gate}";
            WPF.Utilities.InformationMessage informationMessage = new WPF.Utilities.InformationMessage(message, Properties.BaseModulesResources.Information);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(informationMessage, "SlidingInformationMessage");
        }

        private void ClearVisionTestSplitLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            // Every callback passes isEndGate as false, so only Start points, or for JP a
            // CenterLine point, are taken, even for the end gates.
            SplitPoint sp = GetSplit(args, false);

            if (sp != null)
            {
                TestSettings.ClearVisionTestSplit.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.ClearVisionLeftHandDriveGate);
            }

            // Cleared in every outcome, including when no start point was found, so the LoadSplits
            // command becomes available again.
            LoadingSplits = false;
        }

        private void ClearVisionTestRightHandSplitLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null)
            {
                TestSettings.ClearVisionTestRightHandSplit.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.ClearVisionRightHandDriveGate);
            }

            LoadingSplits = false;
        }

        private void CentreLineTestSplitLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null)
            {
                switch (ConfigType)
                {
                    case "JP":
                        // JP keeps the centreline gate on the selected vehicle: a new
                        // VirtualGateDefinition is built from the split while keeping the current
                        // gate width, so a vehicle must be selected. The standard path updates the
                        // shared TestSettings gate in place.
                        Vehicles.SelectedItem.CentrelineTestSplit = new VirtualGateDefinition(sp, Vehicles.SelectedItem.CentrelineTestSplit.GateWidth);
                        break;
                    default:
                        TestSettings.CentrelineTestSplit.SetSplitPoint(sp);                        
                        break;
                }

                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.CentrelineLeftHandDriveGate);
            }

            LoadingSplits = false;
        }

        private void CentreLineTestRightHandSplitLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null)
            {
                TestSettings.CentrelineTestRightHandSplit.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.CentrelineRightHandDriveGate);
            }

            LoadingSplits = false;
        }

        private void SpeedoTestStartGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            // Speedometer gates are set only when TestSettings has a speedometer test. Otherwise
            // the split is dropped without a message, though LoadingSplits is still cleared.
            if (sp != null && TestSettings.SpeedometerTest != null)
            {
                TestSettings.SpeedometerTest.StartGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.SpeedoLeftHandStartGate);
            }

            LoadingSplits = false;
        }

        private void SpeedoTestEndGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.SpeedometerTest != null)
            {
                TestSettings.SpeedometerTest.EndGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.SpeedoLeftHandEndGate);
            }

            LoadingSplits = false;
        }

        private void SpeedoTestRightHandStartGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.SpeedometerTest != null)
            {
                TestSettings.SpeedometerTest.RightHandStartGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.SpeedoRightHandStartGate);
            }
           
            LoadingSplits = false;
        }

        private void SpeedoTestRightHandEndGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.SpeedometerTest != null)
            {
                TestSettings.SpeedometerTest.RightHandEndGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.SpeedoRightHandEndGate);
            }
            LoadingSplits = false;
        }

        private void BrakeTestStartGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            // Same rule for the brake gates: without a BrakeTest in TestSettings the loaded split
            // is discarded.
            if (sp != null && TestSettings.BrakeTest != null)
            {
                TestSettings.BrakeTest.StartGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.BrakeLeftHandStartGate);
            }

            LoadingSplits = false;
        }

        private void BrakeTestEndGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.BrakeTest != null)
            {
                TestSettings.BrakeTest.EndGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.BrakeLeftHandEndGate);
            }

            LoadingSplits = false;
        }

        private void BrakeTestRightHandStartGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.BrakeTest != null)
            {
                TestSettings.BrakeTest.RightHandStartGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.BrakeRightHandStartGate);
            }

            LoadingSplits = false;
        }

        private void BrakeTestRightHandEndGateLoaded(SplitFile.LoadCompleteEventArgs args)
        {
            SplitPoint sp = GetSplit(args, false);

            if (sp != null && TestSettings.BrakeTest != null)
            {
                TestSettings.BrakeTest.RightHandEndGate.SetSplitPoint(sp);
                SplitFileLoaded(args.TheFile.Name, Properties.GalviVan_JapanResources.BrakeRightHandEndGate);
            }

            LoadingSplits = false;
        }

        // Scans all split points and returns a copy of the chosen one, or null. Each Start point,
        // or Finish point when isEndGate is true, replaces any earlier choice, so the last match
        // wins. For JP a CenterLine point is taken only while nothing has been chosen yet, and any
        // later Start point replaces it. Example: Start A, CenterLine B, Start C gives C; in JP,
        // CenterLine B then Finish D gives B.
        private SplitPoint GetSplit(SplitFile.LoadCompleteEventArgs args, bool isEndGate)
        {
            SplitPoint splitPoint = null;

            if (args != null & args.SplitPoints != null)
            {
                foreach (SplitPoint sp in args.SplitPoints)
                {
                    if (sp.Type == SplitType.Start || (isEndGate && sp.Type == SplitType.Finish))
                    {
                        splitPoint = new SplitPoint(sp);
                    }
                    else if (ConfigType == "JP" && splitPoint == null && sp.Type == SplitType.CenterLine)
                    {
                        splitPoint = new SplitPoint(sp);
                    }
                }
            }

            return splitPoint;
        }

        private bool CanExecuteAddUser(object param)
        {
            // There is room only if the current data plus one more user structure is strictly less
            // than the configuration area. Example: with 15866 bytes available, 15000 used and 900
            // per user, 15866 - 15900 = -34, so Add is disabled; an exact fit also disables it.
            return _configurationDataSize - (GetConfigurationDataSize() + Users.RequiredStructureSize()) > 0;
        }

        private void ExecuteAddUser(object param)
        {
            UserDefinition userDefinition = new UserDefinition();
            userDefinition.Name = Properties.GalviVan_JapanResources.NewUser;
            Users.Defined.Add(userDefinition);
            // The new entry is appended and selected. Its collection change already refreshes
            // commands through the constructor's subscription, and the explicit refresh here runs
            // after the selection is set.
            Users.SelectedItem = Users.Defined[Users.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteRemoveUser(object param)
        {
            // Entries with a null Name are excluded throughout this class, so they cannot be
            // removed or copied.
            return Users.SelectedItem != null && Users.SelectedItem.Name != null;
        }

        private void ExecuteRemoveUser(object param)
        {
            Users.Defined.Remove(Users.SelectedItem);
        }

        private bool CanExecuteAddEcu(object param)
        {
            return _configurationDataSize - (GetConfigurationDataSize() + Ecu.RequiredStructureSize()) > 0;
        }

        private void ExecuteAddEcu(object param)
        {
            EcuDefinition ecuDefinition = new EcuDefinition();
            ecuDefinition.Name = Properties.GalviVan_JapanResources.NewEcu;
            Ecu.Defined.Add(ecuDefinition);
            Ecu.SelectedItem = Ecu.Defined[Ecu.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteCopyEcu(object param)
        {
            return Ecu.SelectedItem != null && Ecu.SelectedItem.Name != null && _configurationDataSize - (GetConfigurationDataSize() + Ecu.RequiredStructureSize()) > 0;
        }

        private void ExecuteCopyEcu(object param)
        {
            // Clone copies the selected definition and the copy-suffix resource is added to its
            // name. The copy goes to the end of the list and becomes the selection, subject to the
            // same capacity check as Add.
            EcuDefinition ecuDefinition = (EcuDefinition)Ecu.SelectedItem.Clone();
            ecuDefinition.Name += Properties.GalviVan_JapanResources.CopySuffix;
            Ecu.Defined.Add(ecuDefinition);
            Ecu.SelectedItem = Ecu.Defined[Ecu.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteRemoveEcu(object param)
        {
            bool canRemove = Ecu.SelectedItem != null && Ecu.SelectedItem.Name != null;

            // For an Ecu to be able to be removed, it must not be in use!
            if (canRemove)
            {
                // Check all the Obd Requests aren't using this Ecu
                foreach (ObdRequestDefinition obdRequest in ObdRequest.Defined.Where(it => it != null && it.Name != null))
                {
                    // The comparison is by reference, so only OBD requests holding this exact ECU
                    // instance block removal. VIN extraction and vehicles are not consulted here.
                    if (obdRequest.Ecu == Ecu.SelectedItem)
                    {
                        canRemove = false;
                        break;
                    }
                }
            }

            return canRemove;
        }

        private void ExecuteRemoveEcu(object param)
        {
            // The index is taken before removal so the selection can move to the item that slides
            // into the same slot, to the last item when the removed one was last, or to null when
            // the list becomes empty. Example: removing index 2 of 4 selects the former index 3.
            int removedIndex = Ecu.Defined.IndexOf(Ecu.SelectedItem);

            // Ensure none of the VinExtractionDefinitions are pointing to the Ecu we are being removed
            for (int i = 0; i < vinExtractionList.Defined.Length; ++i)
            {
                // VIN extraction entries that point at the ECU being removed are redirected to the
                // first entry of the ECU list as it stands before the removal.
                if (vinExtractionList.Defined[i].Ecu == Ecu.SelectedItem)
                {
                    vinExtractionList.Defined[i].Ecu = Ecu.Defined[0];
                }
            }

            Ecu.Defined.Remove(Ecu.SelectedItem);
            Ecu.SelectedItem = Ecu.Defined.ElementAtOrDefault(removedIndex) ?? Ecu.Defined.LastOrDefault();
        }

        private bool CanExecuteAddVehicle(object param)
        {
            // Vehicles use their own structure size in the same strictly-positive capacity formula
            // as users and ECUs.
            return _configurationDataSize - (GetConfigurationDataSize() + Vehicles.RequiredStructureSize()) > 0;
        }

        private void ExecuteAddVehicle(object param)
        {
            VehicleDefinition vehicleDefinition = new VehicleDefinition(DisplayUnits, SubType, ConfigType);
            vehicleDefinition.Name = Properties.GalviVan_JapanResources.NewVehicle;

            // JP vehicles start from fixed metric defaults converted into the current display
            // units: a 50 m gate, 25 m pre-start, 150 m test distance and 1 m drift each way,
            // initial speed 60 with tolerance 10 on the km/h-to-user scale, and heading 0 with
            // tolerance 5. The displayUnits field is non-null here because the DisplayUnits
            // property was read to construct the vehicle.
            if (ConfigType == "JP")
            {
                vehicleDefinition.CentrelineTestSplit.GateWidth = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits(50, displayUnits.DistanceUnits);
                vehicleDefinition.CentrelineTestPreStartDistance = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits(25, displayUnits.DistanceUnits);
                vehicleDefinition.CentrelineTestDistance = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits(150, displayUnits.DistanceUnits);
                vehicleDefinition.CentrelineDrift = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits(1, displayUnits.DistanceUnits);
                vehicleDefinition.CentrelineDriftNegative = DataSource.GpsUnitsConverter.DistanceMetresToUserUnits(1, displayUnits.DistanceUnits);
                vehicleDefinition.CentrelineInitialSpeed = new ToleranceValue(60, 10, DataSource.GpsUnitsConverter.SpeedKmhToUserUnitsScale(displayUnits.SpeedUnits));
                vehicleDefinition.CentrelineInitialHeading = new ToleranceValue(0, 5, 1);
                vehicleDefinition.CentrelineInitialDeviationTolerance = 5;

                vehicleDefinition.CentrelineHeadingRateOfChangeTolerance = 10;
                vehicleDefinition.CalculateLocalHeading = true;
                vehicleDefinition.CentreLineDriverInterferenceValueKmh = 20;
                vehicleDefinition.CentreLineDriverInterferenceValueSeconds = 12;
                vehicleDefinition.SelectedMaskType = VinMaskType.Asterisk;
            }

            Vehicles.Defined.Add(vehicleDefinition);
            Vehicles.SelectedItem = Vehicles.Defined[Vehicles.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteCopyVehicle(object param)
        {
            return Vehicles.SelectedItem != null && Vehicles.SelectedItem.Name != null && _configurationDataSize - (GetConfigurationDataSize() + Vehicles.RequiredStructureSize()) > 0;
        }

        private void ExecuteCopyVehicle(object param)
        {
            VehicleDefinition vehicleDefinition = (VehicleDefinition)Vehicles.SelectedItem.Clone();
            vehicleDefinition.Name += Properties.GalviVan_JapanResources.CopySuffix;
            Vehicles.Defined.Add(vehicleDefinition);
            Vehicles.SelectedItem = Vehicles.Defined[Vehicles.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteRemoveVehicle(object param)
        {
            return Vehicles.SelectedItem != null && Vehicles.SelectedItem.Name != null;
        }

        private void ExecuteRemoveVehicle(object param)
        {
            int removedIndex = Vehicles.Defined.IndexOf(Vehicles.SelectedItem);
            Vehicles.Defined.Remove(Vehicles.SelectedItem);
            // Uses the same selection fallback as ECU removal: the item now at the old index, then
            // the last item, then null.
            Vehicles.SelectedItem = Vehicles.Defined.ElementAtOrDefault(removedIndex) ?? Vehicles.Defined.LastOrDefault();
        }

        private bool CanExecuteAddBroadcastRequest(object param)
        {
            return _configurationDataSize - (GetConfigurationDataSize() + BroadcastRequest.RequiredStructureSize()) > 0;
        }

        private void ExecuteAddBroadcastRequest(object param)
        {
            BroadcastRequestDefinition broadcastRequestDefinition = new BroadcastRequestDefinition();
            broadcastRequestDefinition.Name = Properties.GalviVan_JapanResources.NewBroadcast;
            BroadcastRequest.Defined.Add(broadcastRequestDefinition);
            BroadcastRequest.SelectedItem = BroadcastRequest.Defined[BroadcastRequest.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteCopyBroadcastRequest(object param)
        {
            return BroadcastRequest.SelectedItem != null && BroadcastRequest.SelectedItem.Name != null && _configurationDataSize - (GetConfigurationDataSize() + BroadcastRequest.RequiredStructureSize()) > 0;
        }

        private void ExecuteCopyBroadcastRequest(object param)
        {
            BroadcastRequestDefinition broadcastRequestDefinition = (BroadcastRequestDefinition)BroadcastRequest.SelectedItem.Clone();
            broadcastRequestDefinition.Name += Properties.GalviVan_JapanResources.CopySuffix;
            BroadcastRequest.Defined.Add(broadcastRequestDefinition);
            BroadcastRequest.SelectedItem = BroadcastRequest.Defined[BroadcastRequest.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteRemoveBroadcastRequest(object param)
        {
            // CheckRequestDefinitionInUse returns true when the request is not referenced. The
            // command is therefore enabled only for a named request that no vehicle uses and that
            // is not the current ignition test.
            return BroadcastRequest.SelectedItem != null && BroadcastRequest.SelectedItem.Name != null && CheckRequestDefinitionInUse(BroadcastRequest.SelectedItem) && IgnitionTest != BroadcastRequest.SelectedItem;
        }

        private void ExecuteRemoveBroadcastRequest(object param)
        {
            int removedIndex = BroadcastRequest.Defined.IndexOf(BroadcastRequest.SelectedItem);
            BroadcastRequest.Defined.Remove(BroadcastRequest.SelectedItem);
            BroadcastRequest.SelectedItem = BroadcastRequest.Defined.ElementAtOrDefault(removedIndex) ?? BroadcastRequest.Defined.LastOrDefault();
        }

        private bool CanExecuteAddObdRequest(object param)
        {
            return _configurationDataSize - (GetConfigurationDataSize() + ObdRequest.RequiredStructureSize()) > 0;
        }

        private void ExecuteAddObdRequest(object param)
        {
            ObdRequestDefinition obdRequestDefinition = new ObdRequestDefinition();
            obdRequestDefinition.Name = Properties.GalviVan_JapanResources.NewObdRequest;
            ObdRequest.Defined.Add(obdRequestDefinition);
            ObdRequest.SelectedItem = ObdRequest.Defined[ObdRequest.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteCopyObdRequest(object param)
        {
            return ObdRequest.SelectedItem != null && ObdRequest.SelectedItem.Name != null && _configurationDataSize - (GetConfigurationDataSize() + ObdRequest.RequiredStructureSize()) > 0;
        }

        private void ExecuteCopyObdRequest(object param)
        {
            ObdRequestDefinition obdRequestDefinition = (ObdRequestDefinition)ObdRequest.SelectedItem.Clone();
            obdRequestDefinition.Name += Properties.GalviVan_JapanResources.CopySuffix;
            ObdRequest.Defined.Add(obdRequestDefinition);
            ObdRequest.SelectedItem = ObdRequest.Defined[ObdRequest.Defined.Count - 1];
            CommandHelper.RefreshCommands();
        }

        private bool CanExecuteRemoveObdRequest(object param)
        {
            // An OBD definition is removable only when no named vehicle uses it in either power
            // back door slot; the other vehicle request slots are not checked for OBD definitions.
            return ObdRequest.SelectedItem != null && ObdRequest.SelectedItem.Name != null && CheckObdDefinitionInUse(ObdRequest.SelectedItem);
        }

        private void ExecuteRemoveObdRequest(object param)
        {
            int removedIndex = ObdRequest.Defined.IndexOf(ObdRequest.SelectedItem);
            ObdRequest.Defined.Remove(ObdRequest.SelectedItem);
            ObdRequest.SelectedItem = ObdRequest.Defined.ElementAtOrDefault(removedIndex) ?? ObdRequest.Defined.LastOrDefault();
        }

        // Returns true when the request may be removed: it is non-null and no named vehicle
        // references it, by reference equality, in any of the eleven test slots listed below.
        private bool CheckRequestDefinitionInUse(RequestDefinition request)
        {
            bool canRemove = request != null;

            // Need to check all the vehicle defines aren't using this request
            if (canRemove)
            {
                foreach (VehicleDefinition vehicleDefinition in Vehicles.Defined.Where(it => it != null && it.Name != null))
                {
                    if (vehicleDefinition.BatteryVoltageTest == request
                        || vehicleDefinition.FrontLeftTyrePressureTest == request
                        || vehicleDefinition.FrontRightTyrePressureTest == request
                        || vehicleDefinition.RearLeftTyrePressureTest == request
                        || vehicleDefinition.RearRightTyrePressureTest == request
                        || vehicleDefinition.RpmTest == request
                        || vehicleDefinition.SteeringAngleTest == request
                        || vehicleDefinition.VehicleSpeedTest == request
                        || vehicleDefinition.IgnitionTest == request
                        || vehicleDefinition.BrakePedalTest == request
                        || vehicleDefinition.HandbrakeTest == request)
                    {
                        canRemove = false;
                        break;
                    }
                }
            }

            return canRemove;
        }

        // Same contract as CheckRequestDefinitionInUse, but covering only the two power back door
        // slots.
        private bool CheckObdDefinitionInUse(RequestDefinition request)
        {
            bool canRemove = request != null;

            // Need to check the OBD for the powerback door definitions aren't using this request
            if (canRemove)
            {
                foreach (VehicleDefinition vehicleDefinition in Vehicles.Defined.Where(v => v != null && v.Name != null))
                {
                    if (vehicleDefinition.PowerBackDoorOpenClosedState == request || vehicleDefinition.PowerBackDoorMonitorCalibration == request)
                    {
                        canRemove = false;
                        break;
                    }
                }
            }

            return canRemove;
        }

        private bool CanExecuteConfigureWiFi(object param)
        {
            // Requires an idle, open port and a unit with internet or radio, so a unit of any
            // other SubType never enables this command.
            return !IsBusy && Port.IsOpen && (HasInternet || HasRadio);
        }

        private bool UpdateInternetSettings()
        {
            // Four uploads in a fixed order: address block, DHCP mode, option character, then
            // manual settings. The && chain stops at the first failed upload, so later blocks are
            // not sent and the method returns false.
            return Port.UploadToUnit_StandardProtocol(InternetSettings.AddressLocation, InternetSettings.GetData(), true)
                && Port.UploadToUnit_StandardProtocol(InternetSettings.DhcpAddressLocation, InternetSettings.GetDhcpMode(), true)
                && Port.UploadToUnit_StandardProtocol(InternetSettings.WifiOptCharLocation, new List<byte> { InternetSettings.WifiOptChar }, true)
                && Port.UploadToUnit_StandardProtocol(InternetSettings.ManualSettingsAddressLocation, InternetSettings.GetManualData(), true);
        }

        private bool UpdateRadioSettings()
        {
            // Radio units need only their single settings block uploaded before configuring.
            return Port.UploadToUnit_StandardProtocol(RadioSettings.AddressLocation, RadioSettings.GetData(), true);
        }

        private void ExecuteConfigureWiFi(object param)
        {
            IsBusy = true;

            bool result = true;
            // The status is cleared first, so it shows as unknown while the configure runs. This
            // task does not set it from the configure result.
            WiFiStatus = null;
            Task.Factory.StartNew(delegate
            {
                // Internet units upload their settings and radio units theirs, and the unit is
                // told to configure only after the upload succeeds, with a progress text chosen by
                // unit type. Any upload failure leads straight to the fail message.
                if ((HasInternet && UpdateInternetSettings()) || (HasRadio && UpdateRadioSettings()))
                {
                    result = Port.ConfigureWiFi_StandardProtocol(HasInternet ? Properties.GalviVan_JapanResources.ConfiguringWifi : Properties.GalviVan_JapanResources.ConfiguringRadio);
                }
                else
                {
                    result = false;
                }

                // Let the user know what is going on
                if (HasInternet)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(result ? Properties.GalviVan_JapanResources.ConfigureWiFiOK : Properties.GalviVan_JapanResources.ConfigureWiFiFail, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
                }
                else if (HasRadio)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(result ? Properties.GalviVan_JapanResources.ConfigureRadioOK : Properties.GalviVan_JapanResources.ConfigureRadioFail, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
                }

                IsBusy = false;
            });
        }

        private bool CanExecuteStatusCheck(object param)
        {
            // Unlike the configure and test-message commands, this one does not require internet
            // or radio support. The progress text falls back to the radio wording whenever
            // HasInternet is false.
            return !IsBusy && Port.IsOpen;
        }

        private void ExecuteStatusCheck(object param)
        {
            IsBusy = true;
            Task.Factory.StartNew(delegate
            {
                // The reply is assigned through WiFiStatus so it is also pushed into
                // InternetSettings. The assignment runs on the task thread.
                WiFiStatus = Port.WiFiStatusCheck_StandardProtocol(HasInternet ? Properties.GalviVan_JapanResources.CheckingWifiStatus : Properties.GalviVan_JapanResources.CheckingRadioStatus);
                IsBusy = false;
            });
        }

        private bool CanExecuteSendTestMessage(object param)
        {
            return !IsBusy && Port.IsOpen && (HasInternet || HasRadio);
        }

        private void ExecuteSendTestMessage(object param)
        {
            IsBusy = true;
            Task.Factory.StartNew(delegate
            {
                // The transmit-test result becomes the new WiFiStatus, and its Value selects the
                // OK or fail message for the unit type.
                WiFiStatus = Port.WiFiTxTest_StandardProtocol(Properties.GalviVan_JapanResources.SendingTestMessage);

                if (HasInternet)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(WiFiStatus.Value ? Properties.GalviVan_JapanResources.WiFiTestMessageOK : Properties.GalviVan_JapanResources.WiFiTestMessageFail, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
                }
                else if (HasRadio)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(WiFiStatus.Value ? Properties.GalviVan_JapanResources.RadioTestMessageOK : Properties.GalviVan_JapanResources.RadioTestMessageFail, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
                }

                IsBusy = false;
            });
        }

        #endregion Command methods
    }
}
