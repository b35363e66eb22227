/*
 * Manages one connection session between the application and a serial-attached unit: it opens the
 * port, identifies the unit, reads its EEPROM and picks a matching plug-in module and view from
 * the MEF catalog. A connect attempt starts with the GetModule command, runs on a background task
 * through WaitForCanInformation into GetModuleConnected, and marshals user messages and the Module
 * and View results back to the WPF dispatcher. When the protocol cannot be detected, the user can
 * start a baud-rate search, which loops through DetectUnit and CheckBaudRateOk until a unit
 * answers, the user cancels or no untried rate is left. Shared state such as UnitInfo, Data,
 * DetectedProtocolType and BaudRatesTried carries results between these steps, and the Disconnect
 * command tears the session down again. A bool-returning ModuleDiscovered event lets a host take
 * over once a unit type is known.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using NLog;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Permissions;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.VBox.Setup.Properties;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
// ModuleSetup imports Melmevo.DataSource, which has a Resources class too: its texts are this part's.
using Resources = Melmevo.VBox.Setup.Properties.Resources;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Exported both by type and under the "ModuleSetup" contract name; NonShared means each import
    /// gets its own instance, with its own session state.
    /// </summary>
    [Export]
    [Export("ModuleSetup")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ModuleSetup : BasePropertyChanged
    {
        #region Constants

        /// <summary>
        /// Passed as the Disconnect command parameter to mark a disconnect caused by the
        /// application closing; ExecuteDisconnect compares it with string.Equals, so the match is
        /// case-sensitive.
        /// </summary>
        public const string ClosingString = "closing";

        #endregion

        private static Logger Logger = LogManager.GetCurrentClassLogger();

        #region Constructors
        
        /// <summary>
        /// MEF uses this constructor and supplies the port exported under the "ComPort" contract;
        /// every other member reads and drives the port through Port.
        /// </summary>
        [ImportingConstructor]
        public ModuleSetup([Import("ComPort")] ComPort port)
        {
            Port = port;
            BaudRatesTried = new List<SerialBaudRate>();
            // The permission file and the customer file are both read once, here;
            // SupportedFunctions keeps its own array of the same length as the one the customer
            // file returned.
            Permissions = PermissionsFile.LoadPermissionFile();
            PermissionsFile.LoadCustomerFile(out int[] supportedFunctions, readExtraFunctions: true, Assembly.GetAssembly(typeof(ModuleSetup)));
            SupportedFunctions = new int[supportedFunctions.Length];
            for (int i = 0; i < supportedFunctions.Length; i++)
            {
                SupportedFunctions[i] = supportedFunctions[i];
            }
            supportedFunctions = null;
            // Auto-connect: when the list of COM ports changes and AutoConnect is on, pick a
            // listed, available USB port and connect to it. Nothing happens while the port details
            // are still being refreshed, so a half-built list is never used.
            Port.PropertyChanged += (s, e) =>
            {
                if (UserSettings.AutoConnect && string.Equals(e.PropertyName, nameof(Port.ComPorts)))
                {
                    if (!Port.IsRefreshingPortDetails)
                    {
                        // The first pass only considers USB ports other than the currently named
                        // one, so a newly plugged unit is preferred over the port already in use.
                        string portName = string.Empty;
                        List<MelmevoPort> melmevoPorts = Port.GetAllMelmevoUsbPorts();                        
                        foreach (MelmevoPort _port in melmevoPorts.Where(p => !string.Equals(p.PortName, Port.Name)))
                        {
                            foreach (AvailablePort availablePort in Port.ComPorts.Where(i => string.Equals(i.Name, _port.PortName) && i.IsAvailable))
                            {
                                portName = availablePort.Name;
                                break;
                            }
                        }

                        // Only if no other port qualifies is the current port itself taken, which
                        // reconnects after that same port reappears in the list.
                        if (string.IsNullOrEmpty(portName))
                        {
                            foreach (MelmevoPort _port in melmevoPorts.Where(p => string.Equals(p.PortName, Port.Name)))
                            {
                                foreach (AvailablePort availablePort in Port.ComPorts.Where(i => string.Equals(i.Name, _port.PortName) && i.IsAvailable))
                                {
                                    portName = availablePort.Name;
                                    break;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(portName))
                        {
                            // Reopening is skipped when the chosen port is already open under the
                            // same name; a bool parameter tells ExecuteGetModule that the call
                            // comes from auto-connect rather than a button press.
                            if (!Port.IsOpen || !string.Equals(Port.Name, portName))
                            {
                                Port.Open(portName);
                                if (GetModule.CanExecute(null))
                                {
                                    GetModule.Execute(false);
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Lets code outside MEF build a session on a named port; with discoverUnit set, GetModule
        /// only identifies the unit and hands it to ModuleDiscovered instead of loading a module.
        /// </summary>
        public ModuleSetup(string portName, bool discoverUnit) : this(new ComPort(portName))
        {
            this.discoverUnit = discoverUnit;
        }

        #endregion

        #region DLL Imports

        /// <summary>
        /// Plug-in module factories; each CreateExport call makes a new instance, and the
        /// metadata's UnitType entries pack the unit type in the high byte and the sub type in the
        /// low byte.
        /// </summary>
        [ImportMany(AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
        private IEnumerable<ExportFactory<IMelmevoModule, IMelmevoModuleAttribute>> ModulesDll { get; set; }

        /// <summary>
        /// Plug-in views, keyed by the same packed unit type and sub type values as ModulesDll;
        /// Lazy means a view control is only built when its Value is first read.
        /// </summary>
        [ImportMany(AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
        private IEnumerable<Lazy<Control, IMelmevoModuleUIAttribute>> ViewsDll { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// False as soon as any command-line argument starts with "COM" (in any case), i.e. when
        /// the port was given on the command line; one such argument is enough to return false.
        /// </summary>
        public bool DisconnectSupported
        {
            get
            {
                bool result = true;
                foreach(string arg in Environment.GetCommandLineArgs().Where(a => a.StartsWith("COM", StringComparison.OrdinalIgnoreCase)))
                {
                    result = false;
                    break;
                }
                return result;
            }
        }

        public SupportedPermissions.Permission Permissions { get; private set; }

        public int[] SupportedFunctions { get; private set; }

        private List<byte> supportedUnitTypes;
        /// <summary>
        /// Built on first use from the plug-in metadata and cached afterwards; GetModuleConnected
        /// only loads modules for unit types in this list.
        /// </summary>
        private List<byte> SupportedUnitTypes
        {
            get
            {
                return supportedUnitTypes ?? (supportedUnitTypes = GetSupportedUnitTypes());
            }

            set
            {
                supportedUnitTypes = value;
            }
        }

        public ComPort Port { get; set; }

        private IMelmevoModule module;
        /// <summary>
        /// Setting a module also resolves its view and marks the session as having connected once;
        /// setting null clears an existing view. Either way, listeners of Module and
        /// IsConnectedToModule are notified.
        /// </summary>
        public IMelmevoModule Module
        {
            get
            {
                return module;
            }

            set
            {
                module = value;
                if (module != null)
                {
                    HasEverBeenConnectedToModule = true;
                    View = GetView(module);
                }
                else
                {
                    if (view != null)
                    {
                        View = null;
                    }
                }

                RaisePropertyChanged(nameof(Module));
                RaisePropertyChanged(nameof(IsConnectedToModule));
            }
        }

        public string ModulesDefinitionFile
        {
            get
            {
                return Modules.ModuleDefinitionXMLFile;
            }

            set
            {
                Modules.ModuleDefinitionXMLFile = value;
            }
        }

        private Control view;
        public Control View
        {
            get
            {
                return view;
            }

            // The assignment and its notification run on the UI thread through a blocking Invoke,
            // so background tasks can set View. Without a current WPF Application the value is not
            // stored at all.
            set
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        view = value;
                        RaisePropertyChanged(nameof(View));
                    }));
                }
            }
        }

        private bool retrievingModule;
        public bool RetrievingModule
        {
            get
            {
                return retrievingModule;
            }

            // The update is queued with BeginInvoke, so the field, its notification and the
            // refresh of every command's CanExecute state take effect only when the dispatcher
            // runs it, not at the moment of assignment.
            set
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    retrievingModule = value;
                    RaisePropertyChanged(nameof(RetrievingModule));
                    CommandHelper.RefreshCommands();
                }));
            }

        }

        private bool hasEverBeenConnectedToModule;
        /// <summary>
        /// Set by the Module setter and cleared only by DisconnectFromUnit; while it is true,
        /// GetModuleConnected loads a module only for a button press or when AutoConnect is on.
        /// </summary>
        public bool HasEverBeenConnectedToModule
        {
            get
            {
                return hasEverBeenConnectedToModule;
            }

            private set
            {
                hasEverBeenConnectedToModule = value;
                RaisePropertyChanged(nameof(HasEverBeenConnectedToModule));
            }
        }

        private UnitInformation unitInfo;
        /// <summary>
        /// Never returns null: when the field is null, a new empty UnitInformation is created and
        /// kept, which is how setting it to null resets it.
        /// </summary>
        public UnitInformation UnitInfo
        {
            get
            {
                return unitInfo ?? (unitInfo = new UnitInformation());
            }

            set
            {
                unitInfo = value;
            }
        }
        private UserSettings userSettings;
        public UserSettings UserSettings
        {
            get
            {
                return userSettings ?? (userSettings = new UserSettings());
            }
        }

        private byte[] data;
        public bool IsConnectedToModule
        {
            get
            {
                return Module != null;
            }
        }

        private Nullable<bool> failedToConnectToUnit;
        /// <summary>
        /// Three states: null while an attempt is under way (ExecuteGetModule clears it), true once
        /// an attempt ends without a module, false when a module was loaded.
        /// </summary>
        public Nullable<bool> FailedToConnectToUnit
        {
            get
            {
                return failedToConnectToUnit;
            }

            set
            {
                failedToConnectToUnit = value;
                RaisePropertyChanged(nameof(FailedToConnectToUnit));
            }
        }

        private string requestedPortName;
        /// <summary>
        /// Cleared whenever a connection error message is dismissed, when ModuleDiscovered declines
        /// a unit, and on disconnect.
        /// </summary>
        public string RequestedPortName
        {
            get
            {
                return requestedPortName;
            }

            set
            {
                requestedPortName = value;
                RaisePropertyChanged(nameof(RequestedPortName));
            }
        }

        public bool IsOfflineModeOnly { get; set; }

        /// <summary>
        /// Holds the EEPROM image downloaded from the unit or loaded from a settings file; it reads
        /// as an empty array rather than null before anything is stored.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return data ?? (data = new byte[0]);
            }

            private set
            {
                data = value;
            }
        }

        /// <summary>
        /// Hands a protocol found by GetModuleConnectedUnitInfo or DetectUnit on to
        /// GetModuleConnected, which then skips detection; GetModuleConnected resets it to 0 once
        /// used.
        /// </summary>
        public ProtocolTypes DetectedProtocolType { get; set; }

        /// <summary>
        /// Rates that the auto-detect search must not try again; AutoDetectBaudRate preloads it
        /// with rates to skip, and each probe adds the rate it tested.
        /// </summary>
        private List<SerialBaudRate> BaudRatesTried { get; set; }

        private bool IsAutoDetectingBaudRate { get; set; }

        /// <summary>
        /// Set when the user presses the cancel button of the auto-detect message; CheckBaudRateOk
        /// then stops the search at its next pass.
        /// </summary>
        private bool CancelAutoDetectBaudRateRequested { get; set; }
        
        private bool isRecreatingModule;
        /// <summary>
        /// While true, ExecuteGetModule keeps the port open and leaves UnitInfo alone, so a module
        /// can be rebuilt for the unit already connected.
        /// </summary>
        public bool IsRecreatingModule
        {
            get
            {
                return isRecreatingModule;
            }

            private set
            {
                isRecreatingModule = value;
            }
        }

        /// <summary>
        /// The bool result is the subscriber's answer: true accepts the discovered unit, false (or
        /// no subscriber) makes the caller show an error.
        /// </summary>
        public delegate bool ModuleDiscoveredEventHandler(object sender, EventArgs e);

        public event ModuleDiscoveredEventHandler ModuleDiscovered;

        public event EventHandler ModuleDisconnected;

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Rebuilds the current module for the same unit from new data while keeping the original
        /// EEPROM image: it is read from the old module before the rebuild and written into the new
        /// one afterwards. Nothing happens when no module is loaded; UnitInfo must hold a unit type
        /// and sub type.
        /// </summary>
        public void RecreateModule(byte[] data)
        {
            if (Module != null)
            {
                this.data = data;
                Port.SetQuiet_StandardProtocol(true, false, true);
                IsRecreatingModule = true;
                byte[] originalEeprom = module.GetOriginalEeprom();
                // Packs unit type into the high byte and sub type into the low byte; for unit type
                // 5 and sub type 'B' (66) this gives 5 * 256 + 66 = 1346. A short parameter
                // selects the offline build path of ExecuteGetModule, which runs synchronously
                // here.
                GetModule.Execute((short)((UnitInfo.UnitType.Value << 8) | UnitInfo.SubType.Value));
                module.SetOriginalEeprom(originalEeprom);
            }
        }

        #endregion

        #region ComPort

        /// <summary>
        /// The port's own open command decides, but opening is also refused while a module is being
        /// retrieved.
        /// </summary>
        private bool CanOpenPort(object param)
        {
            return !RetrievingModule && Port.OpenPort.CanExecute(param);
        }

        private ICommand openPort;
        public ICommand OpenPort
        {
            get
            {
                return openPort ?? (openPort = new MelmevoCommand(Port.OpenPort.Execute,
                                                                    CanOpenPort));
            }
        }

        #endregion

        #region GetModule

        private bool discoverUnit;
        private ICommand getModule;
        /// <summary>
        /// With discoverUnit set, the command only identifies the unit (ExecuteGetModuleUnitInfo);
        /// otherwise it runs the full connect (ExecuteGetModule) and the command is kept in the
        /// field.
        /// </summary>
        public ICommand GetModule
        {
            get
            {
                return getModule ?? (discoverUnit ? new MelmevoCommand(ExecuteGetModuleUnitInfo,
                                                                         CanExecuteGetModule) : 
                                                    getModule = new MelmevoCommand(ExecuteGetModule,
                                                                                     CanExecuteGetModule));                
            }
        }

        /// <summary>
        /// A short parameter builds a module from a given unit type without talking to a unit, so
        /// it does not need an open port; no kind of parameter is allowed while a retrieval is
        /// running.
        /// </summary>
        private bool CanExecuteGetModule(object param)
        {
            return (Port.IsOpen || param is short) && !RetrievingModule;
        }

        /// <summary>
        /// The parameter chooses the path: null runs a live connect, a bool marks a live connect
        /// from auto-connect, and a short builds a module offline for the packed unit type and sub
        /// type. Any other type only resets the auto-detect and failure state.
        /// </summary>
        private void ExecuteGetModule(object param)
        {
            bool isFromAutoConnect = param is bool;
            IsAutoDetectingBaudRate = false;
            CancelAutoDetectBaudRateRequested = false;
            FailedToConnectToUnit = null;
            if (isFromAutoConnect)
            {
                param = null;
            }

            if (param == null || param is short)
            {
                this.RetrievingModule = true;
                if (param == null)
                {                    
                    BaudRatesTried.Clear();
                    // Live detection blocks on serial traffic, so it runs on a background task;
                    // the cleared BaudRatesTried list starts any later baud-rate search from
                    // scratch.
                    Task.Factory.StartNew(() => WaitForCanInformation(Port, isFromAutoConnect));
                }
                else
                {
                    this.Module = null;
                    short requiredUnitType = (short)param;
                    bool portWasOpen = false;
                    // For a plain offline build the port is closed and UnitInfo is replaced with a
                    // fixed serial number plus the unit type and sub type unpacked from the
                    // parameter. A recreate keeps both, because RecreateModule works on the unit
                    // already connected.
                    if (!IsRecreatingModule)
                    {
                        portWasOpen = Port.IsOpen;
                        Port.Close();
                        UnitInfo = new UnitInformation()
                        {
                            SerialNumber = 12345,
                            UnitType = (byte)((short)param >> 8),
                            SubType = (char)(byte)(short)param,
                        };
                    }

                    // RetrieveModule returns null when no plug-in matches, and the
                    // SetUnitInformation call that follows is then skipped.
                    IMelmevoModule module = RetrieveModule(requiredUnitType);                    
                    module?.SetUnitInformation((short)(requiredUnitType >> 8), (byte)requiredUnitType);
                    this.Module = module;

                    this.FailedToConnectToUnit = (this.Module == null);
                    this.IsRecreatingModule = false;
                    this.RetrievingModule = false;
                    // Restores the port state from before the offline build; portWasOpen stays
                    // false during a recreate, because the port was never closed then.
                    if (portWasOpen)
                    {
                        Port.Open();
                    }
                }
            }
        }

        /// <summary>
        /// Discovery mode only reacts to a null parameter; bool and short parameters do nothing
        /// here.
        /// </summary>
        private void ExecuteGetModuleUnitInfo(object param)
        {            
            if (param == null)
            {
                BaudRatesTried.Clear();
                GetModuleConnectedUnitInfo(Port);
            }
        }

        /// <summary>
        /// Picks the plug-in view for the module's unit type: a view listing the exact sub type is
        /// taken, and otherwise one listing the unit type's default sub type from the module
        /// definitions, or null when neither exists.
        /// </summary>
        private Control GetView(IMelmevoModule Module)
        {
            Logger.Debug("GetView Module={0}", Module.UnitType);
            Control ui = null;
            byte _defaultSubType = 0;

            // With no definition for the unit type, the default sub type stays 0, so a view
            // listing sub type 0 then acts as the fallback.
            ModuleDefinition def = Melmevo.Core.Modules.List.FirstOrDefault(m => m.UnitType == Module.UnitType);
            if (def != null)
            {
                _defaultSubType = def.DefaultSubType.Value;
            }

            // Reading a Lazy view's Value creates a WPF control, which has to happen on the UI
            // thread, so the whole search runs in a blocking dispatcher Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Logger.Debug("Checking view");
                foreach (Lazy<Control, IMelmevoModuleUIAttribute> item in ViewsDll)
                {
                    if (item.Metadata.UnitType.Length > 0)
                    {
                        foreach (short s in item.Metadata.UnitType)
                        {
                            // The high byte must equal the unit type; the low byte is then
                            // compared with the sub type. An exact match sets ui and leaves that
                            // view's list, while a default-sub-type match only fills ui if nothing
                            // is set yet.
                            if (s >> 8 == Module.UnitType)
                            {
                                Logger.Debug("View has matching unit type");
                                if ((byte)s == Module.SubType)
                                {
                                    Logger.Debug("View has matching sub type");
                                    ui = item.Value;
                                    break;
                                }
                                else if ((byte)s == _defaultSubType && ui == null)
                                {
                                    Logger.Debug("Setting default view");
                                    ui = item.Value;
                                }
                            }
                        }
                    }
                }
            }));
            Logger.Debug("GetView ui ={0}", ui == null);
            return ui;
        }

        /// <summary>
        /// Asks an open port without a frame error which protocol the unit speaks, passing unitInfo
        /// along to the port call. Returns true for any non-zero protocol; when the port cannot be
        /// asked, protocolType stays at its default and the result is false.
        /// </summary>
        private static bool GetProtocolType(ComPort port, UnitInformation unitInfo, out ProtocolTypes protocolType)
        {
            protocolType = default(ProtocolTypes);
            if (port.IsOpen & !port.HasFrameError)
            {
                port.SetQuiet_StandardProtocol(true, false, true);
                protocolType = port.GetProtocolType(unitInfo);
            }

            return protocolType != 0;
        }

        /// <summary>
        /// Discovery-mode identification: on a background task it detects the protocol and checks
        /// whether a unit type came back. If so, the unit is offered to ModuleDiscovered; if not,
        /// it falls back to the full GetModuleConnected path, reusing the detected protocol through
        /// DetectedProtocolType.
        /// </summary>
        private void GetModuleConnectedUnitInfo(ComPort port)
        {
            if (!port.RequestingCanChannelInformation)
            {
                Logger.Debug("GetModuleConnected().");
                ProtocolTypes protocolType = DetectedProtocolType;
                // Setting null makes the next read of UnitInfo return a fresh, empty
                // UnitInformation, so no stale type from an earlier unit is left over.
                UnitInfo = null;
                Task.Factory.StartNew(() =>
                {
                    GetProtocolType(Port, UnitInfo, out protocolType);
                    DetectedProtocolType = protocolType;
                    if (UnitInfo.UnitType.HasValue)
                    {
                        // This serial query stays on the background thread; only its result
                        // travels into the dispatcher callback.
                        bool IMUIsSynchronisning = port.IsImuSynchronising_StandardProtocol();

                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // While the unit reports it is synchronising, its unit type is
                            // replaced with 0 before the handler sees it, and a refused unit then
                            // gets a busy message instead of a communication error.
                            if (IMUIsSynchronisning)
                            {
                                UnitInfo.UnitType = 0;
                            }
                            if (!OnModuleDiscovered(EventArgs.Empty))
                            {
                                RequestedPortName = null;
                                DisplayConnectionErrorMessage(IMUIsSynchronisning ? Melmevo.VBox.Setup.Properties.Resources.VBoxIsBusy + Environment.NewLine
                                                                                  + Melmevo.VBox.Setup.Properties.Resources.PleaseTryAgain
                                                                                  : Melmevo.VBox.Setup.Properties.Resources.LibraryNotFound,
                                                              communicationError: !IMUIsSynchronisning);
                            }
                        }), DispatcherPriority.Background);
                    }
                    else
                    {
                        GetModuleConnected(Port, false);
                    }
                });
            }
        }

        /// <summary>
        /// Returns false when nothing is subscribed; with several subscribers, a multicast delegate
        /// returns the last handler's result.
        /// </summary>
        private bool OnModuleDiscovered(EventArgs e)
        {
            ModuleDiscoveredEventHandler handler = ModuleDiscovered;
            return (handler != null) && handler(this, e);
        }

        private void OnModuleDisconnected(EventArgs e)
        {
            ModuleDisconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Main connect routine, run off the UI thread. It detects the protocol (unless
        /// DetectedProtocolType already holds one), downloads the EEPROM of a supported unit and
        /// loads the matching module. On failure it shows one message or offers a baud-rate search.
        /// The local flag records whether a message was sent, because those messages set
        /// FailedToConnectToUnit only once dismissed.
        /// </summary>
        private void GetModuleConnected(ComPort port, bool isFromButtonPress)
        {
            bool DisplayConnectionErrorMessageCalled = false;

            if (!port.RequestingCanChannelInformation)
            {
                Logger.Debug("GetModuleConnected().");
                ProtocolTypes protocolType = DetectedProtocolType;

                // Detection is skipped when a protocol was handed over and UnitInfo is set;
                // otherwise GetProtocolType must find a non-zero protocol for the connect to go
                // on.
                if ((protocolType != 0 && UnitInfo != null) || (protocolType == 0 && GetProtocolType(Port, UnitInfo, out protocolType)))
                {
                    // Clearing the handed-over protocol makes the next attempt detect again
                    // instead of reusing a stale value.
                    DetectedProtocolType = 0;
                    Logger.Debug("Unit detected type = {0} subtype= {1}", UnitInfo.UnitType, UnitInfo.SubType);
                    if (UnitInfo.UnitType != null)
                    {
                        // When a host subscribes to ModuleDiscovered, it decides what happens with
                        // the unit, and no EEPROM is read or module loaded here.
                        if (ModuleDiscovered != null)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (!OnModuleDiscovered(EventArgs.Empty))
                                {
                                    RequestedPortName = null;
                                    DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.LibraryNotFound);
                                }
                            }), DispatcherPriority.Background);
                        }
                        else if (SupportedUnitTypes.Contains(UnitInfo.UnitType.Value) && (isFromButtonPress || !HasEverBeenConnectedToModule || UserSettings.AutoConnect))
                        {
                            // Only unit types some plug-in supports get past this point, and only
                            // for a button press, a session that has never connected or an enabled
                            // AutoConnect; in any other case the module stays as it is. The old
                            // module is cleared first.
                            Module = null;
                            bool found = false;                            
                            // Every path in this loop ends with break, so only the first module
                            // definition for the unit type is processed; found records that at
                            // least one exists.
                            foreach (ModuleDefinition def in Melmevo.Core.Modules.List.Where(m => m.UnitType == UnitInfo.UnitType))
                            {
                                found = true;
                                // A definition with no EEPROM size cannot be read, so the unit
                                // counts as not supported.
                                if (def.SizeOfEeprom > 0)
                                {
                                    if (((ModuleFunctions)def.ModuleFunctions & ModuleFunctions.CloseFileEachSession) == ModuleFunctions.CloseFileEachSession)
                                    {
                                        Port.CloseLogFile(true, false, true);
                                    }

                                    if (((ModuleFunctions)def.ModuleFunctions & ModuleFunctions.Gps) == ModuleFunctions.Gps)
                                    {
                                        // For units with the Gps flag the GPS engine is stopped
                                        // and CAN rescanned before the EEPROM is read, except for
                                        // the unit type and sub type combinations tested here; the
                                        // rescan is further skipped where the IsVBox3iV3 or
                                        // IsVbox3iAdas checks match.
                                        if (!(UnitInfo.UnitType == 0x3C && (UnitInfo.SubType == 'S' || UnitInfo.SubType == 's')))
                                        {
                                            Logger.Debug("Stopping GPS engine");
                                            Port.StopGPS(true, true);
                                            Logger.Debug("GPS stopped");
                                            Logger.Debug("Rescanning CAN");
                                            if(!UnitInfo.UnitType.GetValueOrDefault().IsVBox3iV3(UnitInfo.SubType.GetValueOrDefault()) && !UnitInfo.UnitType.GetValueOrDefault().IsVbox3iAdas(UnitInfo.SubType.GetValueOrDefault(), Vb3iFirmware.V3))
                                                port.ReScanCan(protocolType);
                                            Logger.Debug("CAN scan complete");
                                        }
                                    }
                                    
                                    // Post-decrement allows at most three extra downloads:
                                    // retryCount goes 3, 2, 1 and the test fails at 0. A short
                                    // answer thus gets up to four downloads in all, with 500 ms
                                    // between them.
                                    byte retryCount = 3;
                                    int sizeOfEeprom = def.GetSizeOfEeprom((byte)UnitInfo.SubType.Value);
                                    Logger.Debug("Downloading EEPROM");
                                    Data = port.DownloadEEPROM(protocolType, 0, sizeOfEeprom).ToArray();
                                    while (retryCount-- != 0 && (Data.Length != sizeOfEeprom))
                                    {
                                        //Check the length of returned data.  If no data, then resend, as FIRMWARE will be streaming
                                        //(As of FAST API Version 4.0.x should not happen)
                                        System.Threading.Thread.Sleep(500);
                                        Data = port.DownloadEEPROM(protocolType, 0, sizeOfEeprom).ToArray();
                                    }

                                    Logger.Debug("EEPROM download complete");

                                    // Only a complete image is used; any other length is reported
                                    // as a download error.
                                    if (Data.Length == sizeOfEeprom)
                                    {
                                        if (((ModuleFunctions)def.ModuleFunctions & ModuleFunctions.IMU) == ModuleFunctions.IMU)
                                        {
                                            // For IMU units, data is read only when bits 1 and 2
                                            // (mask 6) of the byte at offset 0x540 are both clear;
                                            // otherwise the connect stops with a message and no
                                            // module is loaded.
                                            if((Data[0x540] & 6) != 0)
                                            { 
                                                //if in a communication mode other than RS232 then can't communicate                                                
                                                DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.UnitNotInStandAloneMode);
                                                Logger.Debug("Unit needs to be in stand alone mode.");
                                            }
                                        }

                                        if (DisplayConnectionErrorMessageCalled)
                                        {
                                            break;
                                        }
                                        Logger.Debug("RetrieveModule(), required unit type = {0} sub type ={1}", UnitInfo.UnitType.Value, UnitInfo.SubType.Value);
                                        // Packs unit type and sub type the same way
                                        // ExecuteGetModule expects, e.g. 5 and 'B' (66) give 1346;
                                        // RetrieveModule returns null when no plug-in lists that
                                        // unit type with a usable sub type.
                                        Module = RetrieveModule((short)(UnitInfo.UnitType.Value << 8 | (short)UnitInfo.SubType.Value));

                                        if (Module != null)
                                        {

                                            if (((ModuleFunctions)def.ModuleFunctions & ModuleFunctions.CloseFileEachSession) == ModuleFunctions.CloseFileEachSession)
                                            {
                                                Module.CloseLogFile(false, Port);
                                            }

                                            Module.RestartSerialComms(Port);
                                        }

                                        Logger.Debug("RetrieveModule() complete, found library = {0}", def == null);
                                        break;
                                    }
                                    else
                                    {
                                        DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.EepromDownloadError);
                                        Logger.Debug("Error occurred whilst downloading EEPROM.");
                                        break;
                                    }
                                }
                                else
                                {
                                    DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.UnitNotSupported);
                                    Logger.Debug("Invalid EEPROM size.");
                                    break;
                                }
                            }

                            // Two distinct failures: no definition at all for the unit type, or a
                            // definition but no plug-in module. The second one also asks for the
                            // port to be closed once the message is dismissed, and is skipped when
                            // an earlier message was already shown.
                            if (!found)
                            {
                                DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.UnknownUnit);
                                Logger.Debug("Unknown unit detected Unit type = {0} sub type = {1}.", UnitInfo.UnitType.Value, UnitInfo.SubType.Value);
                            }
                            else if (Module == null && !DisplayConnectionErrorMessageCalled)
                            {
                                DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.LibraryNotFound, true, true);
                                Logger.Debug("Unable to locate a corresponding library for the unit found Unit type = {0} sub type = {1}.", UnitInfo.UnitType.Value, UnitInfo.SubType.Value);
                            }
                        }
                    }
                    else
                    {
                        DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.LibraryNotFound);
                        Logger.Debug("Unable to locate a corresponding library for the unit found Unit type = {0} sub type = {1}.", UnitInfo.UnitType, UnitInfo.SubType);
                    }                    
                }
                else
                {
                    // Protocol detection failed, so any module still loaded is disposed and
                    // cleared before the user is told.
                    if (Module != null)
                    {
                        module.Dispose();
                    }

                    Module = null;
                    if(IsAutoDetectingBaudRate)
                    {
                        Logger.Debug("Unable to establish communications with unit.");
                        DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.CommunicationErrorPowerCycleUnit);
                        Port.ClosePort.Execute(null);
                    }
                    else
                    {
                        // Outside an auto-detect run the user is asked whether to search for the
                        // baud rate: Yes starts AutoDetectBaudRate on the UI thread, No closes the
                        // port and marks the attempt as failed.
                        MessageBoxMessage message = new MessageBoxMessage((MessageBoxResult res) =>
                        {
                            if (res == MessageBoxResult.Yes)
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(AutoDetectBaudRate));
                            }
                            else
                            {
                                Port.ClosePort.Execute(null);
                                FailedToConnectToUnit = true;
                            }
                        })
                        {
                            Buttons = MessageBoxButton.YesNo,
                            DefaultResult = MessageBoxResult.No,
                            Title = Melmevo.VBox.Setup.Properties.Resources.Information,
                            Text = Melmevo.VBox.Setup.Properties.Resources.CommunicationError + Environment.NewLine +
                                   Melmevo.VBox.Setup.Properties.Resources.AutoDetectQuery,
                            CloseButtonVisibility = Visibility.Hidden
                        };
                        Messenger.Default.Send(message, "SlidingMessageBoxMessage");
                        // The answer callback decides FailedToConnectToUnit, so the flag is set
                        // here to keep the end of this method from setting it first.
                        DisplayConnectionErrorMessageCalled = true;
                    }
                }
                RaisePropertyChanged(nameof(IsConnectedToModule));

            }
            else
            {
                // The unit is busy reading CAN channel information, so nothing is asked of it; the
                // port is closed and the user is asked to try again.
                Module = null;
                DisplayConnectionErrorMessageCalled = DisplayConnectionErrorMessage(Melmevo.VBox.Setup.Properties.Resources.PortBusyRequestingCAN + Environment.NewLine +
                                                                 Melmevo.VBox.Setup.Properties.Resources.PleaseTryAgain);
                Logger.Debug("Unit is busy reading CAN information.");
                Port.ClosePort.Execute(null);
            }
            
            // Retrieval always ends here, success or not; when no message was shown, the result is
            // settled at once from whether a module was loaded.
            RetrievingModule = false;
            if (!DisplayConnectionErrorMessageCalled)
            {
                FailedToConnectToUnit = (Module == null);
                Logger.Debug("Connected to unit = {0}", Module != null);
            }
        }

        /// <summary>
        /// Sends an OK-only message through the messenger and returns true, so callers can store
        /// the result in their flag. The dismiss callback runs the requested follow-up: mark the
        /// attempt failed, clean up the port, and always clear RequestedPortName.
        /// </summary>
        private bool DisplayConnectionErrorMessage(string message, bool closeSoftwareRequired = true, bool disconnectFromModuleRequired = false, bool communicationError = true)
        {
            MessageBoxMessage msg = new MessageBoxMessage((MessageBoxResult res) =>
            {
                if(closeSoftwareRequired)
                {
                    FailedToConnectToUnit = true;
                }
                if (disconnectFromModuleRequired)
                {
                    Port.ClosePortAndCleanup();
                }
                RequestedPortName = null;
            })
                {
                    Buttons = MessageBoxButton.OK,
                    DefaultResult = MessageBoxResult.OK,
                    Title = Melmevo.VBox.Setup.Properties.Resources.Information,
                    Text = (communicationError ? Melmevo.VBox.Setup.Properties.Resources.CommunicationError + Environment.NewLine : string.Empty) + message,
                    CloseButtonVisibility = Visibility.Hidden,
                };
            Messenger.Default.Send(msg, "SlidingMessageBoxMessage");
            return true;
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Disconnecting needs a loaded module and no retrieval in progress.
        /// </summary>
        private bool CanDisconnect(object param)
        {
            return !RetrievingModule && IsConnectedToModule;
        }

        private ICommand disconnect;
        public ICommand Disconnect
        {
            get
            {
                return disconnect ?? (disconnect = new MelmevoCommand(ExecuteDisconnect,
                                                                        CanDisconnect));
            }
        }

        /// <summary>
        /// Does nothing unless the port is open. A true bool disconnects on a background task and
        /// then raises ModuleDisconnected on the UI thread, provided the dispatcher is not shutting
        /// down; ClosingString disconnects synchronously as an application close; any other value
        /// disconnects synchronously.
        /// </summary>
        private void ExecuteDisconnect(object closePort)
        {
            if (Port.IsOpen)
            {
                if (closePort is bool && (bool)closePort)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DisconnectFromUnit(closePort);
                        if (System.Windows.Application.Current != null && !System.Windows.Application.Current.Dispatcher.HasShutdownStarted)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OnModuleDisconnected(EventArgs.Empty);
                            }), DispatcherPriority.Loaded);
                        }
                    });
                }
                else
                {
                    if (closePort is string && string.Equals((string)closePort, ClosingString))
                    {
                       DisconnectFromUnit(true, isAppClosing: true);
                    }
                    else
                    {
                        DisconnectFromUnit(closePort);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the module is told it is closing, disposed, and then asked to restart the
        /// unit's serial comms before the port is cleaned up. Clearing HasEverBeenConnectedToModule
        /// lets the next connect load a module even without a button press.
        /// </summary>
        public void DisconnectFromUnit(object closePort, bool isAppClosing = false)
        {
            if(module != null)
            {
                module.SetIsClosing();
                module.Dispose();
                module.RestartSerialCommsOnExit(Port, isAppClosing, true);
            }
            Port.ClosePortAndCleanup();
            Module = null;
            HasEverBeenConnectedToModule = false;
            RequestedPortName = null;
        }

        /// <summary>
        /// Waits up to 20 seconds, polling every 5 ms, for the port to finish reading CAN channel
        /// information, and tells the user while it waits. GetModuleConnected then runs either way;
        /// if the port is still busy it reports that instead of connecting.
        /// </summary>
        private void WaitForCanInformation(ComPort port, bool isFromAutoConnect)
        {
            DateTime start = DateTime.Now;
            if (port.RequestingCanChannelInformation)
            {
                Logger.Debug("Waiting for unit to read CAN information.");
                Messenger.Default.Send(new InformationMessage(Melmevo.VBox.Setup.Properties.Resources.WaitingForCAN, Melmevo.VBox.Setup.Properties.Resources.Information), "SlidingInformationMessage");
            }

            while (port.RequestingCanChannelInformation)
            {
                System.Threading.Thread.Sleep(5);
                if (DateTime.Now - start > TimeSpan.FromSeconds(20))//don't want this loop to last more than 20 seconds
                {
                    Logger.Debug("Aborting wait for unit to read CAN information wait exceeds 20 seconds.");
                    break;
                }
            }

            // A connect that did not come from auto-connect counts as a button press, so
            // GetModuleConnected skips its gate on HasEverBeenConnectedToModule and AutoConnect.
            GetModuleConnected(Port, !isFromAutoConnect);
        }

        #endregion

        #region LoadSettingsFile

        private ICommand loadSettingsFile;
        public ICommand LoadSettingsFile
        {
            get
            {
                return loadSettingsFile ?? (loadSettingsFile = new MelmevoCommand(ExecuteLoadSettingsFile,
                                                                                    CanExecuteLoadSettingsFile));
            }
        }

        private bool CanExecuteLoadSettingsFile(object param)
        {
            return true;
        }

        /// <summary>
        /// Offline path: reads a chosen .BIN file into Data and loads the module for a fixed unit
        /// type, serial number and sub type 0. The Module setter then also resolves the view, as
        /// for a live unit.
        /// </summary>
        private void ExecuteLoadSettingsFile(object param)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = "Settings file (*.BIN)|*.BIN"
            };

            if (dialog.ShowDialog() == true)
            {
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Open))
                {
                    Data = new byte[stream.Length];
                    stream.Read(Data, 0, (int)stream.Length);
                    UnitInfo.UnitType = 0x3C;
                    UnitInfo.SerialNumber = 123456;
                    UnitInfo.SubType = '\0';
                    Module = RetrieveModule((short)(UnitInfo.UnitType.Value << 8 | (short)UnitInfo.SubType.Value));
                }
            }
        }

        #endregion

        #region Retrieving Modules

        /// <summary>
        /// Finds a plug-in for a packed unit type: an exact sub type match is created at once, and
        /// otherwise a fallback factory whose sub type is the definition's default sub type or 0xAA
        /// is remembered. Returns null when neither exists.
        /// </summary>
        private IMelmevoModule RetrieveModule(short requiredUnitType)
        {
            IMelmevoModule module = null;
            ExportFactory<IMelmevoModule, IMelmevoModuleAttribute> defaultModule = null;
            // The high byte is the unit type and the low byte the sub type: 1346 splits into 5 and
            // 66.
            byte _unitType = (byte)(requiredUnitType >> 8);
            byte _subType = (byte)requiredUnitType;
            byte _defaultSubType = 0;

            ModuleDefinition def = Melmevo.Core.Modules.List.FirstOrDefault(m => m.UnitType == _unitType);
            if (def != null)
            {
                _defaultSubType = def.DefaultSubType.Value;
            }

            foreach (ExportFactory<IMelmevoModule, IMelmevoModuleAttribute> item in ModulesDll)
            {
                if (module != null)
                {
                    break;
                }

                foreach(short s in item.Metadata.UnitType)
                {
                    if(s >> 8 == _unitType)
                    {
                        // An exact match creates the instance and stops the search. A fallback
                        // only records the factory, so only the module actually returned is ever
                        // created; a later fallback replaces an earlier one.
                        if ((byte)s == _subType)
                        {
                            Logger.Debug("Creating new instance of unit viewmodel.");
                            module = item.CreateExport().Value;
                            Logger.Debug("viewmodel created");
                            break;
                        }
                        else if (((byte)s == _defaultSubType || (byte)s == 0xAA) && module == null)
                        {
                            Logger.Debug("Creating default instance of unit viewmodel, to be used if better match is not found");
                            defaultModule = item;
                            Logger.Debug("default viewmodel created");
                        }
                    }
                }
            }

            // The fallback is created only when no exact match was found; as the factories are
            // NonShared, each call returns a new module instance.
            return module == null && defaultModule != null ? defaultModule.CreateExport().Value : module;
        }

        /// <summary>
        /// Collects the distinct high bytes of every plug-in's UnitType entries, e.g. entries 1346
        /// and 1347 both add unit type 5 once.
        /// </summary>
        private List<byte> GetSupportedUnitTypes()
        {
            List<byte> unitTypes = new List<byte>();
            foreach (ExportFactory<IMelmevoModule, IMelmevoModuleAttribute> item in ModulesDll)
            {
                foreach (short s in item.Metadata.UnitType)
                {
                    byte unitType = (byte)(s >> 8);
                    if (!unitTypes.Contains(unitType))
                    {
                        unitTypes.Add(unitType);
                    }
                }
            }
            return unitTypes;
        }
        #endregion

        #region Auto Connect

        /// <summary>
        /// Starts a baud-rate search on the open port. The rates added here, including the enum
        /// default, are marked as already tried, so CheckBaudRateOk never picks them from the enum.
        /// </summary>
        private void AutoDetectBaudRate()
        {
            Logger.Debug("AutoDetectBaudRate()");
            BaudRatesTried.Clear();
            BaudRatesTried.Add(default(SerialBaudRate));
            BaudRatesTried.Add(SerialBaudRate.Baud_600);
            BaudRatesTried.Add(SerialBaudRate.Baud_1200);
            BaudRatesTried.Add(SerialBaudRate.Baud_2400);
            BaudRatesTried.Add(SerialBaudRate.Baud_7200);
            BaudRatesTried.Add(SerialBaudRate.Baud_14400);
            BaudRatesTried.Add(SerialBaudRate.Baud_28800);
            BaudRatesTried.Add(SerialBaudRate.Baud_46800);
            BaudRatesTried.Add(SerialBaudRate.Baud_56000);
            BaudRatesTried.Add(SerialBaudRate.Baud_128000);
            BaudRatesTried.Add(SerialBaudRate.Baud_256000);
            BaudRatesTried.Add(SerialBaudRate.Baud_460800);
            BaudRatesTried.Add(SerialBaudRate.Baud_471420);
            BaudRatesTried.Add(SerialBaudRate.Baud_921600);
            BaudRatesTried.Add(SerialBaudRate.Baud_1000000);

            // The flag changes how GetModuleConnected reacts to a failed detection: it shows a
            // power-cycle message instead of offering a new search.
            IsAutoDetectingBaudRate = true;
            CancelAutoDetectBaudRateRequested = false;

            Task.Factory.StartNew(() => DetectUnit());
        }

        /// <summary>
        /// Tests the port's current baud rate on a background task, records it as tried and passes
        /// the result to CheckBaudRateOk on the UI thread.
        /// </summary>
        private void DetectUnit()
        {
            RetrievingModule = true;
            BaudRatesTried.Add(Port.BaudRate);
            ProtocolTypes protocolType;
            bool foundUnit = GetProtocolType(Port, unitInfo, out protocolType);
            DetectedProtocolType = protocolType;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action<bool>(CheckBaudRateOk), foundUnit);
        }

        /// <summary>
        /// Runs on the UI thread after each probe. On success it clears the pending search message,
        /// reports the rate and connects in the background. On failure it chooses the next rate,
        /// probes it if one is left and the search is not cancelled, or ends the search with a
        /// power-cycle message.
        /// </summary>
        private void CheckBaudRateOk(bool foundUnit)
        {
            bool displayConfirmation = false;
            MessageBoxMessage message;
            if (foundUnit)
            {
                message = new MessageBoxMessage(null)
                {
                    Buttons = MessageBoxButton.OK,
                    DefaultResult = MessageBoxResult.OK,
                    Title = null,
                    Text = null,
                    CloseButtonVisibility = Visibility.Hidden
                };

                Messenger.Default.Send(message, "SlidingMessageBoxMessage");
                Messenger.Default.Send(new InformationMessage(String.Format(Melmevo.VBox.Setup.Properties.Resources.BaudRateDetected, Port.BaudRate.LocalisedString(false)),
                         Melmevo.VBox.Setup.Properties.Resources.Information), "SlidingInformationMessage");
                Task.Factory.StartNew(() => GetModuleConnected(Port, true));
            }
            else
            {
                // Rate choice: 115200 first if it has not been tried, then the rate in the user
                // settings if it is a defined value and differs from the current rate, then the
                // first enum value not yet tried. If none is left, displayConfirmation stays false
                // and the search ends.
                SerialBaudRate newBaudRate = SerialBaudRate.Baud_115200;
                if (!BaudRatesTried.Contains(SerialBaudRate.Baud_115200))
                {
                    displayConfirmation = true;                    
                }
                else
                {
                    newBaudRate = Enum.IsDefined(typeof(SerialBaudRate), Port.UserSettings.BaudRate) ? (SerialBaudRate)Port.UserSettings.BaudRate : Port.BaudRate;
                    if (newBaudRate != Port.BaudRate)
                    {
                        displayConfirmation = true;
                    }
                    else
                    {
                        newBaudRate = SerialBaudRate.Baud_115200;
                        foreach (SerialBaudRate baudRate in ((SerialBaudRate[])Enum.GetValues(typeof(SerialBaudRate))))
                        {
                            if (!BaudRatesTried.Contains(baudRate))
                            {
                                newBaudRate = baudRate;
                                displayConfirmation = true;
                                break;
                            }
                        }
                    }
                }

                // Set even when the search is about to end; the end-of-search branch resets it to
                // 115200 anyway.
                Port.BaudRate = newBaudRate;

                if (Port.IsOpen)
                {
                    // Each further probe shows a message whose only button cancels the search; the
                    // cancel flag is only read on later passes, so a probe already started still
                    // finishes.
                    if (displayConfirmation && !CancelAutoDetectBaudRateRequested)
                    {
                        message = new MessageBoxMessage((MessageBoxResult res) =>
                        {
                            if (res == MessageBoxResult.OK)
                            {
                                CancelAutoDetectBaudRateRequested = true;
                            }
                        })
                            {
                                Buttons = MessageBoxButton.OK, //yes I know, pretty lame, but we want the box to go away..
                                OKButtonContent = Resources.Cancel,
                                DefaultResult = MessageBoxResult.OK,
                                Title = Melmevo.VBox.Setup.Properties.Resources.Information,
                                Text = String.Format(Melmevo.VBox.Setup.Properties.Resources.AutoDetectBaudRate,
                                                                 Port.BaudRate.LocalisedString(false)),
                                CloseButtonVisibility = Visibility.Hidden
                            };

                        Messenger.Default.Send(message, "SlidingMessageBoxMessage");
                        Task.Factory.StartNew(() => DetectUnit());
                    }

                    // Once cancelled, the search ends with the power-cycle message below.
                    if (CancelAutoDetectBaudRateRequested)
                    {
                        displayConfirmation = false;
                    }
                }
                else
                {
                    // With the port closed, the current rate is marked tried and the port reopened
                    // at 115200, after which the rate choice runs again.
                    if (displayConfirmation)
                    {
                        //Try opening port again...
                        BaudRatesTried.Add(Port.BaudRate);
                        Port.BaudRate = SerialBaudRate.Baud_115200;
                        Port.Open();
                        CheckBaudRateOk(false);
                    }
                }

                // Search over without a unit: all auto-detect state is reset, retrieval ends, the
                // port goes back to 115200 and closes, and dismissing the message marks the
                // attempt as failed.
                if (!displayConfirmation)
                {
                    IsAutoDetectingBaudRate = false;
                    CancelAutoDetectBaudRateRequested = false;
                    message = new MessageBoxMessage((MessageBoxResult res) =>
                    {
                        FailedToConnectToUnit = true;
                    })
                    {
                        Buttons = MessageBoxButton.OK,
                        DefaultResult = MessageBoxResult.OK,
                        Title = Melmevo.VBox.Setup.Properties.Resources.Information,
                        Text = Melmevo.VBox.Setup.Properties.Resources.CommunicationErrorPowerCycleUnit,
                        CloseButtonVisibility = Visibility.Hidden
                    };

                    Messenger.Default.Send(message, "SlidingMessageBoxMessage");
                    RetrievingModule = false;
                    Port.BaudRate = SerialBaudRate.Baud_115200;
                    Port.ClosePort.Execute(null);
                }
            }
        }
        #endregion

        #endregion
    }
}
