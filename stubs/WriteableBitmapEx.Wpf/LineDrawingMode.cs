// Stand-in for WriteableBitmapEx (not served): how a line is drawn. This stand-in draws every
// mode the same way (a square pen of the given thickness along the Bresenham path).
namespace System.Windows.Media
{
    public enum LineDrawingMode
    {
        Bresenham,
        NoDots,
        HighQuality,
        BitBlt,
    }
}
