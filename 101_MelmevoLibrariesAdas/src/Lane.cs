using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Media;
using Microsoft.Win32;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas.Properties;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Containing lane information
    /// </summary>
    [DataContract]
    public class Lane : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Constants

        /// <summary>
        /// App setting read on every VBC load. Its text must parse as a whole number, or the load
        /// fails and the message is kept as the load exception. When the key is absent, the limit
        /// is 10000 metres.
        /// </summary>
        private const string VbcPointMaxDeviationInMetersAppSettingsKey = "VbcPointMaxDeviationInMeters";
        /// <summary>
        /// Sample-count threshold checked by CanSmooth and by LoadLaneData before smoothing is
        /// applied.
        /// </summary>
        internal const int MinimumSamplesToSmooth = 20;

        #endregion

        #region Instance Variables

        /// <summary>
        /// Lane drawing colour
        /// </summary>
        [DataMember]
        private Color colour;

        /// <summary>
        /// Should this line be dashed
        /// </summary>
        [DataMember]
        private bool dashed;

        /// <summary>
        /// Lane file loaded
        /// </summary>
        [DataMember]
        private LaneDefinition definition;

        /// <summary>
        /// Cache of Definition.Data converted to local tangent plane points. Null means it is
        /// rebuilt on the next Points read, so every change of definition must reset it.
        /// </summary>
        private List<LocalTangentPlane> points;

        /// <summary>
        /// Name of the Lane
        /// </summary>
        [DataMember]
        private string displayname;

        /// <summary>
        /// Lane file fullname
        /// </summary>
        [DataMember]
        private string fileFullname;

        /// <summary>
        /// Unique ID of Lane
        /// </summary>
        [DataMember]
        private string id;

        /// <summary>
        /// Indicates if load file has caused an exceptions, generally if the file is locked (use by VboLoad)
        /// </summary>
        private string loadException;

        /// <summary>
        /// A list of missing channels from the input file.
        /// </summary>
        /// <remarks>GPS Latitude, Longitude, Height, UTC Time, Speed</remarks>
        private string missingChannels;

        /// <summary>
        /// Type of lane
        /// </summary>
        [DataMember]
        private LaneType type;

        /// <summary>
        /// Used to make LoadFile() a deterministic call (use by VboLoad)
        /// </summary>
        private ManualResetEvent waitForFileLoad;

        /// <summary>
        /// Taken from the UTC time channel count of the last logged file loaded. A VBC load does
        /// not change it.
        /// </summary>
        private int samplesCount;

        /// <summary>
        /// Set true by a VBC load and false by a logged-file load. While true, CanSmooth is false
        /// and ApplySmoothAndSpeedFilter does not rebuild the definition.
        /// </summary>
        private bool isvbc;

        /// <summary>
        /// Indicates if fileFullname must not be persisted
        /// </summary>
        [DataMember]
        private bool dontPersistFileName;

        /// <summary>
        /// What is loaded in the lane 
        /// </summary>
        private MelmevoDataFile.ParsedData parsedData;

        /// <summary>
        /// Defines direction of the lane (in degrees)
        /// </summary>
        [DataMember]
        private double? heading;

        /// <summary>
        /// The thickness of the drawn line
        /// </summary>
        [DataMember]
        private double thickness = 1;

        /// <summary>
        /// Indicates if file is a point file
        /// </summary>
        [DataMember]
        private bool pointFile;

        /// <summary>
        /// Indicates if data should be smooth and dud speeds removed
        /// </summary>
        [DataMember]
        private bool applySmoothAndSpeedFilter = true;

        #endregion Instance Variables

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Lane"/> class
        /// </summary>
        /// <param name="fullFileName">The full name of the file</param>
        /// <param name="type">The lane type of the new lane</param>
        public Lane(string fullFileName, LaneType type)
        {
            // Setting FileFullName loads the file synchronously here, before the type and colour
            // are assigned. A load failure is thrown out of this constructor.
            FileFullName = fullFileName;
            this.type = type;

            // Each channel is scaled to 0–199, so a random lane colour is never full white.
            Random rand = new Random();
            byte r = (byte)(rand.NextDouble() * 200);
            byte g = (byte)(rand.NextDouble() * 200);
            byte b = (byte)(rand.NextDouble() * 200);

            colour = Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Lane"/> class with an ID
        /// </summary>
        /// <param name="id">Unique ID of the lane</param>
        /// <param name="dontPersistFileName"><c>true</c> if filename must not be persisted, <c>false</c> otherwise</param>
        public Lane(string id, bool dontPersistFileName)
        {
            // Assigns the fields directly, so no file is loaded.
            this.id = id;
            this.dontPersistFileName = dontPersistFileName;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Lane"/> class
        /// </summary>
        public Lane() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="Lane"/> class
        /// </summary>
        /// <param name="fullFileName">The full name of the file</param>
        /// <param name="type">The lane type of the new lane</param>
        /// <param name="provider">The provider for the new lane's colour</param>
        public Lane(string fullFileName, LaneType type, DefaultColourProvider provider)
        {
            FileFullName = fullFileName;
            this.type = type;

            colour = provider.NextDefaultColor;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Event that is raised when the drawing of the lane has changed
        /// </summary>
        public event Action DrawingChanged;

        #endregion Events

        /// <summary>
        /// Gets or sets the lane colour
        /// </summary>
        public Color Colour
        {
            get
            {
                return colour;
            }

            set
            {
                if (colour != value)
                {
                    colour = value;
                    // LaneBrush is built from the colour, so both bindings must be told of the
                    // change.
                    OnPropertyChanged("Colour");
                    OnPropertyChanged("LaneBrush");
                    if (DrawingChanged != null)
                    {
                        DrawingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the line is dashed
        /// </summary>
        public bool Dashed
        {
            get
            {
                return this.dashed;
            }

            set
            {
                if (this.dashed != value)
                {
                    this.dashed = value;
                    this.OnPropertyChanged("Dashed");
                    if (this.DrawingChanged != null)
                    {
                        this.DrawingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Lane definition
        /// </summary>
        public LaneDefinition Definition
        {
            get
            {
                return definition;
            }

            set
            {
                definition = value;
                // Only the points cache is reset here. The cached Reference and ReferenceEcef keep
                // their values until a load, a filter change or Clear resets them.
                points = null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether file name should not be persisted
        /// </summary>
        public bool DontPersistFileName
        {
            get
            {
                return dontPersistFileName;
            }

            set
            {
                dontPersistFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name for the lane
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayname;
            }

            set
            {
                displayname = value;
            }
        }

        /// <summary>
        /// Gets or sets the title of the reference point 
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Not used.  Required for interface
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the unique ID of the lane
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets or sets fullname of the lane file
        /// </summary>
        public string FileFullName
        {
            get
            {
                return fileFullname;
            }

            set
            {
                // Any non-empty name blocks the caller until the load finishes and rethrows a load
                // failure. A null or empty name skips loading.
                if (fileFullname != value)
                {
                    fileFullname = value;
                    if (!string.IsNullOrEmpty(fileFullname))
                    {
                        this.LoadFileSynchronously();
                    }

                    if (DrawingChanged != null)
                    {
                        DrawingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indication if the file is valid to be used within the program.
        /// </summary>
        public bool IsInvalid
        {
            // A lane with no file name is never reported invalid. With one, it needs a display
            // name, a reference and at least two data points.
            get { return !string.IsNullOrEmpty(fileFullname) && (string.IsNullOrEmpty(displayname) || definition == null || definition.Reference == null || definition.Data == null || definition.Data.Count < 2); }
        }

        /// <summary>
        /// Returns a brush based on the current colour
        /// </summary>
        public Brush LaneBrush
        {
            // A new brush is created on every read.
            get { return new SolidColorBrush(colour); }
        }

        /// <summary>
        /// Gets a value indicating whether if data can be smooth
        /// </summary>
        public bool CanSmooth
        {
            // Smoothing is possible only for logged files whose parsed data is held, with at least
            // MinimumSamplesToSmooth samples.
            get { return !isvbc && samplesCount >= MinimumSamplesToSmooth && parsedData != null; }
        }

        /// <summary>
        /// Gets the channels missing from the input file
        /// </summary>
        public string MissingChannels
        {
            get { return missingChannels; }
        }

        /// <summary>
        /// Gets a value indicating whether the value indicating whether this lane is ready to be used
        /// </summary>
        public bool Ready
        {
            // Needs either a file name or dontPersistFileName, plus the same data as IsInvalid
            // checks. Ready and IsInvalid are not opposites: with no file name and
            // dontPersistFileName false, both are false.
            get { return (!string.IsNullOrEmpty(fileFullname) || dontPersistFileName) && (!string.IsNullOrEmpty(displayname) && definition != null && definition.Reference != null && definition.Data != null && definition.Data.Count >= 2); }
        }

        /// <summary>
        /// Gets the reference the points are relative to
        /// </summary>
        public Ecef? ReferenceEcef
        {
            get
            {
                // Computed once, then cached until a load, a filter change or Clear resets it.
                // Requires definition.Reference to be set and convertible, because Value is read
                // from the converted nullable.
                if (!referenceEcef.HasValue && definition != null)
                {
                    referenceEcef = definition.Reference.ToNewGeodetic().Value.ToEcefEGM96();
                }

                return referenceEcef;
            }
        }

        private Ecef? referenceEcef;

        /// <summary>
        /// Gets the reference the points are relative to
        /// </summary>
        public Geodetic? Reference
        {
            get
            {
                // Stays null while the definition has no reference, and is retried on each read.
                if (!reference.HasValue && definition?.Reference != null)
                {
                    reference = definition?.Reference.ToNewGeodetic();
                }

                return reference;
            }
        }

        /// <summary>
        /// The reference for the points.
        /// </summary>
        private Geodetic? reference;

        /// <summary>
        /// Gets a list of the lane's points
        /// </summary>
        public List<LocalTangentPlane> Points
        {
            get
            {
                if (points == null)
                {
                    // Without data, points stays null and conversion is retried on the next read.
                    if (definition?.Data != null)
                    {
                        points = definition.Data.Select(c => c.ToNewLocalTangentPlane()).ToList();
                    }
                }

                return points;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lane should have smoothing and speed filtering applied
        /// </summary>
        public bool ApplySmoothAndSpeedFilter
        {
            get
            {
                return applySmoothAndSpeedFilter;
            }

            set
            {
                if (applySmoothAndSpeedFilter != value)
                {
                    applySmoothAndSpeedFilter = value;
                    // LoadLaneData builds a definition only when this is null, so it must be
                    // cleared before the rebuild below. The derived caches are cleared with it so
                    // they follow the new data.
                    definition = null;
                    reference = null;
                    referenceEcef = null;
                    points = null;
                    if (!isvbc)
                    {
                        // LoadLaneData needs the parsed log, so the file is reloaded first when
                        // that is not held.
                        if (parsedData == null && !string.IsNullOrEmpty(fileFullname))
                        {
                            this.LoadFileSynchronously();
                        }

                        if (!string.IsNullOrEmpty(fileFullname))
                        {
                            this.LoadLaneData();
                        }
                    }

                    this.OnPropertyChanged("ApplySmoothAndSpeedFilter");
                    if (DrawingChanged != null)
                    {
                        DrawingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a point file.
        /// </summary>
        public bool IsPointFile
        {
            get
            {
                return pointFile;
            }
        }

        /// <summary>
        /// Gets the headings of the lane which are defined as BETWEEN 0 and 359.9 degrees
        /// </summary>
        public double? Heading
        {
            get { return heading; }
        }

        /// <summary>
        /// The thickness of the drawn line
        /// </summary>
        public double Thickness
        {
            get
            {
                return thickness;
            }
            set
            {
                if (thickness != value)
                {
                    thickness = value;
                    this.OnPropertyChanged("Thickness");
                    if (DrawingChanged != null)
                    {
                        DrawingChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of lane
        /// </summary>
        public LaneType Type
        {
            get { return type; }

            set
            {
                // A type change raises neither DrawingChanged nor a reload.
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        #region Error handling

        /// <summary>
        /// Get error of the lane file
        /// </summary>
        /// <param name="columnName">This parameter is not used</param>
        /// <returns>Error</returns>
        public string this[string columnName]
        {
            get
            {
                // Errors are reported only for the whole object or DisplayName. Missing channels
                // take priority over the general invalid message.
                if (string.IsNullOrEmpty(columnName) || columnName == "DisplayName")
                {
                    if (!string.IsNullOrEmpty(MissingChannels))
                    {
                        return string.Format(CultureInfo.CurrentCulture, Resources.LaneFileDoesNotContainCorrectInformation, MissingChannels);
                    }

                    if (IsInvalid)
                    {
                        return Resources.LaneFileInvalid;
                    }
                }

                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Performs checks of the input log file for missing channels
        /// </summary>
        /// <param name="data">The data in the file.</param>
        /// <returns>The missing channel information. If empty all relevant channels are available.</returns>
        private static string CheckLaneFileChannels(MelmevoDataFile.File.Data data)
        {
            // A channel counts as missing when its list is null or empty. Names are joined with ",
            // ", and an empty result means all five are present. Speed is reported here but is not
            // among the channels that LoadLaneData requires before building a definition.
            StringBuilder missing = new StringBuilder();

            if (data.LatitudeMinutes == null || data.LatitudeMinutes.Count == 0)
            {
                missing.Append(Melmevo.DataSource.Resources.VBoxChannel_Latitude);
            }

            if (data.LongitudeMinutes == null || data.LongitudeMinutes.Count == 0)
            {
                if (missing.Length != 0)
                {
                    missing.Append(", ");
                }

                missing.Append(Melmevo.DataSource.Resources.VBoxChannel_Longitude);
            }

            if (data.HeightMetres == null || data.HeightMetres.Count == 0)
            {
                if (missing.Length != 0)
                {
                    missing.Append(", ");
                }

                missing.Append(Melmevo.DataSource.Resources.VBoxChannel_Height);
            }

            if (data.UtcTime == null || data.UtcTime.Count == 0)
            {
                if (missing.Length != 0)
                {
                    missing.Append(", ");
                }

                missing.Append(Melmevo.DataSource.Resources.VBoxChannel_UtcTime);
            }

            if (data.SpeedKilometresPerHour == null || data.SpeedKilometresPerHour.Count == 0)
            {
                if (missing.Length != 0)
                {
                    missing.Append(", ");
                }

                missing.Append(Melmevo.DataSource.Resources.VBoxChannel_Speed);
            }

            return missing.ToString();
        }

        /// <summary>
        /// Loads a file (This method is launched in async mode)
        /// </summary>
        private void LoadFile()
        {
            // Runs on a thread-pool thread. Every path must end by setting waitForFileLoad, either
            // here or in the VBC or VBO callback, or LoadFileSynchronously waits forever. Derived
            // state is cleared first so nothing from the previous file survives.
            try
            {
                definition = null;
                reference = null;
                referenceEcef = null;
                missingChannels = string.Empty;
                points = null;
                if (!string.IsNullOrEmpty(fileFullname) && File.Exists(fileFullname))
                {
                    if (fileFullname.EndsWith(".vbc", StringComparison.OrdinalIgnoreCase))
                    {
                        VBoxConfigurationFiles.Load(VbcLoaded, fileFullname);
                    }
                    else
                    {
                        VBOReader reader = new VBOReader(fileFullname, false);
                        reader.LoadComplete += VboLoaded;
                        reader.Load();
                    }
                }
                else
                {
                    // Clears the field directly, without going through the property, so no further
                    // load is started. Refresh then blanks the display name.
                    fileFullname = string.Empty;
                    Refresh();
                    if (waitForFileLoad != null)
                    {
                        waitForFileLoad.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the innermost exception's message is kept. The waiting caller rethrows it
                // as a plain Exception.
                loadException = e.GetBaseException().Message;
                if (waitForFileLoad != null)
                {
                    waitForFileLoad.Set();
                }
            }
        }

        /// <summary>
        /// Load a file synchronously (i.e don't return until the file is loaded)
        /// </summary>
        private void LoadFileSynchronously()
        {
            this.loadException = null;
            // The event must exist before the load starts, because the callbacks set it. It is
            // cleared afterwards so that later loads not started through this method skip the
            // signal.
            this.waitForFileLoad = new ManualResetEvent(false);
            // Delegate BeginInvoke runs LoadFile on the thread pool. It is available on .NET
            // Framework.
            new Action(this.LoadFile).BeginInvoke(null, null);
            this.waitForFileLoad.WaitOne();
            this.waitForFileLoad = null;

            if (!string.IsNullOrEmpty(this.loadException))
            {
                throw new Exception(loadException);
            }
        }

        /// <summary>
        /// Initialises instance variables after they are deserialised
        /// </summary>
        /// <param name="context">The context of the streaming</param>
        [OnDeserialized]
        void OnDataContractDeserialized(StreamingContext context)
        {
            // A lane whose name is not persisted drops any file name and loads nothing. Otherwise
            // the file is re-read only when no definition was deserialised.
            if (dontPersistFileName)
            {
                fileFullname = null;
            }
            else
            {
                if (this.definition == null)
                {
                    this.LoadFileSynchronously();
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Name of the property which has changed</param>
        /// <param name="beginInvoke">if set to <c>true</c> [begin invoke]</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Clears the property changed event
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }

        /// <summary>
        /// Clears this instance
        /// </summary>
        public void Clear()
        {
            definition = null;
            reference = null;
            referenceEcef = null;
            // Goes through the property so DrawingChanged is raised. A null name starts no load.
            this.FileFullName = null;
            this.displayname = null;
            points = null;
            PropertyChanged.Raise(this, "DisplayName");
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Refreshes this instance  
        /// </summary>
        private void Refresh()
        {
            if (!string.IsNullOrEmpty(fileFullname))
            {
                // Overwrites any display name set through the property.
                displayname = Path.GetFileName(fileFullname);
            }
            else
            {
                displayname = string.Empty;
            }

            OnPropertyChanged("DisplayName");
            OnPropertyChanged("MissingChannels");
        }

        /// <summary>
        /// Load the VBC file   
        /// </summary>
        /// <param name="args">Event args</param>
        private void VbcLoaded(VBoxConfigurationFiles.LoadCompleteEventArgs args)
        {
            this.missingChannels = string.Empty;
            try
            {
                // Set before parsing so CanSmooth already reports false when its change is raised.
                isvbc = true;
                PropertyChanged.Raise(this, "CanSmooth");
                if (args.Lane.NewData != null)
                {
                    var maxDeviationMeters = ConfigurationManager.AppSettings.AllKeys.Contains(VbcPointMaxDeviationInMetersAppSettingsKey)
                        ?
                        Convert.ToInt32(ConfigurationManager.AppSettings[VbcPointMaxDeviationInMetersAppSettingsKey]) : 10000;

                    // Runs backwards so RemoveAt does not shift indices still to be visited. It
                    // stops at index 1, so the first point always stays as the anchor. With a
                    // limit of 10000, a point 12 km from the first is removed.
                    for (int i = args.Lane.NewData.Count - 1; i > 0; i--)
                    {
                        var point = args.Lane.NewData[i];
                        var start = args.Lane.NewData[0];
                        if (point.Distance2DFrom(ref start) >= maxDeviationMeters)
                        {
                            //remove points if the deviation is over the maximum allowed in AppSettings file.
                            args.Lane.NewData.RemoveAt(i);
                        }
                    }

                    definition = new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.Lane, string.Empty, args.Lane.Reference.ToNewGeodetic(), args.Lane.Data.Select(g => g.ToNewLocalTangentPlane()).ToList(), null);
                }
                else if (args.Lane.StaticPoints != null)
                {
                    definition = new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.StaticPoints, string.Empty, args.Lane.Reference.ToNewGeodetic(), args.Lane.StaticPoints.Select(g => new LocalTangentPlane(g.Northing1, g.Easting1, g.Up1)).ToList(), null);
                    // An angle of -1 means no heading. Only the first static point's angle is
                    // used.
                    this.heading = args.Lane.StaticPoints.Length > 0 && args.Lane.StaticPoints[0].Angle != -1 ? (double?)args.Lane.StaticPoints[0].Angle : null;
                    this.pointFile = true;
                }

                // The caches are reset after the new definition is in place, so the next reads
                // rebuild them from it.
                points = null;
                reference = null;
                referenceEcef = null;
            }
            catch (Exception e)
            {
                definition = null;
                reference = null;
                points = null;
                referenceEcef = null;
                loadException = e.GetBaseException().Message;
            }
            finally
            {
                // Runs on every path, so the display name is refreshed and a waiting caller is
                // released even after a failure.
                Refresh();

                if (waitForFileLoad != null)
                {
                    waitForFileLoad.Set();
                }
            }
        }

        /// <summary>
        /// Handles the LoadComplete event of the VBO Logfile
        /// </summary>
        /// <param name="sender">VBOReader</param>
        /// <param name="args">Event args</param>
        private void VboLoaded(object sender, MelmevoDataFile.LoadCompleteEventArgs args)
        {
            ((VBOReader)sender).LoadComplete -= this.VboLoaded;

            // Only a result carrying parsed data updates the lane.
            if (args.ParsedData != null && args.ParsedData.Data != null)
            {
                isvbc = false;
                samplesCount = args.ParsedData.Data.UtcTime?.Count ?? 0;
                parsedData = args.ParsedData;
                PropertyChanged.Raise(this, "CanSmooth");
                this.LoadLaneData();
            }

            if (waitForFileLoad != null)
            {
                waitForFileLoad.Set();
            }
        }

        /// <summary>
        /// Load the lane file
        /// </summary>
        private void LoadLaneData()
        {
            try
            {
                // Missing channels are recomputed on every call, even when a definition already
                // exists.
                this.missingChannels = CheckLaneFileChannels(parsedData.Data);
                //channels to test
                //GPS Latitude
                //GPS Longitude
                //GPS Height
                //UTC time
                if (this.definition == null
                    && (parsedData.Details.AvailableChannels & AvailableChannelsEnum.Latitude) != 0
                    && (parsedData.Details.AvailableChannels & AvailableChannelsEnum.Longitude) != 0
                    && (parsedData.Details.AvailableChannels & AvailableChannelsEnum.Height) != 0
                    && (parsedData.Details.AvailableChannels & AvailableChannelsEnum.Time) != 0)
                {
                    // Smoothing applies only when the filter is on, the file is not VBC, and there
                    // are strictly more than MinimumSamplesToSmooth samples.
                    definition = HelperFunctions.CreateLaneData(parsedData.Samples, true, true, ApplySmoothAndSpeedFilter && !isvbc && samplesCount > MinimumSamplesToSmooth);
                    points = null;
                    OnPropertyChanged("Definition");
                }
            }
            catch (Exception e)
            {
                definition = null;
                reference = null;
                referenceEcef = null;
                // LoadFileSynchronously rethrows this message only when this method runs inside
                // its wait.
                loadException = e.GetBaseException().Message;
            }
            finally
            {
                Refresh();
            }
        }

        #endregion Private methods
    }
}
