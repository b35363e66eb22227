using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

/// <summary>
/// Provides methods for computing range and range rate of a satellite for a particular observer.
/// </summary>
internal static class SatelliteGeometry
{
    /// <summary>
    /// Computes the range, range rate and line-of-sight vector.
    /// </summary>
    /// <param name="satellite">The satellite.</param>
    /// <param name="pvt">The pvt.</param>
    /// <param name="signalTime">The signal time.</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static (double Range, double RangeDot, Vector3D LosVectorEci) ComputeRangeAndRate(Satellite satellite, in Pvt pvt, in double signalTime)
    {
        Ecef svEcef;
        double siniotol, cosiotol;
        var range = signalTime;
        double delta;
        Vector3D losVectorEci;
        Vector3D relativeVelocity;
        double rangeDot;

        do
        {
            var tp = range * IntConstants.ewm(4);
            (siniotol, cosiotol) = SinCos(satellite.GeodeticDatum.AngularVelocity * tp);

            svEcef = satellite.GetPositionAndTime(in pvt.Time, -tp, out _);
            var positionEci = OrbitalMechanics.EcefToEci(in svEcef.Position, in siniotol, in cosiotol);
            losVectorEci = positionEci - pvt.Ecef.Position;

            var val = losVectorEci.Magnitude();
            delta = Math.Abs(val - range);
            range = val;
        }
        while (delta > IntConstants.ewm(35));

        var velocity = OrbitalMechanics.EcefToEci(in svEcef.Velocity, in siniotol, in cosiotol);
        var losUnitVector = losVectorEci.Normalize(range);
        relativeVelocity = velocity - pvt.Ecef.Velocity;
        rangeDot = -losUnitVector.DotProduct(relativeVelocity);
        return (range, rangeDot, losVectorEci);
    }

    /// <summary>
    /// Computes the line-of-sight vector only.
    /// </summary>
    /// <param name="satellite">The satellite.</param>
    /// <param name="pvt">The pvt.</param>
    /// <param name="signalTime">The signal time.</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static Vector3D ComputeLineOfSight(Satellite satellite, in Pvt pvt, in double signalTime)
    {
        var range = signalTime;
        double delta;
        Vector3D losVectorEci;

        do
        {
            var tp = range * IntConstants.ewm(4);
            (var siniotol, var cosiotol) = SinCos(satellite.GeodeticDatum.AngularVelocity * tp);
            var svEcef = satellite.GetPosition(in pvt.Time, -tp);

            var positionEci = OrbitalMechanics.EcefToEci(in svEcef.Position, in siniotol, in cosiotol);
            losVectorEci = positionEci - pvt.Ecef.Position;

            var val = losVectorEci.Magnitude();
            delta = Math.Abs(val - range);
            range = val;
        }
        while (delta > IntConstants.ewm(35));

        return losVectorEci;
    }
}
