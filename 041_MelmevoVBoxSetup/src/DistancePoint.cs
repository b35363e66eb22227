/*
 * Holds an X/Y offset pair stored in metres and shows it in the user's chosen distance units,
 * limited to ±99.999 m. Getters convert metres to user units, and setters convert back, store,
 * notify bound views, call one externally supplied handler and then re-assign the clamped value.
 * Changing the distance units re-raises X and Y so views re-read them. The handler must be
 * supplied through SubscribeToPropertyChangedEventHandler before a changing value is set, because
 * the setters invoke it directly.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.Utilities;

    /// <summary>
    /// Contains the disance point of X and Y axis
    /// </summary>
    public class DistancePoint : BasePropertyChanged
    {
        #region InstanceFields

        /// <summary>
        /// Limit in metres, converted to user units by MaximumOffsetValue and MinimumOffsetValue.
        /// </summary>
        private const double MaximumOffset = 99.999;
        private double x;
        private double y;
        private EventHandler PropertyChangedEventHandler;

        #endregion InstanceFields

        #region Delegates

         /// <summary>
         /// Clamps value into [minimum, maximum]; for example, 120 with limits ±99.999 gives
         /// 99.999.
         /// </summary>
         private static Func<double, double, double, double> CheckValue = (value, minimum, maximum) => value > maximum ? maximum : (value < minimum ? minimum : value);

        #endregion

        #region InternalMethods

        /// <summary>
        /// Store the value for PropertyChangedEventHandler
        /// </summary>
        internal void SubscribeToPropertyChangedEventHandler(EventHandler eventHandler)
        {
            // Replaces any previous handler, so only the last one supplied is called.
            this.PropertyChangedEventHandler = eventHandler;
        }

        #endregion InternalMethods

        #region PublicConstructors

        /// <summary>
        /// Initializes a new default instance of the <see cref="DistancePoint" /> class.
        /// </summary>
        public DistancePoint() : this(0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DistancePoint" /> class.
        /// </summary>
        public DistancePoint(double xMetres, double yMetres)
        {
            this.x = xMetres;
            this.y = yMetres;
            // The lambda captures this instance, so it stays subscribed to the singleton's events.
            FormatOptions.Instance.Distance.PropertyChanged += (s, e) =>
            {
                // User changed units
                if (string.Equals(e.PropertyName, "Units"))
                {
                    this.RaisePropertyChanged("X");
                    this.RaisePropertyChanged("Y");
                }
            };
        }

        #endregion PublicConstructors

        #region PublicProperties

        /// <summary>
        /// Gets or sets the X value.
        /// </summary>
        public double X
        {
            get
            {
                // The stored value stays in metres, and only the returned value follows the
                // current units.
                return (GpsUnitsConverter.DistanceMetresToUserUnits(this.x, FormatOptions.Instance.Distance.Units)).Round(3);
            }

            set
            {
                // Equality is checked after conversion and rounding, so a repeated value does
                // nothing.
                double x = GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units).Round(4);
                if (x != this.x)
                {
                    this.x = x;
                    this.RaisePropertyChanged("X");
                    this.PropertyChangedEventHandler.Invoke(this, new EventArgs());
                    // The clamped value re-enters this setter. In metres, 120 is stored, then
                    // 99.999 is stored, and the third pass finds no change and stops. An in-range
                    // value stops on the second pass.
                    this.X = CheckValue(value, this.MinimumOffsetValue, this.MaximumOffsetValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Y value.
        /// </summary>
        public double Y
        {
            get
            {
                return (GpsUnitsConverter.DistanceMetresToUserUnits(this.y, FormatOptions.Instance.Distance.Units)).Round(3);
            }

            set
            {
                // Rounded to 3 places, while X rounds to 4.
                var y = GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units).Round(3);
                if (y != this.y)
                {
                    this.y = y;
                    this.RaisePropertyChanged("Y");
                    this.PropertyChangedEventHandler.Invoke(this, new EventArgs());
                    this.Y = CheckValue(value, this.MinimumOffsetValue, this.MaximumOffsetValue);
                }
            }
        }

        /// <summary>
        /// Gets the maximum offset value.
        /// </summary>
        public double MaximumOffsetValue
        {
            get
            {
                // Converted on each read, so the limit follows the current units.
                return GpsUnitsConverter.DistanceMetresToUserUnits(MaximumOffset, FormatOptions.Instance.Distance.Units).Round(3);
            }
        }

        /// <summary>
        /// Gets the Minimum offset value.
        /// </summary>
        /// <value>The minimum offset value.</value>
        public double MinimumOffsetValue
        {
            get
            {
                // Rounded to 4 places, while the maximum rounds to 3.
                return GpsUnitsConverter.DistanceMetresToUserUnits(-MaximumOffset, FormatOptions.Instance.Distance.Units).Round(4);
            }
        }

        #endregion PublicProperties
    }
}
