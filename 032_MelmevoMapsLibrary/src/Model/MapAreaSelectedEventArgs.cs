/*
 * Event payload for a selected map area. It holds two corner coordinates plus the inverted and
 * zoom-to-fit flags, all as readonly fields set once by the constructor.
 */
using Melmevo.Geodetics;
using System;

namespace Melmevo.MapsLibrary.Model
{
    public class MapAreaSelectedEventArgs : EventArgs
    {
        public readonly Geodetic TopLeft;
        public readonly Geodetic BottomRight;
        public readonly bool Inverted;
        public readonly bool ZoomToFit;
       
        public MapAreaSelectedEventArgs(Geodetic topLeft, Geodetic bottomRight, bool inverted, bool zoomToFit)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
            Inverted = inverted;
            ZoomToFit = zoomToFit;
        }
    }
}
