// Stand-in for the QuaneniaSoftware.Editors.Wpf library (QuaneniaSoftware.Windows.Controls.Editors): an edit box
// for a time of day in the current culture's long time format (the value is a DateTime whose time part counts).
using System;
using System.Globalization;

namespace QuaneniaSoftware.Windows.Controls.Editors
{
    public class TimeEditBox : PartEditBoxBase<DateTime>
    {
        protected override bool TryConvertFromString(string textToConvert, bool canCoerce, out DateTime? value)
        {
            if (string.IsNullOrWhiteSpace(textToConvert))
            {
                value = null;
                return true;
            }

            if (DateTime.TryParse(textToConvert, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out DateTime result))
            {
                value = result;
                return true;
            }

            value = null;
            return false;
        }

        protected override string ConvertToString(DateTime? value) =>
            value?.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
