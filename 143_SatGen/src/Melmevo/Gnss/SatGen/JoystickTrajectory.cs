using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.Geodetics;
using Melmevo.Maths;

using System.Collections.Immutable;
using System.Runtime.CompilerServices;


namespace Melmevo.Gnss.SatGen;

/// <summary>
///     A <see cref="FixedLengthTrajectory"/> using a joystick to dynamically dictate movements.
/// </summary>
/// <remarks>
///     This trajectory is dynamic, and hard to produce an accurate prediction of it as all velocities are scaled off a constant maximum speed.
/// </remarks>
public sealed class JoystickTrajectory : FixedLengthTrajectory
{
    private readonly double log9;
    private const double SmallTolerance = 0.04, SpeedScale = 1,
                         FineTolerance = 0.01, MediumTolerance = 0.02;
    private const int MinLookback = 2, MaxLookback = 20;


    private readonly SyncLock syncLock = new();

    // Output data.
    private readonly FixedSizeStack<Pvt> byPvtStack = new(Constants.MaxSampleRate * 2 + (MinLookback + MaxLookback) * 3);
    private readonly Joystick? joystick;
    private GnssTime byLastGenGnssTime;
    private Geodetic byLastGenGeodetic;
    private double byLastGenHeading;
    private const int byMaxDoneJumpRecalculations = 10_000;
    private Range<GnssTime, GnssTimeSpan> interval;
    private readonly JoystickNavigationMode navigationMode;
    private readonly JoystickSlider throttleSlider;
    private readonly double maxSpeed, maxTurnRate;
    private readonly SingleCallGuard _isDisposed = new();


    /// <summary>
    ///     Initializes a new instance of a <see cref="JoystickTrajectory"/>.
    /// </summary>
    /// <param name="startTime">The time the trajectory begins at. This is the time associated with the coordinates in <paramref name="startLocation"/>.</param>
    /// <param name="startLocation">The coordinates the trajectory should begin at.</param>
    /// <param name="gravitationalModel">The <see cref="GravitationalModel"/> to use for gravitational force, accounting for the curvature of the Earth.</param>
    public JoystickTrajectory(in GnssTime startTime, Geodetic startLocation, GravitationalModel gravitationalModel)
    {
        log9 = Math.Log(9);
        joystick = Joystick.AcquireJoystick(Joystick.FindJoysticks().FirstOrDefault());
        if (joystick == null)
        {
            ErrorMessage = "Joystick not available";
        }

        SampleRate = 48;


        // Add initial data.
        Pvt pvt = new(startTime, startLocation.ToEcef(gravitationalModel));

        byLastGenGeodetic = pvt.Ecef.ToGeodetic();

        interval = new Range<GnssTime, GnssTimeSpan>(pvt.Time, GnssTime.MaxValue);
        byLastGenGnssTime = pvt.Time - SampleSpan;
    }


    /// <summary>
    ///     What method the joystick uses to control navigation and movement.
    /// </summary>
    public JoystickNavigationMode NavigationMode { get => navigationMode; init => navigationMode = value; }

    /// <summary>
    ///     The joystick slider that controls the speed the target should move.
    /// </summary>
    public JoystickSlider ThrottleSlider { get => throttleSlider; init => throttleSlider = value; }

    /// <summary>
    ///     The speed the target travels when the <see cref="ThrottleSlider"/> is just above 40%. <br />
    ///     Below that point the target stops, above it the speed increases exponentially.
    /// </summary>
    /// <remarks>
    ///     Changing this from the default may require changes elsewhere in the code to make this more usable.
    /// </remarks>
    public double MaxSpeed { get => maxSpeed; init => maxSpeed = value; }

    /// <summary>
    ///     A max turn rate the target will turn when the joystick is pushed to the extremes of its left or right.
    /// </summary>
    public double MaxTurnRate { get => maxTurnRate; init => maxTurnRate = value; }


    /// <inheritdoc/>
    public override sealed Range<GnssTime, GnssTimeSpan> Interval
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            using var l = syncLock.Lock();
            return interval;
        }
        protected set => base.Interval = value;
    }

    /// <inheritdoc/>
    /// Note that while 48 is the default, higher and lower rates are possible.
    public new int SampleRate { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => base.SampleRate; [MethodImpl(MethodImplOptions.AggressiveInlining)] private set => base.SampleRate = value; }

    /// <inheritdoc/>
    /// This method generates new <see cref="Pvt"/> data on the fly as required.
    public override sealed IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> sectionInterval)
    {
        using var l = syncLock.Lock();

        // First of all check if more data is needed. This is done by checking whether our simulation is caught up to the end of the section interval.
        while (byLastGenGnssTime < sectionInterval.End)
        {
            byPvtStack.Push(GenerateNextPvt());
        }

        // The available data now ends at the most recently generated sample.
        interval = new Range<GnssTime, GnssTimeSpan>(Interval.Start, byPvtStack.Peek().Time);

        #region Filling and Interpolation

        // Time of the oldest sample held in the history, all indices are relative to it.
        GnssTime oldestTime = byPvtStack.ReverseElementAt(0).Time;
        var delta = sectionInterval.Start - oldestTime;

        // First index into the pvtStack.
        int firstIndex = (int)(delta.SecondsDecimal * SampleRate).SafeCeilingToInt();

        delta = sectionInterval.End - oldestTime;

        // Last index into the history.
        int lastIndex = (int)(delta.SecondsDecimal * SampleRate).SafeFloorToInt();
        int lastIndexClamped = lastIndex >= byPvtStack.Count
            ? byPvtStack.Count - 1
            : lastIndex;

        Pvt[] pvtSections = new Pvt[lastIndex - firstIndex + 1];

        // A negative first index means the section starts before the oldest sample held.
        bool isBackwardExtrapolationNeeded = firstIndex < 0;

        int loopStartIndex;
        int pvtSectionsIndex;

        if (isBackwardExtrapolationNeeded)
        {
            // Leave room at the front of the array for the extrapolated values.
            loopStartIndex = 0;
            pvtSectionsIndex = -firstIndex;
        }
        else
        {
            loopStartIndex = firstIndex;
            pvtSectionsIndex = 0;
        }

        for (int i = loopStartIndex; i <= lastIndexClamped; i++)
        {
            pvtSections[pvtSectionsIndex++] = byPvtStack.ReverseElementAt(i);
        }


        // Extrapolate the values that lie before the oldest sample.
        if (isBackwardExtrapolationNeeded)
        {
            Pvt oldestPvt = byPvtStack.ReverseElementAt(0),
                secondOldestPvt = byPvtStack.ReverseElementAt(1);

            int extrapolationStartIndex;
            int offset;
            if (lastIndex >= 0)
            {
                extrapolationStartIndex = -firstIndex - 1;
                offset = -1;
            }
            else
            {
                extrapolationStartIndex = -firstIndex + lastIndex;
                offset = lastIndex;
            }

            for (int i = extrapolationStartIndex; i >= 0; i--)
            {
                pvtSections[i] = InterpolateSample(oldestPvt, secondOldestPvt, offset--);
            }
        }

        // Time to extrapolate additional data, check if we
        // have insufficient data AND there is sufficient data to extrapolate from.
        if (lastIndex > lastIndexClamped && lastIndexClamped > 0)
        {
            // Prepare interpolation.
            Pvt nextToLastPvt = byPvtStack.ElementAt(1);
            Pvt lastPvt = byPvtStack.ElementAt(0);

            // Indices to start and end interpolation at.
            int startIndex = lastIndexClamped - firstIndex + 1;
            int endIndex = lastIndexClamped - firstIndex + lastIndex - lastIndexClamped;

            // Offset past the last sample used in the interpolation calculations.
            int i = 1;

            for (int j = startIndex; j <= endIndex; j++)
            {
                pvtSections[j] = InterpolateSample(nextToLastPvt, lastPvt, i++);
            }
        }

        #endregion

        return pvtSections;
    }

    /// <summary>
    ///     Reads the joystick and generates the sample following the most recently generated one.
    /// </summary>
    private Pvt GenerateNextPvt()
    {
        // this method can sometimes be called when there's no joystick attached
        joystick?.UpdateStatus();

        // Throttle positions up to 40% are treated as a hard stop,
        // above that the speed is normalized starting at 40%.
        double sensitivity = GetSliderValue(ThrottleSlider);

        const double hardStopSensitivity = 40;
        double mps;
        if (sensitivity > hardStopSensitivity)
        {
            // The equation creates exponential growth of the speed above the hard stop.
            const double speedCurveSmudgePositiveDetail = 100;

            mps = Math.Exp((sensitivity - hardStopSensitivity) / speedCurveSmudgePositiveDetail * log9) * SpeedScale * MaxSpeed;
        }
        else
        {
            // Hard stop!
            mps = 0;
        }

        double time = (double)SampleSpanSeconds;

        Pvt result;
        switch (NavigationMode)
        {
            case JoystickNavigationMode.AbsoluteMode:
            default:
                // X steers the heading, the speed comes from the throttle.

                // Filter out tiny movements.
                // Expected radians
                double x = Math.Abs(joystick?.X ?? 0) > 0.03 ? joystick?.X ?? 0 : 0;

                x *= MaxTurnRate;

                // Get a more real rads value.
                double bearingRads = (byLastGenHeading + (x * time)).NormalizeRadiansPi();


                // Turn this 2D representation of vectors into an actual bearing-space vector.
                var (bearingNorm, bearingEast) = SinCos(bearingRads);
                double scaledBearingNorm = bearingNorm * mps,
                       scaledBearingEast = bearingEast * mps;

                double northVelocity = scaledBearingNorm * time,
                       eastVelocity = scaledBearingEast * time;

                double horizontalVelocity = mps * time;


                // Distance from the center of the earth.
                double earthRadius = byLastGenGeodetic.ToEcef().Position.Magnitude();

                // For now, just calculate basic adjustment to keep us
                // above the geodetic we're rotating around.
                double upwardVelocity = (horizontalVelocity * horizontalVelocity) / (earthRadius * 2);

                // Per second.
                double upwardAcceleration = upwardVelocity * SampleRate;

                LocalTangentPlane velocity = new(eastVelocity, northVelocity, upwardVelocity);

                // Relatively calculate the latest position.
                Ecef asEcef = velocity.ToEcef(byLastGenGeodetic);
                Geodetic resultGeo = asEcef.ToGeodetic();

                // We have to adjust the center position to then calculate everything UP and away from
                // that position in some way that's not just another calculation to minimize error.
                Geodetic resultAlignedPosition = resultGeo.SetAltitude(byLastGenGeodetic.Altitude);

                // Calculate the absolute Ecef of our new center position,
                // this is our center position we should be vector-ing against heavily.
                Ecef resultAlignedEcef = resultAlignedPosition.ToEcef();

                // Use the relative vectors that spatially represent altitude.
                LocalTangentPlane upVector = new(scaledBearingEast, scaledBearingNorm, upwardAcceleration);

                // Need to send the ECEF position of the result aligned position
                // for the altitude adjustments to be sensible.
                Ecef rotatedVector = upVector.ToRelativeEcef(resultAlignedEcef);


                // Prepare the update.
                GnssTime nextGnssTime = byLastGenGnssTime + SampleSpan;

                result = new(nextGnssTime, rotatedVector);

                // Updating members.
                byLastGenHeading = bearingRads;
                byLastGenGeodetic = resultAlignedPosition;
                byLastGenGnssTime = nextGnssTime;
                break;
            case JoystickNavigationMode.RelativeMode:
                // X and Y are the fractions of the current speed
                // we will be traveling to the left and to the front.

                // Filter out tiny movements.
                double left = (Math.Abs(joystick?.X ?? 0) > 0.03 ? joystick?.X ?? 0 : 0) * mps;
                double leftDistance = left * time;

                double front = (Math.Abs(joystick?.Y ?? 0) > 0.03 ? joystick?.Y ?? 0 : 0) * mps;
                double frontDistance = front * time;

                double horizontalMagnitude = Math.Sqrt(leftDistance * leftDistance + frontDistance * frontDistance);

                // Create velocity vectors.
                double relativeEarthRadius = byLastGenGeodetic.ToEcef().Position.Magnitude();

                double upwardsAcceleration = (horizontalMagnitude * horizontalMagnitude) / (relativeEarthRadius + relativeEarthRadius) * SampleRate;

                LocalTangentPlane relativeMovement = new(frontDistance, leftDistance, 0);
                Ecef rotatedEcef = relativeMovement.ToEcef(byLastGenGeodetic);
                Geodetic rotatedGeo = rotatedEcef.ToGeodetic();

                // We have to adjust the center position to then calculate everything UP and away from
                // that position in some way that's not just another calculation to minimize error.
                Geodetic alignedPosition = rotatedGeo.SetAltitude(byLastGenGeodetic.Altitude);

                // Calculate the absolute Ecef of our new center position.
                Ecef alignedEcef = alignedPosition.ToEcef();

                LocalTangentPlane upVelocity = new(front, left, upwardsAcceleration);

                // Need to send the ECEF position of the result aligned position
                // for the altitude adjustments to be sensible.
                Ecef altitudeShiftedEcef = upVelocity.ToRelativeEcef(alignedEcef);

                GnssTime nextRelativeGnssTime = byLastGenGnssTime + SampleSpan;

                result = new(nextRelativeGnssTime, altitudeShiftedEcef);

                // Updating members.
                byLastGenGeodetic = alignedPosition;
                byLastGenGnssTime = nextRelativeGnssTime;
                break;
        }


        return result;
    }

    /// <summary>
    ///     Gets the selected joystick's chosen slider as specified by <paramref name="sliderSelection"/>.
    /// </summary>
    /// <param name="sliderSelection">The slider selection to return the value for.</param>
    /// <returns>The specified slider's value.</returns>
    private double GetSliderValue(JoystickSlider sliderSelection) => sliderSelection switch
    {
        JoystickSlider.Slider1 => joystick?.Slider1 ?? 0,
        JoystickSlider.Slider2 => joystick?.Slider2 ?? 0,
        JoystickSlider.ZAxis => joystick?.Z ?? 0,
        _ => joystick?.Slider1 ?? 0,
    };


    /// <summary>
    ///     Gets whether this instance has been <see cref="IDisposable.Dispose"/>d of.
    /// </summary>
    public bool IsDisposed => _isDisposed.AlreadyCalled;

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (_isDisposed.CheckAlreadyCalled())
            return;

        if (disposing)
        {
            joystick?.Dispose();
        }
    }
}
