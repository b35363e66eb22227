using System;
using System.Runtime.CompilerServices;
using Melmevo.Core;
using Melmevo.DataSource;
using System.Collections.Generic;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System.IO.MemoryMappedFiles;
using Melmevo.FileRoutines;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Calculates and stores the average result between two speeds by recording the distance at the start and end speeds
    /// </summary>
    public class Mfdd
    {
        /// <summary>
        /// Type of values being set for the start and end speeds
        /// </summary>
        private MfddStartEndType startEndType;

        /// <summary>
        /// The starting speed that the end result is being measured between, this value is the type that the user checked within the start/end type property
        /// Between 0.0 and 300.0 for kph, between 0.0 and 200.0 for mph, between 0.0 and 100.0 for l100k, between 0.0 and 300.0 for kpl, times by globalmspsscale for msps and times by globalpercentscale for percent
        /// </summary>
        private double startValue;

        /// <summary>
        /// The final speed that the end result is being measured between, this value is the type that the user checked within the start/end type property
        /// Between 0.0 and 300.0 for kph, between 0.0 and 200.0 for mph, between 0.0 and 100.0 for l100k, between 0.0 and 300.0 for kpl, times by globalmspsscale for msps and times by globalpercentscale for percent
        /// </summary>
        private double endValue;

        /// <summary>
        /// The speed in kilometer per hour that the start speed represents
        /// </summary>
        private double? startSpeedKmh;

        /// <summary>
        /// The speed in kilometer per hour that the end speed represents
        /// </summary>
        private double? endSpeedKmh;

        /// <summary>
        /// The distance that the users vehicle, or GPS receiver, has traveled to reach the start speed
        /// </summary>
        private double? startDistance;

        /// <summary>
        /// The distance that the users vehicle, or GPS receiver, has traveled to reach the end speed
        /// </summary>
        private double? endDistance;

        /// <summary>
        /// Set to false for a disabled test
        /// </summary>
        private readonly bool InterpolateValues;

        #region Private fields
        /// <summary>
        /// The distance that the users vehicle, or GPS receiver, has traveled at the time the test was started (i.e. the 'Start test' button pressed)
        /// </summary>
        private double? testStartDistance;

        /// <summary>
        /// The returned result of the MFDD test, the average between the start and end speeds (kph/h)
        /// </summary>
        private double? result;

        /// <summary>
        /// The condition currently being watched: first the start-speed trigger, then the end-speed
        /// trigger, then null once the test is finished or reset.
        /// </summary>
        private Condition conditions;
        #endregion

        #region Public fields

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="startEndType">Type of values being set for the start and end speeds, 0 = kph, 1 = mph, 2 = l100k, 3 = kpl, 30 (msps, % i.e. "speed in metres per second"), 31 (percent, i.e. "% of end speed")</param>
        /// <param name="startValue">The initial speed value(kph/h, mph, l100k, kpm or MSPS or percentage depending upon the setting of startEndType)</param>
        /// <param name="endValue">The final speed value(kph/h, mph, l100k, kpl or MSPS or percentage depending upon the setting of startEndType)</param>
        /// <param name="interpolateValues">Flag for testing disabled</param>
        public Mfdd(MfddStartEndType startEndType, double startValue, double endValue, bool interpolateValues = true)
        {
            this.startEndType = startEndType;
            this.startValue = startValue;
            this.endValue = endValue;
            conditions = null;
            InterpolateValues = interpolateValues;
            // Only km/h values are usable straight away. Percent speeds are derived in
            // SetTestStarted, and other unit types leave both speeds null.
            if (this.startEndType == MfddStartEndType.SpeedKmh)
            {
                startSpeedKmh = startValue;
                endSpeedKmh = endValue;
            }
            else
            {
                startSpeedKmh = null;
                endSpeedKmh = null;
            }
            startDistance = null;
            endDistance = null;
            testStartDistance = null;
            result = null;
            Status = MfddStatus.None;
        }

        /// <summary>
        /// Type of values being set for the start and end speeds, 0 = kph, 1 = mph, 2 = l100k, 3 = kpl, 30 (msps, % i.e. "speed in metres per second"), 31 (percent, i.e. "% of end speed")
        /// </summary>
        public MfddStartEndType StartEndType
        {
            get { return startEndType; }
            private set { startEndType = value; }
        }

        /// <summary>
        /// The initial speed value(kph/h, mph, l100k, kpl or MSPS or percentage depending upon the setting of startEndType)
        /// </summary>
        public double StartValue
        {
            get { return startValue; }
            private set { startValue = value; }
        }

        /// <summary>
        /// The final speed value(kph/h, mph, l100k, kpl or MSPS or percentage depending upon the setting of startEndType)
        /// </summary>
        public double EndValue
        {
            get { return endValue; }
            private set { endValue = value; }
        }

        /// <summary>
        /// The speed in kilometre per hour that the start speed represents
        /// </summary>
        public double? StartSpeedKmh
        {
            get { return startSpeedKmh; }
            private set { startSpeedKmh = value; }
        }

        /// <summary>
        /// The speed in kilometre per hour that the end speed represents
        /// </summary>
        public double? EndSpeedKmh
        {
            get { return endSpeedKmh; }
            private set { endSpeedKmh = value; }
        }

        /// <summary>
        /// The returned result of the MFDD test, the average between the start and end speeds (kph/h)
        /// </summary>
        public double? Result
        {
            get { return result; }
            private set
            {
                result = value;
            }
        }

        /// <summary>
        /// The status of the instance, e.g. whether or not it's is currently active (e.g. user has started recording his test but hasn't reached the required speeds: result is pending)
        /// </summary>
        public MfddStatus Status { get; private set; }
        #endregion

        #region Private properties
        private double? TestStartDistance
        {
            get { return testStartDistance; }
            set { testStartDistance = value; }
        }

        private double? StartDistance
        {
            get { return startDistance; }
            set
            {
                startDistance = value;
            }
        }

        private double? EndDistance
        {
            get { return endDistance; }
            set
            {
                endDistance = value;
                // A result is calculated only when both speeds and both distances are known;
                // otherwise it is cleared.
                if (startSpeedKmh.HasValue && endSpeedKmh.HasValue && startDistance.HasValue && endDistance.HasValue)
                {
                    // (Vs² − Ve²) / (25.92 × Δs) turns km/h² per metre into m/s², because 25.92 =
                    // 2 × 3.6². For example, 80 → 10 km/h over 20 m gives 6300 / 518.4 ≈ 12.15
                    // m/s². If the two distances are equal the divisor is zero.
                    Result = (Math.Pow(startSpeedKmh.Value, 2) - Math.Pow(endSpeedKmh.Value, 2)) / (25.92 * (endDistance.Value - startDistance.Value));
                    Status = MfddStatus.Calculated;
                }
                else
                {
                    // Sets the field directly, so Status is left as it was.
                    result = null;
                }
            }
        }
        private Condition Conditions
        {
            get { return conditions; }
            set { conditions = value; }
        }


        #endregion

        #region Private and Protected methods

        /// <summary>
        /// Function to handle setting the values when starting a new test
        /// </summary>
        /// <param name="speedKmh">The recorded speed at the time the test is starting </param>
        /// <param name="startdistance">the distance covered when the test is starting </param>                
        private void SetTestStarted(double speedKmh, double startdistance)
        {
            // Percent values are fractions of the speed when the test starts. For example, at 100
            // km/h, 80 and 10 give 80 and 10 km/h.
            if (startEndType == MfddStartEndType.Percent)
            {
                startSpeedKmh = (speedKmh * startValue) / 100.0;
                endSpeedKmh = (speedKmh * endValue) / 100.0;
            }
            TestStartDistance = startdistance;
            // Clears any earlier distances so the next trigger is treated as the start speed.
            startDistance = null;
            endDistance = null;
            // Flags combine: both speed flags are cleared as each speed is reached.
            Status = MfddStatus.TestStarted | MfddStatus.StartSpeedNotMet | MfddStatus.EndSpeedNotMet;
        }

        #endregion


        #region Friend methods

        /// <summary>
        /// Invoked when the MFDD test should be started
        /// </summary>
        /// <param name="speedKmh">The recorded speed at the time the test is starting </param>
        /// <param name="startdistance">the distance covered when the test is starting </param>        
        internal void TestStarted(double speedKmh, double startdistance)
        {
            SetTestStarted(speedKmh, startdistance);
            // startSpeedKmh.Value throws if the type was neither km/h nor percent, because the
            // speed is then still null.
            Conditions = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() {
                new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, startSpeedKmh.Value, InterpolateValues)
            });
        }
        #endregion
        /// <summary>
        /// Function to handle the calulating the final result regardless of start or end speed
        /// </summary>
        /// <param name="vboxType">The vbox type which information is being read from</param>
        /// <param name="gpsLatency">The current gps latency setting known to reside within each file</param>
        /// <param name="data">Whole collection of data to be iterated with appropriate indices provided</param>
        /// <param name="index">Current sample to be tested</param>
        /// <param name="oldIndex">Previous sample tested</param>
        /// <param name="utcTime">Current UTC time</param>
        /// <param name="oldUtcTime">Previous UTC time</param>
        /// <param name="speed">The recorded speed </param>
        /// <param name="oldSpeed">The previous recorded speed</param>
        /// <param name="distance">The distance that the test has taken according to the trigger conditions</param>
        /// <param name="oldDistance">The previous distance that the test has taken according to the trigger conditions</param>        
        /// <param name="sampleRateHz">Sample rate of the recorded data in Hz</param>
        internal void CheckConditions(VBoxType vboxType, double gpsLatency, System.Collections.ObjectModel.Collection<Sample> data, int index, int oldIndex,
                                        double utcTime, double oldUtcTime, double speed, double oldSpeed, double distance, double oldDistance, double sampleRateHz)
        {
            // Does nothing before TestStarted or after the end speed has been reached, because
            // Conditions is null then.
            if (Conditions != null && Conditions.Evaluate(vboxType, data[index], data[oldIndex], utcTime, oldUtcTime, distance, oldDistance, sampleRateHz))
            {
                // The first trigger after a start records the start distance; the next trigger
                // records the end distance.
                if (startDistance == null)
                {
                    //start achieved
                    Status &= ~MfddStatus.StartSpeedNotMet;
                    // Interpolates the distance at the exact event time between the two samples
                    // instead of using the sample's own distance.
                    StartDistance = InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, (double)Conditions.EventTime, distance, oldDistance) : distance;
                    // Measured from the point where the test started, so StartDistance and
                    // EndDistance share the same origin.
                    StartDistance = StartDistance - TestStartDistance;
                    // Switches to watching for the end speed; this trigger is never re-armed for
                    // the start speed.
                    Conditions = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() {
                        new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, endSpeedKmh.Value, InterpolateValues)
                    });
                }
                else
                {
                    //end achieved
                    Status &= ~MfddStatus.EndSpeedNotMet;
                    // Setting EndDistance calculates Result and marks the status Calculated.
                    EndDistance = InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, (double)Conditions.EventTime, distance, oldDistance) : distance;
                    EndDistance = EndDistance - TestStartDistance;
                    // The test is finished, so no further samples are evaluated until the next
                    // start.
                    Conditions = null;
                }
            }            
        }

        /// <summary>
        /// Resets any speed or distance values
        /// </summary>
        internal void Reset()
        {
            Conditions = null;
            if (startEndType == MfddStartEndType.SpeedKmh)
            {
                startSpeedKmh = startValue;
                endSpeedKmh = endValue;
            }
            else
            {
                startSpeedKmh = null;
                endSpeedKmh = null;
            }
            testStartDistance = null;
            startDistance = null;
            endDistance = null;
            result = null;
            Status = MfddStatus.None;
        }

        /// <summary>
        /// Clones an instance of a MFDD test, primarily used when testing for console
        /// </summary>
        /// <returns></returns>
        internal Mfdd Clone()
        {
            // The conditions and the test start distance are not copied, so a clone never
            // continues an in-progress test.
            Mfdd cloneTest = new Mfdd(startEndType, startValue, endValue, InterpolateValues);
            cloneTest.endDistance = endDistance;
            cloneTest.endSpeedKmh = endSpeedKmh;
            cloneTest.startDistance = startDistance;
            cloneTest.startSpeedKmh = startSpeedKmh;
            cloneTest.result = result;
            cloneTest.Status = Status;
            return cloneTest;
        }

        #region VBB

        /// <summary>
        /// Invoked when the MFDD test should be started
        /// </summary>
        /// <param name="speedKmh">The recorded speed at the time the test is starting </param>
        /// <param name="startdistance">the distance covered when the test is starting </param>
        /// <param name="speedChannel">The definition of the speed channel which the summed displacement test conditions are based on</param>
        internal void TestStarted(double speedKmh, double startdistance, ChannelDefinition speedChannel)
        {
            SetTestStarted(speedKmh, startdistance);
            Conditions = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() {
               new TestCondition(speedChannel, TriggerCondition.Equal, startSpeedKmh.Value, InterpolateValues)
            });
        }

        /// <summary>
        ///  A method that will check to see if the start or end time conditions have been met
        /// </summary>
        /// <param name="vboxType">The vbox type which information is being read from</param>
        /// <param name="vbb">The vbb calibration file</param>
        /// <param name="accessor">The accessor used when getting the value of the channel that the test condition is based on</param>
        /// <param name="gpsGroup">Definition of the gps group</param>
        /// <param name="sampleRecords">The containing details about all of the groups at the same time code</param>
        /// <param name="speedChannel">The definition of the speed channel which the average test conditions are based on</param>
        /// <param name="currentIndex">Index of the current record, some channels and maths channels sample data dependent on values from a previous sample</param>
        /// <param name="gpsSampleRateHz">Sample rate of the gps group</param>
        /// <param name="accelerationState">State to indicate the direction of the test</param>
        /// <param name="utcTime">The time of the record being evaluated</param>
        /// <param name="oldUtcTime">The time of the record before the one being evaluted</param>
        /// <param name="distance">Converted distance</param>
        /// <param name="oldDistance">Last sample records converted distance</param>
        internal void CheckConditions(VBoxType vboxType,
                                               VbbFile vbb,
                                               MemoryMappedViewAccessor accessor,
                                               ChannelGroupDefinition gpsGroup,
                                               List<(int TimeCode, GroupRecord GpsRecord, List<(int SampleRate, List<GroupRecord> Records)> CanRecords)> sampleRecords,
                                               ChannelDefinition speedChannel,
                                               int currentIndex,
                                               double gpsSampleRateHz,
                                               AccelerationState accelerationState,
                                               double utcTime,
                                               double oldUtcTime,
                                               double distance,
                                               double oldDistance)
        {
            // Passes no CAN groups and a NaN maximum event time to the condition.
            if (Conditions != null && Conditions.Evaluate(vboxType, vbb, accessor, gpsGroup, null, sampleRecords, currentIndex, gpsSampleRateHz, accelerationState, Double.NaN, distance, oldDistance))
            {
                if (startDistance == null)
                {
                    //start achieved                    
                    Status &= ~MfddStatus.StartSpeedNotMet;
                    // The event time here is divided by 10000 to match utcTime before
                    // interpolating, unlike the sample-based overload.
                    StartDistance = InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, (double)Conditions.EventTime / 10000.0, distance, oldDistance) : distance;
                    StartDistance = StartDistance - TestStartDistance;
                    Conditions = new OrCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() {
                       new TestCondition(speedChannel, TriggerCondition.Equal, endSpeedKmh.Value, InterpolateValues)
                    });
                }
                else
                {
                    //end achieved                    
                    Status &= ~MfddStatus.EndSpeedNotMet;
                    // Uses the same scaling as the start distance so both come from the same time
                    // base.
                    EndDistance = InterpolateValues ? Maths.FindExactValue(utcTime, oldUtcTime, (double)Conditions.EventTime / 10000.0, distance, oldDistance) : distance;
                    EndDistance = EndDistance - TestStartDistance;
                    Conditions = null;
                }
            }
        }
        #endregion
    }    
}
