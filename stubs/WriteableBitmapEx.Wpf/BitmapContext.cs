// Stand-in for WriteableBitmapEx (not served): keeps a bitmap's back buffer locked while it is drawn on.
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            bitmap.Lock();
        }

        public void Dispose()
        {
            bitmap?.Unlock();
        }
    }
}
