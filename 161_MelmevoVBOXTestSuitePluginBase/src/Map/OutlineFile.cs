/*
 * Holds one map outline or point file: an identifier, a caption, its lat/long and XY locations, a
 * geodetic reference, a display colour and flags fixed at construction. Setting Colour raises
 * change notifications for both Colour and Background, so WPF bindings also refresh the brush.
 * UtcTimes and Lags can be assigned after construction, and they must be index-aligned with
 * Locations. GetPositionAt and GetLagSecondsAt then binary-search the bracketing pair of fixes and
 * interpolate linearly between them. Both return null when the series is missing, has fewer than
 * two entries, differs in length, or does not cover the requested time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class OutlineFile : INotifyPropertyChanged
    {
        private string id;
        private string caption;
        private List<Melmevo.WPF.Controls.LatLongAndXY> locations;
        private Color colour;
        private Melmevo.Geodetics.Geodetic reference;
        private bool colourPreAssigned;
        private bool showCaptionOnMap;
        private bool addedByPlugin;
        private bool isWgs84Points;
        private double? pointHeading;
        private bool isPointFile;
        public OutlineFile(string id, string caption, List<Melmevo.WPF.Controls.LatLongAndXY> locations, Melmevo.Geodetics.Geodetic reference, Color colour = default, bool showCaptionOnMap = false, bool addedByPlugin = false, bool isWgs84Points = false, bool ispointfile = false, double? pointheading = null, string sessionKey = null)
        {
            this.id = id;
            this.caption = caption;
            this.locations = locations;
            this.reference = reference;
            this.colour = colour;
            // Only a colour other than default(Color) counts as preassigned, so a caller who
            // explicitly passes the default value is treated the same as one who passes nothing.
            this.colourPreAssigned = this.colour != default(Color);
            this.showCaptionOnMap = showCaptionOnMap;
            this.addedByPlugin = addedByPlugin;
            this.isWgs84Points = isWgs84Points;
            this.isPointFile = ispointfile;
            this.pointHeading = pointheading;
            this.SessionKey = sessionKey;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }
        internal bool IsWGS84Points
        {
            get
            {
                return isWgs84Points;
            }
        }

        public bool AddedByPlugin
        {
            get
            {
                return addedByPlugin;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
        }

        public bool ShowCaptionOnMap
        {
            get
            {
                return showCaptionOnMap;
            }
            internal set
            {
                showCaptionOnMap = value;
            }
        }

        public bool IsPointFile
        {
            get { return isPointFile; }
        }

        public double? PointHeading
        {
            get { return pointHeading; }
        }

        public List<Melmevo.WPF.Controls.LatLongAndXY> Locations
        {
            get
            {
                return locations;
            }
        }

        public Melmevo.Geodetics.Geodetic Reference
        {
            get
            {
                return reference;
            }
        }

        public Color Colour
        {
            get
            {
                return colour;
            }
            internal set
            {
                colour = value;
                // Background is built from colour on each read, so it must be notified here too or
                // bound brushes would keep the old colour.
                PropertyChanged.Raise(this, "Colour");
                PropertyChanged.Raise(this, "Background");
            }
        }
        public bool ColourPreAssigned
        {
            get
            {
                return colourPreAssigned;
            }
            internal set
            {
                colourPreAssigned = value;
            }
        }

        public System.Windows.Media.Brush Background
        {
            get
            {
                // A new brush is created on every read and never cached, which is why the Colour
                // setter raises a notification for Background.
                return new System.Windows.Media.SolidColorBrush(colour);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Identifier of the session that added this outline or answer file.
        /// </summary>
        public string SessionKey { get; }

        /// <summary>
        /// Per-fix UTC time for the locations. Must align with Locations.
        /// </summary>
        public List<double> UtcTimes { get; set; }

        /// <summary>
        /// Per-fix lag (seconds) for the locations. Must align with Locations.
        /// </summary>
        public List<double> Lags { get; set; }

        /// <summary>
        /// Linearly interpolates the lat/long and XY position at the given UTC time.
        /// Returns null outside the data range or when this outline has no time association.
        /// </summary>
        public Melmevo.WPF.Controls.LatLongAndXY? GetPositionAt(double utcTime)
        {
            // Without UtcTimes the outline has no time association, so there is nothing to
            // interpolate.
            if (UtcTimes == null || locations == null)
            {
                return null;
            }

            var n = UtcTimes.Count;
            // At least two fixes are needed to form a segment, and equal counts ensure that
            // indices lo and hi refer to the same fix in both lists.
            if (n < 2 || n != locations.Count)
            {
                return null;
            }

            // Both endpoints are inclusive and there is no extrapolation. The search below assumes
            // that UtcTimes is in ascending order.
            if (utcTime < UtcTimes[0] || utcTime > UtcTimes[n - 1])
            {
                return null;
            }

            var lo = 0;
            var hi = n - 1;
            // The loop keeps UtcTimes[lo] <= utcTime and stops when hi == lo + 1. For times {0,
            // 10, 20} and utcTime 15, the first step has mid = 1, so lo becomes 1 and the bracket
            // is 10..20. When utcTime equals the last time, lo ends at n-2 and hi at n-1.
            while (hi - lo > 1)
            {
                var mid = (lo + hi) / 2;
                if (UtcTimes[mid] <= utcTime)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            var t0 = UtcTimes[lo];
            var t1 = UtcTimes[hi];
            var p0 = locations[lo];
            // A repeated or non-increasing timestamp would give a zero or negative span, so the
            // earlier fix is returned as is instead of dividing.
            if (t1 <= t0)
            {
                return p0;
            }

            // With t0 = 10, t1 = 20 and utcTime = 15, frac is 0.5, and it always lies between 0
            // and 1.
            var frac = (utcTime - t0) / (t1 - t0);
            var p1 = locations[hi];

            Melmevo.Geodetics.Geodetic? latLong = null;
            // Each component is interpolated on its own and only when both neighbouring fixes
            // carry a lat/long; otherwise the result has a null lat/long.
            if (p0.LatLong is Melmevo.Geodetics.Geodetic g0 && p1.LatLong is Melmevo.Geodetics.Geodetic g1)
            {
                latLong = new Melmevo.Geodetics.Geodetic(
                    g0.Latitude + frac * (g1.Latitude - g0.Latitude),
                    g0.Longitude + frac * (g1.Longitude - g0.Longitude),
                    g0.Altitude + frac * (g1.Altitude - g0.Altitude));
            }

            Melmevo.Geodetics.LocalTangentPlane? xy = null;
            // The XY part follows the same rule, independent of whether a lat/long was produced.
            if (p0.XYPoint is Melmevo.Geodetics.LocalTangentPlane x0 && p1.XYPoint is Melmevo.Geodetics.LocalTangentPlane x1)
            {
                xy = new Melmevo.Geodetics.LocalTangentPlane(
                    x0.North + frac * (x1.North - x0.North),
                    x0.East + frac * (x1.East - x0.East),
                    x0.Down + frac * (x1.Down - x0.Down));
            }

            return new Melmevo.WPF.Controls.LatLongAndXY(latLong, xy, null);
        }

        public double? GetLagSecondsAt(double utcTime)
        {
            // Lags are checked for alignment with UtcTimes only, not with Locations.
            if (UtcTimes == null || Lags == null)
            {
                return null;
            }

            var n = UtcTimes.Count;
            if (n < 2 || n != Lags.Count)
            {
                return null;
            }

            if (utcTime < UtcTimes[0] || utcTime > UtcTimes[n - 1])
            {
                return null;
            }

            var lo = 0;
            var hi = n - 1;
            while (hi - lo > 1)
            {
                var mid = (lo + hi) / 2;
                if (UtcTimes[mid] <= utcTime)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            var t0 = UtcTimes[lo];
            var t1 = UtcTimes[hi];
            // When timestamps repeat, the lag of the earlier fix is returned.
            if (t1 <= t0)
            {
                return Lags[lo];
            }

            var frac = (utcTime - t0) / (t1 - t0);
            // With lags of 0.2 s and 0.4 s and a frac of 0.5, the result is 0.3 s.
            return Lags[lo] + frac * (Lags[hi] - Lags[lo]);
        }
    }
}
