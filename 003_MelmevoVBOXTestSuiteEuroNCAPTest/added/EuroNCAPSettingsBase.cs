using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    /// <summary>
    /// The settings the Euro NCAP car-to-car rear tests share: the time to collision and speed
    /// that start a run, the forward collision warning channel and how its warning shows, and the
    /// channels the results read (the service sets the IMU ones from each session it scans).
    /// </summary>
    [DataContract]
    public abstract class EuroNCAPSettingsBase : SettingsBase
    {
        [DataMember]
        private ChannelInfo fCWChannel;

        [DataMember]
        private double fCWChannelValue = 1;

        [DataMember]
        private bool fCWChannelValueRising = true;

        [DataMember]
        private double startT2C = 4;

        [DataMember]
        private double minimumStartSpeed = 5;

        [DataMember]
        private MelmevoChannel yawRateChannel;

        [DataMember]
        private ChannelInfo steeringVelocityChannel;

        [DataMember]
        private string lateralDeviationChannel;

        [DataMember]
        private MelmevoChannel xAccelChannel;

        [DataMember]
        private MelmevoChannel yAccelChannel;

        [DataMember]
        private MelmevoChannel zAccelChannel;

        [DataMember]
        private MelmevoChannel rollChannel;

        [DataMember]
        private MelmevoChannel pitchChannel;

        [DataMember]
        private MelmevoChannel temperatureChannel;

        /// <summary>
        /// The forward collision warning channel: its change to FCWChannelValue marks the warning.
        /// </summary>
        public ChannelInfo FCWChannel
        {
            get
            {
                return this.fCWChannel;
            }

            set
            {
                if (Equals(this.fCWChannel, value))
                {
                    return;
                }

                this.fCWChannel = value;
                this.OnPropertyChanged("FCWChannel");
            }
        }

        /// <summary>
        /// The value of the forward collision warning channel when the warning is given.
        /// </summary>
        public double FCWChannelValue
        {
            get
            {
                return this.fCWChannelValue;
            }

            set
            {
                if (Equals(this.fCWChannelValue, value))
                {
                    return;
                }

                this.fCWChannelValue = value;
                this.OnPropertyChanged("FCWChannelValue");
            }
        }

        /// <summary>
        /// True when the warning channel rises to FCWChannelValue, false when it falls to it.
        /// </summary>
        public bool FCWChannelValueRising
        {
            get
            {
                return this.fCWChannelValueRising;
            }

            set
            {
                if (Equals(this.fCWChannelValueRising, value))
                {
                    return;
                }

                this.fCWChannelValueRising = value;
                this.OnPropertyChanged("FCWChannelValueRising");
            }
        }

        /// <summary>
        /// Time to collision (s) at which a run starts: the pre-start and reset conditions need more, the start condition crosses it.
        /// </summary>
        public double StartT2C
        {
            get
            {
                return this.startT2C;
            }

            set
            {
                if (Equals(this.startT2C, value))
                {
                    return;
                }

                this.startT2C = value;
                this.OnPropertyChanged("StartT2C");
            }
        }

        /// <summary>
        /// Speed (km/h) the subject vehicle rises through to start a run.
        /// </summary>
        public double MinimumStartSpeed
        {
            get
            {
                return this.minimumStartSpeed;
            }

            set
            {
                if (Equals(this.minimumStartSpeed, value))
                {
                    return;
                }

                this.minimumStartSpeed = value;
                this.OnPropertyChanged("MinimumStartSpeed");
            }
        }

        /// <summary>
        /// Yaw rate channel.
        /// </summary>
        public MelmevoChannel YawRateChannel
        {
            get
            {
                return this.yawRateChannel;
            }

            set
            {
                if (Equals(this.yawRateChannel, value))
                {
                    return;
                }

                this.yawRateChannel = value;
                this.OnPropertyChanged("YawRateChannel");
            }
        }

        /// <summary>
        /// Steering velocity channel.
        /// </summary>
        public ChannelInfo SteeringVelocityChannel
        {
            get
            {
                return this.steeringVelocityChannel;
            }

            set
            {
                if (Equals(this.steeringVelocityChannel, value))
                {
                    return;
                }

                this.steeringVelocityChannel = value;
                this.OnPropertyChanged("SteeringVelocityChannel");
            }
        }

        /// <summary>
        /// The name of the lateral deviation channel.
        /// </summary>
        public string LateralDeviationChannel
        {
            get
            {
                return this.lateralDeviationChannel;
            }

            set
            {
                if (Equals(this.lateralDeviationChannel, value))
                {
                    return;
                }

                this.lateralDeviationChannel = value;
                this.OnPropertyChanged("LateralDeviationChannel");
            }
        }

        /// <summary>
        /// Longitudinal acceleration channel.
        /// </summary>
        public MelmevoChannel XAccelChannel
        {
            get
            {
                return this.xAccelChannel;
            }

            set
            {
                if (Equals(this.xAccelChannel, value))
                {
                    return;
                }

                this.xAccelChannel = value;
                this.OnPropertyChanged("XAccelChannel");
            }
        }

        /// <summary>
        /// Lateral acceleration channel.
        /// </summary>
        public MelmevoChannel YAccelChannel
        {
            get
            {
                return this.yAccelChannel;
            }

            set
            {
                if (Equals(this.yAccelChannel, value))
                {
                    return;
                }

                this.yAccelChannel = value;
                this.OnPropertyChanged("YAccelChannel");
            }
        }

        /// <summary>
        /// Vertical acceleration channel.
        /// </summary>
        public MelmevoChannel ZAccelChannel
        {
            get
            {
                return this.zAccelChannel;
            }

            set
            {
                if (Equals(this.zAccelChannel, value))
                {
                    return;
                }

                this.zAccelChannel = value;
                this.OnPropertyChanged("ZAccelChannel");
            }
        }

        /// <summary>
        /// Roll channel.
        /// </summary>
        public MelmevoChannel RollChannel
        {
            get
            {
                return this.rollChannel;
            }

            set
            {
                if (Equals(this.rollChannel, value))
                {
                    return;
                }

                this.rollChannel = value;
                this.OnPropertyChanged("RollChannel");
            }
        }

        /// <summary>
        /// Pitch channel.
        /// </summary>
        public MelmevoChannel PitchChannel
        {
            get
            {
                return this.pitchChannel;
            }

            set
            {
                if (Equals(this.pitchChannel, value))
                {
                    return;
                }

                this.pitchChannel = value;
                this.OnPropertyChanged("PitchChannel");
            }
        }

        /// <summary>
        /// Temperature channel.
        /// </summary>
        public MelmevoChannel TemperatureChannel
        {
            get
            {
                return this.temperatureChannel;
            }

            set
            {
                if (Equals(this.temperatureChannel, value))
                {
                    return;
                }

                this.temperatureChannel = value;
                this.OnPropertyChanged("TemperatureChannel");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the test supports static targets; none but the
        /// stationary-target test does.
        /// </summary>
        protected virtual bool SupportsStaticTargets => false;
    }
}
