// Stands in for ComponentAce zlib.net: the same ZOutputStream under its short namespace "zlib".
using System.IO;

namespace zlib
{
    public class ZOutputStream : ComponentAce.Compression.Libs.zlib.ZOutputStream
    {
        public ZOutputStream(Stream output) : base(output) { }

        public ZOutputStream(Stream output, int level) : base(output, level) { }
    }
}
