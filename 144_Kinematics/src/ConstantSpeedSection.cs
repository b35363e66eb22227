using System;
using System.Runtime.CompilerServices;

using Melmevo.Geodetics;
using Melmevo.Kinematics;

/// <summary>A vehicle-path section which connects two points at a constant speed, with altitude varied pro-rata along the surface distance.</summary>
internal sealed class ConstantSpeedSection : Section
{
    private readonly double entrySurfaceSpeed;
    private readonly double halfSurfaceAcceleration;
    private readonly double altitudePerMetre;
    private readonly double distancePerLength;
    private readonly double lengthPerDistance;

    /// <summary>Initializes a new instance of the <see cref="ConstantSpeedSection"/> record.</summary>
    /// <param name="from">From this <see cref="Geodetic"/> location.</param>
    /// <param name="to">To this <see cref="Geodetic"/> location.</param>
    /// <param name="velocity">The velocity along the section.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="velocity"/> is <c>0</c> or less.</exception>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public ConstantSpeedSection(in Geodetic from, in Geodetic to, in double velocity)
    {
        // Zero or negative velocity is rejected because Time divides by the summed surface speeds.
        if (velocity <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17494), StringResources.GetString(16725));
        }

        this.EntryLocation = from;
        this.ExitLocation = to;
        this.EntryVelocity = velocity;
        this.ExitVelocity = velocity;

        Double entryHeading = default, exitHeading = default;
        // One call returns the surface distance and both headings. The exit heading can differ
        // from the entry heading because the path follows the curved surface.
        this.Distance = from.SurfaceDistance(in to, ref entryHeading, ref exitHeading);
        this.EntryHeading = entryHeading;
        this.ExitHeading = exitHeading;

        var fromRadius = from.GetGeocentricRadius();
        // Scales the speed down to ground level by radius over radius plus altitude. At zero
        // altitude the surface speed equals the velocity.
        this.entrySurfaceSpeed = velocity * fromRadius / (from.Altitude + fromRadius);
        // Below this distance, the constructor stops before Time, Length and the ratios are set.
        // They stay zero, and every lookup returns the entry or exit values.
        if (this.Distance < Constants.GetDouble(2))
        {
            return;
        }

        var toRadius = to.GetGeocentricRadius();
        var exitSurfaceSpeed = velocity * toRadius / (to.Altitude + toRadius);

        // Altitude changes linearly with surface distance, not with time, so LocationAtTime and
        // LocationAtDistance agree on height.
        this.altitudePerMetre = (to.Altitude - from.Altitude) / this.Distance;

        // Average of the entry and exit surface speeds under a linear change. For 1000 m at 10 m/s
        // at both ends, this gives 2000 / 20 = 100 s.
        this.Time = (this.Distance + this.Distance) / (this.entrySurfaceSpeed + exitSurfaceSpeed);
        // Any difference between entry and exit surface speed comes only from their altitudes.
        // Equal altitudes make this zero.
        this.halfSurfaceAcceleration = Constants.GetDouble(1) * (exitSurfaceSpeed - this.entrySurfaceSpeed) / this.Time;
        // Length is the distance travelled at the true velocity, so it exceeds Distance when the
        // vehicle is above the surface radius.
        this.Length = velocity * this.Time;

        this.distancePerLength = this.Distance / this.Length;
        this.lengthPerDistance = this.Length / this.Distance;
    }

    /// <summary>Gets the distance into the <see cref="Section"/> (<b>m</b>) which is reached at the specified <paramref name="time"/> (<b>s</b>).</summary>
    /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
    /// <returns>The distance into the <see cref="Section"/> (<b>meters</b>), from zero to <see cref="Section.Length"/>.</returns>
    /// <remarks>Altitude is ignored; use <see cref="Section.LocationAtTime"/> to take other axes into account.</remarks>
    public override double DistanceAtTime(in double time)
    {
        if (time <= Constants.GetDouble(0))
        {
            return Constants.GetDouble(0);
        }

        if (time >= this.Time)
        {
            return this.Length;
        }

        // Surface distance at this time, under constant acceleration, converted to travelled
        // length by lengthPerDistance.
        return (this.entrySurfaceSpeed + this.halfSurfaceAcceleration * time) * time * this.lengthPerDistance;
    }

    /// <summary>Gets the <see cref="Geodetic"/> location at the <paramref name="time"/> specified.</summary>
    /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
    /// <returns>The location at the specified time.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public override Geodetic LocationAtTime(in double time)
    {
        if (time <= Constants.GetDouble(0))
        {
            return this.EntryLocation;
        }

        if (time >= this.Time)
        {
            return this.ExitLocation;
        }

        // Apply the acceleration/deceleration to the linear portion.
        var surfaceDistance = (this.entrySurfaceSpeed + this.halfSurfaceAcceleration * time) * time;
        // Travels along the entry heading only; the exit heading is not used here.
        var surfaceLocation = this.EntryLocation.SurfaceTravel(this.EntryHeading, surfaceDistance);
        var altitude = this.EntryLocation.Altitude + surfaceDistance * this.altitudePerMetre;
        return surfaceLocation.SetAltitude(altitude);
    }

    /// <summary>Gets the <see cref="Geodetic"/> location at the <paramref name="distance"/> specified.</summary>
    /// <param name="distance">The distance into the <see cref="Section"/> (<b>meters</b>), from <c>0</c> to <see cref="Section.Length"/>.</param>
    /// <returns>The location at the specified distance.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public override Geodetic LocationAtDistance(in double distance)
    {
        if (distance <= Constants.GetDouble(0))
        {
            return this.EntryLocation;
        }

        if (distance >= this.Length)
        {
            return this.ExitLocation;
        }

        // Linear differential.
        var surfaceDistance = distance * this.distancePerLength;
        var surfaceLocation = this.EntryLocation.SurfaceTravel(this.EntryHeading, surfaceDistance);
        var altitude = this.EntryLocation.Altitude + surfaceDistance * this.altitudePerMetre;
        return surfaceLocation.SetAltitude(altitude);
    }

    /// <summary>Gets the instantaneous velocity of travel at the specified <paramref name="time"/> on the <see cref="Section"/>.</summary>
    /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
    /// <returns>The instantaneous velocity (<b>in metres-per-second</b>).</returns>
    public override double VelocityAtTime(in double time)
    {
        // Speed is the same over the whole section, so time is not used.
        return this.EntryVelocity;
    }

    /// <summary>Gets the instantaneous velocity of travel at the specified <paramref name="distance"/> on the <see cref="Section"/>.</summary>
    /// <param name="distance">The distance into the <see cref="Section"/> (<b>meters</b>).</param>
    /// <returns>The velocity (<b>in metres-per-second</b>) at the distance specified.</returns>
    internal override double VelocityAtDistance(in double distance)
    {
        return this.EntryVelocity;
    }
}
