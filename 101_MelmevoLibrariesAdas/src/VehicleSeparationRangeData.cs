/*
 * Holds vehicle separation distances as double properties; only code in this assembly can create
 * instances.
 */
namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationRangeData
    {
        internal VehicleSeparationRangeData()
        {
            Range = 0;
            LateralRange = 0;
            LongitudinalRange = 0;
            LateralDifference = 0;
        }

        /// <summary>
        /// Range alone can be set from outside the assembly.
        /// </summary>
        public double Range { get; set; }

        public double LateralRange { get; internal set; }

        public double LongitudinalRange { get;  internal set; }

        public double LateralDifference { get; internal set; }

        /// <summary>
        /// The constructor leaves this unset, so it starts at the default of zero.
        /// </summary>
        public double SubjectLateralDifference { get; internal set; }
    }
}
