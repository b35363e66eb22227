/*
 * Extends SplitPoint with mutable per-gate values: two end points (X1/Y1 and X2/Y2), M, M2, C2, a
 * last gate time and a first-time-round flag. Each is exposed through a plain get/set property
 * with no checks. The constructor only forwards its arguments to SplitPoint, so every added value
 * starts at 0 or false until a caller sets it.
 */
using Melmevo.DataSource;
using System;

namespace Melmevo.LapTiming
{
    internal class VirtualGate : SplitPoint
    {
        private double m;
        private double m2;
        private double c2;
        private double lastGateTime;
        private double x1;
        private double y1;
        private double x2;
        private double y2;
        private bool firstTimeRound;

        public bool FirstTimeRound
        {
            get { return firstTimeRound; }
            set { firstTimeRound = value; }
        }
        public double Y2
        {
            get { return y2; }
            set { y2 = value; }
        }
        public double X2
        {
            get { return x2; }
            set { x2 = value; }
        }
        public double Y1
        {
            get { return y1; }
            set { y1 = value; }
        }
        public double X1
        {
            get { return x1; }
            set { x1 = value; }
        }
        public double LastGateTime
        {
            get { return lastGateTime; }
            set { lastGateTime = value; }
        }
        public double C2
        {
            get { return c2; }
            set { c2 = value; }
        }
        public double M2
        {
            get { return m2; }
            set { m2 = value; }
        }
        public double M
        {
            get { return m; }
            set { m = value; }
        }

        public VirtualGate(SplitType Type, string Name, LongitudeMinutes longNow, LatitudeMinutes latNow, LongitudeMinutes longOld, LatitudeMinutes latOld)
            : base(Type, Name, longNow, latNow, longOld, latOld)
        {
        }
    }

    internal static class VirtualGates
    {
        /// <summary>
        /// Static, so one array is shared by every user of VirtualGates. It starts empty rather
        /// than null, and the setter replaces the whole array, so code holding the old reference
        /// keeps the old gates.
        /// </summary>
        static VirtualGate[] info = new VirtualGate[0];

        internal static VirtualGate[] Info
        {
            get { return info; }
            set { info = value; }
        }
    }
}
