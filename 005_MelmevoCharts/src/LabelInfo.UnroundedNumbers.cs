/*
 * Turns one axis value into a measured label. The constructor picks the text: fixed text, a
 * number, or a time string from ConvertToString and its two time helpers. It measures that text
 * with the tick row's font, and separately measures the part from the decimal separator (or
 * exponent) onward, so callers can split the width into integral and fractional parts. Location is
 * assigned after construction, and the optional icon's hit rectangle is derived from it and tested
 * against the mouse over the Scale.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Properties;

    internal class LabelInfo
    {
        // The position of this label on the axis, a value between 0 and 1
        private readonly double position;

        // The tick definition of the tick row this label is associated with
        private readonly TickDefinition tickDefinition;

        /// <summary>
        /// The whole label measured with the tick row's typeface, size and brush; its Width feeds
        /// IntegralPartWidth.
        /// </summary>
        private readonly FormattedText formattedText;
        /// <summary>
        /// Holds only the tail from the last decimal separator, or from 'e' in Darksim mode; it is
        /// empty text with zero width when neither is found.
        /// </summary>
        private readonly FormattedText formattedFractionText;
        /// <summary>
        /// Not set by the constructor, so it is (0,0) until assigned; both icon rectangles are
        /// derived from it.
        /// </summary>
        private Point location;
        private readonly string id;
        private readonly ImageSource image;

        private readonly Action<ThresholdLineIconClickedEventArgs> imageClickCallBack;

        public LabelInfo(string id, double position, double labelValue, string labelFormat, LabelMode labelMode, AxisMode axisMode, TickDefinition tickDefinition, double roundingFactor = 1.0, ImageSource image = null, Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
        {
            this.id = id;
            this.position = position;
            this.tickDefinition = tickDefinition;
            this.image = image;
            this.imageClickCallBack = imageClickCallBack;

            string labelText;

            // In Text mode the format string is itself the label, and labelValue is ignored.
            if (labelMode == LabelMode.Text)
            {
                labelText = labelFormat;
            }
            else
            {
                labelText = ConvertToString(labelValue, labelFormat, labelMode, axisMode, roundingFactor);
            }

            this.formattedText = new FormattedText(
                labelText,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                tickDefinition.LabelFontTypeface,
                tickDefinition.LabelFontSize,
                tickDefinition.LabelForeground);

            // Measure and store the size of the fractional part of the label string
            int fractionSeparatorIndex = labelText.LastIndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            // Only darksim mode has exponential notation so optimise by not calling LastIndexOf if in Time or Normal modes
            if (fractionSeparatorIndex < 0 && axisMode == AxisMode.Darksim)
            {
                fractionSeparatorIndex = labelText.LastIndexOf('e');
            }

            // Examples: "12.345" with a '.' separator gives ".345"; Darksim "1.5e+05" has a
            // separator and gives ".5e+05"; "2e+05" gives "e+05".
            string fractionText = fractionSeparatorIndex < 0 ? string.Empty : labelText.Substring(fractionSeparatorIndex);

            this.formattedFractionText = new FormattedText(
                fractionText,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                tickDefinition.LabelFontTypeface,
                tickDefinition.LabelFontSize,
                tickDefinition.LabelForeground);
        }

        /// <summary>
        /// true forces the larger icon, false the normal one, and null lets the mouse decide. The
        /// 24×24 rectangle grows 2 px on every side of the 20×20 one, so it stays centred on it.
        /// </summary>
        public Rect GetImageRectangle(Scale scale, bool? requiresLargerIcon)
        {
            if (requiresLargerIcon == true || (!requiresLargerIcon.HasValue && this.IsMouseOver(scale)))
            {
                // Host the larger icon that is 2px bigger in width and height
                return new Rect(new Point(this.Location.X - 2, this.Location.Y - 2), new Size(24, 24));
            }

            return this.ImageRectangle;
        }

        public bool IsMouseOver(Scale scale)
        {
            // The mouse position is taken relative to the scale, so Location must be in the
            // scale's coordinates for this hit test to line up.
            var mousePosition = Mouse.GetPosition(scale);
            return this.ImageRectangle.Contains(mousePosition);
        }

        private Rect ImageRectangle => new Rect(new Point(this.Location.X, this.Location.Y), new Size(20, 20));

        public string Id => this.id;

        public ImageSource Image => this.image;

        public Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack => this.imageClickCallBack;

        public double Position
        {
            get { return this.position; }
        }

        public TickDefinition TickDefinition
        {
            get { return this.tickDefinition; }
        }

        public FormattedText FormattedText
        {
            get { return this.formattedText; }
        }

        public Point Location { get => this.location; set => this.location = value; }

        public double FractionPartWidth => this.formattedFractionText.Width;

        /// <summary>
        /// For "12.345" this is the width of "12"; by construction the two part widths add up to
        /// the full label width.
        /// </summary>
        public double IntegralPartWidth => this.formattedText.Width - this.formattedFractionText.Width;

        /// <summary>
        /// Formatting shared with the constructor. Time axes go to the global or local time helper
        /// depending on the label mode, and other axes use double.ToString with the current
        /// culture.
        /// </summary>
        internal static string ConvertToString(double labelValue, string labelFormat, LabelMode labelMode, AxisMode axisMode, double roundingFactor = 1.0)
        {
            // NaN and Infinity will throw FormatExceptions so return an empty string in that case
            if (double.IsNaN(labelValue) || double.IsInfinity(labelValue))
            {
                return string.Empty;
            }

            string strValue;

            if (axisMode == AxisMode.Time)
            {
                if (labelMode == LabelMode.GlobalTime)
                {
                    strValue = GetGlobalTimeString(labelValue, labelFormat, roundingFactor);
                }
                else
                {
                    strValue = GetLocalTimeString(labelValue, labelFormat);
                }
            }
            else
            {
                // W is not a valid format string so convert to "g"
                var actualStringFormat = labelFormat == "W" ? "g" : labelFormat;
                strValue = labelValue.ToString(actualStringFormat, CultureInfo.CurrentCulture);
            }

            return strValue;
        }

        /// <summary>
        /// Used by GetLocalTimeString to express seconds as whole picoseconds, so 0.0005 s becomes
        /// 500,000,000.
        /// </summary>
        private static readonly decimal picosecondsPerSecond = 1000000000000.0M;

        // A tick is 100 nanoseconds
        private static readonly decimal ticksPerSecond = 10000000.0M;

        /// <summary>
        /// A format starting with W builds a compound duration: days, hours, minutes and seconds,
        /// each followed by its resource symbol, with zero components left out. Any other format
        /// goes through TimeSpan formatting.
        /// </summary>
        private static string GetGlobalTimeString(double labelValue, string labelFormat, double roundingFactor = 1.0)
        {
            // Zero returns early because every component would be omitted and the builder would
            // yield an empty string.
            if (labelValue == 0)
            {
                return "0";
            }

            string strValue;

            if (labelFormat.ToUpperInvariant().StartsWith("W"))
            {
                // Get the custom value
                int digits;

                // "W3" gives 3 digits. A bare "W" or a non-numeric suffix fails to parse and falls
                // back to -1, which means no pre-rounding and an F17 seconds format.
                if (!int.TryParse(labelFormat.ToUpperInvariant().Substring(1), out digits))
                {
                    digits = -1;
                }

                if (digits > 0)
                {
                    // Rounds one place beyond the displayed digits, so W3 keeps four decimals here
                    // before the final F3 formatting.
                    labelValue = Math.Round(labelValue, digits + 1);
                }

                // The span is built from the magnitude, and the sign is added later. The long cast
                // truncates to whole 100 ns ticks, so 3725.5 s becomes 1 hour, 2 minutes and 5
                // seconds, leaving a 0.5 fraction.
                TimeSpan span = new TimeSpan((long)((decimal)Math.Abs(labelValue) * ticksPerSecond));

                // The precision here is limited by the resolution of the message, i.e. 0.0000001 seconds
                var fraction = Math.Abs(labelValue) - Math.Floor(span.TotalSeconds);

                // roundingFactor sets the step for the fraction: 1000 rounds to milliseconds, the
                // default 1 rounds to whole seconds, and zero or below leaves it unrounded.
                if (roundingFactor > 0)
                {
                    fraction = Math.Round(fraction * roundingFactor) / roundingFactor;
                }

                // A fraction that rounds up to a whole second is carried into the larger components.
                if (fraction >= 1)
                {
                    // Example: 59.9996 s with factor 1000 rounds the fraction to 1, so span
                    // becomes one minute and the seconds part is then omitted.
                    span = span.Add(TimeSpan.FromSeconds(1));
                    fraction = 0;
                }

                StringBuilder sb = new StringBuilder(22);

                if (labelValue < 0)
                {
                    sb.Append(CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
                }

                // Each component is written only when positive, so 1 day and 5 s shows no hour or
                // minute part.
                if (span.Days > 0)
                {
                    sb.Append(span.Days.ToString(CultureInfo.CurrentCulture) + Resources.DaySymbol);
                }

                if (span.Hours > 0)
                {
                    sb.Append(span.Hours.ToString(CultureInfo.CurrentCulture) + Resources.HourSymbol);
                }

                if (span.Minutes > 0)
                {
                    sb.Append(span.Minutes.ToString(CultureInfo.CurrentCulture) + Resources.MinuteSymbol);
                }

                double seconds = span.Seconds + fraction;

                if (seconds > 0)
                {
                    // Continuing the 3725.5 s example, W3 formats 5.5 as "5.500", which the
                    // trimming below reduces to "5.5"; "5.000" loses its separator too and becomes
                    // "5" (in a culture using '.').
                    string timeFormat = digits >= 0 ? "F" + digits.ToString() : "F17";

                    string secondsString = seconds.ToString(timeFormat, CultureInfo.CurrentCulture);

                    // Trimming only when a separator is present keeps zeros that belong to whole
                    // numbers, such as the 0 in "10".
                    if (secondsString.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    {
                        secondsString = secondsString.TrimEnd('0');
                        secondsString = secondsString.TrimEnd(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray());
                    }

                    sb.Append(secondsString + Resources.SecondSymbol);
                }

                strValue = sb.ToString();
            }
            else
            {
                // Get the standard timespan value - only 3 decimal places will be displayed in this situation
                TimeSpan span = new TimeSpan((long)((decimal)labelValue * ticksPerSecond));

                // TimeSpan.ToString throws FormatException for a format it does not accept; a
                // negative labelValue gives a negative span here.
                strValue = span.ToString(labelFormat, CultureInfo.CurrentCulture);
            }

            return strValue;
        }

        /// <summary>
        /// Shows the value in a single unit. It uses the smallest of picoseconds, nanoseconds,
        /// microseconds and milliseconds whose remainder below 1000 is nonzero, and otherwise the
        /// first nonzero of seconds, minutes, hours and days. labelFormat is not read.
        /// </summary>
        private static string GetLocalTimeString(double labelValue, string labelFormat)
        {
            string strValue;

            decimal timeToDisplay = (decimal)labelValue;

            // Display in the most appropriate time format
            decimal pico = timeToDisplay * picosecondsPerSecond;
            // Example: 0.0005 s is 500,000,000 ps. The ps and ns remainders are 0, so the µs
            // remainder 500 is shown with the microsecond symbol.
            decimal remainder = pico % 1000.0M;

            if (Math.Abs(remainder) > 0.0M)
            {
                strValue = ((long)remainder).ToString(CultureInfo.CurrentCulture) + Resources.PicosecondSymbol;
            }
            else
            {
                pico *= 0.001M;
                remainder = pico % 1000.0M;

                if (Math.Abs(remainder) > 0)
                {
                    strValue = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.NanosecondSymbol;
                }
                else
                {
                    pico *= 0.001M;
                    remainder = pico % 1000.0M;

                    if (Math.Abs(remainder) > 0)
                    {
                        strValue = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.MicrosecondSymbol;
                    }
                    else
                    {
                        pico *= 0.001M;
                        remainder = pico % 1000.0M;

                        if (Math.Abs(remainder) > 0)
                        {
                            strValue = ((int)remainder).ToString(CultureInfo.CurrentCulture) + Resources.MillisecondSymbol;
                        }
                        else
                        {
                            // Get the standard timespan value - only 3 decimal places will be displayed in this situation
                            TimeSpan span = new TimeSpan((long)(timeToDisplay * ticksPerSecond));

                            // Reached only for a whole number of seconds. For example, 120 s has
                            // Seconds 0, so it shows 2 with the minute symbol.
                            if (Math.Abs(span.Seconds) > 0)
                            {
                                strValue = span.Seconds.ToString(CultureInfo.CurrentCulture) + Resources.SecondSymbol;
                            }

                            else if (Math.Abs(span.Minutes) > 0)
                            {
                                strValue = span.Minutes.ToString(CultureInfo.CurrentCulture) + Resources.MinuteSymbol;
                            }

                            else if (Math.Abs(span.Hours) > 0)
                            {
                                strValue = span.Hours.ToString(CultureInfo.CurrentCulture) + Resources.HourSymbol;
                            }

                            else if (Math.Abs(span.Days) > 0)
                            {
                                strValue = span.Days.ToString(CultureInfo.CurrentCulture) + Resources.DaySymbol;
                            }

                            else
                            {
                                // Only zero reaches here; it is shown as "0" in the current
                                // culture.
                                strValue = 0.ToString("g", CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }
            }

            return strValue;
        }
    }
}
