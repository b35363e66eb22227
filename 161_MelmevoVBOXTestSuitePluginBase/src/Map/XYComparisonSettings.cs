/*
 * Holds the settings for an XY comparison: latitude, longitude and heading channels, a longitude
 * inversion flag, a time lag, an auto-detect flag and a detected median lag. Each setter stores
 * the new value and raises PropertyChanged only when it differs from the current one. The latitude
 * and longitude setters also raise IsActive, because it is derived from them. Clone builds a new
 * instance carrying the same values.
 */
using System.ComponentModel;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class XYComparisonSettings : INotifyPropertyChanged
    {
        private ChannelInfo latitudeChannel;
        private ChannelInfo longitudeChannel;
        private ChannelInfo headingChannel;
        private bool invertLongitude;
        private double timeLagSeconds;
        /// <summary>
        /// Equal to the initial value of the timeLagSeconds field, 0.0.
        /// </summary>
        public const double DefaultTimeLagSeconds = 0.0;
        private bool autoDetectTimeLag;
        private double detectedMedianLagSeconds;

        public event PropertyChangedEventHandler PropertyChanged;

        public ChannelInfo LatitudeChannel
        {
            get { return latitudeChannel; }
            set
            {
                // The static object.Equals accepts null on either side, so setting a channel to
                // null, or from null, counts as a change and raises both notifications.
                if (!Equals(latitudeChannel, value))
                {
                    latitudeChannel = value;
                    PropertyChanged.Raise(this, nameof(LatitudeChannel));
                    PropertyChanged.Raise(this, nameof(IsActive));
                }
            }
        }

        public ChannelInfo LongitudeChannel
        {
            get { return longitudeChannel; }
            set
            {
                if (!Equals(longitudeChannel, value))
                {
                    longitudeChannel = value;
                    PropertyChanged.Raise(this, nameof(LongitudeChannel));
                    PropertyChanged.Raise(this, nameof(IsActive));
                }
            }
        }

        public ChannelInfo HeadingChannel
        {
            get { return headingChannel; }
            set
            {
                if (!Equals(headingChannel, value))
                {
                    headingChannel = value;
                    PropertyChanged.Raise(this, nameof(HeadingChannel));
                }
            }
        }

        public bool InvertLongitude
        {
            get { return invertLongitude; }
            set
            {
                if (invertLongitude != value)
                {
                    invertLongitude = value;
                    PropertyChanged.Raise(this, nameof(InvertLongitude));
                }
            }
        }

        public double TimeLagSeconds
        {
            get { return timeLagSeconds; }
            set
            {
                // Exact double comparison, so any differing value, however close, raises a
                // notification.
                if (timeLagSeconds != value)
                {
                    timeLagSeconds = value;
                    PropertyChanged.Raise(this, nameof(TimeLagSeconds));
                }
            }
        }

        public bool AutoDetectTimeLag
        {
            get { return autoDetectTimeLag; }
            set
            {
                if (autoDetectTimeLag != value)
                {
                    autoDetectTimeLag = value;
                    PropertyChanged.Raise(this, nameof(AutoDetectTimeLag));
                }
            }
        }

        public double DetectedMedianLagSeconds
        {
            get { return detectedMedianLagSeconds; }
            set
            {
                if (detectedMedianLagSeconds != value)
                {
                    detectedMedianLagSeconds = value;
                    PropertyChanged.Raise(this, nameof(DetectedMedianLagSeconds));
                }
            }
        }

        /// <summary>
        /// True only when both latitude and longitude channels are set; the heading channel is not
        /// required, and clearing either of the other two turns it off.
        /// </summary>
        public bool IsActive => latitudeChannel != null && longitudeChannel != null;

        /// <summary>
        /// Values are assigned through the setters onto a fresh object, so the copy starts with no
        /// PropertyChanged subscribers of its own and the source's handlers are not carried over.
        /// </summary>
        public XYComparisonSettings Clone()
        {
            return new XYComparisonSettings
            {
                LatitudeChannel = LatitudeChannel,
                LongitudeChannel = LongitudeChannel,
                HeadingChannel = HeadingChannel,
                InvertLongitude = InvertLongitude,
                TimeLagSeconds = TimeLagSeconds,
                AutoDetectTimeLag = AutoDetectTimeLag,
                DetectedMedianLagSeconds = DetectedMedianLagSeconds,
            };
        }
    }
}
