using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Optimization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Performs both upwind and downwind coastdown tests to determine three correction factors for
    /// wind speed and two correction factors for direction.
    /// </summary>
    /// <param name="data">Calibration data must be a collection of 
    /// <see cref="Melmevo.DataSource.MelmevoChannel"/> objects contining vehicle speed, wind speed and wind direction.</param>
    public partial class CoastdownWLTPWindSpeedAndDirectionCalibration : Calibration
    {
        #region Properties (public)

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        [Browsable(false)]
        public static Calibration Instance => instance;

        /// <summary>
        /// Read-only, post-fix applied to the end of the calibrated channel name.
        /// </summary>
        public override string ChannelPostFix => "_wltpcal";

        /// <summary>
        /// Gets the <see cref="Melmevo.TestConditions.CalibrationSettings"/> object containing the criteria used to perform calibration.
        /// </summary>
        public override CalibrationSettings Settings => CoastdownWLTPWindSpeedAndDirectionCalibrationSettings.Instance;

        /// <summary>
        /// Paired-run collector created by ClearCalibration; it gathers opposite-direction runs at
        /// each target speed and reports completion through PropertyChanged.
        /// </summary>
        private MultiRunBiDirectionalCalibration RequiredCalibration { get; set; }
        private double SampleRateHz { get; set; }

        /// <summary>
        /// Passed as a delegate to CoastDownCalibration so the inner calibration reads the rate set
        /// by the latest ProcessData call, not the rate when it was built.
        /// </summary>
        private double GetSampleRateHz()
        {
            return SampleRateHz;
        }

        /// <summary>
        /// Gets the number of completed bi-directional passes.
        /// </summary>
        public int BiDirectionalRunsComplete => RequiredCalibration.BiDirectionalRunsComplete;

        /// <summary>
        /// Gets the number of completed passes.
        /// </summary>
        public int RunsComplete => RequiredCalibration.RunsComplete;

        /// <summary>
        /// Implementation of <see cref="Melmevo.TestConditions.Calibration"/>.
        /// </summary>
        public override Tuple<double, double>[] StartTimes => RequiredCalibration.StartTimes;

        /// <summary>
        /// Implementation of <see cref="Melmevo.TestConditions.Calibration"/>.
        /// </summary>
        public override Tuple<double, double>[] EndTimes => RequiredCalibration.EndTimes;
        #endregion

        #region Properties (public calculated)

        /// <summary>
        /// Theta_0, as per 5.4.3.1.2 of WLTP test procedure.  This value is the yaw misadjustment constant.
        /// </summary>
        public double Theta0 => this.θ0;

        /// <summary>
        /// Ka, as per 5.4.3.1.2 of WLTP test procedure.  This value is the coefficient of variation of wind speed measurement.
        /// </summary>
        public double Ka => this.ka;

        /// <summary>
        /// Ky, as per 5.4.3.1.2 of WLTP test procedure. This value is the coefficient of variation of wind direction measurement.
        /// </summary>
        public double Ky => this.ky;

        /// <summary>
        /// Ku, as per 5.4.3.1.2 of WLTP test procedure. The value is the coefficient of drag as a function of vehicle speed.
        /// </summary>
        public double Ku => this.ku;
        /// <summary>
        /// Kr, as per 5.4.3.1.2 of WLTP test procedure.  The value is the head/tailwind measurement error.
        /// </summary>
        public double Kr => this.kr;
        /// <summary>
        /// Read-only, gets the direction 1 heading of the last measurement run.  Used for displaying the likeley wind direction
        /// when the measurement heading is not aligned with the wind direction.
        /// </summary>
        public double? LastDirectionOneHeading => this.RequiredCalibration?.DirectionOneHeading;

        /// <summary>
        /// Read-only, gets the target speed of the current measurement run.
        /// </summary>
        public double? CurrentTargetSpeed => this.RequiredCalibration?.CurrentTargetSpeed;

        #endregion

        #region Methods (public)

        /// <summary>
        /// Implementation of <see cref="Melmevo.TestConditions.Calibration"/>.
        /// </summary>
        public override void ClearCalibration()
        {
            // If the lock is not obtained within one second, the clear is skipped silently and the
            // previous RequiredCalibration stays in place.
            if (calibrationLock.Wait(1000))
            {
                try
                {
                    if (this.RequiredCalibration != null)
                    {
                        // Unhook the old collector before replacing it, so a discarded instance
                        // can no longer trigger Calibrate or status changes on this object.
                        this.RequiredCalibration.PropertyChanged -= RequiredCalibration_PropertyChanged;
                    }
                    base.ClearCalibration();

                    var targetSpeeds = ((CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)Settings).TargetSpeedsKmh;

                    // A fresh collector is built on every clear, so the target speeds are re-read
                    // from settings here; changes to TargetSpeedsKmh take effect only after
                    // ClearCalibration.
                    RequiredCalibration = new MultiRunBiDirectionalCalibration(new CoastDownCalibration(GetSampleRateHz, CoastdownWLTPWindSpeedAndDirectionCalibrationSettings.Instance), 0, false, targetSpeeds);
                    if (Instance != null)
                    {
                        // Carries the shared instance's bypass flag into the new collector, so a
                        // clear does not reset bypass mode.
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

        private void RequiredCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RequiredCalibration.PercentComplete):
                    SetPercentComplete(RequiredCalibration.PercentComplete);
                    break;
                case nameof(RequiredCalibration.Status):
                    // Any status containing the Calibrated flag triggers a full refit from the
                    // collected channel values before Status is propagated, so listeners see
                    // Calibrated only after the factors are set.
                    if ((RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                    {
                        if ((RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
                        {
                            Calibrate(RequiredCalibration.ChannelValues);
                        }
                    }
                    // Status is mirrored after Calibrate returns; GetCalibratedData checks the
                    // collector's status, not this one.
                    Status = RequiredCalibration.Status;
                    break;
                case nameof(RequiredCalibration.BiDirectionalRunsComplete):
                case nameof(RequiredCalibration.RunsComplete):
                    // Run counters are forwarded under their own names because this class exposes
                    // matching properties.
                    base.RaisePropertyChanged(e.PropertyName);
                    break;
                case nameof(RequiredCalibration.StartTime):
                    base.RaisePropertyChanged(nameof(RequiredCalibration.StartTime));
                    break;
            }
        }

        /// <summary>
        /// Passes the inputted data to the corresponding calibration.
        /// </summary>
        /// <param name="sessionkey">The key to the database where the session is stored</param>
        /// <param name="vboxType">The type of VBox the file came from</param>
        /// <param name="readonlymode"></param>
        /// <param name="gpsLatency">The amount of time that must elapse before the vehicle is considered to be stopped</param>
        /// <param name="data">The calibration data collection used to provide input to individual calibration types.  
        /// All objects in the Collection will typically be <see cref="Melmevo.DataSource.MelmevoChannel"/> objects,
        /// representing the entirety of the measured input for the relevant computation of the given calibration type.</param>
        /// <param name="sampleRateHz"></param>
        /// <param name="index"></param>
        /// <param name="calibrationData"></param>
        public override void ProcessData(string sessionkey, VBoxType vboxType, bool readonlymode, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, params object[] calibrationData)
        {
            if (calibrationLock.Wait(1000))
            {
                try
                {
                    // Stored before the collector runs so GetSampleRateHz returns this call's rate
                    // during processing.
                    SampleRateHz = sampleRateHz;
                    // Validation comes before any processing, so a malformed channel array throws
                    // before the collector or the sample is touched.
                    CheckChannelsAreValid(calibrationData);

                    if (!readonlymode)
                    {
                        // In read-only mode no new run data is collected, but the current factors
                        // are still applied to the sample below.
                        RequiredCalibration.ProcessData(sessionkey, vboxType, readonlymode, gpsLatency, data, sampleRateHz, index, calibrationData);
                    }
                    // Runs on every call, so each sample gets the "_wltpcal" channels even before
                    // calibration completes, carrying the raw values until then.
                    GetCalibratedData(data[index], calibrationData);
                }
                finally
                {
                    calibrationLock.Release();
                }
            }
        }
        protected override void CheckChannelsAreValid(params object[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("calibrationData cannot be null");
            }
            // Order is fixed: index 0 vehicle speed, 1 wind speed, 2 wind direction. Extra
            // channels pass this check and are collected by the base class too.
            if (data.Length < 3)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("calibrationData must contain at least three Melmevo.DataSource.MelmevoChannel objects.");
                builder.AppendLine("The first must be vehicle speed.");
                builder.AppendLine("The second must be wind speed (adjusted for offset).");
                builder.AppendLine("The third must be wind direction.");

                throw new ArgumentException(builder.ToString());
            }

            foreach (object item in data)
            {
                if (!(item is MelmevoChannel))
                {
                    throw new ArgumentException("calibrationData can only contain objects of type Melmevo.DataSource.MelmevoChannel");
                }
            }
        }
        protected override void GetCalibratedData(Sample sample, params object[] data)
        {
            MelmevoChannel windSpeed = (MelmevoChannel)data[1];
            MelmevoChannel windDirection = (MelmevoChannel)data[2];
            MelmevoChannel newWindSpeedChannel = new MelmevoChannel(windSpeed.Name + this.ChannelPostFix, windSpeed.Value, windSpeed.Units);
            MelmevoChannel newWindDirectionChannel = new MelmevoChannel(windDirection.Name + this.ChannelPostFix, windDirection.Value, windDirection.Units);

            // Uncalibrated and not bypassed: the new channels keep the raw values. Bypassed: raw
            // values too, since the correction below runs only when not bypassed.
            if ((this.BypassCalibration == true) || (this.RequiredCalibration.Status & TestStatus.Calibrated) == TestStatus.Calibrated)
            {
                if (this.BypassCalibration == false)
                {
                    // Direction is corrected first because the speed correction uses the corrected
                    // angle. Example: ky 1.02, θ0 2, reading 10 gives 1.02 × 8 = 8.16.
                    newWindDirectionChannel.Value = ky * (windDirection.Value - θ0);
                    // Speed is converted to m/s before adding kr, which is stored in m/s, then
                    // converted back. The angle is squared in degrees as stored, not radians.
                    newWindSpeedChannel.Value = ka * (((windSpeed.Value * SpeedConstants.KilometresPerHourToMetresPerSecond) + kr) * (1 - ku * Math.Pow(newWindDirectionChannel.Value, 2))) / SpeedConstants.KilometresPerHourToMetresPerSecond;
                }
            }

            // Match uses MelmevoChannel.Equals; an existing calibrated channel is updated in
            // place so repeated processing of a sample does not add duplicates.
            MelmevoChannel tempChannel = sample.CanChannels.Channels.Find(x => x.Equals(newWindSpeedChannel));
            if (tempChannel == null)
            {
                sample.CanChannels.Channels.Add(newWindSpeedChannel);
            }
            else
            {
                tempChannel.Value = newWindSpeedChannel.Value;
            }

            tempChannel = sample.CanChannels.Channels.Find(x => x.Equals(newWindDirectionChannel));
            if (tempChannel == null)
            {
                sample.CanChannels.Channels.Add(newWindDirectionChannel);
            }
            else
            {
                tempChannel.Value = newWindDirectionChannel.Value;
            }
        }

        #endregion

        #region Methods (private)

        /// <summary>
        /// Indexes are [pair, direction 0 or 1, channel], with channels 0 vehicle speed, 1 wind
        /// speed, 2 wind direction. The lists are trimmed in place, so outlier samples are removed
        /// from the collector's data too.
        /// </summary>
        private void Calibrate(List<double>[,,] channelValues)
        {
            double stdDev = 0;
            for (int runNumber = 0; runNumber < channelValues.GetLength(0); runNumber++)
            {
                for (int run = 0; run < channelValues.GetLength(1); run++)
                {
                    // One mean of per-run direction standard deviations is used as the outlier
                    // threshold for every run.
                    stdDev += channelValues[runNumber, run, 2].StdDev(); // Wind direction std dev.
                }
            }
            stdDev /= channelValues.GetLength(0) * channelValues.GetLength(1);

            List<int> samplesToRemove = new List<int>();

            for (int runNumber = 0; runNumber < channelValues.GetLength(0); runNumber++)
            {
                for (int run = 0; run < channelValues.GetLength(1); run++)
                {
                    double average = channelValues[runNumber, run, 2].Average(); // Wind direction average.
                    for (int sample = 0; sample < channelValues[runNumber, run, 2].Count; sample++)
                    {
                        // Indexes are added in ascending order within a run, which the reverse
                        // removal below relies on.
                        if (Math.Abs(channelValues[runNumber, run, 2][sample] - average) > 3 * stdDev)
                        {
                            samplesToRemove.Add(sample);
                        }
                    }

                    // We need to remove at the end and go from high to low.  Don't want to accidentally screw up
                    // any indexes.
                    for (int removeIndex = samplesToRemove.Count - 1; removeIndex >= 0; removeIndex--)
                    {
                        // The same index is removed from every channel so speed, wind speed and
                        // direction stay aligned sample for sample.
                        for (int channel = 0; channel < channelValues.GetLength(2); channel++)
                        {
                            channelValues[runNumber, run, channel].RemoveAt(samplesToRemove[removeIndex]);
                        }
                    }

                    // Reset per run because the indexes refer to this run's lists only.
                    samplesToRemove.Clear();
                }
            }

            CoastdownWLTPWindSpeedAndDirectionCalibrationSettings myConfig = (CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)CoastdownWLTPWindSpeedAndDirectionCalibrationSettings.Instance;

            // ComputeKrFromVehicleSpeedVaCorrelation uses regression instead of methodological fit. It still needs to find Ka* so it uses
            // regression to do so and can provide it as an out parameter.
            double calculatedKr;
            // A manual Kr, in m/s per its setting description, skips the regression entirely; the
            // regression's ka* output is discarded either way.
            if (myConfig.ManualKrValue.HasValue == true)
            {
                calculatedKr = myConfig.ManualKrValue.Value;
            }
            else
            {
                ComputeKrFromVehicleSpeedVaCorrelation(channelValues, out double outKa, out calculatedKr);
            }

            // kr is now known, so we go onto finding ka, θ0, ku and ky.  We use a nested function as an optimiser
            // treats all parameters as variables and so having kr as a variable means it tries to perform
            // ComputeKrFromVehicleSpeedVaCorrelation on every loop iteration, which is unnecessary.
            Func<Vector<double>, double> LongitudinalErrorOptimiser = (Vector<double> v) =>
            {
                double θ0 = v[0];
                double ka = v[1];
                double ky = v[2];
                double ku = v[3];

                return CalculateLongitudinalError(channelValues, θ0, ka, ky, ku, calculatedKr);
            };

            Func<Vector<double>, double> LateralErrorOptimiser = (Vector<double> v) =>
            {
                double θ0 = v[0];

                // This closure captures the ka, ky, ku and kr fields, not the longitudinal result,
                // so it reads whatever those fields hold when the lateral minimiser runs, which is
                // after they are assigned below.
                return CalculateLateralError(channelValues, θ0, ka, ky, ku, kr);
            };

            Func<Vector<double>, Vector<double>> LongitudinalGradienFunc = v => NumericalGradient(LongitudinalErrorOptimiser, v);
            Func<Vector<double>, Vector<double>> LateralGradienFunc = v => NumericalGradient(LateralErrorOptimiser, v);

            // Each fit starts from the fixed initial values (θ0 0, ka 1, ky 1, ku 0), not from the
            // previous result.
            var x0 = Vector<double>.Build.DenseOfArray(new[] { initialθ0, initialKa, initialKy, initialKu });

            var objectiveFunction = ObjectiveFunction.Gradient(LongitudinalErrorOptimiser, LongitudinalGradienFunc);
            var lateralObjectiveFunction = ObjectiveFunction.Gradient(LateralErrorOptimiser, LateralGradienFunc);

            // Nelder-Mead uses only function values; the gradient functions are wrapped into the
            // objective but not needed by this minimiser.
            var Minimiser = new NelderMeadSimplex(0.001, 2000);

            var result = Minimiser.FindMinimum(objectiveFunction, x0);

            // Kr must be set before the lateral fit because the lateral closure reads the kr
            // field.
            kr = calculatedKr;
            double theta0 = result.MinimizingPoint[0];
            ka = result.MinimizingPoint[1];
            ky = result.MinimizingPoint[2];
            ku = result.MinimizingPoint[3];
            var x1 = Vector<double>.Build.DenseOfArray(new[] { theta0 });
            var lateralMinimiser = new NelderMeadSimplex(0.001, 2000);
            var lateralFindMin = lateralMinimiser.FindMinimum(lateralObjectiveFunction, x1);
            // θ0 from the longitudinal fit only seeds the lateral fit; the lateral minimum
            // replaces it, while ka, ky and ku stay from the longitudinal fit.
            θ0 = lateralFindMin.MinimizingPoint[0];
        }

        /// <summary>
        /// Central difference per component. The step scales with the value with a 1e-8 floor, e.g.
        /// x 5 gives h 0.0005 and zero gives h 1e-8.
        /// </summary>
        private static Vector<double> NumericalGradient(
            Func<Vector<double>, double> f,
            Vector<double> x,
            double eps = 1e-3)
        {
            Vector<double> grad = Vector<double>.Build.Dense(x.Count);

            for (int i = 0; i < x.Count; i++)
            {
                double xi = x[i];
                double h = Math.Max(1e-8, 1e-4 * Math.Abs(xi));

                Vector<double> xPlus = x.Clone();
                xPlus[i] = xi + h;

                Vector<double> xMinus = x.Clone();
                xMinus[i] = xi - h;

                grad[i] =
                    (f(xPlus) - f(xMinus)) / (2 * h);
            }

            return grad;
        }
        /// <summary>
        /// Implements formulae CA 25333/018/A00.
        /// </summary>
        /// <param name="channelValues"></param>
        /// <param name="ka_star"></param>
        /// <param name="kr"></param>
        public static void ComputeKrFromVehicleSpeedVaCorrelation(
            List<double>[,,] channelValues,
            out double ka_star,
            out double kr)
        {
            // One regression point per bidirectional pair, so at least two pairs with distinct Cg
            // are needed or the slope denominator below is zero.
            int N = channelValues.GetLength(0);
            // PAIRWISE AVERAGED DATA
            List<(double va_avg, double Cg)> Data =
                new List<(double va_avg, double Cg)>(N);

            for (int i = 0; i < N; i++)
            {

                double V1 = channelValues[i, 0, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                double θw1_obs = channelValues[i, 0, 2].Average();
                // Mean direction is taken in degrees, then converted; averages are plain
                // arithmetic, with no wrap at 0/360.
                double θw1_rad = θw1_obs * AngleConstants.DegreeToRadians;
                double no1 = channelValues[i, 0, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                double V2 = channelValues[i, 1, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                double θw2_obs = channelValues[i, 1, 2].Average();
                double θw2_rad = θw2_obs * AngleConstants.DegreeToRadians;
                double no2 = channelValues[i, 1, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                // -------------------------------------------------
                // (5.4.3.1.3.2.3.1)  Cg
                // -------------------------------------------------
                double term1 = V1 * Math.Sin(θw1_rad);
                double term2 = V2 * Math.Sin(θw2_rad);
                double term3 = V1 * Math.Cos(θw1_rad);
                double term4 = V2 * Math.Cos(θw2_rad);
                double Cg_num;
                
                double denom = term1 + term2;
                // Near-zero crossflow would blow up the weighted form, so below 0.1 m/s the two
                // longitudinal components are simply averaged.
                if (Math.Abs(denom) < 0.1)          // crude and blunt: just use averages if the cross terms are too small.
                {
                    Cg_num = 0.5 * (term3 + term4);
                }
                else
                {
                    Cg_num = (term3 * term2 + term4 * term1) / denom;
                }

                // -------------------------------------------------
                // (5.4.3.1.3.2.3.2)  va_avg
                // -------------------------------------------------
                double va_avg = 0.5 * (no1 + no2);

                Data.Add((va_avg, Cg_num));
            }

            // -----------------------------------------------------
            // (5.4.3.1.3.2.3.3)  linear regression
            // -----------------------------------------------------
            double Sx = 0;
            double Sy = 0;
            double Sxy = 0;
            double Sxx = 0;

            int M = Data.Count;

            foreach (var pt in Data)
            {
                Sx += pt.Cg;
                Sy += pt.va_avg;
                Sxy += pt.Cg * pt.va_avg;
                Sxx += pt.Cg * pt.Cg;
            }

            // Least-squares slope with Cg as x and mean vehicle speed as y. Example: points (10,
            // 11) and (20, 21) give slope 1 and intercept 1.
            ka_star = (M * Sxy - Sx * Sy) / (M * Sxx - Sx * Sx);  // (5.4.3.1.3.2.3.4)
            kr = (Sy - ka_star * Sx) / M;                         // (5.4.3.1.3.2.3.5)
            // The intercept is kept in m/s, the unit GetCalibratedData and the error sums add kr to
            // (5.4.3.1.3.2.3.6).
        }
        private static double CalculateLongitudinalError(List<double>[,,] channelValues, double thetaO, double ka,
            double ky, double ku, double kr)
        {
            // Out-of-range parameters return MaxValue, which works as a hard wall for Nelder-Mead:
            // ku 0 to 0.1, θ0 within ±10, ka 0.9 to 1.1, ky 0.8 to 1.2.
            if (ku < 0 || ku > 0.1) return double.MaxValue;
            if (thetaO < -10 || thetaO > 10) return double.MaxValue;

            // These limits taken from WLTP.
            if (0.9 > ka || 1.1 < ka) return double.MaxValue;
            if (0.8 > ky || 1.2 < ky) return double.MaxValue;
 
            // This method is equivalent to formula:
            // CA25333/018/A00 (5.4.3.1.3.2).
            // It's specifically designed to be
            // passed into the Nelder-Mead calibration solver.
            double deviationLongSquaredSum = 0;

            for (int runNumber = 0; runNumber < channelValues.GetLength(0); runNumber++)
            {
                double valueAtEverySample;
                double ChanuDirN1;

                double Vva_devided_by_kph_to_ms_N = channelValues[runNumber, 0, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                double Vθw_no_units_N = channelValues[runNumber, 0, 2].Average();
                double VVeh_devided_by_kph_to_ms_N = channelValues[runNumber, 0, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                // Direction 0 subtracts θ0 while direction 1 adds it, so a yaw offset moves the
                // two opposite runs in opposite senses.
                double Uθw_N = ky * (Vθw_no_units_N - thetaO);
                double Uva_N = ka * (Vva_devided_by_kph_to_ms_N + kr) * (1 - ku * Math.Pow(Uθw_N, 2));
                /// <remarks>
                /// Instantaneous Cg = CvaLong1 - VVeh.
                /// </remarks>
                double CvaLongN = Uva_N * Math.Cos(Uθw_N * AngleConstants.DegreeToRadians);
                double ChanLongN1 = CvaLongN - VVeh_devided_by_kph_to_ms_N;
                double CvaLatN = Uva_N * Math.Sin(Uθw_N * AngleConstants.DegreeToRadians);


                double Vva_devided_by_kph_to_ms_Nprimus_One = channelValues[runNumber, 1, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                double Vθw_no_units_Nprimus_One = channelValues[runNumber, 1, 2].Average();
                double VVeh_devided_by_kph_to_ms_Nprimus_One = channelValues[runNumber, 1, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                double Uθw_One_Nprimus_N = ky * (Vθw_no_units_Nprimus_One + thetaO);
                double Uva_Nprimus_One = ka * (Vva_devided_by_kph_to_ms_Nprimus_One + kr) * (1 - ku * Math.Pow(Uθw_One_Nprimus_N, 2));
                /// <remarks>
                /// Instantaneous Cg = CvaLongP1 - VVeh.
                /// </remarks>
                double CvaLongP1 = Uva_Nprimus_One * Math.Cos(Uθw_One_Nprimus_N * AngleConstants.DegreeToRadians);
                double ChanLongN1_Nprimus_One = CvaLongP1 - VVeh_devided_by_kph_to_ms_Nprimus_One;
                double CvaLatP1 = Uva_Nprimus_One * Math.Sin(Uθw_One_Nprimus_N * AngleConstants.DegreeToRadians);

                ChanuDirN1 = (VVeh_devided_by_kph_to_ms_N + VVeh_devided_by_kph_to_ms_Nprimus_One) / 2;
                // The two runs have opposite headings, so their longitudinal residuals should
                // cancel; their sum squared is the error for this pair.
                valueAtEverySample = ChanLongN1_Nprimus_One + ChanLongN1;

                deviationLongSquaredSum += Math.Pow(valueAtEverySample, 2);
            }

            return deviationLongSquaredSum;
        }
        /// <summary>
        /// Implements formula CA25333/018/A00 (5.4.3.1.3.4) on page 167.
        /// </summary>
        /// <param name="channelValues"></param>
        /// <param name="thetaO"></param>
        /// <param name="ka"></param>
        /// <param name="ky"></param>
        /// <param name="ku"></param>
        /// <param name="kr"></param>
        /// <returns></returns>
        private static double CalculateLateralError(List<double>[,,] channelValues, double thetaO, double ka,
            double ky, double ku, double kr)
        {
            // Only θ0 is bounded here because it is the only parameter this fit varies.
            if (thetaO < -10 || thetaO > 10) return double.MaxValue;
            try
            {
                double deviationLatSquaredSum = 0;

                for (int runNumber = 0; runNumber < channelValues.GetLength(0); runNumber++)
                {
                    double ChanLatN1_nprime1, ChanuDirN1;

                    double Vva_devided_by_kph_to_ms_N = channelValues[runNumber, 0, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    double Vθw_no_units_N = channelValues[runNumber, 0, 2].Average();
                    double VVeh_devided_by_kph_to_ms_N = channelValues[runNumber, 0, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                    double Uθw_N = ky * (Vθw_no_units_N - thetaO);
                    double Uva_N = ka * (Vva_devided_by_kph_to_ms_N + kr) * (1 - ku * Math.Pow(Uθw_N, 2));
                    /// <remarks>
                    /// Instantaneous Cg = CvaLong1 - VVeh.
                    /// </remarks>
                    double CvaLongN = Uva_N * Math.Cos(Uθw_N * AngleConstants.DegreeToRadians);
                    double CvaLatN = Uva_N * Math.Sin(Uθw_N * AngleConstants.DegreeToRadians);


                    double Vva_devided_by_kph_to_ms_Nprimus_One = channelValues[runNumber, 1, 1].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;
                    double Vθw_no_units_Nprimus_One = channelValues[runNumber, 1, 2].Average();
                    double VVeh_devided_by_kph_to_ms_Nprimus_One = channelValues[runNumber, 1, 0].Average() * SpeedConstants.KilometresPerHourToMetresPerSecond;

                    double Uθw_One_Nprimus_N = ky * (Vθw_no_units_Nprimus_One + thetaO);
                    double Uva_Nprimus_One = ka * (Vva_devided_by_kph_to_ms_Nprimus_One + kr) * (1 - ku * Math.Pow(Uθw_One_Nprimus_N, 2));
                    /// <remarks>
                    /// Instantaneous Cg = CvaLongP1 - VVeh.
                    /// </remarks>
                    double CvaLongP1 = Uva_Nprimus_One * Math.Cos(Uθw_One_Nprimus_N * AngleConstants.DegreeToRadians);
                    double CvaLatP1 = Uva_Nprimus_One * Math.Sin(Uθw_One_Nprimus_N * AngleConstants.DegreeToRadians);

                    ChanuDirN1 = (VVeh_devided_by_kph_to_ms_N + VVeh_devided_by_kph_to_ms_Nprimus_One) / 2;
                    // Crosswind components of opposite runs should cancel, so the squared sum
                    // measures remaining lateral error.
                    ChanLatN1_nprime1 = CvaLatP1 + CvaLatN;

                    deviationLatSquaredSum += Math.Pow(ChanLatN1_nprime1, 2);
                }

                return deviationLatSquaredSum;
            }
            catch (Exception)
            {
                // Any exception scores as zero, the lowest possible error, which the minimiser
                // will favour.
                return 0.0d;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Single-permit semaphore shared by ClearCalibration and ProcessData; both give up after
        /// one second rather than block.
        /// </summary>
        private SemaphoreSlim calibrationLock = new SemaphoreSlim(1);
        private double θ0 = 0;
        private double initialθ0 = 0;
        private double ka = 1;
        private double initialKa = 1;
        private double ky = 1;
        private double initialKy = 1;
        private double ku = 0;
        private double initialKu = 0;
        private double kr = 0;
        /// <summary>
        /// Created eagerly at type load; Instance always returns this object, although the public
        /// constructor still allows others.
        /// </summary>
        private static Calibration instance = new CoastdownWLTPWindSpeedAndDirectionCalibration();

        #endregion

        #region Constructor (Singleton class)

        /// <summary>
        /// Constructor.
        /// </summary>
        public CoastdownWLTPWindSpeedAndDirectionCalibration()
        {
        }

        #endregion

        internal partial class CoastDownCalibration : ConstantSpeedCalibrationBase
        {
            CalibrationSettings settings;
            internal CoastDownCalibration(Func<double> getSampleRateHz, CalibrationSettings settings)
            {
                // Outlier settings for the base calibration; the three-sigma trim in Calibrate is
                // applied separately on the paired data.
                CalculateStandardDeviation = true;
                MaximumStandardDeviationsFromAverage = 3;
                GetSampleRateHz = getSampleRateHz;
                this.settings = settings;
            }

            public override CalibrationSettings Settings => settings;

            protected override void CalculateChannelAverageValues(List<double>[] channelValues, ref double[] channelAverageValues)
            {
                base.CalculateChannelAverageValues(channelValues, ref channelAverageValues);
            }

            /// <summary>
            /// Left empty so this inner calibration only collects values; the outer class writes
            /// the calibrated channels.
            /// </summary>
            protected override void GetCalibratedData(Sample sample, params object[] data)
            {
            }

            private Func<double> GetSampleRateHz { get; set; }
        }
    }
}
