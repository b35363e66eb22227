using Melmevo.DataSource;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class ColourChangedEventArgs : EventArgs
    {
        private Color oldColor;
        private Color newColor;
        private bool oldColourIsCustomColour;

        private string seriesKey;

        /// <summary>
        /// Set only by the region/session constructor; the data series constructor leaves it false
        /// and the custom-colour flag false.
        /// </summary>
        private bool sessionColourChange;

        private string yAxisChannelKey;

        /// <summary>
        /// This will get if the colour change request was applied to the colour change already 
        /// this is to the messages to keep getting overwritten.
        /// </summary>
        public bool DoneAsPartOfOverallStyleChange { get; set; }

        /// <summary>
        /// Constructor for a region/session colour change.
        /// </summary>
        public ColourChangedEventArgs(Color oldColor, Color newColor, bool oldColourIsCustomColour, string seriesKey, bool wholeSessionColourChange)
        {
            this.seriesKey = seriesKey; // eg "Region_[ID]" or "Session_[Filepath]".
            this.oldColor = oldColor;
            this.newColor = newColor;
            this.oldColourIsCustomColour = oldColourIsCustomColour;
            sessionColourChange = wholeSessionColourChange;
        }

        /// <summary>
        /// Constructor for a data series colour change.
        /// </summary>
        public ColourChangedEventArgs(Color oldColor, Color newColor, string seriesKey, string yAxisChannelKey)
        {
            this.seriesKey = seriesKey;
            this.oldColor = oldColor;
            this.newColor = newColor;
            this.yAxisChannelKey = yAxisChannelKey;
        }

        public Color OldColor
        {
            get
            {
                return oldColor;
            }
        }

        public bool OldColourIsCustomColour
        {
            get { return oldColourIsCustomColour; }
        }

        public bool SessionColourChange
        {
            get { return sessionColourChange; }
        }

        public Color NewColor
        {
            get
            {
                return newColor;
            }
        }

        /// <summary>
        /// Note: in general, colours are stored in the model in full opacity (FF) only and opacity is applied 
        /// when drawing etc. (in the software layer to the user this might feel a bit weird because eg 
        /// the Data Series Style colour chooser shows full opacity colours). This property is designed for communicating 
        /// that the new colour has been updated, so we can re-draw charts in the new colour - in this 
        /// case opacity has to be applied when drawing region shading (as the shading is much more opaque 
        /// than right at fullest opacity).
        /// </summary>
        public Color NewColorForRegion
        {
            get
            {
                // Alpha 76 out of 255 is about 30% opacity, e.g. red FF0000 becomes 4CFF0000 for
                // region shading; the alpha of the stored colour is ignored.
                return new Color { A = 76, R = newColor.R, B = newColor.B, G = newColor.G };
            }
        }

        public string YAxisChannelKey
        {
            get
            {
                return yAxisChannelKey;
            }
        }

        /// <summary>
        /// Returns true if this ColourChangedEventArgs is for a session or region colour change.
        /// </summary>
        public bool IsSessionOrRegionColourChange
        {
            get
            {
                // The kind of change comes only from which keys are set. With no series key, both
                // kind checks are false.
                return !String.IsNullOrEmpty(seriesKey) && String.IsNullOrEmpty(yAxisChannelKey);
            }
        }

        /// <summary>
        /// Returns true if this ColourChangedEventArgs is for a data series (not region) colour change.
        /// </summary>
        public bool IsDataSeriesColourChange
        {
            get
            {
                return !String.IsNullOrEmpty(seriesKey) && !String.IsNullOrEmpty(yAxisChannelKey);
            }
        }

        public string SeriesKey
        {
            get
            {
                return seriesKey;
            }
        }
    }

    public class ConfigurationChangedEventArgs : EventArgs
    {
        private string sessionAffected;

        /// <summary>
        /// Only one of the session name or the list of channels with changed smoothing is set,
        /// depending on the constructor; the other stays null.
        /// </summary>
        private List<ChannelInfo> smoothingLevelChangedChannels;

        public ConfigurationChangedEventArgs(string sessionAffected)
        {
            this.sessionAffected = sessionAffected;
        }

        public ConfigurationChangedEventArgs(List<ChannelInfo> smoothingLevelChangedChannels)
        {
            this.smoothingLevelChangedChannels = smoothingLevelChangedChannels;
        }

        public string SessionAffected
        {
            get { return sessionAffected; }
        }

        /// <summary>
        /// Settable after construction, so a handler can see it together with either constructor's
        /// data.
        /// </summary>
        public bool LatLongChannelsChanged { set; get; }

        public List<ChannelInfo> SmoothingLevelChangedChannels
        {
            get
            {
                return smoothingLevelChangedChannels;
            }
        }
    }

    public class FileNameChangedEventArgs : EventArgs
    {
        private string newFileFullPath;
        private string oldFileFullPath;

        public FileNameChangedEventArgs(string oldFileFullPath, string newFileFullPath)
        {
            this.oldFileFullPath = oldFileFullPath;
            this.newFileFullPath = newFileFullPath;
        }

        public string OldFileFullPath
        {
            get
            {
                return oldFileFullPath;
            }
        }

        public string NewFileFullPath
        {
            get
            {
                return newFileFullPath;
            }
        }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Optional exact bounds a handler may set; they stay null unless some code assigns them.
        /// </summary>
        private TimeSeconds? exactHigherEndtime;
        private TimeSeconds? exactLowerEndtime;
        private bool maxTime;
        private bool minTime;
        private string sessionName;
        private double time;

        /// <summary>
        /// The min and max flags default to false, so a plain call asks only for the given time.
        /// </summary>
        public PositionChangedEventArgs(string sessionName, double time, bool isMaxTime = false, bool isMinTime = false)
        {
            this.time = time;
            this.sessionName = sessionName;

            maxTime = isMaxTime;
            minTime = isMinTime;
        }

        /// <summary>
        /// This could be a path, or a session identifier.
        /// </summary>
        public string SessionName
        {
            get { return sessionName; }
        }

        public bool IsMaxTime
        {
            get { return maxTime; }
        }

        public bool IsMinTime
        {
            get { return minTime; }
        }

        /// <summary>
        /// Time to go to, this can change within the plugin.
        /// </summary>
        public double Time
        {
            // Setter is public so a plugin can adjust the target time while handling the event,
            // and later readers of the same args see the new value.
            get { return time; }

            set
            {
                time = value;
            }
        }

        public TimeSeconds? ExactLowerEndTime
        {
            get
            {
                return exactLowerEndtime;
            }
            set
            {
                exactLowerEndtime = value;
            }
        }

        public TimeSeconds? ExactHigherEndTime
        {
            get
            {
                return exactHigherEndtime;
            }
            set
            {
                exactHigherEndtime = value;
            }
        }
    }

    public class PositionsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// This is sets true when position has been changed by user input
        /// </summary>
        private bool changedByUser;
        /// <summary>
        /// Identifies the position is an initial position, for eg: this is initial on plugin load
        /// </summary>
        private bool initialposition;
        /// <summary>
        /// Positions contains the sessions affected by this change.
        /// </summary>
        private List<PositionChangedEventArgs> positions;

        public PositionsChangedEventArgs(List<PositionChangedEventArgs> positions, bool changedByUser = false, bool initialPosition = false)
        {
            // The list is kept as given, not copied, so later changes to it show through
            // Positions.
            this.positions = positions;
            this.changedByUser = changedByUser;
            this.initialposition = initialPosition;
        }

        public bool ChangedByUser
        {
            get { return changedByUser; }
        }

        public bool InitialPosition
        {
            get
            {
                return initialposition;
            }
        }

        public List<PositionChangedEventArgs> Positions
        {
            get
            {
                return positions;
            }
        }
    }

    /// <summary>
    /// Unlike the other args classes here, this one does not derive from EventArgs.
    /// </summary>
    public class ReDrawRequiredEventArgs
    {
        private bool isSelected;
        private bool xAxisChanged;
        private bool yAxisChanged;

        public ReDrawRequiredEventArgs(bool isSelected, bool xAxisChanged, bool yAxisChanged)
        {
            this.isSelected = isSelected;
            this.xAxisChanged = xAxisChanged;
            this.yAxisChanged = yAxisChanged;
        }

        public bool IsSelected { get => isSelected; }
        public bool XAxisChanged { get => xAxisChanged; }
        public bool YAxisChanged { get => yAxisChanged; }
    }

    public class RegionSelectedEventArgs : EventArgs
    {
        private string sessionName;

        /// <summary>
        /// The region is identified by Guid; the category is passed along as plain text.
        /// </summary>
        private Guid regionKey;

        private bool selected;

        private string regionCategory;

        public RegionSelectedEventArgs(string sessionName, Guid regionkey, string regionCategory, bool selected)
        {
            this.sessionName = sessionName;
            this.regionKey = regionkey;
            this.selected = selected;
            this.regionCategory = regionCategory;
        }

        public string SessionName
        {
            get
            {
                return sessionName;
            }
        }

        public Guid RegionKey
        {
            get
            {
                return regionKey;
            }
        }

        public string RegionCategory
        {
            get { return regionCategory; }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
        }
    }

    public class StatusProgressChangedEventArgs : EventArgs
    {
        private int statusProgressMax;
        private string statusProgressMessage;
        private int statusProgressValue;

        /// <summary>
        /// The constructor takes max before value, which is not the field order; no check is made
        /// that value stays within max.
        /// </summary>
        public StatusProgressChangedEventArgs(int statusProgressMax, int statusProgressValue, string statusProgressMessage)
        {
            this.statusProgressMax = statusProgressMax;
            this.statusProgressValue = statusProgressValue;
            this.statusProgressMessage = statusProgressMessage;
        }

        public int StatusProgressMax
        {
            get
            {
                return statusProgressMax;
            }
        }

        public int StatusProgressValue
        {
            get
            {
                return statusProgressValue;
            }
        }

        public string StatusProgressMessage
        {
            get
            {
                return statusProgressMessage;
            }
        }
    }
}
