using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Melmevo.Geodetics;
using Melmevo.Kinematics;

using FastMath = Melmevo.Maths.FastMath;

/// <summary>A vehicle-path section which turns through an arc around an apex point, between the entry and exit legs of a corner.</summary>
internal sealed class ApexSection : Section
{
    private readonly Geodetic startPoint;
    private readonly Geodetic apexPoint;
    private readonly Geodetic endPoint;
    private readonly double entrySpeedLimit;
    private readonly double apexSpeedLimit;
    private readonly double exitSpeedLimit;
    private readonly double delay;
    private readonly TurnSolver solver;
    private readonly double turnDistance;
    private readonly double turnSpeed;
    private readonly double arcAngle;
    private readonly double entryLegDistance;
    private readonly double exitLegDistance;
    private readonly double entryArcDistance;
    private readonly double exitArcDistance;
    private readonly Vector3D entryPosition;
    private readonly Vector3D apexPosition;
    private readonly Vector3D exitPosition;
    private readonly double entryRadius;
    private readonly double apexRadius;
    private readonly double exitRadius;
    private readonly Vector3D entryTangent;
    private readonly Vector3D entryNormal;
    private readonly Vector3D exitTangent;
    private readonly Vector3D exitNormal;
    private readonly double inverseArea;
    private readonly double distancePerLength;
    private readonly double lengthPerDistance;
    private readonly double entryRunLength;
    private readonly double exitRunLength;

    /// <summary>Initializes a new instance of the <see cref="ApexSection"/> record.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public ApexSection(in Geodetic from, in Geodetic vertex, in Geodetic to, in double fromSpeed, in double apexSpeed, in double toSpeed, in double delay)
    {
        // All three speeds must be positive, and delay must not be negative, before any geometry
        // is built.
        if (fromSpeed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17599), StringResources.GetString(17980));
        }

        if (apexSpeed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17941), StringResources.GetString(18019));
        }

        if (toSpeed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18010), StringResources.GetString(18000));
        }

        if (delay < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18063), StringResources.GetString(18053));
        }

        this.startPoint = from;
        this.apexPoint = vertex;
        this.endPoint = to;
        this.entrySpeedLimit = fromSpeed;
        this.apexSpeedLimit = apexSpeed;
        this.exitSpeedLimit = toSpeed;
        this.delay = delay;

        // Geometry is worked out at zero altitude. Real altitudes are put back only at the arc
        // ends and during interpolation.
        var from0 = from.SetAltitude(Constants.GetDouble(0));
        var vertex0 = vertex.SetAltitude(Constants.GetDouble(0));
        var to0 = to.SetAltitude(Constants.GetDouble(0));

        this.apexRadius = vertex0.GetGeocentricRadius();
        // The ratio of radius to radius plus apex altitude. It scales speeds and delay to ground
        // level at the apex.
        var endOverRadii = this.apexRadius / (vertex.Altitude + this.apexRadius);
        var fromGyrationRadius = fromSpeed * endOverRadii;
        var apexGyrationRadius = apexSpeed * endOverRadii;
        var toGyrationRadius = toSpeed * endOverRadii;
        var delayGyrationRadius = delay * endOverRadii;
        this.entryLegDistance = from0.SurfaceDistance(in vertex0);
        this.exitLegDistance = vertex0.SurfaceDistance(in to0);

        this.apexPosition = vertex0.ToEcef().Position;
        Double fromEcefToVertEcef = (from0.ToEcef().Position - this.apexPosition).Magnitude();
        Double toEcefToVertEcef = (to0.ToEcef().Position - this.apexPosition).Magnitude();

        // Puts a limit on the vertex exiting a corridor.
        var minToEitherSide = Math.Min(fromEcefToVertEcef, toEcefToVertEcef);
        // When either neighbour is very close to the apex, the corner collapses onto the vertex.
        // Time and turnDistance stay zero, and LocationAtTime returns the apex point.
        if (minToEitherSide < Constants.GetDouble(2))
        {
            this.EntryLocation = vertex;
            this.ExitLocation = vertex;
            this.EntryVelocity = fromSpeed;
            this.ExitVelocity = fromSpeed;
            this.turnSpeed = fromGyrationRadius;
            this.solver = new TurnSolver();
            return;
        }

        Double startHeading = default, vertHeading = default;
        vertex0.SurfaceDistance(in from0, ref startHeading);
        // startHeading points from the vertex back toward the start. This shift by a fixed
        // constant, up or down to stay in range, gives the bearing on which the turn angle is
        // measured.
        var startBearing = startHeading < Constants.GetDouble(16) ? startHeading + Constants.GetDouble(16) : startHeading - Constants.GetDouble(16);
        vertex0.SurfaceDistance(in to0, ref vertHeading);
        this.arcAngle = Math.Abs(FastMath.NormalizeRadiansPi(vertHeading - startBearing));
        // Both end values of the angle are treated as no turn, which also keeps the later cross
        // product from becoming zero.
        if (FastMath.AlmostEquals(this.arcAngle, Constants.GetDouble(0)) || FastMath.AlmostEquals(this.arcAngle, Constants.GetDouble(16)))
        {
            this.EntryLocation = vertex;
            this.ExitLocation = vertex;
            this.EntryVelocity = fromSpeed;
            this.ExitVelocity = fromSpeed;
            this.turnSpeed = fromGyrationRadius;
            this.solver = new TurnSolver();
            return;
        }

        this.solver = new TurnSolver(this.arcAngle, fromGyrationRadius, apexGyrationRadius, toGyrationRadius, minToEitherSide, delayGyrationRadius);

        // Doubles as the time scalar and the *distance* into the section of travel.
        this.turnDistance = this.solver.qr + this.solver.qr;
        this.turnSpeed = this.solver.qt;
        // Travel time over the arc at the solver's turning speed.
        this.Time = this.turnDistance / this.turnSpeed;

        var enterArc = vertex0.VectorTravel(startHeading, this.solver.qs);

        this.entryRadius = enterArc.GetGeocentricRadius();
        this.entryPosition = enterArc.ToEcef().Position;

        // Entry and exit run lengths are taken from a point the same solver distance out along
        // each leg. They are kept for route code to read.
        var fromTravel = vertex0.VectorTravel(startHeading, this.solver.qu);
        this.entryRunLength = fromTravel.SurfaceDistance(in vertex0);

        var toTravel = vertex0.VectorTravel(vertHeading, this.solver.qu);
        this.exitRunLength = toTravel.SurfaceDistance(in vertex0);

        Double entryHeading = default;
        this.entryArcDistance = enterArc.SurfaceDistance(in vertex0, ref entryHeading);
        this.EntryHeading = entryHeading;
        // Altitude at the arc start, worked out from the fraction of the entry leg between the arc
        // start and the apex.
        var entryAltitude = vertex.Altitude + this.entryArcDistance / this.entryLegDistance * (from.Altitude - vertex.Altitude);
        this.EntryLocation = enterArc.SetAltitude(entryAltitude);

        var exitArc = vertex0.VectorTravel(vertHeading, this.solver.qs);

        this.exitRadius = exitArc.GetGeocentricRadius();
        this.exitPosition = exitArc.ToEcef().Position;
        Double apexHeading = default, exitHeading = default;
        this.exitArcDistance = vertex0.SurfaceDistance(in exitArc, ref apexHeading, ref exitHeading);
        this.ExitHeading = exitHeading;
        var exitAltitude = vertex.Altitude + this.exitArcDistance / this.exitLegDistance * (to.Altitude - vertex.Altitude);
        this.ExitLocation = exitArc.SetAltitude(exitAltitude);

        // Give notional velocity changes between locations.
        var averageDifference = Constants.GetDouble(5) * (entryAltitude + vertex.Altitude + exitAltitude);
        this.EntryVelocity = this.turnSpeed * (averageDifference + this.apexRadius) / this.apexRadius;
        // Snaps to the requested entry speed when within a small tolerance, so a straight leg can
        // join without a speed step.
        if (Math.Abs(this.EntryVelocity - fromSpeed) < Constants.GetDouble(3))
        {
            this.EntryVelocity = fromSpeed;
        }

        // Speed is constant over the turn, so exit velocity matches entry velocity.
        this.ExitVelocity = this.EntryVelocity;

        this.Length = this.EntryVelocity * this.Time;
        this.Distance = this.solver.qr * Constants.GetDouble(17);

        this.distancePerLength = this.Distance / this.Length;
        this.lengthPerDistance = this.Length / this.Distance;

        // Establishes entry/exit tangents.
        var ecefToEntryArc = this.entryPosition - this.apexPosition;
        var ecefToExitArc = this.exitPosition - this.apexPosition;
        this.entryTangent = ecefToEntryArc.Normalize();
        this.exitTangent = ecefToExitArc.Normalize();

        // Gives projections of end of sum of start-end vectors onto each.
        var vectorSum = ecefToEntryArc + ecefToExitArc;
        var origo = this.apexPosition + vectorSum;
        var sumDotStart = vectorSum.DotProduct(ref this.entryTangent);
        var tangentStart = this.apexPosition + this.entryTangent * sumDotStart;
        var radiusTangentOrigoStart = origo - tangentStart;
        this.entryNormal = radiusTangentOrigoStart.Normalize();

        var sumDotEnd = vectorSum.DotProduct(ref this.exitTangent);
        var tangentEnd = this.apexPosition + this.exitTangent * sumDotEnd;
        var radiusTangentOrigoEnd = origo - tangentEnd;
        this.exitNormal = radiusTangentOrigoEnd.Normalize();

        // Prepares the area weighting between the three points.
        var enterEcefToApex = this.apexPosition - this.entryPosition;
        var enterEcefToExitArc = this.exitPosition - this.entryPosition;
        var crossProduct = enterEcefToApex.CrossProduct(ref enterEcefToExitArc);
        var crossMagnitude = crossProduct.Magnitude();

        // Weights in Interpolate are sub-triangle areas times this value. The turn-angle checks
        // above keep the triangle from collapsing to zero area.
        this.inverseArea = Constants.GetDouble(10) / crossMagnitude;
    }

    /// <summary>Gets the angle (<b>rads</b>) turned through at the apex.</summary>
    public Double ArcAngle
    {
        [DebuggerStepThrough]
        get => this.arcAngle;
    }

    /// <summary>Gets the surface distance between the start of the arc and the apex in metres.</summary>
    internal Double EntryArcDistance
    {
        [DebuggerStepThrough]
        get => this.entryArcDistance;
    }

    /// <summary>Gets the surface distance between the apex and the end of the arc in metres.</summary>
    internal Double ExitArcDistance
    {
        [DebuggerStepThrough]
        get => this.exitArcDistance;
    }

    /// <summary>Gets the surface distance between the <see cref="StartPoint"/> and the <see cref="ApexPoint"/> in metres.</summary>
    /// <remarks>Altitude is ignored.</remarks>
    internal Double EntryLegDistance
    {
        [DebuggerStepThrough]
        get => this.entryLegDistance;
    }

    /// <summary>Gets the surface distance between the <see cref="ApexPoint"/> and the <see cref="EndPoint"/> in metres.</summary>
    /// <remarks>Altitude is ignored.</remarks>
    internal Double ExitLegDistance
    {
        [DebuggerStepThrough]
        get => this.exitLegDistance;
    }

    internal Geodetic StartPoint
    {
        [DebuggerStepThrough]
        get => this.startPoint;
    }

    internal Geodetic ApexPoint
    {
        [DebuggerStepThrough]
        get => this.apexPoint;
    }

    internal Geodetic EndPoint
    {
        [DebuggerStepThrough]
        get => this.endPoint;
    }

    internal Double EntrySpeedLimit
    {
        [DebuggerStepThrough]
        get => this.entrySpeedLimit;
    }

    internal Double ApexSpeedLimit
    {
        [DebuggerStepThrough]
        get => this.apexSpeedLimit;
    }

    internal Double ExitSpeedLimit
    {
        [DebuggerStepThrough]
        get => this.exitSpeedLimit;
    }

    internal Double Delay
    {
        [DebuggerStepThrough]
        get => this.delay;
    }

    internal Double EntryRunLength
    {
        [DebuggerStepThrough]
        get => this.entryRunLength;
    }

    internal Double ExitRunLength
    {
        [DebuggerStepThrough]
        get => this.exitRunLength;
    }

    public override Double DistanceAtTime(in Double time)
    {
        if (time <= Constants.GetDouble(0))
        {
            return Constants.GetDouble(0);
        }

        if (time >= this.Time)
        {
            return this.Length;
        }

        // Turning speed is constant, so arc distance grows linearly with time before being
        // converted to travelled length.
        return time * this.turnSpeed * this.lengthPerDistance;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public override Geodetic LocationAtTime(in Double time)
    {
        if (FastMath.AlmostEquals(this.turnDistance, Constants.GetDouble(0)))
        {
            return this.ApexPoint;
        }

        if (time <= Constants.GetDouble(0))
        {
            return this.EntryLocation;
        }

        if (time >= this.Time)
        {
            return this.ExitLocation;
        }

        // Apply the travel to the arc portion.
        Vector3D unitVectorAtTime;
        var distanceIntoArc = time * this.turnSpeed;
        // The first half is placed against the entry tangent. After qr, the second half is
        // measured back from the end against the exit tangent, so the curve is symmetric about the
        // apex.
        if (distanceIntoArc <= this.solver.qr)
        {
            var (entryEquantex, entryRadius) = this.solver.gd(distanceIntoArc);
            unitVectorAtTime = this.apexPosition + this.entryTangent * entryEquantex + this.entryNormal * entryRadius;
        }
        else
        {
            var (exitEquantex, exitRadius) = this.solver.gd(this.Distance - distanceIntoArc);
            unitVectorAtTime = this.apexPosition + this.exitTangent * exitEquantex + this.exitNormal * exitRadius;
        }

        // Radius and altitude are blended separately. Scaling the vector to the blended radius
        // puts the point back onto the surface before the altitude is applied.
        var newRadius = this.Interpolate(unitVectorAtTime, this.entryRadius, this.apexRadius, this.exitRadius);
        var altitude = this.Interpolate(unitVectorAtTime, this.EntryLocation.Altitude, this.ApexPoint.Altitude, this.ExitLocation.Altitude);
        var normalized = unitVectorAtTime * (newRadius / unitVectorAtTime.Magnitude());
        var newHeight = new Ecef(ref normalized).ToGeodetic();
        return newHeight.SetAltitude(altitude);
    }

    /// <summary>Gets the <see cref="Geodetic"/> location at the <paramref name="distance"/> specified.</summary>
    /// <param name="distance">The distance into the <see cref="Section"/> (<b>meters</b>), from <c>0</c> to <see cref="Section.Length"/>.</param>
    /// <returns>The location at the specified distance.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public override Geodetic LocationAtDistance(in Double distance)
    {
        if (distance <= Constants.GetDouble(0))
        {
            return this.EntryLocation;
        }

        if (distance >= this.Length)
        {
            return this.ExitLocation;
        }

        // Apply the travel to the arc portion.
        Vector3D unitVectorAtDistance;
        // Converts travelled length to arc distance, the reverse of the conversion used in
        // DistanceAtTime.
        var distanceIntoArc = distance * this.distancePerLength;
        if (distanceIntoArc <= this.solver.qr)
        {
            var (entryEquantex, entryRadius) = this.solver.gd(distanceIntoArc);
            unitVectorAtDistance = this.apexPosition + this.entryTangent * entryEquantex + this.entryNormal * entryRadius;
        }
        else
        {
            var (exitEquantex, exitRadius) = this.solver.gd(this.Distance - distanceIntoArc);
            unitVectorAtDistance = this.apexPosition + this.exitTangent * exitEquantex + this.exitNormal * exitRadius;
        }

        var newRadius = this.Interpolate(unitVectorAtDistance, this.entryRadius, this.apexRadius, this.exitRadius);
        var altitude = this.Interpolate(unitVectorAtDistance, this.EntryLocation.Altitude, this.ApexPoint.Altitude, this.ExitLocation.Altitude);
        var normalized = unitVectorAtDistance * (newRadius / unitVectorAtDistance.Magnitude());
        var newHeight = new Ecef(ref normalized).ToGeodetic();
        return newHeight.SetAltitude(altitude);
    }

    /// <summary>Gets the instantaneous velocity of travel along an <see cref="ApexSection"/>.</summary>
    /// <param name="time">The time (in seconds) at which to calculate the velocity.</param>
    /// <returns>The velocity (<b>in metres-per-second</b>) at the time specified.</returns>
    public override Double VelocityAtTime(in Double time)
    {
        return this.EntryVelocity;
    }

    /// <summary>Gets the instantaneous velocity of travel along an <see cref="ApexSection"/>.</summary>
    /// <param name="distance">The distance (in metres) at which to calculate the velocity.</param>
    /// <returns>The velocity (<b>in metres-per-second</b>) at the distance specified.</returns>
    internal override Double VelocityAtDistance(in Double distance)
    {
        return this.EntryVelocity;
    }

    /// <summary>Interpolates a value at the given <paramref name="unitVector"/> from the values at the entry, apex and exit points.</summary>
    /// <param name="unitVector">The position vector of the point to interpolate at.</param>
    /// <param name="from">The value at the start of the corner.</param>
    /// <param name="apex">The value at the apex of the corner.</param>
    /// <param name="to">The value at the end of the corner.</param>
    /// <returns>The area-weighted value at the <paramref name="unitVector"/>.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private Double Interpolate(in Vector3D unitVector, in Double from, in Double apex, in Double to)
    {
        Vector3D b = this.entryPosition - unitVector;
        Vector3D c = this.apexPosition - unitVector;
        Vector3D d = this.exitPosition - unitVector;

        // Each weight is the area opposite one corner. At the entry position, b is zero, so only
        // the from weight is non-zero.
        var firstFirst = c.CrossProduct(ref d).Magnitude() * this.inverseArea;
        var firstSecond = d.CrossProduct(ref b).Magnitude() * this.inverseArea;
        var firstThird = b.CrossProduct(ref c).Magnitude() * this.inverseArea;

        return firstFirst * from + firstSecond * apex + firstThird * to;
    }
}
