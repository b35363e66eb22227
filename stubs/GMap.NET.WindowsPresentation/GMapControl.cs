// Stand-in for GMap.NET.WindowsPresentation (not served): the map control. It downloads and draws
// no tiles, but keeps the view (centre, zoom, size) and converts between control pixels and
// latitude/longitude with the provider's Mercator projection, so overlays drawn on it line up.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GMap.NET.MapProviders;
using GMap.NET.Projections;

namespace GMap.NET.WindowsPresentation
{
    public enum ScaleModes
    {
        Integer,
        ScaleUp,
        ScaleDown,
        Dynamic,
    }

    public delegate void MapDrag();

    /// <summary>Where a mouse-wheel zoom keeps its focus.</summary>
    public enum MouseWheelZoomType
    {
        MousePositionAndCenter,
        MousePositionWithoutCenter,
        ViewCenter,
    }

    public class GMapControl : ItemsControl, IDisposable
    {
        private double zoom;

        /// <summary>Raised while the user drags the map.</summary>
        public event MapDrag OnMapDrag;

        public GMapProvider MapProvider { get; set; } = GoogleMapProvider.Instance;

        /// <summary>The latitude/longitude at the centre of the control.</summary>
        public PointLatLng Position { get; set; }

        public PointLatLng CenterPosition => Position;

        public int MinZoom { get; set; }

        public int MaxZoom { get; set; } = 24;

        public double Zoom
        {
            get => zoom;
            set => zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
        }

        public ScaleModes ScaleMode { get; set; }

        public bool ShowCenter { get; set; } = true;

        public bool CanDragMap { get; set; } = true;

        /// <summary>The mouse button that drags the map.</summary>
        public MouseButton[] DragButton { get; set; } = { MouseButton.Right };

        public bool MouseWheelZoomEnabled { get; set; } = true;

        public MouseWheelZoomType MouseWheelZoomType { get; set; } = MouseWheelZoomType.MousePositionAndCenter;

        public bool IgnoreMarkerOnMouseWheel { get; set; }

        public bool AllowAreaSelectionWithNonDragMouseButton { get; set; }

        public bool EnableAutomaticAreaSelection { get; set; } = true;

        public bool EnableAutomaticAreaZoom { get; set; } = true;

        /// <summary>Modifier keys that, held with the drag button, select an area.</summary>
        public ModifierKeys[] AreaSelectionModifierKeys { get; set; } = { ModifierKeys.Alt };

        /// <summary>Modifier keys that, held with the drag button, zoom to an area.</summary>
        public ModifierKeys[] AreaZoomModifierKeys { get; set; } = { ModifierKeys.Alt };

        /// <summary>The folder the tile cache is kept in.</summary>
        public string CacheLocation { get; set; }

        /// <summary>The shared map settings (where tiles come from).</summary>
        public GMaps Manager => GMaps.Instance;

        private MercatorProjection Projection => (MapProvider ?? GoogleMapProvider.Instance).Projection;

        private void CentrePixel(out double x, out double y)
        {
            Projection.FromLatLngToPixel(Position.Lat, Position.Lng, Zoom, out x, out y);
        }

        /// <summary>The control pixel of a latitude/longitude.</summary>
        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            CentrePixel(out double cx, out double cy);
            Projection.FromLatLngToPixel(point.Lat, point.Lng, Zoom, out double x, out double y);
            return new GPoint((long)Math.Round(x - cx + ActualWidth / 2), (long)Math.Round(y - cy + ActualHeight / 2));
        }

        /// <summary>The latitude/longitude under a control pixel.</summary>
        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            CentrePixel(out double cx, out double cy);
            return Projection.FromPixelToLatLng(cx + x - ActualWidth / 2, cy + y - ActualHeight / 2, Zoom);
        }

        /// <summary>Moves the map content by a number of pixels (the centre moves the other way).</summary>
        public void Offset(int x, int y)
        {
            CentrePixel(out double cx, out double cy);
            Position = Projection.FromPixelToLatLng(cx - x, cy - y, Zoom);
        }

        /// <summary>
        /// Sets the largest whole zoom level at which the area fits in the control; false when the
        /// control has no size yet.
        /// </summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return false;
            }
            for (int level = MaxZoom; level >= MinZoom; level--)
            {
                Projection.FromLatLngToPixel(rect.Top, rect.Left, level, out double left, out double top);
                Projection.FromLatLngToPixel(rect.Bottom, rect.Right, level, out double right, out double bottom);
                if (right - left <= ActualWidth && bottom - top <= ActualHeight)
                {
                    Zoom = level;
                    return true;
                }
            }
            Zoom = MinZoom;
            return true;
        }
    
        /// <summary>Stops the control's work; it has no tile loader or timers to stop here.</summary>
        public void Dispose()
        {
        }
    }
}
