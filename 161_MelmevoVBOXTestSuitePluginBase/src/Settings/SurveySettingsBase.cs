/*
 * Holds the shared state of lane survey settings: the lanes, their drawn polylines, capture
 * status, the RTK indicator, the instructions text and the command slots. Each setter returns
 * early when the value is unchanged and otherwise raises a change notification. Getters fall back
 * to defaults from Resources when their backing field is unset. Derived classes build their lanes
 * with CreateLanes. After deserialization, lane titles are reset from lane ids and bindings are
 * told to re-read the lanes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Libraries.Adas;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    [DataContract]
    public abstract partial class SurveySettingsBase : SettingsBase
    {
        /// <summary>
        /// Only lanes is a data member here. The other fields come back from deserialization at
        /// their default values.
        /// </summary>
        [DataMember]
        protected List<Lane> lanes;
        /// <summary>
        /// Created empty on first read through LanePolylines.
        /// </summary>
        protected List<DrawingBoardPolyline> lanePolylines;
        /// <summary>
        /// Held per instance, so each survey settings object reports its own capture state.
        /// </summary>
        private bool acquiringSamples;
        private string surveyName;
        private Brush rtkStatusColour;
        private string rtkStatusName;
        private string surveyInstructions;
        private bool surveySaved;
        private bool cancelSurvey;
        private string startStopCaptureCaption;

        #region Properties

        public abstract List<Lane> Lanes { get; set; }

        [NoSnapShot]
        public string SurveyName
        {
            get { return surveyName; }
            set
            {
                if (string.Equals(value, surveyName)) return;
                surveyName = value;
                OnPropertyChanged("SurveyName", false);
            }
        }

        [NoSnapShot]
        public bool AcquiringSamples
        {
            get { return acquiringSamples; }
            set
            {
                if (value == acquiringSamples) return;
                acquiringSamples = value;
                OnPropertyChanged("AcquiringSamples", false);
                // Bindings re-read the caption, but its getter picks Start or Stop only while the
                // cached text is null or empty. Once the text is stored, it is returned unchanged.
                OnPropertyChanged("StartStopCaptureCaption", false);
            }
        }

        [NoSnapShot]
        public string StartStopCaptureCaption
        {
            get
            {
                if (string.IsNullOrEmpty(startStopCaptureCaption))
                    startStopCaptureCaption = AcquiringSamples ? Resources.StopSurvey : Resources.StartSurvey;
                return startStopCaptureCaption;
            }
            set
            {
                if (string.Equals(value, startStopCaptureCaption)) return;
                startStopCaptureCaption = value;
                OnPropertyChanged("StartStopCaptureCaption", false);
            }
        }

        [NoSnapShot]
        public string SurveyInstructions
        {
            get
            {
                // A null or empty value shows the first instruction text.
                if (!string.IsNullOrEmpty(surveyInstructions)) return surveyInstructions;
                return Resources.SurveyInstructions_1;
            }
            set
            {
                // The comparison ignores case, so a value that differs only in case is not stored
                // and raises nothing.
                if (string.Equals(value, surveyInstructions, System.StringComparison.InvariantCultureIgnoreCase)) return;
                surveyInstructions = value;
                OnPropertyChanged("SurveyInstructions", false);
            }
        }

        [NoSnapShot]
        public Brush RtkStatusColour
        {
            // An unset colour shows as gray.
            get { return rtkStatusColour ?? Brushes.Gray; }
            set
            {
                if (value == rtkStatusColour) return;
                rtkStatusColour = value;
                OnPropertyChanged("RtkStatusColour", false);
            }
        }

        [NoSnapShot]
        public string RtkStatusName
        {
            // Only null falls back to the unknown text; an empty name is shown as it is.
            get { return rtkStatusName ?? Resources.RtkStatusUnknown; }
            set
            {
                if (string.Equals(value, rtkStatusName)) return;
                rtkStatusName = value;
                OnPropertyChanged("RtkStatusName", false);
            }
        }

        public bool SurveyMode { get; set; }

        public MelmevoCommand AddPointCommand { get; set; }

        public MelmevoCommand StartCaptureCommand { get; set; }

        public MelmevoCommand SaveSurveyCommand { get; set; }

        public MelmevoCommand CancelSurveyCommand { get; set; }


        public List<DrawingBoardPolyline> LanePolylines
        {
            // Creating the list lazily raises no notification.
            get { return lanePolylines ?? (lanePolylines = new List<DrawingBoardPolyline>()); }
            set
            {
                if (value == lanePolylines) return;
                lanePolylines = value;
                OnPropertyChanged("LanePolylines", false);
            }
        }

        public bool SurveySaved
        {
            get { return surveySaved; }
            set
            {
                if (value == surveySaved) return;
                surveySaved = value;
                // Clearing the instructions brings back the default instruction text. This is done
                // before SurveySaved is announced.
                SurveyInstructions = string.Empty;
                OnPropertyChanged("SurveySaved", false);
            }
        }

        public bool CancelSurvey
        {
            get { return cancelSurvey; }
            set
            {
                if (value == cancelSurvey) return;
                cancelSurvey = value;
                SurveyInstructions = string.Empty;
                OnPropertyChanged("CancelSurvey", false);
            }
        }

        #endregion Properties

        #region Methods

        internal protected override void GateMarked(string gateKey)
        {
            base.GateMarked(gateKey);
            // Raising "Gates" after the base handling makes gate bindings refresh.
            OnPropertyChanged("Gates", false);
        }

        internal protected override void OnGateChanged()
        {
            base.OnGateChanged();
            OnPropertyChanged("Gates", false);
        }

        /// <summary>
        /// Every gate counts as used, whatever its settings.
        /// </summary>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting) { return true; }

        /// <summary>
        /// SetLaneNames runs after the base restore, so titles always match ids after loading.
        /// </summary>
        internal protected override void OnDeserialized(StreamingContext streamingContext)
        {
            base.OnDeserialized(streamingContext);
            SetLaneNames();
            RaisePropertyChanged("Lanes");
            RaisePropertyChanged("LanePolylines");
        }

        protected override void Initialise()
        {
            base.Initialise();
            RaisePropertyChanged("Lanes");
        }

        protected List<Lane> CreateLanes(string laneIdFormat, params RLColor[] colours)
        {
            // This overload leaves filename persistence as it is by passing false.
            return CreateLanes(laneIdFormat, false, colours);
        }

        protected List<Lane> CreateLanes(string laneIdFormat, bool doNotPersistFilename, params RLColor[] colours)
        {
            var lanesReturn = new List<Lane>();
            // Pairs each colour with its position. Ids are 1-based: "Lane {0}" with three colours
            // gives "Lane 1", "Lane 2" and "Lane 3". No colours gives an empty list.
            foreach (var colourIndex in colours.Select((c, i) => new {Colour = c, Index = i}))
            {
                var colour = colourIndex.Colour;
                var index = colourIndex.Index;
                // Id and Title get the same formatted string.
                lanesReturn.Add(new Lane(string.Format(laneIdFormat, index + 1), doNotPersistFilename)
                {
                    Type = LaneType.Lane,
                    Colour = System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B),
                    Title = string.Format(laneIdFormat, index + 1)
                });
            }
            return lanesReturn;
        }

        private void SetLaneNames()
        {
            // Reads go through the abstract Lanes property, so the derived class decides which
            // list is renamed. A null or empty list is left alone.
            if (Lanes == null || !Lanes.Any())
                return;

            // A lane with a null Id gets an empty title.
            Lanes.ForEach(x => x.Title = x.Id ?? "");
        }

        #endregion Methods
    }
}
