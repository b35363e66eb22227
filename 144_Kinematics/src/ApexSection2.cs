/*
 * Builds the motion for a stretch that has no following apex, running from an incoming apex
 * section to a target waypoint and ending with an optional dwell. The constructor stores its
 * inputs and immediately calls ResolveBoundary, which lays a CurveSection from the apex to the
 * target. When that curve cannot start at the apex's exit speed, it repeatedly rebuilds the apex
 * at other speeds until the apex run-out plus a decelerating ArcSection fits the remaining leg.
 * The apex, curve and delay sections that pass their size checks are appended to SectionList and
 * totals are updated. Route times are written back to the waypoint and target only when
 * UpdateTotals receives a route time.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Melmevo.Kinematics;

internal sealed class ApexSection2 : ConnectedSection
{
    private readonly Waypoint waypoint;
    /// <summary>
    /// Not readonly, because ResolveBoundary replaces it with rebuilt ApexSection instances, and
    /// EntryPoint returns whichever one is current.
    /// </summary>
    private ApexSection entry;
    private readonly Waypoint target;
    /// <summary>
    /// Cruise speed used whenever the waypoint's own Velocity is null.
    /// </summary>
    private readonly double defaultVelocity;
    /// <summary>
    /// CancellationToken.None when no token is passed, so the cancellation checks in
    /// ResolveBoundary never stop work in that case.
    /// </summary>
    private readonly CancellationToken cancellationToken;

    public ApexSection2(
        Waypoint waypoint,
        ApexSection entry,
        Waypoint target,
        Dynamics dynamics,
        in double velocity,
        in CancellationToken? cancellationToken = null) : base(dynamics)
    {
        // Every field must be assigned before ResolveBoundary runs, since it reads all of them;
        // the whole resolution happens inside the constructor.
        this.waypoint = waypoint;
        this.entry = entry;
        this.target = target;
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
        // No apex follows this section, so there is no exit apex to hand on, and LinkEntry refuses
        // to attach one.
        get { return null; }
    }

    private protected override void UpdateTotals(in double? routeTime = default)
    {
        base.UpdateTotals(in routeTime);

        // The parameterless call at the end of ResolveBoundary skips this block, so waypoint and
        // target RouteTime change only when a caller supplies a route time; the target's time
        // leaves out its Delay.
        if (routeTime.HasValue)
        {
            this.waypoint.RouteTime = routeTime.Value + (Constants.GetDouble(1) * this.entry.Time);
            this.target.RouteTime = routeTime.Value + this.Time - this.target.Delay;
        }
    }

    // Increase execution speed as significant time is spent iterating.
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private protected sealed override void ResolveBoundary()
    {
        var cruise = this.waypoint.Velocity ?? this.defaultVelocity;
        var delay = this.target.Delay;
        // Apex sections shorter than the constant at index 22 are not kept, so the curve then
        // starts from the apex point instead of the apex's exit location.
        var start = this.entry.Length >= Constants.GetDouble(22) ? this.entry.ExitLocation : this.entry.ApexPoint;
        var curve = new CurveSection(
            start,
            this.target.Location,
            this.entry.ExitVelocity,
            cruise,
            Constants.GetDouble(0),
            (TravelDirection)Constants.GetInt(0),
            this.Dynamics,
            this.cancellationToken);

        // When the curve's EntryVelocity comes out lower than the apex's exit speed by more than
        // the constant at index 21, the apex speed is searched so the apex and a decelerating arc
        // meet at one speed.
        if (curve.EntryVelocity < this.entry.ExitVelocity - Constants.GetDouble(21))
        {
            var initial = this.entry.ExitVelocity;
            var velocity = Constants.GetDouble(1) * (initial + curve.EntryVelocity);

            this.entry = new ApexSection(
                this.entry.StartPoint,
                this.entry.ApexPoint,
                this.entry.EndPoint,
                velocity,
                this.Dynamics.LateralAcceleration,
                this.Dynamics.LateralJerk,
                this.entry.Delay);

            // The arc decelerates from the apex's exit speed toward the target. Its ShapeFactor
            // plus the apex's ExitRunLength is the length the search compares with
            // ExitLegDistance.
            var arc = new ArcSection(
                this.entry.ExitLocation,
                this.target.Location,
                this.entry.ExitVelocity,
                Constants.GetDouble(0),
                this.Dynamics.LongitudinalDeceleration,
                this.Dynamics.LongitudinalDecelerationJerk,
                (TravelDirection)Constants.GetInt(0));

            if (this.cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Every guess made inside the loop stays between zero and the lower of the old apex
            // exit speed and the cruise speed.
            var upper = Math.Min(initial, cruise);
            var lower = Constants.GetDouble(0);
            velocity = Math.Clamp(velocity, lower, upper);
            var length = this.entry.ExitRunLength + arc.ShapeFactor;
            var error = length - this.entry.ExitLegDistance;
            var ratio = this.entry.ExitLegDistance / length;
            var tolerance = CurveTuning.ClampScale(this.entry.EntryArcDistance);

            // The loop repeats until the overshoot is within the constant at index 6, the
            // undershoot is within the tolerance, and the arc's entry speed matches the apex's
            // exit speed. A bracket collapsed to a single value stops it regardless.
            while (error > Constants.GetDouble(6) ||
                   error < -tolerance ||
                   Math.Abs(arc.EntryVelocity - this.entry.ExitVelocity) > Constants.GetDouble(21))
            {
                if (upper == lower)
                {
                    break;
                }

                // A positive error means run-out plus arc is longer than the leg, so the current
                // speed becomes the ceiling; otherwise it becomes the floor. For example, lower 0,
                // upper 12 and velocity 9 with a positive error gives upper 9.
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

                // The next guess sits inside the bracket at a fraction set by ratio, the leg
                // distance over the last computed length, and the clamp keeps it in range.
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
                    this.target.Location,
                    this.entry.ExitVelocity,
                    Constants.GetDouble(0),
                    this.Dynamics.LongitudinalDeceleration,
                    this.Dynamics.LongitudinalDecelerationJerk,
                    (TravelDirection)Constants.GetInt(0));

                length = this.entry.ExitRunLength + arc.ShapeFactor;
                error = length - this.entry.ExitLegDistance;
                ratio = this.entry.ExitLegDistance / length;

                // Cancellation returns before any section is appended.
                if (this.cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }

            // The rebuilt apex may differ in length, so the start point and the curve are
            // recomputed from it.
            start = this.entry.Length >= Constants.GetDouble(22) ? this.entry.ExitLocation : this.entry.ApexPoint;

            curve = new CurveSection(
                start,
                this.target.Location,
                this.entry.ExitVelocity,
                cruise,
                Constants.GetDouble(0),
                (TravelDirection)Constants.GetInt(0),
                this.Dynamics,
                this.cancellationToken);
        }

        // Sections are appended in travel order: apex, curve, then the dwell at the target.
        if (this.entry.Length >= Constants.GetDouble(22))
        {
            this.SectionList.AddLast(this.entry);
        }

        if (curve.Length > Constants.GetDouble(6))
        {
            this.SectionList.AddLast(curve);
        }

        if (delay > Constants.GetDouble(0))
        {
            var stop = new DelaySection(this.target.Location, delay);

            this.SectionList.AddLast(stop);
        }

        if (this.cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Runs last, after every section for this stretch has been appended, and without a route
        // time.
        this.UpdateTotals();
    }

    /// <summary>
    /// Always throws, because this section takes no following apex.
    /// </summary>
    internal override void LinkEntry(ApexSection section)
    {
        throw new NotSupportedException(StringResources.GetString(16821));
    }
}
