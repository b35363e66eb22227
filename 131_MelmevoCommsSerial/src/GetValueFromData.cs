/*
 * Decodes big-endian byte lists into an int, float, UTF-8 string or Version; a list of the wrong
 * length gives 0, an empty string or a default Version.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.DataSource;

namespace Melmevo.Comms.Serial
{
    static class GetValueFromData
    {
        internal static int AsInteger(this List<byte> @this)
        {
            int result = 0;
            // Only 1 to 4 bytes are decoded; for example [0x01,0x02] gives 0x0102 = 258, and five
            // bytes give 0.
            if (@this.Count > 0 && @this.Count <= 4)
            {
                for (int index = 0; index < @this.Count; index++)
                {
                    result <<= 8;
                    result |= @this[index];
                }
            }
            return result;
        }

        internal static float AsFloat(this List<byte> @this)
        {
            if (@this.Count == 4)
            {
                // The four bytes are packed as a big-endian integer and then read back through
                // Union as the float.
                var union = new Union();
                union.temp = @this.AsInteger();
                return union.data;
            }
            return 0;
        }

        internal static string AsString(this List<byte> @this)
        {
            return @this.Count > 0 ? Encoding.UTF8.GetString(@this.ToArray()) : "";
        }

        internal static System.Version AsVersion(this List<byte> @this)
        {
            // Bytes 0 and 1 give major and minor, and bytes 2 and 3 form the build; for example
            // [1,2,0x01,0x03] gives 1.2.259.
            return @this.Count == 4 ? new System.Version(@this[0], @this[1], @this[2] << 8 | @this[3]) : new System.Version();
        }
    }
}
