using System;
using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.Charts;

/// <summary>
/// Represents a threshold line that may be displayed on the graph.
/// </summary>
public class ThresholdLine : INotifyPropertyChanged
{
    private double thresholdValue;
    private Color color;
    private double thickness;
    private string labelText;
    /// <summary>
    /// DefaultDashStyle creates a new instance on each read, so each line holds its own.
    /// </summary>
    private DashStyle dashStyle = DefaultDashStyle;
    private bool isLabelVisible = true;
    private string key;
    private bool draggable;
    private ImageSource labelImage;
    private Action<ThresholdLineIconClickedEventArgs> imageClickCallBack;

    static ThresholdLine()
    {
        ThresholdLine.DefaultDashStyle.Freeze();
    }

    /// <summary>
    /// Initialises a new instance of the ThresholdLine class.
    /// </summary>
    public ThresholdLine()
    {
        this.thickness = 1.0;
        // Frozen, so it cannot be modified in place. Change it through the DashStyle setter so
        // listeners are notified.
        this.dashStyle = DefaultDashStyle;
        this.dashStyle.Freeze();
    }

    /// <summary>
    /// Initialises a new instance of the ThresholdLine class.
    /// </summary>
    /// <param name="key">Key valut to identify the ThresholdLine.</param>
    /// <param name="thresholdValue">Initial value of the ThresholdLine.</param>
    /// <param name="color">Colour of the ThresholdLine.</param>
    /// <param name="isLabelVisible">Flag to set the visibility of the threshold label.</param>
    /// <param name="labelText">Text to display as the label.</param>
    /// <param name="draggable">Flag to set if the Line is able to be dragged to a different point.</param>
    /// <param name="labelImage">Image to display on the label.</param>
    /// <param name="imageClickCallBack">CallBack for user defined response.</param>
    public ThresholdLine(string key, double thresholdValue, Color color, bool isLabelVisible = true, string labelText = null,
        bool draggable = false, ImageSource labelImage = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null) : this()
    {
        // this() runs first, so the thickness and dash style defaults apply. Construction raises
        // no PropertyChanged.
        this.key = key;
        this.thresholdValue = thresholdValue;
        this.color = color;
        this.isLabelVisible = isLabelVisible;
        this.labelText = labelText;
        this.draggable = draggable;
        this.labelImage = labelImage;
        this.imageClickCallBack = imageClickCallBack;
    }

    /// <summary>
    /// Image to be displayed on the label.
    /// </summary>
    public ImageSource LabelImage => this.labelImage;
    /// <summary>
    /// May be null when no image callback was given.
    /// </summary>
    public Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack => this.imageClickCallBack;
    /// <summary>
    /// Fixed at construction. There is no setter or notification.
    /// </summary>
    public bool Draggable => this.draggable;
    /// <summary>
    /// Dash and gap are in pen-thickness units, so thickness 1 gives 2-pixel dashes and 6-pixel
    /// gaps.
    /// </summary>
    public static DashStyle DefaultDashStyle
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => new DashStyle(new[] { 2.0, 6.0 }, 0);
    }

    /// <summary>
    /// Identification key.
    /// </summary>

    public string Key
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.key;
    }

    /// <summary>
    /// Value of the threshold.
    /// </summary>
    public double Value
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.thresholdValue;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            // Raised on every set, including an unchanged value.
            this.thresholdValue = value;
            this.PropertyChanged.Raise(this, "Value");
        }
    }
    /// <summary>
    /// Colour of the threshold.
    /// </summary>
    public Color Color
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.color;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.color = value;
            this.PropertyChanged.Raise(this, "Color");
        }
    }

    /// <summary>
    /// Updates the colour without notification. Pair it with RaiseColourChanged to apply several
    /// changes before listeners react.
    /// </summary>
    public Color ColorChangeSilent
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.color;
        [System.Diagnostics.DebuggerStepThrough]
        set => this.color = value;
    }

    public void RaiseColourChanged()
    {
        this.PropertyChanged.Raise(this, "Color");
    }
    /// <summary>
    /// Thickness of the line.
    /// </summary>
    public double Thickness
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.thickness;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.thickness = value;
            this.PropertyChanged.Raise(this, "Thickness");
        }
    }
    /// <summary>
    /// Dash style of the line.
    /// </summary>
    public DashStyle DashStyle
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.dashStyle;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.dashStyle = value;
            this.PropertyChanged.Raise(this, "DashStyle");
        }
    }
    /// <summary>
    /// Flag to determine visibility od the threshold label.
    /// </summary>
    public bool IsLabelVisible
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.isLabelVisible;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.isLabelVisible = value;
            this.PropertyChanged.Raise(this, "IsLabelVisible");
        }
    }
    /// <summary>
    /// Text to be displayed as the label.
    /// </summary>
    public string LabelText
    {
        [System.Diagnostics.DebuggerStepThrough]
        get => this.labelText;
        [System.Diagnostics.DebuggerStepThrough]
        set
        {
            this.labelText = value;
            this.PropertyChanged.Raise(this, "LabelText");
        }
    }

    /// <summary>
    /// Threshold line has been changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
}
