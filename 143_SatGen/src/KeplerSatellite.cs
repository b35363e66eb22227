/*
 * Holds one NavIC satellite's orbit and clock parameters and turns them into Earth-fixed position,
 * velocity, acceleration and clock bias at a given time. The setters for SemiMajorAxis,
 * Eccentricity, ArgumentOfPerigee and the six harmonic terms precompute values that
 * ComputeStateVectors reads on every call, so those values stay consistent only when set through
 * the properties. ComputeStateVectors inverts Kepler's equation, applies optional twice-argument
 * harmonic corrections and rotates the orbit into the Earth-fixed frame. It adds velocity and
 * acceleration only when the requested accuracy level asks for them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;

/// <summary>
/// The debugger shows id, constellation and orbit type, and appends Disabled when IsEnabled is
/// false; nq drops the quotes around that text.
/// </summary>
[DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
internal sealed class KeplerSatellite : Satellite
{
    /// <summary>
    /// Written only by the SemiMajorAxis setter, together with its square and the mean motion, so
    /// each propagation skips recomputing them.
    /// </summary>
    private double mySemiMajorAxis;

    private double mySemiMajorAxisSquare;

    private double myMeanMotion;

    private double myEccentricity;

    /// <summary>
    /// sqrt((1 + e)/(1 − e)), which turns eccentric anomaly into true anomaly through the
    /// half-angle tangent formula.
    /// </summary>
    private double myAnomalyRatio;

    /// <summary>
    /// sqrt(1 − e²), which converts the eccentric-anomaly rate into the true-anomaly rate in the
    /// velocity step.
    /// </summary>
    private double myEccentricityFactor;

    private double myArgumentOfPerigee;

    /// <summary>
    /// Cached because ComputeStateVectors uses this pair directly as the inclination sine and
    /// cosine whenever PerigeeRate is zero and no harmonic term is set.
    /// </summary>
    private double mySinArgumentOfPerigee;

    private double myCosArgumentOfPerigee;

    private double myArgumentOffset;

    /// <summary>
    /// True when any of the six harmonic terms is non-zero; each harmonic setter recomputes it from
    /// its new value and the other five, so it is current after any of them runs.
    /// </summary>
    private bool myHasHarmonicCorrections;

    private double myCosineArgumentCorrection;

    private double mySineArgumentCorrection;

    private double myCosineRadiusCorrection;

    private double mySineRadiusCorrection;

    private double myCosineInclinationCorrection;

    private double mySineInclinationCorrection;

    private double[] myCoefficients;

    private double[] mySecondaryCoefficients;

    private double myPerigeeRate;

    private double myRightAscension;

    private double myRightAscensionRate;

    private double myMeanAnomalyAtEpoch;

    private double myMeanMotionCorrection;

    private double myClockBias;

    private double myClockDrift;

    private double myClockDriftRate;

    private int myHealth;

    private int myTimeOfEphemeris;

    private int myWeekNumber;

    private int myIssueOfData;

    /// <summary>
    /// The datum's SqrtGM, GM, AngularVelocity and SemiMajorAxis feed every orbit step below.
    /// </summary>
    internal override Datum GeodeticDatum
    {
        [DebuggerStepThrough]
        get => AlmanacConstellation.ReferenceDatum;
    }

    public override ConstellationType ConstellationType
    {
        [DebuggerStepThrough]
        get => ConstellationType.Navic;
    }

    /// <summary>
    /// Mean motion becomes SqrtGM / value³, and the radius step multiplies the square by (1 − e cos
    /// E), so the square acts as the semi-major axis; for a value of 6500, the square is
    /// 42,250,000.
    /// </summary>
    public double SemiMajorAxis
    {
        [DebuggerStepThrough]
        get => mySemiMajorAxis;
        [DebuggerStepThrough]
        set
        {
            mySemiMajorAxis = value;
            mySemiMajorAxisSquare = mySemiMajorAxis * mySemiMajorAxis;
            myMeanMotion = GeodeticDatum.SqrtGM / (mySemiMajorAxisSquare * mySemiMajorAxis);
        }
    }

    public double MeanMotion
    {
        [DebuggerStepThrough]
        get => myMeanMotion;
    }

    public double Eccentricity
    {
        [DebuggerStepThrough]
        get => myEccentricity;
        set
        {
            // For e = 0.6 the ratio is sqrt(1.6/0.4) = 2 and the factor is sqrt(1 − 0.36) = 0.8; e
            // = 1 makes the ratio infinite and e above 1 makes it NaN, so values must stay below
            // 1.
            myEccentricity = value;
            myAnomalyRatio = Math.Sqrt((1.0 + myEccentricity) / (1.0 - myEccentricity));
            myEccentricityFactor = Math.Sqrt(1.0 - myEccentricity * myEccentricity);
        }
    }

    public double ArgumentOfPerigee
    {
        [DebuggerStepThrough]
        get => myArgumentOfPerigee;
        [DebuggerStepThrough]
        set
        {
            // The cached pair must change together with the angle, since ComputeStateVectors may
            // read the pair without reading the angle.
            myArgumentOfPerigee = value;
            (mySinArgumentOfPerigee, myCosArgumentOfPerigee) = SinCos(value);
        }
    }

    /// <summary>
    /// Multiplied by elapsed time and added to ArgumentOfPerigee to give the inclination angle; a
    /// non-zero value forces that angle's sine and cosine to be recomputed on each call.
    /// </summary>
    public double PerigeeRate
    {
        [DebuggerStepThrough]
        get => myPerigeeRate;
        [DebuggerStepThrough]
        set => myPerigeeRate = value;
    }

    public double RightAscension
    {
        [DebuggerStepThrough]
        get => myRightAscension;
        [DebuggerStepThrough]
        set => myRightAscension = value;
    }

    public double RightAscensionRate
    {
        [DebuggerStepThrough]
        get => myRightAscensionRate;
        [DebuggerStepThrough]
        set => myRightAscensionRate = value;
    }

    /// <summary>
    /// Added to the true anomaly to form the in-plane argument used for position.
    /// </summary>
    public double ArgumentOffset
    {
        [DebuggerStepThrough]
        get => myArgumentOffset;
        [DebuggerStepThrough]
        set => myArgumentOffset = value;
    }

    public double CosineArgumentCorrection
    {
        [DebuggerStepThrough]
        get => myCosineArgumentCorrection;
        [DebuggerStepThrough]
        set
        {
            myCosineArgumentCorrection = value;
            // Setting all six terms back to zero through their setters turns the correction branch
            // off again.
            myHasHarmonicCorrections = value != 0.0
                                    || SineArgumentCorrection != 0.0
                                    || SineRadiusCorrection != 0.0
                                    || CosineRadiusCorrection != 0.0
                                    || SineInclinationCorrection != 0.0
                                    || CosineInclinationCorrection != 0.0;
        }
    }

    public double SineArgumentCorrection
    {
        [DebuggerStepThrough]
        get => mySineArgumentCorrection;
        [DebuggerStepThrough]
        set
        {
            mySineArgumentCorrection = value;
            myHasHarmonicCorrections = value != 0.0
                                    || CosineArgumentCorrection != 0.0
                                    || SineRadiusCorrection != 0.0
                                    || CosineRadiusCorrection != 0.0
                                    || SineInclinationCorrection != 0.0
                                    || CosineInclinationCorrection != 0.0;
        }
    }

    public double CosineRadiusCorrection
    {
        [DebuggerStepThrough]
        get => myCosineRadiusCorrection;
        [DebuggerStepThrough]
        set
        {
            myCosineRadiusCorrection = value;
            myHasHarmonicCorrections = value != 0.0
                                    || SineArgumentCorrection != 0.0
                                    || CosineArgumentCorrection != 0.0
                                    || SineRadiusCorrection != 0.0
                                    || SineInclinationCorrection != 0.0
                                    || CosineInclinationCorrection != 0.0;
        }
    }

    public double SineRadiusCorrection
    {
        [DebuggerStepThrough]
        get => mySineRadiusCorrection;
        [DebuggerStepThrough]
        set
        {
            mySineRadiusCorrection = value;
            myHasHarmonicCorrections = value != 0.0
                                    || SineArgumentCorrection != 0.0
                                    || CosineArgumentCorrection != 0.0
                                    || CosineRadiusCorrection != 0.0
                                    || SineInclinationCorrection != 0.0
                                    || CosineInclinationCorrection != 0.0;
        }
    }

    public double CosineInclinationCorrection
    {
        [DebuggerStepThrough]
        get => myCosineInclinationCorrection;
        [DebuggerStepThrough]
        set
        {
            myCosineInclinationCorrection = value;
            myHasHarmonicCorrections = value != 0.0
                                    || SineArgumentCorrection != 0.0
                                    || CosineArgumentCorrection != 0.0
                                    || SineRadiusCorrection != 0.0
                                    || CosineRadiusCorrection != 0.0
                                    || SineInclinationCorrection != 0.0;
        }
    }

    public double SineInclinationCorrection
    {
        [DebuggerStepThrough]
        get => mySineInclinationCorrection;
        [DebuggerStepThrough]
        set
        {
            mySineInclinationCorrection = value;
            myHasHarmonicCorrections = value != 0.0
                                    || SineArgumentCorrection != 0.0
                                    || CosineArgumentCorrection != 0.0
                                    || SineRadiusCorrection != 0.0
                                    || CosineRadiusCorrection != 0.0
                                    || CosineInclinationCorrection != 0.0;
        }
    }

    public double[] Coefficients
    {
        get => myCoefficients;
        set => myCoefficients = value;
    }

    public double[] SecondaryCoefficients
    {
        get => mySecondaryCoefficients;
        set => mySecondaryCoefficients = value;
    }

    public double MeanAnomalyAtEpoch
    {
        [DebuggerStepThrough]
        get => myMeanAnomalyAtEpoch;
        [DebuggerStepThrough]
        set => myMeanAnomalyAtEpoch = value;
    }

    public double MeanMotionCorrection
    {
        [DebuggerStepThrough]
        get => myMeanMotionCorrection;
        [DebuggerStepThrough]
        set => myMeanMotionCorrection = value;
    }

    public double ClockBias
    {
        [DebuggerStepThrough]
        get => myClockBias;
        [DebuggerStepThrough]
        set => myClockBias = value;
    }

    public double ClockDrift
    {
        [DebuggerStepThrough]
        get => myClockDrift;
        [DebuggerStepThrough]
        set => myClockDrift = value;
    }

    public double ClockDriftRate
    {
        [DebuggerStepThrough]
        get => myClockDriftRate;
        [DebuggerStepThrough]
        set => myClockDriftRate = value;
    }

    public int Health
    {
        [DebuggerStepThrough]
        get => myHealth;
        [DebuggerStepThrough]
        set => myHealth = value;
    }

    public int TimeOfEphemeris
    {
        [DebuggerStepThrough]
        get => myTimeOfEphemeris;
        [DebuggerStepThrough]
        set => myTimeOfEphemeris = value;
    }

    public int WeekNumber
    {
        [DebuggerStepThrough]
        get => myWeekNumber;
        [DebuggerStepThrough]
        set => myWeekNumber = value;
    }

    public int IssueOfData
    {
        [DebuggerStepThrough]
        get => myIssueOfData;
        [DebuggerStepThrough]
        set => myIssueOfData = value;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override (Ecef, Vector3D) ComputeStateVectors(in GnssTime time, in double timeOffset, AccuracyLevel accuracy, out double relativisticCorrection)
    {
        // tk counts seconds from the week and time of ephemeris, plus the caller's timeOffset; 90
        // s past the ephemeris time with an offset of −0.07 s gives tk = 89.93.
        GnssTime ephemerisTime = GnssTime.FromGalileoNavic(WeekNumber, TimeOfEphemeris);
        double tk = (time - ephemerisTime).Seconds + timeOffset;
        double correctedMeanMotion = myMeanMotion + MeanMotionCorrection;
        // Uses the corrected mean motion n + Δn, so MeanMotionCorrection shifts the anomaly
        // linearly with tk.
        double meanAnomaly = FastMath.NormalizeRadiansPi(MeanAnomalyAtEpoch + correctedMeanMotion * tk);

        double eSinE = 0.0;
        double oneMinusECosE = 0.0;
        double eccentricity = Eccentricity;
        // The call returns the eccentric anomaly and must also fill eSinE and oneMinusECosE; both
        // start at zero and feed the radius and velocity steps.
        double eccentricAnomaly = OrbitalMechanics.InverseKepler(ref meanAnomaly, ref eccentricity, ref eSinE, ref oneMinusECosE);

        // With ratio 2 and E = 90°, 2·atan(2·tan 45°) gives about 126.87° of true anomaly before
        // the offset is added.
        double argument = 2.0 * Math.Atan(myAnomalyRatio * Math.Tan(0.5 * eccentricAnomaly)) + myArgumentOffset;
        double radius = mySemiMajorAxisSquare * oneMinusECosE;
        // Without a rate or harmonic terms, no inclination trig is done, and sin2u and cos2u stay
        // zero; the velocity step reads them only when the harmonic flag is set.
        double sinInclination = mySinArgumentOfPerigee;
        double cosInclination = myCosArgumentOfPerigee;
        double sin2u = 0.0;
        double cos2u = 0.0;

        if (PerigeeRate != 0.0 || myHasHarmonicCorrections)
        {
            double inclination = myArgumentOfPerigee + PerigeeRate * tk;
            if (myHasHarmonicCorrections)
            {
                (sin2u, cos2u) = SinCos(argument + argument);
                argument += SineArgumentCorrection * sin2u + CosineArgumentCorrection * cos2u;
                radius += SineRadiusCorrection * sin2u + CosineRadiusCorrection * cos2u;
                inclination += SineInclinationCorrection * sin2u + CosineInclinationCorrection * cos2u;
            }

            (sinInclination, cosInclination) = SinCos(inclination);
        }

        var (sinArgument, cosArgument) = SinCos(argument);
        double xOrbit = radius * cosArgument;
        double yOrbit = radius * sinArgument;

        // The node angle subtracts Earth's rotation over tk + TimeOfEphemeris and adds the node
        // drift over tk, which places the orbit in the Earth-fixed frame.
        var (sinNode, cosNode) = SinCos(FastMath.NormalizeRadiansPi(RightAscension - GeodeticDatum.AngularVelocity * (tk + TimeOfEphemeris) + RightAscensionRate * tk));

        // The in-plane position is rotated by the inclination about the node line and then by the
        // node angle about the z axis.
        double yCosInclination = yOrbit * cosInclination;
        double x = xOrbit * cosNode - yCosInclination * sinNode;
        double y = xOrbit * sinNode + yCosInclination * cosNode;
        double z = yOrbit * sinInclination;

        // Below Velocity accuracy, the position is returned alone and the relativistic correction
        // is zero.
        if (accuracy >= AccuracyLevel.Velocity)
        {
            // n/(1 − e cos E) is the eccentric-anomaly rate; multiplied by sqrt(1 − e²)/(1 − e cos
            // E) it becomes the true-anomaly rate, and the semi-major axis times that rate times e
            // sin E gives the radius rate.
            double meanMotionRatio = correctedMeanMotion / oneMinusECosE;
            double anomalyRate = meanMotionRatio * myEccentricityFactor / oneMinusECosE;
            double argumentRate = anomalyRate;
            double inclinationRate = PerigeeRate;
            double radiusRate = mySemiMajorAxisSquare * meanMotionRatio * eSinE;

            if (myHasHarmonicCorrections)
            {
                // Each harmonic pair S·sin2u + C·cos2u differentiates to 2·rate·(S·cos2u −
                // C·sin2u).
                double twiceAnomalyRate = anomalyRate + anomalyRate;
                inclinationRate += twiceAnomalyRate * (SineInclinationCorrection * cos2u - CosineInclinationCorrection * sin2u);
                argumentRate += twiceAnomalyRate * (SineArgumentCorrection * cos2u - CosineArgumentCorrection * sin2u);
                radiusRate += twiceAnomalyRate * (SineRadiusCorrection * cos2u - CosineRadiusCorrection * sin2u);
            }

            // Matches the node angle: node drift minus Earth's rotation rate.
            double nodeRate = RightAscensionRate - GeodeticDatum.AngularVelocity;
            double tangentialRate = radius * argumentRate;
            double xOrbitRate = radiusRate * cosArgument - tangentialRate * sinArgument;
            double yOrbitRate = radiusRate * sinArgument + tangentialRate * cosArgument;
            double sinNodeCosInclination = sinNode * cosInclination;
            double cosNodeCosInclination = cosNode * cosInclination;
            double xOrbitNodeRate = xOrbit * nodeRate;
            double inclinationRateSin = inclinationRate * sinInclination;

            // Product-rule derivative of the rotated position, with in-plane rates, node turning
            // and inclination change each contributing.
            double vx = xOrbitRate * cosNode - xOrbitNodeRate * sinNode - yOrbitRate * sinNodeCosInclination
                      - yOrbit * (nodeRate * cosNodeCosInclination - inclinationRateSin * sinNode);
            double vy = xOrbitRate * sinNode + xOrbitNodeRate * cosNode + yOrbitRate * cosNodeCosInclination
                      - yOrbit * (nodeRate * sinNodeCosInclination + inclinationRateSin * cosNode);
            double vz = yOrbitRate * sinInclination + yOrbit * inclinationRate * cosInclination;

            Ecef result = new(x, y, z, vx, vy, vz);
            // Scales the dot product of position and velocity by a tabulated constant, so it
            // exists only when velocity does.
            relativisticCorrection = IntConstants.GetDouble(32) * (x * vx + y * vy + z * vz);

            if (accuracy >= AccuracyLevel.Acceleration)
            {
                // Gravity is modelled as a point mass −GM/r³ plus a GM·Re²/r⁵ term scaled by a
                // tabulated constant and shaped by 5z²/r². The x and y components add
                // rotating-frame terms: 2ω·v for Coriolis and ω²·x, ω²·y for centrifugal.
                double radiusSquare = radius * radius;
                double radiusCube = radius * radiusSquare;
                double equatorialRadiusSquare = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
                double oblateness = IntConstants.GetDouble(33) * GeodeticDatum.GM * equatorialRadiusSquare / (radiusSquare * radiusCube);
                double central = -GeodeticDatum.GM / radiusCube;
                double zRatio = 5.0 * z * z / radiusSquare;
                double horizontal = central + oblateness * (1.0 - zRatio);

                double ax = horizontal * x + GeodeticDatum.AngularVelocity * (vy + vy + x * GeodeticDatum.AngularVelocity);
                double ay = horizontal * y - GeodeticDatum.AngularVelocity * (vx + vx - y * GeodeticDatum.AngularVelocity);
                double az = (central + oblateness * (3.0 - zRatio)) * z;

                Vector3D acceleration = new(ax, ay, az);
                return (result, acceleration);
            }

            return (result, Vector3D.Empty);
        }

        relativisticCorrection = 0.0;
        return (new Ecef(x, y, z), Vector3D.Empty);
    }

    /// <summary>
    /// Uses a quadratic in seconds since the ephemeris time, evaluated in Horner form and without
    /// timeOffset. With bias 1e-4, drift 1e-11, rate 0 and 3600 s elapsed, the result is 1e-4 +
    /// 3.6e-8 = 1.00036e-4.
    /// </summary>
    internal override double ComputeClockBias(GnssTime time)
    {
        GnssTime ephemerisTime = GnssTime.FromGalileoNavic(WeekNumber, TimeOfEphemeris);
        double delta = (time - ephemerisTime).Seconds;
        return ClockBias + delta * (ClockDrift + delta * ClockDriftRate);
    }

    /// <summary>
    /// The copy keeps every orbit value but drops the clock polynomial, so ComputeClockBias on it
    /// returns zero at any time; the cast throws unless the base returns a KeplerSatellite.
    /// </summary>
    internal override Satellite WithSignal(SatelliteStatus status)
    {
        var result = (KeplerSatellite)base.WithSignal(status);
        result.ClockBias = 0.0;
        result.ClockDrift = 0.0;
        result.ClockDriftRate = 0.0;
        return result;
    }

    /// <summary>
    /// MemberwiseClone copies fields shallowly: cached derived values stay in step, but the
    /// Coefficients and SecondaryCoefficients arrays are shared with the original.
    /// </summary>
    internal override Satellite CloneSatellite() => (KeplerSatellite)MemberwiseClone();
}
