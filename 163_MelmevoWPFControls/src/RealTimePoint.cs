using Geodetic = Melmevo.Geodetics.Geodetic; using Ecef = Melmevo.Geodetics.Ecef; using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
using System.Windows.Media;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Snapshot of one vehicle position for the live map. Only MapCoordinate can change after
    /// construction.
    /// </summary>
    public partial class RealTimePoint
    {
        #region Fields

        private string id;
        private string caption;
        private Geodetic latlong;
        private AngleDegrees heading;
        private Color color;
        private Ecef ecef;
        private int thickness;
        private double timeInSeconds;
        private double speedInKmh;
        private double? yawRateInDegreePerSec;
        private double? trackForSeconds;
        private double? predictForSeconds;
        private Color? predictColor;
        private int? predictLineThickness;
        private double logRate;
        private bool showPredictiveArrow;
        private CursorDimension dimesion;
        private System.Windows.Point? labelOffset;

        #endregion

        #region Constructor

        /// <summary>
        /// Optional values left as null mean the value was not given. PredictColour and
        /// PredictLineThickness supply fallbacks for theirs.
        /// </summary>
        public RealTimePoint(string id, string caption, double logRate, double timeInSeconds, double speedInKmh, Geodetic latlong, 
            AngleDegrees heading, Color color, int thickness, 
            double? trackForSeconds = null, double? predictForSeconds = null, 
            double? yawRateInDegreePerSec = null, Color? predictColor = null, int? predictLineThickness= null, bool showPredictiveArrow = false, CursorDimension dimesion = null, System.Windows.Point? labelOffset = null)
        {
            this.id = id;
            this.logRate = logRate;
            this.timeInSeconds = timeInSeconds;
            this.speedInKmh = speedInKmh;
            this.caption = caption;
            this.latlong = latlong;
            this.heading = heading;
            this.color = color;
            // ECEF is computed once, against EGM96. Because latlong never changes afterwards,
            // LatLong and EcefCoOrd always describe the same position.
            this.ecef = latlong.ToEcefEGM96();
            this.thickness = thickness;
            this.trackForSeconds = trackForSeconds;
            this.predictForSeconds = predictForSeconds;
            this.yawRateInDegreePerSec = yawRateInDegreePerSec;
            this.predictColor = predictColor;
            this.predictLineThickness = predictLineThickness;
            this.showPredictiveArrow = showPredictiveArrow;
            this.dimesion = dimesion;
            this.labelOffset = labelOffset;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the cursor dimension.
        /// </summary>
        public CursorDimension Dimesion
        {
            // This is null unless a dimension was passed to the constructor.
            get { return dimesion; }
        }

        /// <summary>
        /// Gets the ShowPredictiveArrow.
        /// </summary>
        public bool ShowPredictiveArrow
        {
            get { return showPredictiveArrow; }
        }

        /// <summary>
        /// Gets the point caption
        /// </summary>
        public string Caption
        {
            get { return caption; }
        }

        /// <summary>
        /// Gets the label offset
        /// </summary>
        public System.Windows.Point? LabelOffset
        {
            // Null means no offset was given.
            get { return labelOffset; }
        }


        /// <summary>
        /// Gets the log rate in Hz.
        /// </summary>
        public double LogRate
        {
            // Samples per second, e.g. 20 Hz means samples 0.05 s apart.
            get { return logRate; }
        }

        /// <summary>
        /// Gets the latitude and longitude coordinates.
        /// </summary>
        public Geodetic LatLong
        {
            get { return latlong; }
        }

        /// <summary>
        /// Gets the Ecef Coordinate.
        /// </summary>
        internal Ecef EcefCoOrd
        {
            get { return ecef; }
        }
        /// <summary>
        /// Gets the vehicle heading in degrees.
        /// </summary>
        public AngleDegrees Heading
        {
            get { return heading; }
        }

        /// <summary>
        /// Gets the point color.
        /// </summary>
        public Color Color
        {
            get { return color; }
        }

        /// <summary>
        /// Gets the track path thickness.
        /// </summary>
        public int Thickness
        {
            get { return thickness; }
        }

        /// <summary>
        /// Gets the time in seconds.
        /// </summary>
        public double TimeInSeconds
        {
            get { return timeInSeconds; }
        }

        /// <summary>
        /// Gets the track for seconds.
        /// </summary>
        public double? TrackForSeconds
        {
            // Null means no track length was given.
            get { return trackForSeconds; }
        }

        /// <summary>
        /// Gets the PredictForSeconds.
        /// </summary>
        public double? PredictForSeconds
        {
            // Null means no prediction length was given.
            get { return predictForSeconds; }
        }

        /// <summary>
        /// Gets the yaw rate in degrees per second.
        /// </summary>
        public double? YawRateInDegreePerSec
        {
            // Null means no yaw rate was supplied.
            get { return yawRateInDegreePerSec; }
        }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        public double Speed
        {
            // The value is in km/h, exactly as passed in, e.g. 36 km/h is 10 m/s.
            get { return speedInKmh; }
        }

        /// <summary>
        /// Gets the Prediction predict color
        /// </summary>
        public Color PredictColour
        {
            get { 
                
                // Falls back to black when no prediction colour was given.
                return this.predictColor.HasValue ? this.predictColor.Value : Colors.Black; 
            }
        }

        /// <summary>
        /// Gets the prediction line thickness
        /// </summary>
        public int PredictLineThickness
        {
            get {

                // Falls back to the track thickness, e.g. thickness 3 with no prediction thickness
                // gives 3.
                return this.predictLineThickness.HasValue ? this.predictLineThickness.Value : thickness;
            }
        }

        /// <summary>
        /// Gets or sets the map coordinate as a local tangent plane
        /// </summary>
        internal Melmevo.Geodetics.LocalTangentPlane MapCoordinate { get; set; }
        #endregion
    }
}
