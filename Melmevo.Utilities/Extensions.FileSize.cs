using System.Globalization;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// A size in bytes as text in the largest unit (of 1024) that keeps it at one or more:
        /// 900 gives "900 bytes", 1536 gives "1.5 KB".
        /// </summary>
        public static string ToFileSizeString(this long bytes)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return unit == 0
                ? string.Format(CultureInfo.CurrentCulture, "{0} {1}", bytes, units[0])
                : string.Format(CultureInfo.CurrentCulture, "{0:0.#} {1}", size, units[unit]);
        }
    }
}
