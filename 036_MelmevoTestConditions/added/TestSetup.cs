using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// One test run over logged samples: an optional pre-start condition arms the start condition,
    /// which starts the test; the line condition adds intermediate lines, the validation condition
    /// (an outside-tolerance condition) records validation errors, the reset condition abandons the
    /// run, and the end condition (armed by the optional pre-end condition) ends it. A finished or
    /// reset run is added to <see cref="Results"/>.
    /// </summary>
    public partial class TestSetup : BasePropertyChanged, ITestSetup
    {
        /// <summary>Seconds in one day: times that carry a day count add this per day.</summary>
        public const double SecondsInADay = 86400d;

        private readonly Condition startCondition, endCondition, resetCondition, lineCondition, preStartCondition, preEndCondition, validationCondition;
        private readonly bool allowRestartOnEndCondition;
        private readonly Mfdd mfdd;
        private readonly List<LineResult> lineResults = new List<LineResult>();
        private readonly Collection<ValidationResult> validationErrors = new Collection<ValidationResult>();
        private TestStatus status;
        private double distance, startDistance = double.NaN, endDistance = double.NaN;
        private LineResult startLine, endLine;
        private LineResult? lastLine;

        public TestSetup(Condition startCondition, Condition endCondition, Condition resetCondition, Condition lineCondition, Condition preStartCondition, Condition preEndCondition, Condition testRegionValidationCondition, bool allowRestartOnEndCondition, Collection<MelmevoChannel> requiredChannels, ICorrectedDistanceSettings correctedDistanceSettings, ICentrelineDeviationSettings centrelineDeviationSettings, bool interpolateValues, bool saeStandardCorrectedDistance)
            : this(startCondition, endCondition, resetCondition, lineCondition, preStartCondition, preEndCondition, testRegionValidationCondition, allowRestartOnEndCondition, requiredChannels, null, correctedDistanceSettings, centrelineDeviationSettings, interpolateValues, saeStandardCorrectedDistance)
        {
        }

        /// <summary>With an <see cref="Mfdd"/>, each run also measures the mean fully developed deceleration.</summary>
        public TestSetup(Condition startCondition, Condition endCondition, Condition resetCondition, Condition lineCondition, Condition preStartCondition, Condition preEndCondition, Condition testRegionValidationCondition, bool allowRestartOnEndCondition, Collection<MelmevoChannel> requiredChannels, Mfdd mfdd, ICorrectedDistanceSettings correctedDistanceSettings, ICentrelineDeviationSettings centrelineDeviationSettings, bool interpolateValues, bool saeStandardCorrectedDistance)
        {
            this.mfdd = mfdd;
            this.startCondition = startCondition ?? throw new ArgumentNullException(nameof(startCondition));
            this.endCondition = endCondition ?? throw new ArgumentNullException(nameof(endCondition));
            this.resetCondition = resetCondition;
            this.lineCondition = lineCondition;
            this.preStartCondition = preStartCondition;
            this.preEndCondition = preEndCondition;
            validationCondition = testRegionValidationCondition;
            this.allowRestartOnEndCondition = allowRestartOnEndCondition;
            RequiredChannels = new ReadOnlyCollection<MelmevoChannelResult>((requiredChannels ?? new Collection<MelmevoChannel>()).Select(c => c as MelmevoChannelResult
                ?? (c.StandardChannel == VBoxChannel.None ? new MelmevoChannelResult(c.Name, c.Value, c.Units, interpolateValues) : new MelmevoChannelResult(c.Name, c.Value, c.StandardChannel, interpolateValues))).ToList());
            CorrectedDistance = correctedDistanceSettings == null ? null : new CorrectedDistance(correctedDistanceSettings, saeStandardCorrectedDistance);
            CentrelineDeviation = centrelineDeviationSettings == null ? null : new CentrelineDeviation(centrelineDeviationSettings);
        }

        public string Id { get; set; }

        public bool SupplementaryTest { get; set; }

        public bool ValidationRegion { get; set; }

        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels { get; }

        public ObservableCollection<TestResult> Results { get; } = new ObservableCollection<TestResult>();

        public CorrectedDistance CorrectedDistance { get; }

        public CentrelineDeviation CentrelineDeviation { get; }

        /// <summary>The test starts this many metres after the start condition is met.</summary>
        public double DistanceFromStartConditionToStartOfTest { get; set; }

        /// <summary>The test ends this many metres after the end condition is met.</summary>
        public double DistanceFromEndConditionToEndOfTest { get; set; }

        public TestStatus Status
        {
            get => status;
            private set
            {
                if (status != value)
                {
                    status = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool Running => (status & TestStatus.StartConditionMet) == TestStatus.StartConditionMet;

        /// <summary>
        /// The distance after one step, from the mean of the two speeds over the time between
        /// them; a step back in time (midnight) counts a day forward.
        /// </summary>
        public static double GetDistance(double distance, SpeedKilometresPerHour speed, SpeedKilometresPerHour oldSpeed, double utcTime, double oldUtcTime)
        {
            double seconds = utcTime - oldUtcTime;
            if (seconds < 0)
            {
                seconds += SecondsInADay;
            }

            return distance + (((double)speed + (double)oldSpeed) / 2d / 3.6d * seconds);
        }

        /// <summary>
        /// True when the sample at index repeats the time of the one before (logged faster than
        /// the GPS updates); newIndex is the first sample of that time.
        /// </summary>
        public static bool CheckForOverSamples(VBoxType vboxType, Collection<Sample> data, int index, out int newIndex)
        {
            newIndex = index;
            double? time = GetTime(data[index]);
            while (newIndex > 0 && time.HasValue && GetTime(data[newIndex - 1]) == time)
            {
                newIndex--;
            }

            return newIndex != index;
        }

        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            if (index < 1 || index >= data.Count || CheckForOverSamples(vboxType, data, index, out _))
            {
                return;
            }

            int previous = index - 1;
            while (previous > 0 && GetTime(data[previous - 1]) == GetTime(data[previous]))
            {
                previous--;
            }

            Sample sample = data[index], oldSample = data[previous];
            double time = GetTime(sample) ?? double.NaN, oldTime = GetTime(oldSample) ?? double.NaN;
            if (double.IsNaN(time) || double.IsNaN(oldTime))
            {
                return;
            }

            int day = GetDay(sample), oldDay = GetDay(oldSample);
            var step = new Step(vboxType, sample, oldSample, time, oldTime, day, oldDay, sampleRateHz, gnssSpeedChannelName) { Heading = GetHeading(sample) };
            Process(step, () => mfdd?.CheckConditions(vboxType, gpsLatency, data, index, previous, time, step.OldTime, step.Speed, step.OldSpeed, distance, step.OldDistance, sampleRateHz));
        }

        /// <summary>
        /// Processes the record at index of a VBB file: its conditions are evaluated on the file's
        /// records (their VBB form), as the samples of ProcessData's other form are.
        /// </summary>
        public void ProcessData(VbbFile Vbb, MemoryMappedViewAccessor accessor, List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> data, int index, double sampleRateHz)
        {
            if (index < 1 || index >= data.Count)
            {
                return;
            }

            var step = new Step(Vbb, accessor, data, index, sampleRateHz);
            Process(step, () => mfdd?.CheckConditions(step.VBoxType, Vbb, accessor, Vbb.GpsGroup, data, step.SpeedChannel, index, sampleRateHz, null, step.Time, step.OldTime, distance, step.OldDistance));
        }

        /// <summary>One step of the run from the step's previous record to its record.</summary>
        private void Process(Step step, Action checkMfdd)
        {
            double time = step.Time, oldTime = step.OldTime, sampleRateHz = step.SampleRateHz;
            double oldDistance = distance;
            distance = GetDistance(distance, step.Speed, step.OldSpeed, time, oldTime);
            step.Distance = distance;
            step.OldDistance = oldDistance;

            if (!Running)
            {
                CentrelineDeviation?.CalculateCentreLineAndDeviation(step.Speed, step.Heading ?? 0d, distance, sampleRateHz);
                if (preStartCondition == null || Evaluate(preStartCondition, step))
                {
                    Status |= TestStatus.PreStartConditionMet;
                }

                // After a run ends or is reset, its start condition has to be met afresh: it is
                // watched until it is no longer met.
                bool primed = (status & TestStatus.PreStartConditionMet) == TestStatus.PreStartConditionMet;
                bool startMet = (primed || startStillMet) && Evaluate(startCondition, step);
                if (startStillMet)
                {
                    startStillMet = startMet;
                    startMet = false;
                }

                if (primed && startMet)
                {
                    StartConditionMet(step, EventTimeOf(startCondition, step));
                    CheckValidation(TestStartValidationCondition, step);
                }
                else if (primed && TestPrimedNotRunningValidationCondition != null
                    && Evaluate(TestPrimedNotRunningValidationCondition, step))
                {
                    // Primed but not yet running: the failure counts against the run that starts next.
                    LineResult failure = MakeLine(step, EventTimeOf(TestPrimedNotRunningValidationCondition, step), TestPrimedNotRunningValidationCondition.Description);
                    primedValidationFailure = new ValidationResult(failure.UtcTimeIncludingDayCount, failure.DistanceTravelled, failure.SpeedKmh, TestPrimedNotRunningValidationCondition.Description);
                }

                return;
            }

            foreach (MelmevoChannelResult channel in RequiredChannels)
            {
                if (step.Vbb == null)
                {
                    channel.Update(step.Sample, time);
                }
                else
                {
                    channel.Update(step.Vbb, step.Vbb.GpsGroup, step.CanGroups, step.Records[step.Index]);
                }
            }

            if (CentrelineDeviation != null)
            {
                CentrelineDeviation.CalculateCentreLineAndDeviation(step.Speed, step.Heading ?? 0d, distance, sampleRateHz);
                Status = (status & ~(TestStatus.CentrelineDeviationNotEnoughData | TestStatus.CentrelineDeviationThresholdExceeded | TestStatus.CentrelineDeviationOutsideTolerance)) | CentrelineDeviation.Status;
            }

            // Where a run may restart on the sample that ends it, its start condition is watched
            // through the run: only a start met afresh (not met on the sample before) restarts it.
            bool startMetAfresh = false;
            if (allowRestartOnEndCondition)
            {
                bool startMetNow = Evaluate(startCondition, step);
                startMetAfresh = startMetNow && !startStillMet;
                startStillMet = startMetNow;
            }

            if (resetCondition != null && Evaluate(resetCondition, step))
            {
                endLine = MakeLine(step, EventTimeOf(resetCondition, step), resetCondition.Description);
                FinishTest(TestStatus.Reset);
                return;
            }

            if (SoftResetCondition != null && Evaluate(SoftResetCondition, step))
            {
                SoftReset();
                return;
            }

            if (double.IsNaN(startDistance) && distance >= startLine.DistanceTravelled + DistanceFromStartConditionToStartOfTest)
            {
                // The start condition is met and the offset is covered: the test starts here, and
                // its distances are measured from here.
                double atStart = (double)startLine.DistanceTravelled + DistanceFromStartConditionToStartOfTest;
                distance -= atStart;
                step.Distance -= atStart;
                step.OldDistance -= atStart;
                startDistance = 0;
                lastLine = null;
                lastLine = startLine = MakeLine(step, TimeAtDistance(step, 0), startLine.Description);
            }

            if (double.IsNaN(startDistance))
            {
                return;
            }

            checkMfdd();

            if (validationCondition != null && Evaluate(validationCondition, step))
            {
                LineResult failure = MakeLine(step, EventTimeOf(validationCondition, step), validationCondition.Description);
                validationErrors.Add(new ValidationResult(failure.UtcTimeIncludingDayCount, failure.DistanceTravelled, failure.SpeedKmh, validationCondition.Description));
                Status |= TestStatus.ValidationFailed;
            }

            if (lineCondition != null && Evaluate(lineCondition, step))
            {
                LineResult line = MakeLine(step, EventTimeOf(lineCondition, step), lineCondition.Description);
                lineResults.Add(line);
                lastLine = line;
                foreach (MelmevoChannelResult channel in RequiredChannels)
                {
                    channel.ResetLine();
                }
            }

            if (preEndCondition != null && Evaluate(preEndCondition, step))
            {
                Status |= TestStatus.PreEndConditionMet;
            }

            bool endArmed = preEndCondition == null || (status & TestStatus.PreEndConditionMet) == TestStatus.PreEndConditionMet;
            if (double.IsNaN(endDistance) && endArmed && Evaluate(endCondition, step))
            {
                endLine = MakeLine(step, EventTimeOf(endCondition, step), endCondition.Description);
                endDistance = (double)endLine.DistanceTravelled + DistanceFromEndConditionToEndOfTest;
                Status |= TestStatus.EndConditionDelayRunning;
            }

            if (!double.IsNaN(endDistance) && distance >= endDistance)
            {
                // The end condition is met and the offset is covered: the test ends here.
                if (DistanceFromEndConditionToEndOfTest > 0)
                {
                    endLine = MakeLine(step, TimeAtDistance(step, endDistance), endLine.Description);
                }

                CheckValidation(TestEndValidationCondition, step);
                FinishTest(TestStatus.None);
                if (startMetAfresh)
                {
                    // The sample that ends this run starts the next.
                    StartConditionMet(step, EventTimeOf(startCondition, step));
                }
            }
        }

        private void StartConditionMet(Step step, double eventTime)
        {
            startStillMet = true;
            lineResults.Clear();
            validationErrors.Clear();
            foreach (MelmevoChannelResult channel in RequiredChannels)
            {
                channel.ResetAll();
            }

            CentrelineDeviation?.Reset(false);
            if (CentrelineDeviation?.ValidationError != null)
            {
                validationErrors.Add(CentrelineDeviation.ValidationError.Value);
            }

            Status = (status | TestStatus.StartConditionMet) & ~(TestStatus.PreEndConditionMet | TestStatus.Reset | TestStatus.ValidationFailed);
            if (primedValidationFailure.HasValue)
            {
                validationErrors.Add(primedValidationFailure.Value);
                primedValidationFailure = null;
                Status |= TestStatus.ValidationFailed;
            }

            foreach (Condition condition in new[] { startCondition, endCondition, resetCondition, lineCondition, preEndCondition, validationCondition, SoftResetCondition, TestStartValidationCondition, TestEndValidationCondition }.Where(c => c != null))
            {
                condition.SetTestStartTime(step.Vbb == null ? eventTime : eventTime * 10000d, step.Day);
            }

            // Distances of the run are measured from where the start condition was met.
            double atStart = Interpolate(step.OldDistance, step.Distance, step.OldTime, step.Time, eventTime);
            distance -= atStart;
            step.Distance -= atStart;
            step.OldDistance -= atStart;
            lastLine = null;
            lastLine = startLine = MakeLine(step, eventTime, startCondition.Description);
            mfdd?.Reset();
            mfdd?.TestStarted(startLine.SpeedKmh, 0);
            startDistance = DistanceFromStartConditionToStartOfTest > 0 ? double.NaN : 0d;
            endDistance = double.NaN;
        }

        private void FinishTest(TestStatus resultStatus)
        {
            if (!double.IsNaN(startDistance) || resultStatus == TestStatus.Reset)
            {
                Results.Add(new TestResult(startLine, endLine, new List<LineResult>(lineResults), status | resultStatus, new Collection<ValidationResult>(validationErrors.ToList()), mfdd));
            }

            Status = resultStatus;
            startDistance = endDistance = double.NaN;
            startStillMet = true;
        }

        private bool Evaluate(Condition condition, Step step) => HeldForDelay(condition, step, step.Vbb == null
            ? condition.Evaluate(step.VBoxType, step.Sample, step.OldSample, step.Time, step.OldTime, step.Distance, step.OldDistance, step.SampleRateHz, step.Day, step.OldDay)
            : condition.Evaluate(step.VBoxType, step.Vbb, step.Accessor, step.Vbb.GpsGroup, step.CanGroups, step.Records, step.Index, step.SampleRateHz, null, double.NaN, step.Distance, step.OldDistance));

        /// <summary>A line at eventTime (seconds of the day), its values interpolated between the two samples.</summary>
        private LineResult MakeLine(Step step, double eventTime, string description)
        {
            if (double.IsNaN(eventTime))
            {
                eventTime = step.Time;
            }

            var channels = new Collection<MelmevoChannelResult>();
            foreach (MelmevoChannelResult channel in RequiredChannels)
            {
                if (step.Vbb == null)
                {
                    channel.Update(step.Sample, step.OldSample, step.Time, step.OldTime, eventTime);
                }
                else
                {
                    // A VBB file's record times are in ten-thousandths of a second.
                    channel.Update(step.Vbb, step.Vbb.GpsGroup, step.CanGroups, step.Records[step.Index], step.Records[step.Index - 1], step.Time * 10000d, step.OldTime * 10000d, eventTime * 10000d);
                }

                channels.Add((MelmevoChannelResult)channel.Clone());
            }

            // The amounts between lines are taken from the previous line of this run.
            return new LineResult((step.Day * SecondsInADay) + eventTime, (double?)lastLine?.UtcTimeIncludingDayCount, (double)startLine.UtcTimeIncludingDayCount,
                Interpolate(step.OldDistance, step.Distance, step.OldTime, step.Time, eventTime), (double?)lastLine?.DistanceTravelled,
                Interpolate(step.OldSpeed, step.Speed, step.OldTime, step.Time, eventTime), (double?)lastLine?.SpeedKmh, description, channels);
        }

        private static double TimeAtDistance(Step step, double atDistance) => Interpolate(step.OldTime, step.Time, step.OldDistance, step.Distance, atDistance);

        private static double Interpolate(double oldValue, double value, double oldAt, double at, double atNow)
            => at == oldAt ? value : oldValue + ((value - oldValue) * (atNow - oldAt) / (at - oldAt));

        private static double? GetTime(Sample sample) => sample.StandardChannels?.Channels.Find(c => c.StandardChannel == VBoxChannel.Time)?.Value;

        private static int GetDay(Sample sample) => (int)(sample.CanChannels?.Channels.Find(c => c.Name == ChannelNames.DayChannelName)?.Value ?? 0);

        /// <summary>The current and previous sample with the values the conditions take.</summary>
        private sealed class Step
        {
            public Step(VBoxType vboxType, Sample sample, Sample oldSample, double time, double oldTime, int day, int oldDay, double sampleRateHz, string speedChannelName = null)
            {
                VBoxType = vboxType;
                Sample = sample;
                OldSample = oldSample;
                Time = time;
                OldTime = oldTime < time || day != oldDay ? oldTime : time - (1d / sampleRateHz);
                Day = day;
                OldDay = oldDay;
                SampleRateHz = sampleRateHz;
                Speed = (speedChannelName == null ? (double?)sample.GetSpeed() : GetNamedValue(sample, speedChannelName)) ?? 0d;
                OldSpeed = (speedChannelName == null ? (double?)oldSample.GetSpeed() : GetNamedValue(oldSample, speedChannelName)) ?? Speed;
            }

            /// <summary>The step to the record at index of a VBB file: times in seconds of the record's day, the speed from the satellite group's speed channel.</summary>
            public Step(VbbFile vbb, MemoryMappedViewAccessor accessor, List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> records, int index, double sampleRateHz)
            {
                Vbb = vbb;
                Accessor = accessor;
                Records = records;
                Index = index;
                CanGroups = vbb.ChannelGroups.Where(g => g != vbb.GpsGroup).ToList();
                VBoxType = vbb.Details?.VBoxType ?? default(VBoxType);
                SpeedChannel = vbb.GpsGroup.Channels.First(c => c.Channel.Id == VbbFile.GnssKey.Speed).Channel;
                VbbFile.ChannelDefinition heading = vbb.GpsGroup.Channels.FirstOrDefault(c => c.Channel.Id == VbbFile.GnssKey.Heading)?.Channel;
                Time = vbb.GetRecordTimeInMilliseconds(records[index].GpsGroup) / 10000d;
                double oldTime = vbb.GetRecordTimeInMilliseconds(records[index - 1].GpsGroup) / 10000d;
                Day = records[index].Count;
                OldDay = records[index - 1].Count;
                OldTime = oldTime < Time || Day != OldDay ? oldTime : Time - (1d / sampleRateHz);
                SampleRateHz = sampleRateHz;
                Speed = vbb.GpsGroup.GetChannelValueAsDouble(vbb, records[index].GpsGroup, SpeedChannel);
                OldSpeed = vbb.GpsGroup.GetChannelValueAsDouble(vbb, records[index - 1].GpsGroup, SpeedChannel);
                Heading = heading == null ? (double?)null : vbb.GpsGroup.GetChannelValueAsDouble(vbb, records[index].GpsGroup, heading);
            }

            public VbbFile Vbb { get; }
            public MemoryMappedViewAccessor Accessor { get; }
            public List<(int Count, VbbFile.GroupRecord GpsGroup, List<(int Position, List<VbbFile.GroupRecord> CanGroup)> CanGroupList)> Records { get; }
            public int Index { get; }
            public List<VbbFile.ChannelGroupDefinition> CanGroups { get; }
            public VbbFile.ChannelDefinition SpeedChannel { get; }
            public double? Heading { get; set; }
            public VBoxType VBoxType { get; }
            public Sample Sample { get; }
            public Sample OldSample { get; }
            public double Time { get; }
            public double OldTime { get; }
            public int Day { get; }
            public int OldDay { get; }
            public double SampleRateHz { get; }
            public double Speed { get; }
            public double OldSpeed { get; }
            public double Distance { get; set; }
            public double OldDistance { get; set; }
        }
    }
}
