// Stand-in for WriteableBitmapEx (not served): lines, polylines, ellipse outlines and filled ellipses drawn into a
// 32-bit WriteableBitmap; pixels outside the bitmap are left out.
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>Makes every pixel transparent.</summary>
        public static void Clear(this WriteableBitmap bitmap)
        {
            Draw(bitmap, pixels => Array.Clear(pixels, 0, pixels.Length));
        }

        public static void DrawLine(this WriteableBitmap bitmap, double x1, double y1, double x2, double y2, Color color, LineDrawingMode mode, double thickness)
        {
            Draw(bitmap, pixels => Line(pixels, bitmap.PixelWidth, bitmap.PixelHeight, (int)x1, (int)y1, (int)x2, (int)y2, ToPixel(color), thickness));
        }

        /// <summary>Joins the points given as x, y pairs in turn.</summary>
        public static void DrawPolyline(this WriteableBitmap bitmap, int[] points, Color color, LineDrawingMode mode, double thickness)
        {
            Draw(bitmap, pixels =>
            {
                for (int i = 2; i + 1 < points.Length; i += 2)
                {
                    Line(pixels, bitmap.PixelWidth, bitmap.PixelHeight, points[i - 2], points[i - 1], points[i], points[i + 1], ToPixel(color), thickness);
                }
            });
        }

        /// <summary>The outline of the ellipse inside the box from (x1, y1) to (x2, y2).</summary>
        public static void DrawEllipse(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            Draw(bitmap, pixels =>
            {
                double cx = (x1 + x2) / 2.0, cy = (y1 + y2) / 2.0, rx = Math.Abs(x2 - x1) / 2.0, ry = Math.Abs(y2 - y1) / 2.0;
                int steps = Math.Max(8, (int)(4 * (rx + ry)));
                for (int i = 0; i < steps; i++)
                {
                    double angle = 2 * Math.PI * i / steps;
                    Plot(pixels, bitmap.PixelWidth, bitmap.PixelHeight, (int)Math.Round(cx + rx * Math.Cos(angle)), (int)Math.Round(cy + ry * Math.Sin(angle)), ToPixel(color), 1);
                }
            });
        }

        /// <summary>The filled ellipse of radii (xr, yr) centred on (xc, yc).</summary>
        public static void FillEllipseCentered(this WriteableBitmap bitmap, int xc, int yc, int xr, int yr, Color color)
        {
            Draw(bitmap, pixels =>
            {
                for (int y = -yr; y <= yr; y++)
                {
                    for (int x = -xr; x <= xr; x++)
                    {
                        if ((double)x * x * yr * yr + (double)y * y * xr * xr <= (double)xr * xr * yr * yr)
                        {
                            Plot(pixels, bitmap.PixelWidth, bitmap.PixelHeight, xc + x, yc + y, ToPixel(color), 1);
                        }
                    }
                }
            });
        }

        /// <summary>Holds the bitmap's back buffer locked until disposed.</summary>
        public static BitmapContext GetBitmapContext(this WriteableBitmap bitmap)
        {
            return new BitmapContext(bitmap);
        }

        /// <summary>Joins the points given as x, y pairs in turn with a one pixel line (not smoothed here).</summary>
        public static void DrawPolylineWu(this WriteableBitmap bitmap, Collections.Generic.IEnumerable<double> points, Color color)
        {
            DrawPolylineThickWu(bitmap, points, color, 1.0);
        }

        /// <summary>Joins the points given as x, y pairs in turn with a line of the given width (not smoothed here).</summary>
        public static void DrawPolylineThickWu(this WriteableBitmap bitmap, Collections.Generic.IEnumerable<double> points, Color color, double thickness)
        {
            int[] rounded = Linq.Enumerable.ToArray(Linq.Enumerable.Select(points, p => (int)Math.Round(p)));
            DrawPolyline(bitmap, rounded, color, LineDrawingMode.Bresenham, thickness);
        }

        /// <summary>A filled circle of the given radius round (x, y).</summary>
        public static void FillCircleWu(this WriteableBitmap bitmap, double x, double y, double radius, Color color)
        {
            Draw(bitmap, pixels =>
            {
                int r = (int)Math.Ceiling(radius);
                for (int py = (int)y - r; py <= (int)y + r; py++)
                {
                    for (int px = (int)x - r; px <= (int)x + r; px++)
                    {
                        if ((px - x) * (px - x) + (py - y) * (py - y) <= radius * radius)
                        {
                            Plot(pixels, bitmap.PixelWidth, bitmap.PixelHeight, px, py, ToPixel(color), 1);
                        }
                    }
                }
            });
        }

        private static void Draw(WriteableBitmap bitmap, Action<int[]> paint)
        {
            int width = bitmap.PixelWidth, height = bitmap.PixelHeight;
            var pixels = new int[width * height];
            var rect = new Int32Rect(0, 0, width, height);
            bitmap.CopyPixels(rect, pixels, width * 4, 0);
            paint(pixels);
            bitmap.WritePixels(rect, pixels, width * 4, 0);
        }

        private static int ToPixel(Color color)
        {
            int a = color.A;
            return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
        }

        private static void Line(int[] pixels, int width, int height, int x0, int y0, int x1, int y1, int pixel, double thickness)
        {
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, error = dx + dy;
            while (true)
            {
                Plot(pixels, width, height, x0, y0, pixel, thickness);
                if (x0 == x1 && y0 == y1)
                {
                    return;
                }
                int twice = 2 * error;
                if (twice >= dy)
                {
                    error += dy;
                    x0 += sx;
                }
                if (twice <= dx)
                {
                    error += dx;
                    y0 += sy;
                }
            }
        }

        private static void Plot(int[] pixels, int width, int height, int x, int y, int pixel, double thickness)
        {
            int size = Math.Max(1, (int)Math.Round(thickness)), start = -(size - 1) / 2;
            for (int py = y + start; py < y + start + size; py++)
            {
                for (int px = x + start; px < x + start + size; px++)
                {
                    if (px >= 0 && py >= 0 && px < width && py < height)
                    {
                        pixels[py * width + px] = pixel;
                    }
                }
            }
        }
    }
}
