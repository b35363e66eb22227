using System;
using System.Globalization;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.Editors;
using Melmevo.WPF.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Custom <see cref="TimeEditBox"/> to use in the <see cref="DecoratedTimeDateTextBox"/> control
    /// </summary>
    public class CustomTimeEditBox : TimeEditBox
    {
        /// <summary>
        /// Custom method to parse the TimeEditBox text into a time value
        /// </summary>
        /// <param name="textToConvert">Text to parse</param>
        /// <param name="canCoerce">Passed on to the base conversion</param>
        /// <param name="value">The time from converting</param>
        /// <returns>Whether the parsing was successful or not.</returns>
        protected override bool TryConvertFromString(string textToConvert, bool canCoerce, out DateTime? value)
        {
            // The AM/PM designator is removed so the bare time is tried first, e.g. "h:mm:ss tt"
            // becomes "h:mm:ss". Patterns without " tt" are left unchanged.
            string format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace(" tt","");
            DateTime result;
            // NoCurrentDateDefault gives time-only input the date part of DateTime.MinValue
            // instead of today. With an "h" pattern and no designator, "3:15:00" reads as 03:15.
            if (DateTime.TryParseExact(textToConvert, format, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out result))
            {
                value = result;
                return true;
            }

            // Full designator, e.g. "3:15:00 PM" gives 15:15.
            if (DateTime.TryParseExact(textToConvert, $"{format} tt", CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out result))
            {
                value = result;
                return true;
            }

            // Single-character designator, e.g. "3:15:00 P".
            if (DateTime.TryParseExact(textToConvert, $"{format} t", CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out result))
            {
                value = result;
                return true;
            }
            return base.TryConvertFromString(textToConvert, canCoerce, out value);
        }

        /// <summary>
        /// Overrides the keyup behaviour on the editbox to clear focus when the enter key is pressed
        /// </summary>
        /// <param name="e">Key Arguments</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Base handling runs first so the base control sees Enter before focus is dropped.
            base.OnKeyUp(e);

            if (e.Key == Key.Enter)
            {
                Keyboard.ClearFocus();
            }
        }
    }
}
