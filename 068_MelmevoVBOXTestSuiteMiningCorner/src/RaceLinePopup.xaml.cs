using Melmevo.Utilities;
namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Class Object for Tyre radius and Maximumspeed
    /// </summary>
    public class TyreInfo
    {
        /// <summary>
        /// The Radius of the vehicle at the turn.
        /// </summary>
        public double RadiusOfTurn { get; set; }

        /// <summary>
        /// The Maximum Speed by the vehicle.
        /// </summary>
        public double MaximumSpeed { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TyreInfo"/> class.
        /// </summary>
        public TyreInfo()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TyreInfo"/> class.
        /// </summary>
        /// <param name="radiusOfTurn">Radius of turn</param>
        /// <param name="maximumSpeed">Maximum Speed by the vehicle</param>
        public TyreInfo(double radiusOfTurn, double maximumSpeed)
        {
            // Values are stored unchecked; the parameterless constructor leaves both at 0.
            RadiusOfTurn = radiusOfTurn;
            MaximumSpeed = maximumSpeed;
        }

        /// <summary>
        /// String Format for RadiusofTurn and Maximumspeed
        /// </summary>
        /// <returns>Returns format of RadiusofTurn and Maximumspeed.</returns>
        public override string ToString()
        {
            // Numbers use the current culture, so 12.5 and 40 give "RadiusOfTurn=12.5,
            // MaximumSpeed=40", or "12,5" where comma is the decimal separator.
            return $"RadiusOfTurn={RadiusOfTurn}, MaximumSpeed={MaximumSpeed}";
        }
    }
}
