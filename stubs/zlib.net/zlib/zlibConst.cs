// Stands in for ComponentAce zlib.net: the same zlibConst under its short namespace "zlib".
namespace zlib
{
    public class zlibConst : ComponentAce.Compression.Libs.zlib.zlibConst
    {
    }
}
