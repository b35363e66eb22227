/*
 * Builds a lane or circuit line as north/east/down points relative to a geodetic reference, filled
 * by one of three routes: points captured one at a time from live GPS, a continuous live survey,
 * or a VBC, VBO or VBB file. Live GPS fixes, the chosen entry point and the start-point pixel
 * position arrive through Messenger registrations made in the constructor and removed in
 * DisposeOfThis. Recorded and logged data pass through ReduceData, which drops close-spaced points
 * and thins straight runs until the line fits the point limit. Every change to CurrentLine is
 * broadcast through OnPointsChanged for display. For circuits, OK first enters track-entry-point
 * selection, and a later OK saves the line and hands it to the SetLineData callback before the
 * window closes.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Win32;

    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.DataTypes;
    using Melmevo.Geodetics;
    using Melmevo.Libraries.Adas;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.FileRoutines;
    using static Melmevo.FileRoutines.LaneDefinition;
    using Melmevo.FileRoutines.MelmevoDataFile;

    using Channel = Melmevo.DataSource.MelmevoChannel;
    using Geodetic = Melmevo.Geodetics.Geodetic;
    using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
    using Resources = Melmevo.VBox.Setup.Properties.Resources;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
    using VBC = Melmevo.FileRoutines.VBoxConfigurationFiles;

    public partial class LinesSurvey : SurveyBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LinesSurvey"/> class.
        /// </summary>
        /// <param name="title">The title of the window.</param>
        /// <param name="line">The line data.</param>
        /// <param name="lineType">The type of the line.</param>
        /// <param name="setLineData">The line setter.</param>
        /// <param name="port">The <see cref="ComPort"/> used.</param>
        public LinesSurvey(
            string title,
            (string LineFileName, Geodetic Reference, IList<LocalTangentPlane>)? line,
            LaneTypeIndicator lineType,
            Action<(
            Geodetic Reference,
            IEnumerable<LocalTangentPlane> Points,
            LaneTypeIndicator RequiredLineType,
            int TrackEntryPoint,
            string CurrentFileName)> setLineData,
            Action cancelSurveyMode,
            ComPort port,
            IVBoxApi api,
            GpsEngine gps,
            int gnssOptimisationAddress,
            bool isImuIntegrationEnabled)
            : base(title, cancelSurveyMode, port, api, isImuIntegrationEnabled, lineType == LaneTypeIndicator.Circuit ? BaseModulesResources.CompleteSurvey : BaseModulesResources.SaveAndContinue)
        {
            // The GPS engine is optional; satellite and optimisation information is set up only
            // when one is supplied.
            if (gps is not null)
            {
                this.InitializeGpsInformation(gps, gnssOptimisationAddress);
            }

            // An existing line is edited in place: its reference is copied into a new Geodetic and
            // its points are tagged None, so CanRemovePoint, which only removes EnterManually
            // points, never removes them one by one.
            if (line.HasValue)
            {
                this.OriginalLineData = line;
                this.Reference = new Geodetic(line.Value.Reference.Latitude, line.Value.Reference.Longitude, line.Value.Reference.Altitude);

                // Item3 is the unnamed point list of the tuple; each point is copied into a new
                // LocalTangentPlane before it is added.
                this.CurrentLine.AddRange(line.Value.Item3.Select(p => (SurveyModeDataEntryType.None, new LocalTangentPlane(p.North, p.East, p.Down))));
            }

            // Each command pairs an Execute method with its Can predicate, and every Execute
            // method below checks its predicate again before acting.
            this.AddPoint = new MelmevoCommand(this.ExecuteAddPoint, this.CanAddPoint);
            this.ClearPoints = new MelmevoCommand(this.ExecuteClearPoints, this.CanClearPoints);
            this.RemovePoint = new MelmevoCommand(this.ExecuteRemovePoint, this.CanRemovePoint);
            this.RemoveAllPoints = new MelmevoCommand(this.ExecuteRemoveAllPoints, this.CanRemoveAllPoints);
            this.SetLineSurveyMode = new MelmevoCommand(this.ExecuteSetLineSurveyMode, this.CanSetLineSurveyMode);
            this.StartStopSurvey = new MelmevoCommand(this.ExecuteStartStopSurvey, this.CanStartStopSurvey);

            this.SetLineData = setLineData;

            this.RequiredLineType = lineType;

            // The live fix tuple is matched by its exact type with no token, so any sender of this
            // seven-field tuple reaches OnLiveSurveyDataUpdated; Point messages use
            // typeof(LinesSurvey) as their token and entry-point messages use "AdasLines".
            Messenger.Default.Register<(byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude)>(this, this.OnLiveSurveyDataUpdated);
            Messenger.Default.Register<Point>(this, typeof(LinesSurvey), this.OnStartPointChanged);

            Messenger.Default.Register<(Messages Message, int Value)>(this, "AdasLines", this.OnEntryPointSet);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Drives OnLiveSurveyDataUpdated: None ignores fixes, WaitingForReference turns the first
        /// valid fix into the reference, and Surveying appends each valid fix to the line.
        /// </summary>
        private enum LiveSurveyState
        {
            None,
            WaitingForReference,
            Surveying
        }

        #endregion

        #region Fields

        private bool isSurveying;
        private SurveyModeDataEntryType lineSurveyType;
        private LiveSurveyState SurveyState;
        /// <summary>
        /// Backing field for SettingTrackStartPoint; the setter acts only when the value changes.
        /// </summary>
        private bool settingTrackStartPoint;

        #endregion

        #region Properties

        public LaneTypeIndicator RequiredLineType { get; private set; }

        /// <summary>
        /// While true, a circuit is waiting for the user to pick its entry point; CanExecuteOk then
        /// also requires TrackEntryPoint, and ExecuteOk saves instead of entering selection again.
        /// </summary>
        public bool SettingTrackStartPoint
        {
            get { return this.settingTrackStartPoint; }

            private set
            {
                if (value != this.settingTrackStartPoint)
                {
                    this.settingTrackStartPoint = value;

                    // The payload is (Messages, bool), a different message type from the
                    // (Messages, int) this class listens for under the same "AdasLines" token, so
                    // the message does not come back to OnEntryPointSet.
                    Messenger.Default.Send((Messages.SetTrackEntryPoint, value), "AdasLines");

                    this.RaisePropertyChanged();
                    // Only a circuit whose entry point is not yet being chosen shows the
                    // complete-survey text; every other case shows save-and-continue.
                    this.OkButtonText = this.RequiredLineType == LaneTypeIndicator.Circuit && !value ? BaseModulesResources.CompleteSurvey : BaseModulesResources.SaveAndContinue;
                }
            }
        }

        /// <summary>
        /// Gets the command executed when adding a point to the line.
        /// </summary>
        public ICommand AddPoint { get; private set; }

        /// <summary>
        /// Gets the command executed when clearing the points.
        /// </summary>
        public ICommand ClearPoints { get; private set; }

        /// <summary>
        /// An empty name means no file backs the current points; every manual edit resets it.
        /// </summary>
        private string CurrentFileName { get; set; } = "";

        /// <summary>
        /// True when a live line held more raw fixes than LineSettings.MaximumNumberOfPointsInLine
        /// and was reduced; SaveLine uses it to restore the raw line when saving does not return a
        /// file name.
        /// </summary>
        public bool IsCurrentLineDownsampled { get; private set; }

        /// <summary>
        /// Raw fixes behind manual and live points, with latitude and longitude in minutes, as
        /// CreateGeodetic divides them by 60; ExecuteRemovePoint trims this list and CurrentLine
        /// together so that they stay aligned.
        /// </summary>
        private List<(double? Speed, double? Latitude, double? Longitude, double? Height)> LiveSurveyData { get; set; } = new();

        /// <summary>
        /// Ensures ExecuteOk reduces the live data once; clearing the points or restoring the raw
        /// line resets it so the next OK reduces again.
        /// </summary>
        private bool HasLiveDataBeenReduced { get; set; }

        private List<(LatitudeMinutes Latitude, LongitudeMinutes Longitude, double Height)> SurveyedPoints { get; set; } = new();

        /// <summary>
        /// Each point carries the route that created it, which CanRemovePoint checks on the last
        /// entry.
        /// </summary>
        public ObservableRangeCollection<(SurveyModeDataEntryType CreationType, LocalTangentPlane Value)> CurrentLine { get; private set; } = new();

        /// <summary>
        /// Gets a value indicating whether the ok command is supported.
        /// </summary>
        public override bool IsOkSupported
        {
            get
            {
                return this.LineSurveyType != SurveyModeDataEntryType.None;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the RTK is supported.
        /// </summary>
        public override bool IsRtkSupported
        {
            get
            {
                return this.LineSurveyType == SurveyModeDataEntryType.LivePosition;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the save command is supported.
        /// </summary>
        public override bool IsSaveSupported
        {
            get { return this.LineSurveyType != SurveyModeDataEntryType.None && this.CurrentLine.Count > 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is surveying.
        /// </summary>
        public bool IsSurveying
        {
            get
            {
                return this.isSurveying;
            }

            // Every command predicate depends on IsSurveying, so WPF is told to query CanExecute
            // again whenever it changes.
            private set
            {
                this.isSurveying = value;
                this.RaisePropertyChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets or sets the type of the line.
        /// </summary>
        public SurveyModeDataEntryType LineSurveyType
        {
            get
            {
                return this.lineSurveyType;
            }

            // Changing the mode does more than store it: apart from EnterManually, every mode
            // first discards the line, the raw fixes and the file name, then starts the chosen
            // route.
            set
            {
                this.lineSurveyType = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(this.IsRtkSupported));
                this.RaisePropertyChanged(nameof(this.IsSaveSupported));

                // EnterManually keeps the current points, such as those passed to the constructor;
                // None, LoadFromFile and LivePosition all begin with an empty line.
                if (value != SurveyModeDataEntryType.EnterManually)
                {
                    this.CurrentLine.Clear();
                    this.LiveSurveyData.Clear();
                    this.HasLiveDataBeenReduced = false;

                    // Broadcasts an empty list with a default reference so the display clears
                    // before any new data arrives.
                    this.OnPointsChanged(default, new List<(SurveyModeDataEntryType CreationType, LocalTangentPlane Value)>());

                    this.CurrentFileName = "";

                    if (value == SurveyModeDataEntryType.LoadFromFile)
                    {
                        // Choosing LoadFromFile opens the file dialog at once, without going
                        // through CanLoadSettings.
                        this.ExecuteLoadSettings(null);
                    }
                    else if (value == SurveyModeDataEntryType.LivePosition)
                    {
                        this.StartCommsRunning();
                    }
                }

                // Raised last, after the side effects, because IsOkSupported depends only on the
                // stored mode.
                this.RaisePropertyChanged(nameof(this.IsOkSupported));
            }
        }

        /// <summary>
        /// Gets the command executed when removing a point from the line.
        /// </summary>
        public ICommand RemovePoint { get; private set; }

        /// <summary>
        /// Gets the command executed when removing all points from the line.
        /// </summary>
        public ICommand RemoveAllPoints { get; private set; }

        /// <summary>
        /// Gets the command executed when setting the line survey mode.
        /// </summary>
        public ICommand SetLineSurveyMode { get; private set; }

        /// <summary>
        /// Gets the command executed when starting or stopping the survey.
        /// </summary>
        public ICommand StartStopSurvey { get; private set; }

        /// <summary>
        /// Gets the maximum number of lines of which you can survey.
        /// </summary>
        public int MaximumNumberOfLines
        {
            get { return LineSettings.MaximumNumberOfLines; }
        }

        /// <summary>
        /// Gets the minimum number of points of which a line can have.
        /// </summary>
        internal int MinimumNumberOfPointsInLine
        {
            get { return LineSettings.MinimumNumberOfPointsInLine; }
        }

        /// <summary>
        /// Index into CurrentLine of the circuit entry point; it stays null for lanes and is passed
        /// to SetLineData as -1 when null.
        /// </summary>
        private int? TrackEntryPoint { get; set; }

        private (string LineFileName, Geodetic Reference, IList<LocalTangentPlane>)? OriginalLineData { get; set; }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        private Geodetic Reference { get; set; }

        /// <summary>
        /// Gets or sets the line setter.
        /// </summary>
        private Action<(
            Geodetic Reference,
            IEnumerable<LocalTangentPlane> Points,
            LaneTypeIndicator RequiredLineType,
            int TrackEntryPoint,
            string CurrentFileName)> SetLineData { get; set; }

        /// <summary>
        /// The parsed samples and VBB file are kept after a load; each new load clears both before
        /// choosing a reader.
        /// </summary>
        private IEnumerable<Sample> LoadedVboSamples { get; set; }

        private VbbFile LoadedVbbFile { get; set; }

        #endregion

        /// <summary>
        /// Checks whether this instance can execute the ok command.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can execute the ok command.</returns>
        protected internal override bool CanExecuteOk(object param)
        {
            // OK needs: no live survey in progress, at least
            // LineSettings.MinimumNumberOfPointsInLine points, a callback to receive the line, and
            // an entry point once one is being chosen.
            return
                this.IsSurveying is false &&
                this.CurrentLine.Count >= this.MinimumNumberOfPointsInLine &&
                this.SetLineData is not null &&
                (this.SettingTrackStartPoint is false || TrackEntryPoint is not null);
        }

        /// <summary>
        /// Checks whether this instance can load the settings.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can load the settings.</returns>
        protected internal override bool CanLoadSettings(object param)
        {
            // Loading from the command is only allowed while idle with no entry mode chosen.
            return this.IsSurveying is false && this.LineSurveyType == SurveyModeDataEntryType.None;
        }

        /// <summary>
        /// Checks whether this instance can save the settings.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can save the settings.</returns>
        protected internal override bool CanSaveSettings(object param)
        {
            return this.IsSurveying is false && this.CurrentLine.Count > 0 && this.LineSurveyType != SurveyModeDataEntryType.None;
        }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        protected internal override void ExecuteCancel(object param)
        {
            var cancel = true;

            // Only a live line with points asks for confirmation; every other case cancels
            // straight away.
            if (this.LineSurveyType == SurveyModeDataEntryType.LivePosition && this.CurrentLine.Count > 0)
            {
                cancel = MessageBox.Show(BaseModulesResources.CancelWillLoseAllDataDoYouWantToProceed, BaseModulesResources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
            }

            if (cancel is true)
            {
                // Setting the survey state to None makes OnLiveSurveyDataUpdated ignore further
                // fixes before the line is cleared and the cleared display is broadcast.
                if (this.IsSurveying is true)
                {
                    this.SurveyState = LiveSurveyState.None;

                    this.CurrentLine.Clear();
                    this.OnPointsChanged(this.Reference, this.CurrentLine);
                }

                base.ExecuteCancel(param);
            }
        }

        /// <summary>
        /// Executes the load settings.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        protected internal override void ExecuteLoadSettings(object param)
        {
            // The busy flag stays set through the dialog and the load; CreateLineFromFileData
            // clears it once a line is built, as does the unhandled-extension branch.
            this.IsBusy = true;

            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = Resources.LaneFilesFilterVBB_VBC_VBO,
                Title = Resources.SelectFileToLoad
            };

            // ShowDialog returns a nullable bool; anything but true counts as the dialog being
            // dismissed.
            if (ofd.ShowDialog().Value is true)
            {
                this.LoadedVbbFile = null;
                this.LoadedVboSamples = null;

                try
                {
                    // The name is upper-cased so the extension matches regardless of case.
                    switch (Path.GetExtension(ofd.FileName.ToUpper()))
                    {
                        case ".VBC":
                            // VBC files are handled in OnVbcFileLoaded, which takes the stored
                            // lane and its entry point.
                            VBC.Load(this.OnVbcFileLoaded, ofd.FileName);
                            break;
                        case ".VBO":
                            // VBO samples are filtered by speed, reduced and turned into the line;
                            // the entry point index returned by ReduceData is discarded.
                            MelmevoDataFile.Load(
                                ofd.FileName,
                                (Melmevo.FileRoutines.MelmevoDataFile.LoadCompleteEventArgs args) =>
                                {
                                    this.LoadedVboSamples = args.ParsedData.Samples;
                                    var (reducedData, _) = this.ReduceData(this.GetVboData(args.ParsedData.Samples, this.TrackEntryPoint).ToList(), out Geodetic reference);
                                    this.CreateLineFromFileData(ofd.FileName, reference, reducedData);

                                    // A loaded circuit always starts entry-point selection at
                                    // point 0 and redraws with that index marked.
                                    if (this.RequiredLineType == LaneTypeIndicator.Circuit)
                                    {
                                        this.SettingTrackStartPoint = true;

                                        this.TrackEntryPoint = 0;
                                        this.OnPointsChanged(this.Reference, this.CurrentLine, false, null, this.TrackEntryPoint);
                                    }

                                    this.OkButtonText = BaseModulesResources.SaveAndContinue;
                                });
                            break;
                        case ".VBB":
                            // The VBB route follows the VBO route, reading fixes through
                            // GetVbbData instead.
                            MelmevoDataFile.Load(
                                ofd.FileName,
                                (Melmevo.FileRoutines.MelmevoDataFile.LoadCompleteEventArgs args) =>
                                {
                                    this.LoadedVbbFile = args.ParsedData.VbbFile;
                                    var (reducedData, _) = this.ReduceData(this.GetVbbData(args.ParsedData.VbbFile, this.TrackEntryPoint).ToList(), out Geodetic reference);
                                    this.CreateLineFromFileData(ofd.FileName, reference, reducedData);

                                    if (this.RequiredLineType == LaneTypeIndicator.Circuit)
                                    {
                                        this.SettingTrackStartPoint = true;

                                        this.TrackEntryPoint = 0;
                                        this.OnPointsChanged(this.Reference, this.CurrentLine, false, null, this.TrackEntryPoint);
                                    }

                                    this.OkButtonText = BaseModulesResources.SaveAndContinue;
                                });
                            break;
                        default:
                            this.IsBusy = false;
                            System.Windows.MessageBox.Show($"File extension {Path.GetExtension(ofd.FileName.ToUpper())} not handled.");

                            this.LineSurveyType = SurveyModeDataEntryType.None;
                            break;
                    }
                }
                catch
                {
                    this.FileDidNotContainAnyValidData();
                }
            }
            else
            {
                // Dismissing the dialog resets the mode and closes the survey through
                // ExecuteCancel.
                this.LineSurveyType = SurveyModeDataEntryType.None;
                this.ExecuteCancel(null);
            }
        }

        /// <summary>
        /// Lazy iterator over the VBB GPS group: the first sample is read only to look up the
        /// channel definitions, then the file is reset and every sample is read from the start.
        /// Only samples at or above SpeedConstants.MinimumSpeedKilometresPerHour are yielded, and
        /// the index counts kept samples, so trackEntryPoint refers to a position among them. For
        /// example, with trackEntryPoint 1 and speeds fast, slow, fast, the third sample gets index
        /// 1 and is flagged.
        /// </summary>
        private IEnumerable<(double Latitude, double Longitude, double Height, bool IsReferencePoint)> GetVbbData(VbbFile vbb, int? trackEntryPoint)
        {
            var index = 0;

            // Resetting first makes each enumeration start at the first sample, whatever earlier
            // reads left behind.
            vbb.Reset();
            var vbbGpsSample = vbb.GetAccessor();

            var vbbSample = vbb.GetNextVbbSample(vbbGpsSample);

            if (vbbSample is not null)
            {
                var speedChannel = GetChannelDefinition(vbbSample.Value.Item2, (ushort)VbbChannelId.GpsSpeedModel);
                var latitudeChannel = GetChannelDefinition(vbbSample.Value.Item2, (ushort)VbbChannelId.Latitude);
                var longitudeChannel = GetChannelDefinition(vbbSample.Value.Item2, (ushort)VbbChannelId.Longitude);
                var antennaToCGChannel = GetChannelDefinition(vbbSample.Value.Item2, (ushort)VbbChannelId.AntennaRangeFromCGImperial);
                GetChannelDefinition(vbbSample.Value.Item2, (ushort)VbbChannelId.GpsHeading);

                vbb.Reset();

                while ((vbbSample = vbb.GetNextVbbSample(vbbGpsSample)) is not null)
                {
                    if (GetChannelValueAsDouble(vbbSample.Value.Item2, speedChannel) >= SpeedConstants.MinimumSpeedKilometresPerHour)
                    {
                        double xLatitude = GetChannelValueAsDouble(vbbSample.Value.Item2, latitudeChannel);
                        double xLongitude = GetChannelValueAsDouble(vbbSample.Value.Item2, longitudeChannel);
                        double xAntennaHeight = GetChannelValueAsDouble(vbbSample.Value.Item2, antennaToCGChannel);

                        // The index is advanced only when trackEntryPoint has a value, because the
                        // && short-circuits.
                        yield return
                            (xLatitude,
                            xLongitude,
                            xAntennaHeight,
                            trackEntryPoint.HasValue && ((index++) == trackEntryPoint.Value));
                    }
                }
            }

            // Reads one channel value from a sample through the file's GPS group.
            double GetChannelValueAsDouble(VbbFile.GroupRecord gpsRecord, VbbFile.ChannelDefinition channel)
            {
                return vbb.GpsGroup.GetChannelValueAsDouble(vbb, gpsRecord, channel);
            }

            // Finds the channel with the given id in the GPS group; First throws when that channel
            // is missing. The record argument is not consulted.
            VbbFile.ChannelDefinition GetChannelDefinition(VbbFile.GroupRecord gpsRecord, ushort channelId)
            {
                return vbb.GpsGroup.Channels.First(c => c.Channel.Id == channelId).Channel;
            }
        }

        /// <summary>
        /// Same filtering and indexing as GetVbbData, applied to VBO samples through their standard
        /// channels.
        /// </summary>
        private IEnumerable<(double Latitude, double Longitude, double Height, bool IsReferencePoint)> GetVboData(IEnumerable<Sample> samples, int? trackEntryPoint)
        {
            var index = 0;
            foreach (var s in samples)
            {
                if (GetChannelValue(s.StandardChannels.Channels, VBoxChannel.Speed) >= SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    var lat = GetChannelValue(s.StandardChannels.Channels, VBoxChannel.Latitude);
                    var lon = GetChannelValue(s.StandardChannels.Channels, VBoxChannel.Longitude);
                    var height = GetChannelValue(s.StandardChannels.Channels, VBoxChannel.Height);

                    yield return (lat, lon, height, (trackEntryPoint.HasValue && index++ == trackEntryPoint));
                }
            }
        }

        /// <summary>
        /// Executes the ok command.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        protected internal override void ExecuteOk(object param)
        {
            // Manual and file lines save at once, since file circuits already entered entry-point
            // selection while loading. A live line is reduced on the first OK, then a lane saves,
            // while a circuit first enters entry-point selection and saves on a later OK.
            if (this.CanExecuteOk(param))
            {
                this.IsBusy = true;

                this.OkButtonText = BaseModulesResources.SaveAndContinue;

                if (this.LineSurveyType != SurveyModeDataEntryType.LivePosition)
                {
                    SaveLine();
                    return;
                }

                if (this.HasLiveDataBeenReduced is false)
                {
                    this.HasLiveDataBeenReduced = true;
                    // Raw minute-based fixes are paired with a flag on the TrackEntryPoint index;
                    // ReduceData thins them and yields the reference of the first fix.
                    var (reducedData, _) = this.ReduceData(this.LiveSurveyData.Select((d, i) => (d.Latitude.Value, d.Longitude.Value, d.Height.Value, this.TrackEntryPoint is not null && i == this.TrackEntryPoint.Value)).ToList(), out Geodetic reference);
                    this.CreateLineFromFileData("", reference, reducedData);
                    this.UpdateCurrentLine(reducedData);

                    // The check uses the raw fix count, so the line is marked downsampled, and the
                    // file name cleared, only when more fixes were recorded than the point limit
                    // allows.
                    if (this.LiveSurveyData.Count > LineSettings.MaximumNumberOfPointsInLine)
                    {
                        this.CurrentFileName = "";
                        this.IsCurrentLineDownsampled = true;
                        this.RaisePropertyChanged(nameof(this.IsCurrentLineDownsampled));
                    }
                }

                switch (this.RequiredLineType)
                {
                    case LaneTypeIndicator.Lane:
                        SaveLine();
                        break;
                    case LaneTypeIndicator.Circuit:
                        if (this.SettingTrackStartPoint is false)
                        {
                            // The first OK on a circuit only enters entry-point selection at point
                            // 0 and clears the busy flag, leaving the window open.
                            this.SettingTrackStartPoint = true;
                            this.IsBusy = false;

                            this.TrackEntryPoint = 0;
                            this.OnPointsChanged(this.Reference, this.CurrentLine, false, null, this.TrackEntryPoint);
                        }
                        else
                        {
                            SaveLine();
                        }

                        break;
                }
            }

            // LineSurveyExtensionMethods.Save gets the reference, the points, the file name, the
            // circuit flag and the entry point. A non-blank file name in its result marks success:
            // the line goes to SetLineData and the window closes through base.ExecuteCancel, which
            // skips this class's confirmation and clearing.
            void SaveLine()
            {
                this.IsBusy = false;

                var line = LineSurveyExtensionMethods.Save((this.Reference, this.CurrentLine.Select(l => l.Value), this.CurrentFileName), this.RequiredLineType == LaneTypeIndicator.Circuit, this.TrackEntryPoint);
                if (string.IsNullOrWhiteSpace(line.Item3) is false)
                {
                    this.SetLineData?.Invoke((line.Item1, line.Item2, this.RequiredLineType, this.TrackEntryPoint is null ? -1 : this.TrackEntryPoint.Value, line.Item3));
                    base.ExecuteCancel(param);
                }
                else
                {
                    // When no file name comes back from a downsampled live line, the full raw line
                    // is restored: the first raw fix becomes the reference and every fix is
                    // converted to NED, and both flags are reset so the next OK reduces again.
                    if (this.IsCurrentLineDownsampled)
                    {
                        var data = this.LiveSurveyData.Select(d => (d.Latitude.Value, d.Longitude.Value, d.Height.Value)).ToList();
                        var geoRef = this.CreateGeodetic(data.First());
                        this.CreateLineFromFileData("", geoRef, data.Select(p => this.CreateGeodetic(p).ToNed(geoRef)).ToList());

                        this.IsCurrentLineDownsampled = false;
                        this.HasLiveDataBeenReduced = false;
                        this.RaisePropertyChanged(nameof(this.IsCurrentLineDownsampled));
                    }
                }
            }
        }

        protected internal override void FileDidNotContainAnyValidData()
        {
            base.FileDidNotContainAnyValidData();
            // Resetting the mode to None also clears the line through the LineSurveyType setter.
            this.LineSurveyType = SurveyModeDataEntryType.None;
        }

        /// <summary>
        /// Indicates whether this instance can add a point to the <see cref="LinesSurvey.CurrentLine"/>.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can add a point; otherwise false.</returns>
        private bool CanAddPoint(object param)
        {
            // IsSatellitesCountOk is supplied by the base class; adding is blocked while a live
            // survey runs.
            return this.IsSatellitesCountOk && this.IsSurveying is false;
        }

        /// <summary>
        /// Indicates whether this instance can clear the points in the <see cref="LinesSurvey.CurrentLine"/>.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can clear the points; otherwise false.</returns>
        private bool CanClearPoints(object param)
        {
            return this.IsSurveying is false && this.CurrentLine.Count > 0;
        }

        /// <summary>
        /// Indicates whether this instance can remove the last added point from the <see cref="LinesSurvey.CurrentLine"/>.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can remove the last point; otherwise false.</returns>
        private bool CanRemovePoint(object param)
        {
            // Only the last point can be removed, and only when it was entered manually, so live,
            // loaded and preexisting points cannot be removed one at a time.
            return this.IsSurveying is false && this.CurrentLine.Count > 0 && this.CurrentLine[this.CurrentLine.Count - 1].CreationType == SurveyModeDataEntryType.EnterManually;
        }

        /// <summary>
        /// Indicates whether this instance can remove all points from the <see cref="LinesSurvey.CurrentLine"/>.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can remove all points; otherwise false.</returns>
        private bool CanRemoveAllPoints(object param)
        {
            return this.IsSurveying is false && this.CurrentLine.Count > 0;
        }

        /// <summary>
        /// Indicates whether this instance can set the <see cref="LinesSurvey.LineSurveyType"/> property.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can can set the type; otherwise false.</returns>
        private bool CanSetLineSurveyMode(object param)
        {
            // Returning to None is always allowed, but another mode can only be chosen from None,
            // so the user must reset before switching routes.
            if (param is SurveyModeDataEntryType type)
            {
                return type == SurveyModeDataEntryType.None || this.LineSurveyType == SurveyModeDataEntryType.None;
            }

            return false;
        }

        /// <summary>
        /// Indicates whether this instance can start or stop the survey.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        /// <returns>true if this instance can start or stop the survey; otherwise false.</returns>
        private bool CanStartStopSurvey(object param)
        {
            // Stopping is always possible; starting needs an acceptable satellite count.
            return this.IsSurveying || this.IsSatellitesCountOk;
        }

        /// <summary>
        /// Determines whether the line is too large and whether the line will need to be downsampled or not.
        /// </summary>
        /// <param name="line">The current line.</param>
        /// <param name="maximumNumberOfSamplesAllowed">The maximum number of samples allowed.</param>
        /// <returns>A value indicating whether the line needs to be downsampled and the current line in local tangent plane form.</returns>
        private (bool IsDownsampled, IEnumerable<LocalTangentPlane> Points) DownsampleRequired(ObservableRangeCollection<(SurveyModeDataEntryType CreationType, LocalTangentPlane Value)> line, int maximumNumberOfSamplesAllowed)
        {
            // Lines at or under the limit are returned unchanged and flagged false; longer ones
            // are passed to HelperFunctions.DownSample with the limit.
            if (line.Count <= maximumNumberOfSamplesAllowed)
            {
                return (false, line.Select(l => l.Value));
            }
            else
            {
                return (true, HelperFunctions.DownSample(line.Select(l => l.Value).ToList(), maximumNumberOfSamplesAllowed));
            }
        }

        private void ExecuteAddPoint(object param)
        {
            // Items 4 to 7 of the base's live data are read as speed, latitude and longitude in
            // minutes, and height; dividing by 60 gives degrees.
            var originalTrackedPoint = (Speed: this.CurrentLiveData.Item4, Latitude: this.CurrentLiveData.Item5, Longitude: this.CurrentLiveData.Item6, Height: this.CurrentLiveData.Item7);
            Geodetic position = Geodetic.FromDegrees(originalTrackedPoint.Latitude / 60, originalTrackedPoint.Longitude / 60, originalTrackedPoint.Height);

            if (CanAddPoint(param))
            {
                // The first point becomes the reference, so it sits at the NED origin and later
                // points are measured from it.
                if (CurrentLine.Count == 0)
                {
                    Reference = Geodetic.FromDegrees(originalTrackedPoint.Latitude / 60, originalTrackedPoint.Longitude / 60, position.Altitude);
                }

                this.CurrentLine.Add((SurveyModeDataEntryType.EnterManually, position.ToNed(this.Reference)));

                // The raw fix is stored next to the NED point so ExecuteOk and SaveLine can
                // rebuild the line from raw data.
                this.LiveSurveyData.Add((originalTrackedPoint.Speed, originalTrackedPoint.Latitude, originalTrackedPoint.Longitude, originalTrackedPoint.Height));

                this.OnPointsChanged(this.Reference, this.CurrentLine, true);

                CommandManager.InvalidateRequerySuggested();
                this.CurrentFileName = "";
            }
        }

        /// <summary>
        /// Clearing resets the reduction flag as well, so the next live OK reduces the new data.
        /// </summary>
        private void ExecuteClearPoints(object param)
        {
            if (this.CanClearPoints(param))
            {
                this.CurrentLine.Clear();
                LiveSurveyData.Clear();
                this.HasLiveDataBeenReduced = false;

                this.OnPointsChanged(this.Reference, this.CurrentLine);
                
                CommandManager.InvalidateRequerySuggested();
                this.CurrentFileName = "";
            }
        }

        private void ExecuteRemovePoint(object param)
        {
            if (this.CanRemovePoint(param))
            {
                this.CurrentLine.RemoveAt(CurrentLine.Count - 1);
                this.LiveSurveyData.RemoveAt(this.LiveSurveyData.Count - 1);

                // The last position is shown only when points remain.
                this.OnPointsChanged(this.Reference, this.CurrentLine, this.CurrentLine.Count > 0);
                CommandManager.InvalidateRequerySuggested();
                this.CurrentFileName = "";
            }
        }

        private void ExecuteRemoveAllPoints(object param)
        {
            if (this.CanRemoveAllPoints(param))
            {
                this.CurrentLine.Clear();
                LiveSurveyData.Clear();
                this.HasLiveDataBeenReduced = false;

                this.OnPointsChanged(this.Reference, this.CurrentLine);
                
                CommandManager.InvalidateRequerySuggested();
                this.CurrentFileName = "";
            }
        }

        private void ExecuteSetLineSurveyMode(object param)
        {
            if (param is SurveyModeDataEntryType type)
            {
                if (this.CanSetLineSurveyMode(param))
                {
                    // Live mode first sends a callback message under "IsImuIntegrationEnabled";
                    // OnImuIntegrationStatusChecked sets the mode once the receiver answers. Other
                    // modes are set directly.
                    if (type == SurveyModeDataEntryType.LivePosition)
                    {
                        Messenger.Default.Send<Action<System.Windows.Forms.DialogResult>>(this.OnImuIntegrationStatusChecked, "IsImuIntegrationEnabled");
                    }
                    else
                    {
                        this.LineSurveyType = (SurveyModeDataEntryType)param;
                    }
                }
            }
        }

        private void OnImuIntegrationStatusChecked(System.Windows.Forms.DialogResult result)
        {
            // Every answer except Abort switches to live mode.
            if (result != System.Windows.Forms.DialogResult.Abort)
            {
                this.LineSurveyType = SurveyModeDataEntryType.LivePosition;
            }
        }

        private void ExecuteStartStopSurvey(object param)
        {
            this.IsSurveying = !this.IsSurveying;

            if (this.IsSurveying is true)
            {
                // An empty line waits for a valid fix to fix the reference; otherwise new fixes
                // extend the existing line from its current reference.
                this.SurveyState = this.CurrentLine.Count == 0 ? LiveSurveyState.WaitingForReference : LiveSurveyState.Surveying;
            }
            else
            {
                this.SurveyState = LiveSurveyState.None;
                // Stopping forces a redraw with the last position, since during the survey the
                // display is refreshed only on every twentieth point.
                this.OnPointsChanged(this.Reference, this.CurrentLine, true);
            }
        }

        /// <summary>
        /// rawData must hold at least one point, as element 0 is read first. The reference comes
        /// from the first raw point before any filtering. Points closer than 750 mm are dropped,
        /// the rest are converted to NED and thinned at a 1 mm tolerance, and the tolerance is
        /// raised by 1 mm per pass until the count fits LineSettings.MaximumNumberOfPointsInLine.
        /// The returned index is the first flagged point in the result, or null.
        /// </summary>
        private (List<LocalTangentPlane> Points, int? TrackEntryPoint) ReduceData(List<(double Latitude, double Longitude, double Height, bool IsReferencePoint)> rawData, out Geodetic reference, bool returnAllPoints = false)
        {
            reference = this.CreateGeodetic((rawData[0].Latitude, rawData[0].Longitude, rawData[0].Height));
            rawData = RemoveDuplicatedPoints();

            return ReduceToMaximumNumberOfPoints(reference);

            (List<LocalTangentPlane> Points, int? TrackEntryPoint) ReduceToMaximumNumberOfPoints(Geodetic geoRef)
            {
                var tolerance = 0.001d; // 1 mm

                var flatPoints = rawData.Select(d => (this.CreateGeodetic((d.Latitude, d.Longitude, d.Height)).ToNed(geoRef), d.IsReferencePoint)).ToList();

                List<(LocalTangentPlane NedPoint, bool IsReferencePoint)> originalSamples = Reduce(flatPoints, tolerance);
                // Each pass thins the previous result, not the original, so a line still over the
                // limit at 1 mm is thinned again at 2 mm, then 3 mm, and so on.
                while (originalSamples.Count > LineSettings.MaximumNumberOfPointsInLine)
                {
                    tolerance += 0.001d;
                    originalSamples = Reduce(originalSamples, tolerance);
                }

                int? trackEntryPoint = null;
                for (var i = 0; i < originalSamples.Count; i++)
                {
                    if (originalSamples[i].IsReferencePoint)
                    {
                        trackEntryPoint = i;
                        break;
                    }
                }

                return (originalSamples.Select(lp => lp.NedPoint).ToList(), trackEntryPoint);
            }

            // Keeps the first point, then for each point i measures the distance of intermediate
            // points from the chord between the current start point and point i. When any checked
            // point is further than the tolerance, point i-1 is kept and becomes the new start.
            // The last point is always appended, so a one-point input returns that point twice.
            List<(LocalTangentPlane NedPoint, bool IsReferencePoint)> Reduce(List<(LocalTangentPlane NedPoint, bool IsReferencePoint)> points, double tolerance)
            {
                var originalSampleList = new List<(LocalTangentPlane NedPoint, bool IsReferencePoint)>();

                var startXYZ = points[0].NedPoint;

                originalSampleList.Add(points[0]);

                var startPoint = 0;

                for (var i = 2; i < points.Count; i++)
                {
                    var currentPoint = points[i].NedPoint;

                    var currEast = currentPoint.East - startXYZ.East;
                    var currNorth = currentPoint.North - startXYZ.North;

                    // Only every tenth intermediate point is checked, counting back from i-1; once
                    // i-1 is kept, startPoint equals i-1 and the loop ends.
                    for (var j = i - 1; j > startPoint; j -= 10)
                    {
                        var sampleEast = points[j].NedPoint.East - startXYZ.East;
                        var sampleNorth = points[j].NedPoint.North - startXYZ.North;

                        // Cross product between the line and the point of interest
                        var cross = currEast * sampleNorth - currNorth * sampleEast;
                        // The square root of a square is the absolute cross product, which divided
                        // by the chord length gives the perpendicular distance; with a chord of
                        // length 0 the division yields NaN, which is not kept, or infinity, which
                        // is.
                        var sine = Math.Sqrt(cross * cross);

                        // Pythag
                        var d = Math.Sqrt(currEast * currEast + currNorth * currNorth);

                        // Sine = Opposite / Hypotenuse
                        var lineDistance = sine / d;
                        
                        // A flagged entry point is always kept, so the entry point index survives
                        // every pass.
                        if (returnAllPoints is true || points[i - 1].IsReferencePoint is true || lineDistance > tolerance)
                        {
                            originalSampleList.Add(points[i - 1]);

                            startPoint = i - 1;
                            startXYZ = points[startPoint].NedPoint;
                        }
                    }
                }

                // Add the last sample in the log as it is the end of the straight section between bends.
                originalSampleList.Add(points.Last());

                return originalSampleList;
            }

            // The first point is kept; each later point is kept when flagged or at least 750 mm
            // from the last kept point. The final raw point is appended unless the loop kept it.
            // For example, points at 0, 0.3, 0.8 and 1.0 m along a line keep 0 and 0.8, then 1.0
            // is appended as the last point.
            List<(double Latitude, double Longitude, double Height, bool IsReferencePoint)> RemoveDuplicatedPoints()
            {
                var originalData = new List<(double Latitude, double Longitude, double Height, bool IsReferencePoint)>();

                originalData.Add(rawData[0]);

                var g = this.CreateGeodetic((originalData.Last().Latitude, originalData.Last().Longitude, originalData.Last().Height));

                var isLastPointInDataSet = false;

                for (var i = 1; i < rawData.Count; i++)
                {
                    var d = this.CreateGeodetic((rawData[i].Latitude, rawData[i].Longitude, rawData[i].Height));

                    if (rawData[i].IsReferencePoint || d.SurfaceDistance(g) >= 0.750d)
                    {
                        originalData.Add(rawData[i]); // At least 750mm spacing
                        g = d;
                        
                        if (i == rawData.Count - 1)
                        {
                            isLastPointInDataSet = true;
                        }
                    }
                }
                
                if (isLastPointInDataSet is false)
                {
                    originalData.Add(rawData.Last());
                }

                return originalData;
            }
        }

        /// <summary>
        /// Latitude and longitude arrive in minutes; for example 3120 minutes becomes 52 degrees.
        /// Height passes through unchanged.
        /// </summary>
        private Geodetic CreateGeodetic((double Latitude, double Longitude, double Height) value)
        {
            return Geodetic.FromDegrees(value.Latitude / 60, value.Longitude / 60, value.Height);
        }

        /// <summary>
        /// A copy of the point list is sent, so receivers get a snapshot that later edits do not
        /// change; the CurrentLine notice goes through the application dispatcher, and Invoke waits
        /// until it has run.
        /// </summary>
        private void OnPointsChanged(Geodetic reference, IList<(SurveyModeDataEntryType CreationType, LocalTangentPlane Value)> points, bool showLastPosition = false, Point? expectedStartPointPixels = null, int? expectedStartPointIndex = null)
        {
            Messenger.Default.Send((reference, new List<(SurveyModeDataEntryType CreationType, LocalTangentPlane Value)>(points), showLastPosition, expectedStartPointPixels, expectedStartPointIndex));
            System.Windows.Application.Current.Dispatcher.Invoke(() => this.RaisePropertyChanged(nameof(this.CurrentLine)));
        }

        /// <summary>
        /// A fix is usable only with at least four satellites and a speed at or above
        /// SpeedConstants.MinimumSpeedKilometresPerHour.
        /// </summary>
        private bool IsLiveDataValidForLineSurvey(byte satellites, double speed)
        {
            return satellites >= 4 && speed >= SpeedConstants.MinimumSpeedKilometresPerHour;
        }

        private void OnEntryPointSet((Messages Message, int Value) obj)
        {
            if (obj.Message == Messages.SetTrackEntryPoint)
            {
                // The index picked for the circuit entry point is stored so CanExecuteOk and
                // SaveLine can use it.
                this.TrackEntryPoint = obj.Value;
            }
        }

        private void OnStartPointChanged(Point expectedStartPoint)
        {
            // Redraws the line with the start point's pixel position.
            this.OnPointsChanged(this.Reference, this.CurrentLine, false, expectedStartPoint);
        }

        private void OnLiveSurveyDataUpdated((byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude) data)
        {
            switch (this.SurveyState)
            {
                case LiveSurveyState.WaitingForReference:
                    // Reference selection uses the SpeedIxsFix field, not Speed, as the speed
                    // check.
                    if (this.IsLiveDataValidForLineSurvey(data.Satellites, data.SpeedIxsFix))
                    {
                        this.Reference = Geodetic.FromDegrees(data.Latitude / 60, data.Longitude / 60, data.Altitude);

                        this.SurveyState = LiveSurveyState.Surveying;
                    }
                    break;
                case LiveSurveyState.Surveying:
                    if (this.IsLiveDataValidForLineSurvey(data.Satellites, data.SpeedIxsFix))
                    {
                        this.CurrentLine.Add((
                            SurveyModeDataEntryType.LivePosition,
                            Geodetic.FromDegrees(data.Latitude / 60, data.Longitude / 60, data.Altitude).ToNed(this.Reference)));

                        this.LiveSurveyData.Add((
                            data.SpeedIxsFix,
                            data.Latitude,
                            data.Longitude,
                            data.Altitude));

                        // Redrawing every twentieth point, at counts 20, 40 and so on, limits the
                        // messages sent during a survey.
                        if (this.CurrentLine.Count % 20 == 0)
                        {
                            this.OnPointsChanged(this.Reference, this.CurrentLine, true);
                        }
                    }
                    break;
            }
        }

        private void OnVbcFileLoaded(VBC.LoadCompleteEventArgs args)
        {
            // The file must exist and hold at least one lane; otherwise it is reported as having
            // no valid data.
            if (File.Exists(args.TheFile?.FullName) is true &&
                args.Lanes is not null &&
                args.Lanes.Length > 0)
            {
                // Only the first single-lane or single-track structure in the file is used.
                var line = args.Lanes.FirstOrDefault(line => line.StructureID == VBC.VbcStructureType.SingleLane || line.StructureID == VBC.VbcStructureType.SingleTrack);
                if (line is not null)
                {
                    // Resetting to false first means that setting true below always counts as a
                    // change, so the setter sends the message and updates the button text again.
                    this.SettingTrackStartPoint = false;

                    if (this.RequiredLineType == LaneTypeIndicator.Circuit)
                    {
                        // A stored start point is reused only when the file line is itself a
                        // circuit with an index of zero or more; otherwise selection starts at
                        // point 0.
                        if (line.LaneType == LaneTypeIndicator.Circuit && line.ExpectedStartPoint >= 0)
                        {
                            this.TrackEntryPoint = line.ExpectedStartPoint;
                        }
                        else
                        {
                            this.TrackEntryPoint = 0;
                        }

                        this.SettingTrackStartPoint = true;
                    }
                    else
                    {
                        this.TrackEntryPoint = null;
                    }

                    // File points are converted to this module's LocalTangentPlane type and the
                    // file reference is cast to Geodetic.
                    this.CreateLineFromFileData(args.TheFile.FullName, (Geodetic)line.Reference, line.Data.Select<Melmevo.DataSource.LocalTangentPlane, LocalTangentPlane>(p => p.ToNewLocalTangentPlane()).ToList());

                    // Lanes have no entry point, so only circuits are redrawn with the index
                    // marked.
                    if (this.TrackEntryPoint is not null)
                    {
                        this.OnPointsChanged(this.Reference, this.CurrentLine, false, null, this.TrackEntryPoint.Value);
                    }

                    this.OkButtonText = BaseModulesResources.OK;
                }
                else
                {
                    this.FileDidNotContainAnyValidData();
                }
            }
            else
            {
                this.FileDidNotContainAnyValidData();
            }
        }

        private void CreateLineFromFileData(string fileName, Geodetic reference, IEnumerable<LocalTangentPlane> points)
        {
            // The reference is copied into a new Geodetic before the points are replaced.
            this.Reference = new Geodetic(reference.Latitude, reference.Longitude, reference.Altitude);

            this.CurrentFileName = fileName;
            this.UpdateCurrentLine(points);

            this.IsBusy = false;
        }

        /// <summary>
        /// Every point is copied and tagged LoadFromFile, which also applies to reduced live data,
        /// so those points cannot be removed one at a time afterwards.
        /// </summary>
        private void UpdateCurrentLine(IEnumerable<LocalTangentPlane> points, bool showLastPoint = false)
        {
            this.CurrentLine.Clear();
            this.CurrentLine.AddRange(points.Select(p => (SurveyModeDataEntryType.LoadFromFile, new LocalTangentPlane(p.North, p.East, p.Down))));

            this.OnPointsChanged(this.Reference, this.CurrentLine, showLastPoint);
            CommandManager.InvalidateRequerySuggested();
        }

        protected override void DisposeOfThis()
        {
            // The disposed flag comes from the base class; the three Messenger registrations made
            // in the constructor are removed before the base disposes.
            if (this.disposed is false)
            {
                this.IsBusy = true;

                Messenger.Default.Unregister<(byte Satellites, double Speed, SolutionType Solution, double SpeedIxsFix, double Latitude, double Longitude, double Altitude)>(this, this.OnLiveSurveyDataUpdated);
                Messenger.Default.Unregister<Point>(this, typeof(LinesSurvey), this.OnStartPointChanged);
                Messenger.Default.Unregister<(Messages Message, int Value)>(this, "AdasLines", this.OnEntryPointSet);

                base.DisposeOfThis();
            }
        }

        /// <summary>
        /// Returns the value of the first channel whose standard channel matches the one requested.
        /// </summary>
        internal static double GetChannelValue(List<Channel> channels, VBoxChannel channel)
        {
            return channels.FirstOrDefault(c => c.StandardChannel == channel).Value;
        }
    }
}
