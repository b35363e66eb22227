/*
 * Builds a Route between two geodetic points from up to three sections: an acceleration ArcSection
 * from startVelocity, a ConstantSpeedSection cruise, and a deceleration ArcSection down to
 * maximumVelocity, added to SectionList in that order. Trivial cases are handled first: a very
 * short distance produces no sections, and nearly equal speeds produce one straight section.
 * Otherwise the constructor tries a single ramp that fills the distance, then sizes ramps around
 * averageVelocity. If the summed ShapeFactor values overshoot totalDistance, it narrows a velocity
 * bracket until they fit. A straight section fills any remaining gap, and UpdateTotals runs at the
 * end unless the token was cancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Melmevo.Kinematics;
using Melmevo.Maths;

internal sealed class CurveSection : Route
{
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public CurveSection(in Melmevo.Geodetics.Geodetic startLocation, in Melmevo.Geodetics.Geodetic endLocation, in double startVelocity, double averageVelocity, in double maximumVelocity, TravelDirection type, Dynamics dynamics, in CancellationToken? token = null)
        : base(dynamics)
    {
        // A null token becomes CancellationToken.None, so the later cancellation checks need no
        // null test.
        CancellationToken cancellationToken = token ?? CancellationToken.None;
        // This section supplies totalDistance and also serves as the whole route in the
        // equal-speed case.
        var geodeticInverse = new ConstantSpeedSection(in startLocation, in endLocation, in averageVelocity);
        double totalDistance = geodeticInverse.Distance;

        // Below the constant threshold the route is finalised with no sections at all.
        if (totalDistance < Constants.GetDouble(6))
        {
            this.UpdateTotals(null);
            return;
        }

        // When the start, average and maximum velocities all nearly match, one constant-speed
        // section is enough.
        if (FastMath.AlmostEquals(startVelocity, averageVelocity) && FastMath.AlmostEquals(maximumVelocity, averageVelocity))
        {
            SectionList.AddLast(geodeticInverse);
            this.UpdateTotals(null);
            return;
        }

        ArcSection accelerationSection = null;
        ConstantSpeedSection straightSection = null;
        ArcSection decelerationSection = null;

        // This value is the lower tolerance: a ramp counts as filling the route when its
        // ShapeFactor lies between totalDistance minus this value and totalDistance plus the upper
        // constant.
        double lowestSpeed = CurveTuning.ClampScale(in totalDistance);
        double totalTime = Constants.GetDouble(0);
        double vel = averageVelocity;

        // If maximumVelocity is above startVelocity by more than the tolerance, the code tries one
        // acceleration ramp straight to it, and keeps it only if it nearly fills the distance.
        if (maximumVelocity > startVelocity + Constants.GetDouble(21))
        {
            var testAccelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in maximumVelocity, dynamics.LongitudinalAcceleration, dynamics.LongitudinalAccelerationJerk, (TravelDirection)Constants.GetInt(1));
            if (testAccelerationSection.ShapeFactor > totalDistance - lowestSpeed && testAccelerationSection.ShapeFactor < totalDistance + Constants.GetDouble(6))
            {
                vel = maximumVelocity;
                accelerationSection = testAccelerationSection;
                totalTime = testAccelerationSection.ShapeFactor;
            }
        }
        else if (startVelocity > maximumVelocity + Constants.GetDouble(21))
        {
            // Mirror of the acceleration test: one deceleration ramp from startVelocity down to
            // maximumVelocity, kept only if it nearly fills the distance.
            var testDecelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in maximumVelocity, dynamics.LongitudinalDeceleration, dynamics.LongitudinalDecelerationJerk, (TravelDirection)Constants.GetInt(0));
            if (testDecelerationSection.ShapeFactor > totalDistance - lowestSpeed && testDecelerationSection.ShapeFactor < totalDistance + Constants.GetDouble(6))
            {
                vel = startVelocity;
                decelerationSection = testDecelerationSection;
                totalTime = testDecelerationSection.ShapeFactor;
            }
        }

        // A totalTime still at zero means no single ramp fitted, so ramps are sized around
        // averageVelocity instead.
        if (totalTime == Constants.GetDouble(0))
        {
            if (averageVelocity > startVelocity + Constants.GetDouble(21))
            {
                accelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in averageVelocity, dynamics.LongitudinalAcceleration, 
                    dynamics.LongitudinalAccelerationJerk, (TravelDirection)Constants.GetInt(1));
            }

            // The deceleration ramp starts at averageVelocity even when no acceleration ramp was
            // built, as long as the speed reached exceeds maximumVelocity.
            if ((accelerationSection?.ExitVelocity ?? startVelocity) > maximumVelocity + Constants.GetDouble(21))
            {
                decelerationSection = new ArcSection(in startLocation, in endLocation, in averageVelocity, 
                    in maximumVelocity, dynamics.LongitudinalDeceleration, dynamics.LongitudinalDecelerationJerk, (TravelDirection)Constants.GetInt(0));
            }

            // For the direction value 0, a deceleration ramp that covers the route and already
            // enters at startVelocity makes the acceleration ramp redundant.
            if ((decelerationSection?.Distance ?? Constants.GetDouble(0)) >= totalDistance - Constants.GetDouble(6) && type == (TravelDirection)Constants.GetInt(0))
            {
                if (Math.Abs((decelerationSection?.EntryVelocity ?? Constants.GetDouble(0)) - startVelocity) < Constants.GetDouble(21))
                {
                    accelerationSection = null;
                }
            }

            // For the default direction, an acceleration ramp that covers the route and already
            // exits at maximumVelocity makes the deceleration ramp redundant.
            if ((accelerationSection?.Distance ?? Constants.GetDouble(0)) >= totalDistance - Constants.GetDouble(6) && type == default)
            {
                if (Math.Abs((accelerationSection?.ExitVelocity ?? Constants.GetDouble(0)) - maximumVelocity) < Constants.GetDouble(21))
                {
                    decelerationSection = null;
                }
            }

            totalTime = (accelerationSection?.ShapeFactor ?? Constants.GetDouble(0)) + (decelerationSection?.ShapeFactor ?? Constants.GetDouble(0));
            vel = averageVelocity;

            // The ramps together need more than the available distance, so the cruise velocity
            // must come down.
            if (totalTime > totalDistance + Constants.GetDouble(6))
            {
                // Nearly equal end speeds on a short route skip the ramps entirely and use one
                // straight section at a speed scaled from the sum of the two.
                if (Math.Abs(maximumVelocity - startVelocity) < Constants.GetDouble(21) && totalDistance < Constants.GetDouble(10))
                {
                    accelerationSection = null;
                    decelerationSection = null;
                    straightSection = new ConstantSpeedSection(in startLocation, in endLocation, Constants.GetDouble(1) * (startVelocity + maximumVelocity));
                }
                else
                {
                    // The new cruise guess scales (2·vel − sum of end speeds) by
                    // totalDistance/totalTime; e.g. start 10, max 20, vel 30, distance 100 and
                    // totalTime 200 give time = 0.5·(60 − 30) = 15, then vel is the constant
                    // factor times 45.
                    double totalAverageVelocity = startVelocity + maximumVelocity;
                    double time = (totalDistance / totalTime) * ((vel + vel) - totalAverageVelocity);
                    vel = Constants.GetDouble(1) * (time + totalAverageVelocity);

                    if (vel > startVelocity + Constants.GetDouble(21))
                    {
                        accelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in vel,
                            dynamics.LongitudinalAcceleration, dynamics.LongitudinalAccelerationJerk, (TravelDirection)Constants.GetInt(1));
                    }
                    else
                    {
                        accelerationSection = null;
                    }

                    if (vel > maximumVelocity + Constants.GetDouble(21))
                    {
                        decelerationSection = new ArcSection(in startLocation, in endLocation, in vel, in maximumVelocity,
                            dynamics.LongitudinalDeceleration, dynamics.LongitudinalDecelerationJerk, (TravelDirection)Constants.GetInt(0));
                    }
                    else
                    {
                        decelerationSection = null;
                    }

                    totalTime = (accelerationSection?.ShapeFactor ?? Constants.GetDouble(0)) + (decelerationSection?.ShapeFactor ?? Constants.GetDouble(0));

                    // originalVelocity is the upper bound and lowestVelocity the lower bound of
                    // the search; each overshoot lowers the upper bound and each undershoot raises
                    // the lower one.
                    double distanceDifference = totalTime - totalDistance;
                    double ratio = totalDistance / totalTime;
                    double originalVelocity = averageVelocity;
                    double lowestVelocity = Math.Min(startVelocity, maximumVelocity);
                    // The loop stops once the ramps' total lies within lowestSpeed below to the
                    // constant above totalDistance; only cancellation ends it otherwise.
                    while (distanceDifference > Constants.GetDouble(6) || distanceDifference < -lowestSpeed)
                    {
                        if (distanceDifference > Constants.GetDouble(0))
                        {
                            if (vel < originalVelocity)
                            {
                                originalVelocity = vel;
                            }
                        }
                        else if (vel > lowestVelocity)
                        {
                            lowestVelocity = vel;
                        }

                        // The next guess is interpolated between the bounds using the distance
                        // ratio and then clamped, so it never leaves the bracket.
                        vel = lowestVelocity + ratio * Constants.GetDouble(1) * (originalVelocity - lowestVelocity);
                        vel = Math.Clamp(vel, lowestVelocity, originalVelocity);

                        // Inside the loop a ramp is built for any positive speed difference,
                        // without the tolerance used elsewhere.
                        if (vel > startVelocity)
                        {
                            accelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in vel, dynamics.LongitudinalAcceleration,
                                dynamics.LongitudinalAccelerationJerk, (TravelDirection)Constants.GetInt(1));
                        }
                        else
                        {
                            accelerationSection = null;
                        }

                        if (vel > maximumVelocity)
                        {
                            decelerationSection = new ArcSection(in startLocation, in endLocation, in vel, in maximumVelocity,
                                dynamics.LongitudinalDeceleration, dynamics.LongitudinalDecelerationJerk, (TravelDirection)Constants.GetInt(0));
                        }
                        else
                        {
                            decelerationSection = null;
                        }

                        totalTime = (accelerationSection?.ShapeFactor ?? Constants.GetDouble(0)) + (decelerationSection?.ShapeFactor ?? Constants.GetDouble(0));
                        distanceDifference = totalTime - totalDistance;
                        ratio = totalDistance / totalTime;

                        // A cancellation returns from the constructor without adding sections or
                        // calling UpdateTotals.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                }
            }
            else if (type == (TravelDirection)Constants.GetInt(0) && decelerationSection == null && accelerationSection != null && accelerationSection.ExitVelocity < maximumVelocity - Constants.GetDouble(21))
            {
                // For direction value 0, a lone acceleration ramp that falls short of
                // maximumVelocity is rebuilt to reach it.
                accelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, in maximumVelocity,
                    dynamics.LongitudinalAcceleration, dynamics.LongitudinalAccelerationJerk, (TravelDirection)Constants.GetInt(1));
            }
            else if (type == default && accelerationSection == null && decelerationSection != null && decelerationSection.EntryVelocity > startVelocity + Constants.GetDouble(21))
            {
                // The ramp starts above startVelocity, so it is rebuilt starting from startVelocity.
                decelerationSection = new ArcSection(in startLocation, in endLocation, in startVelocity, 
                    in maximumVelocity, dynamics.LongitudinalDeceleration, dynamics.LongitudinalDecelerationJerk, (TravelDirection)Constants.GetInt(0));
            }
        }

        // Any distance the ramps leave uncovered becomes a straight section at vel, running from
        // the acceleration exit, or the start, to the deceleration entry, or the end.
        if (totalTime < totalDistance - Constants.GetDouble(6))
        {
            var straightSectionStart = accelerationSection?.ExitLocation ?? startLocation;
            var straightSectionEnd = decelerationSection?.EntryLocation ?? endLocation;
            straightSection = new ConstantSpeedSection(in straightSectionStart, in straightSectionEnd, in vel);
        }

        // The sections are appended as acceleration, straight, then deceleration, which is the
        // order they are travelled.
        if (accelerationSection != null)
        {
            SectionList.AddLast(accelerationSection);
        }

        if (straightSection != null)
        {
            SectionList.AddLast(straightSection);
        }

        if (decelerationSection != null)
        {
            SectionList.AddLast(decelerationSection);
        }

        // A cancelled token skips UpdateTotals even though sections were already added.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        this.UpdateTotals(null);
    }
}
