namespace Melmevo.VBox.Setup
{
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Geodetics;
    using Melmevo.VBox.Setup.Eeprom;
    using Melmevo.Utilities.Win;
    using System;

    /// <summary>
    /// Defines the <see cref="LocalCoordinateSettings" />
    /// </summary>
    public class LocalCoordinateSettings : BasePropertyChanged
    {
        /// <summary>
        /// Defines the datum
        /// </summary>
        private Geodetic? datum;

        /// <summary>
        /// Defines the referenceHeading
        /// </summary>
        private Geodetic? referenceHeading;

        /// <summary>
        /// Defines the VBox
        /// </summary>
        private VBoxModule VBox;

        /// <summary>
        /// Defines the RobotConfig
        /// </summary>
        private RobotConfig_t RobotConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalCoordinateSettings"/> class.
        /// </summary>
        /// <param name="vbox">The vbox<see cref="VBoxModule"/></param>
        /// <param name="robotConfig">The robotConfig<see cref="RobotConfig_t"/></param>
        internal LocalCoordinateSettings(VBoxModule vbox, RobotConfig_t robotConfig)
        {
            this.VBox = vbox;
            this.RobotConfig = robotConfig;
            Messenger.Default.Register<(Geodetic First, Geodetic Second, Type TargetType)>(this, this.OnDatumSet);
        }

        /// <summary>
        /// The OnDatumSet
        /// </summary>
        /// <param name="obj">The obj<see cref="(Geodetic First, Geodetic Second, Type TargetType)"/></param>
        private void OnDatumSet((Geodetic First, Geodetic Second, Type TargetType) obj)
        {
            // The survey sends a datum and heading tuple tagged with its target type; only tuples
            // addressed to this class are applied.
            if (this.GetType() == obj.TargetType)
            {
                // New Geodetic values are built from the components so the tuple's instances are
                // not kept.
                this.Datum = new Geodetic(obj.First.Latitude, obj.First.Longitude, obj.First.Altitude);
                this.ReferenceHeading = new Geodetic(obj.Second.Latitude, obj.Second.Longitude, obj.Second.Altitude);
            }
        }

        /// <summary>
        /// Gets or sets the Datum
        /// </summary>
        public Geodetic? Datum
        {
            get => this.datum;
            set
            {
                this.datum = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ReferenceHeading
        /// </summary>
        public Geodetic? ReferenceHeading
        {
            get => this.referenceHeading;
            set
            {
                this.referenceHeading = value;
                this.RaisePropertyChanged();
                // Heading is derived from both points, so it is refreshed whenever the reference
                // changes.
                this.RaisePropertyChanged(nameof(this.Heading));
            }
        }

        /// <summary>
        /// Gets the Heading
        /// </summary>
        public float? Heading
        {
            get
            {
                // Heading is null until both points exist; 180 is passed straight to
                // GetReferenceHeading and the double result is narrowed to float.
                return this.Datum.HasValue && this.ReferenceHeading.HasValue ? Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(this.Datum.Value, this.ReferenceHeading.Value, decimal.ToDouble(180))) : (float?)null;
            }
        }
    }
}
