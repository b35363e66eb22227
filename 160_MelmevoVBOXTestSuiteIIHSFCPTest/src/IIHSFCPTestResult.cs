using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.IIHSFCPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.IIHSFCPTest
{
    /// <summary>
    /// Represents an IIHS FCP test run result.
    /// </summary>
    public class IIHSFCPTestResult : TestRunResultBase
    {        
        /// <summary>
        /// The key of the column for the pre-FCP speed.
        /// </summary>
        internal const string PreFCPSpeedColumnKey = "PreFCPSpeed";

        /// <summary>
        /// The key of the column for the impact speed.
        /// </summary>
        internal const string ImpactSpeedColumnKey = "ImpactSpeed";

        /// <summary>
        /// The key of the column for the speed reduction.
        /// </summary>
        internal const string SpeedReductionColumnKey = "SpeedReduction";

        /// <summary>
        /// The key of the column for the AEB TTC time.
        /// </summary>
        internal const string AEBTTCColumnKey = "AEBTTC";

        /// <summary>
        /// The key of the column for the AES TTC time.
        /// </summary>
        internal const string AESTTCColumnKey = "AESTTC";

        /// <summary>
        /// The time window (in seconds) before the pre-FCP event used to compute the average speed.
        /// </summary>
        private const double PreFCPSpeedWindowSeconds = 0.1;

        #region Result properties

        private SpeedKilometresPerHour? preFCPSpeed;

        private SpeedKilometresPerHour? impactSpeed;

        private SpeedKilometresPerHour? speedReduction;

        private TimeAlwaysInSeconds? aebTTC;

        private TimeAlwaysInSeconds? aesTTC;

        /// <summary>
        /// The UTC time of the activation event (AEB or AES) used for computing the pre-FCP speed.
        /// </summary>
        private double? activationUtcTime;

        /// <summary>
        /// The UTC time (including day offset) of the FCW event, captured when the FCW signal is received.
        /// </summary>
        private double? fcwUtcTime;

        /// <summary>
        /// The last yaw-rate threshold crossing line result received during an AES event while lateral deviation confirmation is enabled.
        /// It is confirmed as the AES confirmation line when the lateral deviation confirmation is received.
        /// </summary>
        private IIHSFCPLineResult? lastYawRateCrossingLine;

        /// <summary>
        /// True when the configured yaw-rate channel is not available during a session.
        /// Validation of max yaw rate is skipped when true.
        /// </summary>
        private bool yawRateChannelNotAvailable;

        /// <summary>
        /// The line result of the AEB event, if an AEB event occurred during a run.
        /// </summary>
        private IIHSFCPLineResult? aebLineResult;

        /// <summary>
        /// The AES line that was actually accepted, either directly or after lateral deviation
        /// confirmation. It bounds the validation range and anchors the AES TTC column.
        /// </summary>
        private IIHSFCPLineResult? aesConfirmedLineResult;

        /// <summary>
        /// The line result representing the collision/impact event, captured when the collision point is received.
        /// Used for the Impact Speed column time and as an end bound for the validation metrics.
        /// </summary>
        private IIHSFCPLineResult? impactLineResult;

        /// <summary>
        /// True when phaseless event recalculation has been completed.
        /// Used to suppress validation failures until the recalculation arrives.
        /// </summary>
        private bool phaselessRecalcComplete;

        /// <summary>
        /// The AEB activation UTC time found by the phaseless recalculation.
        /// </summary>
        internal double? PhaselessAebUtcTime { get; private set; }

        /// <summary>
        /// The AES activation UTC time found by the phaseless recalculation.
        /// </summary>
        internal double? PhaselessAesUtcTime { get; private set; }

        /// <summary>
        /// Gets or sets the Time column value.
        /// </summary>
        [LocalizableDescription("Time", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                // Notification is raised only on real changes, so repeated recalculations with the
                // same value do not refresh bound views.
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Distance column value.
        /// </summary>
        [LocalizableDescription("Distance", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(2, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get => distance;
            set
            {
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Start Speed column value.
        /// </summary>
        [LocalizableDescription("StartSpeed", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(3, TestResultColumnContent.StartSpeed)]
        public SpeedKilometresPerHour? StartSpeed
        {
            get => startSpeed;
            set
            {
                if (startSpeed != value)
                {
                    startSpeed = value;
                    OnPropertyChanged(nameof(StartSpeed));
                }
            }
        }

        /// <summary>
        /// Gets or sets the FCW TTC column value.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.FCWTTCCaption), typeof(Properties.Resources))]
        [ResultColumn(4)]
        public TimeAlwaysInSeconds? FCWTTC
        {
            get => fcwTTC;
            set
            {
                if (fcwTTC != value)
                {
                    fcwTTC = value;
                    OnPropertyChanged(nameof(FCWTTC));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Max Speed Deviation column value.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.MaxSpeedDeviationCaption), typeof(Properties.Resources))]
        [ResultColumn(5)]
        public SpeedKilometresPerHour? MaxSpeedDeviation
        {
            get => maxSpeedDeviation;
            set
            {
                if (maxSpeedDeviation != value)
                {
                    maxSpeedDeviation = value;
                    OnPropertyChanged(nameof(MaxSpeedDeviation));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Max Yaw Rate column value.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.MaxYawRateCaption), typeof(Properties.Resources))]
        [ResultColumn(6, "deg/s")]
        public DataWithoutUnit? MaxYawRate
        {
            get => maxYawRate;
            set
            {
                if (maxYawRate != value)
                {
                    maxYawRate = value;
                    OnPropertyChanged(nameof(MaxYawRate));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Max Lateral Deviation column value.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.MaxLateralDeviationCaption), typeof(Properties.Resources))]
        [ResultColumn(7)]
        public DistanceMetres? MaxLateralDeviation
        {
            get => maxLateralDeviation;
            set
            {
                if (maxLateralDeviation != value)
                {
                    maxLateralDeviation = value;
                    OnPropertyChanged(nameof(MaxLateralDeviation));
                }
            }
        }

        private TimeAlwaysInSeconds? time;

        private DistanceMetres? distance;

        private SpeedKilometresPerHour? startSpeed;

        private TimeAlwaysInSeconds? fcwTTC;

        private SpeedKilometresPerHour? maxSpeedDeviation;

        private DataWithoutUnit? maxYawRate;

        private DistanceMetres? maxLateralDeviation;

        #endregion

        /// <summary>
        /// Called when the FCW signal is received.
        /// Captures the FCW TTC value and the UTC time of the signal.
        /// </summary>
        /// <returns>True if the FCW signal was captured; false if already captured (ignored).</returns>
        internal bool ReceivedFCWSignal(IIHSFCPLineResult lineResult)
        {
            // Only the first FCW signal of a run is kept. Later signals leave the TTC and the time
            // untouched.
            if (fcwTTC.HasValue)
            {
                return false; // Already captured
            }

            var ttcValue = Extensions.GetChannelValue(lineResult, "T2Csv-st1");
            if (ttcValue.HasValue)
            {
                FCWTTC = (TimeAlwaysInSeconds)ttcValue.Value;
            }

            // The time is stored even when the TTC channel has no value, so the FCW column can
            // still be anchored.
            fcwUtcTime = Extensions.GetUtcTimeIncludingDay(lineResult);
            return true;
        }

        /// <summary>
        /// Called when the collision point is received.
        /// Captures the impact speed and the impact line result.
        /// </summary>
        /// <returns>True if the collision point was captured; false if already captured (ignored).</returns>
        internal bool ReceivedCollisionPoint(IIHSFCPLineResult lineResult)
        {
            if (impactSpeed.HasValue)
            {
                return false; // Already captured
            }

            // The first collision point wins. Because impactSpeed doubles as the "already
            // captured" flag, a line with no speed allows a later collision point to be captured.
            impactSpeed = lineResult.TestConditionLineResult.SpeedKmh;
            impactLineResult = lineResult;
            return true;
        }

        /// <summary>
        /// Called when an AES event is received.
        /// Without lateral deviation confirmation, captures the AES TTC and the activation time;
        /// otherwise the line is kept until the lateral deviation confirmation is received.
        /// </summary>
        /// <param name="lineResult">The line result for the AES event.</param>
        /// <param name="lateralDeviationConfirmationEnabled">Whether the AES event must be confirmed by lateral deviation.</param>
        /// <returns>True if the AES event was captured; false if already captured or deferred.</returns>
        internal bool ReceivedAESEvent(IIHSFCPLineResult lineResult, bool lateralDeviationConfirmationEnabled)
        {
            if (aesTTC.HasValue)
            {
                return false; // Already captured
            }

            if (!lateralDeviationConfirmationEnabled)
            {
                SetAESTTC(lineResult);
                aesConfirmedLineResult = lineResult;
                return true;
            }

            // Each unconfirmed crossing overwrites the previous one, so confirmation always uses
            // the most recent crossing.
            lastYawRateCrossingLine = lineResult;

            return false;
        }

        /// <summary>
        /// Called when the lateral deviation confirmation of an AES event is received.
        /// If a yaw-rate crossing line was recorded, it is confirmed as the AES confirmation line.
        /// </summary>
        /// <param name="lineResult">The line result of the confirmation.</param>
        /// <returns>If an AES event was confirmed, its confirmation line result. Otherwise, returns null.</returns>
        internal IIHSFCPLineResult? ReceivedAESLateralDeviationConfirmation(IIHSFCPLineResult lineResult)
        {
            // A confirmation with no pending crossing, or after AES is already set, is ignored.
            if (aesTTC.HasValue || lastYawRateCrossingLine == null)
            {
                return null;
            }

            var aesLineResult = lastYawRateCrossingLine;
            SetAESTTC(aesLineResult);
            aesConfirmedLineResult = aesLineResult;
            return aesLineResult;
        }

        /// <summary>
        /// Sets the AES TTC channel value, and sets the activation UTC time if not already set.
        /// </summary>
        private void SetAESTTC(IIHSFCPLineResult lineResult)
        {
            var ttcValue = Extensions.GetChannelValue(lineResult, "T2Csv-st1");
            if (ttcValue.HasValue)
            {
                aesTTC = (TimeAlwaysInSeconds)ttcValue.Value;
            }

            // Whichever of AES or AEB arrives first fixes the activation time. Later events do not
            // move it.
            activationUtcTime ??= Extensions.GetUtcTimeIncludingDay(lineResult);
        }

        /// <summary>
        /// Called when an AEB event is received.
        /// Captures the AEB TTC, stores the line result, and captures the activation UTC time.
        /// </summary>
        /// <param name="lineResult">The line result for the AEB event.</param>
        /// <returns>True if the AEB event was captured; false if already captured (ignored).</returns>
        internal bool ReceivedAEBEvent(IIHSFCPLineResult lineResult)
        {
            if (aebTTC.HasValue)
            {
                return false; // Already captured
            }

            var ttcValue = Extensions.GetChannelValue(lineResult, "T2Csv-st1");
            if (ttcValue.HasValue)
            {
                aebTTC = (TimeAlwaysInSeconds)ttcValue.Value;
            }

            aebLineResult = lineResult;
            // AEB does not override an activation time already set by AES.
            activationUtcTime ??= Extensions.GetUtcTimeIncludingDay(lineResult);
            return true;
        }

        /// <summary>
        /// Retrieves the TTC channel value at a specific UTC timestamp from the session data.
        /// </summary>
        private TimeAlwaysInSeconds? GetTTCAtUtcTime(double utcTime)
        {
            var record = Session.GetRecordAt(utcTime);
            var ttcValue = record?.GetChannelValue("T2Csv-st1", Plugin);
            if (!ttcValue.HasValue)
            {
                return null;
            }

            return (TimeAlwaysInSeconds)ttcValue.Value;
        }

        /// <summary>
        /// Computes the average speed in the window [activationUtc - windowSeconds, activationUtc].
        /// Queries raw records for the Speed channel and averages valid (non-null) values.
        /// </summary>
        /// <param name="activationUtc">The UTC time of the activation event.</param>
        /// <param name="windowSeconds">The window duration in seconds before the activation.</param>
        /// <returns>The average speed in km/h, or null if no valid speed values are available.</returns>
        private SpeedKilometresPerHour? ComputeAverageSpeedBeforeActivation(double activationUtc, double windowSeconds)
        {
            var windowStart = activationUtc - windowSeconds;
            // Only the Speed channel is requested from the session for the averaging window.
            var speedChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);

            var records = Session.GetRecordsInRange(
                windowStart,
                activationUtc,
                new List<MelmevoChannel> { speedChannel })?.ToList();

            // No records in the window means no average, and the pre-FCP speed stays null.
            if (records == null || records.Count == 0)
            {
                return null;
            }

            double sum = 0;
            int count = 0;
            foreach (var record in records)
            {
                var speedValue = record.GetChannelValue(VBoxChannel.Speed);
                if (speedValue.HasValue)
                {
                    sum += speedValue.Value;
                    count++;
                }
            }

            if (count == 0)
            {
                return null;
            }

            // For example, samples of 50.2, 50.4 and 50.6 km/h average to 50.4 km/h. Null samples
            // are excluded from both the sum and the count.
            return (SpeedKilometresPerHour)(sum / count);
        }

        /// <summary>
        /// Recalculates the results from buffered phaseless data.
        /// For non-AEB test modes, only the validation metrics are computed, up to the earliest event line.
        /// For the AEB test mode, computes the AEB activation (first downward crossing of -0.5 g) and
        /// the AES activation (first crossing of the yaw-rate threshold), the TTC values at those times,
        /// the Pre FCP Speed, the Speed Reduction, the validation metrics and the category.
        /// </summary>
        internal void RecalculateWithPhaselessData(
            List<double> phaselessAccelValues, List<double> accelUtcTimes,
            List<double> phaselessYawRateValues, List<double> yawRateUtcTimes,
            List<double> speedValues, List<double> speedUtcTimes,
            List<double> latDevValues, List<double> latDevUtcTimes,
            IIHSFCPSettings setting)
        {
            double testStartUtc = StartTime;
            double testEndUtc = EndTime;

            // Outside AEB mode only the validation metrics are recomputed. TTC values, speeds and
            // category keep the values set when the result was received.
            if (setting.TestMode != "AEB")
            {
                // The validation metrics are computed up to the earliest event line,
                // or up to the end of the test when there is none.
                var approachPhaseEndUtc = GetApproachPhaseEndUtc();
                // With no event lines, the whole run up to its end is validated.
                var approachValidationEndUtc = approachPhaseEndUtc ?? testEndUtc;

                ComputeValidationMetricsFromBuffers(
                    testStartUtc, approachValidationEndUtc,
                    phaselessYawRateValues, yawRateUtcTimes,
                    speedValues, speedUtcTimes,
                    latDevValues, latDevUtcTimes);
                // This flag must be set before ValidateResult, otherwise OnValidateResult skips
                // the speed, yaw and lateral checks.
                phaselessRecalcComplete = true;
                ValidateResult();
                return;
            }

            // 1. AEB activation: scan forward from testStartUtc, find first downward crossing of -0.5g
            double accelThreshold = AccelerationConstants.ConvertToDefaultAccelerationUnit(-0.5, AccelerationUnit.g);
            double? recalcAebUtc = null;
            if (phaselessAccelValues.Count > 0)
            {
                int aebStartIdx = FindIndexAtOrAfter(accelUtcTimes, testStartUtc);
                int aebEndIdx = FindIndexAtOrBefore(accelUtcTimes, testEndUtc);
                recalcAebUtc = FindFirstDownwardCrossingTime(phaselessAccelValues, accelUtcTimes, aebStartIdx, aebEndIdx, accelThreshold);
            }

            // 2. AES activation: first crossing of the yaw-rate threshold.
            double? recalcAesUtc = null;
            if (!yawRateChannelNotAvailable && phaselessYawRateValues.Count > 0)
            {
                int aesStartIdx = FindIndexAtOrAfter(yawRateUtcTimes, testStartUtc);
                int aesEndIdx = FindIndexAtOrBefore(yawRateUtcTimes, testEndUtc);
                recalcAesUtc = FindFirstAbsoluteCrossingTime(phaselessYawRateValues, yawRateUtcTimes, aesStartIdx, aesEndIdx, setting.YawRateThreshold);

                // With lateral deviation confirmation enabled, the crossing only counts
                // when the AES event was confirmed.
                if (setting.EnableLateralDeviationConfirmation && recalcAesUtc.HasValue && aesConfirmedLineResult == null)
                {
                    // An unconfirmed yaw-rate crossing is dropped, so AES TTC and the activation
                    // time stay empty for deferred events.
                    recalcAesUtc = null; // No confirmation line — deferred event
                }
            }

            // 3. Store the recalculated event times and the TTC values at those times
            PhaselessAebUtcTime = recalcAebUtc;
            PhaselessAesUtcTime = recalcAesUtc;
            // These replace any TTC values captured from live lines. When no crossing is found,
            // the live value is cleared to null.
            aebTTC = recalcAebUtc.HasValue ? GetTTCAtUtcTime(recalcAebUtc.Value) : null;
            aesTTC = recalcAesUtc.HasValue ? GetTTCAtUtcTime(recalcAesUtc.Value) : null;

            // 4. Build updated activation time from recalculated AEB/AES times
            if (recalcAebUtc.HasValue && recalcAesUtc.HasValue)
            {
                // Pre-FCP speed is anchored to whichever intervention came first.
                activationUtcTime = Math.Min(recalcAebUtc.Value, recalcAesUtc.Value);
            }
            else
            {
                activationUtcTime = recalcAebUtc ?? recalcAesUtc;
            }

            // 5. Compute Pre FCP Speed and Speed Reduction from recalculated times
            if (activationUtcTime.HasValue)
            {
                if (setting.UseStartSpeedAsPreFCPSpeed)
                {
                    preFCPSpeed = StartSpeed;
                }
                else
                {
                    preFCPSpeed = ComputeAverageSpeedFromBuffer(activationUtcTime.Value, PreFCPSpeedWindowSeconds, speedValues, speedUtcTimes);
                }
            }
            else
            {
                // With no AEB or AES activation, the pre-FCP speed equals the impact speed, so the
                // speed reduction becomes 0 when an impact was recorded.
                preFCPSpeed = impactSpeed;
            }

            // For example, a pre-FCP speed of 50 km/h and an impact speed of 20 km/h give 30 km/h.
            // With no impact the subtraction uses 0, so the reduction equals the full pre-FCP
            // speed. With no pre-FCP speed the reduction is 0.
            speedReduction = preFCPSpeed.HasValue
                ? (SpeedKilometresPerHour)(preFCPSpeed.Value - (impactSpeed ?? 0.0))
                : (SpeedKilometresPerHour)0;

            // 6. Compute validation metrics (Max Speed Dev, Max Yaw Rate, Max Lat Dev) from phaseless buffers
            //    The validation end bound is the earliest of the AEB, AES and impact event UTC times (or run end if there is none).
            double? impactUtcTime = impactLineResult != null
                ? Extensions.GetUtcTimeIncludingDay(impactLineResult)
                : null;
            double? validationEndUtc = null;
            // The validation window must stop at the first intervention or impact, so that braking
            // or steering is not counted as approach deviation.
            foreach (var candidateUtc in new[] { recalcAebUtc, recalcAesUtc, impactUtcTime })
            {
                if (candidateUtc.HasValue && (!validationEndUtc.HasValue || candidateUtc.Value < validationEndUtc.Value))
                {
                    validationEndUtc = candidateUtc.Value;
                }
            }

            ComputeValidationMetricsFromBuffers(
                testStartUtc, validationEndUtc ?? testEndUtc,
                phaselessYawRateValues, yawRateUtcTimes,
                speedValues, speedUtcTimes,
                latDevValues, latDevUtcTimes);

            // 7. Categorise
            var categorisationSpeed = setting.TestMode == "AEB" ? preFCPSpeed : StartSpeed;
            CategoriseBySpeed(categorisationSpeed);
            // The parent's selected category is kept in step with the recalculated category.
            parent.SelectedCategory = Category;

            phaselessRecalcComplete = true;
            ValidateResult();
        }

        /// <summary>
        /// Returns the earliest event UTC time.
        /// This is the earliest of the AEB, AES confirmation and impact lines.
        /// </summary>
        private double? GetApproachPhaseEndUtc()
        {
            double? earliest = null;
            foreach (var line in new IIHSFCPLineResult?[] { aebLineResult, aesConfirmedLineResult, impactLineResult })
            {
                if (line != null)
                {
                    var utc = Extensions.GetUtcTimeIncludingDay(line);
                    if (!earliest.HasValue || utc < earliest.Value)
                    {
                        earliest = utc;
                    }
                }
            }

            return earliest;
        }

        /// <summary>
        /// Categorises the result based on the given speed (± 1 km/h tolerance).
        /// </summary>
        private void CategoriseBySpeed(double? categorisationSpeed)
        {
            if (categorisationSpeed.HasValue)
            {
                // Each bucket covers ±1 km/h inclusive. For example, 49.0 to 51.0 maps to "50",
                // while 51.5 or 55 is "Uncategorised". The buckets do not overlap, so the order of
                // the checks does not change the result.
                if (Math.Abs(categorisationSpeed.Value - 50) <= 1)
                {
                    Category = "50";
                }
                else if (Math.Abs(categorisationSpeed.Value - 60) <= 1)
                {
                    Category = "60";
                }
                else if (Math.Abs(categorisationSpeed.Value - 70) <= 1)
                {
                    Category = "70";
                }
                else
                {
                    Category = "Uncategorised";
                }
            }
            else
            {
                Category = "Uncategorised";
            }
        }

        /// <summary>
        /// Scans the source arrays and finds the first index at which values[i-1] &gt; threshold &amp;&amp; values[i] &lt;= threshold (downward crossing),
        /// then computes the interpolated UTC time at the exact threshold.
        /// Searches indices in [startIdx, endIdx].
        /// </summary>
        private static double? FindFirstDownwardCrossingTime(
            List<double> values, List<double> utcTimes,
            int startIdx, int endIdx, double threshold)
        {
            // Starting at index 1 or later keeps values[i - 1] in range. When startIdx is above 0,
            // the pair at startIdx compares against the sample just before the range, so a
            // crossing that straddles the range start is still found.
            int safeStart = Math.Max(startIdx, 1); // Need at least one predecessor
            for (int i = safeStart; i <= endIdx && i < values.Count; i++)
            {
                if (values[i - 1] > threshold && values[i] <= threshold)
                {
                    // Linear interpolation between the crossing pair
                    double range = values[i] - values[i - 1];
                    // The strict/inclusive test means the pair always differs, but a near-zero
                    // step would make the fraction unstable, so the later sample time is used
                    // instead.
                    if (Math.Abs(range) < 1e-15)
                    {
                        return utcTimes[i];
                    }

                    // For example, values -0.4 at t = 10.00 and -0.6 at t = 10.10 with a threshold
                    // of -0.5 give a fraction of 0.5 and a crossing time of 10.05.
                    double fraction = (threshold - values[i - 1]) / range;
                    return utcTimes[i - 1] + fraction * (utcTimes[i] - utcTimes[i - 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the source arrays and finds the first index at which values[i-1] &lt; threshold &amp;&amp; values[i] &gt;= threshold (upward crossing),
        /// then computes the interpolated UTC time at the exact threshold.
        /// Searches indices in [startIdx, endIdx].
        /// </summary>
        private static double? FindFirstUpwardCrossingTime(
            List<double> values, List<double> utcTimes,
            int startIdx, int endIdx, double threshold)
        {
            int safeStart = Math.Max(startIdx, 1); // Need at least one predecessor
            for (int i = safeStart; i <= endIdx && i < values.Count; i++)
            {
                if (values[i - 1] < threshold && values[i] >= threshold)
                {
                    // Linear interpolation between the crossing pair
                    double range = values[i] - values[i - 1];
                    if (Math.Abs(range) < 1e-15)
                    {
                        return utcTimes[i];
                    }

                    // For example, 4.0 at t = 2.0 and 8.0 at t = 2.2 with a threshold of 6.0 give
                    // a fraction of 0.5 and a time of 2.1.
                    double fraction = (threshold - values[i - 1]) / range;
                    return utcTimes[i - 1] + fraction * (utcTimes[i] - utcTimes[i - 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first time in the range where |value| ≥ absThreshold.
        /// If the first sample of the range already reaches the threshold, its time is returned;
        /// otherwise returns the earlier of the first upward crossing of +absThreshold
        /// and the first downward crossing of -absThreshold.
        /// </summary>
        private static double? FindFirstAbsoluteCrossingTime(
            List<double> values, List<double> utcTimes,
            int startIdx, int endIdx, double absThreshold)
        {
            // If the first sample already exceeds the threshold, return it immediately.
            if (startIdx <= endIdx && startIdx < values.Count && Math.Abs(values[startIdx]) >= absThreshold)
            {
                // A range that starts already beyond the threshold has no below-to-above pair at
                // its start, so the crossing scans alone would miss it or report a later crossing.
                return utcTimes[startIdx];
            }

            var upward = FindFirstUpwardCrossingTime(values, utcTimes, startIdx, endIdx, absThreshold);
            var downward = FindFirstDownwardCrossingTime(values, utcTimes, startIdx, endIdx, -absThreshold);

            if (upward.HasValue && downward.HasValue)
            {
                // Yaw rate can cross in either direction, so the earlier of the positive and
                // negative crossings is the activation.
                return Math.Min(upward.Value, downward.Value);
            }

            return upward ?? downward;
        }

        /// <summary>
        /// Computes validation metrics (Max Speed Deviation, Max Yaw Rate, Max Lateral Deviation)
        /// for the range [testStartUtc, validationEndUtc] by scanning buffered phaseless arrays.
        /// </summary>
        private void ComputeValidationMetricsFromBuffers(
            double testStartUtc, double validationEndUtc,
            List<double> phaselessYawRateValues, List<double> yawRateUtcTimes,
            List<double> speedValues, List<double> speedUtcTimes,
            List<double> latDevValues, List<double> latDevUtcTimes)
        {
            // Max Speed Deviation: max |speed - startSpeed| over scan range
            if (speedValues.Count > 0 && StartSpeed.HasValue)
            {
                int startIdx = FindIndexAtOrAfter(speedUtcTimes, testStartUtc);
                int endIdx = FindIndexAtOrBefore(speedUtcTimes, validationEndUtc);
                if (startIdx <= endIdx)
                {
                    var minVal = double.MaxValue;
                    var maxVal = double.MinValue;
                    for (int i = startIdx; i <= endIdx && i < speedValues.Count; i++)
                    {
                        if (speedValues[i] < minVal)
                        {
                            minVal = speedValues[i];
                        }

                        if (speedValues[i] > maxVal)
                        {
                            maxVal = speedValues[i];
                        }
                    }

                    // minVal is still MaxValue only when the loop read no sample, which leaves the
                    // previous MaxSpeedDeviation unchanged.
                    if (minVal != double.MaxValue)
                    {
                        var maxSpeedDeviation = Math.Abs(maxVal - StartSpeed.Value);
                        var minSpeedDeviation = Math.Abs(minVal - StartSpeed.Value);
                        // The deviation is the larger distance of either extreme from the start
                        // speed. For example, a start speed of 60 with a range of 59.2 to 60.5
                        // gives 0.8.
                        MaxSpeedDeviation = (SpeedKilometresPerHour)Math.Max(maxSpeedDeviation, minSpeedDeviation);
                    }
                }
            }

            // Max Yaw Rate: max |value| over scan range
            if (!yawRateChannelNotAvailable && phaselessYawRateValues.Count > 0)
            {
                int startIdx = FindIndexAtOrAfter(yawRateUtcTimes, testStartUtc);
                int endIdx = FindIndexAtOrBefore(yawRateUtcTimes, validationEndUtc);
                // Starting at 0 means an empty index range reports a yaw rate of 0 rather than
                // leaving the value unset.
                double maxAbs = 0;
                for (int i = startIdx; i <= endIdx && i < phaselessYawRateValues.Count; i++)
                {
                    double absVal = Math.Abs(phaselessYawRateValues[i]);
                    if (absVal > maxAbs)
                    {
                        maxAbs = absVal;
                    }
                }

                MaxYawRate = (DataWithoutUnit)maxAbs;
            }

            // Max Lateral Deviation: max/min over scan range
            if (latDevValues.Count > 0)
            {
                int startIdx = FindIndexAtOrAfter(latDevUtcTimes, testStartUtc);
                int endIdx = FindIndexAtOrBefore(latDevUtcTimes, validationEndUtc);
                if (startIdx <= endIdx)
                {
                    var minLD = double.MaxValue;
                    var maxLD = double.MinValue;
                    for (int i = startIdx; i <= endIdx && i < latDevValues.Count; i++)
                    {
                        if (latDevValues[i] < minLD)
                        {
                            minLD = latDevValues[i];
                        }

                        if (latDevValues[i] > maxLD)
                        {
                            maxLD = latDevValues[i];
                        }
                    }

                    if (minLD != double.MaxValue)
                    {
                        // Lateral deviation is signed, so the larger magnitude of the two extremes
                        // is taken. For example, a range of -0.15 to 0.1 gives 0.15.
                        MaxLateralDeviation = (DistanceMetres)Math.Max(Math.Abs(maxLD), Math.Abs(minLD));
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first index in a sorted list whose UTC time is &gt;= targetUtc.
        /// </summary>
        private static int FindIndexAtOrAfter(List<double> sortedUtcTimes, double targetUtc)
        {
            int index = sortedUtcTimes.BinarySearch(targetUtc);
            if (index >= 0)
            {
                return index;
            }

            // When the target falls between samples, the complement gives the index of the next
            // later sample. When the target is after every sample, the result is clamped to the
            // last index, so a range can still include the final sample. Callers check that the
            // list is not empty first, because an empty list would give -1 here.
            index = ~index; // Bitwise complement of insertion point gives the next larger index
            return Math.Min(index, sortedUtcTimes.Count - 1);
        }

        /// <summary>
        /// Finds the last index in a sorted list whose UTC time is &lt;= targetUtc.
        /// </summary>
        private static int FindIndexAtOrBefore(List<double> sortedUtcTimes, double targetUtc)
        {
            int index = sortedUtcTimes.BinarySearch(targetUtc);
            if (index >= 0)
            {
                return index;
            }

            index = ~index; // Bitwise complement of insertion point
            // The sample just before the insertion point is the last one at or before the target.
            // A target earlier than every sample clamps to index 0, so the start and end indices
            // can cross and callers must check startIdx <= endIdx.
            return Math.Max(index - 1, 0);
        }

        /// <summary>
        /// Computes the average speed from buffered speed values in [activationUtc - windowSeconds, activationUtc].
        /// </summary>
        private static SpeedKilometresPerHour? ComputeAverageSpeedFromBuffer(
            double activationUtc, double windowSeconds,
            List<double> speedValues, List<double> speedUtcTimes)
        {
            if (speedValues.Count == 0)
            {
                return null;
            }

            double windowStart = activationUtc - windowSeconds;
            int startIdx = FindIndexAtOrAfter(speedUtcTimes, windowStart);
            int endIdx = FindIndexAtOrBefore(speedUtcTimes, activationUtc);

            // The crossed indices mean no sample lies inside the window.
            if (startIdx > endIdx)
            {
                return null;
            }

            double sum = 0;
            int count = 0;
            // Unlike the session-based average, buffered values have no null entries, so every
            // sample in the window counts.
            for (int i = startIdx; i <= endIdx && i < speedValues.Count; i++)
            {
                sum += speedValues[i];
                count++;
            }

            if (count <= 0)
            {
                return null;
            }

            return (SpeedKilometresPerHour)(sum / count);
        }

        /// <summary>
        /// Overrides the base method to call the base first, then computes the result values
        /// for in-memory sessions and categorises the result.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);

            // The settings are read here so the yaw-rate availability is known before any metric
            // is computed.
            var setting = (IIHSFCPSettings)parent.Parent.MySetting;
            yawRateChannelNotAvailable = setting.YawRateChannel == null
                || string.IsNullOrEmpty(setting.YawRateChannel.Name);

            // Only in-memory sessions compute values from captured lines here. Other sessions rely
            // on the phaseless recalculation.
            if (Session is InMemorySessionBase)
            {
                ComputeCausalResultValues(setting);
            }

            // Apply categorisation: live session uses startSpeed or preFcpSpeed; other sessions use startSpeed.
            if (Session is OnlineSession)
            {
                // In AEB mode a live session is categorised by pre-FCP speed, which may be null
                // here and then gives "Uncategorised".
                var categorisationSpeed = setting.TestMode == "AEB" ? preFCPSpeed : StartSpeed;
                CategoriseBySpeed(categorisationSpeed);
            }
            else
            {
                CategoriseBySpeed(StartSpeed);
            }

            parent.SelectedCategory = Category;
        }

        /// <summary>
        /// Computes Pre FCP Speed, Speed Reduction, Max Speed Deviation, Max Yaw Rate and Max Lateral Deviation
        /// from the captured event line results.
        /// </summary>
        private void ComputeCausalResultValues(IIHSFCPSettings setting)
        {
            // Pre FCP Speed
            if (activationUtcTime.HasValue)
            {
                if (setting.UseStartSpeedAsPreFCPSpeed)
                {
                    preFCPSpeed = StartSpeed;
                }
                else
                {
                    preFCPSpeed = ComputeAverageSpeedBeforeActivation(activationUtcTime.Value, PreFCPSpeedWindowSeconds);
                }
            }
            else
            {
                preFCPSpeed = impactSpeed;
            }

            // Speed Reduction
            speedReduction = preFCPSpeed.HasValue
                ? (SpeedKilometresPerHour)(preFCPSpeed.Value - (impactSpeed ?? 0.0))
                : (SpeedKilometresPerHour)0;

            // Max Speed Deviation, Max Yaw Rate, Max Lateral Deviation
            // Use the earliest of the AEB, AES and impact event lines.
            IIHSFCPLineResult? eventLine = null;
            foreach (var l in new IIHSFCPLineResult?[] { aebLineResult, aesConfirmedLineResult, impactLineResult })
            {
                if (l == null)
                {
                    continue;
                }

                // The earliest line by test time bounds the statistics, matching the validation
                // end bound used for buffered data.
                if (eventLine == null || l.TestConditionLineResult.TestTime < eventLine.TestConditionLineResult.TestTime)
                {
                    eventLine = l;
                }
            }

            // When an event line exists, statistics are taken from it; otherwise from this result.
            var speedRange = eventLine != null
                ? eventLine.GetMinMaxValueFromStartOfTest(VBoxChannel.Speed)
                : this.GetMinMaxValueFromStartOfTest(VBoxChannel.Speed);

            if (speedRange.HasValue && StartSpeed.HasValue)
            {
                var minSpeedDeviation = Math.Abs(speedRange.Value.Item1 - StartSpeed.Value);
                var maxSpeedDeviation = Math.Abs(speedRange.Value.Item2 - StartSpeed.Value);
                MaxSpeedDeviation = (SpeedKilometresPerHour)Math.Max(minSpeedDeviation, maxSpeedDeviation);
            }

            if (!yawRateChannelNotAvailable)
            {
                var yawRateRange = eventLine != null
                    ? eventLine.GetMinMaxValueFromStartOfTest("IIHS_FilteredYawRate")
                    : this.GetMinMaxValueFromStartOfTest("IIHS_FilteredYawRate");
                if (yawRateRange.HasValue)
                {
                    // The larger magnitude is kept whatever its sign, so a turn in either
                    // direction is measured.
                    if (Math.Abs(yawRateRange.Value.Item1) > Math.Abs(yawRateRange.Value.Item2))
                    {
                        MaxYawRate = (DataWithoutUnit)Math.Abs(yawRateRange.Value.Item1);
                    }
                    else
                    {
                        MaxYawRate = (DataWithoutUnit)Math.Abs(yawRateRange.Value.Item2);
                    }
                }
            }

            var latDevRange = eventLine != null
                ? eventLine.GetMinMaxValueFromStartOfTest("LatRtg-st1")
                : this.GetMinMaxValueFromStartOfTest("LatRtg-st1");
            if (latDevRange.HasValue)
            {
                if (Math.Abs(latDevRange.Value.Item1) > Math.Abs(latDevRange.Value.Item2))
                {
                    MaxLateralDeviation = (DistanceMetres)Math.Abs(latDevRange.Value.Item1);
                }
                else
                {
                    MaxLateralDeviation = (DistanceMetres)Math.Abs(latDevRange.Value.Item2);
                }
            }
        }

        /// <summary>
        /// Overrides the base method to validate IIHS FCP-specific columns.
        /// Validates Max Speed Deviation ≤ 1 km/h, Max Yaw Rate ≤ threshold,
        /// Max Lateral Deviation ≤ 0.2m, and Time since last run ≥ MinTimeBetweenRuns.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            var setting = (IIHSFCPSettings)parent.Parent.MySetting;

            // Until the recalculation has run, live-computed metrics are not judged, so they
            // cannot cause premature failures.
            if (Session is InMemorySessionBase || phaselessRecalcComplete)
            {
                // Max Speed Deviation: pass if max absolute speed deviation ≤ 1 km/h
                if (MaxSpeedDeviation.HasValue && MaxSpeedDeviation.Value > 1.0)
                {
                    AddFailedColumn(nameof(MaxSpeedDeviation));
                }

                // Max Yaw Rate: pass if absolute max ≤ threshold
                if (MaxYawRate.HasValue && MaxYawRate.Value > setting.YawRateThreshold)
                {
                    AddFailedColumn(nameof(MaxYawRate));
                }

                // Max Lateral Deviation: pass if ≤ 0.2m
                if (MaxLateralDeviation.HasValue && MaxLateralDeviation.Value > 0.2)
                {
                    AddFailedColumn(nameof(MaxLateralDeviation));
                }
            }

            // Time since last run: must be >= MinTimeBetweenRuns
            // TimeSinceLastRun == 0 means it couldn't be calculated, so skip.
            if (TimeSinceLastRun != 0 && TimeSinceLastRun < setting.MinTimeBetweenRuns)
            {
                AddFailedDynamicColumn(nameof(TimeSinceLastRun));
            }
        }

        /// <summary>
        /// Gets the value of a late-binding property by name.
        /// Handles IIHS FCP custom keys, falling back to base for common properties.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch (property_name)
            {
                case PreFCPSpeedColumnKey:
                    return preFCPSpeed;
                case ImpactSpeedColumnKey:
                    return impactSpeed;
                case SpeedReductionColumnKey:
                    return speedReduction;
                case AEBTTCColumnKey:
                    return aebTTC;
                case AESTTCColumnKey:
                    return aesTTC;
                default:
                    return base.GetLateBindingPropertyValue(property_name);
            }
        }

        /// <summary>
        /// Gets the UTC time for a result column. Each column type is anchored to its own event/line result.
        /// </summary>
        public override double? GetUtcTimeForResultColumn(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(FCWTTC):
                    return fcwUtcTime;
                case PreFCPSpeedColumnKey:
                case SpeedReductionColumnKey:
                    // Both columns are derived at the activation instant, so they share its time.
                    return activationUtcTime;
                case ImpactSpeedColumnKey:
                    return impactLineResult != null ? Extensions.GetUtcTimeIncludingDay(impactLineResult) : null;
                case AEBTTCColumnKey:
                    // The recalculated time takes priority over the live AEB line time, so the
                    // column points to the interpolated crossing.
                    return PhaselessAebUtcTime ?? (aebLineResult != null ? Extensions.GetUtcTimeIncludingDay(aebLineResult) : null);
                case AESTTCColumnKey:
                    // The same priority applies to AES, falling back to the confirmed line.
                    return PhaselessAesUtcTime ?? (aesConfirmedLineResult != null ? Extensions.GetUtcTimeIncludingDay(aesConfirmedLineResult) : null);
                default:
                    return base.GetUtcTimeForResultColumn(propertyName);
            }
        }
    }
}
