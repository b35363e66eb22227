using System;
using System.Windows.Input;
using Melmevo.Core.Win;
using Melmevo.Geodetics;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Surveys the heading of a test track (the remote VBOX heading reference): the start of the
    /// track is set at the unit's position, the unit is driven along the track, and OK gives the
    /// heading (degrees from north) from the start to the unit's position.
    /// </summary>
    public class TestTrackHeadingSurvey : SurveyBase
    {
        /// <summary>The shortest distance (m) from the start over which a heading is taken.</summary>
        public const double MinimumDistance = 10;

        private readonly Action<float> surveyComplete;
        private Geodetic? startPoint;

        public TestTrackHeadingSurvey(string title, Action<float> surveyComplete, Action cancelSurveyMode, ComPort port, IVBoxApi api, bool isImuInUse)
            : base(title, cancelSurveyMode, port, api, isImuInUse)
        {
            this.surveyComplete = surveyComplete;
            IsSaveSupported = false;
            SetStartPoint = new MelmevoCommand(ExecuteSetStartPoint, _ => IsSatellitesCountOk);
            StartCommsRunning();
        }

        public ICommand SetStartPoint { get; }

        public Geodetic? StartPoint
        {
            get => startPoint;
            private set
            {
                startPoint = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The heading (degrees, 0 to 360) from the start to the unit's position; null before the start is set or while too near it.</summary>
        public double? Heading
        {
            get
            {
                if (!StartPoint.HasValue)
                {
                    return null;
                }

                double bearing = 0;
                double distance = StartPoint.Value.SurfaceDistance(CurrentPosition, ref bearing);
                if (distance < MinimumDistance)
                {
                    return null;
                }

                double degrees = bearing * 180.0 / Math.PI;
                return degrees < 0 ? degrees + 360 : degrees;
            }
        }

        protected internal override bool CanExecuteOk(object param) => Heading.HasValue;

        protected internal override void ExecuteOk(object param)
        {
            double? heading = Heading;
            if (heading.HasValue)
            {
                surveyComplete?.Invoke((float)heading.Value);
            }
        }

        private void ExecuteSetStartPoint(object param)
        {
            StartPoint = CurrentPosition;
        }
    }
}
