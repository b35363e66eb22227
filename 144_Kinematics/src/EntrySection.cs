/*
 * Builds the opening stretch of a route, from a starting waypoint into the first apex section, as
 * sections appended to the base class's SectionList. The constructor stores the waypoint, the
 * following ApexSection and the settings, then calls ResolveBoundary. ResolveBoundary may add a
 * DelaySection for the waypoint's pause, and it adds a CurveSection leading into the apex. When
 * that lead-in cannot reach the apex's entry velocity, it first replaces the apex with one whose
 * entry velocity is found by a bisection-style search. LinkEntry rebuilds the list against a new
 * apex without that search. Both methods end with UpdateTotals, but only when no cancellation has
 * been requested.
 */
using Melmevo.Geodetics;
using Melmevo.Kinematics;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;

internal sealed class EntrySection : ConnectedSection
{
    private readonly Waypoint entry;
    /// <summary>
    /// Not readonly, because ResolveBoundary can swap in a rebuilt ApexSection with a lower entry
    /// velocity and LinkEntry replaces it outright; ExitPoint always returns the latest one.
    /// </summary>
    private ApexSection _exit;
    /// <summary>
    /// When true, the waypoint's own Delay is ignored and no DelaySection is ever added.
    /// </summary>
    private readonly bool Zero_Delay;
    /// <summary>
    /// Used only when the waypoint has no Velocity of its own.
    /// </summary>
    private readonly double defaultVelocity;            // default velocity
    /// <summary>
    /// A null token passed to the constructor becomes CancellationToken.None, so the cancellation
    /// checks never end work early.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public EntrySection(Waypoint entry, ApexSection exit, in bool zeroDelay, Dynamics dynamics, in double defaultVelocity, in CancellationToken? cancellationToken = null) : base(dynamics)
    {
        this.entry = entry;
        this._exit = exit;
        Zero_Delay = zeroDelay;
        this.defaultVelocity = defaultVelocity;
        _cancellationToken = cancellationToken ?? CancellationToken.None;

        // Must run last because it reads every field set above; base(dynamics) has already run, so
        // Dynamics is available.
        ResolveBoundary();
    }

    #region Properties
    /// <summary>
    /// Null, because this section begins at a waypoint rather than at a preceding apex.
    /// </summary>
    internal sealed override ApexSection EntryPoint { get; } = null;
    internal sealed override ApexSection ExitPoint
    {
        [DebuggerStepThrough]
        get => _exit;
    }

    #endregion Properties

    #region  Methods

    /// <summary>
    /// Base totals are computed first, and only a supplied velocity is then written to the
    /// waypoint's RouteTime. Both calls in this class pass no argument, so here only the base
    /// update runs.
    /// </summary>
    private protected override void UpdateTotals(in double? velocity = null)
    {
        base.UpdateTotals(in velocity);
        if (velocity.HasValue)
        {
            entry.RouteTime = velocity.Value;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private protected sealed override void ResolveBoundary()
    {
        #region attempt to couple entry and exit

        double velocity = entry.Velocity ?? defaultVelocity;
        double delay = Zero_Delay ? Constants.GetDouble(0) : entry.Delay;

        // add a new stopped section if the waypoint has a delay
        if (delay > Constants.GetDouble(0))
        {
            Melmevo.Geodetics.Geodetic location = entry.Location;
            // Added before the lead-in curve so that the pause at the waypoint comes ahead of any
            // travel.
            Section section = new DelaySection(in location, in delay);
            SectionList.AddLast(section);
        }

        Melmevo.Geodetics.Geodetic entryLocation, stationaryCentre;
        double radiusZero, exitHeading;
        CancellationToken? cancellationToken;
        CurveSection _ST;

        // For an apex shorter than the Constants.GetDouble(22) threshold, the lead-in aims at the
        // apex point itself rather than at its entry location.
        if (_exit.Length < Constants.GetDouble(22))
        {
            entryLocation = entry.Location;
            stationaryCentre = _exit.ApexPoint;
            radiusZero = Constants.GetDouble(0);
            double _SV1 = velocity;
            exitHeading = _exit.EntryVelocity;
            int direction = Constants.GetInt(1);
            Dynamics _D = Dynamics;
            cancellationToken = _cancellationToken;
            // The variable exitHeading holds the apex's EntryVelocity, and the curve uses it as
            // the speed to reach at its end.
            _ST = new CurveSection(in entryLocation, in stationaryCentre, in radiusZero, _SV1, in exitHeading, (TravelDirection)direction, _D, in cancellationToken);
        }
        else
        {
            // calculate required entry velocity
            entryLocation = entry.Location;                      // <- entry start position
            stationaryCentre = _exit.EntryLocation;              // <- exit in position
            radiusZero = Constants.GetDouble(0);
            double _SV2 = velocity;
            exitHeading = _exit.EntryVelocity;                   // <- set the exit velocity to the ideal target speed
            int direction2 = Constants.GetInt(1);
            Dynamics _D2 = Dynamics;
            cancellationToken = _cancellationToken;
            _ST = new CurveSection(in entryLocation, in stationaryCentre, in radiusZero, _SV2, in exitHeading, (TravelDirection)direction2, _D2, in cancellationToken);
            // If the speed the lead-in actually reaches falls short of the apex's entry velocity
            // by more than the Constants.GetDouble(21) tolerance, a lower apex entry speed is
            // searched for.
            if (_ST.ExitVelocity < _exit.EntryVelocity - Constants.GetDouble(21))
            {
                // does not meet target velocity, consider a lower target speed
                double _SV3 = _exit.EntryVelocity;
                // The first guess combines the reached speed and the target speed, scaled by
                // Constants.GetDouble(1).
                double _EV = Constants.GetDouble(1) * (_ST.ExitVelocity + _SV3);
                Melmevo.Geodetics.Geodetic startPoint = _exit.StartPoint;
                Melmevo.Geodetics.Geodetic apexPoint = _exit.ApexPoint;
                Melmevo.Geodetics.Geodetic endPoint = _exit.EndPoint;
                double apexSpeedLimit = _exit.ApexSpeedLimit;
                double exitSpeedLimit = _exit.ExitSpeedLimit;
                double exitDelay = _exit.Delay;
                // The apex is rebuilt from the same three points, limits and delay, with _EV as
                // its entry velocity. From here on _exit and ExitPoint refer to this new object.
                _exit = new ApexSection(in startPoint, in apexPoint, in endPoint, in _EV, in apexSpeedLimit, in exitSpeedLimit, in exitDelay);

                entryLocation = entry.Location;                      // <- entry start position
                Melmevo.Geodetics.Geodetic _WP2E = _exit.EntryLocation;
                double _SV4 = Constants.GetDouble(0);
                exitHeading = _exit.EntryVelocity;
                double _D2A = Dynamics.LongitudinalAcceleration;
                double _D2J = Dynamics.LongitudinalAccelerationJerk;
                // Models longitudinal acceleration from the waypoint to the apex's entry location;
                // its ShapeFactor is the distance the speed change needs.
                ArcSection _I1 = new ArcSection(in entryLocation, in _WP2E, in _SV4, in exitHeading, in _D2A, in _D2J, (TravelDirection)Constants.GetInt(1));

                // check for cancellation
                if (_cancellationToken.IsCancellationRequested) return;

                // use the binary search method to determine a reasonable entry velocity target
                double _D1N = _SV3;                                 // upper search bound
                double _D1M = Constants.GetDouble(0);               // lower search bound
                // _D1 is the distance needed and _X2 is its excess over the available leg. For
                // example, with a leg of 80 and a need of 100, _X2 is 20 and _TDF is 0.8.
                double _D1 = _I1.ShapeFactor + _exit.EntryRunLength;
                double _X2 = _D1 - _exit.EntryLegDistance;          // distance error
                double _TDF = _exit.EntryLegDistance / _D1;
                double arcDistance = _exit.EntryArcDistance;
                // _LAL sets how far the needed distance may fall short of the leg before the
                // search continues; it is derived from the apex's arc distance.
                double _LAL = CurveTuning.ClampScale(in arcDistance);

                // The loop repeats while the need overshoots by more than Constants.GetDouble(6),
                // undershoots by more than _LAL, or the arc's end speed misses the apex entry
                // speed by more than the tolerance. It has no iteration cap and stops only when
                // all three hold or on cancellation.
                while (_X2 > Constants.GetDouble(6)
                    || _X2 < -_LAL
                    || System.Math.Abs(_I1.ExitVelocity - _exit.EntryVelocity) > Constants.GetDouble(21))
                {
                    // narrowing the search bounds
                    if (_X2 > Constants.GetDouble(0))
                    {
                        // An overshoot means _EV is too high, so it becomes the new upper bound.
                        // Bounds only ever tighten.
                        if (_EV < _D1N)
                        {
                            _D1N = _EV;
                        }
                    }
                    else
                    {
                        // An undershoot or exact fit means _EV can rise, so it becomes the new
                        // lower bound.
                        if (_EV > _D1M)
                        {
                            _D1M = _EV;
                        }
                    }

                    // determine a new target velocity within the bounds
                    _EV = _D1M + _TDF * Constants.GetDouble(1) * (_D1N - _D1M);
                    // Keeps _EV inside the bounds even when _TDF exceeds 1, which happens whenever
                    // the needed distance is shorter than the leg.
                    _EV = System.Math.Clamp(_EV, _D1M, _D1N);

                    #region apply new target and recalculate distance error

                    startPoint = _exit.StartPoint;
                    apexPoint = _exit.ApexPoint;
                    endPoint = _exit.EndPoint;
                    double lateralAcceleration = Dynamics.LateralAcceleration;
                    double lateralJerk = Dynamics.LateralJerk;
                    exitDelay = _exit.Delay;
                    // In this rebuild the Dynamics lateral acceleration and jerk fill the two
                    // limit arguments, unlike the first rebuild, which copied the apex's speed
                    // limits.
                    _exit = new ApexSection(in startPoint, in apexPoint, in endPoint, in _EV, in lateralAcceleration, in lateralJerk, in exitDelay);

                    entryLocation = entry.Location;                        // <- entry start position
                    _WP2E = _exit.EntryLocation;
                    _SV4 = Constants.GetDouble(0);
                    exitHeading = _exit.EntryVelocity;
                    _D2A = Dynamics.LongitudinalAcceleration;
                    _D2J = Dynamics.LongitudinalAccelerationJerk;
                    _I1 = new ArcSection(in entryLocation, in _WP2E, in _SV4, in exitHeading, in _D2A, in _D2J, (TravelDirection)Constants.GetInt(1));

                    _D1 = _I1.ShapeFactor + _exit.EntryRunLength;
                    _X2 = _D1 - _exit.EntryLegDistance;                    // distance error
                    // The arc and distances are recomputed so that the loop test and the next
                    // narrowing both use the new _EV.
                    _TDF = _exit.EntryLegDistance / _D1;

                    // Returning here skips adding the lead-in and skips UpdateTotals, so
                    // SectionList holds at most the DelaySection.
                    if (_cancellationToken.IsCancellationRequested) return;
                    #endregion
                }

                #region place entry with new entry velocity
                entryLocation = entry.Location;
                stationaryCentre = _exit.EntryLocation;
                radiusZero = Constants.GetDouble(0);
                double _SV7 = velocity;
                exitHeading = _exit.EntryVelocity;
                int direction3 = Constants.GetInt(1);
                Dynamics _D4 = Dynamics;
                cancellationToken = _cancellationToken;
                // The final lead-in starts from the waypoint's nominal velocity and targets the
                // searched entry speed of the rebuilt apex.
                _ST = new CurveSection(in entryLocation, in stationaryCentre, in radiusZero, _SV7, in exitHeading, (TravelDirection)direction3, _D4, in cancellationToken);
                #endregion
            }

            // Checked again because _exit may have been replaced above, which can change its
            // Length.
            if (_exit.Length < Constants.GetDouble(22))
            {
                entryLocation = entry.Location;
                stationaryCentre = _exit.ApexPoint;
                radiusZero = Constants.GetDouble(0);
                double _SV8 = velocity;
                exitHeading = _exit.EntryVelocity;
                int direction4 = Constants.GetInt(1);
                Dynamics _D5 = Dynamics;
                cancellationToken = _cancellationToken;
                _ST = new CurveSection(in entryLocation, in stationaryCentre, in radiusZero, _SV8, in exitHeading, (TravelDirection)direction4, _D5, in cancellationToken);
            }
        }

        // add the end section if the length is sufficient
        if (_ST.Length > Constants.GetDouble(6))
        {
            // A lead-in no longer than Constants.GetDouble(6) is dropped, so the list may end up
            // with only the delay section, or with nothing.
            SectionList.AddLast(_ST);
        }

        // check for cancellation
        if (_cancellationToken.IsCancellationRequested) return;

        // Totals are computed only once the section list is final.
        UpdateTotals();
        #endregion
    }

    /// <summary>
    /// Re-couples to a given apex and rebuilds the sections from scratch. Unlike ResolveBoundary,
    /// it never lowers the apex's entry velocity, so the lead-in targets that apex exactly as
    /// passed in.
    /// </summary>
    internal override void LinkEntry(ApexSection exit)
    {
        _exit = exit;
        // Cleared so that sections from an earlier resolution are not kept alongside the new ones.
        SectionList.Clear();

        double velocity, delay;
        CurveSection _ST;

        // search for defaults if not defined
        velocity = entry.Velocity ?? defaultVelocity;
        delay = Zero_Delay ? Constants.GetDouble(0) : entry.Delay;

        if (delay > Constants.GetDouble(0))
        {
            Melmevo.Geodetics.Geodetic location = entry.Location;
            Section section = new DelaySection(in location, in delay);
            SectionList.AddLast(section);
        }

        // Only a strictly longer apex targets its EntryLocation here. An apex exactly at the
        // threshold goes to ApexPoint, whereas the < test in ResolveBoundary sends it to
        // EntryLocation.
        if (_exit.Length > Constants.GetDouble(22))
        {
            Melmevo.Geodetics.Geodetic entryLocation = entry.Location;
            Melmevo.Geodetics.Geodetic entryLocation2 = _exit.EntryLocation;
            double radiusZero = Constants.GetDouble(0);
            double _SV2 = velocity;                             //  nominal entry velocity
            double exitHeading = _exit.EntryVelocity;
            int direction = Constants.GetInt(1);
            Dynamics _D = Dynamics;
            CancellationToken? cancellationToken = _cancellationToken;
            _ST = new CurveSection(in entryLocation, in entryLocation2, in radiusZero, _SV2, in exitHeading, (TravelDirection)direction, _D, in cancellationToken);
        }
        else
        {
            Melmevo.Geodetics.Geodetic entryLocation = entry.Location;
            Melmevo.Geodetics.Geodetic entryLocation2 = _exit.ApexPoint;
            double radiusZero = Constants.GetDouble(0);
            double _SV2 = velocity;                             //  nominal entry velocity
            double exitHeading = _exit.EntryVelocity;
            int direction = Constants.GetInt(1);
            Dynamics _D = Dynamics;
            CancellationToken? cancellationToken = _cancellationToken;
            _ST = new CurveSection(in entryLocation, in entryLocation2, in radiusZero, _SV2, in exitHeading, (TravelDirection)direction, _D, in cancellationToken);
        }

        // add the end section if the length is sufficient
        if (_ST.Length > Constants.GetDouble(6))
        {
            // The same minimum-length rule as in ResolveBoundary applies here.
            SectionList.AddLast(_ST);
        }

        // check for cancellation
        if (_cancellationToken.IsCancellationRequested) return;

        // Skipped when cancellation is requested, which leaves the totals from before the list was
        // cleared.
        UpdateTotals();
    }

    #endregion
}
