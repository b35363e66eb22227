#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;
using System.Xml;
using System.Globalization;

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.SessionManager;
using System.Reflection;
using Melmevo.DataSource;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.SessionManager.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Utilities;

#endregion Using Directives

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Class handling the generic body of a session data for any plugin
    /// </summary>
    public class SessionDataBase : BasePropertyChanged, IDisposable
    {
        #region File contants
        private const string SessionFileMainNodeName = "SessionData";
        private const string NotesNodeName = "Notes";
        private const string TimeEventNodeName = "TimeEvents";
        private const string KeyAttributeName = "Key";
        private const string CaptionAttributeName = "Caption";
        private const string EventTypeAttributeName = "EventTypeId";
        private const string UtcTimeAttributeName = "UtcTime";
        private const string PluginIdAttributeName = "PluginId";
        private const string SessionFileNotes = "SessionData";
        #endregion File contants

        #region Private Fields
        private bool isEmpty;
        private PluginViewModelBase pluginVM;
        private Dictionary<string, object> snapShot;
        private PluginLevelSessionInfo mInfo;
        private List<TimeEvent> timeEvents = new List<TimeEvent>();
        private List<(double utcTimeInSeconds, string pluginId, string note)> notes;
        private VehicleDimensionsDialogViewModel vehicleDimensions;
        private SolidColorBrush vehicleFillBrush;
        private bool sessionColourChanged;
        private TimeEvent currentlySelectedTimeEvent;
        private DateTime? testDate;
        private string timeZone;
        private double? timeZoneOffSetInSeconds;
        private ReadOnlyCollection<TimeZoneInfo> availableTimeZones;
        private int tabIndex;
        #endregion Private Fields

        #region .ctor

        /// <summary>
        /// .ctor
        /// </summary>
        public SessionDataBase()
        {
            notes = new List<(double utcTimeInSeconds, string pluginId, string note)>();
            // The default messenger holds this registration weakly, so it does not keep this
            // object alive.
            WeakReferenceMessenger.Default.Register<SessionColourChangedMessage>(this, SessionColourChanged);
        }

        #endregion .ctor

        /// <summary>
        /// Acts only on messages sent by this data's own session. It drops the cached brush so the
        /// next read picks up the new colour.
        /// </summary>
        private void SessionColourChanged(object o, SessionColourChangedMessage message)
        {
            if (Session != message.Sender)
            {
                return;
            }

            vehicleFillBrush = null;
            RaisePropertyChanged("VehicleFillBrush");

            if (pluginVM != null && pluginVM.HasMap)
            {
                pluginVM.MapVM.RefreshVehicleDimensionOnMap();
            }
        }

        #region Properties
        /// <summary>
        /// Get whether the session data has any information set or if it's totally empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return isEmpty;
            }
        }

        /// <summary>
        /// Main plugin view model
        /// </summary>
        public PluginViewModelBase PluginVM
        {
            get
            {
                return pluginVM;
            }
        }

        /// <summary>
        /// The actual session manager session
        /// </summary>
        public SessionBase Session { get; internal set; }

        /// <summary>
        /// vehicle dimensions
        /// </summary>
        internal VehicleDimensionsDialogViewModel VehicleDimensions
        {
            get
            {
                // Built on first access and bound to the current Info. Commit and RestoreSnapShot
                // reset it to null so that the next access starts afresh.
                vehicleDimensions ??= new VehicleDimensionsDialogViewModel(this.PluginVM, true, false, Info);
                return vehicleDimensions;
            }
        }

        /// <summary>
        /// Associated session info object
        /// </summary>
        protected internal PluginLevelSessionInfo Info
        {
            get
            {
                return mInfo;
            }
            set
            {
                // Setting a new non-null Info reloads the side file at once, which needs PluginVM
                // to be set already. Setting null clears only the notes; time events and vehicle
                // points are kept.
                if (mInfo != value)
                {
                    mInfo = value;
                    OnPropertyChanged("SessionName", false);
                    OnPropertyChanged("SessionTitle", false);
                    if (mInfo != null)
                    {
                        LoadVbsesFile();
                    }
                    else
                    {
                        notes.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Vehicle points
        /// </summary>
        public List<VehiclePoint> VehiclePoints { get => Session.VehiclePoints; set => Session.VehiclePoints = value; }

        /// <summary>
        /// Other vehicle points
        /// </summary>
        public Dictionary<string, (List<VehiclePoint> vehiclePoints, System.Drawing.Color? vehicleColour, PositionTraceStyle? positionTraceStyle, int segmentId)> OtherVehiclePoints { get => Session.OtherVehiclePoints; set => Session.OtherVehiclePoints = value; }

        /// <summary>
        /// Sets the vehicle brush
        /// </summary>
        public SolidColorBrush VehicleFillBrush
        {
            get
            {
                if (vehicleFillBrush is null)
                {
                    //By default all the session disk saving job is being done in the test viewmodel, apart from that wherever we have created
                    //session colour for any plugin it's set in the session data created colour itself. So to get the session colour we need to
                    //avoid the default check and use the one which has been created.
                    if (mInfo != null && mInfo.OnlineModeNoSession)
                    {
                        if (pluginVM != null)
                        {
                            vehicleFillBrush = (pluginVM.OnlineNoSessionPluginLevelSessionInfo.Brush as SolidColorBrush);
                        }
                        else
                        {
                            vehicleFillBrush = new SolidColorBrush(Colors.DarkCyan);
                        }
                    }
                    else
                    {
                        // First throws when no entry in SessionInfoList matches SessionName. The
                        // result is null only when the plugin or the list is missing, or the brush
                        // is not a SolidColorBrush.
                        vehicleFillBrush = pluginVM?.SessionInfoList?.First(c => c.SessionKey == this.SessionName).Brush as SolidColorBrush;
                        if (vehicleFillBrush is null)
                        {
                            vehicleFillBrush = new SolidColorBrush(Colors.DarkCyan);
                        }
                    }
                }

                return vehicleFillBrush;
            }

            set
            {
                vehicleFillBrush = value;
                // Setting a brush also pushes its colour into Info. Setting null stores no colour,
                // so the next read builds the default brush again.
                this.sessionColourChanged = true;
                if (mInfo is not null && vehicleFillBrush?.Color is not null)
                {
                    mInfo.Colour = vehicleFillBrush.Color;
                }
            }
        }

        /// <summary>
        /// Gets the session file name 
        /// </summary>
        public string SessionName
        {
            get
            {
                return Info?.SessionKey;
            }
        }

        /// <summary>
        /// Gets the session title to be displayed on session dialog
        /// </summary>
        public string SessionTitle
        {
            get
            {
                return Info?.SessionTitle;
            }
        }

        /// <summary>
        /// Check weather this session data has any time events 
        /// </summary>
        internal bool HasTimeEvents
        {
            get
            {
                return timeEvents != null && timeEvents.Count != 0;
            }
        }

        /// <summary>
        /// Check weather this session data has any notes
        /// </summary>
        internal bool HasNotes
        {
            get
            {
                return notes != null && notes.Count != 0;
            }
        }

        /// <summary>
        /// Current selected time event. Preview tab line will be added for this time event
        /// </summary>
        public TimeEvent CurrentlySelectedTimeEvent
        {
            get
            {
                return currentlySelectedTimeEvent;
            }
            set
            {
                if (currentlySelectedTimeEvent != value)
                {
                    currentlySelectedTimeEvent = value;
                    RaisePropertyChanged("CurrentlySelectedTimeEvent");
                }
            }
        }

        /// <summary>
        /// Session time events list
        /// </summary>
        public List<TimeEvent> TimeEvents => timeEvents;

        /// <summary>
        /// Check if there's any vehicle dimension defined for this session
        /// </summary>
        internal bool HasVehicleDimensions => VehiclePoints is not null && VehiclePoints.Count > 0;

        /// <summary>
        /// Test date associated with this session
        /// </summary>
        [SessionData(exportOrImportOnly:true)]
        public DateTime? TestDate
        {
            get
            {
                return testDate;
            }
            set
            {
                if (testDate != value)
                {
                    testDate = value;
                    OnPropertyChanged("TestDate", false);
                }
            }
        }

        /// <summary>
        /// Time zone for this session
        /// </summary>
        [SessionData(exportOrImportOnly: true)]
        public string TimeZone
        {
            get
            {
                return timeZone;
            }
            set
            {
                if (timeZone != value)
                {
                    timeZone = value;
                    // Clears the cached offset so that it is recalculated for the new zone on the
                    // next read.
                    timeZoneOffSetInSeconds = null;
                    OnPropertyChanged("TimeZone", false);
                }
            }
        }

        /// <summary>
        /// Time zone offset in seconds
        /// </summary>
        public double? TimeZoneOffSetInSeconds
        {
            get
            {
                if (timeZoneOffSetInSeconds is null && !string.IsNullOrEmpty(timeZone))
                {
                    TimeZoneInfo info = AvailableTimeZones.FirstOrDefault(c => c.Id is var type && type == this.timeZone);
                    if (info is not null)
                    {
                        // Uses the zone's base offset, which ignores daylight saving, e.g. +3600
                        // for a UTC+1 zone all year round. Stays null when the id is not found.
                        timeZoneOffSetInSeconds = info.BaseUtcOffset.TotalSeconds;
                    }
                }

                return timeZoneOffSetInSeconds;
            }
        }

        /// <summary>
        /// Provide all the available time zones
        /// </summary>
        public ReadOnlyCollection<TimeZoneInfo> AvailableTimeZones
        {
            get
            {
                // The system zone list is fetched once per instance and then reused.
                availableTimeZones ??= TimeZoneInfo.GetSystemTimeZones();

                return availableTimeZones;
            }
        }

        /// <summary>
        /// Get the flag to indicate whether the data needs to be re-loaded on change in time zone events
        /// </summary>
        protected internal virtual bool ChangeInTimeZoneRequiresReload => false;
        #endregion Properties

        #region PluginLevelVirtuals
        /// <summary>
        /// Does intial setup when first time we are setting the session data i.e. in a new loaded plugin
        /// </summary>
        protected virtual void Initialise()
        {
        }

        /// <summary>
        /// Intimate the session about the plugin settings change
        /// </summary>
        protected internal virtual void SettingsChanged()
        {
        }

        /// <summary>
        /// After all the loading has been done its internal job i.e. exporting  from saved file, let the derived class knows
        /// </summary>
        protected virtual void AfterLoadingData()
        {
        }
        #endregion PluginLevelVirtuals

        #region SessionLevelVirtuals
        /// <summary>
        /// Set the default for online/offline mode 
        /// </summary>
        internal void SetOnlineDefaults()
        {
            TestDate = DateTime.Now;
        }

        /// <summary>
        /// Set the default for online/offline mode 
        /// </summary>
        internal void SetOfflineDefaults()
        {
            if (!this.pluginVM.IsInOnlineMode)
            {
                // The creation time is used only when the store has no TestDate and the creation
                // time is actually set, i.e. not DateTime.MinValue. Throws if pluginVM has not
                // been set yet.
                if (this.Info is not null && this.Info.Session is not null && string.IsNullOrEmpty(this.Info.Session.GetSessionData("TestDate")) && this.Info.Session.GetCreationDateTime() != DateTime.MinValue)
                {
                    TestDate = this.Info.Session.GetCreationDateTime();
                }
            }
        }

        /// <summary>
        /// Load the vbses file
        /// </summary>
        internal void LoadVbsesFile()
        {
            if (!this.PluginVM.IsInOnlineMode)
            {
                // The side file sits next to the session file and has the same name with the
                // .vbses extension. Nothing is read in online mode.
                var filePath = Path.ChangeExtension(this.SessionName, "vbses");

                if (File.Exists(filePath))
                {
                    this.LoadSessionDataFromFile(filePath, true);
                }
            }
        }

        /// <summary>
        /// Save the vbses file
        /// </summary>
        internal void SaveVbsesExceptSessionData()
        {
            if (!this.PluginVM.IsInOnlineMode)
            {
                var filePath = Path.ChangeExtension(this.SessionName, "vbses");

                this.SaveSessionDataToFile(filePath, true);
            }
        }

        /// <summary>
        /// Get the notes from stored between the time zone specified
        /// </summary>
        /// <param name="startTime">Start time</param>
        /// <param name="endTime">End time</param>
        /// <param name="pluginUniqueId">Plugin unique id</param>
        /// <returns>Note as string</returns>
        internal string GetNotes(TimeSeconds startTime, TimeSeconds endTime, string pluginUniqueId)
        {
            // Notes belonging to this plugin take priority. Notes without a plugin id are used
            // only when none of this plugin's notes fall within the range. Both bounds are
            // inclusive.
            string note = string.Empty;

            foreach ((double utcTimeInSeconds, string pluginId, string note) entry in notes)
            {
                if (entry.utcTimeInSeconds >= (double)startTime && entry.utcTimeInSeconds <= (double)endTime && pluginUniqueId == entry.pluginId)
                {
                    note += entry.note + ". ";
                }
            }

            if (string.IsNullOrEmpty(note))
            {
                foreach ((double utcTimeInSeconds, string pluginId, string note) entry in notes)
                {
                    if (entry.utcTimeInSeconds >= (double)startTime && entry.utcTimeInSeconds <= (double)endTime && string.IsNullOrEmpty(entry.pluginId))
                    {
                        note += entry.note + ". ";
                    }
                }
            }

            if (!string.IsNullOrEmpty(note))
            {
                // Removes the trailing ". " added after the last note, e.g. "a. b. " becomes "a.
                // b".
                note = note.Substring(0, note.Length - 2);
            }

            return note;
        }

        /// <summary>
        /// Loads session information from the given filename- its basically a vbses file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="otherDataExceptSessionData">Load data for other settings except session data</param>
        /// <param name="applyVehicleDataOnlyOnCommit">Apply vehicle dimension data only on commit event- to avoid reload of vbout</param>
        internal void LoadSessionDataFromFile(string fileName, bool otherDataExceptSessionData = false, bool applyVehicleDataOnlyOnCommit = false)
        {
            Dictionary<string, string> dataAsDictionary = new Dictionary<string, string>();

            string fileText = File.ReadAllText(fileName);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(fileText);
            XmlNodeList sessionNode = xmlDocument.GetElementsByTagName(SessionFileMainNodeName);
            // Attribute data from the root element is read only when exactly one SessionData
            // element exists and the caller has asked for it. If an attribute name repeats, the
            // first one is kept.
            if (sessionNode != null && sessionNode.Count == 1 && !otherDataExceptSessionData)
            {
                foreach (XmlAttribute item in sessionNode[0].Attributes)
                {
                    if (!dataAsDictionary.ContainsKey(item.Name))
                    {
                        dataAsDictionary.Add(item.Name, item.Value);
                    }
                }
            }

            notes.Clear();
            foreach (XmlNode timeEventNode in xmlDocument.GetElementsByTagName(NotesNodeName))
            {
                XmlAttributeCollection attributes = timeEventNode.Attributes;
                // A note is read only when its first attribute is UtcTime. PluginId is recognised
                // only in second place, which matches the order in which SaveSessionDataToFile
                // writes them.
                if (attributes[0].Name == UtcTimeAttributeName)
                {
                    // The value is parsed with the invariant culture so that it matches the
                    // invariant formatting used when saving. A malformed number throws out of the
                    // load.
                    double utcTimeInSeconds = Convert.ToDouble(attributes[0].Value, CultureInfo.InvariantCulture);
                    string note = timeEventNode.InnerText;
                    string pluginId = null;
                    if (attributes.Count > 1 && attributes[1].Name == PluginIdAttributeName)
                    {
                        pluginId = attributes[1].Value;
                    }

                    notes.Add(new(utcTimeInSeconds, pluginId, note));
                }
            }

            timeEvents.Clear();
            foreach (XmlNode timeEventNode in xmlDocument.GetElementsByTagName(TimeEventNodeName))
            {
                TimeEvent evt = new TimeEvent();
                foreach (XmlAttribute item in timeEventNode.Attributes)
                {
                    switch (item.Name)
                    {
                        case UtcTimeAttributeName:
                            evt.UtcTime = Convert.ToDouble(item.Value, CultureInfo.InvariantCulture);
                            break;

                        case KeyAttributeName:
                            evt.Key = item.Value;
                            break;

                        case CaptionAttributeName:
                            evt.Caption = item.Value;
                            break;

                        case EventTypeAttributeName:
                            evt.EventTypeId = item.Value;
                            break;

                        default:
                            break;
                    }
                }

                // If no event type matches, or no plugin is attached, the event is drawn in black.
                evt.TimeEventColor = pluginVM?.TimeEventTypes?.Find(c => c.TimeEventTypeId == evt.EventTypeId)?.EventColor ?? Colors.Black;
                timeEvents.Add(evt);
            }

            List<VehiclePoint> vehiclePoints = CommonFunctions.Instance.GetVehiclePointsFromXML(xmlDocument, out Dictionary<string, (List<VehiclePoint> vehiclePoints, System.Drawing.Color? vehicleColour, PositionTraceStyle? positionTraceStyle, int segmentId)> otherVehiclePoints);

            // By default the loaded points replace the session's lists outright. Clearing the old
            // list first also empties any caller still holding a reference to it.
            if (!applyVehicleDataOnlyOnCommit)
            {
                if (this.VehiclePoints == null)
                {
                    this.VehiclePoints = new List<VehiclePoint>();
                }

                this.VehiclePoints.Clear();
                this.VehiclePoints = vehiclePoints;
                this.OtherVehiclePoints = otherVehiclePoints;
            }
            else
            {
                // In commit mode the points go through the dimensions dialog model instead, and a
                // file with no main points leaves the current vehicle unchanged.
                if (vehiclePoints != null && vehiclePoints.Count > 0)
                {
                    this.VehicleDimensions.ApplyVehiclePointsForCurrentSession(vehiclePoints, otherVehiclePoints);
                }
            }

            // Runs SetData even when dataAsDictionary is empty. In that case no property is
            // changed, but the emptiness check, the offline defaults and AfterLoadingData still
            // run.
            this.SetData(dataAsDictionary);

            // Result rows of a multiple-runs test cache their note text, so they are refreshed
            // after the notes list has been replaced.
            if (pluginVM is MultipleRunsTestViewModel multipleRunsTestViewModel)
            {
                var resultGridArea = multipleRunsTestViewModel.ResultGrids.FirstOrDefault(c => c.SessionData == this);
                if (resultGridArea != null && resultGridArea.ResultItems != null)
                {
                    foreach (var evt in resultGridArea.ResultItems)
                    {
                        evt.RefreshNotes();
                    }
                }
            }
        }

        /// <summary>
        /// Get vehicle data as dictionary from vbses file
        /// </summary>
        /// <returns>Dictionary containing vehicle points</returns>
        internal Dictionary<string, (List<VehiclePoint> vehiclePoints, Color? vehicleColour)> GetVehicleDrawingDetails()
        {
            var vehicleDetails = new Dictionary<string, (List<VehiclePoint> vehiclePoints, Color? vehicleColour)>();

            //getting and updating VehiclePoints in main test thread.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // Reads the vehicle points and brush on the UI dispatcher, because the brush is a
                // WPF object. Colours are left out in test mode.
                vehicleDetails.Add("main", (VehiclePoints, PluginViewModelBase.IsInTestMode ? null : this.VehicleFillBrush?.Color));
            });

            if (this.OtherVehiclePoints != null)
            {
                this.OtherVehiclePoints.ForEach(c =>
                {
                    vehicleDetails.Add(c.Key, (c.Value.vehiclePoints?.ToList(), !PluginViewModelBase.IsInTestMode && c.Value.vehicleColour.HasValue ? c.Value.vehicleColour.Value.ToMediaColour() : null));
                });
            }

            return vehicleDetails;
        }

        /// <summary>
        /// Saves session information to the given filename- its basically a vbses file
        /// </summary>
        /// <param name="fileName">File name </param>
        /// <param name="otherDataExceptSessionData">Save data for other settings except session data</param>
        internal void SaveSessionDataToFile(string fileName, bool otherDataExceptSessionData = false)
        {
            Dictionary<string, string> dataAsDictionary = this.GetDataAsDictionary();

            try
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(fileName))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement(SessionFileMainNodeName);
                    if (!otherDataExceptSessionData)
                    {
                        foreach (string item in dataAsDictionary.Keys)
                        {
                            xmlWriter.WriteAttributeString(item, dataAsDictionary[item]);
                        }
                    }

                    // An absent PluginId is written as an empty string. On loading it comes back
                    // as "" rather than null, and GetNotes treats both as a note for all plugins.
                    if (notes.Count != 0)
                    {
                        foreach ((double utcTimeInSeconds, string pluginId, string note) in notes)
                        {
                            xmlWriter.WriteStartElement(NotesNodeName);
                            xmlWriter.WriteAttributeString(UtcTimeAttributeName, utcTimeInSeconds.ToString(CultureInfo.InvariantCulture));
                            xmlWriter.WriteAttributeString(PluginIdAttributeName, pluginId ?? string.Empty);
                            xmlWriter.WriteString(note);
                            xmlWriter.WriteEndElement();
                        }
                    }

                    if (timeEvents != null && timeEvents.Count > 0)
                    {
                        foreach (TimeEvent evt in timeEvents)
                        {
                            // Events that fall outside the session's start and end time are
                            // dropped from the file and are therefore lost on the next load. If
                            // either bound is null, every event is kept.
                            if ((this.Session is not null && this.Session.StartTime is not null && this.Session.EndTime is not null) && (evt.UtcTime > (double)this.Session.EndTime.Value || evt.UtcTime < (double)this.Session.StartTime.Value))
                            {
                                continue;
                            }

                            xmlWriter.WriteStartElement(TimeEventNodeName);
                            xmlWriter.WriteAttributeString(KeyAttributeName, evt.Key);
                            xmlWriter.WriteAttributeString(CaptionAttributeName, evt.Caption);
                            xmlWriter.WriteAttributeString(UtcTimeAttributeName, evt.UtcTime.ToString(CultureInfo.InvariantCulture));
                            xmlWriter.WriteAttributeString(EventTypeAttributeName, evt.EventTypeId);
                            xmlWriter.WriteEndElement();
                        }
                    }

                    // An other-vehicle colour equal to the session colour (compared as hex) is
                    // saved as null, so that vehicle follows the session colour. Any other colour
                    // is stored explicitly.
                    CommonFunctions.Instance.WriteVehiclePointsToXML(xmlWriter, this.VehiclePoints?.ToList(), this.OtherVehiclePoints?.ToDictionary(c => c.Key, c => (c.Value.vehiclePoints?.ToList(), c.Value.vehicleColour.HasValue && this.Session.Colour.HasValue && c.Value.vehicleColour.Value.ToHex() == this.Session.Colour.Value.ToHex() ? null : c.Value.vehicleColour?.ToMediaColour(), c.Value.positionTraceStyle, c.Value.segmentId)));

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBoxHelper.ShowMessage(string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.FileAcessUnauthorised, fileName));
            }
        }

        /// <summary>
        /// Add, Edit or remove a note to its stored notes in this session
        /// </summary>
        /// <param name="startTime">Start time in UTC floating point</param>
        /// <param name="endTime">End time in UTC floating point</param>
        /// <param name="note">Note</param>
        /// <param name="pluginUniqueId">pluginUniqueId</param>
        internal void AmendNote(TimeSeconds startTime, TimeSeconds endTime, string note, string pluginUniqueId)
        {
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked. It removes every note of this plugin whose time lies within the range,
            // inclusive.
            for (int i = notes.Count - 1; i >= 0; i--)
            {
                (double utcTimeInSeconds, string pluginId, string note) keyValuePair = notes[i];
                if (keyValuePair.utcTimeInSeconds >= (double)startTime && keyValuePair.utcTimeInSeconds <= (double)endTime && keyValuePair.pluginId == pluginUniqueId)
                {
                    notes.RemoveAt(i);
                }
            }

            if (!string.IsNullOrEmpty(note))
            {
                // The note is stored at the midpoint of the range, e.g. 100 s and 110 s give 105
                // s. An empty note therefore only deletes.
                double time = ((double)startTime + (double)endTime) / 2;
                notes.Add(new(time, pluginUniqueId, note));
            }
        }
        #endregion SessionLevelVirtuals

        #region Create and load off session data

        /// <summary>
        /// Set the session data for supplied plugin-level info and optional dictionary
        /// </summary>
        /// <param name="dataAsDictionary">Dictionary containing session data</param>
        /// <param name="info">Plugin-level data</param>
        internal void SetData(Dictionary<string, string> dataAsDictionary = null, PluginLevelSessionInfo info = null)
        {
            // When info is supplied it becomes Info. Because the Info setter reloads the side file
            // when the value changes, this can call back into SetData with that file's data before
            // the store values below are applied.
            if (info?.Session is not null)
            {
                this.Info = info;

                // Copies each vehicle point, so later edits to this data do not change the
                // session's own list. VehiclePoints then forwards to Session, so Session must be
                // set before this runs.
                this.VehiclePoints = info.Session.VehiclePoints?.Select(p => new VehiclePoint(p.No, p.X, p.Y) { RadiusOfTurn = p.RadiusOfTurn })?.ToList();
                if (info.Session.VehicleColour.HasValue)
                {
                    this.vehicleFillBrush = new SolidColorBrush(info.Session.VehicleColour.Value.ToMediaColour());
                }
            }

            PropertyInfo[] propertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo item in propertyInfos)
            {
                if (!item.IsDefined(typeof(SessionDataAttribute)) || !item.CanWrite)
                {
                    continue;
                }

                // DontExportOrImport properties are skipped only when a dictionary from a file is
                // supplied. When loading from info, they are still read from the session store.
                if ((item.GetCustomAttribute(typeof(SessionDataAttribute)) as SessionDataAttribute).DontExportOrImport && dataAsDictionary != null)
                {
                    continue;
                }

                string val = string.Empty;
                // A value from the file dictionary wins. Without one, the value comes from the
                // session store, but only when info was passed; otherwise the property is left
                // untouched.
                if (dataAsDictionary != null && dataAsDictionary.ContainsKey(item.Name))
                {
                    val = dataAsDictionary[item.Name];
                }
                else if (info != null)
                {
                    val = info.Session.GetSessionData(item.Name);
                }
                else
                {
                    continue;
                }

                // A null value leaves the property as it is, whereas an empty string goes on to
                // the type's default below.
                if (val == null)
                {
                    continue;
                }

                object value;
                if (item.PropertyType == typeof(decimal))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        // If parsing fails, TryParse leaves decimalValue at zero, so unreadable
                        // text loads as 0 with no error reported. The other numeric branches below
                        // behave the same way.
                        decimal.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue);
                        value = decimalValue;
                    }
                    else
                    {
                        value = decimal.Zero;
                    }
                }
                else if (item.PropertyType == typeof(decimal?))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        decimal.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue);
                        value = decimalValue;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (item.PropertyType == typeof(double))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue);
                        value = doubleValue;
                    }
                    else
                    {
                        value = 0.0;
                    }
                }
                else if (item.PropertyType == typeof(double?))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue);
                        value = doubleValue;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (item.PropertyType == typeof(int))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        int.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out int intValue);
                        value = intValue;
                    }
                    else
                    {
                        value = 0;
                    }
                }
                else if (item.PropertyType == typeof(int?))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        int.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out int intValue);
                        value = intValue;
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (item.PropertyType == typeof(DateTime))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        try
                        {
                            // Tries the current culture first and then the invariant culture. If
                            // both fail, the property keeps its value, and it is also not written
                            // back to the session or notified.
                            value = Convert.ToDateTime(val);
                        }
                        catch
                        {
                            try
                            {
                                value = Convert.ToDateTime(val, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // An empty string for a non-nullable DateTime loads as today's date at
                        // midnight, not as DateTime.MinValue.
                        value = DateTime.Today;
                    }
                }
                else if (item.PropertyType == typeof(DateTime?))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        try
                        {
                            value = Convert.ToDateTime(val);
                        }
                        catch
                        {
                            try
                            {
                                value = Convert.ToDateTime(val, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (item.PropertyType == typeof(bool))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Convert.ToBoolean accepts only "True" or "False" in any case, and any
                        // other text throws out of SetData. Enum.Parse below throws the same way
                        // for an unknown name.
                        value = Convert.ToBoolean(val);
                    }
                    else
                    {
                        value = false;
                    }
                }
                else if (item.PropertyType == typeof(bool?))
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        value = Convert.ToBoolean(val);
                    }
                    else
                    {
                        value = null;
                    }
                }
                else if (item.PropertyType.IsEnum)
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        value = Enum.Parse(item.PropertyType, val);
                    }
                    else
                    {
                        // An empty value gives the enum its zero value, which is what
                        // Activator.CreateInstance produces for an enum type.
                        value = Activator.CreateInstance(item.PropertyType);
                    }
                }
                else
                {
                    value = val;
                }

                // Derives the backing field by lowering the first letter of the property name,
                // e.g. "TestDate" becomes "testDate". When a field of that name exists it is
                // written directly, which bypasses the setter, its change check and any side
                // effects such as TimeZone clearing its cached offset. The same name is also the
                // key passed to SetSessionData.
                string field = item.Name;
                field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null)
                {
                    fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                }

                if (fieldInfo != null)
                {
                    fieldInfo.SetValue(this, value);
                }
                else
                {
                    item.SetValue(this, value);
                }

                // The key stored on the session is the field-style name ("testDate"), not the
                // property name, while the dictionary read from the file is keyed by property name
                // ("TestDate").
                if (mInfo != null)
                {
                    mInfo.Session.SetSessionData(field, GetSessionValueAsString(value));
                }

                OnPropertyChanged(item.Name, false);
            }

            // The order matters here. The emptiness check runs on the loaded values first, then
            // the offline defaults may fill in TestDate (which the check ignores anyway), and the
            // derived class is told about the load last.
            CheckForEmpty();
            SetOfflineDefaults();
            AfterLoadingData();
        }

        /// <summary>
        /// Get all the set session data as a dictionary
        /// </summary>
        /// <returns>Dictionary containing all the session data</returns>
        internal Dictionary<string, string> GetDataAsDictionary()
        {
            Dictionary<string, string> dataAsDictionary = new Dictionary<string, string>();
            PropertyInfo[] propertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo item in propertyInfos)
            {
                if (!item.IsDefined(typeof(SessionDataAttribute)))
                {
                    continue;
                }

                if ((item.GetCustomAttribute(typeof(SessionDataAttribute)) as SessionDataAttribute).DontExportOrImport)
                {
                    continue;
                }

                object value;
                string field = item.Name;
                field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null)
                {
                    fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                }

                if (fieldInfo != null)
                {
                    value = fieldInfo.GetValue(this);
                }
                else
                {
                    value = item.GetValue(this);
                }

                string val = GetSessionValueAsString(value);
                if (!dataAsDictionary.ContainsKey(item.Name))
                {
                    dataAsDictionary.Add(item.Name, val);
                }
            }

            return dataAsDictionary;
        }

        /// <summary>
        /// Calls the set session data with plugin view model and plugin-level info
        /// </summary>
        /// <param name="info">Plugin-level info</param>
        /// <param name="plugin">Incoming plugin</param>
        internal void PopulateSessionValues(PluginLevelSessionInfo info, PluginViewModelBase plugin)
        {
            // pluginVM must be set before Info, because assigning Info may load the side file, and
            // that load reads PluginVM.
            pluginVM = plugin;
            this.Info = info;
            // The local zone is set before SetData, so a stored TimeZone loaded afterwards takes
            // precedence over it.
            this.TimeZone = TimeZoneInfo.Local.Id;
            this.Initialise();
            this.SetData(info: info);
        }
        #endregion Create and load off session data

        #region Undo related stuff
        /// <summary>
        /// Guides the derived controls before showing the session dialog for them
        /// to implement their own call(s)/action(s) before the show session dialog event
        /// </summary>
        protected internal virtual void OnBeforeShowingSessionDialog()
        {
        }

        /// <summary>
        /// Save a snapshot of the current values of the properties to a
        /// dictionary which may be restored using RestoreSnapShot()
        /// </summary>
        internal void TakeSnapShot()
        {
            snapShot = new Dictionary<string, object>();
            PropertyInfo[] propertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo item in propertyInfos)
            {
                if (item.IsDefined(typeof(SessionDataAttribute)))
                {
                    object value;
                    string field = item.Name;
                    field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                    FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fieldInfo == null)
                    {
                        fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                    }

                    if (fieldInfo != null)
                    {
                        value = fieldInfo.GetValue(this);
                    }
                    else
                    {
                        value = item.GetValue(this);
                    }

                    snapShot.Add(item.Name, value);
                }
            }
        }

        /// <summary>
        /// Is a property changed? Compares currently saved property value to the value in
        /// a snapshot of values. Takes nullable properties into account
        /// </summary>
        /// <param name="PropertyName">Property name</param>
        /// <returns>True if the property value differs from the snapshot</returns>
        public bool IsPropertyChanged(string PropertyName)
        {
            // Throws if no snapshot has been taken, because snapShot is null until TakeSnapShot
            // runs and it is set back to null by Commit and RestoreSnapShot.
            if (snapShot.ContainsKey(PropertyName))
            {
                PropertyInfo propertyInfo = this.GetType().GetProperty(PropertyName);
                if (propertyInfo != null)
                {
                    object value;
                    string field = propertyInfo.Name;
                    field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                    FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fieldInfo == null)
                    {
                        fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                    }

                    if (fieldInfo != null)
                    {
                        value = fieldInfo.GetValue(this);
                    }
                    else
                    {
                        value = propertyInfo.GetValue(this);
                    }

                    // Covers every null combination before the type-specific comparisons, so value
                    // is known to be non-null when the Equals call below is reached.
                    if (value == null && snapShot[PropertyName] == null)
                    {
                        return false;
                    }
                    else if (value != null && snapShot[PropertyName] == null)
                    {
                        return true;
                    }
                    else if (value == null && snapShot[PropertyName] != null)
                    {
                        return true;
                    }
                    else if (value is double)
                    {
                        return Math.Abs((double)value - (double)snapShot[PropertyName]) > double.Epsilon;
                    }

                    return !value.Equals(snapShot[PropertyName]);
                }
            }

            return false;
        }

        /// <summary>
        /// Reset the value of each property to it's corresponding value in the
        /// snapshot dictionary
        /// </summary>
        internal void RestoreSnapShot()
        {
            // Dropping the lazily built dimensions dialog discards any unsaved vehicle edits along
            // with the property values.
            vehicleDimensions = null;
            PropertyInfo[] propertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (snapShot != null)
            {
                foreach (string snapShotprop in snapShot.Keys)
                {
                    // Only keys that still match a writable [SessionData] property are restored.
                    // Values go into the backing field when one exists, so no change notifications
                    // are raised for them.
                    PropertyInfo propertyInfo = propertyInfos.FirstOrDefault(c => c.Name == snapShotprop && c.IsDefined(typeof(SessionDataAttribute)) && c.CanWrite);
                    if (propertyInfo != null)
                    {
                        string field = propertyInfo.Name;
                        field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                        FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                        if (fieldInfo == null)
                        {
                            fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                        }

                        if (fieldInfo != null)
                        {
                            fieldInfo.SetValue(this, snapShot[snapShotprop]);
                        }
                        else
                        {
                            propertyInfo.SetValue(this, snapShot[snapShotprop]);
                        }
                    }
                }
            }

            snapShot = null;
        }

        /// <summary>
        /// Perform logical validation. Return a string with what is wrong and bool values to
        /// indicate whether data can be saved, test and reports can be run
        /// </summary>
        /// <param name="settings">Common settings</param>
        /// <param name="allowToSave">Is allowed to save?</param>
        /// <param name="isValidForTestToRun">Is valid for test to run?</param>
        /// <param name="isValidForReportToRun">Is valid for report to run?</param>
        /// <returns>Null string if it's all ok else the reason as a string</returns>
        internal string ValidateMain(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            // Plugins that do not support Vbb sessions skip validation for them. They block saving
            // but still allow the test and reports to run.
            if ((this.PluginVM?.NotSupportingVbbForNow??false) && this.Session is VbbSession)
            {
                allowToSave = false;
                isValidForTestToRun = true;
                isValidForReportToRun = true;
                return string.Empty;
            }

            return this.Validate(settings, out allowToSave, out isValidForTestToRun, out isValidForReportToRun);
        }

        /// <summary>
        /// Perform logical validation. Return a string with what is wrong and bool values to
        /// indicate whether data can be saved, test and reports can be run
        /// </summary>
        /// <param name="settings">Common settings</param>
        /// <param name="allowToSave">Is allowed to save?</param>
        /// <param name="isValidForTestToRun">Is valid for test to run?</param>
        /// <param name="isValidForReportToRun">Is valid for report to run?</param>
        /// <returns>Null string if it's all ok else the reason as a string</returns>
        protected virtual string Validate(SettingsBase settings, out bool allowToSave, out bool isValidForTestToRun, out bool isValidForReportToRun)
        {
            allowToSave = true;
            isValidForTestToRun = true;
            isValidForReportToRun = true;
            return null;
        }

        /// <summary>
        /// Guides the derived controls before committing the changes for each of them
        /// to implement their own call(s)/action(s) before actual commit event
        /// </summary>
        protected virtual void OnBeforeCommit()
        {
        }

        /// <summary>
        /// Before commit event - its internal implementation
        /// </summary>
        internal void BeforeCommit()
        {
            this.OnBeforeCommit();
            // Vehicle edits are applied only if the dimensions dialog model was actually created
            // during this editing session.
            if (vehicleDimensions != null)
            {
                vehicleDimensions.OnOK(null);

                if (pluginVM.HasMap)
                {
                    pluginVM.MapVM.VehicleDimensionToggled = true;
                    pluginVM.MapVM.RefreshVehicleDimensionOnMap();
                }
            }
        }

        /// <summary>
        /// Commit the changes. Take a snapshot if one doesn't exist
        /// </summary>
        internal void Commit()
        {
            // Commit depends on a snapshot for the list of keys, so it takes one if none exists.
            // In that case the list simply reflects the current values.
            if (snapShot == null)
            {
                TakeSnapShot();
            }

            PropertyInfo[] props = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Writes every snapshot-listed [SessionData] property back to the session store under
            // its field-style name. The snapshot is used only for its keys; the values come from
            // the current fields.
            foreach (string k in snapShot.Keys)
            {
                PropertyInfo propertyInfo = props.FirstOrDefault(c => c.Name == k && c.IsDefined(typeof(SessionDataAttribute)) && c.CanWrite);

                if (propertyInfo != null)
                {
                    string field = propertyInfo.Name;
                    field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                    FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fieldInfo == null)
                    {
                        fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                    }

                    object value;
                    if (fieldInfo != null)
                    {
                        value = fieldInfo.GetValue(this);
                    }
                    else
                    {
                        value = propertyInfo.GetValue(this);
                    }

                    if (mInfo != null)
                    {
                        mInfo.Session.SetSessionData(field, GetSessionValueAsString(value));
                    }
                }
            }

            // Clearing the snapshot ends the undo window, so a later RestoreSnapShot does nothing
            // until a new snapshot is taken. Dropping vehicleDimensions makes the next access
            // build a fresh dialog model from the committed state.
            snapShot = null;
            vehicleDimensions = null;
            CheckForEmpty();
        }

        #endregion Undo related stuff

        #region Private Methods

        /// <summary>
        /// Numbers are formatted with the invariant culture so they read back correctly with the
        /// invariant parsing in SetData. Everything else uses ToString; null becomes "".
        /// </summary>
        private string GetSessionValueAsString(object val)
        {
            string value = string.Empty;
            if (val != null)
            {
                if (val is double)
                {
                    value = ((double)val).ToString(CultureInfo.InvariantCulture);
                }
                else if (val is float)
                {
                    value = ((float)val).ToString(CultureInfo.InvariantCulture);
                }
                else if (val is int)
                {
                    value = ((int)val).ToString(CultureInfo.InvariantCulture);
                }
                else if (val is decimal)
                {
                    value = ((decimal)val).ToString(CultureInfo.InvariantCulture);
                }
                else if (val is byte)
                {
                    value = ((byte)val).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    value = val.ToString();
                }
            }

            return value;
        }

        /// <summary>
        /// Marks the data empty unless some [SessionData] property other than TestDate or TimeZone
        /// holds a value: a non-empty string, a non-zero decimal, double or int, a true bool, or any other
        /// non-null object. Those two are skipped because both get defaults (TimeZone from the
        /// local zone, TestDate from now or the creation time) and would otherwise make every
        /// session look filled in.
        /// </summary>
        private void CheckForEmpty()
        {
            isEmpty = true;
            PropertyInfo[] propertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo item in propertyInfos)
            {
                if (!item.IsDefined(typeof(SessionDataAttribute)))
                {
                    continue;
                }

                if (item.Name == "TestDate" || item.Name == "TimeZone")
                {
                    continue;
                }

                object value;
                string field = item.Name;
                field = field.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + (field.Length > 1 ? field.Substring(1) : string.Empty);
                FieldInfo fieldInfo = this.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null)
                {
                    fieldInfo = this.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
                }

                if (fieldInfo != null)
                {
                    value = fieldInfo.GetValue(this);
                }
                else
                {
                    value = item.GetValue(this);
                }

                if (value is string && !string.IsNullOrEmpty((string)value))
                {
                    isEmpty = false;
                    break;
                }
                else if (value is decimal && (decimal)value != decimal.Zero)
                {
                    isEmpty = false;
                    break;
                }
                else if (value is double && (double)value != 0.0)
                {
                    isEmpty = false;
                    break;
                }
                else if (value is int && (int)value != 0)
                {
                    isEmpty = false;
                    break;
                }
                else if (value != null && !(value is string || value is decimal || value is double || value is int || (value is bool && !(bool)value)))
                {
                    isEmpty = false;
                    break;
                }
            }

            OnPropertyChanged("IsEmpty", false);
        }

        #endregion Private Methods

        #region Conversion related stuff

        /// <summary>
        /// Converts any value from user unit to base unit
        /// </summary>
        /// <param name="valueInUserUnit">Value to be converted in user unit</param>
        /// <param name="channel">Channel info</param>
        /// <param name="degree">Power to which its to be raised</param>
        /// <returns>Converted value in base unit</returns>
        protected double ConvertToBaseUnit(double valueInUserUnit, ChannelInfo channel, int degree = 1)
        {
            double convertedValue = CommonFunctions.Instance.ConvertToBaseUnit(valueInUserUnit, channel);

            // For degree n, multiplies by the unit factor n−1 more times. With degree 2 and a
            // factor of 0.3048, 10 becomes 10 × 0.3048 × 0.3048 ≈ 0.929. This holds only for
            // purely scaled units; an offset such as temperature would be applied again on each
            // step.
            for (int i = 2; i <= degree; i++)
            {
                convertedValue *= CommonFunctions.Instance.ConvertToBaseUnit(1.0, channel);
            }

            return convertedValue;
        }

        /// <summary>
        /// Converts any value from user unit to base unit
        /// </summary>
        /// <param name="valueInUserUnit">Value to be converted in user unit</param>
        /// <param name="unitType">Channel unit type</param>
        /// <param name="degree">Power to which its to be raised</param>
        /// <returns>Converted value in base unit</returns>
        protected double ConvertToBaseUnit(double valueInUserUnit, ParameterUnitType unitType, int degree = 1)
        {
            double convertedValue = CommonFunctions.Instance.ConvertToBaseUnit(valueInUserUnit, unitType);

            for (int i = 2; i <= degree; i++)
            {
                convertedValue *= CommonFunctions.Instance.ConvertToBaseUnit(1.0, unitType);
            }

            return convertedValue;
        }

        /// <summary>
        /// Converts any value from base unit to user unit
        /// </summary>
        /// <param name="valueInBaseUnit">Value to be converted in base unit</param>
        /// <param name="channel">Channel info</param>
        /// <param name="degree">Power to which its to be raised</param>
        /// <returns>Converted value in user unit</returns>
        protected double ConvertToUserUnit(double valueInBaseUnit, ChannelInfo channel, int degree = 1)
        {
            //If for the input value- round-off based on user's precision settings is required, then pass the isForInput parameter as true as this param is used
            //only to determine if the roundoff is required based on the IsLessAccurate flag of ChannelInfo
            //- else skip it, as IsLessAccurate is only to determine for certain channels are more sensitive(e.g. user may want more decimal places for brake pedal channel)
            double convertedValue = CommonFunctions.Instance.ConvertToUserUnit(valueInBaseUnit, channel, true);

            // Rounding to the user's precision happens once, after all the powers have been
            // applied, not at each step.
            for (int i = 2; i <= degree; i++)
            {
                convertedValue *= CommonFunctions.Instance.ConvertToUserUnit(1.0, channel, true);
            }

            return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(convertedValue, channel);
        }

        /// <summary>
        /// Converts any value from base unit to user unit
        /// </summary>
        /// <param name="valueInBaseUnit">Value to be converted in base unit</param>
        /// <param name="unitType">Channel type</param>
        /// <param name="degree">Power to which its to be raised</param>
        /// <returns>Converted value in user unit</returns>
        protected double ConvertToUserUnit(double valueInBaseUnit, ParameterUnitType unitType, int degree = 1)
        {
            //If for the input value- round-off based on user's precision settings is required, then pass the isForInput parameter as true as this param is used
            //only to determine if the roundoff is required based on the IsLessAccurate flag of ChannelInfo
            //- else skip it, as IsLessAccurate is only to determine for certain channels are more sensitive(e.g. user may want more decimal places for brake pedal channel)
            double convertedValue = CommonFunctions.Instance.ConvertToUserUnit(valueInBaseUnit, unitType, true);
            for (int i = 2; i <= degree; i++)
            {
                convertedValue *= CommonFunctions.Instance.ConvertToUserUnit(1.0, unitType, true);
            }

            return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(convertedValue, unitType);
        }

        #endregion Conversion related stuff

        #region Navigation Related functions

        #region Properties

        /// <summary>
        /// Get the tab index
        /// </summary>
        public int TabIndex
        {
            get
            {
                return tabIndex;
            }

            set
            {
                if (tabIndex == value)
                {
                    return;
                }

                tabIndex = value;
                OnPropertyChanged("TabIndex", false);
            }
        }

        /// <summary>
        /// Get the number of navigation tabs
        /// </summary>
        protected virtual int? NumberOfTabs => null;

        #endregion Properties

        #region Command Functions
        protected internal virtual bool CanMoveLeft(object parameter)
        {
            return tabIndex > 0;
        }

        protected internal virtual bool CanMoveRight(object parameter)
        {
            // Moving right is possible only when the tab count is known and the current tab is not
            // the last one; for 3 tabs, the indexes run from 0 to 2.
            return this.NumberOfTabs.HasValue && tabIndex < this.NumberOfTabs - 1;
        }

        /// <summary>
        /// No bounds check is made here; the callers rely on CanMoveRight and CanMoveLeft.
        /// </summary>
        protected internal virtual void OnMoveRight(object parameter)
        {
            this.TabIndex++;
        }

        protected internal virtual void OnMoveLeft(object parameter)
        {
            this.TabIndex--;
        }

        protected internal virtual bool HasLeftRightNavigation => this.NumberOfTabs is not null;

        #endregion

        #endregion
        /// <summary>
        /// Gets called when a Session is no longer used - to dispose off or clean up
        /// the resources if required
        /// </summary>
        public void Dispose()
        {
            // Dispose does not unregister from the messenger. Because the registration is weak, it
            // drops out once this object is collected.
            pluginVM = null;
            mInfo = null;
            if (snapShot != null)
            {
                snapShot.Clear();
            }
        }
    }
}
