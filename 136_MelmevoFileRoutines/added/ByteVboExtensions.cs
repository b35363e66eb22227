using System.Globalization;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// VBO text of byte-sized channels (satellites, status flags): three digits, e.g. 8 is "008".
    /// </summary>
    public static class ByteVboExtensions
    {
        public static string ToVboString(this byte value) => value.ToString("000", CultureInfo.InvariantCulture);
    }
}
