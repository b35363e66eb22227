using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines the <see cref="SlipModule" />
    /// </summary>
    public class SlipModule : BasePropertyChanged
    {
        /// <summary>
        /// Defines the MaximumSeparation
        /// </summary>
        private const double MaximumSeparation = 9.999;

        /// <summary>
        /// Defines the isDualAntennaModeEnabled
        /// </summary>
        private bool isDualAntennaModeEnabled;

        /// <summary>
        /// Defines the isRollModeEnabled
        /// </summary>
        private bool isRollModeEnabled;

        /// <summary>
        /// Defines the antennaSeparation
        /// </summary>
        private double antennaSeparation;

        /// <summary>
        /// Defines the centreOfGravityOffset
        /// </summary>
        private DistancePoint centreOfGravityOffset;

        /// <summary>
        /// Defines the frontLeftOffset
        /// </summary>
        private DistancePoint frontLeftOffset;

        /// <summary>
        /// Defines the frontRightOffset
        /// </summary>
        private DistancePoint frontRightOffset;

        /// <summary>
        /// Defines the rearLeftOffset
        /// </summary>
        private DistancePoint rearLeftOffset;

        /// <summary>
        /// Defines the rearRightOffset
        /// </summary>
        private DistancePoint rearRightOffset;

        /// <summary>
        /// Subscribe the eventHandler to each distance point
        /// </summary>
        /// <param name="eventHandler"></param>
        public void SubscribeToPropertyHasChangedEventHandler(EventHandler eventHandler)
        {
            // The handler is attached to the module's own event and to each of the five offset
            // points. The offset properties must therefore be non-null when this is called.
            this.PropertyHasChanged += eventHandler;
            this.centreOfGravityOffset.SubscribeToPropertyChangedEventHandler(eventHandler);
            this.FrontLeftOffset.SubscribeToPropertyChangedEventHandler(eventHandler);
            this.FrontRightOffset.SubscribeToPropertyChangedEventHandler(eventHandler);
            this.RearLeftOffset.SubscribeToPropertyChangedEventHandler(eventHandler);
            this.RearRightOffset.SubscribeToPropertyChangedEventHandler(eventHandler);
        }

        /// <summary>
        /// Gets or sets the CheckValue
        /// </summary>
        private Func<double, double, double, double> CheckValue = (value, minimum, maximum) =>
        {
            // Clamps value into the range from minimum to maximum inclusive. For example, (12, 0,
            // 9.999) gives 9.999, (-1, 0, 9.999) gives 0, and (5, 0, 9.999) gives 5.
            return value > maximum ? maximum : value < minimum ? minimum : value;
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="SlipModule"/> class.
        /// </summary>
        /// <param name="isDualAntennaModeEnabled">The isDualAntennaModeEnabled<see cref="bool"/></param>
        /// <param name="isRollModeEnabled">The isRollModeEnabled<see cref="bool"/></param>
        /// <param name="antennaSeparation">The antennaSeparation<see cref="double"/></param>
        /// <param name="centreOfGravityOffset">The centreOfGravityOffset<see cref="Point"/></param>
        /// <param name="frontLeftOffset">The frontLeftOffset<see cref="Point"/></param>
        /// <param name="frontRightOffset">The frontRightOffset<see cref="Point"/></param>
        /// <param name="rearLeftOffset">The rearLeftOffset<see cref="Point"/></param>
        /// <param name="rearRightOffset">The rearRightOffset<see cref="Point"/></param>
        internal SlipModule(
            bool isDualAntennaModeEnabled,
            bool isRollModeEnabled,
            double antennaSeparation,
            Point centreOfGravityOffset,
            Point frontLeftOffset,
            Point frontRightOffset,
            Point rearLeftOffset,
            Point rearRightOffset
            )
        {
            // The separation is taken as metres and stored without clamping or rounding. Only
            // writes through the property are clamped and rounded.
            this.isDualAntennaModeEnabled = isDualAntennaModeEnabled;
            this.isRollModeEnabled = isRollModeEnabled;
            this.antennaSeparation = antennaSeparation;
            // Each Point is copied into a new DistancePoint, so later changes to the caller's
            // Points have no effect here.
            this.centreOfGravityOffset = new DistancePoint(centreOfGravityOffset.X, centreOfGravityOffset.Y);
            this.frontLeftOffset = new DistancePoint(frontLeftOffset.X, frontLeftOffset.Y);
            this.frontRightOffset = new DistancePoint(frontRightOffset.X, frontRightOffset.Y);
            this.rearLeftOffset = new DistancePoint(rearLeftOffset.X, rearLeftOffset.Y);
            this.rearRightOffset = new DistancePoint(rearRightOffset.X, rearRightOffset.Y);

            //Update Antenna separation to new units
            FormatOptions.Instance.Distance.PropertyChanged += (s, e) =>
            {
                // Only the stored metre value is real, so a unit change alters the displayed
                // separation without any write. Raising the notification here makes bindings read
                // the separation again in the new unit.
                if (string.Equals(e.PropertyName, "Units")) 
                    RaisePropertyChanged("AntennaSeparation");
            };

            // Property Event Handlers link
            this.centreOfGravityOffset.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
            // Edits made inside any offset point are forwarded as a change of the whole module.
            // These links are made to the point objects created above.
            this.frontLeftOffset.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
            this.frontRightOffset.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
            this.rearLeftOffset.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
            this.rearRightOffset.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsDualAntennaModeEnabled
        /// </summary>
        public bool IsDualAntennaModeEnabled
        {
            get => this.isDualAntennaModeEnabled;
            set
            {
                this.isDualAntennaModeEnabled = value;
                // Bindings are updated before the module-level change event fires.
                this.RaisePropertyChanged(nameof(this.IsDualAntennaModeEnabled));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsRollModeEnabled
        /// </summary>
        public bool IsRollModeEnabled
        {
            get => this.isRollModeEnabled;
            set
            {
                this.isRollModeEnabled = value;
                this.RaisePropertyChanged(nameof(this.IsRollModeEnabled));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the AntennaSeparation
        /// </summary>
        public double AntennaSeparation
        {
            // The getter converts the stored metres into the current display unit and rounds to 3
            // decimals. With metres as the display unit, a stored 1.2346 is shown as 1.235.
            get => Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.antennaSeparation, FormatOptions.Instance.Distance.Units), 3);
            set
            {
                // The separation is always stored in metres at 4 decimals, whatever unit the user
                // entered. For example, if the display unit is metres, 1.23456 is stored as
                // 1.2346.
                double valueMetresRounded = Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units), 4);

                // The comparison is against the rounded metre value, so re-entering with a value
                // that converts to what is already stored does nothing. This is what ends the
                // nested call on the next line and keeps listeners from hearing about unchanged
                // values.
                if (valueMetresRounded != this.antennaSeparation)
                {
                    this.antennaSeparation = valueMetresRounded;
                    this.RaisePropertyHasChangedEvent();
                    // Sets the property again with the clamped user-unit value, which passes
                    // through this setter a second time. If the clamp leaves the value unchanged,
                    // the converted metres match the stored field and the nested call returns at
                    // once. Listeners are notified before the clamp is applied, so they can
                    // briefly see the unclamped value.
                    this.AntennaSeparation = CheckValue(value, 0, this.MaximumSeparationValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the CentreOfGravityOffset
        /// </summary>
        public DistancePoint CentreOfGravityOffset
        {
            get => this.centreOfGravityOffset;
            set
            {
                this.centreOfGravityOffset = value;
                if (value != null)
                    value.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
                this.RaisePropertyChanged(nameof(this.CentreOfGravityOffset));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Defines the PropertyHasChanged
        /// </summary>
        internal event EventHandler PropertyHasChanged;

        /// <summary>
        /// Gets or sets the FrontLeftOffset
        /// </summary>
        public DistancePoint FrontLeftOffset
        {
            get => this.frontLeftOffset;
            set
            {
                this.frontLeftOffset = value;
                if (value != null)
                    value.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
                this.RaisePropertyChanged(nameof(this.FrontLeftOffset));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the FrontRightOffset
        /// </summary>
        public DistancePoint FrontRightOffset
        {
            get => this.frontRightOffset;
            set
            {
                this.frontRightOffset = value;
                if (value != null)
                    value.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
                this.RaisePropertyChanged(nameof(this.FrontRightOffset));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the RearLeftOffset
        /// </summary>
        public DistancePoint RearLeftOffset
        {
            get => this.rearLeftOffset;
            set
            {
                this.rearLeftOffset = value;
                if (value != null)
                    value.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
                this.RaisePropertyChanged(nameof(this.RearLeftOffset));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the RearRightOffset
        /// </summary>
        public DistancePoint RearRightOffset
        {
            get => this.rearRightOffset;
            set
            {
                this.rearRightOffset = value;
                if (value != null)
                    value.PropertyChanged += (s, e) => RaisePropertyHasChangedEvent();
                this.RaisePropertyChanged(nameof(this.RearRightOffset));
                this.RaisePropertyHasChangedEvent();
            }
        }

        /// <summary>
        /// Gets the MaximumSeparationValue
        /// </summary>
        public double MaximumSeparationValue
        {
            // The fixed metre limit is converted into the display unit with the same rounding as
            // the separation getter, so the two can be compared on screen.
            get => Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(MaximumSeparation, FormatOptions.Instance.Distance.Units), 3);
        }

        /// <summary>
        /// The RaisePropertyHasChangedEvent
        /// </summary>
        private void RaisePropertyHasChangedEvent()
        {
            // The event is raised only if at least one handler is attached. It carries no detail
            // of which setting changed.
            this.PropertyHasChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
