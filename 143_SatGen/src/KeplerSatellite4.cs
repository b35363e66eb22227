/*
 * Holds one Galileo satellite's broadcast orbit and clock parameters and turns them into an
 * Earth-fixed position, velocity and acceleration, plus a clock bias, at a given time. Property
 * setters keep cached values in step: each orbit setter at once refreshes the sines, cosines,
 * derived axis and motion terms, and the flag for nonzero harmonic corrections that depend on it,
 * so parameters can be set in any order. ComputeStateVectors reads those caches, solves Kepler's
 * equation through OrbitalMechanics, applies the optional rates and corrections, and rotates the
 * orbital-plane point into the Earth-fixed frame. ToeWeek and ToeSeconds give the one reference
 * epoch for both the orbit and the clock.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;

/// <summary>
/// Provides Galileo specific satellite functionality
/// </summary>
[DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
internal sealed class KeplerSatellite4 : Satellite
{
    const double OGalileo = 2.96e7;
    const double OGalileoInclination = 0.9773843811168246;

    /// <summary>
    /// Square root of IntConstants value 438, computed once; MeanMotionDelta is measured from it,
    /// and value 438 itself is the baseline for SquaredMeanMotionOffset.
    /// </summary>
    private static readonly double SqrtReferenceScale = Math.Sqrt(IntConstants.GetDouble(438));

    internal override Datum GeodeticDatum => GalileoConstellation.ReferenceDatum;

    public override ConstellationType ConstellationType => ConstellationType.Galileo;

    #region Kepler's Parameters

    /// <summary>
    /// Cached values that are written only inside the property setters below, so changing
    /// parameters through the properties keeps them consistent.
    /// </summary>
    private double _meanMotion, _meanMotionDelta, _squaredMeanMotionOffset, _semiMajorAxis, _keplerScale;
    private double _argumentOfLatitude, _sinArgumentOfLatitude, _cosArgumentOfLatitude, _argumentOfLatitudeOffset;
    private double _argumentOfPerigee, _sinArgumentOfPerigee, _cosArgumentOfPerigee;
    private double _argumentOfLatitudeAtEpoch, _correctedLatitudeArgument;
    private double _eccentricity, _trueAnomalyFactor, _eccentricityFactor, _eccentricityCosine, _eccentricitySine;
    /// <summary>
    /// True when any of the six harmonic corrections is nonzero; it starts false, so while all
    /// corrections are zero ComputeStateVectors skips those terms.
    /// </summary>
    private bool _hasHarmonicCorrections;
    private double _cosineLatitudeCorrection, _sineLatitudeCorrection;
    private double _cosineRadiusCorrection, _sineRadiusCorrection;
    private double _cosineInclinationCorrection, _sineInclinationCorrection;

    public double MeanMotion
    {
        get => _meanMotion;
        // The stored value is squared into _semiMajorAxis, and _keplerScale = SqrtGM / value³ =
        // sqrt(GM / _semiMajorAxis³), the rate at which the mean anomaly advances; both offsets
        // are refreshed so they agree with the new value.
        set
        {
            _meanMotion = value;
            _semiMajorAxis = _meanMotion * _meanMotion;
            _keplerScale = GeodeticDatum.SqrtGM / (_semiMajorAxis * _meanMotion);
            _meanMotionDelta = _meanMotion - SqrtReferenceScale;
            _squaredMeanMotionOffset = _semiMajorAxis - IntConstants.GetDouble(438);
        }
    }

    public double MeanMotionDelta
    {
        get => _meanMotionDelta;
        // Reverse of the MeanMotion setter: the delta is added to SqrtReferenceScale to rebuild
        // MeanMotion and everything derived from it. Example: a delta of 0 makes _semiMajorAxis
        // equal IntConstants value 438 and SquaredMeanMotionOffset 0.
        set
        {
            _meanMotionDelta = value;
            _meanMotion = SqrtReferenceScale + _meanMotionDelta;
            _semiMajorAxis = _meanMotion * _meanMotion;
            _keplerScale = GeodeticDatum.SqrtGM / (_semiMajorAxis * _meanMotion);
            _squaredMeanMotionOffset = _semiMajorAxis - IntConstants.GetDouble(438);
        }
    }

    public double KeplerScale => _keplerScale;
    public double SquaredMeanMotionOffset => _squaredMeanMotionOffset;

    public double Eccentricity
    {
        get => _eccentricity;
        // Meaningful for 0 ≤ e < 1: at e = 1 the true anomaly factor divides by zero, and above 1
        // the square roots give NaN. Example: e = 0 makes both factors 1, so the true anomaly
        // equals the eccentric anomaly.
        set
        {
            _eccentricity = value;
            _trueAnomalyFactor = Math.Sqrt((1 + _eccentricity) / (1 - _eccentricity));
            _eccentricityFactor = Math.Sqrt(1 - _eccentricity * _eccentricity);
            _eccentricityCosine = _eccentricity * _cosArgumentOfPerigee;
            _eccentricitySine = _eccentricity * _sinArgumentOfPerigee;
        }
    }

    public double EccentricityCosine => _eccentricityCosine;
    public double EccentricitySine => _eccentricitySine;

    public double ArgumentOfLatitude
    {
        get => _argumentOfLatitude;
        // Its sine and cosine serve as the inclination terms in ComputeStateVectors whenever
        // ArgumentRate is 0 and no harmonic correction is set; the offset from IntConstants value
        // 439 is kept in step.
        set
        {
            _argumentOfLatitude = value;
            (_sinArgumentOfLatitude, _cosArgumentOfLatitude) = SinCos(_argumentOfLatitude);
            _argumentOfLatitudeOffset = _argumentOfLatitude - IntConstants.GetDouble(439);
        }
    }

    public double ArgumentOfLatitudeOffset
    {
        get => _argumentOfLatitudeOffset;
        // Reverse of the ArgumentOfLatitude setter: the offset is added to IntConstants value 439,
        // and the sine and cosine are recomputed.
        set
        {
            _argumentOfLatitudeOffset = value;
            _argumentOfLatitude = IntConstants.GetDouble(439) + _argumentOfLatitudeOffset;
            (_sinArgumentOfLatitude, _cosArgumentOfLatitude) = SinCos(_argumentOfLatitude);
        }
    }

    public double ArgumentRate { get; set; }

    public double RightAscensionAtEpoch { get; set; }

    public double RightAscensionRate { get; set; }

    public double ArgumentOfPerigee
    {
        get => _argumentOfPerigee;
        // Refreshes everything that depends on this angle: its sine and cosine, both eccentricity
        // products, and CorrectedLatitudeArgument.
        set
        {
            _argumentOfPerigee = value;
            (_sinArgumentOfPerigee, _cosArgumentOfPerigee) = SinCos(_argumentOfPerigee);
            _eccentricityCosine = _eccentricity * _cosArgumentOfPerigee;
            _eccentricitySine = _eccentricity * _sinArgumentOfPerigee;
            _correctedLatitudeArgument = FastMath.NormalizeRadiansPi(_argumentOfLatitudeAtEpoch + _argumentOfPerigee);
        }
    }

    public double CosineLatitudeCorrection
    {
        get => _cosineLatitudeCorrection;
        // Each of the six correction setters recomputes _hasHarmonicCorrections from its new value
        // and the other five getters, so the flag turns false again only once all six are zero.
        set
        {
            _cosineLatitudeCorrection = value;
            _hasHarmonicCorrections = value != 0 || SineLatitudeCorrection != 0 || SineRadiusCorrection != 0 || CosineRadiusCorrection != 0 || SineInclinationCorrection != 0 || CosineInclinationCorrection != 0;
        }
    }

    public double SineLatitudeCorrection
    {
        get => _sineLatitudeCorrection;
        set
        {
            _sineLatitudeCorrection = value;
            _hasHarmonicCorrections = value != 0 || CosineLatitudeCorrection != 0 || SineRadiusCorrection != 0 || CosineRadiusCorrection != 0 || SineInclinationCorrection != 0 || CosineInclinationCorrection != 0;
        }
    }

    public double CosineRadiusCorrection
    {
        get => _cosineRadiusCorrection;
        set
        {
            _cosineRadiusCorrection = value;
            _hasHarmonicCorrections = value != 0 || SineLatitudeCorrection != 0 || CosineLatitudeCorrection != 0 || SineRadiusCorrection != 0 || SineInclinationCorrection != 0 || CosineInclinationCorrection != 0;
        }
    }

    public double SineRadiusCorrection
    {
        get => _sineRadiusCorrection;
        set
        {
            _sineRadiusCorrection = value;
            _hasHarmonicCorrections = value != 0 || SineLatitudeCorrection != 0 || CosineLatitudeCorrection != 0 || CosineRadiusCorrection != 0 || SineInclinationCorrection != 0 || CosineInclinationCorrection != 0;
        }
    }

    public double CosineInclinationCorrection
    {
        get => _cosineInclinationCorrection;
        set
        {
            _cosineInclinationCorrection = value;
            _hasHarmonicCorrections = value != 0 || SineLatitudeCorrection != 0 || CosineLatitudeCorrection != 0 || SineRadiusCorrection != 0 || CosineRadiusCorrection != 0 || SineInclinationCorrection != 0;
        }
    }

    public double SineInclinationCorrection
    {
        get => _sineInclinationCorrection;
        set
        {
            _sineInclinationCorrection = value;
            _hasHarmonicCorrections = value != 0 || SineLatitudeCorrection != 0 || CosineLatitudeCorrection != 0 || SineRadiusCorrection != 0 || CosineRadiusCorrection != 0 || CosineInclinationCorrection != 0;
        }
    }

    public double ArgumentOfLatitudeAtEpoch
    {
        get => _argumentOfLatitudeAtEpoch;
        // ComputeStateVectors also uses this value as the mean anomaly at the reference epoch;
        // CorrectedLatitudeArgument adds ArgumentOfPerigee to it and normalises the sum.
        set
        {
            _argumentOfLatitudeAtEpoch = value;
            _correctedLatitudeArgument = FastMath.NormalizeRadiansPi(_argumentOfLatitudeAtEpoch + _argumentOfPerigee);
        }
    }

    /// <summary>
    /// Added to KeplerScale to give the mean motion used for both position and velocity.
    /// </summary>
    public double MeanMotionCorrection { get; set; }

    public double CorrectedLatitudeArgument => _correctedLatitudeArgument;
    #endregion Kepler's Parameters

    #region Clock Correction
    /// <summary>
    /// Constant, linear and quadratic coefficients of the polynomial in ComputeClockBias;
    /// WithSignal zeroes all three.
    /// </summary>
    public double ClockBias { get; set; }
    public double ClockDrift { get; set; }
    public double ClockDriftRate { get; set; }
    #endregion Clock Correction

    public int Iode { get; set; }
    /// <summary>
    /// ToeWeek and ToeSeconds give the epoch from which both ComputeStateVectors and
    /// ComputeClockBias measure elapsed time; ToeSeconds also enters the Earth-rotation term of the
    /// node angle.
    /// </summary>
    public int ToeSeconds { get; set; }
    public int ToeWeek { get; set; }

    internal HealthCode PrimaryMessage { get; set; }
    internal HealthCode SecondaryMessage { get; set; }
    internal HealthCode TertiaryMessage { get; set; }

    #region Calculate

    /// <summary>
    /// Calculate satellite position, velocity and acceleration at "time"
    /// </summary>
    /// <param name="time">GNSS time</param>
    /// <param name="timeOffset">Seconds added to the time elapsed since the reference epoch</param>
    /// <param name="accuracyLevel">How many optional results to calculate</param>
    /// <param name="rangeError">Range error derived from position and velocity</param>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override (Ecef, Vector3D) ComputeStateVectors(in GnssTime time, in double timeOffset, AccuracyLevel accuracyLevel, out double rangeError)
    {
        GnssTime referenceTime = GnssTime.FromGalileoNavic(ToeWeek, ToeSeconds);
        // Negative when time comes before the epoch; timeOffset shifts the elapsed seconds without
        // changing time itself.
        double timeFromReference = (time - referenceTime).Seconds + timeOffset;
        double correctedMeanMotion = _keplerScale + MeanMotionCorrection;
        double meanAnomaly = FastMath.NormalizeRadiansPi(ArgumentOfLatitudeAtEpoch + correctedMeanMotion * timeFromReference);

        double eccentricity = Eccentricity;
        double eccentricitySinE = 0;
        double radiusFactor = 0;
        // eccentricitySinE and radiusFactor are passed by reference and read afterwards:
        // radiusFactor turns the semi-major axis into the radius and divides the velocity rates,
        // and eccentricitySinE drives the radial rate.
        double eccentricAnomaly = OrbitalMechanics.InverseKepler(ref meanAnomaly, ref eccentricity, ref eccentricitySinE, ref radiusFactor);

        // Half-angle form of the true anomaly, v = 2·atan(sqrt((1+e)/(1−e))·tan(E/2)), plus the
        // perigee argument. Example: e = 0 and E = 1 rad give v = 1 rad before the perigee is
        // added.
        double latitude = 2 * Math.Atan(_trueAnomalyFactor * Math.Tan(0.5 * eccentricAnomaly)) + _argumentOfPerigee;
        double radius = _semiMajorAxis * radiusFactor;
        double sinInclination = _sinArgumentOfLatitude;
        double cosInclination = _cosArgumentOfLatitude;
        double sinTwiceLatitude = 0;
        double cosTwiceLatitude = 0;
        // Without a rate or corrections, the cached sine and cosine of _argumentOfLatitude are
        // kept and no extra trigonometry is done.
        if (ArgumentRate != 0 || _hasHarmonicCorrections)
        {
            double inclination = _argumentOfLatitude + ArgumentRate * timeFromReference;
            if (_hasHarmonicCorrections)
            {
                (sinTwiceLatitude, cosTwiceLatitude) = SinCos(latitude + latitude);
                latitude += SineLatitudeCorrection * sinTwiceLatitude + CosineLatitudeCorrection * cosTwiceLatitude;
                radius += SineRadiusCorrection * sinTwiceLatitude + CosineRadiusCorrection * cosTwiceLatitude;
                inclination += SineInclinationCorrection * sinTwiceLatitude + CosineInclinationCorrection * cosTwiceLatitude;
            }
            (sinInclination, cosInclination) = SinCos(inclination);
        }

        var (sinLatitude, cosLatitude) = SinCos(latitude);
        double orbitalX = radius * cosLatitude;
        double orbitalY = radius * sinLatitude;
        // Node angle: RightAscensionAtEpoch, minus Earth rotation over timeFromReference +
        // ToeSeconds, plus the drift RightAscensionRate over the elapsed time.
        var (sinNode, cosNode) = SinCos(FastMath.NormalizeRadiansPi(RightAscensionAtEpoch - GeodeticDatum.AngularVelocity * (timeFromReference + ToeSeconds) + RightAscensionRate * timeFromReference));

        // Rotates the orbital-plane point (orbitalX, orbitalY) by inclination and node into
        // Earth-fixed x, y and z.
        double orbitalYCosInclination = orbitalY * cosInclination;
        double x = orbitalX * cosNode - orbitalYCosInclination * sinNode;
        double y = orbitalX * sinNode + orbitalYCosInclination * cosNode;
        double z = orbitalY * sinInclination;

        if (accuracyLevel >= AccuracyLevel.Velocity)
        {
            // correctedMeanMotion divided by radiusFactor gives the eccentric anomaly rate;
            // dividing that again by radiusFactor and scaling by sqrt(1 − e²) gives the true
            // anomaly rate, which is the latitude rate before corrections.
            double eccentricAnomalyRate = correctedMeanMotion / radiusFactor;
            double trueAnomalyRate = eccentricAnomalyRate * _eccentricityFactor / radiusFactor;
            double latitudeRate = trueAnomalyRate;
            double inclinationRate = ArgumentRate;
            double radiusRate = _semiMajorAxis * eccentricAnomalyRate * eccentricitySinE;
            if (_hasHarmonicCorrections)
            {
                // The time derivative of Cs·sin2u + Cc·cos2u is 2u'·(Cs·cos2u − Cc·sin2u), with u'
                // taken as the true anomaly rate.
                double twiceTrueAnomalyRate = trueAnomalyRate + trueAnomalyRate;
                inclinationRate += twiceTrueAnomalyRate * (SineInclinationCorrection * cosTwiceLatitude - CosineInclinationCorrection * sinTwiceLatitude);
                latitudeRate += twiceTrueAnomalyRate * (SineLatitudeCorrection * cosTwiceLatitude - CosineLatitudeCorrection * sinTwiceLatitude);
                radiusRate += twiceTrueAnomalyRate * (SineRadiusCorrection * cosTwiceLatitude - CosineRadiusCorrection * sinTwiceLatitude);
            }

            // The node turns at its drift rate minus Earth's rotation rate.
            double nodeRate = RightAscensionRate - GeodeticDatum.AngularVelocity;
            double radiusLatitudeRate = radius * latitudeRate;
            double orbitalXRate = radiusRate * cosLatitude - radiusLatitudeRate * sinLatitude;
            double orbitalYRate = radiusRate * sinLatitude + radiusLatitudeRate * cosLatitude;
            double sinNodeCosInclination = sinNode * cosInclination;
            double cosNodeCosInclination = cosNode * cosInclination;
            double orbitalXNodeRate = orbitalX * nodeRate;
            double inclinationRateSin = inclinationRate * sinInclination;

            // Product-rule derivative of the rotation above, covering the changes in radius,
            // latitude, node and inclination.
            double vx = orbitalXRate * cosNode - orbitalXNodeRate * sinNode - orbitalYRate * sinNodeCosInclination - orbitalY * (nodeRate * cosNodeCosInclination - inclinationRateSin * sinNode);
            double vy = orbitalXRate * sinNode + orbitalXNodeRate * cosNode + orbitalYRate * cosNodeCosInclination - orbitalY * (nodeRate * sinNodeCosInclination + inclinationRateSin * cosNode);
            double vz = orbitalYRate * sinInclination + orbitalY * inclinationRate * cosInclination;

            var satelliteState = new Ecef(x, y, z, vx, vy, vz);
            // Dot product of position and velocity, scaled by IntConstants value 32; it is left at
            // 0 when only position is requested.
            rangeError = IntConstants.GetDouble(32) * (x * vx + y * vy + z * vz);

            if (accuracyLevel >= AccuracyLevel.Acceleration)
            {
                double radiusSquared = radius * radius;
                double radiusCubed = radius * radiusSquared;
                double equatorialRadiusSquared = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
                // gravityFactor is the central term −GM/r³; oblatenessFactor scales as the
                // equatorial radius squared over r⁵ and, together with polarFactor (a constant
                // times z²/r²), forms a flattening term that uses a different constant for z.
                double oblatenessFactor = IntConstants.GetDouble(33) * GeodeticDatum.GM * equatorialRadiusSquared / (radiusSquared * radiusCubed);
                double gravityFactor = -GeodeticDatum.GM / radiusCubed;
                double polarFactor = IntConstants.GetDouble(29) * z * z / radiusSquared;
                double equatorialFactor = gravityFactor + oblatenessFactor * (1 - polarFactor);
                // The AngularVelocity terms add the Coriolis part, 2ω times the other horizontal
                // velocity, and the centrifugal part, ω² times the coordinate, of the rotating
                // Earth frame; az has neither.
                double ax = equatorialFactor * x + GeodeticDatum.AngularVelocity * (vy + vy + x * GeodeticDatum.AngularVelocity);
                double ay = equatorialFactor * y - GeodeticDatum.AngularVelocity * (vx + vx - y * GeodeticDatum.AngularVelocity);
                double az = (gravityFactor + oblatenessFactor * (IntConstants.GetDouble(34) - polarFactor)) * z;

                var satelliteAcceleration = new Vector3D(ax, ay, az);
                return (satelliteState, satelliteAcceleration);
            }
            return (satelliteState, Vector3D.Empty);
        }

        // Position-only results carry no velocity, an empty acceleration and a range error of 0.
        rangeError = 0;
        return (new Ecef(x, y, z), Vector3D.Empty);
    }

    internal override double ComputeClockBias(GnssTime time)
    {
        // The clock polynomial uses the same epoch as the orbit: bias + drift·dt + rate·dt².
        // Example: bias 1e-4, drift 1e-11, rate 0 and dt 3600 s give 1.00036e-4.
        GnssTime toc = GnssTime.FromGalileoNavic(ToeWeek, ToeSeconds);
        var timeElapsed = (time - toc).Seconds;
        return ClockBias + timeElapsed * (ClockDrift + ClockDriftRate * timeElapsed);
    }

    #endregion

    internal override Satellite WithSignal(SatelliteStatus status)
    {
        // The base result is cast to KeplerSatellite4, which throws if it is any other type; its
        // clock terms are then zeroed, so ComputeClockBias returns 0 for it at any time.
        KeplerSatellite4 resultant = (KeplerSatellite4)base.WithSignal(status);
        resultant.ClockBias = 0;
        resultant.ClockDrift = 0;
        resultant.ClockDriftRate = 0;
        return resultant;
    }

    internal override Satellite CloneSatellite()
    {
        // MemberwiseClone copies every field, including the cached sines, cosines and flags, so
        // the clone matches without rerunning the setters; members of reference type are shared,
        // not copied.
        return (KeplerSatellite4)MemberwiseClone();
    }
}
