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

        // The File Processor plug-ins' names: a single point (023's centre of gravity, 018's
        // centre, 094's point) and the vehicle's outline (018's point of the subject vehicle
        // nearest the target, 094's silhouette).
        CenterOfGravity = FixedPoint,
        CentreOfSubjectVehicle = FixedPoint,
        Point = FixedPoint,
        PointOfSubjectVehicle = Polygon,
        Silhouette = Polygon,
    }
}
