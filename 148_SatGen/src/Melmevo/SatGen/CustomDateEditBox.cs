using System;
using System.Globalization;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.Editors;
using Melmevo.WPF.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Custom <see cref="DateEditBox"/> to use in the <see cref="DecoratedTimeDateTextBox"/> control
    /// </summary>
    public class CustomDateEditBox : DateEditBox
    {

        /// <summary>
        /// Custom method to parse the DateEditBox text into a date value
        /// </summary>
        /// <param name="textToConvert">Text to parse</param>
        /// <param name="canCoerce">Passed on to the base conversion</param>
        /// <param name="value">The date from converting</param>
        /// <returns>Whether the parsing was successful or not.</returns>
        protected override bool TryConvertFromString(string textToConvert, bool canCoerce, out DateTime? value)
        {
            DateTime result;
            // A short date pattern ending in " (ddd)" would demand the day name in the input.
            // Dropping it accepts the bare date, e.g. "dd/MM/yyyy (ddd)" becomes "dd/MM/yyyy". Any
            // other text falls through to the base conversion.
            if (DateTime.TryParseExact(textToConvert, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace(" (ddd)", ""), CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out result))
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
