/*
 * VideoItem is a bindable model for one video tile: it keeps the video file, its UTC and sync time
 * windows, the playback position, play state, commands and grid placement, and raises change
 * notifications for each of them. It listens for session colour messages through the
 * weak-reference messenger. When a message's sender is its own session, it re-announces Color,
 * which is the session brush or null while the border is hidden. Dispose removes that
 * registration. Dropped exchanges grid placement between two tiles. GridPlan is a separate grid
 * cell that sorts by row and then by column.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.Video
{
    /// <summary>
    /// A grid cell with a span that sorts row-major; for example (1,2) against (1,0) gives equal
    /// rows, so the column decides and (1,0) comes first, while (0,5) comes before (1,0) because
    /// the row differs.
    /// </summary>
    class GridPlan : IComparable<GridPlan>
    {
        public int Row { get; set; }
        public int Column { get; set; }

        /// <summary>
        /// The spans are not read by CompareTo, so two plans at the same cell with different spans
        /// compare as equal.
        /// </summary>
        public int RowSpan { get; set; }
        public int ColumnSpan { get; set; }

        // Once we have a table and call sort on it, we need to compare the 
        // different elements which this method facilitates and tells it how
        public int CompareTo(GridPlan other)
        {
            // First compare the rows. Is the first item
            // in a row less than, equal, or greater than the other item's first
            // column in their row?
            int byRow = Row.CompareTo(other.Row);

            // If the rows are the same, order by the column also
            return byRow == 0
                       ? Column.CompareTo(other.Column)
                       : byRow;
        }
    }

    /// <summary>
    /// Every settable property raises PropertyChanged only when the new value differs, so a layout
    /// or player bound to it updates only on real changes.
    /// </summary>
    public class VideoItem : INotifyPropertyChanged, IDisposable
    {
        private string file;
        /// <summary>
        /// These four time values are set once in the constructor and exposed read-only.
        /// </summary>
        private double utcTimeStart;
        private double utcTimeEnd;
        private double videoSyncTimeStart;
        private double videoSyncTimeEnd;
        private PluginLevelSessionInfo session;
        /// <summary>
        /// This backs DontShowBorder; while it is true, Color returns null instead of the session
        /// brush.
        /// </summary>
        private bool dontShowColor;

        private ICommand playCommand;
        private ICommand pauseCommand;
        private bool isPlaying;
        private bool active;
        private double timeInMilliSeconds;
        private int row;
        private int col;
        private int colspan;
        private int rowspan;

        /// <summary>
        /// The messenger registration is keyed on this instance, which is what Dispose's
        /// UnregisterAll removes.
        /// </summary>
        public VideoItem(PluginLevelSessionInfo session, string videoFileName , double utcTimeStart , double utcTimeEnd ,double videoSyncTimeStart , double videoSyncTimeEnd)
        {
            // The session is stored before registering, because Session_ColourChanged compares
            // incoming senders against it.
            this.session = session;
            WeakReferenceMessenger.Default.Register<PluginLevelSessionColourChangedMessage>(this, Session_ColourChanged);
            this.file = videoFileName;
            this.utcTimeStart = utcTimeStart;
            this.utcTimeEnd = utcTimeEnd;
            this.videoSyncTimeStart = videoSyncTimeStart;
            this.videoSyncTimeEnd = videoSyncTimeEnd;
            // Playback position starts at the video sync start rather than at zero.
            this.timeInMilliSeconds = videoSyncTimeStart;
        }       

        private void Session_ColourChanged(object o, PluginLevelSessionColourChangedMessage message)
        {
            // Every registered item receives every colour message, so only items whose session is
            // the same object as the sender re-announce Color.
            if (message.Sender != session)
            {
                return;
            }
            PropertyChanged.Raise(this, "Color");
        }

        /// <summary>
        /// Swaps row, column and both spans with the dropped item, then shows this item's border
        /// again; the dropped item's DontShowBorder is left as it was. Example: this item at (0,0)
        /// with spans 1x1 and the dropped item at (1,2) with spans 1x2 end up at (1,2) 1x2 and
        /// (0,0) 1x1 respectively.
        /// </summary>
        internal void Dropped(VideoItem droppedItem)
        {
            // The dropped item's values are saved first because the next four lines overwrite
            // them.
            int tempRow = droppedItem.Row;
            int tempCol = droppedItem.Col;
            int tempRowSpan = droppedItem.RowSpan;
            int tempColSpan = droppedItem.ColSpan;
            droppedItem.Row = Row;
            droppedItem.Col = Col;
            droppedItem.RowSpan = RowSpan;
            droppedItem.ColSpan = ColSpan;
            Row = tempRow;
            Col = tempCol;
            RowSpan = tempRowSpan;
            ColSpan = tempColSpan;
            DontShowBorder = false;
        }

        /// <summary>
        /// Call this when the tile is discarded so it stops receiving colour messages.
        /// </summary>
        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        public bool DontShowBorder
        {
            get
            {
                return dontShowColor;
            }
            set
            {
                // Color depends on this flag, so a change to it raises Color instead of
                // DontShowBorder.
                if (dontShowColor != value)
                {
                    dontShowColor = value;
                    PropertyChanged.Raise(this, "Color");
                }
            }
        }

        internal PluginLevelSessionInfo Session
        {
            get
            {
                return session;
            }
            private set
            {
                session = value;
                PropertyChanged.Raise(this, "Color");
            }
        }

        /// <summary>
        /// Computed on every read, so the Color notifications raised elsewhere make bindings fetch
        /// the current brush.
        /// </summary>
        public Brush Color
        {
            get
            {
                if (dontShowColor)
                {
                    return null;
                }

                return session.Brush;
            }
        }

        public string SessionKey
        {
            get
            {
                return session.SessionKey;
            }
        }

        public double UtcStartTimeIncludingDay
        {
            get
            {
                return utcTimeStart;
            }
        }

        public double UtcEndTimeIncludingDay
        {
            get
            {
                return utcTimeEnd;
            }
        }

        public double VideoSyncTimeStart
        {
            get
            {
                return videoSyncTimeStart;
            }
        }

        public double VideoSyncTimeEnd
        {
            get
            {
                return videoSyncTimeEnd;
            }
        }

        /// <summary>
        /// A null value is ignored, so once a play command is set it cannot be cleared;
        /// PauseCommand behaves the same.
        /// </summary>
        public ICommand PlayCommand
        {
            get { return this.playCommand; }
            set
            {
                if (value != null)
                {
                    this.playCommand = value;
                }
            }
        }

        /// <summary>
        /// Unlike Play and Pause, the step commands accept null and raise no notification.
        /// </summary>
        public ICommand MoveOneStepBackwardCommand
        {
            get;
            set;
        }

        public ICommand MoveOneStepForwardCommand
        {
            get;
            set;
        }

        public ICommand PauseCommand
        {
            get { return this.pauseCommand; }
            set
            {
                if (value != null)
                {
                    this.pauseCommand = value;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
            set
            {
                if (this.isPlaying != value)
                {
                    this.isPlaying = value;
                    this.PropertyChanged.Raise(this, "IsPlaying");
                }
            }
        }

        /// <summary>
        /// Plain flag with no change notification, so bindings will not see updates to it.
        /// </summary>
        internal bool LastItem
        {
            get;
            set;
        }

        public string File
        {
            get
            {
                return this.file;
            }

            private set
            {
                if (this.file != value)
                {
                    this.file = value;
                    this.PropertyChanged.Raise(this, "File");
                }
            }
        }

        public bool Active
        {
            get
            {
                return this.active;
            }

            set
            {
                if (this.active != value)
                {
                    this.active = value;
                    this.PropertyChanged.Raise(this, "Active");
                }
            }
        }

        /// <summary>
        /// Uses exact double equality, so any tiny difference in value raises TimeInMilliSeconds.
        /// </summary>
        public double TimeInMilliSeconds
        {
            get
            {
                return this.timeInMilliSeconds;
            }
            set
            {
                if (this.timeInMilliSeconds != value)
                {
                    this.timeInMilliSeconds = value;
                    this.PropertyChanged.Raise(this, "TimeInMilliSeconds");
                }
            }
        }

        /// <summary>
        /// Row, Col, RowSpan and ColSpan place the tile in the grid, and Dropped swaps all four.
        /// </summary>
        public int Row
        {
            get
            {
                return this.row;
            }
            set
            {
                if (this.row != value)
                {
                    this.row = value;
                    this.PropertyChanged.Raise(this, "Row");
                }
            }
        }

        public int Col
        {
            get
            {
                return this.col;
            }
            set
            {
                if (this.col != value)
                {
                    this.col = value;
                    this.PropertyChanged.Raise(this, "Col");
                }
            }
        }

        public int ColSpan
        {
            get
            {
                return this.colspan;
            }
            set
            {
                if (this.colspan != value)
                {
                    this.colspan = value;
                    this.PropertyChanged.Raise(this, "ColSpan");
                }
            }
        }

        public int RowSpan
        {
            get
            {
                return this.rowspan;
            }
            set
            {
                if (this.rowspan != value)
                {
                    this.rowspan = value;
                    this.PropertyChanged.Raise(this, "RowSpan");
                }
            }
        }

#pragma warning disable CA1822 // Mark members as static
        /// <summary>
        /// Reads the shared user setting on every access and inverts it; no notification is raised
        /// when that setting changes.
        /// </summary>
        public bool UseGpuAcceleration
#pragma warning restore CA1822 // Mark members as static
        {
            get
            {
                return !UserLevelSettingsForAllPlugins.Settings.DisableGpuAcceleration;
            }
        }

    }
}
