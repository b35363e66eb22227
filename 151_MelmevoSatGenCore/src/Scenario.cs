/*
 * Holds the editable state of one GNSS signal-generation scenario and tracks whether it has
 * unsaved edits. Almost every property setter follows the same path: it drops unchanged values,
 * stores the new one, sets IsChanged and raises PropertyChanged. Setters that also call
 * OnSettingChanged copy the new value into ViewModelLocator.Settings and save it. Changing
 * OutputDevice, Quantization or Signals rebuilds ChannelPlan through OutputHelper, and Signals
 * also pushes signal types into the Constellations. The public constructor builds a scenario from
 * the saved settings, and the private JSON constructor rebuilds one from serialized data,
 * including reloading each constellation's almanac from its raw text; both require Simulation to
 * be initialized.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Melmevo.Almanacs;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.LabSat;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Melmevo.SatGen.Core
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed partial class Scenario : BaseModel, IChangeTracking
    {
        #region Scenario info fields and properties

        private string name;
        [JsonProperty(PropertyName = "Name")]
        public string Name
        {
            get => name;
            [param: DisallowNull]
            set
            {
                if (value == name)
                    return;

                // A blank or whitespace name is replaced rather than stored. The file name of
                // FilePath without its extension is used first; if FilePath is empty or null, the
                // DefaultScenarioName setting is used. For example, with FilePath "Route.scn" an
                // empty name becomes "Route".
                if (string.IsNullOrWhiteSpace(value))
                {
                    var path = !string.IsNullOrEmpty(FilePath) ? System.IO.Path.GetFileNameWithoutExtension(filePath)
                                                               : string.Empty;
                    value = !string.IsNullOrEmpty(path) ? path : ViewModelLocator.Settings.DefaultScenarioName;
                }

                name = value;

                IsChanged = true;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Not marked for JSON, so it is not written out; the JSON constructor sets it to null, and
        /// a loaded scenario has no path until one is assigned.
        /// </summary>
        private string filePath;
        public string FilePath
        {
            get => filePath;
            [param: DisallowNull]
            set
            {
                if (value == filePath)
                    return;

                filePath = value;
                // Assigning through the Name setter means a path whose file name is empty falls
                // back to the default scenario name.
                Name = System.IO.Path.GetFileNameWithoutExtension(filePath);

                IsChanged = true;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        private bool isChanged;
        public bool IsChanged
        {
            get => isChanged;
            private set
            {
                // The early return fires only when both the stored and new values are true, so
                // repeated true assignments are silent. Assigning false always raises
                // PropertyChanged, even when the flag is already false.
                if (value == isChanged && isChanged)
                    return;

                isChanged = value;
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        private bool canEdit;
        [JsonProperty(PropertyName = "CanEdit")]
        public bool CanEdit
        {
            get => canEdit;
            // This setter has no equality check and does not touch IsChanged, so every assignment
            // raises PropertyChanged but is never counted as an unsaved edit.
            set
            {
                canEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        private EditorMode editorMode;
        [JsonProperty(PropertyName = "EditorMode")]
        public EditorMode EditorMode
        {
            get => editorMode;
            set
            {
                // IsTrajectoryDefined is notified as well so that bindings depending on the editor
                // mode and the trajectory state refresh together. Like CanEdit, this setter does
                // not mark the scenario changed.
                editorMode = value;

                OnPropertyChanged(nameof(EditorMode));
                OnPropertyChanged(nameof(IsTrajectoryDefined));
            }
        }

        #endregion

        #region Simulation time settings

        private DateTime simulationTime;
        [JsonProperty(PropertyName = "SimulationTime")]
        public DateTime SimulationTime
        {
            get => simulationTime;
            set
            {
                if (value == simulationTime)
                    return;

                simulationTime = value;

                IsChanged = true;
                OnPropertyChanged(nameof(SimulationTime));
            }
        }

        private TimeSpan simulationLength;
        [JsonProperty(PropertyName = "SimulationLength")]
        public TimeSpan SimulationLength
        {
            get => simulationLength;
            set
            {
                if (value == simulationLength)
                    return;

                simulationLength = value;

                IsChanged = true;
                OnPropertyChanged(nameof(SimulationLength));
            }
        }

        /// <summary>
        /// Starts empty so callers can read it without a null check. The JSON constructor replaces
        /// it with the deserialized list after initializing each entry.
        /// </summary>
        private List<TimelineEntry> simulationTimeline = new List<TimelineEntry>();
        [JsonProperty(PropertyName = "SimulationTimeline")]
        public List<TimelineEntry> SimulationTimeline
        {
            get => simulationTimeline;
            internal set
            {
                simulationTimeline = value;

                IsChanged = true;
                OnPropertyChanged(nameof(SimulationTimeline));
            }
        }

        private bool isStartDelayEnabled;
        [JsonProperty(PropertyName = "IsStartDelayEnabled")]
        public bool IsStartDelayEnabled
        {
            get => isStartDelayEnabled;
            set
            {
                if (value == isStartDelayEnabled)
                    return;

                isStartDelayEnabled = value;

                IsChanged = true;
                OnPropertyChanged(nameof(IsStartDelayEnabled));
            }
        }

        private bool isEndDelayEnabled;
        [JsonProperty(PropertyName = "IsEndDelayEnabled")]
        public bool IsEndDelayEnabled
        {
            get => isEndDelayEnabled;
            set
            {
                if (value == isEndDelayEnabled)
                    return;

                isEndDelayEnabled = value;

                IsChanged = true;
                OnPropertyChanged(nameof(IsEndDelayEnabled));
            }
        }

        private TimeSpan startDelay;
        [JsonProperty(PropertyName = "StartDelay")]
        public TimeSpan StartDelay
        {
            get => startDelay;
            set
            {
                if (value == startDelay)
                    return;

                startDelay = value;

                // Settings-backed setters write the new value into the application defaults, which
                // also calls Settings.Save, before marking the scenario changed. Each such edit
                // therefore saves the settings once.
                OnSettingChanged(nameof(StartDelay));

                IsChanged = true;
                OnPropertyChanged(nameof(StartDelay));
            }
        }

        private TimeSpan endDelay;
        [JsonProperty(PropertyName = "EndDelay")]
        public TimeSpan EndDelay
        {
            get => endDelay;
            set
            {
                if (value == endDelay)
                    return;

                endDelay = value;

                OnSettingChanged(nameof(EndDelay));

                IsChanged = true;
                OnPropertyChanged(nameof(EndDelay));
            }
        }

        #endregion

        #region Almanac settings

        private AlmanacProvider almanacProvider;
        [JsonProperty(PropertyName = "AlmanacProvider")]
        public AlmanacProvider AlmanacProvider
        {
            get => almanacProvider;
            set
            {
                if (value == almanacProvider)
                    return;

                almanacProvider = value;

                OnSettingChanged(nameof(AlmanacProvider));

                IsChanged = true;
                OnPropertyChanged(nameof(AlmanacProvider));
            }
        }

        /// <summary>
        /// Filled by both constructors with Repeating for every constellation type from
        /// SatellitesService. It is changed afterwards only through SetAlmanacMode.
        /// </summary>
        private readonly Dictionary<ConstellationType, AlmanacMode> almanacModes = new Dictionary<ConstellationType, AlmanacMode>();
        /// <summary>
        /// Returns a new read-only wrapper on each call. ReadOnlyDictionary wraps the live
        /// dictionary rather than copying it, so later SetAlmanacMode calls show through an older
        /// wrapper.
        /// </summary>
        [JsonProperty(PropertyName = "AlmanacModes")]
        public ReadOnlyDictionary<ConstellationType, AlmanacMode> AlmanacModes => new ReadOnlyDictionary<ConstellationType, AlmanacMode>(almanacModes);

        /// <summary>
        /// Each constellation type is seeded with a null entry. An entry is filled only when the
        /// JSON constructor loads an almanac successfully.
        /// </summary>
        private readonly Dictionary<ConstellationType, Almanac> almanacs = new Dictionary<ConstellationType, Almanac>();
        public ReadOnlyDictionary<ConstellationType, Almanac> Almanacs
        {
            get
            {
                // The lock covers only the creation of the wrapper. The returned wrapper still
                // reads the live dictionary.
                using (almanacSyncLock.Lock())
                    return new ReadOnlyDictionary<ConstellationType, Almanac>(almanacs);
            }
        }

        /// <summary>
        /// Serialized so that the JSON constructor can give each reloaded almanac its original
        /// FilePath. A constellation with no almanac is written with a null path.
        /// </summary>
        [JsonProperty(PropertyName = "AlmanacPaths")]
        public ReadOnlyDictionary<ConstellationType, string> AlmanacPaths
        {
            get
            {
                using (almanacSyncLock.Lock())
                    return new ReadOnlyDictionary<ConstellationType, string>(almanacs.ToDictionary(a => a.Key,
                                                                                                   a => a.Value?.FilePath));
            }
        }

        /// <summary>
        /// Serialized with the full almanac text for each constellation, null where none is loaded.
        /// The JSON constructor parses this text again rather than reading the almanac files.
        /// </summary>
        [JsonProperty(PropertyName = "RawAlmanacs")]
        public ReadOnlyDictionary<ConstellationType, string> RawAlmanacs
        {
            get
            {
                using (almanacSyncLock.Lock())
                    return new ReadOnlyDictionary<ConstellationType, string>(almanacs.ToDictionary(a => a.Key,
                                                                                                   a => a.Value?.RawAlmanac));
            }
        }

        /// <summary>
        /// One bounded stack of almanac paths for each constellation type, seeded by both
        /// constructors and filled through AddToAlmanacHistory.
        /// </summary>
        private readonly Dictionary<ConstellationType, FixedSizeStack<string>> almanacHistory = new Dictionary<ConstellationType, FixedSizeStack<string>>();
        [JsonProperty(PropertyName = "AlmanacHistory")]
        public ReadOnlyDictionary<ConstellationType, FixedSizeStack<string>> AlmanacHistory
        {
            get
            {
                using (almanacSyncLock.Lock())
                    return new ReadOnlyDictionary<ConstellationType, FixedSizeStack<string>>(almanacHistory);
            }
        }

        /// <summary>
        /// Capacity given to each per-constellation FixedSizeStack of almanac paths.
        /// </summary>
        private const int AlmanacHistorySize = 5000;

        /// <summary>
        /// Guards access to almanacs and almanacHistory in the getters above.
        /// </summary>
        private readonly SyncLock almanacSyncLock = new SyncLock(nameof(almanacSyncLock), LockType.StaThread);
        #endregion

        #region Constellation and signal settings

        private double elevationMask;
        [JsonProperty(PropertyName = "ElevationMask")]
        public double ElevationMask
        {
            get => elevationMask;
            set
            {
                if (value == elevationMask)
                    return;

                elevationMask = value;

                IsChanged = true;
                OnPropertyChanged(nameof(ElevationMask));
            }
        }

        private bool trueHorizon;
        [JsonProperty(PropertyName = "TrueHorizon")]
        public bool TrueHorizon
        {
            get => trueHorizon;
            set
            {
                if (value == trueHorizon)
                    return;

                trueHorizon = value;

                IsChanged = true;
                OnPropertyChanged(nameof(TrueHorizon));
            }
        }

        private Gnss.SatGen.SignalLevelMode signalLevelMode;
        [JsonProperty(PropertyName = "SignalLevelMode")]
        public Gnss.SatGen.SignalLevelMode SignalLevelMode
        {
            get => signalLevelMode;
            set
            {
                if (value == signalLevelMode)
                    return;

                signalLevelMode = value;

                IsChanged = true;
                OnPropertyChanged(nameof(SignalLevelMode));
            }
        }

        private bool useElevation;
        [JsonProperty(PropertyName = "UseElevation")]
        public bool UseElevation
        {
            get => useElevation;
            set
            {
                if (value == useElevation)
                    return;

                useElevation = value;

                OnSettingChanged(nameof(UseElevation));

                IsChanged = true;
                OnPropertyChanged(nameof(UseElevation));
            }
        }

        private double altitude;
        [JsonProperty(PropertyName = "Altitude")]
        public double Altitude
        {
            get => altitude;
            set
            {
                if (value == altitude)
                    return;

                altitude = value;

                IsChanged = true;
                OnPropertyChanged(nameof(Altitude));
            }
        }

        private GravitationalModel altitudeDatum;
        [JsonProperty(PropertyName = "AltitudeDatum")]
        public GravitationalModel AltitudeDatum
        {
            get => altitudeDatum;
            set
            {
                if (value == altitudeDatum)
                    return;

                altitudeDatum = value;

                OnSettingChanged(nameof(AltitudeDatum));

                IsChanged = true;
                OnPropertyChanged(nameof(AltitudeDatum));
            }
        }

        private AtmosphericModel ionosphericModel;
        [JsonProperty(PropertyName = "IonosphericModel")]
        public AtmosphericModel IonosphericModel
        {
            get => ionosphericModel;
            set
            {
                if (value == ionosphericModel)
                    return;

                ionosphericModel = value;

                OnSettingChanged(nameof(IonosphericModel));

                IsChanged = true;
                OnPropertyChanged(nameof(IonosphericModel));
            }
        }

        /// <summary>
        /// Starts as an empty array. The constructors pass it to
        /// EarthHelper.ValidateAtmosphericModelParameters by reference, which may replace it to
        /// suit the chosen model.
        /// </summary>
        private object[] ionosphericModelParameters = Array.Empty<object>();
        [JsonProperty(PropertyName = "IonosphericModelParameters")]
        public object[] IonosphericModelParameters
        {
            get => ionosphericModelParameters;
            set
            {
                // Arrays are compared by reference, so assigning a new array with the same
                // contents still counts as a change.
                if (value == ionosphericModelParameters)
                    return;

                ionosphericModelParameters = value;

                IsChanged = true;
                OnPropertyChanged(nameof(IonosphericModelParameters));
            }
        }

        private AtmosphericModel troposphericModel;
        [JsonProperty(PropertyName = "troposphericModel")]
        public AtmosphericModel TroposphericModel
        {
            get => troposphericModel;
            set
            {
                if (value == troposphericModel)
                    return;

                troposphericModel = value;

                OnSettingChanged(nameof(TroposphericModel));

                IsChanged = true;
                OnPropertyChanged(nameof(TroposphericModel));
            }
        }

        private object[] troposphericModelParameters = Array.Empty<object>();
        [JsonProperty(PropertyName = "troposphericModelParameters")]
        public object[] TroposphericModelParameters
        {
            get => troposphericModelParameters;
            set
            {
                if (value == troposphericModelParameters)
                    return;

                troposphericModelParameters = value;

                IsChanged = true;
                OnPropertyChanged(nameof(TroposphericModelParameters));
            }
        }

        private Dynamics dynamics;
        [JsonProperty(PropertyName = "Dynamics")]
        public Dynamics Dynamics
        {
            get => dynamics;
            set
            {
                if (value == dynamics)
                    return;

                dynamics = value;

                OnSettingChanged(nameof(Dynamics));

                IsChanged = true;
                OnPropertyChanged(nameof(Dynamics));
            }
        }

        /// <summary>
        /// Initialized from TransportHelper here and again in the public constructor. The JSON
        /// constructor overwrites it with the serialized value.
        /// </summary>
        private Melmevo.Kinematics.Dynamics customDynamics = TransportHelper.GetDefaultCustomDynamics();
        [JsonProperty(PropertyName = "CustomDynamics")]
        public Melmevo.Kinematics.Dynamics CustomDynamics
        {
            get => customDynamics;
            set
            {
                // There is no equality check, so every assignment marks the scenario changed.
                customDynamics = value;

                IsChanged = true;
                OnPropertyChanged(nameof(CustomDynamics));
            }
        }

        /// <summary>
        /// Derived from Locations, which is why OnLocationsChanged raises PropertyChanged for this
        /// property as well.
        /// </summary>
        public bool IsTrajectoryDefined => Locations.Count > 0;
        /// <summary>
        /// Exposed as Collection&lt;MapLocation&gt;, but every edit still raises CollectionChanged,
        /// and the constructors route that event to OnLocationsChanged.
        /// </summary>
        private readonly ObservableRangeCollection<MapLocation> locations = new ObservableRangeCollection<MapLocation>();
        [JsonProperty(PropertyName = "Locations")]
        public Collection<MapLocation> Locations => locations;

        private readonly ObservableRangeCollection<Script> scripts = new ObservableRangeCollection<Script>();
        [JsonProperty(PropertyName = "Scripts")]
        public Collection<Script> Scripts => scripts;

        #endregion

        #region Output settings

        private OutputDevice outputDevice;
        [JsonProperty(PropertyName = "OutputDevice")]
        public OutputDevice OutputDevice
        {
            get => outputDevice;
            set
            {
                if (value == outputDevice)
                    return;

                outputDevice = value;

                OnSettingChanged(nameof(OutputDevice));

                // The channel plan depends on the device, the signals and the quantization. It is
                // rebuilt from the new device before PropertyChanged is raised.
                ChannelPlan = OutputHelper.GetChannelPlan(OutputDevice, Signals, Quantization);

                IsChanged = true;
                OnPropertyChanged(nameof(OutputDevice));
                // OutputFilePath takes its extension from the device, so it is notified too.
                OnPropertyChanged(nameof(OutputFilePath));
            }
        }

        private OutputMode outputMode;
        [JsonProperty(PropertyName = "OutputMode")]
        public OutputMode OutputMode
        {
            get => outputMode;
            set
            {
                if (value == outputMode)
                    return;

                outputMode = value;

                OnSettingChanged(nameof(OutputMode));

                IsChanged = true;
                OnPropertyChanged(nameof(OutputMode));
            }
        }

        private string outputDirectory;
        [JsonProperty(PropertyName = "OutputFileDirectory")]
        public string OutputDirectory
        {
            get => outputDirectory;
            set
            {
                if (value == outputDirectory)
                    return;

                outputDirectory = value;

                IsChanged = true;
                OnPropertyChanged(nameof(OutputDirectory));
                OnPropertyChanged(nameof(OutputFilePath));
            }
        }

        private string outputFileName;
        [JsonProperty(PropertyName = "OutputFileName")]
        public string OutputFileName
        {
            get => outputFileName;
            set
            {
                if (value == outputFileName)
                    return;

                outputFileName = value;

                IsChanged = true;
                OnPropertyChanged(nameof(OutputFileName));
                OnPropertyChanged(nameof(OutputFilePath));
            }
        }

        /// <summary>
        /// Recomputed on every read. For example, with directory D, name "run" and a device whose
        /// extension is ".ext", it returns D combined with "run.ext". Changes to OutputDirectory,
        /// OutputFileName and OutputDevice each raise PropertyChanged for this property.
        /// </summary>
        public string OutputFilePath => System.IO.Path.Combine(OutputDirectory, OutputFileName + OutputHelper.GetFileExtension(OutputDevice));

        private bool automaticFileNaming;
        [JsonProperty(PropertyName = "AutomaticFileNaming")]
        public bool AutomaticFileNaming
        {
            get => automaticFileNaming;
            set
            {
                if (value == automaticFileNaming)
                    return;

                automaticFileNaming = value;

                IsChanged = true;
                OnPropertyChanged(nameof(AutomaticFileNaming));
            }
        }

        private bool overwriteAccepted;
        [JsonProperty(PropertyName = "OverwriteAccepted")]
        public bool OverwriteAccepted
        {
            get => overwriteAccepted;
            set
            {
                if (value == overwriteAccepted)
                    return;

                overwriteAccepted = value;

                IsChanged = true;
                OnPropertyChanged(nameof(OverwriteAccepted));
            }
        }

        private Quantization quantization;
        [JsonProperty(PropertyName = "Quantization")]
        public Quantization Quantization
        {
            get => quantization;
            set
            {
                if (value == quantization)
                    return;

                quantization = value;

                // The plan is rebuilt only if none exists or if its MaxQuantization differs from
                // the new value. When the current plan already has the requested MaxQuantization,
                // it is kept as is.
                if (ChannelPlan == null || quantization != ChannelPlan.MaxQuantization)
                    ChannelPlan = OutputHelper.GetChannelPlan(OutputDevice, Signals, quantization);

                OnSettingChanged(nameof(Quantization));

                IsChanged = true;
                OnPropertyChanged(nameof(Quantization));
            }
        }

        private ReadOnlyDictionary<ConstellationType, SignalType> signals;
        [JsonProperty(PropertyName = "Signals")]
        public ReadOnlyDictionary<ConstellationType, SignalType> Signals
        {
            get => signals;
            set
            {
                // Assigning the same instance does nothing. This also covers the first assignment
                // in the constructors, where both values may be null only if the caller passes
                // null.
                if (ReferenceEquals(signals, value))
                    return;

                // Entries are sorted by key so that the comparison ignores insertion order. A
                // dictionary with the same constellation and signal pairs in a different order is
                // treated as unchanged.
                if (signals != null && signals.OrderBy(kvp => kvp.Key).SequenceEqual(value.OrderBy(kvp => kvp.Key)))
                    return;

                signals = value;

                foreach (var kvp in signals)
                {
                    // Every key must exist in Constellations, or the indexer throws; both
                    // constructors build Constellations before they assign Signals. Each
                    // constellation receives the SignalTypes from Signal.AllSignals whose flags
                    // are set in the combined value. For example, a value with two signal flags
                    // set yields those two entries.
                    Constellations[kvp.Key].SignalTypes = Signal.AllSignals.Select(s => s.SignalType)
                                                                 .Where(s => kvp.Value.HasFlag(s))
                                                                 .ToArray();
                }

                // This uses the signals just stored together with the current OutputDevice and
                // Quantization. Those two must therefore be set before Signals is first assigned,
                // as both constructors do.
                ChannelPlan = OutputHelper.GetChannelPlan(OutputDevice, signals, Quantization);

                OnSettingChanged(nameof(Signals));

                IsChanged = true;
                OnPropertyChanged(nameof(Signals));
            }
        }

        private ChannelPlan channelPlan;
        public ChannelPlan ChannelPlan
        {
            get => channelPlan;
            set
            {
                // The plan is compared by reference, so a freshly built plan always replaces the
                // old one and marks the scenario changed.
                if (ReferenceEquals(value, channelPlan))
                    return;

                channelPlan = value;

                IsChanged = true;
                OnPropertyChanged(nameof(ChannelPlan));
            }
        }

        #endregion

        #region Hardware settings

        private bool isAttenuationEnabled;
        [JsonProperty(PropertyName = "IsAttenuationEnabled")]
        public bool IsAttenuationEnabled
        {
            get => isAttenuationEnabled;
            set
            {
                if (value == isAttenuationEnabled)
                    return;

                isAttenuationEnabled = value;

                // Attenuation settings are written into the application defaults, but, unlike most
                // setters, they do not set IsChanged.
                OnSettingChanged(nameof(IsAttenuationEnabled));
                OnPropertyChanged(nameof(IsAttenuationEnabled));
            }
        }

        private double attenuation;
        [JsonProperty(PropertyName = "Attenuation")]
        public double Attenuation
        {
            get => attenuation;
            set
            {
                if (value == attenuation)
                    return;

                attenuation = value;

                OnSettingChanged(nameof(Attenuation));
                OnPropertyChanged(nameof(Attenuation));
            }
        }

        private ImportedTrajectoryData importedTrajectoryData;
        [JsonProperty(PropertyName = "ImportedTrajectoryData")]
        public ImportedTrajectoryData ImportedTrajectoryData
        {
            get => importedTrajectoryData;
            set
            {
                // This setter neither marks the scenario changed nor writes to the settings. Both
                // constructors start it as null.
                if (ReferenceEquals(value, importedTrajectoryData))
                    return;

                importedTrajectoryData = value;

                OnPropertyChanged(nameof(ImportedTrajectoryData));
            }
        }

        #endregion

        /// <summary>
        /// No key is ever added to this dictionary in this class. The JSON constructor replaces
        /// only entries whose key is already present.
        /// </summary>
        private readonly Dictionary<ConstellationType, List<SatelliteData>> satellites = new Dictionary<ConstellationType, List<SatelliteData>>();
        internal Dictionary<ConstellationType, List<SatelliteData>> Satellites => satellites;

        /// <summary>
        /// Built in each constructor with one Constellation per type from SatellitesService, before
        /// Signals is assigned, because the Signals setter indexes into it.
        /// </summary>
        private readonly Dictionary<ConstellationType, Constellation> constellations;

        public Dictionary<ConstellationType, Constellation> Constellations => constellations;

        public Scenario()
        {
            // Both constructors refuse to run before the simulation is initialized. Several steps
            // below call into Simulation-related helpers such as SatellitesService and
            // EarthHelper.
            if (!Simulation.IsInitialized)
                throw new InvalidOperationException("Cannot create Scenario until Simulation has been initialized.");

            // Assigned through the setter so the blank value falls back to the default scenario
            // name, because FilePath is still null. This sets IsChanged, which is cleared at the
            // end of the constructor.
            Name = string.Empty;
            canEdit = true;
            // The rest of the constructor assigns backing fields directly, so these defaults do
            // not trigger OnSettingChanged or save the settings. Only Name and Signals go through
            // their setters.
            simulationTime = OutputHelper.GetUTCNow(false, false);
            simulationLength = TimeSpan.FromMinutes(2);
            isStartDelayEnabled = false;
            startDelay = ViewModelLocator.Settings.StartDelay;
            isEndDelayEnabled = false;
            endDelay = ViewModelLocator.Settings.EndDelay;
            useElevation = false;
            altitude = 0;
            ionosphericModel = ViewModelLocator.Settings.IonosphericModel;
            EarthHelper.ValidateAtmosphericModelParameters(ionosphericModel, ref ionosphericModelParameters);
            troposphericModel = ViewModelLocator.Settings.TroposphericModel;
            EarthHelper.ValidateAtmosphericModelParameters(troposphericModel, ref troposphericModelParameters);

            // The scenario is passed to EarthHelper while it is only partly built. If the saved
            // default datum is not offered, WGS84 is used.
            var heightGeoids = EarthHelper.GetAvailableHeightGeoids(this);
            altitudeDatum = heightGeoids.Contains(ViewModelLocator.Settings.AltitudeDatum) ? ViewModelLocator.Settings.AltitudeDatum
                                                                                           : GravitationalModel.WGS84;
            editorMode = EditorMode.TopPlane;
            dynamics = ViewModelLocator.Settings.Dynamics;
            customDynamics = TransportHelper.GetDefaultCustomDynamics();

            almanacProvider = ViewModelLocator.Settings.AlmanacProvider;

            // Every constellation type gets an entry in each almanac dictionary. Later code can
            // therefore index almanacs, almanacModes and almanacHistory by any supported type
            // without a missing-key check.
            foreach (var constellationType in SatellitesService.GetConstellationTypes())
            {
                almanacs[constellationType] = null;
                almanacModes[constellationType] = AlmanacMode.Repeating;
                almanacHistory[constellationType] = new FixedSizeStack<string>(AlmanacHistorySize);
            }

            elevationMask = 10;
            trueHorizon = false;
            constellations = SatellitesService.GetConstellationTypes()
                                              .Select(ct => Constellation.Create(ct))
                                              .ToDictionary(ct => ct.ConstellationType, ct => ct);

            // Device and mode are reset together. If either saved value is not a defined enum
            // member, both fall back to LabSat3 and Streaming, even when the other value was
            // valid.
            if (!Enum.IsDefined(typeof(OutputDevice), ViewModelLocator.Settings.OutputDevice) ||
                !Enum.IsDefined(typeof(OutputMode), ViewModelLocator.Settings.OutputMode))
            {
                outputDevice = OutputDevice.LabSat3;
                outputMode = OutputMode.Streaming;
            }
            else
            {
                outputDevice = ViewModelLocator.Settings.OutputDevice;
                outputMode = ViewModelLocator.Settings.OutputMode;
            }

            automaticFileNaming = true;

            overwriteAccepted = false;

            quantization = Enum.IsDefined(typeof(Quantization), ViewModelLocator.Settings.Quantization) ? ViewModelLocator.Settings.Quantization
                                                                                                        : Quantization.Q2Bit;

            // The Signals setter builds ChannelPlan and pushes signal types into Constellations.
            // It also calls OnSettingChanged, which writes these same values back to the settings
            // and saves them.
            Signals = new ReadOnlyDictionary<ConstellationType, SignalType>(new Dictionary<ConstellationType, SignalType>
            {
                { ConstellationType.GpsBds, ViewModelLocator.Settings.GpsSignals },
                { ConstellationType.Galileo, ViewModelLocator.Settings.GalileoSignals },
                { ConstellationType.Glonass, ViewModelLocator.Settings.GlonassSignals },
                { ConstellationType.BeiDou, ViewModelLocator.Settings.BeiDouSignals },
                { ConstellationType.Navic, ViewModelLocator.Settings.NavicSignals },
                { ConstellationType.Sbas, ViewModelLocator.Settings.SbasSignals }
            });

            // Assigned to the field, so this rebuilt plan does not raise PropertyChanged or set
            // IsChanged again.
            channelPlan = OutputHelper.GetChannelPlan(OutputDevice, Signals, Quantization);

            isAttenuationEnabled = ViewModelLocator.Settings.AttenuationEnabled;
            attenuation = ViewModelLocator.Settings.Attenuation;

            importedTrajectoryData = null;

            // Hooked after all fields are set, so only later edits to Locations mark the scenario
            // changed.
            locations.CollectionChanged += OnLocationsChanged;

            // Set on the field, so no PropertyChanged is raised. This clears the flag set by the
            // Name and Signals setters above.
            isChanged = false;
        }

        /// <summary>
        /// Used by Json.NET to rebuild a scenario. Json.NET matches constructor parameters to the
        /// serialized property names without regard to case, so rawAlmanacs and almanacPaths
        /// receive the RawAlmanacs and AlmanacPaths output.
        /// </summary>
        [JsonConstructor]
        private Scenario(string name, bool canEdit,
                         DateTime simulationTime, TimeSpan simulationLength, List<TimelineEntry> simulationTimeline,
                         bool isStartDelayEnabled, TimeSpan startDelay, bool isEndDelayEnabled, TimeSpan endDelay,
                         bool useElevation, double altitude, GravitationalModel altitudeDatum,
                         AtmosphericModel ionosphericModel, object[] ionosphericModelParameters,
                         AtmosphericModel troposphericModel, object[] troposphericModelParameters,
                         ObservableRangeCollection<MapLocation> locations, ObservableRangeCollection<Script> scripts,
                         EditorMode editorMode, Dynamics dynamics, Melmevo.Kinematics.Dynamics customDynamics,
                         AlmanacProvider almanacProvider,
                         Dictionary<ConstellationType, string> rawAlmanacs, Dictionary<ConstellationType, AlmanacMode> almanacModes,
                         Dictionary<ConstellationType, string> almanacPaths, Dictionary<ConstellationType, FixedSizeStack<string>> almanacHistory,
                         double elevationMask, bool trueHorizon, Gnss.SatGen.SignalLevelMode signalLevelMode,
                         OutputDevice outputDevice, OutputMode outputMode,
                         bool automaticFileNaming, string outputDirectory, string outputFileName, Quantization quantization,
                         ReadOnlyDictionary<ConstellationType, SignalType> signals,
                         bool isAttenuationEnabled, double attenuation,
                         Dictionary<ConstellationType, List<SatelliteData>> satellites)
        {
            if (!Simulation.IsInitialized)
                throw new InvalidOperationException("Cannot create Scenario until Simulation has been initialized.");

            // Goes through the setter, so a blank stored name becomes the default scenario name.
            Name = name;
            filePath = null;
            this.canEdit = canEdit;
            this.simulationTime = simulationTime;
            this.simulationLength = simulationLength;
            // A missing timeline becomes an empty list. Each entry's Initialize is called before
            // the list is stored.
            if (simulationTimeline == null)
                simulationTimeline = new List<TimelineEntry>();
            simulationTimeline.ForEach(x => x.Initialize());
            SimulationTimeline = simulationTimeline;
            this.isStartDelayEnabled = isStartDelayEnabled;
            this.startDelay = startDelay;
            this.isEndDelayEnabled = isEndDelayEnabled;
            this.endDelay = endDelay;
            this.useElevation = useElevation;
            this.altitude = altitude;
            // A stored number that is not a defined AtmosphericModel falls back to Undefined for
            // the ionosphere. The troposphere below falls back to Dryair instead.
            this.ionosphericModel = Enum.IsDefined(typeof(AtmosphericModel), ionosphericModel) ? ionosphericModel
                                                                                               : AtmosphericModel.Undefined;
            this.ionosphericModelParameters = ionosphericModelParameters;
            EarthHelper.ValidateAtmosphericModelParameters(ionosphericModel, ref ionosphericModelParameters);
            this.troposphericModel = Enum.IsDefined(typeof(AtmosphericModel), troposphericModel) ? troposphericModel
                                                                                                 : AtmosphericModel.Dryair;
            this.troposphericModelParameters = troposphericModelParameters;
            EarthHelper.ValidateAtmosphericModelParameters(troposphericModel, ref troposphericModelParameters);
            this.locations = locations;
            // The scripts are copied into a new collection. The locations collection above is kept
            // as the deserialized instance, and the CollectionChanged handler is attached to it at
            // the end.
            this.scripts = new ObservableRangeCollection<Script>(scripts);

            var heightGeoids = EarthHelper.GetAvailableHeightGeoids(this);
            this.altitudeDatum = heightGeoids.Contains(altitudeDatum) ? altitudeDatum : GravitationalModel.WGS84;

            this.editorMode = editorMode;
            this.dynamics = dynamics;
            this.customDynamics = customDynamics;

            this.almanacProvider = almanacProvider;

            foreach (var constellationType in SatellitesService.GetConstellationTypes())
            {
                almanacs[constellationType] = null;
                // Modes and history stacks come from the serialized data when present. Missing
                // constellation types get Repeating and an empty stack of AlmanacHistorySize.
                this.almanacModes[constellationType] = almanacModes.TryGetValue(constellationType, out var mode) ? mode
                                                                                                                 : AlmanacMode.Repeating;
                this.almanacHistory[constellationType] = almanacHistory.TryGetValue(constellationType, out var stack) ? stack
                                                                                                                      : new FixedSizeStack<string>(AlmanacHistorySize);
            }

            this.elevationMask = elevationMask;
            this.trueHorizon = trueHorizon;
            this.signalLevelMode = signalLevelMode;
            constellations = SatellitesService.GetConstellationTypes()
                                              .Select(ct => Constellation.Create(ct))
                                              .ToDictionary(ct => ct.ConstellationType, ct => ct);

            // Same joint fallback as the public constructor: one undefined value resets both
            // device and mode.
            if (!Enum.IsDefined(typeof(OutputDevice), outputDevice) ||
                !Enum.IsDefined(typeof(OutputMode), outputMode))
            {
                this.outputDevice = OutputDevice.LabSat3;
                this.outputMode = OutputMode.Streaming;
            }
            else
            {
                this.outputDevice = outputDevice;
                this.outputMode = outputMode;
            }

            this.automaticFileNaming = automaticFileNaming;
            this.overwriteAccepted = false;
            this.outputDirectory = outputDirectory;
            this.outputFileName = outputFileName;
            this.quantization = Enum.IsDefined(typeof(Quantization), quantization) ? quantization
                                                                                   : Quantization.Q2Bit;

            // Every supported constellation type gets an entry; types missing from the serialized
            // signals get SignalType.None. For example, data without Navic produces a Navic entry
            // of None, so the Signals setter and OnSettingChanged can index every type.
            var signalDictionary = new Dictionary<ConstellationType, SignalType>();
            foreach (var constellationType in SatellitesService.GetConstellationTypes())
                signalDictionary[constellationType] = signals.TryGetValue(constellationType, out var sig) ? sig : SignalType.None;
            this.Signals = new ReadOnlyDictionary<ConstellationType, SignalType>(signalDictionary);

            channelPlan = OutputHelper.GetChannelPlan(outputDevice, signals, quantization);

            this.isAttenuationEnabled = isAttenuationEnabled;
            this.attenuation = attenuation;

            importedTrajectoryData = null;

            // A list is copied only for constellation types that both dictionaries already
            // contain.
            if (satellites != null)
            {
                foreach (var constellationType in SatellitesService.GetConstellationTypes())
                {
                    if (this.satellites.ContainsKey(constellationType) && satellites.ContainsKey(constellationType))
                        this.satellites[constellationType] = satellites[constellationType];
                }
            }

            // Each raw almanac text is written into a MemoryStream and parsed again. The
            // StreamWriter disposes the stream when the using block ends.
            foreach (var almanac in rawAlmanacs)
            {
                var load = new System.IO.MemoryStream();
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(load))
                {
                    writer.Write(almanac.Value);
                    writer.Flush();
                    // Flush pushes the buffered text into the stream, and Seek rewinds it so
                    // LoadAlmanac reads from the start.
                    load.Seek(0, System.IO.SeekOrigin.Begin);

                    if (Constellations.TryGetValue(almanac.Key, out Constellation constellation))
                    {
                        // The load time is the scenario's start time converted to GNSS time with
                        // the current leap-second count. It is passed by reference, so LoadAlmanac
                        // may change it, and the other constellations are passed along with it.
                        var almanacTime = GnssTime.FromUtc(simulationTime, LeapSecondsHelper.GetLeapSeconds());
                        constellation.LoadAlmanac(load, ref almanacTime,
                                                  Constellations.Values.ToArray());

                        if (constellation.Almanac != null)
                        {
                            // Only an almanac that loaded is recorded. Its FilePath is restored
                            // from almanacPaths, which must have an entry for the same
                            // constellation key.
                            constellation.Almanac.FilePath = almanacPaths[almanac.Key];
                            this.almanacs[almanac.Key] = constellation.Almanac;
                        }
                    }
                }
            }

            // A null name makes OnSettingChanged copy every settings-backed value of this scenario
            // into the application defaults and save them. Opening a scenario therefore replaces
            // the defaults for new scenarios.
            OnSettingChanged(null);

            // The handler is attached to the deserialized locations instance after loading, so
            // restoring the collection does not mark the scenario changed.
            this.locations.CollectionChanged += OnLocationsChanged;

            // Clears the flag set by the setters called during loading, so a freshly opened
            // scenario reports no unsaved edits.
            isChanged = false;
        }

        #region Public methods

        /// <summary>
        /// Part of IChangeTracking. Because of the IsChanged setter rule, this raises
        /// PropertyChanged even when nothing had changed.
        /// </summary>
        public void AcceptChanges()
        {
            IsChanged = false;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Empty or null paths are ignored. The constellation type must be one seeded by the
        /// constructors, or the dictionary indexer throws. PushDistinct is used to add the path,
        /// and the history change does not set IsChanged.
        /// </summary>
        internal void AddToAlmanacHistory(ConstellationType constellationType, string almanacPath)
        {
            if (string.IsNullOrEmpty(almanacPath))
                return;

            AlmanacHistory[constellationType].PushDistinct(almanacPath);

            OnPropertyChanged(nameof(AlmanacHistory));
        }

        /// <summary>
        /// The mode is written into the same dictionary that AlmanacModes wraps, so existing
        /// wrappers see the new mode at once.
        /// </summary>
        internal void SetAlmanacMode(ConstellationType constellationType, AlmanacMode almanacMode)
        {
            almanacModes[constellationType] = almanacMode;

            IsChanged = true;
            OnPropertyChanged(nameof(AlmanacModes));
        }

        #endregion

        /// <summary>
        /// A null or empty name matches every branch and writes all the values below. Any other
        /// name writes at most one group, but Settings.Save runs on every call, even for a name
        /// that matches no branch.
        /// </summary>
        private void OnSettingChanged(string propertyName)
        {
            // Save updated setting as a default setting for future scenarios

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(StartDelay))
                ViewModelLocator.Settings.StartDelay = StartDelay;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(EndDelay))
                ViewModelLocator.Settings.EndDelay = EndDelay;

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(AlmanacProvider))
                ViewModelLocator.Settings.AlmanacProvider = AlmanacProvider;

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(UseElevation))
                ViewModelLocator.Settings.UseElevation = UseElevation;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(AltitudeDatum))
                ViewModelLocator.Settings.AltitudeDatum = AltitudeDatum;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(IonosphericModel))
                ViewModelLocator.Settings.IonosphericModel = IonosphericModel;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(TroposphericModel))
                ViewModelLocator.Settings.TroposphericModel = TroposphericModel;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(Dynamics))
                ViewModelLocator.Settings.Dynamics = Dynamics;

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(OutputDevice))
                ViewModelLocator.Settings.OutputDevice = OutputDevice;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(OutputMode))
                ViewModelLocator.Settings.OutputMode = OutputMode;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(Quantization))
                ViewModelLocator.Settings.Quantization = Quantization;
            // Each of these six keys must be present in Signals, or the indexer throws.
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(Signals))
            {
                ViewModelLocator.Settings.GpsSignals = Signals[ConstellationType.GpsBds];
                ViewModelLocator.Settings.GalileoSignals = Signals[ConstellationType.Galileo];
                ViewModelLocator.Settings.GlonassSignals = Signals[ConstellationType.Glonass];
                ViewModelLocator.Settings.BeiDouSignals = Signals[ConstellationType.BeiDou];
                ViewModelLocator.Settings.NavicSignals = Signals[ConstellationType.Navic];
                ViewModelLocator.Settings.SbasSignals = Signals[ConstellationType.Sbas];
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(IsAttenuationEnabled))
                ViewModelLocator.Settings.AttenuationEnabled = IsAttenuationEnabled;
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(Attenuation))
                ViewModelLocator.Settings.Attenuation = Attenuation;

            // Save new default settings
            ViewModelLocator.Settings.Save();
        }

        /// <summary>
        /// Raises PropertyChanged for Locations and also for IsTrajectoryDefined, because that
        /// property depends on the location count.
        /// </summary>
        private void OnLocationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsChanged = true;
            OnPropertyChanged(nameof(Locations));
            OnPropertyChanged(nameof(IsTrajectoryDefined));
        }
    }
}
