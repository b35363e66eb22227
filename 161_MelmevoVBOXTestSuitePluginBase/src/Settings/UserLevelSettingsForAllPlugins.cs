/*
 * Holds one shared set of display, map, chart, dashboard, recording and online-session
 * preferences, serialized as data-contract members, and publishes it through the static Settings
 * property once Apply is called. Every setter except the four cursor ones stores the value only
 * when it differs and then raises PropertyChanged, so listeners hear only of real changes. Clone
 * builds a separate copy whose file lists are new List instances. DashboardUpdateInterval is not
 * serialized; it is derived from DashboardUpdateRate both in that setter and after
 * deserialization. Apply also passes the start-record flag to the session master and switches the
 * process render mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Interop;
using System.Windows.Media;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// User level settings for all plugins
    /// </summary>
    [DataContract]
    [Serializable]
    public class UserLevelSettingsForAllPlugins : INotifyPropertyChanged
    {
        /// <summary>
        /// Default online session auto file name prefix
        /// </summary>
        private const string DefaultOnlineSessionAutoFileNamePrefix = "VBTS";

        /// <summary>
        /// User level common settings for all plugins
        /// </summary>
        private static UserLevelSettingsForAllPlugins userLevelCommonSettingsForAllPlugins;

        /// <summary>
        /// The cursor size setting.
        /// </summary>
        [DataMember]
        private int cursorSize;

        /// <summary>
        /// The cursor thickness setting.
        /// </summary>
        [DataMember]
        private int cursorThickness;

        /// <summary>
        /// The cursor type setting.
        /// </summary>
        [DataMember]
        private CursorDefinition.Type cursorType;

        /// <summary>
        /// The cursor color setting.
        /// </summary>
        [DataMember]
        private Color cursorColor;

        /// <summary>
        /// The show reports in English only setting
        /// </summary>
        [DataMember]
        private bool showReportsInEnglishOnly;

        /// <summary>
        /// A flag to control whether Test Sessions and Manoeuvres are exported after an analysis is completed
        /// </summary>
        [DataMember]
        private bool automaticallyExportReports;

        /// <summary>
        /// The is start record validation enabled for VBB setting
        /// </summary>
        [DataMember]
        private bool? isStartRecordValidationEnabledForVbb;

        /// <summary>
        /// The disable GPU acceleration setting
        /// </summary>
        [DataMember]
        private bool disableGpuAcceleration;

        /// <summary>
        /// The online map trailing in minutes setting
        /// </summary>
        [DataMember]
        private int onlineModeMapTrailingInMinutes = 30;

        /// <summary>
        /// The default show map type is road view setting
        /// </summary>
        [DataMember]
        private bool defaultShowMapModeIsRoadView;

        /// <summary>
        /// The smooth line style chart setting
        /// </summary>
        [DataMember]
        private bool smoothLineStyleChart;

        /// <summary>
        /// The don't show points on chart setting
        /// </summary>
        [DataMember]
        private bool dontShowPointsOnChart;

        /// <summary>
        /// The requires reset line setting
        /// </summary>
        [DataMember]
        private bool requiresResetLine;

        /// <summary>
        /// The Hide Targets in Map setting
        /// </summary>
        [DataMember]
        private bool hideTargetsInMap;

        /// <summary>
        /// The Show Vertices of Centerline in Map setting
        /// </summary>
        [DataMember]
        private bool showVerticesInMap;

        /// <summary>
        /// The ShowCursorDimensionPoints setting
        /// </summary>
        [DataMember]
        private bool showCursorDimensionPoints;

        /// <summary>
        /// DBC1FileForVbb setting
        /// </summary>
        [DataMember]
        private List<string> dbc1FileForVbb;

        /// <summary>
        /// DBC2FileForVbb setting
        /// </summary>
        [DataMember]
        private List<string> dbc2FileForVbb;

        /// <summary>
        /// The dashboard update interval setting
        /// </summary>
        private double dashboardUpdateInterval = 0.1;

        /// <summary>
        /// The dashboard update rate setting
        /// </summary>
        [DataMember]
        private int dashboardUpdateRate = 10;

        /// <summary>
        /// The AutoSaveOnlineSession for RT3/Racelogger setting
        /// </summary>
        [DataMember]
        private bool autoSaveOnlineSession;

        /// <summary>
        /// The Online session auto file name prefix setting
        /// </summary>
        [DataMember]
        private string onlineSessionAutoFileNamePrefix;

        /// <summary>
        /// The Path To Store Online Sessions setting
        /// </summary>
        [DataMember]
        private string pathToStoreOnlineSessions;

        /// <summary>
        /// The default Map Source setting
        /// </summary>
        [DataMember]
        private string mapSource;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public static UserLevelSettingsForAllPlugins Settings => userLevelCommonSettingsForAllPlugins;

        /// <summary>
        /// Apply the settings
        /// </summary>
        public void Apply()
        {
            // Makes this instance the one returned by the static Settings; until the first Apply,
            // Settings returns null. Later edits to this object are seen through Settings at once,
            // since Settings holds the same reference rather than a copy.
            userLevelCommonSettingsForAllPlugins = this;

            // The nullable value is passed as it is, so null reaches the session master as null
            // rather than being turned into false.
            SessionsMaster.Instance.IsStartRecordValidationEnabledByUserForVbb = IsStartRecordValidationEnabledForVbb;

            // ProcessRenderMode governs all WPF rendering in the process and is written only when
            // it differs from the wanted mode. True forces software-only rendering, false returns
            // to Default, so turning the option off and applying again undoes an earlier switch.
            if (DisableGpuAcceleration && RenderOptions.ProcessRenderMode != RenderMode.SoftwareOnly)
            {
                // Setting Render Mode to SW Only 
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
            else if (!DisableGpuAcceleration && RenderOptions.ProcessRenderMode != RenderMode.Default)
            {
                // Setting Render Mode back to Default 
                RenderOptions.ProcessRenderMode = RenderMode.Default;
            }
        }

        /// <summary>
        /// Values are copied through the public getters, so the copy stores what the getters
        /// derive: under an en-GB UI culture ShowReportsInEnglishOnly reads false and the copy
        /// holds false, and an empty prefix reaches the copy's setter as the default prefix. The
        /// file lists are copied with ToList, so editing one object's list leaves the other's
        /// alone, while a null list stays null. Setting DashboardUpdateRate through its setter also
        /// rebuilds the copy's interval whenever the rate is not the starting 10.
        /// </summary>
        public UserLevelSettingsForAllPlugins Clone() =>
            new UserLevelSettingsForAllPlugins
            {
                ShowVerticesInMap = ShowVerticesInMap,
                ShowCursorDimensionPoints = ShowCursorDimensionPoints,
                AutomaticallyExportReports = AutomaticallyExportReports,
                RequiresResetLine = RequiresResetLine,
                DontShowPointsOnChart = DontShowPointsOnChart,
                SmoothLineStyleChart = SmoothLineStyleChart,
                DefaultShowMapModeIsRoadView = DefaultShowMapModeIsRoadView,
                DisableGpuAcceleration = DisableGpuAcceleration,
                ShowReportsInEnglishOnly = ShowReportsInEnglishOnly,
                DashboardUpdateRate = DashboardUpdateRate,
                IsStartRecordValidationEnabledForVbb = IsStartRecordValidationEnabledForVbb,
                HideTargetsInMap = HideTargetsInMap,
                OnlineModeMapTrailingInMinutes = OnlineModeMapTrailingInMinutes,
                DBC1FileForVbb = this.DBC1FileForVbb?.ToList(),
                DBC2FileForVbb = this.DBC2FileForVbb?.ToList(),
                AutoSaveOnlineSession = AutoSaveOnlineSession,
                OnlineSessionAutoFileNamePrefix = OnlineSessionAutoFileNamePrefix,
                pathToStoreOnlineSessions = pathToStoreOnlineSessions,
                MapSource = MapSource
            };

        /// <summary>
        /// Cursor size, thickness, type and colour are plain stored values with no change check and
        /// no PropertyChanged, so listeners are not told when they change.
        /// </summary>
        public int CursorSize
        {
            get => cursorSize;
            set => cursorSize = value;
        }

        public int CursorThickness
        {
            get => cursorThickness;
            set => cursorThickness = value;
        }

        public CursorDefinition.Type CursorType
        {
            get => cursorType;
            set => cursorType = value;
        }

        public Color CursorColor
        {
            get => cursorColor;
            set => cursorColor = value;
        }

        public bool ShowReportsInEnglishOnly
        {
            // The stored flag only takes effect outside the en-GB UI culture; under en-GB the
            // getter reads false whatever was stored. With culture de-DE and the field true it
            // reads true.
            get => Infralution.Localization.Wpf.CultureManager.UICulture.Name != "en-GB" && showReportsInEnglishOnly;
            set
            {
                // The check compares against the stored field, not the culture-dependent getter,
                // so under en-GB setting true still stores it and raises the event even though the
                // property keeps reading false.
                if (showReportsInEnglishOnly != value)
                {
                    showReportsInEnglishOnly = value;
                    PropertyChanged.Raise(this, nameof(ShowReportsInEnglishOnly));
                }
            }
        }

        public bool AutomaticallyExportReports
        {
            get => automaticallyExportReports;
            set
            {
                if (automaticallyExportReports != value)
                {
                    automaticallyExportReports = value;
                    PropertyChanged.Raise(this, nameof(AutomaticallyExportReports));
                }
            }
        }

        /// <summary>
        /// Null stays distinct from false here and is compared as such, so changing null to false
        /// counts as a change and raises the event.
        /// </summary>
        public bool? IsStartRecordValidationEnabledForVbb
        {
            get => isStartRecordValidationEnabledForVbb;
            set
            {
                if (isStartRecordValidationEnabledForVbb != value)
                {
                    isStartRecordValidationEnabledForVbb = value;
                    PropertyChanged.Raise(this, nameof(IsStartRecordValidationEnabledForVbb));
                }
            }
        }

        /// <summary>
        /// Only stored here; the process render mode changes when Apply runs, not when this is set.
        /// </summary>
        public bool DisableGpuAcceleration
        {
            get => disableGpuAcceleration;
            set
            {
                if (disableGpuAcceleration != value)
                {
                    disableGpuAcceleration = value;
                    PropertyChanged.Raise(this, nameof(DisableGpuAcceleration));
                }
            }
        }

        /// <summary>
        /// No range is enforced; any integer is stored. A new instance starts at 30.
        /// </summary>
        public int OnlineModeMapTrailingInMinutes
        {
            get => onlineModeMapTrailingInMinutes;
            set
            {
                if (onlineModeMapTrailingInMinutes != value)
                {
                    onlineModeMapTrailingInMinutes = value;
                    PropertyChanged.Raise(this, nameof(OnlineModeMapTrailingInMinutes));
                }
            }
        }

        public bool DefaultShowMapModeIsRoadView
        {
            get => defaultShowMapModeIsRoadView;
            set
            {
                if (defaultShowMapModeIsRoadView != value)
                {
                    defaultShowMapModeIsRoadView = value;
                    PropertyChanged.Raise(this, nameof(DefaultShowMapModeIsRoadView));
                }
            }
        }

        public bool SmoothLineStyleChart
        {
            get => smoothLineStyleChart;
            set
            {
                if (smoothLineStyleChart != value)
                {
                    smoothLineStyleChart = value;
                    PropertyChanged.Raise(this, nameof(SmoothLineStyleChart));
                }
            }
        }

        /// <summary>
        /// Readable only inside the assembly: the reciprocal of DashboardUpdateRate rounded to
        /// three decimal places, kept in step by the rate setter and the deserialization callback.
        /// The starting 0.1 matches the starting rate of 10.
        /// </summary>
        internal double DashboardUpdateInterval => dashboardUpdateInterval;

        public int DashboardUpdateRate
        {
            get => dashboardUpdateRate;
            set
            {
                if (dashboardUpdateRate != value)
                {
                    dashboardUpdateRate = value;
                    // Recomputed on each real change, e.g. rate 3 gives 1/3 rounded to 0.333 and
                    // rate 20 gives 0.05. The division is floating-point, so a rate of 0 yields
                    // positive infinity instead of throwing.
                    dashboardUpdateInterval = Math.Round(1.0 / dashboardUpdateRate, 3);
                    PropertyChanged.Raise(this, nameof(DashboardUpdateRate));
                }
            }
        }

        public bool DontShowPointsOnChart
        {
            get => dontShowPointsOnChart;
            set
            {
                if (dontShowPointsOnChart != value)
                {
                    dontShowPointsOnChart = value;
                    PropertyChanged.Raise(this, nameof(DontShowPointsOnChart));
                }
            }
        }

        public bool RequiresResetLine
        {
            get => requiresResetLine;
            set
            {
                if (requiresResetLine != value)
                {
                    requiresResetLine = value;
                    PropertyChanged.Raise(this, nameof(RequiresResetLine));
                }
            }
        }

        public bool HideTargetsInMap
        {
            get => hideTargetsInMap;
            set
            {
                if (hideTargetsInMap != value)
                {
                    hideTargetsInMap = value;
                    PropertyChanged.Raise(this, nameof(HideTargetsInMap));
                }
            }
        }

        public bool ShowVerticesInMap
        {
            get => showVerticesInMap;
            set
            {
                if (showVerticesInMap != value)
                {
                    showVerticesInMap = value;
                    PropertyChanged.Raise(this, nameof(ShowVerticesInMap));
                }
            }
        }

        public bool ShowCursorDimensionPoints
        {
            get => showCursorDimensionPoints;
            set
            {
                if (showCursorDimensionPoints != value)
                {
                    showCursorDimensionPoints = value;
                    PropertyChanged.Raise(this, nameof(ShowCursorDimensionPoints));
                }
            }
        }

        public List<string> DBC1FileForVbb
        {
            get => dbc1FileForVbb;
            set
            {
                // Compares list references, not contents: adding to or removing from the current
                // list in place raises nothing, while assigning a new list with identical entries
                // counts as a change.
                if (dbc1FileForVbb != value)
                {
                    dbc1FileForVbb = value;
                    PropertyChanged.Raise(this, nameof(DBC1FileForVbb));
                }
            }
        }

        public List<string> DBC2FileForVbb
        {
            get => dbc2FileForVbb;
            set
            {
                if (dbc2FileForVbb != value)
                {
                    dbc2FileForVbb = value;
                    PropertyChanged.Raise(this, nameof(DBC2FileForVbb));
                }
            }
        }

        public bool AutoSaveOnlineSession
        {
            get => autoSaveOnlineSession;
            set
            {
                if (autoSaveOnlineSession != value)
                {
                    autoSaveOnlineSession = value;
                    PropertyChanged.Raise(this, nameof(AutoSaveOnlineSession));
                }
            }
        }

        public string OnlineSessionAutoFileNamePrefix
        {
            // Never returns null or empty: a null or empty stored value reads as the default
            // prefix constant.
            get => !string.IsNullOrEmpty(onlineSessionAutoFileNamePrefix) ? onlineSessionAutoFileNamePrefix : DefaultOnlineSessionAutoFileNamePrefix;
            set
            {
                if (onlineSessionAutoFileNamePrefix != value)
                {
                    // The incoming value is compared raw but stored after
                    // RemoveInvalidFileNameCharacters, so if that call alters the string,
                    // assigning the same raw text again still compares unequal and raises
                    // PropertyChanged again. Null is stored as null and then reads as the default.
                    onlineSessionAutoFileNamePrefix = value?.RemoveInvalidFileNameCharacters();
                    PropertyChanged.Raise(this, nameof(OnlineSessionAutoFileNamePrefix));
                }
            }
        }

        public string PathToStoreOnlineSessions
        {
            // Stored as given with no path check; null and empty are kept and returned unchanged.
            get => pathToStoreOnlineSessions;
            set
            {
                if (pathToStoreOnlineSessions != value)
                {
                    pathToStoreOnlineSessions = value;
                    PropertyChanged.Raise(this, nameof(PathToStoreOnlineSessions));
                }
            }
        }

        public string MapSource
        {
            // Same change-check pattern as the other settings; the string is stored as given and
            // can be null.
            get => mapSource;
            set
            {
                if (mapSource != value)
                {
                    mapSource = value;
                    PropertyChanged.Raise(this, nameof(MapSource));
                }
            }
        }

        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            // Deserialization bypasses constructors and field initializers, and the interval is
            // not a data member, so without this it would stay 0 instead of matching the loaded
            // rate. If the rate was absent from the data it is 0 here too, and the interval
            // becomes positive infinity.
            dashboardUpdateInterval = Math.Round(1.0 / dashboardUpdateRate, 3);
        }

        /// <summary>
        /// Raised through the Raise helper by every notifying setter, with that property's name as
        /// the argument.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
