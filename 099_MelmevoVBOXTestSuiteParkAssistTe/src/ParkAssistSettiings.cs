/*
 * Holds the settings for a park assist test: start and end conditions (each a channel with a
 * threshold or a gate), which distance measurements to report, the lane layout, and two entrance
 * points taken from that layout. Start and end values are stored in base units and converted to
 * user units on the way in and out, and they feed both the bound properties and the heading text.
 * Initialise, deserialisation, setting Lanes, the refresh command and entrance-point colour
 * changes all call RefreshEntrancePoints, which places the entrance points and rebuilds the
 * drawing list. Channel and gate changes rebuild the start and end drop-down lists through
 * RefreshDatasource.
 */
namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Input;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Geodetic = Melmevo.Geodetics.Geodetic;
    using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
    using Melmevo.Libraries.Adas;
    using Melmevo.Libraries.Adas.Extensions;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.WPF.Controls;
    using Melmevo.Core.Win;

    /// <summary>
    /// Only [DataMember] fields are persisted; the condition lists, drawing list and command are
    /// rebuilt at runtime.
    /// </summary>
    [DataContract]
    public class ParkAssistSettiings : SurveySettingsBase
    {
        /// <summary>
        /// Key of the second gate yielded by GatesToBeCaptured.
        /// </summary>
        private const string GateKey = "ParkAssistGate";
        /// <summary>
        /// IsGateUsedInTestCondition reports the gate with this key as used whatever the start and
        /// end conditions are.
        /// </summary>
        internal const string StartOfApproachGateKey = "StartOfApproach";
        /// <summary>
        /// Name of the built-in end condition; it is recognised by ChannelName, not
        /// StandardChannel, in the heading and in EndOnStationary.
        /// </summary>
        private const string StationaryChannelName = "Stationary";
        /// <summary>
        /// Formatted with a 1-based index in CreateEntrancePoints, giving "e1" and "e2" for the two
        /// default colours.
        /// </summary>
        private const string EntranceIdFormat = "e{0}";
        /// <summary>
        /// Passed to CreateLanes as the lane id pattern; RefreshEntrancePoints later reads the
        /// numeric suffix of entrance ids.
        /// </summary>
        private const string LaneIdFormat = "s{0}";

        #region DataMembers

        [DataMember]
        private List<Lane> lanes;

        [DataMember]
        private ChannelOrGate startOn;

        /// <summary>
        /// Stored in base units; StartOnVal converts it for the start channel on each get and set.
        /// </summary>
        [DataMember]
        internal double startOnVal;

        [DataMember]
        private ChannelOrGate endOn;

        /// <summary>
        /// For the stationary end condition Initialise sets 3, and the heading formats this raw
        /// field without unit conversion.
        /// </summary>
        [DataMember]
        internal double endOnVal;

        /// <summary>
        /// The four measurement flags start true in newly created settings.
        /// </summary>
        [DataMember]
        private bool measureToAllSides = true;

        [DataMember]
        private bool measureToNearestSide = true;

        [DataMember]
        private bool measureToEntrancePoints = true;

        [DataMember]
        private bool measureMinDist = true;

        /// <summary>
        /// Index 0 receives the leftmost lane entrance and every later index the rightmost, as set
        /// in RefreshEntrancePoints.
        /// </summary>
        [DataMember]
        private List<EntrancePoint> entrancePoints;

        #endregion

        private List<IChannelDropDownItem> endConditionChannels;
        private List<IChannelDropDownItem> startConditionChannels;
        /// <summary>
        /// Cached list of drawable points for non-empty entrance points; rebuilt by
        /// RefreshEntrancePoints or lazily by its getter.
        /// </summary>
        private List<DrawingBoardPoint> entrancePointsToDraw;

        private Melmevo.Core.MelmevoCommand refreshCommand { get; set; }

        public Melmevo.Core.MelmevoCommand RefreshCommand
        {
            get
            {
                // Created on first access and then reused.
                if (this.refreshCommand == null)
                {
                    this.refreshCommand = new Melmevo.Core.Win.MelmevoCommand(this.RefreshCommandExecute, this.RefreshCommandCanExecute);
                }

                return this.refreshCommand;
            }
        }

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Stays empty when no branch matches, for example when the start channel has a
                // standard channel other than None, Speed or the fixed value tested below.
                string firstPart = string.Empty;
                // Returns null when either condition is unset.
                if (this.startOn != null && this.endOn != null)
                {
                    if (this.startOn.Gate != null && !this.startOn.Gate.IsEmpty)
                    {
                        firstPart = string.Format(Properties.Resources.ParkAssistTestStartTitle1, this.startOn.Gate.Caption);
                    }
                    else if (this.startOn.Channel.StandardChannel == VBoxChannel.None)
                    {
                        firstPart = string.Format(Properties.Resources.ParkAssistTestStartTitle2, this.startOn.Channel.CaptionWithoutUnits, CommonFunctions.Instance.GetFormattedValueWithUnits(this.startOnVal, this.startOn.Channel));
                    }
                    else if ((long)this.startOn.Channel.StandardChannel == 288230376151711744)
                    {
                        firstPart = Properties.Resources.ParkAssistTestStartTitle3;
                    }
                    else if (this.startOn.Channel.StandardChannel == VBoxChannel.Speed)
                    {
                        firstPart = string.Format(Properties.Resources.ParkAssistTestStartTitle4, this.startOn.Channel.CaptionWithoutUnits, CommonFunctions.Instance.GetFormattedValueWithUnits(this.startOnVal, this.startOn.Channel));
                    }
                    
                    string secondPart = string.Empty;
                    if (this.endOn.Gate != null && !this.endOn.Gate.IsEmpty)
                    {
                        secondPart = string.Format(Properties.Resources.ParkAssistTestEndTitle1, this.endOn.Gate.Caption);
                    }
                    else if (this.endOn.Channel.StandardChannel == VBoxChannel.None && this.endOn.Channel.ChannelName != StationaryChannelName)
                    {
                        secondPart = string.Format(Properties.Resources.ParkAssistTestEndTitle2, this.endOn.Channel.CaptionWithoutUnits, CommonFunctions.Instance.GetFormattedValueWithUnits(this.endOnVal, this.endOn.Channel));
                    }
                    else if ((long)this.endOn.Channel.StandardChannel == 288230376151711744)
                    {
                        secondPart = Properties.Resources.ParkAssistTestEndTitle3;
                    }
                    else if (this.endOn.Channel.ChannelName == StationaryChannelName)
                    {
                        // Uses endOnVal as stored; with the default of 3 the formatted text gets 3
                        // with no unit conversion.
                        secondPart = string.Format(Properties.Resources.ParkAssistTestEndTitle4, this.endOnVal);
                    }
                    
                    // Both parts are joined by the localised "and" even when one of them stayed
                    // empty.
                    return new HeadingTitle($"{firstPart} {PluginBase.Properties.Resources.And} {secondPart}", new List<HeadingTitle.TitleElemment>());
                }

                return null;
            }
        }

        private void RefreshCommandExecute(object parameter)
        {
            this.RefreshEntrancePoints();
        }

        private bool RefreshCommandCanExecute(object parameter)
        {
            return true;
        }

        [NoSnapShot]
        public List<IChannelDropDownItem> EndConditionChannels => this.endConditionChannels;

        [NoSnapShot]
        public List<IChannelDropDownItem> StartConditionChannels => this.startConditionChannels;

        public Melmevo.VBOXTestSuite.PluginBase.ChannelOrGate StartOn
        {
            get
            {
                return this.startOn;
            }

            set
            {
                // Compares by reference, so assigning a different but equal object still raises
                // every notification below.
                if (!ReferenceEquals(this.startOn, value))
                {
                    this.startOn = value;
                    this.RaisePropertyChanged("StartOn");
                    // Raises the dependent flags as well, so that bound controls re-evaluate which
                    // value fields and labels to show.
                    this.RaisePropertyChanged("StartOnValRequired");
                    this.RaisePropertyChanged("StartConditionIsGreaterThan");
                    this.RaisePropertyChanged("StartConditionIsAt");
                }
            }
        }

        /// <summary>
        /// False for a gate condition (no channel) and for the fixed StandardChannel value that
        /// needs no threshold.
        /// </summary>
        public bool StartOnValRequired => this.startOn?.Channel != null && !((long)this.startOn.Channel.StandardChannel == 288230376151711744);

        /// <summary>
        /// Only the speed channel uses the "greater than" wording.
        /// </summary>
        public bool StartConditionIsGreaterThan => this.startOn?.Channel != null && this.startOn.Channel.StandardChannel == VBoxChannel.Speed;

        /// <summary>
        /// "At" wording applies to every channel that needs a value other than speed.
        /// </summary>
        public bool StartConditionIsAt => this.StartOnValRequired && this.StartConditionIsGreaterThan == false;

        public double StartOnVal
        {
            get { return this.ConvertToUserUnit(this.startOnVal, StartOn?.Channel); }
            set
            {
                // Compares in user units, so setting the value already shown does nothing; the new
                // value is stored after conversion back to base units.
                if (this.StartOnVal != value)
                {
                    this.startOnVal = this.ConvertToBaseUnit(value, StartOn?.Channel);
                    OnPropertyChanged(nameof(StartOnVal));
                }
            }
        }

        public Melmevo.VBOXTestSuite.PluginBase.ChannelOrGate EndOn
        {
            get
            {
                return this.endOn;
            }

            set
            {
                if (!ReferenceEquals(this.endOn, value))
                {
                    this.endOn = value;
                    this.RaisePropertyChanged("EndOn");
                    this.RaisePropertyChanged("EndOnValRequired");
                    this.RaisePropertyChanged("EndOnStationary");
                    this.RaisePropertyChanged("EndOnValueText");
                }
            }
        }

        /// <summary>
        /// Same rule as StartOnValRequired, applied to the end condition.
        /// </summary>
        public bool EndOnValRequired => this.endOn?.Channel != null && !((long)this.endOn.Channel.StandardChannel == 288230376151711744);

        public double EndOnVal
        {
            get { return this.ConvertToUserUnit(this.endOnVal, EndOn?.Channel); }
            set
            {
                if (this.EndOnVal != value)
                {
                    this.endOnVal = ConvertToBaseUnit(value, EndOn?.Channel);
                    OnPropertyChanged(nameof(EndOnVal));
                }
            }
        }

        /// <summary>
        /// Null-safe: a gate end condition or a missing channel gives false.
        /// </summary>
        public bool EndOnStationary => this.endOn?.Channel?.ChannelName == StationaryChannelName;

        /// <summary>
        /// Chooses the "for" label for the stationary duration and the "at value" label for every
        /// other end condition.
        /// </summary>
        public string EndOnValueText => this.EndOnStationary ? Properties.Resources.For : Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.AtValue;

        public bool MeasureToAllSides
        {
            get
            {
                return this.measureToAllSides;
            }

            set
            {
                if (this.measureToAllSides != value)
                {
                    this.measureToAllSides = value;
                    this.RaisePropertyChanged("MeasureToAllSides");
                }
            }
        }

        public bool MeasureToNearestSide
        {
            get
            {
                return this.measureToNearestSide;
            }

            set
            {
                if (this.measureToNearestSide != value)
                {
                    this.measureToNearestSide = value;
                    this.RaisePropertyChanged("MeasureToNearestSide");
                }
            }
        }

        public bool MeasureToEntrancePoints
        {
            get
            {
                return this.measureToEntrancePoints;
            }

            set
            {
                if (this.measureToEntrancePoints != value)
                {
                    this.measureToEntrancePoints = value;
                    this.RaisePropertyChanged("MeasureToEntrancePoints");
                }
            }
        }

        public bool MeasureMinDist
        {
            get
            {
                return this.measureMinDist;
            }

            set
            {
                if (this.measureMinDist != value)
                {
                    this.measureMinDist = value;
                    this.RaisePropertyChanged("MeasureMinDist");
                }
            }
        }

        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // The start-of-approach gate is entry-and-exit only and is kept out of the
                // test-condition combo box; both gates share order index 10.
                yield return new GateInfo(ParkAssistSettiings.StartOfApproachGateKey, Properties.Resources.StartOfApproachGateCaption, isLocked: true, System.Windows.Media.Colors.DarkMagenta, instantComplete: false, GateInfo.GateType.ParkAssist, orderedIndex: 10f, captureTimeSampleRateFallbackKey: null, showInTestConditionsComboBox: false, dependancyChannel: null, triggerHoldOffChannelName: null, entryAndExitOnly: true);
                yield return new GateInfo(ParkAssistSettiings.GateKey, PluginBase.Properties.Resources.RibbonGroup_Gate, isLocked: true, System.Windows.Media.Colors.Green, instantComplete: false, GateInfo.GateType.ParkAssist, orderedIndex: 10f);
            }
        }

        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // A gate counts as used when it is the start gate, the end gate, or the
            // start-of-approach gate.
            return this.StartOn?.Gate?.Key == gateSetting.Key || this.EndOn?.Gate?.Key == gateSetting.Key || gateSetting.Key == StartOfApproachGateKey;
        }

        /// <summary>
        /// Defaults for new settings: start on speed with threshold 0, end on stationary for 3;
        /// values already set are kept.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            if (this.startOn == null)
            {
                this.startOn = new ChannelOrGate(
                    new ChannelInfo(
                        new MelmevoChannel(
                            string.Empty,
                            0,
                            VBoxChannel.Speed)));
                this.startOnVal = 0;
            }

            if (this.endOn == null)
            {
                this.endOn = new ChannelOrGate(
                    new ChannelInfo(
                        new MelmevoChannel(
                            StationaryChannelName,
                            0),
                        new ResourceMapper(typeof(Properties.Resources), StationaryChannelName)));
                this.endOnVal = 3;
            }

            // Runs after the defaults so that entrance points match the current lanes.
            this.RefreshEntrancePoints();
        }

        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            this.RefreshDatasource();
        }

        protected override void OnGateChanged()
        {
            base.OnGateChanged();
            this.RefreshDatasource();
        }

        /// <summary>
        /// Builds new lists on each call, each with a built-in first entry, then the available
        /// trigger channels and gates.
        /// </summary>
        private void RefreshDatasource()
        {
            this.startConditionChannels = new List<IChannelDropDownItem>();
            // The first start option is a speed channel with no name.
            this.startConditionChannels.Add(new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)), null));
            this.startConditionChannels.AddRange(this.AvailableTriggerChannelsAndGates);
            this.RaisePropertyChanged("StartConditionChannels");
            this.endConditionChannels = new List<IChannelDropDownItem>();
            // The first end option is the stationary channel, captioned from the resources.
            this.endConditionChannels.Add(new ChannelOrGate(new ChannelInfo(new MelmevoChannel(StationaryChannelName, 0), new ResourceMapper(typeof(Properties.Resources), StationaryChannelName)), null));
            this.endConditionChannels.AddRange(this.AvailableTriggerChannelsAndGates);
            this.RaisePropertyChanged("EndConditionChannels");
        }

        public override List<Lane> Lanes
        {
            get
            {
                // Created on first read, with all three colours dark grey.
                if (this.lanes == null)
                {
                    this.lanes = this.CreateLanes(LaneIdFormat,
                       System.Windows.Media.Colors.DarkGray,
                       System.Windows.Media.Colors.DarkGray,
                       System.Windows.Media.Colors.DarkGray);
                    OnPropertyChanged(nameof(Lanes));
                }

                return this.lanes;
            }

            set
            {
                // Assigning the same list instance returns early, so editing the list in place
                // does not refresh the entrance points.
                if (value == this.lanes)
                {
                    return;
                }

                this.lanes = value;
                OnPropertyChanged(nameof(Lanes));

                // A new lane set moves the entrance points to its geometry.
                this.RefreshEntrancePoints();
            }
        }

        private void RefreshEntrancePoints()
        {
            // Needs at least three lanes, each with a definition; otherwise every entrance point
            // loses its reference and point, and only non-empty points stay drawable.
            if (Lanes.Any(l => l.Definition == null) || Lanes.Count < 3)
            {
                if (EntrancePoints != null)
                {
                    EntrancePoints.ForEach(e =>
                    {
                        e.Reference = null;
                        e.Point = new LocalTangentPlane();
                    });
                    this.EntrancePointsToDraw = EntrancePoints.Where(p => !p.Empty).Select(p => p.PointToDraw).ToList();
                    OnPropertyChanged(nameof(EntrancePointsToDraw));
                }
            }
            else
            {
                // Each entry holds a geodetic reference, a local tangent plane point and an id.
                List<(Geodetic, LocalTangentPlane, string)> entrances = this.Lanes.GetEntrancePoints();
                // Removes the handlers first so that repeated refreshes do not stack
                // subscriptions.
                foreach (EntrancePoint ep in this.EntrancePoints)
                {
                    ep.PropertyChanged -= this.EntrancePoint_PropertyChanged;
                }

                // Sentinels used when there are no entrances; no id then ends with these numbers,
                // so no point is updated.
                int left = int.MaxValue;
                int right = int.MinValue;

                if (entrances.Any())
                {
                    // Picks the lowest and highest numeric id suffix; ids with no suffix fall back
                    // to the sentinel. Example: ids ending in 1, 2 and 3 give left 1 and right 3.
                    left = entrances.Min(entrance => entrance.Item3.ToInt32Suffix() ?? int.MaxValue);
                    right = entrances.Max(entrance => entrance.Item3.ToInt32Suffix() ?? int.MinValue);
                }

                foreach ((EntrancePoint ep, int index) in this.EntrancePoints.Select((e, i) => (e, i)))
                {
                    // Entrance point 0 takes the leftmost entrance and the rest take the
                    // rightmost; Find returns a default tuple when no id ends with that number.
                    int requiredlaneId = index == 0 ? left : right;
                    (Geodetic, LocalTangentPlane, string) entrance = entrances.Find(c => c.Item3.EndsWith(requiredlaneId.ToString()));
                    // A default tuple means nothing matched, so this point keeps its previous
                    // values and gets no handler.
                    if (entrance.Item1 == default(Geodetic) && entrance.Item2 == default(LocalTangentPlane) && entrance.Item3 == null)
                    {
                        continue;
                    }

                    ep.Reference = entrance.Item1;
                    ep.Point = entrance.Item2;

                    // Subscribed only for points that were placed, so their colour changes trigger
                    // a refresh.
                    ep.PropertyChanged += this.EntrancePoint_PropertyChanged;
                }

                OnPropertyChanged(nameof(EntrancePoints));
                this.EntrancePointsToDraw = this.EntrancePoints.Where(p => !p.Empty).Select(p => p.PointToDraw).ToList();
                OnPropertyChanged(nameof(EntrancePointsToDraw));
            }
        }

        private void EntrancePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only colour changes refresh; the name comparison ignores case.
            if (string.Equals(e.PropertyName, "Colour", StringComparison.InvariantCultureIgnoreCase))
            {
                this.RefreshEntrancePoints();
            }
        }

        public List<EntrancePoint> EntrancePoints
        {
            get
            {
                if (this.entrancePoints == null)
                {
                    // Two black points with ids e1 and e2 are created on first read.
                    this.entrancePoints = this.CreateEntrancePoints(EntranceIdFormat,
                        System.Windows.Media.Colors.Black,
                        System.Windows.Media.Colors.Black);
                    this.RaisePropertyChanged("EntrancePoints");
                    this.RaisePropertyChanged("EntrancePointsToDraw");
                }

                return this.entrancePoints;
            }

            set
            {
                if (value == this.entrancePoints)
                {
                    return;
                }

                this.entrancePoints = value;
                this.RaisePropertyChanged("EntrancePoints");
                this.RaisePropertyChanged("EntrancePointsToDraw");
            }
        }

        [NoSnapShot]
        public List<DrawingBoardPoint> EntrancePointsToDraw
        {
            get
            {
                // When the cache is null it is filled from the non-empty points, or with an empty
                // list when there are none.
                return this.entrancePointsToDraw ?? (this.entrancePointsToDraw = this.EntrancePoints == null || !this.EntrancePoints.Any()
                    ? new List<DrawingBoardPoint>()
                    : this.EntrancePoints.Where(p => !p.Empty).Select(p => p.PointToDraw).ToList());
            }

            set
            {
                if (value == this.entrancePointsToDraw)
                {
                    return;
                }

                this.entrancePointsToDraw = value;
                OnPropertyChanged(nameof(EntrancePointsToDraw));
            }
        }

        /// <summary>
        /// Creates one point per colour, with ids taken from the format and the 1-based index, and
        /// no reference.
        /// </summary>
        protected List<EntrancePoint> CreateEntrancePoints(string entrancePointIdFormat, params System.Windows.Media.Color[] colours)
        {
            var result = new List<EntrancePoint>();
            foreach ((System.Windows.Media.Color c, int i) in colours.Select((c, i) => (c, i)))
            {
                result.Add(new EntrancePoint(string.Format(entrancePointIdFormat, i + 1), c, null, default));
            }

            return result;
        }

        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // Places the entrance points again from the loaded lanes, because the drawing list is
            // not persisted.
            this.RefreshEntrancePoints();
        }

        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // When sessions are loaded or the test runs online, one of the four heading channels
            // must be in the data, or the validation message names all four.
            if ((base.Parent.SessionInfoList.Count > 0 || base.Parent.IsInOnlineMode) 
                && !availableChannelsFromData.Any(c => c.Name == ChannelNames.TrueHeading || c.Name == ChannelNames.TrueHeading2 || c.Name == ChannelNames.HeadingImu2 || c.Name == ChannelNames.RobotHead))
            {
                    return string.Format(
                        Properties.Resources.DualAntennaChannelValidation, 
                        ChannelNames.RobotHead,
                        ChannelNames.TrueHeading,
                        ChannelNames.TrueHeading2,
                        ChannelNames.HeadingImu2);
            }

            // With a heading channel present, or with no data yet, validation passes to the base
            // class.
            return base.ValidateData(availableChannelsFromData);
        }
    }
}
