using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.SessionManager;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// View model for window used to override the intelligent detection of latitude/longitude channels
    /// and swaps them around.
    /// </summary>
    [DialogView(typeof(LatLongSwapDialog))]
    public class LatLongSwapViewModel : INotifyPropertyChanged
    {
        private Dictionary<string, ChannelInfo> latChannelsPerSession = new Dictionary<string, ChannelInfo>();
        private Dictionary<string, ChannelInfo> lngChannelsPerSession = new Dictionary<string, ChannelInfo>();
        private List<IChannelDropDownItem> availablechannels;
        private Dictionary<string, bool> inversionPerSession = new Dictionary<string, bool>();
        private Dictionary<string, XYComparisonSettings> compareSettingsPerSession = new Dictionary<string, XYComparisonSettings>();
        private List<IChannelDropDownItem> availableHeadingChannels;
        private List<PluginLevelSessionInfo> availableSessions;
        private PluginViewModelBase plugin;
        private System.Windows.Media.Color selectedReferenceColour;
        private XYSourceMode selectedMode;
        /// <summary>
        /// Colour of the reference line drawn by Compare mode. Defaults to the
        /// persisted MapViewModel.CompareReferenceColour on open.
        /// </summary>
        public System.Windows.Media.Color SelectedReferenceColour
        {
            get { return selectedReferenceColour; }
            set
            {
                // Notifies only on an actual change, so repeated assignments from the view stay
                // silent.
                if (selectedReferenceColour != value)
                {
                    selectedReferenceColour = value;
                    FirePropertyChanged("SelectedReferenceColour");
                }
            }
        }
        private PluginLevelSessionInfo selectedSession;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plugin">The plugin that the GPS Trace Map is on.</param>
        public LatLongSwapViewModel(PluginViewModelBase plugin)
        {
            // Sessions flagged OnlineModeNoSession are never offered.
            availableSessions = plugin.SessionInfoList.Where(c => !c.OnlineModeNoSession).ToList();
            this.plugin = plugin;
            // Copy any previously stored per-session compare settings so that the dialog shows
            // the user's last choices when reopened.
            if (plugin.MapVM?.xyComparisonSettings != null)
            {
                foreach (var kvp in plugin.MapVM.xyComparisonSettings)
                {
                    // A null stored block is replaced by a default one, so the dialog never holds
                    // null blocks taken from the map.
                    compareSettingsPerSession[kvp.Key] = kvp.Value?.Clone() ?? new XYComparisonSettings();
                }
            }

            // With several sessions and no non-empty grid selection, SelectedSession stays null.
            // Every setter that checks selectedSession then ignores edits until a session is
            // picked.
            if (availableSessions.Count == 1)
            {
                SelectedSession = availableSessions[0];
            }
            else
            {
                // Default to the selected grid session if available.
                MultipleRunsTestViewModel MRTVM = plugin as MultipleRunsTestViewModel;
                if (MRTVM != null && MRTVM.SelectedGridSession != null && !MRTVM.SelectedGridSession.IsEmpty)
                {
                    SelectedSession = MRTVM.SelectedGridSession.Session;
                }
            }

            // Mode and reference colour: initialise from the persisted MapViewModel. If any
            // session has an active compare block, start in Compare mode so the user doesn't
            // have to toggle it again on every reopen.
            selectedMode = compareSettingsPerSession.Values.Any(s => s != null && s.IsActive)
                ? XYSourceMode.ComparePosition
                : XYSourceMode.ReplacePrimary;
            // When there is no map view model, the colour falls back to opaque magenta.
            selectedReferenceColour = plugin.MapVM?.CompareReferenceColour
                ?? System.Windows.Media.Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF);
        }

        /// <summary>
        /// Gets or sets the map source mode. In Replace mode the user-selected primary channels
        /// drive the map. In Compare mode the block in xyComparisonSettings[sessionKey] is used.
        /// </summary>
        public XYSourceMode SelectedMode
        {
            get { return selectedMode; }
            set
            {
                if (selectedMode != value)
                {
                    selectedMode = value;
                    // The two boolean views are derived from selectedMode, so both must be raised
                    // with it.
                    FirePropertyChanged("SelectedMode");
                    FirePropertyChanged("IsReplaceMode");
                    FirePropertyChanged("IsCompareMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether Replace mode is selected.
        /// </summary>
        public bool IsReplaceMode
        {
            get { return selectedMode == XYSourceMode.ReplacePrimary; }
            set
            {
                // Setting false is ignored. When a radio pair unchecks this button, the other
                // button's true value alone decides the mode.
                if (value)
                {
                    SelectedMode = XYSourceMode.ReplacePrimary;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether Compare mode is selected.
        /// </summary>
        public bool IsCompareMode
        {
            get { return selectedMode == XYSourceMode.ComparePosition; }
            set
            {
                // Setting false is ignored, for the same reason as IsReplaceMode.
                if (value)
                {
                    SelectedMode = XYSourceMode.ComparePosition;
                }
            }
        }

        /// <summary>
        /// Gets or sets the available channels.
        /// </summary>
        public List<IChannelDropDownItem> AvailableChannels
        {
            get { return availablechannels; }
            set
            {
                availablechannels = value;
                FirePropertyChanged("AvailableChannels");
            }
        }

        /// <summary>
        /// Gets or sets the available heading channels.
        /// </summary>
        public List<IChannelDropDownItem> AvailableHeadingChannels
        {
            get { return availableHeadingChannels; }
            set
            {
                availableHeadingChannels = value;
                FirePropertyChanged("AvailableHeadingChannels");
            }
        }

        /// <summary>
        /// Gets the available sessions.
        /// </summary>
        public List<PluginLevelSessionInfo> AvailableSessions
        {
            get { return availableSessions; }
        }

        /// <summary>
        /// Gets the selected session to use for channel detection.
        /// </summary>
        public PluginLevelSessionInfo SelectedSession
        {
            get { return selectedSession; }
            set
            {
                if (selectedSession != value)
                {
                    selectedSession = value;
                    FirePropertyChanged("SelectedSession");
                    if (selectedSession != null)
                    {
                        // Offers only channels with no standard role or with a latitude/longitude
                        // role, and excludes auto-calculated channels.
                        AvailableChannels = selectedSession.Session.GetAllChannels(plugin).Where(c => (c.StandardChannel == VBoxChannel.None || c.StandardChannel == VBoxChannel.Latitude || c.StandardChannel == VBoxChannel.Longitude)
                                                                                        && !c.IsAutoCalculatedChannel).Select(d => d.ToChannelInfo()).Cast<IChannelDropDownItem>().ToList();
                        // Offers only channels with no standard role or with a heading role, and
                        // excludes auto-calculated channels.
                        AvailableHeadingChannels = selectedSession.Session.GetAllChannels(plugin).Where(c => (c.StandardChannel == VBoxChannel.None || c.StandardChannel == VBoxChannel.Heading)
                                                                                        && !c.IsAutoCalculatedChannel).Select(d => d.ToChannelInfo()).Cast<IChannelDropDownItem>().ToList();
                        // A stored override wins. Otherwise the plugin channel matching the
                        // session's own latitude channel is used, which may be null if none
                        // matches.
                        var latChannel = latChannelsPerSession.ContainsKey(selectedSession.SessionKey) 
                            ? latChannelsPerSession[selectedSession.SessionKey]
                            : plugin.AvailableChannels.Find((ChannelInfo c) => c.ChannelWithContextId(plugin).Equals(selectedSession.Session.LatitudeChannel));
                        var lngChannel = lngChannelsPerSession.ContainsKey(selectedSession.SessionKey)
                            ? lngChannelsPerSession[selectedSession.SessionKey]
                            : plugin.AvailableChannels.Find((ChannelInfo c) => c.ChannelWithContextId(plugin).Equals(selectedSession.Session.LongitudeChannel));
                        // Without an override, the session's own InvertLongitude flag is the
                        // default.
                        bool iversion = inversionPerSession.ContainsKey(selectedSession.SessionKey) ?
                            inversionPerSession[selectedSession.SessionKey]: selectedSession.Session.InvertLongitude;
                        // These setters store into the per-session dictionaries only when the
                        // value differs from the one shown for the previous session. A session can
                        // therefore be viewed without getting an entry in LatChannelsPerSession,
                        // LngChannelsPerSession or InversionPerSession.
                        SelectedLatitudeChannel = latChannel;
                        SelectedLongitudeChannel = lngChannel;
                        SelectedInversion = iversion;

                        // Initialise per-session compare block.
                        var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);

                        // Enable auto-detect only when both GNSSToD and IMUToD are present
                        bool hasGnss = HasChannel(selectedSession.Session, plugin, "GNSSToD");
                        bool hasImu = HasChannel(selectedSession.Session, plugin, "IMUToD");
                        // Set on every session change, so moving to a session without both ToD
                        // channels turns auto-detect off.
                        IsAutoDetectAvailable = hasGnss && hasImu;

                        if (IsAutoDetectAvailable)
                        {
                            // Try to detect and cache the time lag for this session
                            if (settings.DetectedMedianLagSeconds == 0)
                            {
                                // Detection runs only while the cached value is 0. A session whose
                                // detected lag rounds to 0 is therefore analysed again every time
                                // it is selected.
                                var detected = TryDetectTimeLagSeconds(selectedSession.Session, plugin);
                                if (detected.HasValue)
                                {
                                    settings.DetectedMedianLagSeconds = detected.Value;
                                }
                            }

                            // Seed current time lag from detected value only when not editing
                            // existing settings (defaults state: no explicit offset yet).
                            if (settings.LatitudeChannel == null &&
                                settings.LongitudeChannel == null &&
                                settings.TimeLagSeconds == 0 &&
                                settings.DetectedMedianLagSeconds > 0)
                            {
                                // Seeding happens only for an untouched block with no reference
                                // channels and no lag yet, and only with a positive detected
                                // value. It has to run before the block is pushed into the bound
                                // properties below.
                                settings.TimeLagSeconds = settings.DetectedMedianLagSeconds;
                            }
                        }

                        // The setters write back into the same settings block. A value identical
                        // to the previous session's selection is not rewritten.
                        SelectedRefLatitudeChannel = settings.LatitudeChannel;
                        SelectedRefLongitudeChannel = settings.LongitudeChannel;
                        // When no heading is stored, the default heading is assigned, and through
                        // the setter it is written into the block.
                        SelectedHeadingChannel = settings.HeadingChannel ?? GetDefaultHeadingChannel();
                        SelectedRefInversion = settings.InvertLongitude;
                        double storedLagSeconds = settings.TimeLagSeconds;
                        AutoDetectTimeLagEnabled = settings.AutoDetectTimeLag;
                        // With auto-detect locked, the editable lag is shown as 0 rather than the
                        // stored value.
                        TimeLagSeconds = settings.AutoDetectTimeLag ? 0.0 : storedLagSeconds;
                        // The step depends on the session's log rate, so it must be refreshed
                        // whenever the session changes.
                        FirePropertyChanged("TimeLagStepSeconds");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the XYComparisonSettings for the given session key, creating a fresh default
        /// instance and storing it if no entry exists yet.
        /// </summary>
        private XYComparisonSettings GetOrCreateCompareSettings(string sessionKey)
        {
            XYComparisonSettings settings;
            // An entry stored as null is treated like a missing key and replaced with a default
            // block.
            if (!compareSettingsPerSession.TryGetValue(sessionKey, out settings) || settings == null)
            {
                settings = new XYComparisonSettings();
                compareSettingsPerSession[sessionKey] = settings;
            }
            return settings;
        }

        /// <summary>
        /// Returns the canonical Heading channel from the session, if available.
        /// </summary>
        private ChannelInfo GetDefaultHeadingChannel()
        {
            // Returns null when the list is unset or no ChannelInfo carries the Heading standard
            // channel.
            return availableHeadingChannels?.OfType<ChannelInfo>().FirstOrDefault(c =>
                c.Channel != null && c.Channel.StandardChannel == VBoxChannel.Heading);
        }

        /// <summary>
        /// Attempts to detect the time lag in seconds between GNSSToD and IMUToD channels,
        /// using the smallest non-negative IMUToD minus GNSSToD difference.
        /// </summary>
        /// <param name="session">The session to analyze.</param>
        /// <param name="plugin">The plugin instance (for channel resolution and RDB).</param>
        /// <returns>Time lag in seconds or null when undetectable.</returns>
        private static double? TryDetectTimeLagSeconds(SessionBase session, PluginViewModelBase plugin)
        {
            if (session == null || plugin == null)
                return null;

            // Resolve ToD channels
            var allChannels = session.GetAllChannels(plugin).ToList();
            // The names must match exactly and the first match is taken. HasChannel uses the same
            // comparison, so availability and detection agree.
            var gnssToDInfo = allChannels.FirstOrDefault(c => c.ChannelName == "GNSSToD");
            var imuToDInfo = allChannels.FirstOrDefault(c => c.ChannelName == "IMUToD");

            var gnssToD = gnssToDInfo?.ToChannelInfo()?.Channel;
            var imuToD = imuToDInfo?.ToChannelInfo()?.Channel;

            // Either channel failing to convert to a ChannelInfo with a Channel makes detection
            // return null, even when HasChannel reported both names present.
            if (gnssToD == null || imuToD == null)
                return null;

            // Sample a short window around the middle of the session
            var channelsToFetch = new List<MelmevoChannel>() { gnssToD, imuToD };
            double? midTime = null;
            if (session.StartTime != null && session.EndTime != null)
                midTime = ((double)session.StartTime.Value + (double)session.EndTime.Value) / 2.0;

            // The window is 0.5 s in total, centred on the session midpoint.
            double sampleWindowSeconds = 0.25; // +/- 250 ms
            // If the session lacks either a start or an end time, midTime is null and both bounds
            // passed here are null as well.
            var records = session.GetRecordsInRange(
                midTime - sampleWindowSeconds,
                midTime + sampleWindowSeconds,
                channelsToFetch,
                true);

            double? movingMin = null;
            int sampleCount = 0;

            foreach (var rec in records)
            {
                // The cap counts every record read, including non-GNSS records and skipped pairs,
                // so at most 200 records are looked at, not 200 usable pairs.
                if (++sampleCount > 200) break;

                // Only GNSSGroupChannelsRecord records contribute. Other record types still use up
                // the 200-record budget.
                if (rec is GNSSGroupChannelsRecord gnssRec)
                {
                    // Only read lag when we have legitimate numeric values
                    double? latRaw = gnssRec.GetChannelValueFromAnyGroup(gnssToD, plugin, false);
                    // latRaw holds the GNSSToD value and lngRaw holds the IMUToD value, despite
                    // their names.
                    double? lngRaw = gnssRec.GetChannelValueFromAnyGroup(imuToD, plugin, false);

                    if (latRaw.HasValue && lngRaw.HasValue)
                    {
                        // Skip zero/zero pairs to avoid sync artefacts
                        if (latRaw.Value == 0.0 && lngRaw.Value == 0.0)
                            continue;

                        // The difference is IMUToD minus GNSSToD. Negative differences are dropped
                        // and the smallest remaining one is kept. For pairs giving 30, 24 and -5,
                        // the minimum is 24; divided by 1000 that becomes 0.024 s before
                        // quantising.
                        double diffMicros = lngRaw.Value - latRaw.Value;
                        if (diffMicros < 0) // discard negative values
                            continue;

                        // Keep the smallest non-negative value we observe
                        if (!movingMin.HasValue || diffMicros < movingMin.Value)
                            movingMin = diffMicros;
                    } 
                }
            }

            // Returns null when no non-zero, non-negative pair was seen. The caller then leaves
            // DetectedMedianLagSeconds unchanged.
            if (!movingMin.HasValue)
                return null;

            // Convert to seconds
            double lagSeconds = movingMin.Value / 1000.0;
            // Quantise to uncertainty of log rate
            double logRate = (session.LogRate > 0) ? session.LogRate : 100.0;
            // A missing or non-positive log rate falls back to 100 Hz, the same fallback
            // TimeLagStepSeconds uses, so the detected lag lands on the spinner's step. At 50 Hz
            // the period is 0.02 s.
            double uncertaintySeconds = 1 / logRate;

            // Snaps the lag to a whole number of log periods. Math.Round uses round-half-to-even
            // by default, so a lag of exactly 2.5 periods becomes 2. The outer Math.Round works on
            // whole samples, which clears residue left by multiplying by the period. For example,
            // 23.7 at 100 Hz gives 0.0237 s, which is 2.37 periods, rounded to 2, giving 0.02 s.
            lagSeconds = Math.Round(Math.Round(lagSeconds / uncertaintySeconds) * uncertaintySeconds * logRate) / logRate;
            return lagSeconds;
        }

        /// <summary>
        /// Gets or sets the selected channel to use as latitude.
        /// </summary>
        public IChannelDropDownItem SelectedLatitudeChannel
        {
            get { return selectedLatitudeChannel; }
            set
            {
                if (selectedLatitudeChannel != value && selectedSession != null)
                {
                    selectedLatitudeChannel = value;
                    // Items that are not ChannelInfo are stored as null for this session.
                    ChannelInfo chan = SelectedLatitudeChannel as ChannelInfo;
                    if (latChannelsPerSession.ContainsKey(selectedSession.SessionKey))
                    {
                        latChannelsPerSession[selectedSession.SessionKey] = chan;
                    }
                    else
                    {
                        latChannelsPerSession.Add(selectedSession.SessionKey, chan);
                    }
                    FirePropertyChanged("SelectedLatitudeChannel");

                }
            }
        }
        // Internal accessors for plugin code to persist per-session overrides.
        internal Dictionary<string, ChannelInfo> LatChannelsPerSession { get { return latChannelsPerSession; } }
        /// <summary>
        /// These return the live dictionaries this view model mutates, not snapshots.
        /// </summary>
        internal Dictionary<string, bool> InversionPerSession { get { return inversionPerSession; } }
        internal Dictionary<string, ChannelInfo> LngChannelsPerSession { get { return lngChannelsPerSession; } }
        internal Dictionary<string, XYComparisonSettings> CompareSettingsPerSession { get { return compareSettingsPerSession; } }

        /// <summary>
        /// Gets or sets whether inversion should occur before analysing latitude/longitude.
        /// </summary>
        public bool SelectedInversion
        {
            get { return selectedInversion; }
            set
            {
                if (selectedInversion != value && selectedSession != null)
                {
                    selectedInversion = value;
                    if (inversionPerSession.ContainsKey(selectedSession.SessionKey))
                    {
                        inversionPerSession[selectedSession.SessionKey] = value;
                    }
                    else
                    {
                        inversionPerSession.Add(selectedSession.SessionKey, value);
                    }
                    FirePropertyChanged("SelectedInversion");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected channel to use as longitude.
        /// </summary>
        public IChannelDropDownItem SelectedLongitudeChannel
        {
            get { return selectedLongitudeChannel; }
            set
            {
                if (selectedLongitudeChannel != value && selectedSession != null)
                {
                    selectedLongitudeChannel = value;
                    // Items that are not ChannelInfo are stored as null for this session.
                    ChannelInfo chan = SelectedLongitudeChannel as ChannelInfo;
                    if (lngChannelsPerSession.ContainsKey(selectedSession.SessionKey))
                    {
                        lngChannelsPerSession[selectedSession.SessionKey] = chan;
                    }
                    else
                    {
                        lngChannelsPerSession.Add(selectedSession.SessionKey, chan);
                    }
                    FirePropertyChanged("SelectedLongitudeChannel");

                }
            }
        }

        #region Compare-overlay bindings (per-session, stored in XYComparisonSettings)


        /// <summary>
        /// Gets or sets the reference lat channel for the compare overlay.
        /// </summary>
        public IChannelDropDownItem SelectedRefLatitudeChannel
        {
            get { return selectedRefLatitudeChannel; }
            set
            {
                if (selectedRefLatitudeChannel != value && selectedSession != null)
                {
                    selectedRefLatitudeChannel = value;
                    var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                    settings.LatitudeChannel = value as ChannelInfo;
                    FirePropertyChanged("SelectedRefLatitudeChannel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference lon channel for the compare overlay.
        /// </summary>
        public IChannelDropDownItem SelectedRefLongitudeChannel
        {
            get { return selectedRefLongitudeChannel; }
            set
            {
                if (selectedRefLongitudeChannel != value && selectedSession != null)
                {
                    selectedRefLongitudeChannel = value;
                    var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                    settings.LongitudeChannel = value as ChannelInfo;
                    FirePropertyChanged("SelectedRefLongitudeChannel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the heading channel for displaying the arrow.
        /// </summary>
        public IChannelDropDownItem SelectedHeadingChannel
        {
            get { return selectedHeadingChannel; }
            set
            {
                if (selectedHeadingChannel != value && selectedSession != null)
                {
                    selectedHeadingChannel = value;
                    var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                    settings.HeadingChannel = value as ChannelInfo;
                    FirePropertyChanged("SelectedHeadingChannel");
                }
            }
        }

        /// <summary>
        /// Whether the reference lon channel is inverted. Unlike the primary checkbox,
        /// this value is never inherited from the session and starts off by default.
        /// </summary>
        public bool SelectedRefInversion
        {
            get { return selectedRefInversion; }
            set
            {
                if (selectedRefInversion != value && selectedSession != null)
                {
                    selectedRefInversion = value;
                    var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                    settings.InvertLongitude = value;
                    FirePropertyChanged("SelectedRefInversion");
                }
            }
        }

        /// <summary>
        /// Gets or sets the time lag in seconds.
        /// </summary>
        public double TimeLagSeconds
        {
            get { return timeLagSeconds; }
            set
            {
                // Exact double comparison means only an unchanged value skips the write. Edits
                // made with no session selected are dropped.
                if (timeLagSeconds != value && selectedSession != null)
                {
                    timeLagSeconds = value;
                    var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                    settings.TimeLagSeconds = value;
                    FirePropertyChanged("TimeLagSeconds");
                }
            }
        }

        /// <summary>
        /// Gets the time lag step based on the session log rate.
        /// </summary>
        public double TimeLagStepSeconds
        {
            get
            {
                // A null session or log rate gives 100 Hz, and a non-positive rate also falls back
                // to 0.01 s.
                double hz = selectedSession?.Session?.LogRate ?? 100.0;
                return hz > 0 ? (1.0 / hz) : (1.0 / 100.0);
            }
        }

        /// <summary>
        /// Gets or sets whether auto-detection of time lag is available.
        /// Set to true when both GNSSToD and IMUToD channels are present.
        /// </summary>
        public bool IsAutoDetectAvailable
        {
            get { return isAutoDetectAvailable; }
            set
            {
                if (isAutoDetectAvailable != value)
                {
                    isAutoDetectAvailable = value;
                    FirePropertyChanged("IsAutoDetectAvailable");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether time lag should be auto-detected and locked in.
        /// </summary>
        public bool AutoDetectTimeLagEnabled
        {
            get { return autoDetectTimeLagEnabled; }
            set
            {
                // The flag changes even with no session selected, but the settings block and the
                // lag are updated only when a session exists.
                if (autoDetectTimeLagEnabled != value)
                {
                    autoDetectTimeLagEnabled = value;
                    if (selectedSession != null)
                    {
                        var settings = GetOrCreateCompareSettings(selectedSession.SessionKey);
                        settings.AutoDetectTimeLag = value;

                        // This writes 0 into the session's settings.TimeLagSeconds through the
                        // property setter.
                        if (value)
                        {
                            // locking auto-detect must override any manual value immediately
                            TimeLagSeconds = 0.0;
                        }
                        else
                        {
                            // unlocking seeds the editable value with the last known detected median
                            if (settings.DetectedMedianLagSeconds > 0)
                            {
                                // Only a positive detected median seeds the value. Otherwise the
                                // current lag stays in place.
                                TimeLagSeconds = settings.DetectedMedianLagSeconds;
                            }
                        }
                    }
                    FirePropertyChanged("AutoDetectTimeLagEnabled");
                    FirePropertyChanged("IsTimeLagEditable");
                }
            }
        }

        /// <summary>
        /// Gets whether the time lag value can be edited.
        /// </summary>
        public bool IsTimeLagEditable
        {
            // Always the inverse of the auto-detect lock.
            get { return !autoDetectTimeLagEnabled; }
        }

        /// <summary>
        /// Checks if a channel of the specified name exists in the session.
        /// </summary>
        private static bool HasChannel(SessionBase session, PluginViewModelBase plugin, string channelName)
        {
            if (session == null || plugin == null || string.IsNullOrEmpty(channelName))
                return false;

            var allChannels = session.GetAllChannels(plugin).ToList();
            return allChannels.Any(c => c?.ChannelName == channelName);
        }

        #endregion

        private IChannelDropDownItem selectedLatitudeChannel;
        private bool selectedInversion;
        private IChannelDropDownItem selectedLongitudeChannel;
        private IChannelDropDownItem selectedRefLatitudeChannel;
        private IChannelDropDownItem selectedRefLongitudeChannel;
        private IChannelDropDownItem selectedHeadingChannel;
        private bool selectedRefInversion;
        private double timeLagSeconds;
        private bool isAutoDetectAvailable;
        private bool autoDetectTimeLagEnabled;

        MelmevoCommand cancelCommand;

        /// <summary>
        /// Event on property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, propertyName, false);
        }

        /// <summary>
        /// Cancel command.
        /// </summary>
        public MelmevoCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // Created once on first access and reused afterwards.
                    cancelCommand = new Melmevo.Core.Win.MelmevoCommand(OnCancel, CanCancel);
                }
                return cancelCommand;
            }
        }
        private void OnCancel(object parameter)
        {
            // Closes with a false result. The per-session dictionaries are left as edited.
            DialogService.MyInstance.CloseDialog(this, false);
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        MelmevoCommand okCommand;

        /// <summary>
        /// OK command.
        /// </summary>
        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
                }
                return okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        private void OnOK(object parameter)
        {
            // Closes with a true result.
            DialogService.MyInstance.CloseDialog(this, true);
        }
    }
}
