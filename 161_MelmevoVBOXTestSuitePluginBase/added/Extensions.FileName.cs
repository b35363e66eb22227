using System.IO;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>
        /// The text without the characters a file name may not hold, so that it can name a file or a column.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(this string text)
        {
            if (text == null)
            {
                return null;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(text.Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
