using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.TestConditions;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A gate that the user captured for a test: a line across the track between two points
    /// (latitude and longitude in minutes, with their heights once known), saved with the
    /// plug-in's settings under the key of its GateInfo. Its split condition is met when a run
    /// crosses the line; the crossing times are kept per session.
    /// </summary>
    [DataContract]
    public partial class GateSettings : INotifyPropertyChanged
    {
        private const double DegreeToRadians = Math.PI / 180.0;

        [DataMember]
        private string key;
        [DataMember]
        private string caption;
        [DataMember]
        private double? latitudeMinutes1;
        [DataMember]
        private double? longitudeMinutes1;
        [DataMember]
        private double? latitudeMinutes2;
        [DataMember]
        private double? longitudeMinutes2;
        [DataMember]
        private double? height1;
        [DataMember]
        private double? height2;
        [DataMember]
        private double gateWidth = 20d;

        private string committedCaption;
        private TestCondition splitCondition;
        private readonly List<(string sessionKey, TimeSeconds timeInSeconds)> utcTimes = new List<(string, TimeSeconds)>();

        public GateSettings()
        {
        }

        public GateSettings(double gateWidth)
        {
            this.gateWidth = gateWidth;
        }

        /// <summary>A gate on a split point: its first point is the split point, its second the point before it.</summary>
        public GateSettings(double gateWidth, SplitPoint splitPoint)
            : this(gateWidth)
        {
            latitudeMinutes1 = splitPoint.LatitudeMinutes;
            longitudeMinutes1 = splitPoint.LongitudeMinutes;
            latitudeMinutes2 = splitPoint.LatitudeMinutesMinus10;
            longitudeMinutes2 = splitPoint.LongitudeMinutesMinus10;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key
        {
            get => key;
            set => key = value;
        }

        public string Caption
        {
            get => caption;
            set
            {
                if (caption != value)
                {
                    caption = value;
                    splitCondition = null;
                    OnPropertyChanged(nameof(Caption));
                }
            }
        }

        public Color GateColor { get; set; }

        public bool HideGateFromPassCondition { get; set; }

        public bool HideGateFromResultColumn { get; set; }

        /// <summary>The distance travelled when the first point was captured online.</summary>
        public DistanceMetres? Distance { get; set; }

        public double? LatiudeMinutes1 => latitudeMinutes1;

        public double? LongitudeMinutes1 => longitudeMinutes1;

        public double? LatiudeMinutes2 => latitudeMinutes2;

        public double? LongitudeMinutes2 => longitudeMinutes2;

        public bool IsFirstPointEmpty => latitudeMinutes1 == null || longitudeMinutes1 == null;

        public bool IsEmpty => IsFirstPointEmpty || latitudeMinutes2 == null || longitudeMinutes2 == null;

        public bool HasHeight => height1.HasValue && height2.HasValue;

        /// <summary>True while the gate differs from what was last committed.</summary>
        public bool IsDirty { get; private set; }

        public Geodetic FirstPoint => ToGeodetic(latitudeMinutes1, longitudeMinutes1, height1);

        public Geodetic SecondPoint => ToGeodetic(latitudeMinutes2, longitudeMinutes2, height2);

        /// <summary>The point the gate's local plane is measured from: its first point.</summary>
        public Geodetic? Reference => IsFirstPointEmpty ? (Geodetic?)null : FirstPoint;

        public LocalTangentPlane? StartPoint => IsEmpty ? (LocalTangentPlane?)null : FirstPoint.ToNed(FirstPoint);

        public LocalTangentPlane? EndPoint => IsEmpty ? (LocalTangentPlane?)null : SecondPoint.ToNed(FirstPoint);

        /// <summary>The session keys and times at which runs crossed the gate.</summary>
        public List<(string sessionKey, TimeSeconds timeInSeconds)> UtcTimes => utcTimes;

        /// <summary>
        /// The condition met when a run crosses the gate's line: a split at the first point, across
        /// the direction from the second point to it, as wide as the gate.
        /// </summary>
        public TestCondition SplitCondition
        {
            get
            {
                if (splitCondition == null && !IsEmpty)
                {
                    var split = new SplitPoint(SplitType.Split, caption, longitudeMinutes1.Value, latitudeMinutes1.Value, longitudeMinutes2.Value, latitudeMinutes2.Value);
                    splitCondition = new TestCondition(SplitType.Split, gateWidth, new List<SplitPoint> { split })
                    {
                        SourceDescription = key,
                    };
                }
                return splitCondition;
            }
        }

        public void SetFirstPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, DistanceMetres distance)
        {
            latitudeMinutes1 = latitude;
            longitudeMinutes1 = longitude;
            height1 = null;
            Distance = distance;
            PointsChanged();
        }

        public void SetSecondPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, DistanceMetres distance)
        {
            latitudeMinutes2 = latitude;
            longitudeMinutes2 = longitude;
            height2 = null;
            PointsChanged();
        }

        public void SetGatePointsHeight(double heightOfFirstPoint, double heightOfSecondPoint)
        {
            height1 = heightOfFirstPoint;
            height2 = heightOfSecondPoint;
            OnPropertyChanged(nameof(HasHeight));
        }

        /// <summary>Forgets the crossing times, before the sessions are tested again.</summary>
        public void ResetSession()
        {
            utcTimes.Clear();
        }

        /// <summary>Accepts the gate as it is.</summary>
        public void Commit()
        {
            committedCaption = caption;
            IsDirty = false;
        }

        /// <summary>Gives back the caption last committed.</summary>
        public void RestoreOldCaption()
        {
            Caption = committedCaption;
        }

        internal void OnDeserialized(StreamingContext context)
        {
            committedCaption = caption;
            splitCondition = null;
        }

        private void PointsChanged()
        {
            splitCondition = null;
            IsDirty = true;
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(IsFirstPointEmpty));
        }

        private static Geodetic ToGeodetic(double? latitudeMinutes, double? longitudeMinutes, double? height)
        {
            return new Geodetic((latitudeMinutes ?? 0) / 60.0 * DegreeToRadians, (longitudeMinutes ?? 0) / 60.0 * DegreeToRadians, height ?? 0);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
