using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents a region on a <see cref="Graph"/>.
    /// </summary>
    public class Region : INotifyPropertyChanged
    {
        #region Fields

        private string sessionKey;
        private double startValue;
        private double endValue;
        private Color color;
        private double opacity;
        private string regionKey;
        /// <summary>
        /// Optional-parameter defaults must be compile-time constants, so the constructor uses this
        /// const while callers see DefaultOpacity. Keep both at 0.1.
        /// </summary>
        private const double defaultOpacity = 0.1;

        /// <summary>
        /// Default region background opacity
        /// </summary>
        public static readonly double DefaultOpacity = 0.1;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when one of the property values changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="Region"/> class with the specified values.
        /// </summary>
        /// <param name="sessionKey">The session key of this object.</param>
        /// <param name="regionKey">The region key of this object.</param>
        /// <param name="startValue">The start value on the x axis.</param>
        /// <param name="endValue">The end value on the x axis.</param>
        /// <param name="color">The background color of the region.</param>
        /// <param name="opacity">The background opacity of the region.</param>
        public Region(string sessionKey, string regionKey, double startValue, double endValue, Color color, double opacity = defaultOpacity)
        {
            // Values are stored as given. Start is not required to be below end, and opacity is
            // not limited to 0–1.
            this.sessionKey = sessionKey;
            this.regionKey = regionKey;
            this.startValue = startValue;
            this.endValue = endValue;
            this.color = color;
            this.opacity = opacity;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the session key of this object.
        /// </summary>
        /// <value>The session key.</value>
        public string SessionKey
        {
            // The session and region keys have no setter, so they are fixed at construction and
            // never raise PropertyChanged.
            get { return this.sessionKey; }
        }

        /// <summary>
        /// Gets the region key of this object.
        /// </summary>
        /// <value>The region key.</value>
        public string RegionKey
        {
            get { return this.regionKey; }
        }

        /// <summary>
        /// Gets or sets the start value for this region.
        /// </summary>
        /// <value>The start value.</value>
        public double StartValue
        {
            get { return this.startValue; }
            set
            {
                this.startValue = value;
                // The event is raised on every assignment, even when the value is unchanged. The
                // name string must match the property name for bindings to refresh.
                this.PropertyChanged.Raise(this, "StartValue");
            }
        }

        /// <summary>
        /// Gets or sets the end value for this region.
        /// </summary>
        /// <value>The end value.</value>
        public double EndValue
        {
            get { return this.endValue; }
            set
            {
                this.endValue = value;
                this.PropertyChanged.Raise(this, "EndValue");
            }
        }

        /// <summary>
        /// Gets or sets the background color for this region.
        /// </summary>
        /// <value>The background color.</value>
        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                // The event is raised even when the same color is assigned again.
                this.PropertyChanged.Raise(this, "Color");
            }
        }

        /// <summary>
        /// Gets or sets the background opacity for this region.
        /// </summary>
        /// <value>The background opacity.</value>
        public double Opacity
        {
            get { return this.opacity; }
            set
            {
                this.opacity = value;
                this.PropertyChanged.Raise(this, "Opacity");
            }
        }
        #endregion
    }

}
