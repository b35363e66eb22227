using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This defines a point in the Geodetic coordinate system.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public partial struct GEODETICpoint_t
    {
        /// <summary>
        /// Field order and Pack = 1 fix this struct at 24 bytes with no padding, so it can sit
        /// inside the EEprom image; reordering or inserting fields moves every later offset.
        /// </summary>
        public ByteSwapped.Double LatRad;
        public ByteSwapped.Double LngRad;
        /// <summary>
        /// Altitude is stored in the same units as it is written; PointNotSet uses 1e+101 here, so
        /// compare against that sentinel rather than zero.
        /// </summary>
        public ByteSwapped.Double Alt;

        /// <summary>
        /// The static value that determines when a point has been set.
        /// This is set to latitude = 90 degress, longitude = 180 degress,
        /// altitude = 1e+101.
        /// </summary>
        public static readonly GEODETICpoint_t PointNotSet = new GEODETICpoint_t
        {
            LatRad = Maths.DegreeToRadian(90.0),
            LngRad = Maths.DegreeToRadian(180.0),
            Alt = 1e+101
        };
    }
}
