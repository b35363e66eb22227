// Stand-in for the QuaneniaSoftware.Editors.Wpf library (QuaneniaSoftware.Windows.Controls.Editors): an edit box
// for a date in the current culture's short date format.
using System;
using System.Globalization;

namespace QuaneniaSoftware.Windows.Controls.Editors
{
    public class DateEditBox : PartEditBoxBase<DateTime>
    {
        protected override bool TryConvertFromString(string textToConvert, bool canCoerce, out DateTime? value)
        {
            if (string.IsNullOrWhiteSpace(textToConvert))
            {
                value = null;
                return true;
            }

            if (DateTime.TryParse(textToConvert, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result))
            {
                value = result.Date;
                return true;
            }

            value = null;
            return false;
        }

        protected override string ConvertToString(DateTime? value) =>
            value?.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
