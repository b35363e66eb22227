using Melmevo.Core;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Specifies how point-based vehicle measurements are made.
    /// </summary>
    public enum VehicleMeasurementPoint
    {
        /// <summary>
        /// Assumes that the vehicle is represented by a single measurement point.
        /// </summary>
        [LocalizableDescription("FixedPoint", typeof(Properties.Resources))]
        FixedPoint,

        /// <summary>
        /// Assumes that the vehicle is represented by a quadrilateral, using its extents.
        /// </summary>
        [LocalizableDescription("Polygon", typeof(Properties.Resources))]
        Polygon,
    }
}
