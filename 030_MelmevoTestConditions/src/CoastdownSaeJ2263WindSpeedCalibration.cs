/*
 * Calibrates a wind speed and direction probe from constant-speed runs and writes corrected wind
 * channels into each sample. ProcessData passes each sample to a MultiRunBiDirectionalCalibration,
 * which wraps the nested ConstantSpeedCalibrationBase subclass. It then writes two output
 * channels, with the "_wscal" suffix, to the same sample. When the wrapper reports a status with
 * the Calibrated flag, the PropertyChanged handler runs Calibrate on the collected values.
 * Calibrate drops direction outliers, then alternates coarse-to-fine searches: one for Ka, Ky and
 * K3, and one for the vane offset. A one-slot semaphore serialises ClearCalibration and
 * ProcessData, and changing NumberOfRuns in the settings discards the collected runs.
 */
namespace Melmevo.TestConditions
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.DataTypes;
    using Melmevo.FileRoutines;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Utilities;

    /// <summary>
    /// Calibration Class to perform Coastdown SAE J2263 Wind Speed.
    /// </summary>
    public class CoastdownSaeJ2263WindSpeedCalibration : Calibration
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static Calibration instance = new CoastdownSaeJ2263WindSpeedCalibration();

        /// <summary>
        /// Indices into the third dimension of the value arrays that Calibrate and WindError read.
        /// </summary>
        private const int VehicleSpeedChannel = 0;
        private const int WindSpeedChannel = 1;
        private const int WindDirectionChannel = 2;
        /// <summary>
        /// Fitted coefficients used by GetCalibratedData: YOffset and Ky correct the direction, Ka
        /// and K4 scale and shift the speed, and K3 weights the squared direction. Ka and Ky start
        /// at 1 and the others at 0 until Calibrate overwrites them.
        /// </summary>
        private double YOffset;
        private double K3;
        private double K4;
        /// <summary>
        /// Passed to Calibrate and copied into K4 only when a calibration completes, so a new value
        /// affects only the next completed calibration.
        /// </summary>
        private double propMin = 0.134112;
        private double Ka = 1;
        private double Ky = 1;
        /// <summary>
        /// Both ClearCalibration and ProcessData wait at most one second for this and do nothing if
        /// it is still held. It is separate from the lock inside the nested calibration.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);
        private CoastdownSaeJ2263WindSpeedCalibration()
        {
            legacyMode = true;
            // The wrapper is built with the run count read during ClearCalibration, so a change to
            // NumberOfRuns must rebuild it.
            CoastdownWindSpeedCalibrationSettings.Instance.PropertyChanged += (s, e) =>
            {
                if (string.Equals(e.PropertyName, nameof(CoastdownWindSpeedCalibrationSettings.NumberOfRuns)))
                {
                    ClearCalibration();
                }
            };
            // The static instance field is still null while this constructor runs, so this first
            // clear skips copying BypassCalibration.
            ClearCalibration();
        }

        #region Properties
        /// <summary>
        /// Gets an instance of the Calibration object.
        /// </summary>
        public static Calibration Instance
        {
            get
            {
                return instance;
            }
        }

        public int BiDirectionalRunsComplete
        {
            get
            {
                return this.RequiredCalibration.BiDirectionalRunsComplete;
            }
        }

        public override string ChannelPostFix
        {
            get
            {
                return "_wscal";
            }
        }

        /// <summary>
        /// Unlike DirectionOneHeading, this returns the wrapper's heading whatever the calibration
        /// status.
        /// </summary>
        public double? LastDirectionOneHeading
        {
            get
            {
                return this.RequiredCalibration?.DirectionOneHeading;
            }
        }

        public double? DirectionOneHeading
        {
            get
            {
                // Stays null until this object's own status has the Calibrated flag, which the
                // PropertyChanged handler copies from the wrapper.
                if ((this.status & TestStatus.Calibrated) != TestStatus.Calibrated || this.RequiredCalibration == null)
                {
                    return null;
                }

                return this.RequiredCalibration.DirectionOneHeading;
            }
        }

        public int RunsComplete
        {
            get
            {
                return this.RequiredCalibration.RunsComplete;
            }
        }

        /// <summary>
        /// Gets the settings for this calibration.
        /// </summary>
        public override CalibrationSettings Settings
        {
            get
            {
                return CoastdownWindSpeedCalibrationSettings.Instance;
            }
        }

        /// <summary>
        /// Gets the start times of the coastdowns.
        /// </summary>
        public override Tuple<double, double>[] StartTimes
        {
            get
            {
                return this.RequiredCalibration.StartTimes;
            }
        }

        /// <summary>
        /// Gets the end times of the coastdowns.
        /// </summary>
        public override Tuple<double, double>[] EndTimes
        {
            get
            {
                return this.RequiredCalibration.EndTimes;
            }
        }

        public double PropMin
        {
            get
            {
                return this.propMin;
            }

            set
            {
                this.propMin = value;
            }
        }

        /// <summary>
        /// Gets the start time of the coastdown.
        /// </summary>
        public override double? StartTime
        {
            get
            {
                return this.RequiredCalibration.StartTime;
            }
        }

        /// <summary>
        /// Gets the end time of the coastdown.
        /// </summary>
        public override double? EndTime
        {
            get
            {
                return this.RequiredCalibration.EndTime;
            }
        }
        #endregion

        /// <summary>
        /// Collects the runs; every ClearCalibration replaces it with a new instance rather than
        /// resetting it.
        /// </summary>
        private MultiRunBiDirectionalCalibration RequiredCalibration
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the last rate given to ProcessData. The nested calibration reads it through
        /// GetSampleRateHz at averaging time, so it sees the current value rather than one captured
        /// when it was built.
        /// </summary>
        private double SampleRateHz
        {
            get;
            set;
        }

        private double GetSampleRateHz()
        {
            return this.SampleRateHz;
        }

        /// <summary>
        /// Fits the coefficients from lists indexed [i, j, channel] and removes outlier samples
        /// from those lists in place. The outputs start at Ka = Ky = 1 and yOffset = K3 = 0.
        /// PropCal and VaneCal then run twice each, each using the other's latest results, so the
        /// second PropCal uses the yOffset found by the first VaneCal.
        /// </summary>
        public static void Calibrate(List<double>[,,] channelValues, double K4, out double yOffset, out double K3, out double Ka, out double Ky)
        {
            Ka = 1;
            yOffset = 0;
            Ky = 1;
            K3 = 0;
            double meanOfStdDevs = 0;

            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    meanOfStdDevs += channelValues[i, j, WindDirectionChannel].StdDev();
                }
            }

            // Mean direction standard deviation over all [i, j] lists; one threshold of three
            // times this value applies to every list. With no lists this is 0/0, giving NaN, and
            // nothing is removed.
            meanOfStdDevs /= channelValues.GetLength(0) * channelValues.GetLength(1);

            var outliers = new List<int>();
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    double average = channelValues[i, j, WindDirectionChannel].Average();

                    // Calculate and remove outliers
                    for (int k = 0; k < channelValues[i, j, WindDirectionChannel].Count; k++)
                    {
                        // Example: with a mean standard deviation of 2 and a list average of 10, a
                        // reading of 17 is an outlier because 7 > 6.
                        if (Math.Abs(channelValues[i, j, WindDirectionChannel][k] - average) > 3.0 * meanOfStdDevs)
                        {
                            outliers.Add(k);
                        }
                    }

                    // Indices are removed from highest to lowest so that lower indices still point
                    // at the same sample. The same index is removed from every channel, keeping
                    // vehicle speed, wind speed and direction aligned. Example: outliers [2, 5]
                    // remove index 5 first, then index 2.
                    for (int k = outliers.Count - 1; k >= 0; k--)
                    {
                        for (int l = 0; l < channelValues.GetLength(2); l++)
                        {
                            channelValues[i, j, l].RemoveAt(outliers[k]);
                        }
                    }
                    // Emptied so that indices found in one list are not applied to the next list.
                    outliers.Clear();
                }
            }

            for (int i = 0; i < 2; i++)
            {
                PropCal(channelValues, yOffset, K4, out K3, out Ka, out Ky);
                VaneCal(channelValues, K3, K4, Ka, Ky, out yOffset);
            }
        }

        /// <summary>
        /// Clears any previous calibration.
        /// </summary>
        public override void ClearCalibration()
        {
            // If the lock is not free within one second, the call returns without clearing
            // anything.
            if (this.calibrationLock.Wait(1000))
            {
                try
                {
                    if (this.RequiredCalibration != null)
                    {
                        // Detach from the wrapper being replaced so its later events no longer
                        // drive this object.
                        this.RequiredCalibration.PropertyChanged -= this.RequiredCalibration_PropertyChanged;
                    }

                    base.ClearCalibration();
                    // The new wrapper uses NumberOfRuns from the settings. It wraps a
                    // CoastDownCalibration that receives LegacyMode and the sample-rate delegate.
                    this.RequiredCalibration = new MultiRunBiDirectionalCalibration(new CoastDownCalibration(((CoastdownWindSpeedCalibrationSettings)this.Settings).LegacyMode, this.GetSampleRateHz), ((CoastdownWindSpeedCalibrationSettings)this.Settings).NumberOfRuns, false);

                    if (Instance != null)
                    {
                        // Instance is this same object, so this carries the current bypass flag
                        // over to the new wrapper.
                        this.RequiredCalibration.BypassCalibration = Instance.BypassCalibration;
                    }

                    this.RequiredCalibration.PropertyChanged += this.RequiredCalibration_PropertyChanged;
                }
                finally
                {
                    this.calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Process calibration data.
        /// </summary>
        /// <param name="sessionkey">The session key.</param>
        /// <param name="vboxType">The VBox device type.</param>
        /// <param name="readonlymode">Indicates Read Only Mode.</param>
        /// <param name="gpsLatency">The GPS Latency in seconds.</param>
        /// <param name="data">The collection of all data samples.</param>
        /// <param name="sampleRateHz">The data (IMU) sample rate.</param>
        /// <param name="index">The index of the current sample.</param>
        /// <param name="calibrationData">Array of channels to calibrate.</param>
        public override void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, System.Collections.ObjectModel.Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            // If the lock cannot be taken within one second, the sample is skipped: nothing is
            // collected and no output channels are written.
            if (this.calibrationLock.Wait(1000))
            {
                try
                {
                    // Stored before forwarding so that the nested calibration's averaging reads
                    // this sample's rate.
                    this.SampleRateHz = sampleRateHz;
                    this.CheckChannelsAreValid(calibrationData);

                    // In read-only mode nothing is collected, but output channels are still
                    // written using whatever coefficients already exist.
                    if (!readonlymode)
                    {
                        this.RequiredCalibration.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
                    }

                    // Written after the wrapper has seen the sample, so coefficients fitted by the
                    // handler during that call already apply here.
                    this.GetCalibratedData(data[index], calibrationData);
                }
                finally
                {
                    this.calibrationLock.Release();
                }
            }
        }

        /// <summary>
        /// Checks all channels are correct type.
        /// </summary>
        /// <param name="data">Channel values to calibrate.</param>
        protected override void CheckChannelsAreValid(params object[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("calibrationData cannot be null");
            }

            // Only the first three entries are used; extra MelmevoChannel entries pass this check.
            if (data.Length < 3)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("calibrationData must contain at least three Melmevo.DataSource.MelmevoChannel objects.");
                stringBuilder.AppendLine("The first must be vehicle speed.");
                stringBuilder.AppendLine("The second must be wind speed (adjusted for offset).");
                stringBuilder.AppendLine("The third must be wind direction.");
                throw new ArgumentException(stringBuilder.ToString());
            }

            foreach (var channel in data)
            {
                if (!(channel is MelmevoChannel))
                {
                    throw new ArgumentException("calibrationData can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        /// <summary>
        /// Gets the calibrated channel values.
        /// </summary>
        /// <param name="sample">The sample to calibrate.</param>
        /// <param name="data">Channel values to calibrate.</param>
        protected override void GetCalibratedData(Sample sample, params object[] data)
        {
            // The outputs take their names from the second and third entries plus "_wscal" and
            // start as copies of the raw values. When bypassed or not yet calibrated, the raw
            // values are written unchanged.
            var vehicleSpeedChannel = (MelmevoChannel)data[1];
            var windDirectionChannel = (MelmevoChannel)data[2];

            var newWindSpeedChannel = new MelmevoChannel($"{vehicleSpeedChannel.Name}{this.ChannelPostFix}", vehicleSpeedChannel.Value, vehicleSpeedChannel.Units);
            var newWindDirectionChannel = new MelmevoChannel($"{windDirectionChannel.Name}{this.ChannelPostFix}", windDirectionChannel.Value, windDirectionChannel.Units);
            if (this.BypassCalibration || (this.RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                // Direction becomes Ky × (raw − YOffset); for example, Ky = 1 and YOffset = 2 turn
                // a raw 5 into 3.
                if (!this.BypassCalibration)
                {
                    // The speed formula uses the measured direction squared, as WindError does.
                    newWindDirectionChannel.Value = this.Ky * (windDirectionChannel.Value - this.YOffset);
                    // Speed is converted to m/s, shifted by K4, scaled, then converted back.
                    // Example: with Ka = 1, K4 = 0 and K3 = 0 the output equals the input, while
                    // K3 = 0.00053 and a direction of 10 give a factor of 1 − 0.053 = 0.947.
                    newWindSpeedChannel.Value = this.Ka * (vehicleSpeedChannel.Value * SpeedConstants.KilometresPerHourToMetresPerSecond + this.K4) * (1 - this.K3 * Math.Pow(windDirectionChannel.Value, 2)) / SpeedConstants.KilometresPerHourToMetresPerSecond;
                }
            }

            // Lookup uses MelmevoChannel.Equals, so a channel written for an earlier call is
            // updated in place rather than added twice.
            MelmevoChannel modifiableChannel = sample.CanChannels.Channels.Find(x => x.Equals(newWindSpeedChannel));
            if (modifiableChannel == null)
            {
                sample.CanChannels.Channels.Add(newWindSpeedChannel);
            }
            else
            {
                modifiableChannel.Value = newWindSpeedChannel.Value;
            }

            modifiableChannel = sample.CanChannels.Channels.Find(x => x.Equals(newWindDirectionChannel));
            if (modifiableChannel == null)
            {
                sample.CanChannels.Channels.Add(newWindDirectionChannel);
            }
            else
            {
                modifiableChannel.Value = newWindDirectionChannel.Value;
            }
        }

        /// <summary>
        /// Coarse-to-fine search for the Ka that minimises the north error from WindError, with Ky
        /// = Ka^-1.5 and K3 = (Ka − 1) × 0.00053 tied to it. Steps are 0.1, 0.01, 0.001 and 0.0001,
        /// and Ka starts at 0.9, so the first trial is 1.0.
        /// </summary>
        private static void PropCal(List<double>[,,] channelValues, double yOffset, double K4, out double K3, out double Ka, out double Ky)
        {
            // Large starting errors, so a first trial is accepted unless its error exceeds this
            // value. minErrorDelta3 never changes; it is the value minErrorDelta2 falls back to.
            double minErrorDelta3 = 9.999999E+06;
            double minErrorDelta2 = 9.999999E+06;
            double minErrorDelta1 = 9.999999E+06;

            Ka = 0.9;
            Ky = 0;
            K3 = 0;

            double worstCaseNorthStDev, worstCaseEastStDev;

            for (int a = 3; a >= 0; a--)
            {
                double delta = Math.Pow(10, a) / 10000;
                bool terminate = false;
                while (!terminate)
                {
                    Ka = Ka + delta;
                    Ky = 1 / Math.Pow(Ka, 1.5);
                    K3 = (Ka - 1) * 0.00053;
                    WindError(channelValues, yOffset, Ka, Ky, K3, K4, out worstCaseNorthStDev, out worstCaseEastStDev);

                    // When the error rises, Ka steps back two steps to the point before the best
                    // one, and minErrorDelta1 takes that point's error for the next, finer pass.
                    // Example: with step 0.1, trials at 1.0, 1.1 and 1.2 whose error rises at 1.2
                    // leave Ka at 1.0, and the next pass tries 1.01, 1.02 and so on.
                    if (worstCaseNorthStDev > minErrorDelta1)
                    {
                        Ka = Ka - 2.0 * delta;
                        minErrorDelta1 = minErrorDelta2;
                        minErrorDelta2 = minErrorDelta3;
                        terminate = true;
                    }
                    else
                    {
                        minErrorDelta2 = minErrorDelta1;
                        minErrorDelta1 = worstCaseNorthStDev;
                    }
                }
            }
        }

        /// <summary>
        /// Relays the wrapper's events. On a Status change that includes the Calibrated flag, it
        /// fits the coefficients before copying the status onto this object.
        /// </summary>
        private void RequiredCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.RequiredCalibration.PercentComplete):
                    this.SetPercentComplete(this.RequiredCalibration.PercentComplete);
                    break;
                case nameof(this.RequiredCalibration.Status):
                    if ((this.RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                    {
                        this.K4 = this.propMin;
                        // Passes the wrapper's collected values, which Calibrate trims of outliers
                        // in place, and writes the results directly into the fields.
                        Calibrate(this.RequiredCalibration.ChannelValues, this.propMin, out this.YOffset, out this.K3, out this.Ka, out this.Ky);
                    }

                    this.Status = this.RequiredCalibration.Status;
                    break;
                case nameof(this.RequiredCalibration.BiDirectionalRunsComplete):
                case nameof(this.RequiredCalibration.RunsComplete):
                    // Raised again under the same name because this class exposes properties with
                    // those names.
                    this.RaisePropertyChanged(e.PropertyName);
                    break;
                case nameof(this.RequiredCalibration.StartTime):
                    this.RaisePropertyChanged(nameof(this.StartTime));
                    break;
            }
        }

        /// <summary>
        /// Same search as PropCal, but over yOffset with the other coefficients fixed, minimising
        /// the east error. Steps are 1, 0.1, 0.01 and 0.001, starting from −11, so the first trial
        /// is −10.
        /// </summary>
        private static void VaneCal(List<double>[,,] channelValues, double K3, double K4, double Ka, double Ky, out double yOffset)
        {
            double minErrorDelta3 = 9.999999E+06;
            double minErrorDelta2 = 9.999999E+06;
            double minErrorDelta1 = 9.999999E+06;

            yOffset = -11.0;
            double worstCaseNorthStDev, worstCaseEastStDev;
            for (int a = 3; a >= 0; a--)
            {
                double delta = Math.Pow(10, a) / 1000;
                bool terminate = false;
                while (!terminate)
                {
                    yOffset = yOffset + delta;
                    WindError(channelValues, yOffset, Ka, Ky, K3, K4, out worstCaseNorthStDev, out worstCaseEastStDev);

                    if (worstCaseEastStDev > minErrorDelta1)
                    {
                        yOffset = yOffset - 2.0 * delta;
                        minErrorDelta1 = minErrorDelta2;
                        minErrorDelta2 = minErrorDelta3;
                        terminate = true;
                    }
                    else
                    {
                        minErrorDelta2 = minErrorDelta1;
                        minErrorDelta1 = worstCaseEastStDev;
                    }
                }
            }
        }

        /// <summary>
        /// Uses channel averages for each [i, j]: speed s = Ka × (wind in m/s + K4) × (1 − K3 ×
        /// dir²) and angle θ = Ky × (dir − yOffset) degrees. The north term is s·cos θ minus the
        /// vehicle speed in m/s, and the east term is s·sin θ. Each term is summed over j, squared,
        /// and the squares are summed over i. Example: east terms 0.5 and −0.3 for one i add 0.2² =
        /// 0.04.
        /// </summary>
        private static void WindError(List<double>[,,] channelValues, double yOffset, double Ka, double Ky, double K3, double K4, out double north, out double east)
        {
            double degToRad = Maths.DegreeToRadian(1);
            var windSpeed = new double[channelValues.GetLength(0), channelValues.GetLength(1)];
            var cosErrorCompN = new double[channelValues.GetLength(0), channelValues.GetLength(1)];
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    windSpeed[i, j] = Ka * (channelValues[i, j, WindSpeedChannel].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond + K4) * (1 - K3 * Math.Pow(channelValues[i, j, WindDirectionChannel].Average(), 2));
                    // Copied before the cosine is applied so that the sine term starts from the
                    // same magnitude.
                    cosErrorCompN[i, j] = windSpeed[i, j];
                    windSpeed[i, j] *= Math.Cos(degToRad * Ky * (channelValues[i, j, WindDirectionChannel].Average() - yOffset));
                    windSpeed[i, j] = windSpeed[i, j] - channelValues[i, j, VehicleSpeedChannel].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    cosErrorCompN[i, j] *= Math.Sin(degToRad * Ky * (channelValues[i, j, WindDirectionChannel].Average() - yOffset));
                }
            }

            north = 0;
            east = 0;
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                double n = 0, e = 0;
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    n += windSpeed[i, j];
                    e += cosErrorCompN[i, j];
                }

                north += Math.Pow(n, 2);
                east += Math.Pow(e, 2);
            }
        }

        /// <summary>
        /// Collects the in-range values for the wrapper. Its GetCalibratedData writes nothing,
        /// leaving output channels to the outer class.
        /// </summary>
        private class CoastDownCalibration : ConstantSpeedCalibrationBase
        {
            internal CoastDownCalibration(bool legacyMode, Func<double> getSampleRateHz)
            {
                this.CalculateStandardDeviation = true;
                this.MaximumStandardDeviationsFromAverage = 3;
                this.LegacyMode = legacyMode;
                // A delegate rather than a value, so each averaging reads the rate most recently
                // stored by the outer ProcessData.
                this.GetSampleRateHz = getSampleRateHz;
            }

            public override CalibrationSettings Settings
            {
                get
                {
                    return CoastdownWindSpeedCalibrationSettings.Instance;
                }
            }

            protected override void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
            {
                // LegacyMode is read from the settings on every call rather than from the
                // constructor argument, so changing the setting affects the next averaging.
                if (((CoastdownWindSpeedCalibrationSettings)this.Settings).LegacyMode)
                {
                    CoastdownSaeJ2263.CalculateChannelAverageValues(channelValues, this.GetSampleRateHz, ref channelAverageValues);
                }
                else
                {
                    base.CalculateChannelAverageValues(channelValues, ref channelAverageValues);
                }
            }

            protected override void GetCalibratedData(Sample sample, params object[] data)
            {
            }

            private Func<double> GetSampleRateHz
            {
                get;
                set;
            }
        }
    }
}
