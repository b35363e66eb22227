/*
 * Models an orbiting satellite by mean orbital elements and turns them into an Earth-fixed
 * position, and at higher accuracy levels velocity and acceleration, for a given time.
 * ComputeStateVectors drives the path: it derives the period and mean motion of the current
 * revolution, iterates the semi-major axis, drifts node and perigee by a precession rate, applies
 * periodic corrections, solves Kepler's equation and projects the orbit into the rotating frame.
 * The angle set through ArgumentBase is cached with its sine and cosine, which each state
 * computation reads. ComputeClockBias returns GroupDelay negated.
 */
using System;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;

[System.Diagnostics.DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} Slot = {Slot} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
internal sealed partial class KeplerSatellite3 : Satellite
{
    private const double J2 = 0.00108262575;
    private const double NominalPeriod = 43200.0;
    private const double NominalInclination = 1.0995574287564276;
    private const double InverseTwoPi = 0.15915494309189535;
    private double argumentBase;
    /// <summary>
    /// Written by the ArgumentBase setter together with the two cached values below, which
    /// ComputeStateVectors uses as the inclination's sine and cosine.
    /// </summary>
    private double argumentOfLatitude;
    private double sinArgumentOfLatitude;
    private double cosArgumentOfLatitude;
    private double inclination;
    private double periodAdjustment;
    private double periodRate;
    private double eccentricity;
    private double nodeLongitude;
    private int week;
    private GnssTime referenceTime;
    private GnssTime lastUpdateTime;
    private Vector3D position;
    private Vector3D velocity;
    private Vector3D acceleration;
    private double clockBias;
    private double clockDrift;
    private double clockDriftRate;
    private double groupDelay;
    private int dataIssue;

    internal override Datum GeodeticDatum => GlonassConstellation.GeodeticDatum;

    public override ConstellationType ConstellationType => (ConstellationType)IntConstants.ewj(1);

    public double Inclination
    {
        get => inclination;
        set => inclination = value;
    }

    public double PeriodAdjustment
    {
        get => periodAdjustment;
        set => periodAdjustment = value;
    }

    public double PeriodRate
    {
        get => periodRate;
        set => periodRate = value;
    }

    /// <summary>
    /// A base period from the constant table plus PeriodAdjustment; ComputeStateVectors lengthens
    /// it further per revolution by PeriodRate.
    /// </summary>
    public double OrbitalPeriod => IntConstants.ewm(45) + PeriodAdjustment;

    public double Eccentricity
    {
        get => eccentricity;
        set => eccentricity = value;
    }

    public double ArgumentBase
    {
        get => argumentBase;
        set
        {
            argumentBase = value;
            // Recomputes the offset angle and caches its sine and cosine here, so each state
            // computation reuses them instead of calling SinCos again.
            argumentOfLatitude = IntConstants.ewm(414) + value;
            (sinArgumentOfLatitude, cosArgumentOfLatitude) = SinCos(argumentOfLatitude);
        }
    }

    public double ArgumentOfLatitude => argumentOfLatitude;

    public double NodeLongitude
    {
        get => nodeLongitude;
        set => nodeLongitude = value;
    }

    public int Week
    {
        get => week;
        set => week = value;
    }

    public GnssTime ReferenceTime
    {
        get => referenceTime;
        set => referenceTime = value;
    }

    public GnssTime LastUpdateTime
    {
        get => lastUpdateTime;
        set => lastUpdateTime = value;
    }

    public Vector3D Position
    {
        get => position;
        set => position = value;
    }

    public Vector3D Velocity
    {
        get => velocity;
        set => velocity = value;
    }

    public Vector3D Acceleration
    {
        get => acceleration;
        set => acceleration = value;
    }

    public double ClockBias
    {
        get => clockBias;
        set => clockBias = value;
    }

    public double ClockDrift
    {
        get => clockDrift;
        set => clockDrift = value;
    }

    public double ClockDriftRate
    {
        get => clockDriftRate;
        set => clockDriftRate = value;
    }

    public double GroupDelay
    {
        get => groupDelay;
        set => groupDelay = value;
    }

    public int DataIssue
    {
        get => dataIssue;
        set => dataIssue = value;
    }

    public bool IsEnabled2 => IntConstants.ewj(1) != 0;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override (Ecef, Vector3D) ComputeStateVectors(in GnssTime time, in double timeToTransmission, AccuracyLevel accuracy, out double clockCorrection)
    {
        // Seconds since ReferenceTime, shifted by timeToTransmission; a negative value gives a
        // negative revolution count below, e.g. Floor(-0.5) = -1.
        var elapsed = (time - ReferenceTime).Seconds + timeToTransmission;

        // Whole revolutions since the reference time and the draconic period at this point
        var revolutions = FastMath.Floor(elapsed / OrbitalPeriod);
        // Each revolution is longer by a PeriodRate step: with elapsed at 2.5 periods, revolutions
        // is 2 and the period grows by (2 + 2 + table constant) · PeriodRate.
        var period = OrbitalPeriod + (revolutions + revolutions + IntConstants.ewm(9)) * PeriodRate;
        var meanMotion = (GeodeticDatum.PI + GeodeticDatum.PI) / period;

        var sinInclinationSquared = sinArgumentOfLatitude * sinArgumentOfLatitude;
        var cosInclinationSquared = cosArgumentOfLatitude * cosArgumentOfLatitude;
        // The axis is iterated from the period; harmonicFactor comes back from the same iteration
        // and, times mean motion, gives the precession rate that drifts the node and perigee.
        var semiMajorAxis = ComputeSemiMajorAxis(in period, in sinInclinationSquared, out var harmonicFactor);
        var precession = meanMotion * harmonicFactor;
        var node = ComputeNodeLongitude(in elapsed, in precession, in cosArgumentOfLatitude);
        var perigee = ComputeArgumentOfPerigee(in elapsed, in precession, in cosInclinationSquared);
        var meanArgument = ComputeMeanArgument(in perigee);
        // Subtracts the time taken by the completed revolutions, revolutions · (OrbitalPeriod +
        // PeriodRate · revolutions), so mean motion advances only over the time into the current
        // revolution.
        var meanLongitude = meanArgument + meanMotion * (elapsed - revolutions * (OrbitalPeriod + PeriodRate * revolutions));

        // Shared input for the correction helpers: one entry holds multiples of the mean argument,
        // another those of the mean longitude, each computed once.
        var harmonics = new HarmonicTerms[IntConstants.ewj(10)];
        harmonics[IntConstants.ewj(2)] = new HarmonicTerms(in meanArgument);
        harmonics[IntConstants.ewj(1)] = new HarmonicTerms(in meanLongitude);

        var (sinPerigee, cosPerigee) = SinCos(perigee);
        var eSinPerigee = Eccentricity * sinPerigee;
        var eCosPerigee = Eccentricity * cosPerigee;
        // correctionScale grows with the square of datum radius over orbit axis and multiplies
        // every periodic correction below.
        var axisRatio = GeodeticDatum.SemiMajorAxis / semiMajorAxis;
        var correctionScale = IntConstants.ewm(415) * axisRatio * axisRatio;
        var inclinationTerm = IntConstants.ewm(9) - IntConstants.ewm(0) * sinInclinationSquared;

        // Periodic corrections to the orbital elements
        semiMajorAxis += ComputeSemiMajorAxisCorrection(in correctionScale, in semiMajorAxis, in sinInclinationSquared, in inclinationTerm, in eCosPerigee, in eSinPerigee, harmonics);
        // Every helper reads the uncorrected eSinPerigee and eCosPerigee; the two corrections are
        // kept aside and added only after the last helper runs, so no helper is fed partly
        // corrected values.
        var eSinCorrection = ComputeEccentricitySinCorrection(in correctionScale, in sinInclinationSquared, in cosInclinationSquared, in inclinationTerm, in eCosPerigee, in eSinPerigee, harmonics);
        var eCosCorrection = ComputeEccentricityCosCorrection(in correctionScale, in sinInclinationSquared, in cosInclinationSquared, in inclinationTerm, in eCosPerigee, in eSinPerigee, harmonics);
        node += ComputeNodeLongitudeCorrection(in correctionScale, in cosArgumentOfLatitude, in eCosPerigee, in eSinPerigee, harmonics);
        meanLongitude += ComputeMeanLongitudeCorrection(in correctionScale, in sinInclinationSquared, in cosInclinationSquared, in inclinationTerm, in eCosPerigee, in eSinPerigee, harmonics);
        // The corrected angle's sine and cosine are used for the projection, while the cached
        // values still supply the squares and the node correction above.
        var (sinInclination, cosInclination) = SinCos(ArgumentOfLatitude + ComputeInclinationCorrection(in correctionScale, in sinArgumentOfLatitude, in cosArgumentOfLatitude, in eCosPerigee, in eSinPerigee, harmonics));
        eSinPerigee += eSinCorrection;
        eCosPerigee += eCosCorrection;

        // Rebuilding eccentricity and perigee from the corrected sine and cosine components keeps
        // both defined when eccentricity is near zero, where the perigee angle alone is undefined.
        var eccentricitySquared = eSinPerigee * eSinPerigee + eCosPerigee * eCosPerigee;
        var semiLatusRectum = semiMajorAxis * (IntConstants.ewm(9) - eccentricitySquared);
        var currentEccentricity = Math.Sqrt(eccentricitySquared);
        perigee = Math.Atan2(eSinPerigee, eCosPerigee);
        var meanAnomaly = meanLongitude - perigee;
        double keplerState1 = default, keplerState2 = default;
        // Solves Kepler's equation for the eccentric anomaly; the two zero-initialised locals are
        // passed by reference as the solver's working state.
        var eccentricAnomaly = OrbitalMechanics.InverseKepler(ref meanAnomaly, ref currentEccentricity, ref keplerState1, ref keplerState2);
        // Converts eccentric to true anomaly with the tangent relation, using the corrected
        // eccentricity.
        var trueAnomaly = IntConstants.ewm(26) * Math.Atan(Math.Sqrt((IntConstants.ewm(9) + currentEccentricity) / (IntConstants.ewm(9) - currentEccentricity)) * Math.Tan(IntConstants.ewm(31) * eccentricAnomaly));
        var (sinTrueAnomaly, cosTrueAnomaly) = SinCos(trueAnomaly);
        var latitudeArgument = trueAnomaly + perigee;
        var (sinNode, cosNode) = SinCos(node);
        var (sinLatitude, cosLatitude) = SinCos(latitudeArgument);

        // Rotates the orbital-plane position by argument of latitude, inclination and node; since
        // Earth rotation was already subtracted from the node, x, y and z come out Earth-fixed.
        var zFactor = sinLatitude * sinInclination;
        var cosNodeCosLatitude = cosNode * cosLatitude;
        var sinNodeCosLatitude = sinNode * cosLatitude;
        var cosNodeSinLatitude = cosNode * sinLatitude;
        var sinNodeSinLatitude = sinNode * sinLatitude;
        var xFactor = cosNodeCosLatitude - sinNodeSinLatitude * cosInclination;
        var yFactor = sinNodeCosLatitude + cosNodeSinLatitude * cosInclination;
        // Radius is the semi-latus rectum over this denominator, which is reused below as the
        // transverse velocity scale.
        var radiusDenominator = IntConstants.ewm(9) + currentEccentricity * cosTrueAnomaly;
        var radius = semiLatusRectum / radiusDenominator;
        var x = radius * xFactor;
        var y = radius * yFactor;
        var z = radius * zFactor;

        // Accuracy levels are tiered: position only, then velocity, then acceleration as the level
        // reaches each threshold.
        if ((int)accuracy >= IntConstants.ewj(1))
        {
            var velocityScale = Math.Sqrt(GeodeticDatum.GM / semiLatusRectum);
            var radialVelocity = velocityScale * currentEccentricity * sinTrueAnomaly;
            var transverseVelocity = velocityScale * radiusDenominator;
            var xTransverse = cosNodeSinLatitude + sinNodeCosLatitude * cosInclination;
            var yTransverse = sinNodeSinLatitude - cosNodeCosLatitude * cosInclination;
            // The angular-velocity terms take Earth rotation out of the inertial velocity, giving
            // velocity in the rotating frame.
            var vx = radialVelocity * xFactor - transverseVelocity * xTransverse + GeodeticDatum.AngularVelocity * y;
            var vy = radialVelocity * yFactor - transverseVelocity * yTransverse - GeodeticDatum.AngularVelocity * x;
            var vz = radialVelocity * zFactor + transverseVelocity * cosLatitude * sinInclination;
            var state = new Ecef(x, y, z, vx, vy, vz);
            clockCorrection = IntConstants.ewm(3);
            if ((int)accuracy >= IntConstants.ewj(10))
            {
                var radiusSquared = radius * radius;
                var radiusCubed = radius * radiusSquared;
                var axisSquared = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
                // Central gravity is -GM/r³; the oblateness term falls off as r⁵ and is weighted
                // differently for the horizontal and vertical axes through zRatio.
                var oblateness = IntConstants.ewm(416) * GeodeticDatum.GM * axisSquared / (radiusSquared * radiusCubed);
                var gravity = -GeodeticDatum.GM / radiusCubed;
                var zRatio = IntConstants.ewm(29) * z * z / radiusSquared;
                var horizontalGravity = gravity + oblateness * (IntConstants.ewm(9) - zRatio);
                // Coriolis (twice angular velocity times velocity) and centrifugal (angular
                // velocity squared times position) terms keep the acceleration in the rotating
                // frame.
                var ax = horizontalGravity * x + GeodeticDatum.AngularVelocity * (vy + vy + x * GeodeticDatum.AngularVelocity);
                var ay = horizontalGravity * y - GeodeticDatum.AngularVelocity * (vx + vx - y * GeodeticDatum.AngularVelocity);
                var az = (gravity + oblateness * (IntConstants.ewm(34) - zRatio)) * z;
                var stateAcceleration = new Vector3D(ax, ay, az);
                return (state, stateAcceleration);
            }
            return (state, Vector3D.Empty);
        }
        clockCorrection = IntConstants.ewm(3);
        return (new Ecef(x, y, z), Vector3D.Empty);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private double ComputeNodeLongitude(in double elapsed, in double precession, in double cosInclination)
    {
        // The node drifts by the precession term scaled by cosine of inclination, and Earth
        // rotation is subtracted so the result is in the rotating frame; both grow linearly with
        // elapsed.
        return NodeLongitude - (GeodeticDatum.AngularVelocity + IntConstants.ewm(0) * precession * cosInclination) * elapsed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private double ComputeArgumentOfPerigee(in double elapsed, in double precession, in double cosInclinationSquared)
    {
        // Starts from Inclination and drifts it linearly with elapsed time, at a rate set by
        // precession and the squared cosine passed in.
        return Inclination - precession * (IntConstants.ewm(28) - IntConstants.ewm(417) * cosInclinationSquared) * elapsed;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private double ComputeMeanArgument(in double perigee)
    {
        // Treats the angle as a true anomaly, converts it to an eccentric anomaly with the inverse
        // tangent relation, then forms a mean anomaly by Kepler's equation and adds the angle
        // back.
        double eccentricAnomaly = IntConstants.ewm(129) * Math.Atan(Math.Sqrt((IntConstants.ewm(9) - Eccentricity) / (IntConstants.ewm(9) + Eccentricity)) * Math.Tan(IntConstants.ewm(31) * perigee));
        return perigee + eccentricAnomaly - Eccentricity * Math.Sin(eccentricAnomaly);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
    private double ComputeSemiMajorAxis(in double period, in double sinInclinationSquared, out double harmonicFactor)
    {
        // These terms depend only on the properties, so they are fixed before the loop and only
        // the period changes between passes.
        double oneMinusESquared = IntConstants.ewm(9) - Eccentricity * Eccentricity;
        double perigeeTerm = IntConstants.ewm(9) + Eccentricity * Math.Cos(Inclination);
        double perigeeTermSquared = perigeeTerm * perigeeTerm;
        double inclinationTerm = IntConstants.ewm(26) - IntConstants.ewm(201) * sinInclinationSquared;
        double root = Math.Sqrt(oneMinusESquared * oneMinusESquared * oneMinusESquared);
        double correction = inclinationTerm * root / perigeeTermSquared + perigeeTermSquared * perigeeTerm / oneMinusESquared;
        double scaledCorrection = IntConstants.ewm(0) * correction;
        double currentPeriod = period;
        double axis = IntConstants.ewm(9);
        double previousAxis = axis;
        // Returns only once two successive axes agree within the tolerance; there is no pass
        // limit.
        while (true)
        {
            double scaledPeriod = currentPeriod * IntConstants.ewm(418);
            // Kepler's third law: the axis is the cube root of GM times the squared scaled period.
            axis = Math.Pow(scaledPeriod * scaledPeriod * GeodeticDatum.GM, 1.0 / 3.0);
            double semiLatusRectum = axis * oneMinusESquared;
            double ratio = GeodeticDatum.SemiMajorAxis / semiLatusRectum;
            // Reassigned on each pass, so the out value always matches the axis returned.
            harmonicFactor = IntConstants.ewm(419) * ratio * ratio;
            if (Math.Abs(axis - previousAxis) <= IntConstants.ewm(35))
            {
                return axis;
            }
            previousAxis = axis;
            // Rescales the original period, not the last adjusted one, by the harmonic correction
            // before the next pass.
            currentPeriod = period / (IntConstants.ewm(9) - harmonicFactor * scaledCorrection);
        }
    }

    /// <summary>
    /// Ignores time and returns the negated group delay.
    /// </summary>
    internal override double ComputeClockBias(GnssTime time) => -GroupDelay;

    internal override Satellite WithSignal(SatelliteStatus status)
    {
        KeplerSatellite3 satellite = (KeplerSatellite3)base.WithSignal(status);
        // The copy gets its group delay reset to a table constant, which ComputeClockBias then
        // returns negated.
        satellite.GroupDelay = IntConstants.ewm(413);
        return satellite;
    }

    /// <summary>
    /// MemberwiseClone copies every field shallowly, including the cached sine and cosine, so the
    /// clone needs no recomputation.
    /// </summary>
    internal override Satellite CloneSatellite() => (KeplerSatellite3)MemberwiseClone();
}
