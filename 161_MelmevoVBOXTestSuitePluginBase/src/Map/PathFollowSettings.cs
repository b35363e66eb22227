/*
 * Holds the display options for a map path-follow trace: how far ahead to predict, the prediction
 * line's colour and arrow, which smoothing filter to use and over how many seconds, the line
 * width, and how much recent history to show. Every setter compares the new value with the stored
 * one and raises PropertyChanged only when it really differs, so bound views refresh only on
 * actual edits. Clone gives an independent copy that can be edited without notifying this
 * instance's subscribers.
 */
using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map;

public class PathFollowSettings : INotifyPropertyChanged
{
    #region Private Fields

    /// <summary>
    /// Defaults for a new instance: the smoothed moving average is the only smoothing flag set,
    /// over 0.6 seconds, and only the last 5 seconds are shown.
    /// </summary>
    private double predictAhead = 1;
    private bool showArrowOnPredictiveLine = true;
    /// <summary>
    /// The three smoothing flags are independent booleans; no setter clears the others, so nothing
    /// here stops several from being true at once.
    /// </summary>
    private bool movingAverage;
    private bool smoothedMovingAverage = true;
    private bool movingMedian;
    private double smoothOver = 0.6;
    private Color predictAheadColor = Colors.Orange;
    private int lineWidth = 2;
    private double showLastSeconds = 5;
    private bool showOnlyFixedLastSeconds = true;

    #endregion Private Fields

    #region PublicMethods

    /// <summary>
    /// Copies all ten backing values through the public setters into a fresh object; Color is a
    /// struct, so the copy shares no state with this instance, and changes to it raise events only
    /// on the copy's own PropertyChanged.
    /// </summary>
    public PathFollowSettings Clone()
    {
        return new PathFollowSettings
        {
            ShowLastSeconds = this.ShowLastSeconds,
            ShowOnlyFixedLastSeconds = this.ShowOnlyFixedLastSeconds,
            LineWidth = this.LineWidth,
            PredictAhead = this.PredictAhead,
            PredictAheadColor = this.PredictAheadColor,
            MovingMedian = this.MovingMedian,
            SmoothedMovingAverage = this.SmoothedMovingAverage,
            MovingAverage = this.MovingAverage,
            SmoothOver = this.SmoothOver,
            ShowArrowOnPredictiveLine = this.ShowArrowOnPredictiveLine
        };
    }

    #endregion PublicMethods

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Public Properties

    public double PredictAhead
    {
        get
        {
            return predictAhead;
        }
        set
        {
            // Guard against re-raising for an unchanged value; the same pattern is used by every
            // setter below.
            if (predictAhead != value)
            {
                predictAhead = value;
                PropertyChanged.Raise(this, "PredictAhead");
            }
        }
    }

    public bool ShowArrowOnPredictiveLine
    {
        get
        {
            return showArrowOnPredictiveLine;
        }
        set
        {
            if (showArrowOnPredictiveLine != value)
            {
                showArrowOnPredictiveLine = value;
                PropertyChanged.Raise(this, "ShowArrowOnPredictiveLine");
            }
        }
    }

    public bool MovingAverage
    {
        get
        {
            return movingAverage;
        }
        set
        {
            if (movingAverage != value)
            {
                movingAverage = value;
                PropertyChanged.Raise(this, "MovingAverage");
            }
        }
    }

    public bool SmoothedMovingAverage
    {
        get
        {
            return smoothedMovingAverage;
        }
        set
        {
            if (smoothedMovingAverage != value)
            {
                smoothedMovingAverage = value;
                PropertyChanged.Raise(this, "SmoothedMovingAverage");
            }
        }
    }

    public bool MovingMedian
    {
        get
        {
            return movingMedian;
        }
        set
        {
            if (movingMedian != value)
            {
                movingMedian = value;
                PropertyChanged.Raise(this, "MovingMedian");
            }
        }
    }

    /// <summary>
    /// Value in seconds.
    /// </summary>
    public double SmoothOver
    {
        get
        {
            return smoothOver;
        }
        set
        {
            if (smoothOver != value)
            {
                smoothOver = value;
                PropertyChanged.Raise(this, "SmoothOver");
            }
        }
    }

    public Color PredictAheadColor
    {
        get
        {
            return predictAheadColor;
        }
        set
        {
            if (predictAheadColor != value)
            {
                // A colour change also raises PredictAheadBrush, because that property has no
                // backing field and bindings to it would otherwise keep showing the old brush.
                predictAheadColor = value;
                PropertyChanged.Raise(this, "PredictAheadColor");
                PropertyChanged.Raise(this, "PredictAheadBrush");
            }
        }
    }

    /// <summary>
    /// Builds a new SolidColorBrush from the current colour on every read instead of caching one.
    /// </summary>
    public System.Windows.Media.Brush PredictAheadBrush
    {
        get
        {
            return new SolidColorBrush(predictAheadColor);
        }
    }

    public int LineWidth
    {
        get
        {
            return lineWidth;
        }
        set
        {
            if (lineWidth != value)
            {
                lineWidth = value;
                PropertyChanged.Raise(this, "LineWidth");
            }
        }
    }

    public double ShowLastSeconds
    {
        get
        {
            return showLastSeconds;
        }
        set
        {
            if (showLastSeconds != value)
            {
                showLastSeconds = value;
                PropertyChanged.Raise(this, "ShowLastSeconds");
            }
        }
    }

    /// <summary>
    /// Paired with ShowLastSeconds, whose default of 5 is the window this flag refers to.
    /// </summary>
    public bool ShowOnlyFixedLastSeconds
    {
        get
        {
            return showOnlyFixedLastSeconds;
        }
        set
        {
            if (showOnlyFixedLastSeconds != value)
            {
                showOnlyFixedLastSeconds = value;
                PropertyChanged.Raise(this, "ShowOnlyFixedLastSeconds");
            }
        }
    }

    #endregion Public Properties
}
