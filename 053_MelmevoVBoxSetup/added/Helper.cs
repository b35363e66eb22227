using System.Text;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Text to and from the byte blocks the CAN modules send a channel's name and units in.
    /// </summary>
    internal static partial class Helper
    {
        /// <summary>The text as ASCII bytes, one per character (callers pad or cut to their block).</summary>
        internal static byte[] StringToByteArray(string text)
        {
            return Encoding.ASCII.GetBytes(text ?? string.Empty);
        }

        /// <summary>The bytes as ASCII text, every byte kept (callers trim the padding).</summary>
        internal static string ByteArrayToString(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }
    }
}
