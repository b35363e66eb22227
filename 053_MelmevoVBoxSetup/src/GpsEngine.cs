/*
 * Models a unit's GPS engine for a setup UI: its dynamics (optimisation) level, DGPS settings,
 * internal slip-angle flag, information lines, and commands to send raw engine messages or cold
 * start it. Constructors turn the raw SMI byte and the low/medium/high byte values into an
 * Optimisation level. The PropertyHasChanged overloads do the reverse and write raw values back to
 * the caller through ref parameters. CheckForChanges pushes pending DGPS and optimisation edits to
 * the engine, with Dgps._mode and oldOptimisation as the last committed values. Message and
 * cold-start work runs on background tasks, and a port PropertyChanged handler ends a cold start
 * when data resumes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataTypes;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;



namespace Melmevo.VBox.Setup
{
    public partial class GpsEngine : Melmevo.Utilities.Win.BasePropertyChanged
    {
        /// <summary>
        /// Stays null until the AvailableMessages getter first runs; that getter fills it from the
        /// messages file in local application data.
        /// </summary>
        private ObservableCollection<string> availableMessages;

        private ICommand clearGpsResponse;

        private ICommand coldStart;

        /// <summary>
        /// Mode is the value being edited and _mode the last applied value; CheckForChanges
        /// compares the two to decide whether anything must be sent.
        /// </summary>
        private Dgps dgps;

        private string engineResponse;

        /// <summary>
        /// Lines appended to Information[0] after the contract information on every refresh; null
        /// when the caller passed none.
        /// </summary>
        private string[] extraInfo;

        private GpsEngineType engineType;

        /// <summary>
        /// One list per engine. UnitType.VBOX4 gets two slots and every other unit one; index 1 is
        /// filled only from the second engine's information.
        /// </summary>
        private ObservableCollection<string>[] information;

        private bool isBusy;

        private bool isInternalSlipAngleEnabled;

        /// <summary>
        /// Last committed optimisation. It stays null until the Optimisation setter first runs, and
        /// OptimistaionChanged reports false while it is null.
        /// </summary>
        private GpsOptimisation? oldOptimisation;

        private GpsOptimisation optimisation;

        /// <summary>
        /// Set by ColdStartGpsEngine and cleared either by the port event handler or by the timeout
        /// path.
        /// </summary>
        private bool performingColdStart;

        private ICommand sendMessage;

        private bool supportsInternalSlipAngle;

        private string utcTime;

        /// <summary>
        /// Target engine for messages typed in the UI; the first engine unless the user picks
        /// another.
        /// </summary>
        private GpsEngineNumber engineToSendMessageTo = GpsEngineNumber.GPS;

        /// <summary>
        /// Divisor the float PropertyHasChanged overload uses to turn stored bytes back into float
        /// SMI values; 1 leaves them unchanged.
        /// </summary>
        private float smiScaleFactor = 1f;

        /// <summary>
        /// Chains with all dynamics at zero, so SupportsOptimisation starts false and
        /// SetOptimisatomLevel changes nothing.
        /// </summary>
        public GpsEngine(MelmevoGpsModule unit, MelmevoModule.GetGpsRevisionCallBackDelegate getGpsRevision, string[] extraInfo) : this(unit, getGpsRevision, 0, 0, 0, 0)
        {
            if (extraInfo != null)
            {
                this.extraInfo = new string[extraInfo.Length];
                // Copies element by element so that later changes to the caller's array do not
                // show up in Information.
                for (int i = 0; i < extraInfo.Length; ++i)
                {
                    this.extraInfo[i] = extraInfo[i];
                }
            }
        }

        /// <summary>
        /// Passes the dynamics values through unchanged, with slip angle disabled and no DGPS
        /// settings.
        /// </summary>
        public GpsEngine(MelmevoGpsModule unit, MelmevoModule.GetGpsRevisionCallBackDelegate getGpsRevision, byte smiValue, byte lowDynamicsValue, byte mediumDynamicsValue, byte highDynamicsValue) : this(unit, getGpsRevision, smiValue, lowDynamicsValue, mediumDynamicsValue, highDynamicsValue, false, 0, null, null, null)
        {
        }

        /// <summary>
        /// Scales each float and truncates it to a byte before chaining. For example smiValue 2.5
        /// with factor 10 gives 25, and 2.57 also gives 25. The factor is stored after the chained
        /// constructor has run, so SetOptimisatomLevel compares already scaled bytes.
        /// </summary>
        public GpsEngine(MelmevoGpsModule unit, MelmevoModule.GetGpsRevisionCallBackDelegate getGpsRevision, float smiValue, float lowDynamicsValue, float mediumDynamicsValue, float highDynamicsValue, float smiScaleFactor) : this(unit, getGpsRevision, (byte)(smiValue * smiScaleFactor), (byte)(lowDynamicsValue * smiScaleFactor), (byte)(mediumDynamicsValue * smiScaleFactor), (byte)(highDynamicsValue * smiScaleFactor), false, 0, null, null, null)
        {
            // Kept so the float PropertyHasChanged overload can divide it back out.
            this.smiScaleFactor = smiScaleFactor;
        }

        public GpsEngine(MelmevoGpsModule unit, MelmevoModule.GetGpsRevisionCallBackDelegate getGpsRevision, byte smiValue, byte lowDynamicsValue, byte mediumDynamicsValue, byte highDynamicsValue, bool internalSlipEnabled, int internalSlipEnableAddress, sbyte? dgpsMode, uint? dgpsBaudRate, List<DgpsBaudRate> availableDgpsBaudRates, Type internalSlipEnableType = null, bool? isDualAntenna = null)
        {
            // Address and type that EnableDualAntennaMode uses when it writes the slip-enable
            // value to the unit.
            this.InternalSlipEnableAddress = internalSlipEnableAddress;
            this.InternalSlipEnableType = internalSlipEnableType;

            this.GpsRevisionCallback = getGpsRevision;
            this.AvailableDgpsBaudRate = availableDgpsBaudRates;
            // VBOX4 units get a second information list for the second engine.
            this.Information = new ObservableCollection<string>[unit.UnitType == (short)UnitType.VBOX4 ? 2 : 1];
            for (int i = 0; i < this.Information.Length; ++i)
            {
                this.Information[i] = new ObservableCollection<string>();
            }

            this.engineType = GpsEngineType.Unknown;
            this.vbox = unit;
            // Watches the unit's port for two jobs: ending a pending cold start when traffic
            // resumes, and refreshing UtcTime from live data.
            this.vbox.Port.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
            {
                // "VBoxData" and "NmeaData" always pass. "IsReceivingComms" passes only during a
                // cold start and only when it has just become true.
                if (string.Equals(e.PropertyName, "VBoxData") || string.Equals(e.PropertyName, "NmeaData") || (this.IsPerformingColdStart && string.Equals(e.PropertyName, "IsReceivingComms") && this.vbox.Port.IsReceivingComms))
                {
                    if (this.IsPerformingColdStart)
                    {
                        // Units flagged by VboxOrNmeaDataRequiredToEndColdstart end the cold start
                        // only on real data; all others also end it when comms simply resume.
                        if (!this.VboxOrNmeaDataRequiredToEndColdstart || string.Equals(e.PropertyName, "VBoxData") || string.Equals(e.PropertyName, "NmeaData"))
                        {
                            // Cleared before the task starts so that the polling loop in
                            // ColdStartGpsEngine exits and a later event does not run the
                            // completion again.
                            this.IsPerformingColdStart = false;
                            // OnAfterGpsColdStart runs off the event thread; command refresh and
                            // IsBusy are then pushed back through the unit's UI dispatcher.
                            Task.Factory.StartNew(delegate
                            {
                                this.vbox.OnAfterGpsColdStart();
                                this.vbox.UiDispatcher.Invoke(delegate
                                {
                                    this.SuggestInvalidateRequery();
                                    this.IsBusy = false;
                                });
                            });
                        }
                    }
                    // Only "VBoxData" carries a decoded UTC time, so NMEA events leave UtcTime
                    // untouched.
                    if (string.Equals(e.PropertyName, "VBoxData"))
                    {
                        // Update time used in GPS properties to reflect more accurate UTC
                        this.UtcTime = this.vbox.Port.VBoxData.UtcTime.ToString(TimeUnit.HoursMinutesSeconds);
                    }
                }
            };

            // Internal slip option supported by models with SXO or SXO -II dual antenna
            this.supportsInternalSlipAngle = isDualAntenna ?? (((this.vbox.UnitType == (int)UnitType.VBOXAutomotive) || (this.vbox.UnitType == (int)UnitType.VBOX3iADAS)) && ((this.vbox.SubType == (int)Vb3iFirmware.SXO) || (this.vbox.SubType == (int)Vb3iFirmware.SXO_RSW4) || ((this.vbox.SubType == (int)Vb3iFirmware.SXODualAntenna) || (this.vbox.SubType == (int)Vb3iFirmware.DFHighAccuracy) || (this.vbox.SubType == (int)Vb3iFirmware.SXO_ADAS))));
            // Stored directly without checking SupportsInternalSlipAngle; only the setter path
            // applies that check.
            this.isInternalSlipAngleEnabled = internalSlipEnabled;
            this.LowDynamics = lowDynamicsValue;
            this.MediumDynamics = mediumDynamicsValue;
            this.HighDynamics = highDynamicsValue;
            // Support is inferred from the values: any non-zero dynamics byte turns it on. Low 0,
            // medium 0, high 0 leaves optimisation unsupported and Optimisation at its default.
            this.SupportsOptimisation = (this.LowDynamics != 0) || (this.MediumDynamics != 0) || (this.HighDynamics != 0);
            // Must run after the three dynamics bytes are assigned, because it compares smiValue
            // against them.
            this.SetOptimisatomLevel(smiValue);
            if (dgpsMode != null)
            {
                // A mode number that DgpsMode does not define falls back to 0.
                var mode = (DgpsMode)(Enum.IsDefined(typeof(DgpsMode), (int)dgpsMode.Value) ? dgpsMode.Value : 0);
                // An undefined baud rate falls back to 115200. With no baud rate at all, the Dgps
                // is built without a baud rate or a list of rates.
                this.Dgps = dgpsBaudRate != null ? new Dgps(null, mode, (DgpsBaudRate)(Enum.IsDefined(typeof(DgpsBaudRate), (int)dgpsBaudRate.Value) ? (int)dgpsBaudRate.Value : 115200), availableDgpsBaudRates) : new Dgps(null, mode);
            }
        }

        /// <summary>
        /// Available Gps engines.
        /// </summary>
        public ReadOnlyCollection<GpsEngineNumber> AvailableGpsEngines { get; private set; }

        public ObservableCollection<string> AvailableMessages
        {
            get
            {
                // Lazy load: on first access every line of the messages file becomes one entry,
                // and the file is skipped if it does not exist.
                if (this.availableMessages == null)
                {
                    this.availableMessages = new ObservableCollection<string>();
                    if (File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo\\Gps messages.txt")))
                    {
                        string text = null;
                        using (TextReader reader = new StreamReader(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo\\Gps messages.txt")))
                        {
                            while ((text = reader.ReadLine()) != null)
                            {
                                this.availableMessages.Add(text);
                            }
                        }
                    }

                    // Hooked after loading so the initial reads do not rewrite the file. Each
                    // later add or remove saves the whole list again.
                    this.availableMessages.CollectionChanged += delegate(object s, NotifyCollectionChangedEventArgs e)
                    {
                        this.UpdateAvailableMessages();
                    };
                }

                return this.availableMessages;
            }

            set
            {
                // An assigned collection is used as given; the file load and the save hook apply
                // only when the getter creates the collection itself.
                this.availableMessages = value;
                this.RaisePropertyChanged("AvailableMessages");
            }
        }

        public bool CanSendMessageToGpsEngine
        {
            get
            {
                // The EngineType setter raises this name as well, so bindings re-evaluate whenever
                // the engine type changes.
                return (this.engineType != GpsEngineType.Unknown) && (this.engineType != GpsEngineType.uBloxNeo_7M);
            }
        }

        public ICommand ClearGpsResponse
        {
            get
            {
                // Created once on first access and reused afterwards, unless it is replaced
                // through the setter.
                return this.clearGpsResponse ??
                    (this.clearGpsResponse = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteClearGpsResonse, this.CanExecuteClearGpsResonse));
            }

            set
            {
                this.clearGpsResponse = value;
            }
        }

        public ICommand ColdStart
        {
            get
            {
                return this.coldStart ?? (this.coldStart = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteColdStart, this.CanExecuteColdStart));
            }

            set
            {
                this.coldStart = value;
            }
        }

        /// <summary>
        /// Gets the DGPS mode.
        /// Eg OmnistarXP 
        /// </summary>
        public Dgps Dgps
        {
            get
            {
                return this.dgps;
            }

            set
            {
                this.dgps = value;
                if (value != null)
                {
                    // Re-raises each Dgps change with a "Dgps" prefix. For example Mode becomes
                    // "DgpsMode", which the PropertyHasChanged overloads switch on.
                    this.dgps.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
                    {
                        this.RaisePropertyChanged("Dgps" + e.PropertyName);
                    };
                }

                this.RaisePropertyChanged("Dgps");
            }
        }

        /// <summary>
        /// Gets the response from the Gps engine.  This will be updated as soon as a new response is retrieved.
        /// </summary>
        public string EngineResponse
        {
            get { return this.engineResponse; }

            set
            {
                // Raises no notification when the same text is assigned again.
                if (this.engineResponse != value)
                {
                    this.engineResponse = value;
                    this.RaisePropertyChanged("EngineResponse");
                }
            }
        }

        public GpsEngineNumber EngineToSendMessageTo
        {
            get { return this.engineToSendMessageTo; }
            set
            {
                this.engineToSendMessageTo = value;
                this.RaisePropertyChanged("EngineToSendMessageTo");
            }
        }

        public GpsEngineType EngineType
        {
            get
            {
                return this.engineType;
            }

            private set
            {
                this.engineType = value;
                // The command's can-execute state depends on the engine type, so both names are
                // raised together.
                this.RaisePropertyChanged("EngineType");
                this.RaisePropertyChanged("CanSendMessageToGpsEngine");
            }
        }
        /// <summary>
        /// Set to true at the end of GetGpsEngineAndRevisionInformation, after the information
        /// lists have been rebuilt.
        /// </summary>
        public bool EngineTypeSet { get; private set; }

        public byte HighDynamics { get; private set; }

        public ObservableCollection<string>[] Information
        {
            get
            {
                return this.information;
            }

            set
            {
                this.information = value;
                this.RaisePropertyChanged("Information");
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            internal set
            {
                // The field changes at once, but the notification is posted asynchronously to the
                // application dispatcher, so this setter can be called from background tasks.
                this.isBusy = value;
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.RaisePropertyChanged("IsBusy")));
            }
        }

        public bool IsInternalSlipAngleEnabled
        {
            get { return this.isInternalSlipAngleEnabled; }
            set
            {
                // fromRcf false means the user is asked to confirm, and a unit upload may follow.
                this.SetIsInternalSlipAngleEnabled(value, false);
            }
        }

        /// <summary>
        /// Gets or sets the imu integration enabled property.  Note that this is only of use
        /// with Adas Vbox fw 5.8Aa06 or above, and will only work if the function is exposed 
        /// in the EEPROM, otherwise it will always return null.
        /// In order to use this property, IsImuIntegrtationEnabled will need to be assigned
        /// in the constructor of the Vbox definition file.
        /// </summary>
        public Func<bool> IsImuIntegrationEnabled { get; set; }

        public byte LowDynamics { get; private set; }

        public byte MediumDynamics { get; private set; }

        public GpsOptimisation Optimisation
        {
            get
            {
                return this.optimisation;
            }

            set
            {
                // Adds check that prevents user from changing optimisation to a lower mode than high if imu integration is enabled
                if (value != GpsOptimisation.High &&
                    IsImuIntegrationEnabled != null &&
                    IsImuIntegrationEnabled() &&
                    !this.vbox.IsLoadingSettings)
                {
                    this.vbox.ShowMessageBoxAlwaysOnTop(BaseModulesResources.ImuIntegrationRequiresHighDynamicsModeWarning + Environment.NewLine +
                                BaseModulesResources.DisableImuIntegrationBeforeChangingDynamicsMode,
                                                        BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

                    // Force the dynamics mode back to high otherwise the states become confused
                    value = GpsOptimisation.High;
                }

                // The first assignment ever also becomes the committed baseline, so constructing
                // the object does not count as a change.
                this.optimisation = value;
                this.RaisePropertyChanged("Optimisation");
                if (this.oldOptimisation == null)
                {
                    this.oldOptimisation = value;
                }
            }
        }

        public bool OptimistaionChanged
        {
            // Compares the current value with the committed baseline; it is false until a baseline
            // exists.
            get { return ((this.oldOptimisation != null) && !this.optimisation.Equals(this.oldOptimisation.Value)); }
        }

        public bool SupportsInternalSlipAngle
        {
            get
            {
                return this.supportsInternalSlipAngle;
            }

            private set
            {
                this.supportsInternalSlipAngle = value;
                this.RaisePropertyChanged("SupportsInternalSlipAngle");
            }
        }
        /// <summary>
        /// Set by the main constructor from the dynamics bytes, or forced on later through
        /// SetSupportsOptimisation.
        /// </summary>
        public bool SupportsOptimisation { get; internal set; }

        public ICommand SendMessage
        {
            get
            {
                return this.sendMessage ??
                    (this.sendMessage = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSendMessage, this.CanExecuteSendMessage));
            }

            set
            {
                this.sendMessage = value;
            }
        }

        /// <summary>
        /// Gets the real time local from the GPS.
        /// </summary>
        public string UtcTime
        {
            get
            {
                return this.utcTime;
            }

            set
            {
                if (this.utcTime != value)
                {
                    this.utcTime = value;
                    this.RaisePropertyChanged("UtcTime");
                }
            }
        }

        /// <summary>
        /// Gets the available DGPS baud rates (can be null).
        /// </summary>
        private List<DgpsBaudRate> AvailableDgpsBaudRate { get; set; }

        private List<string> GpsEngine2 { get; set; }

        private MelmevoModule.GetGpsRevisionCallBackDelegate GpsRevisionCallback { get; set; }

        private int InternalSlipEnableAddress { get; set; }

        private Type InternalSlipEnableType { get; set; }

        private bool IsPerformingColdStart
        {
            get
            {
                return this.performingColdStart;
            }

            set
            {
                // Stores only a real change and raises no notification; the can-execute methods
                // read it directly.
                if (this.performingColdStart != value)
                {
                    this.performingColdStart = value;
                }
            }
        }

        /// <summary>
        /// Set by ColdStartGpsEngine for unit types whose cold start may end only on VBox or NMEA
        /// data.
        /// </summary>
        private bool VboxOrNmeaDataRequiredToEndColdstart { get; set; }

        private MelmevoGpsModule vbox { get; set; }

        /// <summary>
        /// Gets the gps revision.
        /// </summary>
        /// <returns>The gps revision.</returns>
        public static GpsEngineType GetRevision(MelmevoGpsModule vbox, out string gpsRevision)
        {
            // Matches fixed substrings in order and stops at the first hit. More specific tags
            // come first because "DF5a" contains "DF5" and "DF3r" contains "DF3"; a "DF5a" string
            // checked against "DF5" first would be misclassed. Each hit also reads the
            // optimisation into vbox.Gps and replaces gpsRevision with the engine's own revision
            // text.
            gpsRevision = vbox.Port.GetGpsRevision();

            GpsEngineType type = GpsEngineType.Unknown;
            if (gpsRevision.Contains("SX2i"))
            {
                type = GpsEngineType.SPS565;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("SX2g"))
            {
                type = GpsEngineType.SPS883;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("DF5a"))
            {
                type = GpsEngineType.SPS992_DF5a;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
                // Any revision other than this exact string is classed as tight-lock capable.
                if (!string.Equals(gpsRevision, "19467463,20,1,19042019,01/01/1900,01/01/3081,5.9Aa08,0"))
                {
                    type = GpsEngineType.SPS992_DF5a_Tight_Lock_Capable;
                }
            }
            else if (gpsRevision.Contains("DF5"))
            {
                type = GpsEngineType.SPS992_DF5;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("DM3r") || gpsRevision.Contains("DF3r"))    // DF3r - Dual Frequency / Single Antenna, DM3r - Dual Antenna
            {
                // "DM3r" and "DF3r" share this engine type with the "DM4" branch below.
                type = GpsEngineType.SPS951_VBOX3;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("DF3")) // DF3 - Dual Frequency / Single Antenna
            {
                type = GpsEngineType.SPS951_SingleAntenna_VBox3;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("DM4"))
            {
                type = GpsEngineType.SPS951_VBOX3;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("SX2a"))
            {
                type = GpsEngineType.SPS751;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else if (gpsRevision.Contains("GX2a"))
            {
                type = GpsEngineType.SPS755;
                vbox.Gps.Optimisation = SxSl.GetOptimisation(vbox);
                SxSl.GetRevision(vbox, out gpsRevision, GpsEngineNumber.GPS);
            }
            else
            {
                // With no recognised tag the type follows from the unit type alone. Unit types not
                // listed stay Unknown, and the optimisation is not read.
                switch ((UnitType)vbox.UnitType)
                {
                    case UnitType.VBOX3i:
                    case UnitType.VBOX3i10:
                        type = GpsEngineType.SPS565;
                        break;
                    case UnitType.VBOXGPS:
                    case UnitType.VBoxIS:
                    case UnitType.VBOX4:
                        type = GpsEngineType.SPS851_VGPS;
                        break;
                    case UnitType.VBoxTT10Hz:
                    case UnitType.VBoxTT20Hz:
                        type = GpsEngineType.SPS801;
                        break;
                }
            }

            return type;
        }

        /// <summary>
        /// Reads the GPS engine type and revision information from the unit.
        /// </summary>
        public void Create()
        {
            // Get engine type and revision return the revision of GpsEngineFirmware for
            // given vbox this.Information information and prefix(Information why this is run).
            this.GetGpsEngineAndRevision();
        }

        /// <summary>
        /// This is called when a property has changed in GPS.
        /// </summary>
        /// <param name="smiValue">They Smi value.</param>
        /// <param name="e">The parameters for the changed property.</param>
        public void PropertyHasChanged(ref byte smiValue, PropertyChangedEventArgs e)
        {
            // Every property name is passed to CheckPropertyChange; only "Optimisation" writes
            // smiValue.
            if (!this.CheckPropertyChange(e.PropertyName, ref smiValue))
            {
                // This should not get here as all the properties in this class are handled in either
                // PropertyHasChanged or CheckPropertyChange.
                throw new ArgumentException("Unrecognised property name in class Gps - " + e.PropertyName);
            }
        }

        public void PropertyHasChanged(ref float smiValue, PropertyChangedEventArgs e)
        {
            // For OPC devices
            if (e.PropertyName == "Optimisation")
            {
                // For "Optimisation" the stored byte is divided by smiScaleFactor. For example
                // HighDynamics 25 with factor 10 gives 2.5, which reverses the constructor's
                // scaling apart from truncation.
                switch (this.Optimisation)
                {
                    case GpsOptimisation.Low:
                        smiValue = (this.LowDynamics / this.smiScaleFactor);
                        break;
                    case GpsOptimisation.Medium:
                        smiValue = (this.MediumDynamics / this.smiScaleFactor);
                        break;
                    case GpsOptimisation.High:
                        smiValue = (this.HighDynamics / this.smiScaleFactor);
                        break;
                }
                
                return;
            }

            // The byte overload of CheckPropertyChange is used only to check the name here, so the
            // value it writes is thrown away.
            byte tempValue = 0; //CR-64 no need of this value so we are passing temp value
            if (!this.CheckPropertyChange(e.PropertyName, ref tempValue))
            {
                // This should not get here as all the properties in this class are handled in either
                // PropertyHasChanged or CheckPropertyChange.
                throw new ArgumentException("Unrecognised property name in class Gps - " + e.PropertyName);
            }
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="smiValue">The SMI value.</param>
        /// <param name="isSlipEnabled">Indicates whether [slip enabled].</param>
        /// <param name="dgpsMode">The DGPS mode.</param>
        /// <param name="dgpsBaudRate">The DGPS baud rate.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        public void PropertyHasChanged(ref byte smiValue, ref byte isSlipEnabled, ref sbyte dgpsMode, ref uint dgpsBaudRate, PropertyChangedEventArgs e)
        {
            var properyChanged = true;
            // "UtcTime" skips the switch, so it is accepted and no output is changed.
            if (e.PropertyName != "UtcTime")
            {
                //In new VBoxAutomotiveBoil, we need the UTC time to be progressed in the setting tool. For that the UTCtime is getting stored in Gps_PropertyHasChanged
                switch (e.PropertyName)
                {
                    case "IsInternalSlipAngleEnabled":
                        if (this.SupportsInternalSlipAngle)
                        {
                            // The enabled flag is written as 0xFF and the disabled flag as 0x00.
                            isSlipEnabled = (byte)(this.IsInternalSlipAngleEnabled ? 0xff : 0x00);
                        }
                        else
                        {
                            // Changing the flag to false on a unit without support is accepted;
                            // only a true value throws.
                            if (this.IsInternalSlipAngleEnabled)
                            {
                                throw new ArgumentException("IGps:PropertyHasChanged() - IsInternalSlipAngleEnabled changed but unit does not SupportInternalSlipAngle.");
                            }
                        }
                        break;
                    case "DgpsMode":
                        // The unit-specific code from GetDgpsValue goes out. _mode then catches up
                        // so that CheckForChanges does not send the same change to the engine.
                        dgpsMode = this.GetDgpsValue(this.Dgps.Mode);
                        this.Dgps._mode = this.Dgps.Mode;
                        break;
                    case "DgpsBaudRate":
                        // Requires BaudRate to have a value; the baseline is advanced in the same
                        // way as the mode.
                        dgpsBaudRate = (uint)this.Dgps.BaudRate.Value;
                        this.Dgps._baudRate = this.Dgps.BaudRate;
                        break;
                    default:
                        // Every other name goes through CheckPropertyChange, which also writes the
                        // SMI byte for "Optimisation".
                        properyChanged = this.CheckPropertyChange(e.PropertyName, ref smiValue);
                        break;
                }
            }
            
            if (!properyChanged)
            {
                // This should not get here as all the properties in this class are handled in either
                // Gps_PropertyHasChanged or CheckPropertyChange.
                throw new ArgumentException("Unrecognised property name in class Gps - " + e.PropertyName);
            }
        }

        private sbyte GetDgpsValue(DgpsMode mode)
        {
            // Starts from the enum's own numeric value; only the two unit types below change it.
            sbyte dgpsConfigValue = (sbyte)mode;

            // On these two unit types three modes use different codes. For example RtkFloat
            // becomes 7 here, while on other units it keeps its enum value.
            if (this.vbox.UnitType == (short)UnitType.VBOXAutomotive || this.vbox.UnitType == (short)UnitType.VBOXPro)
            {

                // CR-293
                //EEPROM add 6(GPS High accuracy-RTK Fix And Float) 
                //CR- 189600
                switch (mode)
                {
                   
                    case DgpsMode.RtkFixed:
                        dgpsConfigValue = 6;
                        break;
                    case DgpsMode.RtkFloat:
                        dgpsConfigValue = 7;
                        break;
                    case DgpsMode.OmnistarHP:
                        dgpsConfigValue = 8;
                        break;
                }

            }
            return dgpsConfigValue;
        }
        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="smiValue">The SMI value.</param>
        /// <param name="isSlipEnabled">Indicates whether [slip enabled].</param>
        /// <param name="dgpsMode">The DGPS mode.</param>
        /// <param name="dgpsBaudRate">The DGPS baud rate.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        public void PropertyHasChanged(ref float smiValue, ref float isSlipEnabled, ref float dgpsMode, ref float dgpsBaudRate, PropertyChangedEventArgs e)
        {
            bool properyChanged = true;
            if (e.PropertyName != "UtcTime")
            {
                //In new VBoxAutomotiveBoil, we need the UTC time to be progressed in the setting tool. For that the UTCtime is getting stored in Gps_PropertyHasChanged
                switch (e.PropertyName)
                {
                    case "IsInternalSlipAngleEnabled":
                        if (this.SupportsInternalSlipAngle)
                        {
                            // The float form writes -1 for enabled and 0 for disabled, unlike the
                            // 0xFF used by the byte overload.
                            isSlipEnabled = Convert.ToSingle(this.IsInternalSlipAngleEnabled ? -1 : 0);
                        }
                        else
                        {
                            if (this.IsInternalSlipAngleEnabled)
                            {
                                throw new ArgumentException("IGps:PropertyHasChanged() - IsInternalSlipAngleEnabled changed but unit does not SupportInternalSlipAngle.");
                            }
                        }
                        break;
                    case "DgpsMode":
                        // Sends the raw enum value without GetDgpsValue's per-unit remapping.
                        dgpsMode = Convert.ToSingle((sbyte)this.Dgps.Mode);
                        this.Dgps._mode = this.Dgps.Mode;
                        break;
                    case "DgpsBaudRate":
                        dgpsBaudRate = Convert.ToSingle((uint)this.Dgps.BaudRate.Value);
                        this.Dgps._baudRate = this.Dgps.BaudRate;
                        break;
                    default:
                        // The float CheckPropertyChange converts the dynamics byte without
                        // dividing by smiScaleFactor.
                        properyChanged = this.CheckPropertyChange(e.PropertyName, ref smiValue);
                        break;
                }
            }

            if (!properyChanged)
            {
                // This should not get here as all the properties in this class are handled in either
                // Gps_PropertyHasChanged or CheckPropertyChange.
                throw new ArgumentException(string.Concat("Unrecognised property name in class Gps - ", e.PropertyName));
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="message">The message.</param>
        /// <returns>The response from the Gps engine.</returns>
        public string SendGPSMessage(ComPort port, string message, short unitType, byte firmwareRevision, GpsEngineType engineType, bool stopGPSRequired = true, GpsEngineNumber gpsEngineNumber = GpsEngineNumber.GPS)
        {
            byte[] temp;
            // The out buffer is filled by the port call inside SendMessageToGpsEngine.
            this.SendMessageToGpsEngine(port, message, unitType, firmwareRevision, engineType, out temp, stopGPSRequired, gpsEngineNumber);
            var response = new StringBuilder();

            // Each response byte becomes one char of the same code, so the text is built without
            // any encoding step.
            foreach (var t in temp)
            {
                response.Append((char)t);
            }

            return response.ToString();
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="message">The message.</param>
        /// <param name="response">The response from the Gps engine</param>
        public void SendGPSMessage(ComPort port, string message, short unitType, byte firmwareRevision, GpsEngineType engineType, out byte[] response, bool stopGPSRequired = true, GpsEngineNumber gpsEngineNumber = GpsEngineNumber.GPS)
        {
            // Same exchange as the string overload, but hands back the raw response bytes.
            this.SendMessageToGpsEngine(port, message, unitType, firmwareRevision, engineType, out response, stopGPSRequired, gpsEngineNumber);
        }

        private void SendMessageToGpsEngine(ComPort port, string message, short unitType, byte firmwareRevision, GpsEngineType engineType, out byte[] response, bool stopGPSRequired = true, GpsEngineNumber gpsEngineNumber = GpsEngineNumber.GPS)
        {
            // The earlier busy state is saved and restored at the end, so a caller that was
            // already busy stays busy afterwards.
            var isbusy = this.IsBusy;
            this.IsBusy = true;
            var quietcomms = false;

            if (this.vbox is ISupportsMelmevoCanModules)
            {
                // Units that support CAN modules never stop the engine for a message.
                stopGPSRequired = false;
            }

            var alwaysRunning = this.vbox as IGpsEngineAlwaysRunning;
            if (alwaysRunning != null)
            {
                // A unit that asks to keep its engine running can also turn the stop off, but
                // never turns it on.
                stopGPSRequired = stopGPSRequired && !alwaysRunning.KeepGpsEngineRunning;
            }

            if (stopGPSRequired)
            {
                // Quiet mode is requested only when data is streaming, and the saved flag makes
                // sure only that case is undone afterwards.
                quietcomms = port.IsReceivingComms;
                if (quietcomms)
                {
                    port.SetQuiet_StandardProtocol(true);
                }

                port.StopGPS();
            }

            // The first engine and the second engine use separate port calls.
            if (gpsEngineNumber == GpsEngineNumber.GPS)
            {
               port.SendGpsEngineMessage_StandardProtocol(message, unitType, engineType, firmwareRevision, out response);
            }
            else
            {
               port.SendGpsEngine2Message_StandardProtocol(message, unitType, engineType, firmwareRevision, out response);
            }

            if (stopGPSRequired)
            {
                // Restart happens before quiet mode is lifted, the reverse of the order used to
                // stop.
                RestartGpsEngine(port);
                if (quietcomms)
                {
                    port.SetQuiet_StandardProtocol(false);
                }
            }

            this.IsBusy = isbusy;
        }

        /// <summary>
        /// Sets the optimisatom level.
        /// </summary>
        /// <param name="smiValue">The SMI value.</param>
        public void SetOptimisatomLevel(byte smiValue)
        {
            // Maps a raw byte to a level: equal to LowDynamics gives Low, equal to HighDynamics
            // gives High, and anything else gives Medium. For example with 10/20/30, the value 10
            // gives Low, 30 gives High, and both 20 and 25 give Medium. If low equals high, Low
            // wins.
            if (this.SupportsOptimisation)
            {
                if (smiValue == this.LowDynamics)
                {
                    this.Optimisation = GpsOptimisation.Low;
                }
                else if (smiValue == this.HighDynamics)
                {
                    this.Optimisation = GpsOptimisation.High;
                }
                else
                {
                    this.Optimisation = GpsOptimisation.Medium;
                }

                // Resets the baseline so that a value just read from the unit is not reported as a
                // pending change. If the setter forced High, the baseline is High as well.
                this.oldOptimisation = this.Optimisation;
            }
        }

        public void SetSupportsOptimisation()
        {
            this.SupportsOptimisation = true;
            // Raised on the UI thread because this may be called from a background task.
            this.RaisePropertyChangedOnUI("SupportsOptimisation");
        }
        
        /// <summary>
        /// Checks for changes and sends them to the GPS engine.
        /// </summary>
        public void CheckForChanges()
        {
            // These two unit types take settings only through their configuration upload. Here the
            // baselines are simply brought up to date and nothing is sent.
            if (this.vbox.UnitType == (int)UnitType.VBOXTouch ||
              this.vbox.UnitType == (int)UnitType.VBOXVideoHD2)
            {
                if (!(this.Dgps is null))
                {
                    // _mode catches up with Mode so the change is no longer pending.
                    this.Dgps._mode = this.Dgps.Mode;
                }
                // Nothing needs to be changed as these are config settings
                // If these properties have been changed the new values will have been picked up when EEPROM is uploaded
                if (this.oldOptimisation != null)
                {
                    if (this.Optimisation != this.oldOptimisation.Value)
                    {
                        // Now that the oldOptimisation has been updated
                        this.oldOptimisation = this.Optimisation;
                        return;
                    }

                }
                return;
            }

            var commandSent =false;
            // Each engine type family has its own way of applying changes; a failed apply puts the
            // UI value back to the last committed one.
            switch (this.EngineType)
            {
                case GpsEngineType.Ashtech:
                    // A pending mode change is sent once. Success commits it; failure puts Mode
                    // back.
                    if (!(this.Dgps is null) && this.Dgps.Mode != this.Dgps._mode)
                    {
                        if (Ashtech.SetDgpsMode(this.vbox, this.Dgps.Mode))
                        {
                            this.Dgps._mode = this.Dgps.Mode;
                        }
                        else
                        {
                            this.Dgps.Mode = this.Dgps._mode;
                        }
                    }

                    // Optimisation is applied the same way, but only after a baseline exists.
                    if (this.oldOptimisation != null && this.Optimisation != this.oldOptimisation.Value)
                    {
                        if (Ashtech.SetOptimisation(this.vbox, this.Optimisation))
                        {
                            this.oldOptimisation = this.Optimisation;
                        }
                        else
                        {
                            this.Optimisation = this.oldOptimisation.Value;
                        }
                    }

                    break;
                case GpsEngineType.uBloxNeo_7M:
                    // This family applies DGPS changes only; any optimisation change is left to
                    // the catch-up after the switch.
                    if (!(this.Dgps is null) && this.Dgps.Mode != this.Dgps._mode)
                    {
                        if (UBlox.SetDgpsMode(this.vbox, this.Dgps.Mode))
                        {
                            this.Dgps._mode = this.Dgps.Mode;
                        }
                        else
                        {
                            this.Dgps.Mode = this.Dgps._mode;
                        }
                    }

                    break;
                case GpsEngineType.SPS565:
                case GpsEngineType.SPS751:
                case GpsEngineType.SPS801:
                case GpsEngineType.SPS851_VGPS:
                case GpsEngineType.SPS883:
                case GpsEngineType.SPS851_VBox4:
                case GpsEngineType.SPS951_SingleAntenna_VBox3:
                case GpsEngineType.SPS951_VBOX3:
                case GpsEngineType.SPS755:
                case GpsEngineType.SPS992_DF5a:
                case GpsEngineType.SPS992_DF5:
                case GpsEngineType.SPS992_DF5a_Tight_Lock_Capable:
                    // Mode and optimisation are sent separately, and commandSent records whether
                    // either was accepted. The old mode is passed too, so the helper knows what it
                    // is replacing.
                    if (!(this.Dgps is null) && this.Dgps.Mode != this.Dgps._mode && SxSl.SetDgpsMode(this.vbox, this.Dgps.Mode, this.Dgps._mode))
                    {
                        commandSent = true;
                    }
                    else if (!(this.Dgps is null))
                    {
                        // Also runs when nothing was pending, which only reassigns the same value;
                        // when a send has failed, it puts the old mode back.
                        this.Dgps.Mode = this.Dgps._mode;
                    }
                    
                    if (this.oldOptimisation != null && this.Optimisation != this.oldOptimisation.Value && SxSl.SetOptimisation(this.vbox, this.Optimisation))
                    {
                        commandSent = true;
                    }
                    else if (this.oldOptimisation != null)
                    {
                        // Same pattern for optimisation: a failed or unneeded send leaves the
                        // committed level in place.
                        this.Optimisation = this.oldOptimisation.Value;
                    }

                    // Settings are saved once after all accepted sends, and the baselines move
                    // only when that save succeeds.
                    if (commandSent && SxSl.SaveSettings(this.vbox))
                    {
                        if (!(this.Dgps is null))
                        {
                            this.Dgps._mode = this.Dgps.Mode;
                        }

                        this.oldOptimisation = this.Optimisation;
                    }

                    break;
                case GpsEngineType.JAVAD_RX_0091:
                case GpsEngineType.JAVAD_GEODEXEB1:
                case GpsEngineType.JAVAD_GEODEXM6:
                case GpsEngineType.JAVAD_GNSS7:
                case GpsEngineType.JAVAD_GRAIL2:
                case GpsEngineType.JAVAD_TRE320:
                case GpsEngineType.JAVAD_RE3L1R:
                case GpsEngineType.JAVAD_TRE_G2T:
                case GpsEngineType.JAVAD_TRE_G3T:
                case GpsEngineType.JAVAD_DUO_G2:
                case GpsEngineType.JAVAD_DUO_G3D:
                case GpsEngineType.JAVAD_TRE_3:
                    // The helper is called whenever Dgps exists, even if the mode is unchanged,
                    // and it receives both the new and the old mode.
                    if (!(this.Dgps is null) && Javad.SetDgpsMode(this.vbox, this.Dgps.Mode, this.Dgps._mode))
                    {
                        this.Dgps._mode = this.Dgps.Mode;
                    }
                    else if (!(this.Dgps is null))
                    {
                        this.Dgps.Mode = this.Dgps._mode;
                    }
                    

                    break;
                case GpsEngineType.TrimbleOEMDR7602035:
                    // On the two listed unit types this engine is expected and nothing is sent. On
                    // any other unit only a notice appears.
                    if (this.vbox.UnitType != (short)UnitType.VBOXAutomotive && this.vbox.UnitType != (short)UnitType.VBOXPro)
                    {
                        // Trimble DR 7602035 doesnt support DGPs, as of now we make it to currently support RTK and WAAS modes in SetupTool as per DFV2C-29
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(string.Format("CheckForDgpsChanges(Comms.Serial.ComPort port) - ({0} - {1}   UnitType 0x{2})", Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised, this.EngineType, this.vbox.UnitType.ToString("X2")), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                    }
                    
                    break;
                case GpsEngineType.RTK:
                    // Expected only on VBOXAutomotive; other units get the not-recognised notice.
                    if (this.vbox.UnitType != (short)UnitType.VBOXAutomotive)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(string.Format("CheckForDgpsChanges(Comms.Serial.ComPort port) - ({0} - {1}   UnitType 0x{2})", Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised, this.EngineType, this.vbox.UnitType.ToString("X2")), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                    }
                    
                    break;
                default:
                    // An unlisted engine type sends nothing and only posts a sliding notice.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage("CheckForDgpsChanges(Comms.Serial.ComPort port) - (" + Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised + ")", Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");         
                    break;
            }

            // Runs whatever the outcome above, so the current optimisation becomes the baseline
            // whenever optimisation is supported.
            if (this.SupportsOptimisation)
            {
                this.oldOptimisation = this.Optimisation;
            }
        }

        internal void GetGpsEngineAndRevision()
        {
            // Streaming is paused so that the revision queries get clean replies. This method does
            // not lift quiet mode.
            if (this.vbox.Port.IsReceivingComms)
            {
                this.vbox.Port.SetQuiet_StandardProtocol(true);
            }

            // The detection and information rebuild below runs after the port has gone quiet.
            this.GetGpsEngineAndRevisionInformation();
        }

        private void GetGpsEngineAndRevisionInformation()
        {
            // Stays empty when there is no callback, so the first contract line is then an empty
            // string.
            var revision = string.Empty;

            // Get Gps version
            if (this.GpsRevisionCallback != null)
            {
                // through getting EngineType it will set EngineType through "Gps_PropertyChanged" event
                this.EngineType = this.GpsRevisionCallback(out revision);
            }

            var contractInformation = new List<string> { revision };

            // Get Gps hardware version
            string hardwareVers = this.vbox.GetGpsHardwareVersion();
            // Blank hardware versions are left out of the list.
            if (!string.IsNullOrWhiteSpace(hardwareVers))
            {
                contractInformation.Add(hardwareVers);
            }

            // Get the supply voltage
            if (this.vbox.UnitType != (int)UnitType.VBOXGPS && this.vbox.UnitType != (int)UnitType.VBOX4 && this.vbox.UnitType != (int)UnitType.VBoxTT100Hz && this.vbox.UnitType != (int)UnitType.VBOXTouch && this.vbox.UnitType != (int)UnitType.VBOXVideoHD2 && this.vbox.UnitType != (int)UnitType.VCIS)
            {
                // CR - 2701
                // Just putting checks if the unit type is not VBOXAutomotive with DF5 hardware then show the internal voltage otherwise dont
                bool dF5 = (EngineType == GpsEngineType.TrimbleOEMDR7602035 || EngineType == GpsEngineType.RTK);
                // On the two listed unit types the voltage is also left out when the engine is one
                // of the two types tested above.
                if (!((this.vbox.UnitType == (int)UnitType.VBOXAutomotive || this.vbox.UnitType == (int)UnitType.VBOXPro)  && dF5))
                {
                    contractInformation.Add(this.vbox.Port.GetInternalVoltage());
                }
            }

          
            var hideExtraGpsInformation = true;
            // Only the first module definition for this unit type is used. If it is flagged as
            // experimental firmware, the DGPS setup below is skipped; with no matching definition
            // the setup runs.
            foreach (var moduleDefinition in Modules.List.Where(i => i.UnitType == this.vbox.UnitType))
            {
                hideExtraGpsInformation = !((moduleDefinition.ModuleFunctions & Functions.IsExperimentalFirmware) == Functions.IsExperimentalFirmware);
                break;
            }
                      
            // The two configuration-only unit types also skip DGPS detection.
            if (this.vbox.UnitType != (int)UnitType.VBOXTouch && this.vbox.UnitType != (int)UnitType.VBOXVideoHD2 && hideExtraGpsInformation)
            {
                switch (this.EngineType)
                {
                    case GpsEngineType.SPS565:
                    case GpsEngineType.SPS751:
                    case GpsEngineType.SPS801:
                    case GpsEngineType.SPS851_VGPS:
                    case GpsEngineType.SPS883:
                    case GpsEngineType.SPS851_VBox4:
                    case GpsEngineType.SPS951_SingleAntenna_VBox3:
                    case GpsEngineType.SPS951_VBOX3:
                    case GpsEngineType.SPS755:
                    case GpsEngineType.SPS992_DF5a:
                    case GpsEngineType.SPS992_DF5:
                    case GpsEngineType.SPS992_DF5a_Tight_Lock_Capable:
                        // Get available Dgps modes and set the current mode if sxo devices
                        this.Dgps = new Dgps(SxSl.GetAvailableDgpsModes(this.vbox), SxSl.GetDgpsMode(this.vbox));
                        break;
                    case GpsEngineType.JAVAD_RX_0091:
                    case GpsEngineType.JAVAD_GEODEXEB1:
                    case GpsEngineType.JAVAD_GEODEXM6:
                    case GpsEngineType.JAVAD_GNSS7:
                    case GpsEngineType.JAVAD_GRAIL2:
                    case GpsEngineType.JAVAD_TRE320:
                    case GpsEngineType.JAVAD_RE3L1R:
                    case GpsEngineType.JAVAD_TRE_G2T:
                    case GpsEngineType.JAVAD_TRE_G3T:
                    case GpsEngineType.JAVAD_DUO_G2:
                    case GpsEngineType.JAVAD_TRE_3:
                        uint javadBaudRate;
                        var availableModes = Javad.GetAvailableDgpsModes(this.vbox, out javadBaudRate);
                        // Get available Dgps modes and set the mode if Javad devices
                        this.Dgps = (this.Dgps != null && this.Dgps.BaudRate.HasValue) ? new Dgps(availableModes, Javad.GetDgpsMode(this.vbox, availableModes), this.Dgps.BaudRate.Value, this.AvailableDgpsBaudRate) : new Dgps(availableModes, Javad.GetDgpsMode(this.vbox, availableModes));
                        break;
                    case GpsEngineType.Ashtech:
                        // Fixed mode list starting at Invalid, because the real mode is not read
                        // back here.
                        this.Dgps = new Dgps(new[] { DgpsMode.Invalid, DgpsMode.HighAccuracy, DgpsMode.Commercial }, DgpsMode.Invalid);
                        break;
                    case GpsEngineType.uBloxNeo_7M:
                        // These two unit types are offered no correction modes.
                        if (this.vbox.UnitType == (int)UnitType.VBoxTT100Hz || this.vbox.UnitType == (int)UnitType.MiniVBox)
                        {
                            this.Dgps = new Dgps(new[] { DgpsMode.Invalid }, DgpsMode.Invalid);
                            break;
                        }

                        this.Dgps = new Dgps(new[] { DgpsMode.Invalid, DgpsMode.HighAccuracy }, DgpsMode.Invalid);
                        break;
                    case GpsEngineType.TrimbleOEMDR7602035:
                        if (this.vbox.UnitType != (int)UnitType.VBOXAutomotive && this.vbox.UnitType != (int)UnitType.VBOXPro)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(string.Format("{0} - ({1})  UnitType 0x{2}", Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised, this.EngineType, this.vbox.UnitType.ToString("X2")), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                        }

                        break;
                    case GpsEngineType.RTK:
                        if (this.vbox.UnitType != (int)UnitType.VBOXAutomotive)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(string.Format("{0} - ({1})  UnitType 0x{2}", Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised, this.EngineType, this.vbox.UnitType.ToString("X2")), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                        }

                        break;
                    case GpsEngineType.JAVAD_DUO_G3D:
                        //DFV2C-27:  if this is the Dual Antenna with Rtk variant then it cannot switch to any other modes
                        if (MelmevoModuleExtensionMethods.IsVBox3iAdas(this.vbox, Vb3iFirmware.Standard))
                        {
                            // Nothing here creates Dgps, so the modes are restricted only when
                            // it is already set.
                            this.Dgps?.UpdateAvailableModes(new List<DgpsMode>() { DgpsMode.RTK, DgpsMode.OmnistarHP });
                        }

                        break;
                    default:
                        // Unrecognised engine types keep their Dgps as it is and only post a
                        // notice.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(string.Format(CultureInfo.InvariantCulture, "{0} - ({1})", Melmevo.VBox.Setup.Properties.BaseModulesResources.GpsEngineNotRecognised, this.EngineType), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                        break;
                }
            }

            // A null result means there is no second engine; that null also decides whether "Two"
            // is offered below.
            this.GpsEngine2 = this.vbox.GetExtraGpsEngineInformation(GpsEngineNumber.Two);

            // Raised again because the setter runs only when a revision callback exists.
            this.RaisePropertyChanged("EngineType");
            this.EngineTypeSet = true;

            // All lists are cleared before refilling, so repeated calls do not duplicate lines.
            foreach (var v in this.information)
            {
                v.Clear();
            }
            // The engine name is shown only when the unit has some permission; otherwise only its
            // integer value appears.
            this.Information[0].Add(Melmevo.VBox.Setup.Properties.BaseModulesResources.EngineType + " : " + ((this.vbox.Permissions != Melmevo.Permissions.SupportedPermissions.Permission.None) ? this.EngineType.ToString() : ((int)this.EngineType).ToString(CultureInfo.InvariantCulture)));

            foreach (string info in contractInformation)
            {
                 this.Information[0].Add(info);
            }

            // The first engine is always offered; the second is added only when it reported
            // information.
            var gpsEngineAvailable = new List<GpsEngineNumber> { GpsEngineNumber.GPS };

            if (this.extraInfo != null)
            {
                foreach (var e in this.extraInfo)
                {
                    this.Information[0].Add(e);
                }
            }

            if (this.GpsEngine2 != null)
            {
                gpsEngineAvailable.Add(GpsEngineNumber.Two);
                foreach (var e in this.GpsEngine2)
                {
                    // Lines for the second engine go into the second list, which only VBOX4 units
                    // have.
                    this.Information[1].Add(e);
                }
            }

            // Replaced as a new collection each time, so bindings pick it up through the
            // notification below.
            this.AvailableGpsEngines = new ReadOnlyCollection<GpsEngineNumber>(gpsEngineAvailable);

            // Raised on the UI thread because this can run on a background task.
            this.RaisePropertyChangedOnUI("Information");
            this.RaisePropertyChangedOnUI("AvailableGpsEngines");
        }

        internal static void RestartGpsEngine(ComPort port, bool waitForResponse = true)
        {
            // StopGPS is called with false to start the engine again. A failure is reported only
            // when a response was awaited; without waiting it is silent.
            if (!port.StopGPS(false, waitForResponse))
            {
                if (waitForResponse)
                {
                    var gpsRestartMessage = new StringBuilder();
                    gpsRestartMessage.AppendLine(Melmevo.VBox.Setup.Properties.BaseModulesResources.StartGpsEngineError);
                    gpsRestartMessage.Append(Melmevo.VBox.Setup.Properties.BaseModulesResources.ContactMelmevoIfProblemPersists);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<InformationMessage>(new InformationMessage(gpsRestartMessage.ToString(), Melmevo.VBox.Setup.Properties.BaseModulesResources.Information), "SlidingInformationMessage");
                }
            }
        }

        internal void SetIsInternalSlipAngleEnabled(bool value, bool fromRcf)
        {
            // The value is first limited by support, so an unsupported unit can only ever hold
            // false. For example unsupported with true becomes false, matches the current value,
            // and nothing happens.
            if (this.isInternalSlipAngleEnabled != value)
            {
                value = this.SupportsInternalSlipAngle && value;
                if (value != this.isInternalSlipAngleEnabled)
                {
                    this.isInternalSlipAngleEnabled = value;
                    // On these two subtypes only the local flag changes, with no prompt and no
                    // upload to the unit.
                    if (!((this.vbox.UnitType == (int)UnitType.VBOXAutomotive || this.vbox.UnitType == (int)UnitType.VBOXPro) && this.vbox.SubType.In((int)Vb3iFirmware.VBOX_Automotive_Boil, (int)Vb3iFirmware.VBOX_PPX)))
                    {
                        var extraText = value ? BaseModulesResources.EnableDualAntennaModeNow : BaseModulesResources.DisableDualAntennaModeNow;

                        var vbox = this.vbox as ISupportsMelmevoCanModules;
                        // When CAN module settings have unsaved edits the prompt says so, because
                        // enabling uploads those settings too.
                        if (vbox != null && vbox.CanModules != null && vbox.CanModules.Modules != null && vbox.CanModules.IsModified)
                        {
                            extraText = extraText + Environment.NewLine + BaseModulesResources.SelectingYesWillWriteCanModuleSettingsToUnits;
                        }

                        // Settings-file loads skip the prompt. If the user answers No, the field
                        // stays changed and the notification below is still raised.
                        if (fromRcf || this.vbox.ShowMessageBoxAlwaysOnTop(extraText, BaseModulesResources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            this.RequestEnableDualAntennaMode(fromRcf);
                        }
                    }

                    this.RaisePropertyChanged("IsInternalSlipAngleEnabled");
                }
            }
        }

        private bool CanExecuteClearGpsResonse(object param)
        {
            // Enabled only while there is response text to clear.
            return !string.IsNullOrEmpty(this.EngineResponse);
        }

        private bool CanExecuteColdStart(object param)
        {
            // Blocked during a cold start, while this object or the unit is busy, or when the port
            // is closed.
            return !this.IsPerformingColdStart && !this.vbox.IsBusy && this.vbox.Port.IsOpen && !this.IsBusy;
        }

        private bool CanExecuteSendMessage(object param)
        {
            // Also needs a non-empty message string as the command parameter.
            return !this.IsPerformingColdStart && !string.IsNullOrEmpty((string)param) && !this.vbox.IsBusy && this.vbox.Port.IsOpen && !this.IsBusy;
        }

        private bool CheckPropertyChange(string propertyName, ref byte smiValue)
        {
            // Returns false only for names not listed here. The callers turn that into an
            // ArgumentException.
            bool properyChanged = true;
            switch (propertyName)
            {
                case "Optimisation":
                    // Writes the byte of the current level, the reverse of SetOptimisatomLevel's
                    // mapping.
                    switch (this.Optimisation)
                    {
                        case GpsOptimisation.Low:
                            smiValue = this.LowDynamics;
                            break;
                        case GpsOptimisation.Medium:
                            smiValue = this.MediumDynamics;
                            break;
                        case GpsOptimisation.High:
                            smiValue = this.HighDynamics;
                            break;
                    }

                    break;
                case "AvailableMessages":
                    // Rewrites the messages file with the current list.
                    this.UpdateAvailableMessages();
                    break;
                // The names below are accepted as known and need no output.
                case "EngineResponse":
                    break;
                case "CanExecuteSendMessage":
                    break;
                case "EngineToSendMessageTo":
                    break;
                case "CanSendMessageToGpsEngine":
                    break;
                case "CanExecuteColdStart":
                    break;
                case "AvailableGpsEngines":
                    break;
                case "UtcTime":
                    break;
                case "EngineType":
                    break;
                case "Dgps":
                    break;
                case "DgpsMode":
                    break;
                case "IsBusy":
                    break;
                case "Information":
                    break;
                default:
                    properyChanged = false;
                    break;
            }

            return properyChanged;
        }

        /// <summary>
        /// Float twin of the byte version; it converts the dynamics byte as it is, without
        /// smiScaleFactor.
        /// </summary>
        private bool CheckPropertyChange(string propertyName, ref float smiValue)
        {
            bool properyChanged = true;
            switch (propertyName)
            {
                case "Optimisation":
                    switch (this.Optimisation)
                    {
                        case GpsOptimisation.Low:
                            smiValue = Convert.ToSingle(this.LowDynamics);
                            break;
                        case GpsOptimisation.Medium:
                            smiValue = Convert.ToSingle(this.MediumDynamics);
                            break;
                        case GpsOptimisation.High:
                            smiValue = Convert.ToSingle(this.HighDynamics);
                            break;
                    }

                    break;
                case "AvailableMessages":
                    this.UpdateAvailableMessages();
                    break;
                case "EngineResponse":
                    break;
                case "CanExecuteSendMessage":
                    break;
                case "EngineToSendMessageTo":
                    break;
                case "CanSendMessageToGpsEngine":
                    break;
                case "CanExecuteColdStart":
                    break;
                case "AvailableGpsEngines":
                    break;
                case "UtcTime":
                    break;
                case "EngineType":
                    break;
                case "Dgps":
                    break;
                case "DgpsMode":
                    break;
                case "IsBusy":
                    break;
                case "Information":
                    break;
                default:
                    properyChanged = false;
                    break;
            }

            return properyChanged;
        }

        private void ColdStartGpsEngine()
        {
            // Runs on a background task started by ExecuteColdStart; IsBusy stays set until one of
            // the two completion paths clears it.
            this.IsBusy = true;
            // Quiet mode uses the no-wait variant and is used only when VBox data is streaming.
            var quietcomms = this.vbox.Port.IsReceivingVBoxComms;
            if (quietcomms)
            {
                this.vbox.Port.SetQuietNoWaitForResponse_StandardProtocol(true);
            }

            this.vbox.Port.ColdStart_StandardProtocol();

            if (quietcomms)
            {
                this.vbox.Port.SetQuietNoWaitForResponse_StandardProtocol(false);
            }

            // Set only after quiet mode is lifted, so port events raised before this point do not
            // end the cold start.
            this.IsPerformingColdStart = true;

            // For these unit and subtype pairs, only real VBox or NMEA data ends the cold start.
            this.VboxOrNmeaDataRequiredToEndColdstart = ((this.vbox.UnitType == (int)UnitType.VBOXAutomotive || this.vbox.UnitType == (int)UnitType.VBOXPro) && (this.vbox.SubType == (int)Vb3iFirmware.VBOX_Automotive_Boil || this.vbox.SubType == (int)Vb3iFirmware.VBOX_PPX));
            var timedOut = false;
            // Polls only when comms were not streaming, checking every 500 ms for up to 75 s on
            // the two listed unit types and 15 s on others. For example 75 s allows about 150
            // checks. After a quiet-mode start, completion is left to the port handler.
            if (!quietcomms)
            {
                var timeout = DateTime.Now.AddSeconds((this.vbox.UnitType == (int)UnitType.VBOXAutomotive || this.vbox.UnitType == (int)UnitType.VBOXPro)  ? 75 : 15).Ticks;
                while (this.IsPerformingColdStart && DateTime.Now.Ticks < timeout)
                {
                    Thread.Sleep(500);
                }

                if (this.IsPerformingColdStart)
                {
                    timedOut = true;
                }
            }

            if (this.vbox.UnitType == (int)UnitType.VCIS)
            {
                // VCIS units always complete here at once, without waiting for data.
                timedOut = true;
            }

            if (timedOut)
            {
                // The same completion steps as the port handler, run on this task's thread.
                this.IsPerformingColdStart = false;
                this.vbox.OnAfterGpsColdStart();
                this.SuggestInvalidateRequery();
                this.IsBusy = false;
            }
        }

        private void EnableDualAntennaMode(bool fromRcf)
        {
            // Marks the unit busy for the whole sequence; the exits below clear it only when the
            // call did not come from a settings file.
            this.vbox.IsBusy = true;
            var canOutputVbox = this.vbox as IVBoxCanOutput;
            var vbox = this.vbox as ISupportsMelmevoCanModules;
            if (vbox != null && vbox.CanModules != null && vbox.CanModules.Modules != null)
            {
                // The flag has already been updated, so false here means the mode is being
                // disabled and the related channels and outputs are switched off first.
                if (!this.IsInternalSlipAngleEnabled)
                {
                    // Disable logging and serial on GPS2 / GNSS and IMU
                    foreach (var m in vbox.CanModules.Modules.Where(m => m.UnitType == 43 /* IMU05 */ || m.SerialNumber == 30003 /* GNSS */))
                    {
                        foreach (var c in m.Channels)
                        {
                            // Serial output is switched off for every channel, but logging only
                            // where it can be changed.
                            c.IsBeingSentOverSerial = false;

                            if (c.IsLoggingEnabled)
                            {
                                c.IsBeingLogged = false;
                            }
                        }
                    }

                    // Disable VBOX Output
                    if (canOutputVbox != null)
                    {
                        foreach (var o in canOutputVbox.VBoxCan.Output.Where(i => i.DefaultIdentifier == (uint)CanIdentifier.GPS2SPS || i.DefaultIdentifier == (uint)CanIdentifier.GNSSSensor))
                        {
                            o.IsInUse = false;
                        }
                    }
                }

                // We must upload CAN module settings but before that we need to unlock the Gsr_y variable (otherwise we cannot upload)
                if (vbox.CanModules.IsModified)
                {
                    this.vbox.UpdateNewCanInformation(true);
                }
            }

            // One byte when no type is given, otherwise as many bytes as the type's marshalled
            // size, each 0xFF or 0x00. For example a 4-byte type gives four 0xFF bytes when
            // enabling.
            var enableRevertedValues = this.InternalSlipEnableType == null ? new byte[1] : new byte[Marshal.SizeOf(this.InternalSlipEnableType)];
            for (int i = 0; i < enableRevertedValues.Length; ++i)
            {
                enableRevertedValues[i] = this.isInternalSlipAngleEnabled ? (byte)0xff : (byte)0x00;
            }

            if (this.vbox.Port.UploadToUnit_StandardProtocol(this.InternalSlipEnableAddress, enableRevertedValues.ToList(), true))
            {
                // After a successful write, only the first byte is recorded as the original EEPROM
                // value. The unit is then reloaded and the CAN bus rescanned so the module list
                // reflects the new mode.
                this.vbox.SetOriginalEeprom(this.InternalSlipEnableAddress, new List<byte> { (byte)(this.isInternalSlipAngleEnabled ? 0xff : 0x00) });

                this.vbox.ReloadEeprom();

                this.vbox.ScanCanBus(true);
            }

            if (vbox != null)
            {
                // Check if Dual Antenna module support enabled
                var revertIsInternalSlipAngleEnabledIfError = vbox.CanModules.Modules.FirstOrDefault(m => m.UnitType == 43 /* IMU05 */);
                var errorMessage = string.Empty;
                // Enabled with the module missing, or disabled with it still present, counts as
                // failure.
                if (this.IsInternalSlipAngleEnabled && revertIsInternalSlipAngleEnabledIfError == null)
                {
                    errorMessage = BaseModulesResources.ErrorEnablingDualAntennaMode;
                }
                else if (!this.IsInternalSlipAngleEnabled && revertIsInternalSlipAngleEnabledIfError != null)
                {
                    errorMessage = BaseModulesResources.ErrorDisablingDualAntennaMode;
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    this.vbox.ShowMessageBoxAlwaysOnTop(errorMessage, BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Reverts through the public setter, which goes back into
                    // SetIsInternalSlipAngleEnabled with fromRcf false and may prompt again.
                    this.IsInternalSlipAngleEnabled = !this.IsInternalSlipAngleEnabled;
                }
                else
                {
                    // Logging is offered only for a user-initiated enable.
                    if (this.IsInternalSlipAngleEnabled && !fromRcf)
                    {
                        var extraInfo = BaseModulesResources.EnableLoggingDualAntennaChannels + Environment.NewLine + BaseModulesResources.VciWarning;
                        if (this.vbox.ShowMessageBoxAlwaysOnTop(extraInfo, BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            var cantLogAllChannels = false;

                            // Enable VBOX Output
                            if (canOutputVbox != null)
                            {
                                foreach (var o in canOutputVbox.VBoxCan.Output.Where(i => i.DefaultIdentifier == (uint)CanIdentifier.Ny_Gsr || i.DefaultIdentifier == (uint)CanIdentifier.GPS2SPS || i.DefaultIdentifier == (uint)CanIdentifier.GNSSSensor || i.DefaultIdentifier == (uint)CanIdentifier.VBoxTimedSlipAngle))
                                {
                                    // Outputs are turned on where allowed. An output that is
                                    // neither allowed nor already in use means not every channel
                                    // can be logged.
                                    if (o.IsInUseEnabled)
                                    {
                                        o.IsInUse = true;
                                    }
                                    else if (!o.IsInUse)
                                    {
                                        cantLogAllChannels = true;
                                    }
                                }
                            }

                            // Enable logging and serial for GPS2 / GNSS and IMU
                            foreach (var c in revertIsInternalSlipAngleEnabledIfError.Channels)
                            {
                                // Logging and serial are turned on where each is allowed; a
                                // channel that cannot log and is not logging sets the flag.
                                if (c.IsLoggingEnabled)
                                {
                                    if (!c.IsBeingLogged)
                                    {
                                        c.IsBeingLogged = true;
                                    }

                                    if (c.IsSerialEnabled)
                                    {
                                        c.IsBeingSentOverSerial = true;
                                    }
                                }
                                else
                                {
                                    if (!c.IsBeingLogged)
                                    {
                                        cantLogAllChannels = true;
                                    }
                                }
                            }

                            if (cantLogAllChannels)
                            {
                                this.vbox.ShowMessageBoxAlwaysOnTop(BaseModulesResources.UnableToLogAllChannels + Environment.NewLine + BaseModulesResources.LoggingExceedsMaximumThreshold + Environment.NewLine + BaseModulesResources.PleaseSelectRequiredChannelsToLog, BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                // Busy is set again, then cleared at once except for settings-file
                                // calls.
                                this.vbox.IsBusy = true;
                                if (!fromRcf)
                                {
                                    this.vbox.IsBusy = false;
                                }
                            }
                            else
                            {
                                // We must upload CAN module settings but before that we need to unlock the Gsr_y variable (otherwise we cannot upload)
                                if (vbox.CanModules.IsModified)
                                {
                                    this.vbox.IsBusy = true;
                                    this.vbox.UpdateNewCanInformation(true);
                                    if (!fromRcf)
                                    {
                                        this.vbox.IsBusy = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without CAN module support, busy is cleared here unless a settings file started
                // the call.
                if (!fromRcf)
                {
                    this.vbox.IsBusy = false;
                }
            }

            // If caused from RCF file then we should not inform user on any settings we set, i.e. we get a list of settings and try to upload one and then the next etc so dont want a load of message boxes
            if (!fromRcf)
            {
                this.vbox.IsBusy = false;
            }
        }

        private void ExecuteClearGpsResonse(object param)
        {
            // Clearing the text also disables this command through CanExecuteClearGpsResonse.
            this.EngineResponse = string.Empty;
        }

        private void ExecuteColdStart(object param)
        {
            // Runs in the background because ColdStartGpsEngine can block for up to 75 s.
            Task.Factory.StartNew(() => this.ColdStartGpsEngine());
        }

        private void ExecuteSendMessage(object param)
        {
            var message = (string)param;

            // New messages are added to the history, and the collection hook saves the file;
            // repeated messages are not added twice.
            if (this.AvailableMessages.IndexOf(message) == -1)
            {
                this.AvailableMessages.Add(message);
            }

            // Sent in the background so the port exchange does not block the UI.
            Task.Factory.StartNew(() => this.SendMessageToGpsEngine(message, this.EngineToSendMessageTo));
        }

        private void RequestEnableDualAntennaMode(bool fromRcf)
        {
            // A settings-file request runs at once on the caller's thread, so the settings can be
            // applied one after another.
            if (fromRcf)
            {
                this.EnableDualAntennaMode(fromRcf);
            }
            else
            {
                if (this.vbox.IsBusy)
                {
                   //Now at exit if IGPS property changes it wait for "isBusy" of VBOX to become false, so we took the referene of VBOX isBusy property.
                   //At the end of this method we set "IsBusy" off.
                   //So we will get two propertyChanged notifications, VBOX(true)->VBOX(false)->VBOX(true)->VBOX(false). Earlier it was executed for one notification.
                    (this.vbox as Melmevo.Utilities.BasePropertyChanged).PropertyChanged += new PropertyChangedEventHandler(this.WaitingForNotBusy);
                }
                else
                {
                    // Runs in the background because it uploads to the unit and may show dialogs.
                    Task.Factory.StartNew(() => this.EnableDualAntennaMode(fromRcf));
                }
            }
        }

        private void WaitingForNotBusy(object sender, PropertyChangedEventArgs e)
        {
            // Unsubscribes before starting, so the operation starts only once for the first
            // not-busy notification.
            if (string.Equals(e.PropertyName, "IsBusy") && !this.vbox.IsBusy)
            {
                (this.vbox as Melmevo.Utilities.BasePropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(this.WaitingForNotBusy);
                Task.Factory.StartNew(() => this.EnableDualAntennaMode(false));
            }
        }

        private void SendMessageToGpsEngine(string message, GpsEngineNumber gpsEngineNumber)
        {
            this.IsBusy = true;
            // The engine is stopped for the exchange unless the unit keeps it running. The reply
            // is trimmed before it is shown.
            this.EngineResponse = this.SendGPSMessage(this.vbox.Port, message, this.vbox.UnitType, this.vbox.FirmwareRevision, this.vbox.Gps.EngineType, true, this.EngineToSendMessageTo).Trim();
            this.IsBusy = false;
        }

        private void SuggestInvalidateRequery()
        {
            // Posted to the UI dispatcher so that IsBusy bindings and command states refresh after
            // work on other threads.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        this.RaisePropertyChanged("IsBusy");
                        CommandHelper.RefreshCommands();
                    }));
        }

        private void UpdateAvailableMessages()
        {
            // Overwrites the whole file with one line per message, in list order.
            using (TextWriter writer = new StreamWriter(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo\\Gps messages.txt")))
            {
                foreach (string s in this.AvailableMessages)
                {
                    writer.WriteLine(s);
                }
            }
        }

        /// <summary>
        /// Pairs a message with its target engine so both can travel as one object.
        /// </summary>
        private class SendMessageArguements
        {
            public readonly string Message;

            public readonly GpsEngineNumber EngineToSendMessageTo;

            public SendMessageArguements(string message, GpsEngineNumber engineToSendMessageTo)
            {
                this.Message = message;
                this.EngineToSendMessageTo = engineToSendMessageTo;
            }
        }
    }
}
