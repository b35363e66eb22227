using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    public partial class TestSetup
    {
        private readonly Dictionary<Condition, double> conditionTrueSince = new Dictionary<Condition, double>();
        private readonly HashSet<Condition> conditionsRaised = new HashSet<Condition>();
        private ValidationResult? primedValidationFailure;

        /// <summary>The start condition was met when the last run started, ended or was reset, and has not been seen unmet since.</summary>
        private bool startStillMet;
        private string gnssSpeedChannelName, gnssHeadingChannelName;

        /// <summary>Met while a run is in progress: the run is dropped without a result and the setup waits for its start again.</summary>
        public Condition SoftResetCondition { get; set; }

        /// <summary>Met on the sample where a run starts: the run fails its validation.</summary>
        public Condition TestStartValidationCondition { get; set; }

        /// <summary>Met on the sample where a run ends: the run fails its validation.</summary>
        public Condition TestEndValidationCondition { get; set; }

        /// <summary>Met while the setup is primed (pre-start met) and no run is in progress: the next run fails its validation.</summary>
        public Condition TestPrimedNotRunningValidationCondition { get; set; }

        /// <summary>The speed that the setup measures distance with is read from this channel of the file instead of the satellite speed.</summary>
        public void SetGnssSpeedChannelOverride(VbbFile vbbFile, VbbFile.ChannelDefinition channel)
        {
            gnssSpeedChannelName = channel?.Name;
        }

        /// <summary>The heading that the centre line follows is read from this channel of the file instead of the satellite heading.</summary>
        public void SetGnssHeadingChannelOverride(VbbFile vbbFile, VbbFile.ChannelDefinition channel)
        {
            gnssHeadingChannelName = channel?.Name;
        }

        /// <summary>
        /// The time at which a brake trigger seen in a sample took place: the satellite data of a
        /// sample is late by the unit's latency, so the trigger is put back by that latency, but
        /// not before the previous sample (where it had not been seen yet).
        /// </summary>
        public static double GetAdjustedBrakeTriggerTime(VBoxType vboxType, double gpsLatency, double brakeValue, double utcTime, double lastUtcTime)
        {
            double adjusted = utcTime - Math.Max(0d, gpsLatency);
            return lastUtcTime > 0 && adjusted < lastUtcTime ? lastUtcTime : adjusted;
        }

        /// <summary>Adds a validation failure to the run in progress when the condition is met.</summary>
        private void CheckValidation(Condition condition, Step step)
        {
            if (condition == null || !Running || !Evaluate(condition, step))
            {
                return;
            }
            LineResult failure = MakeLine(step, EventTimeOf(condition, step), condition.Description);
            validationErrors.Add(new ValidationResult(failure.UtcTimeIncludingDayCount, failure.DistanceTravelled, failure.SpeedKmh, condition.Description));
            Status |= TestStatus.ValidationFailed;
        }

        /// <summary>Drops the run in progress (no result) and waits for the start condition again.</summary>
        private void SoftReset()
        {
            lineResults.Clear();
            validationErrors.Clear();
            startDistance = endDistance = double.NaN;
            lastLine = null;
            Status = TestStatus.None;
            startStillMet = true;
        }

        /// <summary>
        /// A condition with a delay before it is raised counts as met once it has been met for that
        /// long without a break (and once only, until it is no longer met).
        /// </summary>
        private bool HeldForDelay(Condition condition, Step step, bool met)
        {
            double delay = (double)condition.DelayBeforeRaisingCondition;
            if (double.IsNaN(delay) || delay <= 0)
            {
                return met;
            }
            double now = step.Time + (step.Day * SecondsInADay);
            if (!met)
            {
                conditionTrueSince.Remove(condition);
                conditionsRaised.Remove(condition);
                return false;
            }
            if (!conditionTrueSince.TryGetValue(condition, out double since))
            {
                conditionTrueSince[condition] = now;
                return false;
            }
            // Raised once when the delay has passed, not again until it has been false.
            if (now - since >= delay && conditionsRaised.Add(condition))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The time (seconds of the step's day) at which a condition was raised: for a condition
        /// held for a delay, the time it became true plus the delay, else its own event time;
        /// either within the step evaluated (a condition met before it keeps its first time).
        /// </summary>
        private double EventTimeOf(Condition condition, Step step)
        {
            double delay = (double)condition.DelayBeforeRaisingCondition;
            double eventTime = !double.IsNaN(delay) && delay > 0 && conditionTrueSince.TryGetValue(condition, out double since)
                ? since + delay - (step.Day * SecondsInADay)
                : step.Vbb == null ? (double)condition.EventTime : ((double)condition.EventTime / 10000d) - (step.Day * SecondsInADay);
            return step.OldTime <= step.Time ? Math.Max(step.OldTime, Math.Min(step.Time, eventTime)) : eventTime;
        }

        private double? GetHeading(Sample sample)
        {
            return gnssHeadingChannelName == null ? (double?)sample.GetHeading() : GetNamedValue(sample, gnssHeadingChannelName);
        }

        /// <summary>The value of a channel of the sample found by its name (standard or CAN channels).</summary>
        private static double? GetNamedValue(Sample sample, string name)
        {
            var channel = sample.StandardChannels?.Channels.Find(c => c.Name == name) ?? sample.CanChannels?.Channels.Find(c => c.Name == name);
            return channel?.Value;
        }
    }

    public abstract partial class Condition
    {
        /// <summary>How long the condition must be met before it is raised (none by default).</summary>
        public TimeSeconds DelayBeforeRaisingCondition { get; set; }
    }

    public partial class CentrelineDeviation
    {
        private double? manualHeadingDegrees;

        /// <summary>A heading given by the user: the centre line follows it instead of the heading measured at the start.</summary>
        public double? ManualHeadingDegrees
        {
            get => manualHeadingDegrees;
            set
            {
                manualHeadingDegrees = value;
                if (value.HasValue)
                {
                    SetCentrelineHeading(value.Value);
                }
            }
        }
    }
}
