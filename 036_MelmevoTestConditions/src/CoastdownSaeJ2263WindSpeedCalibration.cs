/*
 * Derives wind-sensor correction terms from coastdown runs and writes corrected wind speed and
 * direction channels onto each sample. One shared instance passes incoming samples to a nested
 * multi-run, bidirectional collector. When that collector reports a calibrated status, the
 * collected sample lists are filtered for outliers. Two coarse-to-fine searches then take turns
 * fitting a scale factor with its derived terms and a direction offset, and the fitted values are
 * applied to every later sample. ClearCalibration and ProcessData share one semaphore, and
 * changing the run count in the settings rebuilds the collector.
 */
using Newtonsoft.Json;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melmevo.TestConditions
{
    public partial class CoastdownSaeJ2263WindSpeedCalibration : Calibration
    {
        private static Calibration instance = new CoastdownSaeJ2263WindSpeedCalibration();
        /// <summary>
        /// Fitted terms used by GetCalibratedData; they are only written by the Status handler
        /// after the collector reports Calibrated.
        /// </summary>
        private double YOffset;
        private double K4;
        /// <summary>
        /// Added, in metres per second, to the averaged wind speed before scaling; the Status
        /// handler copies it into K4 and passes it to Calibrate.
        /// </summary>
        private double propMin = 0.134112;
        private double Ka = 1;
        private double Ky = 1;
        private double K3 = 0;
        /// <summary>
        /// Positions both in the calibration data array and in the third index of the collected
        /// channel arrays, so callers must pass the channels in this order.
        /// </summary>
        internal const int VehicleSpeedChannel = 0;
        internal const int WindSpeedChannel = 1;
        internal const int WindDirectionChannel = 2;
        /// <summary>
        /// Allows one holder at a time; callers wait at most one second and quietly skip their work
        /// if the lock is not granted.
        /// </summary>
        private readonly SemaphoreSlim calibrationLock = new SemaphoreSlim(1);

        private CoastdownSaeJ2263WindSpeedCalibration()
        {
            // The handler is attached before the first clear, so any later change to the run count
            // discards the collected runs and builds a collector sized to the new count.
            legacyMode = true;
            ((CoastdownWindSpeedCalibrationSettings)CoastdownWindSpeedCalibrationSettings.Instance).NumberOfRunsChanged += (s, e) => ClearCalibration();
            // This runs while the static field is still being assigned, so Instance is null here
            // and the bypass flag is not copied onto the first collector.
            ClearCalibration();
        }

        public static Calibration Instance
        {
            get { return instance; }
        }

        
        #region Import Functions

        #endregion

        

        #region Public Functions
        public int BiDirectionalRunsComplete
        {
            get { return RequiredCalibration.BiDirectionalRunsComplete; }
        }

        /// <summary>
        /// Works on the collected lists in place. It takes the mean of the per-cell standard
        /// deviations of wind direction, and in each cell drops every sample whose direction lies
        /// more than three times that mean from the cell's own average. The same position is
        /// removed from every channel, so the channels stay aligned. The scale search and the
        /// offset search then run twice in turn, each using the other's latest result; the first
        /// scale search starts from an offset of zero, and K4 stays fixed throughout.
        /// </summary>
        public static void Calibrate(List<double>[,,] channelValues, double K4, out double yOffset, out double K3, out double Ka, out double Ky)
        {
            Ka = 1;
            yOffset = 0;
            Ky = 1;
            K3 = 0;
            double standard_dev = 0;
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    standard_dev += channelValues[i, j, 2].StdDev();

                }
            }
            standard_dev = standard_dev / (channelValues.GetLength(0) * channelValues.GetLength(1));
            List<int> cleanup = new List<int>();
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    double mean = channelValues[i, j, 2].Average();
                    for (int m = 0; m < channelValues[i, j, 2].Count; m++)
                    {
                        if (Math.Abs(channelValues[i, j, 2][m] - mean) > 3 * standard_dev)
                        {
                            cleanup.Add(m);
                        }
                    }
                    // Indices were collected in ascending order, so removal runs from the end;
                    // removing from the front would shift later positions and delete the wrong
                    // samples.
                    for (int m = cleanup.Count - 1; m >= 0; m--)
                    {
                        for (int n = 0; n < channelValues.GetLength(2); n++)
                        {
                            channelValues[i, j, n].RemoveAt(cleanup[m]);
                        }
                    }
                    cleanup.Clear();
                }
            }

            for (int times = 0; times < 2; times++)
            {
                PropCal(channelValues, yOffset, K4, out K3, out Ka, out Ky);
                // est offset
                VaneCal(channelValues, K3, K4, Ka, Ky, out yOffset);
            }
        }

        /// <summary>
        /// If the lock is not obtained within a second, the call returns without clearing.
        /// Otherwise the handler is detached from the old collector so its later events cannot
        /// change this status. A fresh collector is then built with the current legacy flag and run
        /// count, and it inherits this object's bypass flag.
        /// </summary>
        public override void ClearCalibration()
        {
            bool YN = calibrationLock.Wait(1000);
            if (YN)
            {
                try
                {
                    if (RequiredCalibration != null)
                    {
                        RequiredCalibration.PropertyChanged -= RequiredCalibration_PropertyChanged;
                    }
                    base.ClearCalibration();
                    RequiredCalibration = new MultiRunBiDirectionalCalibration(new CoastDownCalibration(((CoastdownWindSpeedCalibrationSettings)Settings).LegacyMode, GetSampleRateHz, CoastdownWindSpeedCalibrationSettings.Instance),
                        ((CoastdownWindSpeedCalibrationSettings)Settings).NumberOfRuns, false, null);
                    if (Instance != null)
                    {
                        RequiredCalibration.BypassCalibration = Instance.BypassCalibration;
                    }
                    RequiredCalibration.PropertyChanged += RequiredCalibration_PropertyChanged;
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Passes the sample to the collector only when not in read-only mode, then always adds the
        /// corrected or copied channels to the sample at index. A failed channel check throws
        /// inside the try, so the lock is still released. If the lock times out, the sample gets no
        /// new channels.
        /// </summary>
        public override void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, System.Collections.ObjectModel.Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            bool YN = calibrationLock.Wait(1000);
            if (YN)
            {
                try
                {
                    SampleRateHz = sampleRateHz;

                    CheckChannelsAreValid(calibrationData);

                    if (!readonlymode)
                    {
                        RequiredCalibration.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
                    }
                    GetCalibratedData(data[index], calibrationData);
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Requires at least three entries, in the order of the channel constants, and every entry,
        /// including any beyond the third, must be a MelmevoChannel.
        /// </summary>
        protected override void CheckChannelsAreValid(params object[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("calibrationData cannot be null");
            }

            if (data.Length < 3)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("calibrationData must contain at least three Melmevo.DataSource.MelmevoChannel objects.");
                sb.AppendLine("The first must be vehicle speed.");
                sb.AppendLine("The second must be wind speed (adjusted for offset).");
                sb.AppendLine("The third must be wind direction.");
                throw new ArgumentException(sb.ToString());
            }

            foreach (object ch in data)
            {
                if (!(ch is MelmevoChannel))
                {
                    throw new ArgumentException("calibrationData can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }

        /// <summary>
        /// The new channels take the source names plus ChannelPostFix and start with the raw
        /// values, so when calibration is bypassed or not yet complete the output is a plain copy.
        /// </summary>
        protected override void GetCalibratedData(Sample sample, params object[] data)
        {
            MelmevoChannel wind_speed_channel = (MelmevoChannel)data[WindSpeedChannel];
            MelmevoChannel wind_direction_channel = (MelmevoChannel)data[WindDirectionChannel];

            // Create calibrated wind speed and direction channels
            MelmevoChannel newWindSpeedChannel = new MelmevoChannel(wind_speed_channel.Name + ChannelPostFix, wind_speed_channel.Value, wind_speed_channel.Units);
            MelmevoChannel newWindDirectionChannel = new MelmevoChannel(wind_direction_channel.Name + ChannelPostFix, wind_direction_channel.Value, wind_direction_channel.Units);

            // Update Value
            if ((BypassCalibration) || ((RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated))
            {
                if (!BypassCalibration)
                {
                    // Direction has the fitted offset subtracted and is then scaled by Ky. Speed
                    // is converted to m/s, has K4 added, and is multiplied by Ka and by a
                    // quadratic term in the uncorrected direction before being converted back.
                    // Example with Ka=1, K4=0, K3=0.0001 and a 10 degree reading: the factor is 1
                    // - 0.0001 × 100 = 0.99, so 20 km/h becomes 19.8 km/h.
                    newWindDirectionChannel.Value = Ky * (wind_direction_channel.Value - YOffset);
                    newWindSpeedChannel.Value = Ka * ((wind_speed_channel.Value * SpeedConstants.KilometresPerHourToMetresPerSecond) + K4) * (1 - K3 * Math.Pow(wind_direction_channel.Value, 2)) / SpeedConstants.KilometresPerHourToMetresPerSecond;
                }
            }

            // Overwrite any existing calibrated wind speed channel or add a new one
            MelmevoChannel channel = sample.CanChannels.Channels.Find(x => x.Equals(newWindSpeedChannel));
            // Matching uses MelmevoChannel.Equals against the suffixed channel, so reprocessing a
            // sample updates the value instead of adding a duplicate.
            if (channel == null)
            {
                sample.CanChannels.Channels.Add(newWindSpeedChannel);
            }
            else
            {
                channel.Value = newWindSpeedChannel.Value;
            }

            // Overwrite any existing calibrated wind direction channel or add a new one
            channel = sample.CanChannels.Channels.Find(x => x.Equals(newWindDirectionChannel));
            if (channel == null)
            {
                sample.CanChannels.Channels.Add(newWindDirectionChannel);
            }
            else
            {
                channel.Value = newWindDirectionChannel.Value;
            }
        }

        /// <summary>
        /// Returns the current status unchanged; the fit itself runs from the collector's Status
        /// notification.
        /// </summary>
        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data)
        {
            return status;
        }

        /// <summary>
        /// Searches Ka upward from 0.9 in steps of 0.1, 0.01, 0.001 and 0.0001. At each trial it
        /// derives Ky as Ka to the power -1.5 and K3 as (Ka - 1) × 0.00053, and scores the trial by
        /// the first WindError output. When a trial scores worse than the one before, Ka goes back
        /// two steps and the next finer step continues from there. Example: if trials 1.0, 1.1 and
        /// 1.2 show the error rising at 1.2, Ka returns to 1.0 and the 0.01 steps resume at 1.01.
        /// The returned Ky and K3 are those computed at the last trial.
        /// </summary>
        private static void PropCal(List<double>[,,] channelValues, double yOffset, double K4, out double K3, out double Ka, out double Ky)
        {
            // catch2 holds the latest accepted error and catch3 the one before it, and the large
            // start value lets the first trial through for any smaller error. After a step back,
            // catch2 becomes the error of the point returned to.
            double catch1 = 9999999, catch2 = catch1, catch3 = catch1;
            Ka = 0.9;
            Ky = 0;
            K3 = 0;
            for (int i = 3; i >= 0; i--)
            {
                double step = Math.Pow(10, i) / 10000;
                bool False = false;
                while (!False)
                {
                    Ka += step;
                    Ky = 1 / Math.Pow(Ka, 1.5);
                    K3 = (Ka - 1) * 0.00053;
                    double west, east;
                    WindError(channelValues, yOffset, Ka, Ky, K3, K4, out west, out east);
                    if (west > catch2)
                    {
                        Ka = Ka - 2 * step;
                        catch2 = catch3;
                        catch3 = catch1;
                        False = true;
                    }
                    else
                    {
                        catch3 = catch2;
                        catch2 = west;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards progress and selected property names. On a Status change that includes
        /// Calibrated, it sets K4 to PropMin and refits every term from the collector's channel
        /// values before publishing the status, so listeners that see Calibrated find the fitted
        /// terms already in place.
        /// </summary>
        private void RequiredCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PercentComplete":
                    SetPercentComplete(RequiredCalibration.PercentComplete);
                    break;
                case "Status":
                    if ((RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                    {
                        K4 = propMin;
                        Calibrate(RequiredCalibration.ChannelValues, propMin, out YOffset, out K3, out Ka, out Ky);
                    }
                    Status = RequiredCalibration.Status;
                    break;
                case "BiDirectionalRunsComplete":
                case "RunsComplete":
                case "StartTime":
                    RaisePropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Runs the same stepped search as PropCal, but over the direction offset. It starts at -11
        /// with steps of 1, 0.1, 0.01 and 0.001, is scored by the second WindError output, and
        /// holds the other terms fixed.
        /// </summary>
        private static void VaneCal(List<double>[,,] channelValues, double K3, double K4, double Ka, double Ky, out double yOffset)
        {
            double catch1 = 9999999, catch2 = catch1, catch3 = catch1;
            yOffset = -11;
            for (int j = 3; j >= 0; j--)
            {
                double step = Math.Pow(10, j) / 1000;
                bool False = false;
                while (!False)
                {

                    yOffset += step;
                    double west, east;
                    WindError(channelValues, yOffset, Ka, Ky, K3, K4, out west, out east);
                    if (east > catch2)
                    {
                        yOffset = yOffset - 2 * step;
                        catch2 = catch3;
                        catch3 = catch1;
                        False = true;
                    }
                    else
                    {
                        catch3 = catch2;
                        catch2 = east;
                    }
                }
            }
        }

        /// <summary>
        /// For each cell it averages the channels, converts the wind reading to m/s, adds K4, and
        /// applies Ka and the quadratic direction term. It then splits that airspeed by the angle
        /// Ky × (direction - yOffset) in degrees: the cosine part minus vehicle speed gives the
        /// first residual, and the sine part gives the second. Within each first index the
        /// residuals are summed over the second index before squaring, so cells of opposite sign
        /// can cancel; for example, residuals 0.5 and -0.3 in one row give 0.2² = 0.04. Both
        /// outputs are zero when there are no cells.
        /// </summary>
        private static void WindError(List<double>[,,] channelValues, double yOffset, double Ka, double Ky, double K3, double K4, out double north, out double east)
        {
            double radian = Maths.DegreeToRadian(1);

            double[,] E_1 = new double[channelValues.GetLength(0), channelValues.GetLength(1)];
            double[,] N_2 = new double[channelValues.GetLength(0), channelValues.GetLength(1)];
            double N_1, E_2;
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    E_1[i, j] = Ka * ((channelValues[i, j, WindSpeedChannel].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond) + K4) * (1 - K3 * Math.Pow(channelValues[i, j, WindDirectionChannel].Average(), 2));
                    N_2[i, j] = E_1[i, j];
                    E_1[i, j] = (E_1[i, j] * Math.Cos(radian * Ky * (channelValues[i, j, WindDirectionChannel].Average() - yOffset))) - channelValues[i, j, VehicleSpeedChannel].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    N_2[i, j] = N_2[i, j] * Math.Sin(radian * Ky * (channelValues[i, j, WindDirectionChannel].Average() - yOffset));
                }
            }
            north = 0;
            east = 0;
            for (int i = 0; i < channelValues.GetLength(0); i++)
            {
                N_1 = 0;
                E_2 = 0;
                for (int j = 0; j < channelValues.GetLength(1); j++)
                {
                    N_1 += E_1[i, j];

                    E_2 += N_2[i, j];

                }
                north += Math.Pow(N_1, 2);
                east += Math.Pow(E_2, 2);
            }
        }

        internal partial class CoastDownCalibration : ConstantSpeedCalibrationBase
        {
            private CalibrationSettings settings;

            /// <summary>
            /// Sets the collector to flag samples more than three standard deviations from the
            /// average, and keeps the sample-rate callback for the legacy averaging path.
            /// </summary>
            internal CoastDownCalibration(bool legacyMode, Func<double> getSampleRateHz, CalibrationSettings settings)
            {
                CalculateStandardDeviation = true;
                MaximumStandardDeviationsFromAverage = 3;
                this.LegacyMode = legacyMode;
                this.GetSampleRateHz = getSampleRateHz;
                this.settings = settings;
            }

            public override CalibrationSettings Settings
            {
                get
                {
                    return settings;
                }
            }

            /// <summary>
            /// Uses the shared J2263 averaging routine, which needs the sample rate, when
            /// legacyMode is set; otherwise it uses the base averaging.
            /// </summary>
            protected override void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
            {
                if (legacyMode)
                {
                    CoastdownSaeJ2263.CalculateChannelAverageValues(channelValues, GetSampleRateHz, ref channelAverageValues);
                }
                else
                {
                    base.CalculateChannelAverageValues(channelValues, ref channelAverageValues);
                }
            }

            /// <summary>
            /// Left empty so the collector adds no channels; the outer class writes the corrected
            /// ones.
            /// </summary>
            protected override void GetCalibratedData(Sample sample, params object[] data)
            {
            }

            private Func<double> GetSampleRateHz { get; set; }
        }
        #endregion

        #region Properties
        public double? LastDirectionOneHeading
        {
            // Returns the collector's first-direction heading whether or not calibration is
            // complete.
            get { return RequiredCalibration == null || RequiredCalibration.DirectionOneHeading == null ? default(double?) : RequiredCalibration.DirectionOneHeading; }
        }

        public double? DirectionOneHeading
        {
            // Unlike LastDirectionOneHeading, returns null until this object's status includes
            // Calibrated.
            get { return ((status & TestStatus.Calibrated) != TestStatus.Calibrated) || RequiredCalibration == null ? default(double?) : RequiredCalibration.DirectionOneHeading; }
        }

        public int RunsComplete
        {
            get { return RequiredCalibration.RunsComplete; }
        }

        /// <summary>
        /// Appended to source channel names to form the corrected channel names, and also used to
        /// find channels written earlier.
        /// </summary>
        public override string ChannelPostFix
        {
            get { return "_wscal"; }
        }

        public override CalibrationSettings Settings
        {
            get
            {
                // Always returns the shared settings object, which ClearCalibration casts to read
                // the legacy flag and the run count.
                return CoastdownWindSpeedCalibrationSettings.Instance;
            }
        }
        
        public override Tuple<double, double>[] StartTimes
        {
            get
            {
                return RequiredCalibration.StartTimes;
            }
        }

        public override Tuple<double, double>[] EndTimes
        {
            get
            {
                return RequiredCalibration.EndTimes;
            }
        }

        private MultiRunBiDirectionalCalibration RequiredCalibration { get; set; }

        private double SampleRateHz { get; set; }

        /// <summary>
        /// Given to the collector as a callback, so it reads the rate stored by the latest
        /// ProcessData call rather than a value fixed at construction.
        /// </summary>
        private double GetSampleRateHz()
        {
            return SampleRateHz;
        }

        /// <summary>
        /// A new value takes effect at the next fit; terms already fitted keep the old K4.
        /// </summary>
        public double PropMin
        {
            get { return propMin; }
            set { propMin = value; }
        }

        public override double? StartTime
        {
            get { return RequiredCalibration.StartTime; }
        }

        public override double? EndTime
        {
            get { return RequiredCalibration.EndTime; }
        }
        #endregion
    }
}
