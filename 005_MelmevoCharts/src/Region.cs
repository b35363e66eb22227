using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.Charts;

/// <summary>
/// Represents a vertical Region range object to be displayed by a RegionLayer.
/// </summary>
public class Region : INotifyPropertyChanged
{
    /// <summary>
    /// Region keys are fixed at construction. Only the range, colour and opacity can change.
    /// </summary>
    private string sessionKey;
    private double startValue;
    private double endValue;
    private Color color;
    private double opacity;
    private string regionKey;
    /// <summary>
    /// A default parameter value must be a compile-time constant, which DefaultOpacity is not. Keep
    /// the two values equal.
    /// </summary>
    private const double defaultOpacity = 0.1;
    public static readonly double DefaultOpacity = 0.1;

    /// <summary>
    /// Get the key value of the data source.
    /// </summary>
    public string SessionKey => this.sessionKey;
    /// <summary>
    /// Get the key to identify the Region.
    /// </summary>
    public string RegionKey => this.regionKey;

    /// <summary>
    /// Get or set the starting value of the Region.
    /// </summary>
    public double StartValue
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.startValue;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            // Raises the event on every set, even when the value is unchanged. No ordering against
            // EndValue is enforced.
            this.startValue = value;
            this.PropertyChanged.Raise(this, "StartValue");
        }
    }
    /// <summary>
    /// Get or set the ending value of the Region.
    /// </summary>
    public double EndValue
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.endValue;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.endValue = value;
            this.PropertyChanged.Raise(this, "EndValue");
        }
    }
    /// <summary>
    /// Get or set the colour associated with the region.
    /// </summary>
    public Color Color
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.color;
        set
        {
            this.color = value;
            this.PropertyChanged.Raise(this, "Color");
        }
    }
    /// <summary>
    /// Get or set the opacity of the region colour.
    /// </summary>
    public double Opacity
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.opacity;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            // Not clamped. The value is passed on exactly as set.
            this.opacity = value;
            this.PropertyChanged.Raise(this, "Opacity");
        }
    }

    /// <summary>
    /// Occurs when any propoerty in the object changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Initiailises a new instance of the Region class.
    /// </summary>
    /// <param name="sessionKey">Key value of the data source.</param>
    /// <param name="regionKey">Key to identify the Region.></param>
    /// <param name="startValue">Starting value of the region.</param>
    /// <param name="endValue">End value of the region.</param>
    /// <param name="color">Colour of the region.</param>
    /// <param name="opacity">Opacity percentage of the region colour.</param>
    public Region(string sessionKey, string regionKey, double startValue, double endValue, Color color, double opacity = defaultOpacity)
    {
        // Fields are assigned directly, so construction raises no PropertyChanged.
        this.sessionKey = sessionKey;
        this.regionKey = regionKey;
        this.startValue = startValue;
        this.endValue = endValue;
        this.color = color;
        this.opacity = opacity;
    }
}
