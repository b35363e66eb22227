/*
 * Holds the two endpoints of a measurement, each given both as a local tangent plane point and as
 * a geodetic position.
 */
namespace Melmevo.WPF.Controls
{
    using Melmevo.Geodetics;

    /// <summary>
    /// Used to produce measure results
    /// </summary>
    public class MeasureResultParams
    {
        public LocalTangentPlane FromPoint { get; set; }
        
        public LocalTangentPlane ToPoint { get; set; }
        
        public Geodetic FromLatLong { get; set; }
        
        public Geodetic ToLatLong { get; set; }
    }
}
