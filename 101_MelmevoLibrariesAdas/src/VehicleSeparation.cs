/*
 * Tracks a subject vehicle against either a moving target vehicle or a fixed surveyed point, one
 * sample at a time, and reports range, relative speed and time-to-cross values. The first subject
 * sample with at least 4 satellites fixes a geodetic reference, and every later position, of
 * either vehicle or of the static point, is expressed in a local north-east frame around it. Each
 * accepted sample goes into a fixed-length, newest-first history, from which a heading is taken
 * either from a heading channel or from the chord across enough entries to cover a smoothing
 * distance; a remembered heading is used when the history falls short. Positions are then shifted
 * by offsets or reduced to the closest points of two outlines, and angles, ranges, speeds and
 * crossing times are computed in that order, each feeding the next through shared range and speed
 * objects. Results build up in instance state, so samples must arrive in time order.
 */
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.Utilities;
using Ecef = Melmevo.Geodetics.Ecef;
using Geodetic = Melmevo.Geodetics.Geodetic;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Holds per-run state: the reference, both histories, remembered headings and the last
    /// computed outputs all carry over from one GetData call to the next.
    /// </summary>
    public class VehicleSeparation
    {
        #region Constructors and destructor

        /// <summary>
        /// Delegates everything to Initialise; the true-heading flags fix the history list lengths
        /// here, while UpdateVehicleHistory picks the slot to drop from each sample's heading
        /// channel rather than from these flags.
        /// </summary>
        public VehicleSeparation(MelmevoDataFile.File.Section subjectVehicleComments,
                                 MelmevoDataFile.File.Section targetVehicleComments,
                                 bool subjectVehicleHasTrueHeading,
                                 bool targetVehicleHasTrueHeading,
                                 double? targetVehicleHeadingLock,
                                 double smoothingDistance,
                                 double minimumSpeedThreshold)
        {
            this.Initialise(subjectVehicleComments,
                            targetVehicleComments,
                            subjectVehicleHasTrueHeading,
                            targetVehicleHasTrueHeading,
                            targetVehicleHeadingLock,
                            smoothingDistance,
                            minimumSpeedThreshold);
        }

        #endregion Constructors and destructor

        #region Public Constants
        /// <summary>
        /// The distance channel name.
        /// </summary>
        public const string DistanceChannelName = "Distance";
        #endregion

        #region Constants

        /// <summary>
        /// The maximum history count if true heading is not possible
        /// </summary>
        private const int MaximumHistoryCountWhenNoTrueHeading = 64;

        /// <summary>
        /// The maximum history count if true heading is possible
        /// </summary>
        private const int MaximumHistoryCountForTrueHeading = 2;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The distance of the subject vehicle at the last calculation point
        /// </summary>
        private double oldSubjectVehicleDistance;

        /// <summary>
        /// The distance of the target vehicle at the last calculation point
        /// </summary>
        private double oldTargetVehicleDistance;

        /// <summary>
        /// The reference for the subject vehicle
        /// </summary>
        private Geodetic? subjectVehicleReference;

        /// <summary>
        /// Earth-centred form of subjectVehicleReference, computed with the EGM96 conversion at the
        /// same moment and passed beside it to every position conversion; it has meaning only while
        /// the reference has a value.
        /// </summary>
        private Ecef subjectVehicleReferenceEcef;

        /// <summary>
        /// The position of the static target
        /// </summary>
        private LocalTangentPlane? targetPosition;

        /// <summary>
        /// Allows the target vehicle heading to be set
        /// </summary>
        private double? targetVehicleHeadingLock;

        /// <summary>
        /// The distance over which to smooth the micro-heading
        /// </summary>
        private double smoothingDistance;

        /// <summary>
        /// The minimum speed below which no test occurs
        /// </summary>
        private double minimumSpeedThreshold;

        /// <summary>
        /// The old time to cross
        /// </summary>
        private double? oldTimeToCross;

        /// <summary>
        /// Whether or not the vehicles have true headings
        /// </summary>
        private bool subjectVehicleHasTrueHeading;
        /// <summary>
        /// Set at construction; it fixes the target history length and, like the subject flag, lets
        /// target samples enter history whatever their speed.
        /// </summary>
        private bool targetVehicleHasTrueHeading;

        // NOTE: These values are only used in the condition where there is no true heading information and in those cases where complete history is not available (e.g. dropped satellite fix)
        private double? lastGoodSubjectVehicleHeading;
        /// <summary>
        /// Written after every completed two-vehicle calculation with whichever heading was used,
        /// so once set it stays set and lets later samples proceed on a reused heading while the
        /// history refills.
        /// </summary>
        private double? lastGoodTargetVehicleHeading;

        /// <summary>
        /// Subject sample from the last call that ran the full calculation, not simply the previous
        /// call, so the acceleration derived from it can span skipped samples; null until the first
        /// full calculation, which makes that first acceleration 0.
        /// </summary>
        private Sample previousSubjectVehicleData;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Range, its longitudinal and lateral parts relative to the subject heading, and
        /// lane-based lateral values; assigned to the result's Range on every call and overwritten
        /// by the next calculation.
        /// </summary>
        private VehicleSeparationRangeData CurrentRange { get; set; }

        /// <summary>
        /// Range split along the target vehicle's heading instead of the subject's; in static-point
        /// mode that heading is 0.
        /// </summary>
        private VehicleSeparationRangeData CurrentRangeTarget { get; set; }

        /// <summary>
        /// Relative speeds in km/h built from the speed channels and the heading difference, plus a
        /// range-rate value.
        /// </summary>
        private VehicleSeparationSpeedData CurrentSpeed { get; set; }

        /// <summary>
        /// Copy of the range and its components from the latest calculation; CalculateRanges moves
        /// it into PreviousRange before overwriting it, which gives the one-step range difference
        /// used by CalculateSpeeds.
        /// </summary>
        private VehicleSeparationRangeData PreAdjustmentRange { get; set; }

        /// <summary>
        /// Range values from the calculation before the latest one; until two calculations have run
        /// it holds whatever a new VehicleSeparationRangeData starts with.
        /// </summary>
        private VehicleSeparationRangeData PreviousRange { get; set; }

        /// <summary>
        /// Gets or sets the subject vehicle history.
        /// </summary>
        /// <value>The subject vehicle history.</value>
        private List<VehicleSeparationData> SubjectVehicleHistory { get; set; }

        /// <summary>
        /// Built from the subject's comment section; its reference lane is configured when the
        /// geodetic reference is fixed, and its MinimumSpeedThreshold is the value passed to the
        /// heading routines for both vehicles.
        /// </summary>
        private VehicleSeparationTestSettings SubjectVehicleSettings { get; set; }

        /// <summary>
        /// Newest-first, fixed-length list of target entries padded with nulls; all positions in it
        /// are in the subject's local frame.
        /// </summary>
        private List<VehicleSeparationData> TargetVehicleHistory { get; set; }

        /// <summary>
        /// Set only when target comments were supplied, otherwise left null.
        /// </summary>
        private VehicleSeparationTestSettings TargetVehicleSettings { get; set; }

        /// <summary>
        /// Holds the constant-speed and constant-acceleration crossing times; its TimeToCross is
        /// copied to oldTimeToCross at the end of every GetData call, even one that computed
        /// nothing.
        /// </summary>
        private VehicleSeparationTimeToCrossData TimeToCross { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="subjectVehicleData">The subject vehicle data.</param>
        /// <param name="targetVehicleData">The target vehicle data.</param>
        /// <param name="targetVehicleSmoothedLongitudinalAccelerationName">Name of the target vehicle smoothed longitudinal acceleration channel.</param>
        /// <param name="targetSmoothingDistance">The target smoothing distance.</param>
        /// <param name="targetSpeedThreshold">The target speed threshold.</param>
        /// <returns>VehicleSeparationResult.</returns>
        public IVehicleSeparationResult GetData(Sample subjectVehicleData, List<Point> subjectVehicleOffsets, Sample targetVehicleData, List<Point> targetVehicleOffsets, string targetVehicleSmoothedLongitudinalAccelerationName, double targetSmoothingDistance, double targetSpeedThreshold)
        {
            // A new result wrapper each call, but its members are the running state, so a call
            // that skips the calculation returns the previous values unchanged.
            VehicleSeparationResult vehicleSeparationResult = new VehicleSeparationResult();

            // The reference is created lazily from the first subject sample with enough
            // satellites; while it is missing nothing else runs and the stored state is returned.
            if (!this.subjectVehicleReference.HasValue)
            {
                CreateVehicleReference(subjectVehicleData, ref this.subjectVehicleReference, ref this.subjectVehicleReferenceEcef);
                if (this.subjectVehicleReference.HasValue)
                {
                    // Lane geometry needs the reference, so it is configured here, right after the
                    // reference is fixed.
                    this.SubjectVehicleSettings.ConfigureReferenceLane(this.subjectVehicleReference.Value, this.subjectVehicleReferenceEcef);
                }
            }

            if (this.subjectVehicleReference.HasValue)
            {
                // Converts the sample's position into north-east-down terms around the reference;
                // a null result skips the history update but not the target processing below.
                LocalTangentPlane? position = HelperFunctions.GetPoint(subjectVehicleData, this.subjectVehicleReference.Value, this.subjectVehicleReferenceEcef);
                // Stays 0 when the sample is not added, which makes the history check below fail
                // and forces the remembered-heading path.
                int currentSubjectVehicleHistory = 0;
                if (position.HasValue)
                {
                    // The speed test applies only when the vehicle has no true heading; First
                    // throws when the sample has no speed channel.
                    if (this.subjectVehicleHasTrueHeading || subjectVehicleData.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value >= this.minimumSpeedThreshold)
                    {
                        currentSubjectVehicleHistory = UpdateVehicleHistory(this.SubjectVehicleHistory,
                                                                            subjectVehicleData,
                                                                            position.Value,
                                                                            ref this.oldSubjectVehicleDistance);

                    }
                }

                // Without a target sample only the subject history advances; ranges, speeds and
                // crossing times keep their last values.
                if (targetVehicleData != null)
                {
                    // The target is placed in the subject's local frame, not in one of its own, so
                    // both positions can be compared directly.
                    LocalTangentPlane? targetPosition = HelperFunctions.GetPoint(targetVehicleData, this.subjectVehicleReference.Value, subjectVehicleReferenceEcef);

                    if (targetPosition.HasValue)
                    {
                        int currentTargetVehicleHistory = 0;

                        // Target history is gated by the caller's targetSpeedThreshold, not by the
                        // stored minimum speed.
                        if (this.targetVehicleHasTrueHeading || targetVehicleData.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value >= targetSpeedThreshold)
                        {
                            currentTargetVehicleHistory = UpdateVehicleHistory(this.TargetVehicleHistory,
                                                                               targetVehicleData,
                                                                               targetPosition.Value,
                                                                               ref this.oldTargetVehicleDistance);
                        }

                        // Each vehicle needs either enough fresh history now or a heading
                        // remembered from an earlier calculation before any range is computed.
                        bool necessaryHistoryPopulatedForSubject = false;
                        bool necessaryHistoryPopulatedForTarget = false;

                        int? subjectVehicleRequiredHistoryCount = null;
                        int? targetVehicleRequiredHistoryCount = null;

                        // With a heading channel 2 entries suffice, the newest position plus the
                        // one that supplies the time step read later; otherwise the requirement is
                        // how many newest entries span the smoothing distance.
                        if (subjectVehicleData.HasNonStandardHeadingChannel())
                        {
                            necessaryHistoryPopulatedForSubject = currentSubjectVehicleHistory >= MaximumHistoryCountForTrueHeading;
                        }
                        else
                        {
                            subjectVehicleRequiredHistoryCount = GetRequiredHistoryCount(this.SubjectVehicleHistory, this.smoothingDistance);
                            // A null required count means the stored history does not yet cover
                            // the smoothing distance, so the check fails.
                            necessaryHistoryPopulatedForSubject = subjectVehicleRequiredHistoryCount.HasValue && currentSubjectVehicleHistory >= subjectVehicleRequiredHistoryCount.Value;
                        }

                        if (targetVehicleData.HasNonStandardHeadingChannel())
                        {
                            necessaryHistoryPopulatedForTarget = currentTargetVehicleHistory >= MaximumHistoryCountForTrueHeading;
                        }
                        else
                        {
                            // The target's smoothing distance comes from the caller rather than
                            // from the constructor.
                            targetVehicleRequiredHistoryCount = GetRequiredHistoryCount(this.TargetVehicleHistory, targetSmoothingDistance);
                            necessaryHistoryPopulatedForTarget = targetVehicleRequiredHistoryCount.HasValue && currentTargetVehicleHistory >= targetVehicleRequiredHistoryCount.Value;
                        }

                        // When neither fresh history nor a remembered heading exists for either
                        // vehicle, nothing below runs and the outputs keep their previous values.
                        if (necessaryHistoryPopulatedForSubject || this.lastGoodSubjectVehicleHeading.HasValue)
                        {
                            if (necessaryHistoryPopulatedForTarget || this.lastGoodTargetVehicleHeading.HasValue)
                            {
                                double subjectVehicleHeading;
                                double targetVehicleHeading;
                                double targetVehicleMicroHeadingRadians = 0;
                                double angleDifference = 0;
                                double angleDifferenceTarget = 0;
                                double angleDifferenceReferenceLane = 0;

                                // The required count, less one, becomes the index of the oldest
                                // history entry used for a position-derived heading; 0 is passed
                                // when the heading-channel test decided history sufficiency
                                // instead.
                                CalculateAngles(necessaryHistoryPopulatedForSubject,
                                                     this.lastGoodSubjectVehicleHeading,
                                                     subjectVehicleData,
                                                     this.SubjectVehicleHistory,
                                                     (subjectVehicleRequiredHistoryCount.HasValue) ? subjectVehicleRequiredHistoryCount.Value : 0,
                                                     necessaryHistoryPopulatedForTarget,
                                                     this.lastGoodTargetVehicleHeading,
                                                     targetVehicleData,
                                                     this.TargetVehicleHistory,
                                                     (targetVehicleRequiredHistoryCount.HasValue) ? targetVehicleRequiredHistoryCount.Value : 0,
                                                     this.SubjectVehicleSettings.MinimumSpeedThreshold,
                                                     ref this.targetVehicleHeadingLock,
                                                     out subjectVehicleHeading,
                                                     out targetVehicleHeading,
                                                     out targetVehicleMicroHeadingRadians);

                                // The headings used now, fresh or reused, become the fallbacks for
                                // later calls.
                                this.lastGoodSubjectVehicleHeading = subjectVehicleHeading;
                                this.lastGoodTargetVehicleHeading = targetVehicleHeading;

                                // Anchor positions are the newest stored entries, which can be
                                // older than the current sample when the speed test kept it out of
                                // history.
                                LocalTangentPlane subjectPosition = this.SubjectVehicleHistory[0].Position;
                                LocalTangentPlane targetPosition2 = this.TargetVehicleHistory[0].Position;

                                // A single offset per vehicle is treated as one point: it is
                                // rotated by the heading in degrees and added to north and east.
                                // Example: offset (2, 0) at heading 90 gives shiftX = 0 and shiftY
                                // = 2, moving the point 2 east.
                                if (subjectVehicleOffsets.Count == 1 && targetVehicleOffsets.Count == 1)
                                {
                                    double shiftX = subjectVehicleOffsets[0].X * Math.Cos(subjectVehicleHeading * Math.PI / 180.0) - subjectVehicleOffsets[0].Y * Math.Sin(subjectVehicleHeading * Math.PI / 180.0);
                                    double shiftY = subjectVehicleOffsets[0].X * Math.Sin(subjectVehicleHeading * Math.PI / 180.0) + subjectVehicleOffsets[0].Y * Math.Cos(subjectVehicleHeading * Math.PI / 180.0);
                                    subjectPosition = new LocalTangentPlane(this.SubjectVehicleHistory[0].Position.North + shiftX, this.SubjectVehicleHistory[0].Position.East + shiftY, 0);


                                    double shiftX1 = targetVehicleOffsets[0].X * Math.Cos(targetVehicleHeading * Math.PI / 180.0) - targetVehicleOffsets[0].Y * Math.Sin(targetVehicleHeading * Math.PI / 180.0);
                                    double shiftY1 = targetVehicleOffsets[0].X * Math.Sin(targetVehicleHeading * Math.PI / 180.0) + targetVehicleOffsets[0].Y * Math.Cos(targetVehicleHeading * Math.PI / 180.0);
                                    targetPosition2 = new LocalTangentPlane(this.TargetVehicleHistory[0].Position.North + shiftX1, this.TargetVehicleHistory[0].Position.East + shiftY1, 0);
                                }
                                else
                                {
                                    // Otherwise each offset list becomes an outline around the
                                    // vehicle's anchor, and the closest pair of points between the
                                    // two outlines replaces the anchors.
                                    List<LocalTangentPlane> vehicle1Polygon = subjectVehicleOffsets.Select(measurementOffsetMeter => HelperFunctions.MoveVehicle(this.SubjectVehicleHistory[0].Position, measurementOffsetMeter, subjectVehicleHeading)).ToList();
                                    List<LocalTangentPlane> vehicle2Polygon = targetVehicleOffsets.Select(measurementOffsetMeter => HelperFunctions.MoveVehicle(this.TargetVehicleHistory[0].Position, measurementOffsetMeter, targetVehicleHeading)).ToList();
                                    LocalTangentPlane? vehicle1intersectionPoint;
                                    LocalTangentPlane? vehicle2intersectionPoint;
                                    double distance;
                                    // The helper's first out argument receives the target-side
                                    // point and the second the subject-side point, matching how
                                    // they are assigned below.
                                    HelperFunctions.GetShortestInterSectionPointBetween2Polygons(vehicle1Polygon, vehicle2Polygon, out vehicle2intersectionPoint, out vehicle1intersectionPoint, out distance);
                                    // If the helper yields no pair, the unshifted anchors stay in
                                    // use.
                                    if (vehicle1intersectionPoint != null && vehicle2intersectionPoint != null)
                                    {
                                        subjectPosition = vehicle1intersectionPoint.Value;
                                        targetPosition2 = vehicle2intersectionPoint.Value;
                                    }
                                }
                                // Angles must come before ranges because CalculateRanges splits
                                // the range with them.
                                CalculateAngleDifference(subjectPosition,
                                                              targetPosition2,
                                                              this.SubjectVehicleSettings.ReferenceLane.Heading,
                                                              subjectVehicleHeading,
                                                              targetVehicleHeading,
                                                              out angleDifference,
                                                              out angleDifferenceTarget,
                                                              out angleDifferenceReferenceLane);

                                // Also rolls PreAdjustmentRange into PreviousRange, so it must run
                                // once per calculation and before CalculateSpeeds reads both.
                                CalculateRanges(subjectPosition,
                                         targetPosition2,
                                         this.SubjectVehicleSettings,
                                         this.CurrentRange,
                                         this.CurrentRangeTarget,
                                         this.PreviousRange,
                                         this.PreAdjustmentRange,
                                         angleDifference,
                                         angleDifferenceTarget,//NOSONAR
                                         angleDifferenceReferenceLane,
                                         targetVehicleMicroHeadingRadians);

                                // Holds the time step between the two newest subject entries; its
                                // reciprocal is the rate passed on. Example: entries 0.1 apart
                                // give 10, and a zero or negative step falls back to 1.
                                double sampleRateHz = this.SubjectVehicleHistory[0].UtcTime - this.SubjectVehicleHistory[1].UtcTime;
                                CalculateSpeeds(sampleRateHz > 0.0 ? 1.0 / sampleRateHz : 1,
                                                     subjectVehicleData,
                                                     targetVehicleData,
                                                     targetVehicleMicroHeadingRadians,
                                                     this.PreviousRange,
                                                     this.PreAdjustmentRange,
                                                     this.CurrentSpeed);

                                // Looked up by name among the CAN channels; when missing, 0 is
                                // passed as the target acceleration.
                                MelmevoChannel targetAcceleration = targetVehicleData.CanChannels.Channels.Where(c => string.Equals(c.Name, targetVehicleSmoothedLongitudinalAccelerationName)).FirstOrDefault();

                                // Derived from the subject's speed change since the last full
                                // calculation; 0 on the first one.
                                var accelInMetrePerSecSquare = this.GetAccelInMetrePerSecSquare(subjectVehicleData, this.previousSubjectVehicleData);

                                this.CalculateTimeToCross(this.CurrentRange,
                                                          this.CurrentSpeed,
                                                          targetAcceleration == null ? 0 : targetAcceleration.Value,
                                                          accelInMetrePerSecSquare,
                                                          this.TimeToCross);

                                // Stored only after a full calculation, so the next acceleration
                                // spans back to this sample even when intermediate calls were
                                // skipped.
                                this.previousSubjectVehicleData = subjectVehicleData;
                            }
                        }
                    }
                }
            }
            // Reached on every path, so a skipped calculation returns the last computed values.
            vehicleSeparationResult.Speed = this.CurrentSpeed;
            vehicleSeparationResult.Range = this.CurrentRange;
            vehicleSeparationResult.TargetRange = this.CurrentRangeTarget;

            vehicleSeparationResult.TimeToCross = this.TimeToCross;
            // Remembered so that, when the next longitudinal speed is exactly 0, the capped
            // crossing time keeps this value's sign.
            this.oldTimeToCross = this.TimeToCross.TimeToCross;

            return vehicleSeparationResult;
        }

        /// <summary>
        /// Same pipeline against a fixed point given in degrees with a height; the point is
        /// converted once, when the reference is fixed, and the call that fixes it only seeds the
        /// subject history.
        /// </summary>
        public IVehicleSeparationResult GetData(Sample subjectVehicleData, List<Point> subjectVehicleOffsets, StaticPoint target)
        {
            VehicleSeparationResult vehicleSeparationResult = new VehicleSeparationResult();

            if (!this.subjectVehicleReference.HasValue)
            {
                CreateVehicleReference(subjectVehicleData, ref this.subjectVehicleReference, ref this.subjectVehicleReferenceEcef);
                if (this.subjectVehicleReference.HasValue)
                {
                    this.SubjectVehicleSettings.ConfigureReferenceLane(this.subjectVehicleReference.Value, this.subjectVehicleReferenceEcef);
                    // The position is computed here so a failed conversion can roll the reference
                    // back below.
                    LocalTangentPlane? position = HelperFunctions.GetPoint(subjectVehicleData, this.subjectVehicleReference.Value, this.subjectVehicleReferenceEcef);

                    Geodetic subjectReference = this.subjectVehicleReference.Value;
                    // The point goes through ECEF with the EGM96 conversion and into
                    // north-east-down around the subject reference, the same frame as the subject
                    // positions; the local Geodetic copy exists because ToNed takes the reference
                    // by ref, which a nullable's Value cannot be.
                    this.targetPosition = Geodetic.FromDegrees(target.Latitude, target.Longitude, target.Height).ToEcefEGM96().ToNed(ref subjectReference, ref this.subjectVehicleReferenceEcef);

                    if (position.HasValue)
                    {
                        // The first sample enters history under the same speed rule, but no ranges
                        // are computed on this call.
                        if (this.subjectVehicleHasTrueHeading || subjectVehicleData.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value >= this.minimumSpeedThreshold)
                        {
                            UpdateVehicleHistory(this.SubjectVehicleHistory, subjectVehicleData, position.Value, ref this.oldSubjectVehicleDistance);
                        }
                    }
                    else
                    {
                        // Dropping the reference makes the next call start over: re-fix the
                        // reference, reconfigure the lane and reconvert the point.
                        this.subjectVehicleReference = null;
                    }
                }
            }
            else
            {
                LocalTangentPlane? position = HelperFunctions.GetPoint(subjectVehicleData, this.subjectVehicleReference.Value, this.subjectVehicleReferenceEcef);
                // Needs both a subject position and the stored point; targetPosition is only set
                // in the branch above.
                if (position.HasValue && this.targetPosition.HasValue)
                {
                    int currentSubjectVehicleHistory = 0;

                    if (this.subjectVehicleHasTrueHeading || subjectVehicleData.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value >= this.minimumSpeedThreshold)
                    {
                        currentSubjectVehicleHistory = UpdateVehicleHistory(this.SubjectVehicleHistory,
                                                                            subjectVehicleData,
                                                                            position.Value,
                                                                            ref this.oldSubjectVehicleDistance);
                    }


                    bool necessaryHistoryPopulatedForSubject = false;


                    int? subjectVehicleRequiredHistoryCount = null;

                    if (subjectVehicleData.HasNonStandardHeadingChannel())
                    {
                        necessaryHistoryPopulatedForSubject = currentSubjectVehicleHistory >= MaximumHistoryCountForTrueHeading;
                    }
                    else
                    {
                        subjectVehicleRequiredHistoryCount = GetRequiredHistoryCount(this.SubjectVehicleHistory, this.smoothingDistance);
                        necessaryHistoryPopulatedForSubject = subjectVehicleRequiredHistoryCount.HasValue && currentSubjectVehicleHistory >= subjectVehicleRequiredHistoryCount.Value;
                    }

                    // Only the subject heading matters here; the target heading comes back as 0
                    // because no target sample is passed.
                    if (necessaryHistoryPopulatedForSubject || this.lastGoodSubjectVehicleHeading.HasValue)
                    {
                        double targetVehicleMicroHeadingRadians = 0;
                        double angleDifference = 0;
                        double angleDifferenceTarget = 0;
                        double angleDifferenceReferenceLane = 0;
                        double subjectVehicleHeading;
                        double targetVehicleHeading;

                        CalculateAngles(necessaryHistoryPopulatedForSubject,
                                             this.lastGoodSubjectVehicleHeading,
                                             subjectVehicleData,
                                             this.SubjectVehicleHistory,
                                             (subjectVehicleRequiredHistoryCount.HasValue) ? subjectVehicleRequiredHistoryCount.Value : 0,
                                             false,
                                             null,
                                             null,
                                             null,
                                             0,
                                             this.SubjectVehicleSettings.MinimumSpeedThreshold,
                                             ref this.targetVehicleHeadingLock,
                                             out subjectVehicleHeading,
                                             out targetVehicleHeading,
                                             out targetVehicleMicroHeadingRadians);

                        this.lastGoodSubjectVehicleHeading = subjectVehicleHeading;

                        LocalTangentPlane subjectPosition = this.SubjectVehicleHistory[0].Position;
                        double shiftX; // Shift toward X axis which is center to rear wheel in unit
                        double shiftY; // Shift toward Y axis which is center to left wheel in unit
                        // With one offset the anchor is rotated and shifted as in the two-vehicle
                        // overload; the static point itself is never shifted.
                        if (subjectVehicleOffsets.Count == 1)
                        {
                            shiftX = subjectVehicleOffsets[0].X * Math.Cos(subjectVehicleHeading * Math.PI / 180.0) - subjectVehicleOffsets[0].Y * Math.Sin(subjectVehicleHeading * Math.PI / 180.0);
                            shiftY = subjectVehicleOffsets[0].X * Math.Sin(subjectVehicleHeading * Math.PI / 180.0) + subjectVehicleOffsets[0].Y * Math.Cos(subjectVehicleHeading * Math.PI / 180.0);
                            subjectPosition = new LocalTangentPlane(this.SubjectVehicleHistory[0].Position.North + shiftX, this.SubjectVehicleHistory[0].Position.East + shiftY, 0);

                        }
                        else
                        {
                            List<LocalTangentPlane> vehicle1Polygon = subjectVehicleOffsets.Select(measurementOffsetMeter => HelperFunctions.MoveVehicle(this.SubjectVehicleHistory[0].Position, measurementOffsetMeter, subjectVehicleHeading)).ToList();
                            LocalTangentPlane? vehicle1intersectionPoint;
                            double distance;
                            // Finds the point on the subject outline closest to the static point;
                            // if none is returned the anchor stays.
                            HelperFunctions.GetShortestInterSectionPointBetweenPolygonAndPoint(this.targetPosition.Value, vehicle1Polygon, out vehicle1intersectionPoint, out distance);
                            if (vehicle1intersectionPoint != null)
                            {
                                subjectPosition = vehicle1intersectionPoint.Value;
                            }
                        }

                        // targetVehicleHeading is 0 here, so angleDifferenceTarget is the bearing
                        // measured against a heading of 0.
                        CalculateAngleDifference(subjectPosition,
                                                      this.targetPosition.Value,
                                                      this.SubjectVehicleSettings.ReferenceLane.Heading,
                                                      subjectVehicleHeading,
                                                      targetVehicleHeading,
                                                      out angleDifference,
                                                      out angleDifferenceTarget,
                                                      out angleDifferenceReferenceLane);

                        CalculateRanges(subjectPosition,
                                                this.targetPosition.Value,
                                                this.SubjectVehicleSettings,
                                                this.CurrentRange,
                                                this.CurrentRangeTarget,
                                                this.PreviousRange,
                                                this.PreAdjustmentRange,
                                                angleDifference,
                                                angleDifferenceTarget,
                                                angleDifferenceReferenceLane,
                                                targetVehicleMicroHeadingRadians);

                        double sampleRateHz1 = this.SubjectVehicleHistory[0].UtcTime - this.SubjectVehicleHistory[1].UtcTime;
                        // With no target sample the target speed is 0, so the longitudinal speed
                        // is the negated subject speed and RelativeSpeed ends up as minus the
                        // subject speed whenever the subject is moving.
                        CalculateSpeeds(sampleRateHz1 > 0.0 ? 1.0 / sampleRateHz1 : 1,
                                                subjectVehicleData,
                                                null,
                                                targetVehicleMicroHeadingRadians,
                                                this.PreviousRange,
                                                this.PreAdjustmentRange,
                                                this.CurrentSpeed);

                        var accelInMetrePerSecSquare = this.GetAccelInMetrePerSecSquare(subjectVehicleData, this.previousSubjectVehicleData);

                        // The target acceleration is passed as 0 because a static point has no
                        // acceleration channel.
                        this.CalculateTimeToCross(this.CurrentRange,
                                                  this.CurrentSpeed,
                                                  0,
                                                  accelInMetrePerSecSquare,
                                                  this.TimeToCross);

                        this.previousSubjectVehicleData = subjectVehicleData;
                    }
                }
            }
            vehicleSeparationResult.Speed = this.CurrentSpeed;
            vehicleSeparationResult.Range = this.CurrentRange;
            vehicleSeparationResult.TargetRange = this.CurrentRangeTarget;

            vehicleSeparationResult.TimeToCross = this.TimeToCross;
            this.oldTimeToCross = this.TimeToCross.TimeToCross;

            return vehicleSeparationResult;
        }

        /// <summary>
        /// Finite-difference acceleration: the speed change in km/h divided by 3.6 into m/s, then
        /// by the time-channel difference. Example: 50 to 52 km/h over a time difference of 0.1
        /// gives 2 / 3.6 / 0.1 ≈ 5.56 (m/s² when the time channel is in seconds). Returns 0 when
        /// either sample is null.
        /// </summary>
        private double GetAccelInMetrePerSecSquare(Sample currentSample, Sample oldSample)
        {
            if (currentSample != null && oldSample != null)
            {
                var currentSubjectSpeedChannel = currentSample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                var currentSubjectSpeedChannel1 = currentSample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed);
                var oldSubjectSpeedChannel = oldSample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                var oldSubjectSpeedChannel1 = oldSample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed);
                if (currentSubjectSpeedChannel != null && currentSubjectSpeedChannel1 != null && oldSubjectSpeedChannel != null && oldSubjectSpeedChannel1 != null)
                {
                    return (currentSubjectSpeedChannel1.Value - oldSubjectSpeedChannel1.Value) / 3.6 / (currentSubjectSpeedChannel.Value - oldSubjectSpeedChannel.Value);
                }
            }
            return 0;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Takes the bearing reported by Maths.CalculateAngle from the subject point to the target
        /// point and expresses it relative to the subject heading, the target heading and the
        /// reference lane, each wrapped and then converted to radians.
        /// </summary>
        private static void CalculateAngleDifference(LocalTangentPlane SubjectPoint, LocalTangentPlane TargetPoint, double referenceLaneHeading, double subjectVehicleHeading, double targetVehicleHeading, out double angleDifference, out double angleDifferenceTarget, out double angleDifferenceReferenceLane)
        {
            double angleBetweenVehicle = Melmevo.Core.Maths.CalculateAngle(SubjectPoint.East, SubjectPoint.North, TargetPoint.East, TargetPoint.North);
            angleDifference = GetCorrectedAngle(angleBetweenVehicle, subjectVehicleHeading);
            angleDifferenceTarget = GetCorrectedAngle(angleBetweenVehicle, targetVehicleHeading);
            angleDifferenceReferenceLane = GetCorrectedAngle(angleBetweenVehicle, referenceLaneHeading);
            // The lane is treated as having no preferred direction: a bearing more than 90° off
            // the lane is measured against the reversed lane instead. Example: bearing 10°, lane
            // 200° gives 10 − 200 = −190, wrapped to 170, so it is redone as 10 − 20 = −10°.
            if (angleDifferenceReferenceLane > 90 || angleDifferenceReferenceLane < -90)
            {
                angleDifferenceReferenceLane = GetCorrectedAngle(angleBetweenVehicle, referenceLaneHeading - 180);
            }
            angleDifference = Melmevo.Core.Maths.DegreeToRadian(angleDifference);
            angleDifferenceTarget = Melmevo.Core.Maths.DegreeToRadian(angleDifferenceTarget);
            angleDifferenceReferenceLane = Melmevo.Core.Maths.DegreeToRadian(angleDifferenceReferenceLane);
        }

        /// <summary>
        /// Chooses each heading from a heading channel, from the history chord or from the
        /// remembered value, and returns the target-minus-subject heading difference in radians;
        /// the headings themselves stay in degrees.
        /// </summary>
        private static void CalculateAngles(bool necessaryHistoryPopulatedForSubject, double? lastGoodSubjectVehicleHeading, Sample subjectVehicleData, List<VehicleSeparationData> subjectVehicleHistory, int subjectVehicleHistoryCount, bool necessaryHistoryPopulatedForTarget, double? lastGoodTargetVehicleHeading, Sample targetVehicleData, List<VehicleSeparationData> targetVehicleHistory, int targetVehicleHistoryCount, double minimumSpeedThreshold, ref double? targetVehicleHeadingLock, out double subjectVehicleHeading, out double targetVehicleHeading, out double headingDifference)
        {
            if (necessaryHistoryPopulatedForSubject)
            {
                MelmevoChannel subjectHeadingChannel = subjectVehicleData.GetNonStandardHeadingChannel();
                // historyCount − 1 indexes the oldest entry inside the smoothing distance, so the
                // heading follows the chord from it to the newest position.
                subjectVehicleHeading = subjectHeadingChannel != null ? subjectHeadingChannel.Value : GetSubjectVehicleHeading(subjectVehicleData, subjectVehicleHistory, subjectVehicleHistoryCount - 1, minimumSpeedThreshold);
            }
            else
            {
                // Reached only after the caller has checked that the fallback exists; otherwise
                // Value would throw.
                subjectVehicleHeading = lastGoodSubjectVehicleHeading.Value;
            }

            if (targetVehicleData != null)
            {
                if (necessaryHistoryPopulatedForTarget)
                {
                    MelmevoChannel targetHeadingChannel = targetVehicleData.GetNonStandardHeadingChannel();
                    targetVehicleHeading = targetHeadingChannel != null ? targetHeadingChannel.Value : GetTargetVehicleHeading(targetVehicleData, targetVehicleHistory, targetVehicleHistoryCount - 1, minimumSpeedThreshold, ref targetVehicleHeadingLock);
                }
                else
                {
                    targetVehicleHeading = lastGoodTargetVehicleHeading.Value;
                }
            }
            else
            {
                // No target sample, as in static-point mode, means a heading of 0.
                targetVehicleHeading = 0;
            }

            // Example: target 10°, subject 350° gives −340, wrapped to 20°, then about 0.349 rad.
            headingDifference = GetCorrectedAngle(targetVehicleHeading, subjectVehicleHeading);
            headingDifference = Melmevo.Core.Maths.DegreeToRadian(headingDifference);
        }

        /// <summary>
        /// Splits the straight-line separation along the subject heading, the target heading and
        /// the reference lane, writing into the range objects it is given.
        /// </summary>
        private static void CalculateRanges(LocalTangentPlane subjectVehiclePosition, LocalTangentPlane targetVehiclePosition, VehicleSeparationTestSettings testSettings, VehicleSeparationRangeData currentRange, VehicleSeparationRangeData currentRangeTarget, VehicleSeparationRangeData previousRange, VehicleSeparationRangeData preAdjustmentRange, double angleDifferenceRadians, double angleDifferenceTargetRadians, double angleDifferenceReferenceLaneRadians, double headingDifferenceRadians)
        {
            // The last calculation's values are saved first so the range-rate in CalculateSpeeds
            // compares consecutive calculations.
            previousRange.Range = preAdjustmentRange.Range;
            previousRange.LateralRange = preAdjustmentRange.LateralRange;
            previousRange.LongitudinalRange = preAdjustmentRange.LongitudinalRange;

            // Horizontal distance only; the down component is ignored. Example: 3 east and 4 north
            // apart gives a range of 5.
            double east = subjectVehiclePosition.East - targetVehiclePosition.East;
            double north = subjectVehiclePosition.North - targetVehiclePosition.North;
            east *= east;
            north *= north;

            east = east + north;

            preAdjustmentRange.Range = currentRange.Range = Math.Sqrt(east);
            // Signed distance of the subject point from the reference lane line, using the line
            // equation divided by Hypotenuse; a zero-length lane yields NaN instead of a division
            // by zero.
            currentRange.SubjectLateralDifference = ((testSettings.ReferenceLane.Hypotenuse == 0) ? double.NaN : ((testSettings.ReferenceLane.NorthingLength * subjectVehiclePosition.East) + (testSettings.ReferenceLane.EastingLength * subjectVehiclePosition.North) + testSettings.ReferenceLane.C) / testSettings.ReferenceLane.Hypotenuse);
            // Example: range 10 at 30° off the subject heading gives 8.66 longitudinal and 5
            // lateral.
            preAdjustmentRange.LongitudinalRange = currentRange.LongitudinalRange = currentRange.Range * Math.Cos(angleDifferenceRadians);
            preAdjustmentRange.LateralRange = currentRange.LateralRange = currentRange.Range * Math.Sin(angleDifferenceRadians);
            currentRangeTarget.LongitudinalRange = currentRange.Range * Math.Cos(angleDifferenceTargetRadians);
            currentRangeTarget.LateralRange = currentRange.Range * Math.Sin(angleDifferenceTargetRadians);
            // Uses the lane angle already folded into ±90°, so the sign comes from which side of
            // the lane line's direction the bearing falls.
            currentRange.LateralDifference = currentRange.Range * Math.Sin(angleDifferenceReferenceLaneRadians);
        }

        /// <summary>
        /// Speeds are in km/h, taken from the Speed standard channels and the heading difference;
        /// the range-rate comes from successive ranges instead.
        /// </summary>
        private static void CalculateSpeeds(double sampleRateHz, Sample subjectVehicleData, Sample targetVehicleData, double headingDifferenceRadians, VehicleSeparationRangeData previousRange, VehicleSeparationRangeData preAdjustmentRange, VehicleSeparationSpeedData currentSpeed)
        {
            MelmevoChannel subjectSpeedChannel = subjectVehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Speed).FirstOrDefault();
            MelmevoChannel targetSpeedChannel = targetVehicleData == null ? null : targetVehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Speed).FirstOrDefault();

            if (subjectSpeedChannel == null)
            {
                // A missing subject speed is an error here, while a missing target speed counts as
                // 0.
                throw new ArgumentException("subjectVehicleData does not contain speed information.");
            }

            double targetVehicleSpeedInKph = targetSpeedChannel == null ? 0 : targetSpeedChannel.Value;

            // Range change per calculation times the rate and 3.6. Example: range falling from 20
            // to 19 at a rate of 10 gives −1 × 10 × 3.6 = −36 km/h.
            currentSpeed.TemporaryRelativeSpeed = (preAdjustmentRange.Range - previousRange.Range) * sampleRateHz * 3.6;
            // Target speed projected onto the subject heading minus the subject speed. Example:
            // target 40, subject 50, equal headings give −10 with a lateral speed of 0.
            currentSpeed.LongitudinalSpeed = (targetVehicleSpeedInKph * Math.Cos(headingDifferenceRadians)) - subjectSpeedChannel.Value;
            currentSpeed.LateralSpeed = targetVehicleSpeedInKph * Math.Sin(headingDifferenceRadians);

            currentSpeed.RelativeSpeed = Math.Sqrt((currentSpeed.LongitudinalSpeed * currentSpeed.LongitudinalSpeed) + (currentSpeed.LateralSpeed * currentSpeed.LateralSpeed));

            // The test amounts to LongitudinalSpeed < 0, so the magnitude takes the sign of the
            // longitudinal speed; in the example above RelativeSpeed becomes −10.
            if (subjectSpeedChannel.Value > currentSpeed.LongitudinalSpeed + subjectSpeedChannel.Value)
            {
                currentSpeed.RelativeSpeed *= -1;
            }
        }

        /// <summary>
        /// Produces two crossing times in seconds: TimeToCross assumes a constant relative speed
        /// and TimeToCross2 a constant relative acceleration; TimeToCross ends within ±100 and
        /// TimeToCross2 within 0 to 100.
        /// </summary>
        internal void CalculateTimeToCross(VehicleSeparationRangeData currentRange, VehicleSeparationSpeedData currentSpeed, double targetVehicleSmoothedLongitudinalAccelerationInG, double subjectVehicleAccelerationInMetrePerSecSquare, VehicleSeparationTimeToCrossData timeToCross)
        {
            timeToCross.TimeToCross = 0;
            timeToCross.TimeToCross2 = 0;
            // With no longitudinal speed the time is the cap, keeping the previous result's sign
            // so a negative value stays negative.
            if (currentSpeed.LongitudinalSpeed == 0)
            {
                timeToCross.TimeToCross = 100 * ((this.oldTimeToCross.HasValue && this.oldTimeToCross.Value < 0) ? -1 : 1);
            }
            else
            {
                // Range over speed converted to m/s. Example: longitudinal range 20 m with −36
                // km/h gives −20 / −10 = 2 s.
                timeToCross.TimeToCross = (-currentRange.LongitudinalRange / (currentSpeed.LongitudinalSpeed / 3.6));
            }

            // Target acceleration arrives in g and is converted with AccelerationConstants; the
            // subject acceleration is already in m/s².
            var relativeAccel = (targetVehicleSmoothedLongitudinalAccelerationInG * AccelerationConstants.GToMetresPerSecondSquared) - subjectVehicleAccelerationInMetrePerSecSquare;

            // Only the target acceleration is tested, so a zero target acceleration sets 100 even
            // when the subject accelerates.
            if (Melmevo.Core.Maths.Compare(targetVehicleSmoothedLongitudinalAccelerationInG, 0, 0.00000000001) != ValueIs.Equal)
            {
                var initialRelativeVelocityInMetrePerSecond = currentSpeed.LongitudinalSpeed / 3.6;
                var initialRelativeVelocitySquaredInMetrePerSecond = initialRelativeVelocityInMetrePerSecond * initialRelativeVelocityInMetrePerSecond;
                // Solves range + v t + ½ a t² = 0 taking the root −(v + √(v² − 2 a d)) / a.
                // Example: v = −10 m/s, d = 20 m, a = 2 m/s² gives √20 ≈ 4.47 and t = (10 − 4.47)
                // / 2 ≈ 2.76 s.
                var distanceInMetre = 2 * relativeAccel * currentRange.LongitudinalRange;

                var calc = Math.Sqrt(initialRelativeVelocitySquaredInMetrePerSecond - distanceInMetre);
                timeToCross.TimeToCross2 = -(initialRelativeVelocityInMetrePerSecond + calc) / relativeAccel;
            }
            else
            {
                timeToCross.TimeToCross2 = 100;
            }

            // NaN from a negative discriminant, negative times and anything above 100 all become
            // 100; an infinite result from zero relative acceleration ends at 100 too.
            if (double.IsNaN(timeToCross.TimeToCross2))
            {
                timeToCross.TimeToCross2 = 100;
            }

            if (0 > timeToCross.TimeToCross2)
            {
                timeToCross.TimeToCross2 = 100;
            }

            if (Math.Abs(timeToCross.TimeToCross2) > 100)
            {
                timeToCross.TimeToCross2 = 100;
            }

            // TimeToCross keeps its sign and is limited to ±100.
            if (Math.Abs(timeToCross.TimeToCross) > 100)
            {
                timeToCross.TimeToCross = 100 * Math.Sign(timeToCross.TimeToCross);
            }
        }

        /// <summary>
        /// Leaves both refs untouched unless the sample has at least 4 satellites, so the caller
        /// retries on later samples; latitude and longitude are divided by 60 before FromDegrees,
        /// so those channels are read as minutes, while height is used as it is.
        /// </summary>
        private static void CreateVehicleReference(Sample vehicleData, ref Geodetic? vehicleReference, ref Ecef vehicleReferenceEcef)
        {
            MelmevoChannel sats = vehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Satellites).FirstOrDefault();
            MelmevoChannel lat = vehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Latitude).FirstOrDefault();
            MelmevoChannel lon = vehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Longitude).FirstOrDefault();
            MelmevoChannel alt = vehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Height).FirstOrDefault();

            if (sats.Value >= 4)
            {
                vehicleReference = Geodetic.FromDegrees(lat.Value / 60, lon.Value / 60, alt.Value);
                vehicleReferenceEcef = vehicleReference.Value.ToEcefEGM96();
            }
        }

        /// <summary>
        /// Returns angle1 − angle2 in degrees with a single wrap into −180..180, which covers
        /// differences within ±540. Example: 10 − 350 = −340 becomes 20.
        /// </summary>
        private static double GetCorrectedAngle(double angle1, double angle2)
        {
            double correctedAngle = angle1 - angle2;
            if (correctedAngle < -180)
            {
                correctedAngle += 360;
            }
            else if (correctedAngle > 180)
            {
                correctedAngle -= 360;
            }
            return correctedAngle;
        }

        /// <summary>
        /// Subject headings never use the lock: a throwaway null lock is passed so the shared
        /// routine derives the heading from history.
        /// </summary>
        private static double GetSubjectVehicleHeading(Sample vehicleData, List<VehicleSeparationData> vehicleHistory, int historyIndex, double minimumSpeedThreshold)
        {
            double? dummyValue = null;

            return GetTargetVehicleHeading(vehicleData, vehicleHistory, historyIndex, minimumSpeedThreshold, ref dummyValue);
        }

        /// <summary>
        /// A set lock overrides everything; otherwise the heading is the CalculateAngle result for
        /// the line from history[historyIndex] to the newest entry, which needs both entries to be
        /// non-null.
        /// </summary>
        private static double GetTargetVehicleHeading(Sample vehicleData, List<VehicleSeparationData> vehicleHistory, int historyIndex, double minimumSpeedThreshold, ref double? targetVehicleHeadingLock)
        {
            double vehicleHeading = 0;
            if (targetVehicleHeadingLock.HasValue)
            {
                vehicleHeading = targetVehicleHeadingLock.Value;
            }
            else
            {
                vehicleHeading = Melmevo.Core.Maths.CalculateAngle(vehicleHistory[historyIndex].Position.East, vehicleHistory[historyIndex].Position.North, vehicleHistory[0].Position.East, vehicleHistory[0].Position.North);
            }
            return vehicleHeading;
        }

        /// <summary>
        /// Builds one history entry from the position, the distance travelled since this vehicle's
        /// previous entry and the time channel value, then advances oldDistance so the next
        /// increment starts here.
        /// </summary>
        private static VehicleSeparationData GetVehicleSeparationData(Sample vehicleData, LocalTangentPlane position, ref double oldDistance)
        {
            // A Distance channel among the calculated channels wins; when CalculatedChannels is
            // null or holds none, the CAN channels are searched.
            MelmevoChannel distanceChannel = vehicleData.CalculatedChannels?.Channels.FirstOrDefault(c => c.Name == DistanceChannelName) ?? vehicleData.CanChannels.Channels.Where(c => c.Name == DistanceChannelName).FirstOrDefault();
            MelmevoChannel timeChannel = vehicleData.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time).FirstOrDefault();

            // The first entry's increment is the whole distance reading because oldDistance starts
            // at 0. Example: readings 100.0 then 100.4 give increments 100.0 then 0.4.
            VehicleSeparationData vehicleSeparationData = new VehicleSeparationData(position, (distanceChannel.Value - oldDistance), timeChannel.Value);
            oldDistance = distanceChannel.Value;

            return vehicleSeparationData;
        }

        /// <summary>
        /// Shifts the fixed-length, newest-first history: drop one slot, insert the new entry at
        /// index 0, and return how many leading entries are filled.
        /// </summary>
        private static int UpdateVehicleHistory(List<VehicleSeparationData> vehicleHistory, Sample vehicleData, LocalTangentPlane position, ref double oldDistance)
        {
            // The slot to drop depends on this sample's heading channel, index 1 with one and 63
            // without, which is the last slot only when the list was sized for the same case.
            int historyCount = vehicleData.HasNonStandardHeadingChannel() ? MaximumHistoryCountForTrueHeading : MaximumHistoryCountWhenNoTrueHeading;

            vehicleHistory.RemoveAt(historyCount - 1);
            vehicleHistory.Insert(0, GetVehicleSeparationData(vehicleData, position, ref oldDistance));

            // Because the list starts full of nulls, the index of the first null counts filled
            // entries. Example: after three samples in a 64-slot list it is 3; with no nulls left
            // the full length is returned.
            int currentHistoryCount = vehicleHistory.IndexOf(null);

            if (currentHistoryCount == -1)
            {
                currentHistoryCount = historyCount;
            }

            return currentHistoryCount;
        }

        /// <summary>
        /// Counts how many newest entries are needed for their distance increments to reach
        /// requiredDistance, rounding the running sum to 2 decimals before comparing; null entries
        /// add nothing but still count.
        /// </summary>
        private static int? GetRequiredHistoryCount(List<VehicleSeparationData> vehiclehistory, double requiredDistance)
        {
            int currentCount = 0;
            double currentDistance = 0;
            // Example: increments 0.4, 0.4, 0.4 with 1.0 required give sums 0.4, 0.8 and 1.2,
            // stopping at a count of 3.
            while (Math.Round(currentDistance, 2) < requiredDistance && currentCount < vehiclehistory.Count)
            {
                if (vehiclehistory[currentCount] != null)
                {
                    currentDistance += vehiclehistory[currentCount].DistanceIncrement;
                }

                currentCount++;
            }

            // Reaching the end of the list returns null, both when the distance is never covered
            // and when it is covered only by the last slot.
            if (currentCount == vehiclehistory.Count)
            {
                return null;
            }

            // Raised to at least 2, for example when the newest increment alone covers the
            // distance, so a chord and a time step between two entries remain available.
            if (currentCount < MaximumHistoryCountForTrueHeading)
            {
                currentCount = MaximumHistoryCountForTrueHeading;
            }

            return currentCount;
        }

        /// <summary>
        /// Initialises the specified subject vehicle comments.
        /// </summary>
        /// <param name="subjectVehicleComments">The subject vehicle comments.</param>
        /// <param name="targetVehicleComments">The target vehicle comments.</param>
        private void Initialise(MelmevoDataFile.File.Section subjectVehicleComments,
                                MelmevoDataFile.File.Section targetVehicleComments,
                                bool subjectVehicleHasTrueHeading,
                                bool targetVehicleHasTrueHeading,
                                double? targetVehicleHeadingLock,
                                double smoothingDistance,
                                double minimumSpeedThreshold)
        {
            this.subjectVehicleHasTrueHeading = subjectVehicleHasTrueHeading;
            this.targetVehicleHasTrueHeading = targetVehicleHasTrueHeading;

            this.SubjectVehicleSettings = new VehicleSeparationTestSettings(subjectVehicleComments);
            this.smoothingDistance = smoothingDistance;
            this.minimumSpeedThreshold = minimumSpeedThreshold;

            if (targetVehicleComments != null)
            {
                this.TargetVehicleSettings = new VehicleSeparationTestSettings(targetVehicleComments);
            }

            // A non-null lock replaces every position-derived target heading for the whole run.
            this.targetVehicleHeadingLock = targetVehicleHeadingLock;

            // History lengths are 2 with a true heading and 64 without.
            int subjectVehicleMaximumHistoryCount = subjectVehicleHasTrueHeading ? MaximumHistoryCountForTrueHeading : MaximumHistoryCountWhenNoTrueHeading;
            int targetVehicleMaximumHistoryCount = targetVehicleHasTrueHeading ? MaximumHistoryCountForTrueHeading : MaximumHistoryCountWhenNoTrueHeading;

            this.SubjectVehicleHistory = new List<VehicleSeparationData>(subjectVehicleMaximumHistoryCount);
            this.TargetVehicleHistory = new List<VehicleSeparationData>(targetVehicleMaximumHistoryCount);

            // Pre-filling with nulls keeps each list at full length, so RemoveAt followed by
            // Insert never changes its size and IndexOf(null) counts real entries.
            for (int subjectVehicleCount = 0; subjectVehicleCount < subjectVehicleMaximumHistoryCount; subjectVehicleCount++)
            {
                this.SubjectVehicleHistory.Add(null);
            }

            for (int targetVehicleCount = 0; targetVehicleCount < targetVehicleMaximumHistoryCount; targetVehicleCount++)
            {
                this.TargetVehicleHistory.Add(null);
            }

            // Distance increments are measured from 0, so the first entry of each vehicle carries
            // its full distance reading.
            this.oldSubjectVehicleDistance = 0;
            this.oldTargetVehicleDistance = 0;

            // Output containers are created once and reused by every GetData call.
            this.CurrentSpeed = new VehicleSeparationSpeedData();
            this.CurrentRange = new VehicleSeparationRangeData();
            this.CurrentRangeTarget = new VehicleSeparationRangeData();
            this.PreviousRange = new VehicleSeparationRangeData();
            this.TimeToCross = new VehicleSeparationTimeToCrossData();
            this.PreAdjustmentRange = new VehicleSeparationRangeData();
        }

        #endregion Private Methods
    }
}
