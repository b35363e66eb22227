/*
 * Joins four spinner values into one uint for IPAddressSpinner and splits one back into four ints,
 * using BitConverter's machine byte order both ways so the two round-trip.
 */
namespace Melmevo.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    internal class IntToIPAddressConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 4)
            {
                return 0U;
            }

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = ConvertToByte(values[i]);
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (!(value is uint))
            {
                return new object[] { 0, 0, 0, 0 };
            }

            return BitConverter.GetBytes((uint)value)
                               .Select(b => (object)(int)b)
                               .ToArray();
        }

        private static byte ConvertToByte(object value)
        {
            // TryParse leaves result at 0 on failure, so null, text, or values above 255 such as
            // 256 become 0.
            byte.TryParse(value?.ToString(), out var result);
            return result;
        }
    }
}
