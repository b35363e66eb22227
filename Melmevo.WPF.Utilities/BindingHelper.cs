using System;
using System.Globalization;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Helpers for values that reach converters through bindings.
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Reads a bound value (number, or text such as a Tag of "15") as a double; null when it is
        /// missing or not a number.
        /// </summary>
        public static double? ConvertToDouble(this object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case double d:
                    return d;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : (double?)null;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDouble(CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }
    }
}
