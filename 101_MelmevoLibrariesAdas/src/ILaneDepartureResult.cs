using Melmevo.Geodetics;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.Libraries.Adas.LaneDepartureWarning;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Represents an lane departure result
    /// </summary>
    public interface ILaneDepartureResult
    {
        /// <summary>
        /// The distance to the lane.
        /// </summary>
        double Distance { get; }

        /// <summary>
        /// The lateral speed of the vehicle.
        /// </summary>
        double LateralSpeed { get; }

        /// <summary>
        /// The time to cross the lane.
        /// </summary>
        double TimeToCross { get; }

        /// <summary>
        /// The angle from the vehicle to the lane. For more information see <see cref="LaneDepartureResult.Angle"/>.
        /// </summary>
        double LaneAngle { get; }

        /// <summary>
        /// The heading of the vehicle when measuring.
        /// </summary>
        double VehicleHeading { get; }

        /// <summary>
        /// The angle the vehicle is heading towards the lane if the range is over 0.101m.
        /// For example if -1 then the vehicle is heading -1 degree towards the lane. 
        /// </summary>
        double Angle { get; }

        /// <summary>
        /// The point on the vehicle that the the distance was measured at.
        /// </summary>
        LocalTangentPlane VehicleClosestPoint { get; }

        /// <summary>
        /// The point on the lane that the the distance was measured at.
        /// </summary>
        LocalTangentPlane LaneClosestPoint { get; }

        /// <summary>
        /// Side of the lane that was measured. Null when no side applies.
        /// </summary>
        LaneSide? Side { get; }
    }
}
