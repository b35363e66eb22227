namespace Melmevo.Charts;

using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Charts.Properties;

/// <summary>
/// The label class is used to store information about the labels on an <see cref="AxisDefinition" />. The scales uses this to build labels that will be rendered.
/// </summary>
internal class LabelInfo
{
    private readonly double position;
    private readonly TickDefinition tickDefinition;
    private readonly FormattedText formattedText;
    private readonly FormattedText formattedFractionText;
    private Point location;
    private readonly string id;
    private readonly ImageSource? image;
    private readonly Action<ThresholdLineIconClickedEventArgs>? imageClickCallBack;

    /// <summary>
    /// Initializes a new instance of the <see cref="LabelInfo" /> class.
    /// </summary>
    /// <param name="id">An identifier used to discern strings drawn from each axis.</param>
    /// <param name="position">The position.</param>
    /// <param name="labelValue">The label text.</param>
    /// <param name="labelFormat">The label format.</param>
    /// <param name="labelMode">The label mode.</param>
    /// <param name="axisMode">The axis mode.</param>
    /// <param name="tickDefinition">The tick definition.</param>
    /// <param name="roundingFactor">The rounding factor.</param>
    /// <param name="image">The icon that appears in the cursor when hovering over a threshold line.</param>
    /// <param name="imageClickCallBack">The call back for the icon, when it's clicked.</param>
    public LabelInfo(string id, double position, double labelValue, string labelFormat, LabelMode labelMode, AxisMode axisMode, TickDefinition tickDefinition, double roundingFactor = 1, ImageSource? image = null, Action<ThresholdLineIconClickedEventArgs>? imageClickCallBack = null)
    {
        this.id = id;
        this.position = position;
        this.tickDefinition = tickDefinition;
        this.image = image;
        this.imageClickCallBack = imageClickCallBack;

        string labelText;
        // In Text mode the format string is the label itself and labelValue is ignored.
        if (labelMode is LabelMode.Text)
        {
            labelText = labelFormat;
        }
        else
        {
            labelText = ConvertToString(labelValue, labelFormat, labelMode, axisMode, roundingFactor);
        }

        this.formattedText = new FormattedText(labelText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.TickDefinition.LabelFontTypeface, this.TickDefinition.LabelFontSize, this.TickDefinition.LabelForeground);

        // The fraction text starts at the last separator and includes it. IntegralPartWidth is the
        // full width minus this part.
        var decimalPointIndex = labelText.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

        // If there's no decimal point in the text of the axis and the axis mode isn't time based, check for an e, as that would be used for notation.
        if (decimalPointIndex < 0 && axisMode is AxisMode.Normal)
        {
            // For normal axes an exponent is treated like a fraction, so the text from 'e' onward
            // counts as the fractional part.
            decimalPointIndex = labelText.LastIndexOf('e');
        }

        // With no separator the whole width counts as integral.
        var fractionalLabelText = decimalPointIndex < 0 ? string.Empty : labelText.Substring(decimalPointIndex);
        this.formattedFractionText = new FormattedText(fractionalLabelText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.TickDefinition.LabelFontTypeface, this.TickDefinition.LabelFontSize, this.TickDefinition.LabelForeground);
    }

    /// <summary>
    /// The rectangle for the image. The is larger (24x24) when the mouse is hovering over the image, or <paramref name="requiresLargerIcon"/> is true.
    /// </summary>
    /// <param name="scale">The scale that this rectangle will appear in.</param>
    /// <param name="requiresLargerIcon">Forces the returned image to be the larger (24x24), if set to true. If set to <see langword="null"/> the increased size is determined by whether the mouse position is within the bounds of the image.</param>
    public Rect GetImageRectangle(Scale scale, bool? requiresLargerIcon)
    {
        // true forces the large rectangle, false forces the small one, and null decides by hover.
        // The large one is shifted by 2 so it grows evenly around the 20x20 one. For example a
        // location of (10,10) covers 10..30, and enlarged it covers 8..32.
        return requiresLargerIcon == true || (!requiresLargerIcon.HasValue && this.IsMouseOver(scale))
            ? new Rect(new Point(this.Location.X - 2, this.Location.Y - 2), new Size(24, 24))
            : this.ImageRectangle;
    }

    public bool IsMouseOver(Scale scale)
    {
        var mousePosition = Mouse.GetPosition(scale);

        // Hit-testing always uses the 20x20 rectangle, so the hover area does not grow while the
        // icon is enlarged.
        return this.ImageRectangle.Contains(mousePosition);
    }

    /// <summary>The image rectangle when the mouse is not hovering over it.</summary>
    private Rect ImageRectangle => new Rect(new Point(this.Location.X, this.Location.Y), new Size(20, 20));

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id => this.id;

    /// <summary>
    /// The icon image.
    /// </summary>
    public ImageSource? Image => this.image;

    /// <summary>
    /// The click callback.
    /// </summary>
    public Action<ThresholdLineIconClickedEventArgs>? ImageClickCallBack => this.imageClickCallBack;

    /// <summary>
    /// Gets the position.
    /// </summary>
    /// <value>The position.</value>
    public double Position
    {
        [DebuggerStepThrough]
        get => this.position;
    }

    /// <summary>
    /// Gets the tick definition.
    /// </summary>
    /// <value>The tick definition.</value>
    public TickDefinition TickDefinition
    {
        [DebuggerStepThrough]
        get => this.tickDefinition;
    }

    /// <summary>
    /// Gets the formatted text.
    /// </summary>
    /// <value>The formatted text.</value>
    public FormattedText FormattedText
    {
        [DebuggerStepThrough]
        get => this.formattedText;
    }

    /// <summary>
    /// Gets or sets the location.
    /// </summary>
    /// <value>The location.</value>
    public Point Location
    {
        [DebuggerStepThrough]
        get => this.location;
        [DebuggerStepThrough]
        set => this.location = value;
    }

    /// <summary>
    /// Gets the width of the fractional part of the label.
    /// </summary>
    public double FractionPartWidth => this.formattedFractionText.Width;

    /// <summary>
    /// Gets the width of the integral part of the label.
    /// </summary>
    public double IntegralPartWidth => this.formattedText.Width - this.formattedFractionText.Width;

    /// <summary>
    /// Converts the <paramref name="labelValue"/> to a time string if <paramref name="axisMode"/> is <see cref="AxisMode.Time"/>, otherwise returns the value.
    /// </summary>
    /// <param name="labelValue">The positional value of the label.</param>
    /// <param name="labelFormat">The string format to apply to the value.</param>
    /// <param name="labelMode">The label mode.</param>
    /// <param name="axisMode">The axis mode.</param>
    /// <param name="roundingFactor">The label rounding factor</param>
    /// <returns>The formatted string.</returns>
    internal static string ConvertToString(double labelValue, string labelFormat, LabelMode labelMode, AxisMode axisMode, double roundingFactor = 1d)
    {
        // NaN and infinities become an empty label, which also leaves the fraction width at zero.
        if (double.IsNaN(labelValue) || double.IsInfinity(labelValue))
        {
            return string.Empty;
        }

        string result;
        if (axisMode == AxisMode.Time)
        {
            result = labelMode == LabelMode.Global ? GetGlobalTimeString(labelValue, labelFormat, roundingFactor) : GetLocalTimeString(labelValue, labelFormat);
        }
        else
        {
            // The number of digits is log10 of the factor, so 100 keeps 2 decimals and 1 keeps
            // none. A factor of 0 rounds to a whole number.
            labelValue = roundingFactor == 0 ? Math.Round(labelValue) : Math.Round(labelValue, (int)Math.Round(Math.Log(roundingFactor, 10)));
            // "W" is not a numeric format for double, so only the exact string "W" maps to general
            // format.
            var workingLabelFormat = labelFormat == "W" ? "g" : labelFormat;
            result = labelValue.ToString(workingLabelFormat, CultureInfo.CurrentCulture);
        }

        return result;
    }

    /// <summary>
    /// Gets a global time truncated to the specified decimal places.
    /// </summary>
    /// <param name="labelValue">The label value.</param>
    /// <param name="labelFormat">The label format.</param>
    /// <param name="roundingFactor">The rounding factor.</param>
    /// <returns>The truncated global formatted time string.</returns>
    private static string GetGlobalTimeString(double labelValue, string labelFormat, double roundingFactor = 1)
    {
        // Zero prints as "0" whatever the format.
        if (labelValue == 0)
        {
            return "0";
        }

        string result;
        if (labelFormat.ToUpperInvariant().StartsWith("W"))
        {
            // "W" alone or with a non-numeric suffix gives -1, meaning the decimals come from
            // roundingFactor. "W0" gives 0 decimals but skips the rounding below.
            if (!int.TryParse(labelFormat.ToUpperInvariant().Substring(1), out var specificPrecision))
            {
                specificPrecision = -1;
            }

            if (specificPrecision > 0)
            {
                // Rounds to one more decimal than will be shown, before the value is cut to ticks.
                labelValue = Math.Round(labelValue, specificPrecision + 1);
            }

            // The decimal step keeps the seconds-to-ticks multiply exact. The cast truncates to
            // whole 100 ns ticks, and a tick count beyond the long range throws OverflowException.
            // The sign is taken off here and written separately.
            var t = new TimeSpan((long)((decimal)Math.Abs(labelValue) * ticksPerSecond));

            // Subtract from t.TotalSeconds to see if there is a fractional part of a second left over after seconds
            var fractionalSeconds = Math.Abs(labelValue) - Math.Floor(t.TotalSeconds);
            // The fraction is taken from the double rather than from t, so precision finer than
            // one tick is kept. For example 1.25 s gives 0.25, which with roundingFactor 100 stays
            // 0.25, while 0.256 would round to 0.26.
            if (roundingFactor > 0)
            {
                fractionalSeconds = Math.Round(fractionalSeconds * roundingFactor) / roundingFactor;
            }

            // A fraction that rounds up to a whole second is carried into the larger components.
            if (fractionalSeconds >= 1)
            {
                t = t.Add(TimeSpan.FromSeconds(1));
                fractionalSeconds = 0;
            }

            var timeString = new StringBuilder(22);

            if (labelValue < 0)
            {
                timeString.Append(CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
            }

            // Components that are zero are left out, so 90061 s gives 1 day, 1 hour, 1 minute and
            // 1 second, while exactly 60 s gives only the minute part.
            if (t.Days > 0)
            {
                timeString.Append(t.Days.ToString(CultureInfo.CurrentCulture) + Resources.DaySymbol);
            }

            if (t.Hours > 0)
            {
                timeString.Append(t.Hours.ToString(CultureInfo.CurrentCulture) + Resources.HourSymbol);
            }

            if (t.Minutes > 0)
            {
                timeString.Append(t.Minutes.ToString(CultureInfo.CurrentCulture) + Resources.MinuteSymbol);
            }

            var seconds = t.Seconds + fractionalSeconds;
            if (seconds > 0)
            {
                // An explicit precision wins. Otherwise roundingFactor 1000 gives F3, and a factor
                // of 1 or less gives F0.
                var decimalPlaces = specificPrecision >= 0 ? specificPrecision : roundingFactor > 1 ? (int)Math.Round(Math.Log10(roundingFactor)) : 0;
                var precision = "F" + decimalPlaces;
                var secondsString = seconds.ToString(precision, CultureInfo.CurrentCulture);

                // Remove trailing zeros.
                if (secondsString.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                {
                    // Trimming runs only when a separator is present, so "10" is not cut to "1".
                    // "2.500" becomes "2.5" and "2.000" becomes "2".
                    secondsString = secondsString.TrimEnd('0');
                    secondsString = secondsString.TrimEnd(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray());
                }

                timeString.Append(secondsString + Resources.SecondSymbol);
            }

            result = timeString.ToString();
        }
        else
        {
            // Any other format goes to TimeSpan.ToString, so it must be a valid TimeSpan format or
            // FormatException is thrown. Here the sign stays on the TimeSpan.
            var t = new TimeSpan((long)((decimal)labelValue * ticksPerSecond));
            result = t.ToString(labelFormat, CultureInfo.CurrentCulture);
        }

        return result;
    }

    /// <summary>
    /// Determines the most relevant value for the local time string. i.e. if <paramref name="labelValue"/> is less than a nanosecond, but
    /// greater than 0, the output will be displayed in picoseconds.
    /// </summary>
    /// <param name="labelValue">The local time in seconds.</param>
    /// <param name="labelFormat">The label format.</param>
    private static string GetLocalTimeString(double labelValue, string labelFormat)
    {
        string result;
        // Despite its name this holds the value in seconds; the next line converts it to
        // picoseconds. Values beyond the decimal range throw OverflowException here or in the
        // multiply.
        var timeInPicoSeconds = (decimal)labelValue;

        // Convert to picoseconds.
        var timeMs = timeInPicoSeconds * picosecondsPerSecond;
        // Shows only the remainder in the finest unit that is not a whole multiple of 1000, not
        // the full value. For example 0.0015 s is 1,500,000,000 ps, then 1,500,000 ns, then 1500
        // µs, whose remainder gives "500" with the microsecond symbol.
        var remainder = timeMs % 1000.0M;
        if (Math.Abs(remainder) > 0.0M)
        {
            // The cast truncates, so a sub-picosecond value such as 0.4 ps passes the non-zero
            // test but prints as 0.
            result = ((long)remainder).ToString(CultureInfo.CurrentCulture) + Resources.PicosecondSymbol;
        }
        else
        {
            timeMs *= 0.001M;
            remainder = timeMs % 1000.0M;
            if (Math.Abs(remainder) > 0)
            {
                result = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.NanosecondSymbol;
            }
            else
            {
                timeMs *= 0.001M;
                remainder = timeMs % 1000.0M;
                if (Math.Abs(remainder) > 0)
                {
                    result = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.MicrosecondSymbol;
                }
                else
                {
                    timeMs *= 0.001M;
                    remainder = timeMs % 1000.0M;
                    if (Math.Abs(remainder) > 0)
                    {
                        result = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.MillisecondSymbol;
                    }
                    else
                    {
                        // From seconds upward only the smallest non-zero TimeSpan component is
                        // shown, so 3600 s gives "1" with the hour symbol.
                        var t = new TimeSpan((long)(timeInPicoSeconds * ticksPerSecond));
                        if (Math.Abs(t.Seconds) > 0)
                        {
                            result = t.Seconds.ToString(CultureInfo.CurrentCulture) + Resources.SecondSymbol;
                        }
                        else if (Math.Abs(t.Minutes) > 0)
                        {
                            result = t.Minutes.ToString(CultureInfo.CurrentCulture) + Resources.MinuteSymbol;
                        }
                        else if (Math.Abs(t.Hours) > 0)
                        {
                            result = t.Hours.ToString(CultureInfo.CurrentCulture) + Resources.HourSymbol;
                        }
                        else if (Math.Abs(t.Days) > 0)
                        {
                            result = t.Days.ToString(CultureInfo.CurrentCulture) + Resources.DaySymbol;
                        }
                        else
                        {
                            result = 0.ToString(@"g", CultureInfo.CurrentCulture);
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>The pico seconds per second constant.</summary>
    private static readonly decimal picosecondsPerSecond = 1000000000000.0M;

    /// <summary>The ticks per second constant.</summary>
    private static readonly decimal ticksPerSecond = 10000000.0M;
}
