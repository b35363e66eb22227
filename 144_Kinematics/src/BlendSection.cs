/*
 * Plans the motion between two consecutive apex sections, where the incoming apex's run-out, a
 * connecting curve and the outgoing apex's run-in must fit within the leg between them. The
 * constructor stores its inputs and runs ResolveBoundary, which first tests whether the run
 * lengths plus a connecting ArcSection overshoot the leg. If they do, it changes one or both apex
 * speeds with bracketing searches; if not, it adjusts only the exit apex, and only when the arc
 * falls short of the exit speed. LinkEntry swaps in a new exit apex, clears SectionList and runs a
 * similar resolution that adjusts the entry apex instead. Both paths finish by appending the entry
 * apex and a CurveSection and updating totals, while EntryPoint and ExitPoint expose the apexes as
 * resolved.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Melmevo.Kinematics;

internal sealed class BlendSection : ConnectedSection
{
    private readonly Waypoint waypoint;
    /// <summary>
    /// Neither apex is readonly, because each search replaces entry, exit or both with rebuilt
    /// ApexSection instances, which EntryPoint and ExitPoint then return.
    /// </summary>
    private ApexSection entry;
    private ApexSection exit;
    /// <summary>
    /// Cruise speed used when the waypoint's Velocity is null. It also caps the joint search's
    /// guesses while its floor is still zero.
    /// </summary>
    private readonly double defaultVelocity;
    /// <summary>
    /// CancellationToken.None when no token is passed. Every search checks it on each pass and
    /// returns as soon as cancellation is requested.
    /// </summary>
    private readonly CancellationToken cancellationToken;

    public BlendSection(
        Waypoint waypoint,
        ApexSection entry,
        ApexSection exit,
        Dynamics dynamics,
        in double velocity,
        in CancellationToken? cancellationToken = null) : base(dynamics)
    {
        // Fields must be assigned before ResolveBoundary, which reads them all, so construction
        // performs the full resolution.
        this.waypoint = waypoint;
        this.entry = entry;
        this.exit = exit;
        this.defaultVelocity = velocity;
        this.cancellationToken = cancellationToken ?? CancellationToken.None;
        this.ResolveBoundary();
    }

    internal sealed override ApexSection EntryPoint
    {
        [DebuggerStepThrough]
        get { return this.entry; }
    }

    internal sealed override ApexSection ExitPoint
    {
        [DebuggerStepThrough]
        get { return this.exit; }
    }

    private protected override void UpdateTotals(in double? routeTime = default)
    {
        base.UpdateTotals(in routeTime);

        // Only a supplied route time updates the waypoint, so the parameterless calls from
        // ResolveBoundary and LinkEntry leave its RouteTime unchanged.
        if (routeTime.HasValue)
        {
            this.waypoint.RouteTime = routeTime.Value + (Constants.GetDouble(1) * this.entry.Time);
        }
    }

    // Increase execution speed as significant time is spent iterating.
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private protected sealed override void ResolveBoundary()
    {
        // The apex speeds as given are kept here because entry and exit are replaced below. They
        // serve as outer bounds for the later searches.
        var entryVelocity = this.entry.ExitVelocity;
        var exitVelocity = this.exit.EntryVelocity;
        // This is the first fit test: an accelerating ArcSection between the two apexes, built
        // with the direction at constant index 1.
        var arc = new ArcSection(
            this.entry.ExitLocation,
            this.exit.EntryLocation,
            this.entry.ExitVelocity,
            this.exit.EntryVelocity,
            this.Dynamics.LongitudinalAcceleration,
            this.Dynamics.LongitudinalAccelerationJerk,
            (TravelDirection)Constants.GetInt(1));

        // When entry run-out plus arc shape plus exit run-in exceeds the leg by more than the
        // constant at index 6, the speed adjustments in this branch run.
        if (this.entry.ExitRunLength + arc.ShapeFactor + this.exit.EntryRunLength > this.entry.ExitLegDistance + Constants.GetDouble(6))
        {
            // The flag starts from the constant at index 1 and is reassigned from the constant at
            // index 0 only after a one-sided search below finishes. The joint search further down
            // runs only when the flag is false.
            var skipBalance = (byte)Constants.GetInt(1) != 0;

            // Only a speed gap larger than the constant at index 21 tries the one-sided
            // adjustments; nearly equal speeds go straight to the flag check.
            if (Math.Abs(this.entry.ExitVelocity - this.exit.EntryVelocity) > Constants.GetDouble(21))
            {
                // When the exit is faster, the exit apex is first rebuilt at the entry's exit
                // speed, and the arc then spans from the entry's exit location to the exit's apex
                // point.
                if (this.exit.EntryVelocity > this.entry.ExitVelocity)
                {
                    this.exit = new ApexSection(
                        this.exit.StartPoint,
                        this.exit.ApexPoint,
                        this.exit.EndPoint,
                        this.entry.ExitVelocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.exit.Delay);

                    arc = new ArcSection(
                        this.entry.ExitLocation,
                        this.exit.ApexPoint,
                        this.entry.ExitVelocity,
                        this.exit.EntryVelocity,
                        this.Dynamics.LongitudinalAcceleration,
                        this.Dynamics.LongitudinalAccelerationJerk,
                        (TravelDirection)Constants.GetInt(1));

                    // The exit speed is raised back toward its original value only if this slower
                    // exit leaves slack below the leg of more than the constant at index 6.
                    if (this.entry.ExitRunLength + arc.ShapeFactor + this.exit.EntryRunLength < this.entry.ExitLegDistance - Constants.GetDouble(6))
                    {
                        // The bracket runs from the entry's exit speed up to the exit's original
                        // speed. The goal is for the arc span plus the exit's run-in to fill the
                        // leg less the entry's ExitArcDistance.
                        var velocity = this.entry.ExitVelocity;
                        var upper = exitVelocity;
                        var lower = this.entry.ExitVelocity;
                        var target = this.entry.ExitLegDistance - this.entry.ExitArcDistance;
                        var error = this.exit.EntryRunLength - target;
                        var ratio = target / this.exit.EntryRunLength;
                        var tolerance = CurveTuning.ClampScale(this.exit.EntryArcDistance);

                        while (error > Constants.GetDouble(6) || error < -tolerance)
                        {
                            // A positive error means the length is too long, so the current speed
                            // caps the bracket; otherwise it lifts the floor, and a bracket
                            // narrower than the constant at index 21 ends the search. For example,
                            // lower 10, upper 16 and velocity 13 with a negative error gives lower
                            // 13.
                            if (error > Constants.GetDouble(0))
                            {
                                if (velocity < upper)
                                {
                                    upper = velocity;
                                }
                            }
                            else
                            {
                                if (velocity > lower)
                                {
                                    lower = velocity;
                                }

                                if (Math.Abs(upper - lower) < Constants.GetDouble(21))
                                {
                                    break;
                                }
                            }

                            // The next guess lies inside the bracket at a fraction set by ratio,
                            // the target over the last computed length, and is then clamped to the
                            // bracket.
                            velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));

                            velocity = Math.Clamp(velocity, lower, upper);

                            this.exit = new ApexSection(
                                this.exit.StartPoint,
                                this.exit.ApexPoint,
                                this.exit.EndPoint,
                                velocity,
                                this.Dynamics.LateralAcceleration,
                                this.Dynamics.LateralJerk,
                                this.exit.Delay);

                            arc = new ArcSection(
                                this.entry.ExitLocation,
                                this.exit.ApexPoint,
                                this.entry.ExitVelocity,
                                this.exit.EntryVelocity,
                                this.Dynamics.LongitudinalAcceleration,
                                this.Dynamics.LongitudinalAccelerationJerk,
                                (TravelDirection)Constants.GetInt(1));

                            // When the arc's ShapeFactor is zero, the target less the exit's
                            // ExitArcDistance is used in its place before the run-in is added.
                            var length = (arc.ShapeFactor == Constants.GetDouble(0) ? target - this.exit.ExitArcDistance : arc.ShapeFactor) + this.exit.EntryRunLength;

                            error = length - target;
                            ratio = target / length;

                            if (this.cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        // A finished one-sided search reassigns the flag that decides whether the
                        // joint search below runs.
                        skipBalance = (byte)Constants.GetInt(0) != 0;
                    }
                }
                else if (this.entry.ExitVelocity > this.exit.EntryVelocity)
                {
                    // When the entry is faster, the mirror case applies: the entry apex is rebuilt
                    // at the exit's entry speed and may then be raised back toward entryVelocity.
                    this.entry = new ApexSection(
                        this.entry.StartPoint,
                        this.entry.ApexPoint,
                        this.entry.EndPoint,
                        this.exit.EntryVelocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.entry.Delay);

                    var bend = new ArcSection(
                        this.entry.ExitLocation,
                        this.exit.EntryLocation,
                        this.entry.ExitVelocity,
                        this.exit.EntryVelocity,
                        this.Dynamics.LongitudinalAcceleration,
                        this.Dynamics.LongitudinalAccelerationJerk,
                        (TravelDirection)Constants.GetInt(1));

                    // This fit test sums arc distances rather than run lengths. The search runs
                    // only when that sum leaves at least the constant at index 6 of slack.
                    if (this.entry.ExitArcDistance + bend.Distance + this.exit.EntryArcDistance <= this.entry.ExitLegDistance - Constants.GetDouble(6))
                    {
                        var velocity = this.exit.EntryVelocity;
                        var upper = entryVelocity;
                        var lower = this.exit.EntryVelocity;
                        // The goal is for the entry's run-out plus the bend's span to equal the
                        // exit's EntryLegDistance less its EntryArcDistance.
                        var target = this.exit.EntryLegDistance - this.exit.EntryArcDistance;
                        var error = this.entry.ExitRunLength - target;
                        var ratio = target / this.entry.ExitRunLength;
                        var tolerance = CurveTuning.ClampScale(this.exit.EntryArcDistance);

                        while (error > Constants.GetDouble(6) || error < -tolerance)
                        {
                            // The same bracket rule as the exit-side search, applied to the
                            // entry's speed between the exit's entry speed and entryVelocity.
                            if (error > Constants.GetDouble(0))
                            {
                                if (velocity < upper)
                                {
                                    upper = velocity;
                                }
                            }
                            else
                            {
                                if (velocity > lower)
                                {
                                    lower = velocity;
                                }

                                if (Math.Abs(upper - lower) < Constants.GetDouble(21))
                                {
                                    break;
                                }
                            }

                            velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));

                            velocity = Math.Clamp(velocity, lower, upper);

                            this.entry = new ApexSection(
                                this.entry.StartPoint,
                                this.entry.ApexPoint,
                                this.entry.EndPoint,
                                velocity,
                                this.Dynamics.LateralAcceleration,
                                this.Dynamics.LateralJerk,
                                this.entry.Delay);

                            bend = new ArcSection(
                                this.entry.ExitLocation,
                                this.exit.EntryLocation,
                                this.entry.ExitVelocity,
                                this.exit.EntryVelocity,
                                this.Dynamics.LongitudinalAcceleration,
                                this.Dynamics.LongitudinalAccelerationJerk,
                                (TravelDirection)Constants.GetInt(1));

                            // A zero ShapeFactor is replaced by the target less the entry's
                            // ExitArcDistance.
                            var span = bend.ShapeFactor == Constants.GetDouble(0) ? target - this.entry.ExitArcDistance : bend.ShapeFactor;
                            var length = this.entry.ExitRunLength + span;

                            error = length - target;
                            ratio = target / length;

                            if (this.cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                        }

                        skipBalance = (byte)Constants.GetInt(0) != 0;
                    }
                }
            }

            // In the joint search, both apexes are rebuilt at one shared speed between zero and
            // the higher original speed until their combined run lengths match the entry's
            // ExitLegDistance.
            if (!skipBalance)
            {
                var velocity = this.entry.ExitVelocity;
                var upper = Math.Max(entryVelocity, exitVelocity);
                var lower = Constants.GetDouble(0);
                var length = this.entry.ExitRunLength + this.exit.EntryRunLength;
                var error = length - this.entry.ExitLegDistance;
                var ratio = this.entry.ExitLegDistance / length;
                var tolerance = CurveTuning.ClampScale(this.exit.EntryArcDistance);

                while (error > Constants.GetDouble(6) || error < -tolerance)
                {
                    if (error > Constants.GetDouble(0))
                    {
                        if (velocity < upper)
                        {
                            upper = velocity;
                        }
                    }
                    else if (velocity > lower)
                    {
                        lower = velocity;
                    }

                    // While the floor is still zero, the guess scales the entry's current exit
                    // speed by ratio and is capped by the cruise speed instead of upper. Once a
                    // floor exists, the usual interpolation inside the bracket takes over.
                    if (lower == Constants.GetDouble(0))
                    {
                        velocity = ratio * this.entry.ExitVelocity;
                        velocity = Math.Clamp(velocity, lower, this.waypoint.Velocity ?? this.defaultVelocity);
                    }
                    else
                    {
                        velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));
                        velocity = Math.Clamp(velocity, lower, upper);
                    }

                    this.entry = new ApexSection(
                        this.entry.StartPoint,
                        this.entry.ApexPoint,
                        this.entry.EndPoint,
                        velocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.entry.Delay);

                    // The exit apex gets the same speed as the entry, so both run lengths are
                    // measured at that shared speed.
                    this.exit = new ApexSection(
                        this.exit.StartPoint,
                        this.exit.ApexPoint,
                        this.exit.EndPoint,
                        velocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.exit.Delay);

                    length = this.entry.ExitRunLength + this.exit.EntryRunLength;
                    error = length - this.entry.ExitLegDistance;
                    ratio = this.entry.ExitLegDistance / length;

                    // The method also returns here once the guess equals both bounds, because no
                    // further narrowing is possible.
                    if (this.cancellationToken.IsCancellationRequested || (velocity == lower && velocity == upper))
                    {
                        return;
                    }
                }
            }
        }
        else
        {
            // The leg has room here. Acceleration and jerk are chosen by whether the exit is at
            // least as fast as the entry.
            var acceleration = this.exit.EntryVelocity >= this.entry.ExitVelocity
                ? this.Dynamics.LongitudinalAcceleration
                : this.Dynamics.LongitudinalDeceleration;

            var jerk = this.exit.EntryVelocity >= this.entry.ExitVelocity
                ? this.Dynamics.LongitudinalAccelerationJerk
                : this.Dynamics.LongitudinalDecelerationJerk;

            arc = new ArcSection(
                this.entry.ExitLocation,
                this.exit.EntryLocation,
                this.entry.ExitVelocity,
                this.exit.EntryVelocity,
                acceleration,
                jerk,
                (TravelDirection)Constants.GetInt(1));

            // If the arc ends more than the constant at index 21 below the exit's entry speed, the
            // exit apex is rebuilt and its speed is searched.
            if (arc.ExitVelocity < this.exit.EntryVelocity - Constants.GetDouble(21))
            {
                var velocity = Constants.GetDouble(1) * (arc.ExitVelocity + exitVelocity);

                this.exit = new ApexSection(
                    this.exit.StartPoint,
                    this.exit.ApexPoint,
                    this.exit.EndPoint,
                    velocity,
                    this.exit.ApexSpeedLimit,
                    this.exit.ExitSpeedLimit,
                    this.exit.Delay);

                arc = new ArcSection(
                    this.entry.ExitLocation,
                    this.exit.EntryLocation,
                    this.entry.ExitVelocity,
                    this.exit.EntryVelocity,
                    acceleration,
                    jerk,
                    (TravelDirection)Constants.GetInt(1));

                if (this.cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The bracket for the exit speed runs from the entry's exit speed up to
                // exitVelocity. The goal is for arc shape plus exit run-in to equal the leg less
                // the entry's ExitArcDistance.
                var upper = exitVelocity;
                var lower = this.entry.ExitVelocity;
                var length = arc.ShapeFactor + this.exit.EntryRunLength;
                var target = this.entry.ExitLegDistance - this.entry.ExitArcDistance;
                var error = length - target;
                var ratio = target / length;
                var tolerance = CurveTuning.ClampScale(this.exit.EntryArcDistance);

                // Besides the distance tolerance, the loop continues while the rebuilt exit's
                // EntryVelocity differs from the requested speed by more than the constant at
                // index 21.
                while (error > Constants.GetDouble(6) ||
                       error < -tolerance ||
                       Math.Abs(velocity - this.exit.EntryVelocity) > Constants.GetDouble(21))
                {
                    if (error > Constants.GetDouble(0))
                    {
                        if (velocity < upper)
                        {
                            upper = velocity;
                        }
                    }
                    else
                    {
                        if (velocity > lower)
                        {
                            lower = velocity;
                        }

                        if (Math.Abs(upper - lower) < Constants.GetDouble(21))
                        {
                            break;
                        }
                    }

                    velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));

                    velocity = Math.Clamp(velocity, lower, upper);

                    this.exit = new ApexSection(
                        this.exit.StartPoint,
                        this.exit.ApexPoint,
                        this.exit.EndPoint,
                        velocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.exit.Delay);

                    arc = new ArcSection(
                        this.entry.ExitLocation,
                        this.exit.EntryLocation,
                        this.entry.ExitVelocity,
                        this.exit.EntryVelocity,
                        acceleration,
                        jerk,
                        (TravelDirection)Constants.GetInt(1));

                    length = arc.ShapeFactor + this.exit.EntryRunLength;
                    error = length - target;
                    ratio = target / length;

                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        // Apexes shorter than the constant at index 22 are left out of the list, and the curve
        // then starts or ends at the apex point instead of the run-out location.
        if (this.entry.Length >= Constants.GetDouble(22))
        {
            this.SectionList.AddLast(this.entry);
        }

        var start = this.entry.Length >= Constants.GetDouble(22) ? this.entry.ExitLocation : this.entry.ApexPoint;
        var end = this.exit.Length >= Constants.GetDouble(22) ? this.exit.EntryLocation : this.exit.ApexPoint;
        var cruise = this.waypoint.Velocity ?? this.defaultVelocity;
        // The curve direction follows the speed change: the constant at index 1 when the exit is
        // at least as fast as the entry, and index 0 otherwise.
        var direction = (TravelDirection)(this.exit.EntryVelocity >= this.entry.ExitVelocity ? Constants.GetInt(1) : Constants.GetInt(0));

        var curve = new CurveSection(
            start,
            end,
            this.entry.ExitVelocity,
            cruise,
            this.exit.EntryVelocity,
            direction,
            this.Dynamics,
            this.cancellationToken);

        // Curves no longer than the constant at index 6 are dropped. Only the entry apex and the
        // curve are appended here; the exit apex is not.
        if (curve.Length > Constants.GetDouble(6))
        {
            this.SectionList.AddLast(curve);
        }

        if (this.cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Totals are updated without a route time, so the waypoint's RouteTime is left untouched.
        this.UpdateTotals();
    }

    /// <summary>
    /// Replaces the exit apex with the given section and rebuilds the section list from scratch.
    /// Because the list is cleared first, a cancelled rebuild leaves it empty.
    /// </summary>
    internal override void LinkEntry(ApexSection section)
    {
        this.exit = section;

        this.SectionList.Clear();

        // This fit test has no arc term: only the two run lengths are compared with the entry's
        // ExitLegDistance plus the constant at index 6.
        if (this.entry.ExitRunLength + this.exit.EntryRunLength > this.entry.ExitLegDistance + Constants.GetDouble(6))
        {
            // Kept before entry is replaced, since the rebuilt apex no longer carries this speed.
            var original = this.entry.ExitVelocity;
            this.entry = new ApexSection(
                this.entry.StartPoint,
                this.entry.ApexPoint,
                this.entry.EndPoint,
                this.exit.EntryVelocity,
                this.Dynamics.LateralAcceleration,
                this.Dynamics.LateralJerk,
                this.entry.Delay);

            var arc = new ArcSection(
                this.entry.ExitLocation,
                this.exit.EntryLocation,
                this.entry.ExitVelocity,
                this.exit.EntryVelocity,
                this.Dynamics.LongitudinalAcceleration,
                this.Dynamics.LongitudinalAccelerationJerk,
                (TravelDirection)Constants.GetInt(0));

            // The arc distances plus the arc's Distance must leave at least the constant at index
            // 6 of slack before the entry speed is searched; otherwise the entry stays at the
            // exit's speed.
            if (this.entry.ExitArcDistance + arc.Distance + this.exit.EntryArcDistance <= this.entry.ExitLegDistance - Constants.GetDouble(6))
            {
                // The search starts at the exit's entry speed and may raise the entry back toward
                // the speed it held before the cut.
                var velocity = this.exit.EntryVelocity;
                var upper = Math.Max(original, this.exit.EntryVelocity);
                var lower = this.exit.EntryVelocity;
                var target = this.exit.EntryLegDistance - this.exit.EntryArcDistance;
                var error = this.entry.ExitRunLength - target;
                var ratio = target / this.entry.ExitRunLength;
                var tolerance = CurveTuning.ClampScale(this.exit.EntryArcDistance);

                // A positive error lowers the ceiling and stops once it meets the floor. A
                // negative error raises the floor and stops once the bracket is narrower than the
                // constant at index 21.
                while (error > Constants.GetDouble(6) || error < -tolerance)
                {
                    if (error > Constants.GetDouble(0))
                    {
                        if (velocity < upper)
                        {
                            upper = velocity;
                        }

                        if (upper == lower)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (velocity > lower)
                        {
                            lower = velocity;
                        }

                        if (Math.Abs(upper - lower) < Constants.GetDouble(21))
                        {
                            break;
                        }
                    }

                    velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));

                    velocity = Math.Clamp(velocity, lower, upper);

                    this.entry = new ApexSection(
                        this.entry.StartPoint,
                        this.entry.ApexPoint,
                        this.entry.EndPoint,
                        velocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.entry.Delay);

                    arc = new ArcSection(
                        this.entry.ExitLocation,
                        this.exit.EntryLocation,
                        this.entry.ExitVelocity,
                        this.exit.EntryVelocity,
                        this.Dynamics.LongitudinalAcceleration,
                        this.Dynamics.LongitudinalAccelerationJerk,
                        (TravelDirection)Constants.GetInt(0));

                    // A zero ShapeFactor is replaced by the target less the entry's
                    // ExitArcDistance before the run-out is added.
                    var span = arc.ShapeFactor == Constants.GetDouble(0) ? target - this.entry.ExitArcDistance : arc.ShapeFactor;
                    var length = this.entry.ExitRunLength + span;

                    error = length - target;
                    ratio = target / length;

                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }
        else
        {
            // The leg has room here. Acceleration and jerk follow the direction of the speed
            // change, and the arc uses the direction at constant index 0.
            var acceleration = this.exit.EntryVelocity >= this.entry.ExitVelocity
                ? this.Dynamics.LongitudinalAcceleration
                : this.Dynamics.LongitudinalDeceleration;

            var jerk = this.exit.EntryVelocity >= this.entry.ExitVelocity
                ? this.Dynamics.LongitudinalAccelerationJerk
                : this.Dynamics.LongitudinalDecelerationJerk;

            var arc = new ArcSection(
                this.entry.ExitLocation,
                this.exit.EntryLocation,
                this.entry.ExitVelocity,
                this.exit.EntryVelocity,
                acceleration,
                jerk,
                (TravelDirection)Constants.GetInt(0));

            // An arc whose EntryVelocity falls more than the constant at index 21 below the
            // entry's exit speed leads to the entry apex being rebuilt and its speed searched.
            if (arc.EntryVelocity < this.entry.ExitVelocity - Constants.GetDouble(21))
            {
                // The unmodified entry is kept so its exit speed can serve as the search's
                // ceiling.
                var previous = this.entry;
                var velocity = Constants.GetDouble(1) * (this.entry.ExitVelocity + arc.EntryVelocity);

                this.entry = new ApexSection(
                    this.entry.StartPoint,
                    this.entry.ApexPoint,
                    this.entry.EndPoint,
                    velocity,
                    this.entry.ApexSpeedLimit,
                    this.entry.ExitSpeedLimit,
                    this.entry.Delay);

                arc = new ArcSection(
                    this.entry.ExitLocation,
                    this.exit.EntryLocation,
                    this.entry.ExitVelocity,
                    this.exit.EntryVelocity,
                    acceleration,
                    jerk,
                    (TravelDirection)Constants.GetInt(0));

                if (this.cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // The bracket runs from the exit's entry speed up to the previous exit speed. The
                // goal is for entry run-out plus arc shape to equal the exit's EntryLegDistance
                // less its EntryArcDistance.
                var upper = previous.ExitVelocity;
                var lower = this.exit.EntryVelocity;
                var length = this.entry.ExitRunLength + arc.ShapeFactor;
                var target = this.exit.EntryLegDistance - this.exit.EntryArcDistance;
                var error = length - target;
                var ratio = target / length;
                var tolerance = CurveTuning.ClampScale(this.entry.ExitArcDistance);

                // The loop also continues while the rebuilt entry's ExitVelocity differs from the
                // requested speed by more than the constant at index 21.
                while (error > Constants.GetDouble(6) ||
                       error < -tolerance ||
                       Math.Abs(velocity - this.entry.ExitVelocity) > Constants.GetDouble(21))
                {
                    if (error > Constants.GetDouble(0))
                    {
                        if (velocity < upper)
                        {
                            upper = velocity;
                        }
                    }
                    else
                    {
                        if (velocity > lower)
                        {
                            lower = velocity;
                        }

                        if (Math.Abs(upper - lower) < Constants.GetDouble(21))
                        {
                            break;
                        }
                    }

                    velocity = lower + (ratio * Constants.GetDouble(1) * (upper - lower));

                    velocity = Math.Clamp(velocity, lower, upper);

                    this.entry = new ApexSection(
                        this.entry.StartPoint,
                        this.entry.ApexPoint,
                        this.entry.EndPoint,
                        velocity,
                        this.Dynamics.LateralAcceleration,
                        this.Dynamics.LateralJerk,
                        this.entry.Delay);

                    arc = new ArcSection(
                        this.entry.ExitLocation,
                        this.exit.EntryLocation,
                        this.entry.ExitVelocity,
                        this.exit.EntryVelocity,
                        acceleration,
                        jerk,
                        (TravelDirection)Constants.GetInt(0));

                    length = this.entry.ExitRunLength + arc.ShapeFactor;
                    error = length - target;
                    ratio = target / length;

                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        // The assembly matches ResolveBoundary, except that the curve direction is fixed at
        // constant index 0.
        if (this.entry.Length >= Constants.GetDouble(22))
        {
            this.SectionList.AddLast(this.entry);
        }

        var start = this.entry.Length >= Constants.GetDouble(22) ? this.entry.ExitLocation : this.entry.ApexPoint;
        var end = this.exit.Length >= Constants.GetDouble(22) ? this.exit.EntryLocation : this.exit.ApexPoint;
        var cruise = this.waypoint.Velocity ?? this.defaultVelocity;

        var curve = new CurveSection(
            start,
            end,
            this.entry.ExitVelocity,
            cruise,
            this.exit.EntryVelocity,
            (TravelDirection)Constants.GetInt(0),
            this.Dynamics,
            this.cancellationToken);

        if (curve.Length > Constants.GetDouble(6))
        {
            this.SectionList.AddLast(curve);
        }

        if (this.cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Totals are recomputed without a route time.
        this.UpdateTotals();
    }
}
