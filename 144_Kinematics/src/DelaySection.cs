/*
 * Represents a stationary pause: it stores a positive duration at one location, and every
 * distance, location and velocity query returns zero or that location.
 */
using System;
using Melmevo.Kinematics;

internal sealed class DelaySection : Section
{
    public DelaySection(in Melmevo.Geodetics.Geodetic location, in double duration)
    {
        // A zero or negative duration throws ArgumentOutOfRangeException.
        if (duration <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16758), StringResources.GetString(16753));
        }

        Time = duration;
        EntryLocation = location;
        ExitLocation = location;
    }

    public override double DistanceAtTime(in double time) => Constants.GetDouble(0);

    public override Melmevo.Geodetics.Geodetic LocationAtTime(in double time) => EntryLocation;

    public override Melmevo.Geodetics.Geodetic LocationAtDistance(in double distance) => EntryLocation;

    public override double VelocityAtTime(in double time) => Constants.GetDouble(0);

    internal override double VelocityAtDistance(in double distance) => Constants.GetDouble(0);
}
