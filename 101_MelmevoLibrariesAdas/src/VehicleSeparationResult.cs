/*
 * Bundles the speed, range, target range and time-to-cross data of one vehicle separation
 * measurement. Both constructors are internal, so only code in this assembly creates instances;
 * the parameterless one leaves all four parts null until the internal setters fill them.
 */
namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationResult : IVehicleSeparationResult
    {
        private VehicleSeparationSpeedData speed;
        private VehicleSeparationRangeData range;
        private VehicleSeparationRangeData targetRange;
        private VehicleSeparationTimeToCrossData timeToCross;
        internal VehicleSeparationResult()
        { }
        internal VehicleSeparationResult(VehicleSeparationSpeedData speed, VehicleSeparationRangeData range, VehicleSeparationRangeData targetRange, VehicleSeparationTimeToCrossData timeToCross)
        {
            this.speed = speed;
            this.range = range;
            this.targetRange = targetRange;
            this.timeToCross = timeToCross;
        }
        public VehicleSeparationSpeedData Speed { get => speed; internal set => speed = value; }
        public VehicleSeparationRangeData Range { get => range; internal set => range = value; }
        public VehicleSeparationRangeData TargetRange { get => targetRange; internal set => targetRange = value; }
        public VehicleSeparationTimeToCrossData TimeToCross { get => timeToCross; internal set => timeToCross = value; }
    }
}
