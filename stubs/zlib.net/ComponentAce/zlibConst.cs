// Stands in for ComponentAce zlib.net (zlibConst): the compression levels and flush modes its callers use.
namespace ComponentAce.Compression.Libs.zlib
{
    public class zlibConst
    {
        public const int Z_NO_FLUSH = 0;
        public const int Z_FULL_FLUSH = 3;
        public const int Z_BEST_COMPRESSION = 9;
    }
}
