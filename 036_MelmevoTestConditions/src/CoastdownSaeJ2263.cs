/*
 * Turns raw coastdown runs into force-versus-speed coefficients for SAE J2263. ReduceRunData
 * collapses each run into one sample per five down-sampled points. Each sample carries mean speed,
 * wind speed, yaw and the speed lost across that span, and AddForceChannel turns that loss into a
 * deceleration force. Solve drops samples with negative speed loss and optionally filters and
 * range-limits them. It fits force by least squares through Mlr, which builds normal equations
 * from the rows CalculateCoefficients fills and passes them to MatrixSolve, then applies
 * temperature, pressure and mass corrections. Most sample stages are lazy iterators, so each
 * Count() or foreach re-runs the chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    public static partial class CoastdownSaeJ2263
    {
        /// <summary>
        /// Polynomial orders of the fit: mechanical force uses powers 0 to MechanicalOrder of
        /// vehicle speed, and aerodynamic force uses powers of yaw up to AirOrder, each multiplied
        /// by wind speed squared.
        /// </summary>
        internal const int MechanicalOrder = 2;
        internal const int AirOrder = 4;
        /// <summary>
        /// With these orders this is 3 mechanical plus 5 aerodynamic unknowns, 8 in all, which is
        /// also the line count MatrixSolve's legacy path accepts and the row count
        /// CalculateCoefficients' CSV indexes directly.
        /// </summary>
        internal const int Terms = MechanicalOrder + 1 + AirOrder + 1;  // mech order + constant + aero order + constant.
        internal const double StandardTemperatureDegreesC = 20.0; // Standard temperature.
        /// <summary>
        /// Reference conditions that Solve corrects results back to, and that GasLaw uses for the
        /// standard density when pressure correction is on.
        /// </summary>
        internal const double StandardPressurekPa = 98.21; // Standard pressure.

        /// <summary>
        /// Exports data in the format required for SAE J2263 calculation. Each run is written to a separate file.
        /// Files in the export folder whose names start with the base file name are deleted first.
        /// </summary>
        /// <param name="folder">Name and path of a folder to save the files to. If the folder doesn't exist it is created.</param>
        /// <param name="runs">For each run a single list contained data for the run, otherwise an empty list.</param>
        /// <param name="windSpeedChannel">The nominal wind speed channel to export. Data is taken from this channel from each run.</param>
        /// <param name="windDirectionChannel">The nominal wind direction channel to export. Data is taken from this channel from each run.</param>
        /// <param name="fileName">Base file name. Runs are exported as the base file name followed by the run number. Defaults to DATA.</param>
        /// <returns><c>true</c> if exported successfully, otherwise <c>false</c>.</returns>
        public static bool ExportToSaeJ2263(string folder, List<IEnumerable<Sample>> runs, MelmevoChannel windSpeedChannel, MelmevoChannel windDirectionChannel, string fileName = "DATA")
        {
            // Any exception is swallowed and reported only as false, whether from IO, a denied
            // delete or the NullReferenceException raised when a sample lacks one of the looked-up
            // channels; files already written for earlier runs stay on disk.
            bool result; try
            {
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder);
                if (files != null && files.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Prefix match on the bare file name, case-sensitive under the current
                        // culture, so with the default DATA both DATA.1 and DATABASE.txt are
                        // removed before new runs are written.
                        if (new FileInfo(files[i]).Name.StartsWith(fileName))
                        {
                            File.Delete(files[i]);
                        }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(folder);
            }

            int runIndex = 1;
            foreach (IEnumerable<Sample> run in runs)
            {
                // runIndex is post-incremented, so the first run goes to DATA.1, the second to
                // DATA.2, and so on.
                using (TextWriter fileWriter = new StreamWriter(Path.Combine(folder, $"{fileName}.{runIndex++}")))
                {
                    IEnumerable<Sample> data = Sample.DownSample(run, 5);
                    foreach (Sample sample in data)
                    {
                        // One tab-separated line per down-sampled point: vehicle speed and wind
                        // speed converted from km/h by KilometresPerHourToMilesPerHour, then wind
                        // direction unchanged, each formatted in the current culture.
                        fileWriter.WriteLine($"{(sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value * SpeedConstants.KilometresPerHourToMilesPerHour).ToString()}\t{(sample.CanChannels.Channels.Find(c => c.Name == windSpeedChannel.Name).Value * SpeedConstants.KilometresPerHourToMilesPerHour).ToString()}\t{(sample.CanChannels.Channels.Find(c => c.Name == windDirectionChannel.Name).Value).ToString()}");
                    }
                }
            }

			result = true;
		} catch { result = false; }
			return result;
        }

        /// <summary>
        /// Lazily reduces one run. Output j averages speed, wind speed and wind direction over
        /// indices 5j-2 to 5j+2, a window centred on 5j. It also adds Speed_delta: the trapezoidal
        /// mean speed over 5(j-1)..5j minus that over 5j..5(j+1). With 26 points, runSampleCount is
        /// 5 and j runs 1 to 4, the last reading up to index 25. Nothing runs until enumeration,
        /// and each enumeration down-samples again.
        /// </summary>
        public static IEnumerable<Sample> ReduceRunData(IEnumerable<Sample> data, MelmevoChannel windSpeedKmh, MelmevoChannel windDirection)
        {
            int sampleRate = 5;

            //SAE J2263 requires the data to be sampled at 5Hz
            List<Sample> samples = Sample.DownSample(data, sampleRate).ToList();

            int maxSpeedSampleSize = samples.Count;
            int intervalSize = sampleRate;
            // Integer division leaves room for the trailing half-window of the last output; fewer
            // than 11 points give last below 1, so nothing is yielded.
            int runSampleCount = (maxSpeedSampleSize - 1) / intervalSize;
            int last = runSampleCount - 1;
            
            for (int j = 1; j <= last; j++)
            {
                double v = 0.0;
                double vr = 0.0;
                double yaw = 0.0;
                // key is 5j - 2 + i, so i from 0 to 4 covers 5j-2 through 5j+2; for j = 1 that is
                // indices 3 to 7.
                int offset = j * intervalSize - 1;
                for (int i = 0; i < intervalSize; i++)
                {   
                    int key = i + offset - 1;
                    v += samples[key].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value;
                    vr += samples[key].CanChannels.Channels.Find(c => c.Equals(windSpeedKmh)).Value;
                    yaw += samples[key].CanChannels.Channels.Find(c => c.Equals(windDirection)).Value;
                }
                // sampleRate and intervalSize are both 5, so dividing by sampleRate gives the mean
                // of the five points summed.
                v /= sampleRate;
                vr /= sampleRate;
                yaw /= sampleRate;

                // Average over the boundaries.
                double v1 = 0.0;
                double v2 = 0.0;
                // Six points per window, start..start+5 and start+5..start+10, with half weight on
                // the end points and division by 5. This is the trapezoidal mean over each
                // five-interval span, and both windows share the point at 5j.
                int start = (j - 1) * sampleRate;
                for (int i = 0; i <= sampleRate; i++)
                {   
                    double weight = (i == 0 || i == sampleRate) ? 0.5 : 1;
                    v1 += samples[i + start].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value * weight / sampleRate;
                    v2 += samples[i + start + sampleRate].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value * weight / sampleRate;
                }
                // Positive when the vehicle slowed: for speed falling steadily by 1 km/h every
                // five points, delta is 1. AddForceChannel multiplies this by mass, and
                // RemoveInvalidDeltaSpeedSamples drops negative values.
                double delta = v1 - v2;
                var standardchannels = new StandardChannels();
                standardchannels.Channels.Add(new MelmevoChannel("Speed", v, VBoxChannel.Speed));
                var channels = new CanChannels();
                channels.Channels.Add(new MelmevoChannel(windSpeedKmh.Name, vr, windSpeedKmh.Units));
                channels.Channels.Add(new MelmevoChannel(windDirection.Name, yaw, windDirection.Units));
                channels.Channels.Add(new MelmevoChannel("Speed_delta", delta));

                // The wind channels are rebuilt from the arguments' Name and Units; Speed_delta is
                // the name AddForceChannel and RemoveInvalidDeltaSpeedSamples search for.
                yield return new Sample(standardchannels, new CalculatedChannels(), channels);
            }
        }

        /// <summary>
        /// Sets the conversion value for psi to kilopascals for the purposes of calculation of J2263 values and converts BaroPressure to kPa
        /// </summary>
        public static void SetConversionFactors()
        {
            // These are writes to static fields on PressureConstants, so every later conversion
            // through them, in this class or elsewhere, uses these values until something
            // overwrites them.
            PressureConstants.PsiToKiloPascal = 6.896141726524148; // Conversion value from SAE J2263.
            PressureConstants.PsiToInHg = 2.0363625355157686; // Conversion value from SAE J2263.
        }

        /// <summary>
        /// Stages run in a fixed order: remove negative Speed_delta samples, optionally solve to
        /// seed Filter, optionally filter, optionally limit ranges, optionally solve again, then
        /// correct and convert. The reported coefficients come from the last solve that ran, so at
        /// least one solve must fill unknown. CdAp is 0 for the standard solver and the known
        /// aerodynamic term for the constrained one.
        /// </summary>
        public static void Solve(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel windDircetion, MelmevoChannel force,
            CoastdownSolverType solverType, double temperatureDegreesC, double pressurekPa, double areaSquareMetres, double dragCoefficient,
            bool checkInitialRequired, bool filterRequired, bool checkLimitsRequired, bool checkFinalRequired, CorrectToStandard correctValues,
            double rollingWeightPounds, double correctedWeightPounds, double testWeightPounds,
            out double aMechKg, out double bMechKgPerKmh, out double cMechKgPerKmhSqr, out double cAeroKgPerKmhSqr, out double cTotalKgPerKmhSqr, out double cD,
            bool legacyMode = false)
        {
            // Calculate coefficients using all data.
            double[] unknown = null;
            // Both factors start at 1, so disabled corrections leave results unchanged;
            // temperatureCorrection scales the mechanical terms and also accumulates the mass
            // ratio.
            double temperatureCorrection = 1.0;
            double pressureCorrection = 1.0;
            double atmosphericDensity;
            ISolver solverOut;
            if (solverType == CoastdownSolverType.Standard)
            {
                solverOut = new StandardSolver();
            }
            else
            {
                solverOut = new ConstrainedSolver();
            }
            // Density in kg/m³ at test conditions; at 20 °C and 98.21 kPa it is about 1.167.
            atmosphericDensity = GasLaw(temperatureDegreesC, pressurekPa);
            RLLogger.GetLogger().LogShortMessage($"J2263 Density = {atmosphericDensity} FrontalArea Sqm = {areaSquareMetres} ");

            // For the constrained solver this is ½·Cd·A·ρ, the force per (m/s)² of wind speed that
            // the given drag coefficient implies; for the standard solver it is 0 and Cd comes
            // from the fit instead.
            double CdAp = solverType == CoastdownSolverType.Standard ? 0.0 : dragCoefficient * areaSquareMetres * atmosphericDensity * 0.5;
            // Each Count() enumerates the whole lazy chain, so every count logged below re-runs
            // removal, filtering and limiting from the source.
            int samplesCount0 = samples.Count();
            samples = RemoveInvalidDeltaSpeedSamples(samples);
            if(samplesCount0 != samples.Count())
                RLLogger.GetLogger().LogShortMessage($"J2263 {samplesCount0 - samples.Count()} invalid delta speed samples removed. Sample count now {samples.Count()}");

            // This solve gives Filter its unknown, and it supplies the reported coefficients when
            // no final solve runs; with checkInitialRequired false, Filter receives null.
            if (checkInitialRequired)
            {
                solverOut.Solve(samples, windSpeedKmh, windDircetion, force, rollingWeightPounds, CdAp, out unknown, legacyMode);
            }
            if (filterRequired)
            {
                int tempcount = samples.Count();
                samples = solverOut.Filter(samples, windSpeedKmh, windDircetion, force, CdAp, unknown);
                if (tempcount != samples.Count()) RLLogger.GetLogger().LogShortMessage($"J2263 Filter removed {tempcount - samples.Count()} samples. Sample count now {samples.Count()}");
            }
            if (checkLimitsRequired)
            {   
                int tempcount = samples.Count();
                // Bounds are inclusive; maxYaw is not passed, so it keeps its default of 20,
                // giving a yaw window of -20 to 20.
                samples = LimitData(samples, windSpeedKmh, windDircetion, minVelocityKmh: 16.09344,
                    maxVelocityKmh: 112.65408, minWindVelocityKmh: 8.04672,
                    maxWindVelocityKmh: 35996.4, minYaw: -20);
                if (tempcount != samples.Count()) RLLogger.GetLogger().LogShortMessage($"J2263 Limit Data removed {tempcount - samples.Count()} samples. Sample count now {samples.Count()}");
            }
            if (checkFinalRequired)
            {
                // The final fit starts from a new solver instance rather than the one used for the
                // first solve.
                if (solverType == CoastdownSolverType.Standard)
                {
                    solverOut = new StandardSolver();
                }
                else
                {
                    solverOut = new ConstrainedSolver();
                }
                solverOut.Solve(samples, windSpeedKmh, windDircetion, force, rollingWeightPounds, CdAp, out unknown, legacyMode);
            }

            if ((correctValues & CorrectToStandard.Temperature) == CorrectToStandard.Temperature)
            {
                // The mechanical terms change by 0.81 % per °C from 20 °C: at 25 °C the factor is
                // 1 + 0.0081 × 5 = 1.0405, and below 20 °C it drops under 1.
                temperatureCorrection *= (1.0 + 0.0081 * (temperatureDegreesC - StandardTemperatureDegreesC));
            }
            if ((correctValues & CorrectToStandard.Pressure) == CorrectToStandard.Pressure)
            {
                // This scales the aerodynamic terms by standard density over test density. At 25
                // °C and 100 kPa it is (298/293) × (98.21/100) ≈ 0.9989. Density is then replaced
                // by the standard value, so cD below is computed against it.
                pressureCorrection *= ((273 + temperatureDegreesC) / (273 + StandardTemperatureDegreesC)) * (StandardPressurekPa / pressurekPa);
                atmosphericDensity = GasLaw(StandardTemperatureDegreesC, StandardPressurekPa);
                RLLogger.GetLogger().LogShortMessage($"J2263 report aero correction = {pressureCorrection}, density = {atmosphericDensity}, area sqm = {areaSquareMetres}");
            }
            if ((correctValues & CorrectToStandard.Mass) == CorrectToStandard.Mass)
            {
                // The mass ratio is folded into temperatureCorrection, so it scales the three
                // mechanical terms but not the aerodynamic ones; 4000 lb corrected over 4200 lb
                // tested gives about 0.952.
                temperatureCorrection *= correctedWeightPounds / testWeightPounds;
            }

            // unknown holds newtons per power of m/s. Dividing by KilogramToNewton gives
            // kilograms-force, and the speed factor converts each power of m/s to km/h: b takes it
            // once, c takes its square.
            aMechKg = unknown[0] * temperatureCorrection / MassConstants.KilogramToNewton;
            bMechKgPerKmh = unknown[1] * temperatureCorrection / MassConstants.KilogramToNewton;
            bMechKgPerKmh = bMechKgPerKmh * SpeedConstants.KilometresPerHourToMetresPerSecond;
            cMechKgPerKmhSqr = unknown[2] * temperatureCorrection / MassConstants.KilogramToNewton;
            cMechKgPerKmhSqr = cMechKgPerKmhSqr * Math.Pow(SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0);
            // Only unknown[3] enters cAero, cTotal and cD; in the standard fit that is the
            // wind-speed-squared term with yaw to the power zero, and the yaw-dependent terms are
            // not reported.
            cAeroKgPerKmhSqr = unknown[3] * pressureCorrection / MassConstants.KilogramToNewton * Math.Pow(SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0);
            cTotalKgPerKmhSqr = (unknown[3] * pressureCorrection + unknown[2] * temperatureCorrection) / MassConstants.KilogramToNewton * Math.Pow(SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0);
            // For the standard solver Cd is unknown[3] / (½ρA) times the pressure correction, with
            // ρ the standard density when pressure correction is on; for the constrained solver
            // the supplied drag coefficient is returned unchanged.
            cD = solverType == CoastdownSolverType.Constrained ? dragCoefficient : unknown[3] / (0.5 * atmosphericDensity * areaSquareMetres) * pressureCorrection;

            RLLogger.GetLogger().LogShortMessage($"aMechKg = {aMechKg}, bMechKgPerKmh = {bMechKgPerKmh}, cMechKgPerKmhSqr = {cMechKgPerKmhSqr}, cAeroKgPerKmhSqr = {cAeroKgPerKmhSqr}, cTotalKgPerKmhSqr = {cTotalKgPerKmhSqr} Cd = {cD}");
        }

        /// <summary>
        /// Lazily sets each sample's force channel to mass times Speed_delta, changing the caller's
        /// sample objects as they are enumerated. If the first sample lacks the channel it is added
        /// to every sample; otherwise it is overwritten in place. Channel positions are looked up
        /// on the first sample only, so all samples must share its layout.
        /// </summary>
        internal static IEnumerable<Sample> AddForceChannel(IEnumerable<Sample> samples, double rollingWeightPounds)
        {                                                              
            // Pounds times 4.448 gives newtons, dividing by gravity gives kilograms, and dividing
            // by 3.6 turns a km/h loss into m/s. If that constant is 9.80665, 3000 lb gives about
            // 378, so a 1 km/h loss becomes about 378 N.
            double weight = rollingWeightPounds * 4.448 / AccelerationConstants.DefaultGToMetresPerSecondSquared / 3.6;
            // Int32.MinValue marks that no lookup has happened yet, distinct from the -1 FindIndex
            // returns when the force channel is absent.
            int forceChannelIndex = Int32.MinValue;
            int speedDeltaChannelIndex = Int32.MinValue;

            foreach (Sample sample in samples)
            {
                if (forceChannelIndex == Int32.MinValue)
                {
					forceChannelIndex = sample.CanChannels.Channels.FindIndex(p => p.Equals(new MelmevoChannel(Sample.ForceChannel.Name, 0.0, Sample.ForceChannel.Units)));
                    speedDeltaChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel("Speed_delta", 0.0)));
                }
                if (forceChannelIndex == -1)
                {
                    sample.CanChannels.Channels.Add(new MelmevoChannel(Sample.ForceChannel.Name, (weight * sample.CanChannels.Channels[speedDeltaChannelIndex].Value), Sample.ForceChannel.Units));
                }
                else
                {
                    sample.CanChannels.Channels[forceChannelIndex].Value = weight * sample.CanChannels.Channels[speedDeltaChannelIndex].Value;
                }
                yield return sample;
            }
        }

        /// <summary>
        /// Each list in channelValues is replaced by its Reduce output, and that list's mean goes
        /// into a newly allocated channelAverageValues. Only a 5 Hz rate is handled. A list with
        /// fewer than 11 values reduces to empty, and Average then throws
        /// InvalidOperationException.
        /// </summary>
        public static void CalculateChannelAverageValues(List<double>[] channelValues, 
                                                         Func<double> GetSampleRateHz, ref double[] channelAverageValues)
        {
            if (GetSampleRateHz != null)
            {
                var sampleRate = GetSampleRateHz();
                if (sampleRate == 5.0)
                {
                    channelAverageValues = new double[channelValues.Length];
                    for (int i = 0; i < channelValues.Length; i++)
                    {
                        channelValues[i] = Reduce(channelValues[i]);
                        channelAverageValues[i] = channelValues[i].Average(); // Get the mean average/ mean of original results.
                    }
                }
                else
                {
                    throw new NotImplementedException("CoastdownSaeJ2263.CalculateChannelAverageValues() - Sample rate other than 5Hz is not currently implemented.");
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(GetSampleRateHz));
            }  
        }

        /// <summary>
        /// Builds the design matrix with one column per sample. Rows 0–2 hold 1, v and v² in m/s;
        /// rows 3–7 hold wind speed² times yaw to the powers 0–4, or 1–5 when CdAp is given. A
        /// sample missing speed, wind speed or yaw is skipped without advancing c, so the trailing
        /// columns stay zero.
        /// </summary>
        internal static void CalculateCoefficients(IEnumerable<Sample> samples, MelmevoChannel windSpeed, MelmevoChannel yaw, int iSize, double? CdAp, 
                                                   out double[,] coefficients)
        {
            coefficients = new double[iSize, samples.Count()];

            //Fill up coefficients array 2D array
            int c = 0;
            int offset = CdAp.HasValue ? 1 : 0;
            StringBuilder csv = new StringBuilder();
            csv.AppendLine("Sample,Speed (km/h),Wind Speed (km/h),WindSpd-Speed,Delta Angle (degree),AMech,BMech,CMech,CAero0,CAero1,CAero2,CAero3,CAero4,CAeroTotal,ForceFromAccel");
            foreach (Sample sample in samples)
            {
                MelmevoChannel vehicleSpeed = sample.StandardChannels.Channels.Find(s => s.StandardChannel == VBoxChannel.Speed);
                MelmevoChannel windSpd = sample.CanChannels.Channels.Find(ch => ch.Equals(windSpeed));
                MelmevoChannel windYaw = sample.CanChannels.Channels.Find(ch => ch.Equals(yaw));
                if (vehicleSpeed != null && windSpd != null && windYaw != null)
                {
                    // Mechanical
                    for (int i = 0; i < MechanicalOrder + 1; i++)
                    {
                        coefficients[i, c] = Math.Pow(vehicleSpeed.Value * SpeedConstants.KilometresPerHourToMetresPerSecond, i);
                    }
                    // Aero
                    for (int i = 0; i < AirOrder + 1; i++)
                    {
                        // With 36 km/h wind (10 m/s) and 2° yaw in the standard case, the row for
                        // i = 2 holds 100 × 2² = 400.
                        coefficients[i + MechanicalOrder + 1, c] = Math.Pow(windSpd.Value * SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0) * Math.Pow(windYaw.Value, i + offset);
                    }
                    MelmevoChannel forceFromAccel = sample.CanChannels.Channels.Find(p => p.Name.Equals(Sample.ForceChannel.Name));

                    // The fixed indices 3 to 7 sum the aerodynamic rows as written above, before
                    // any CdAp overwrite, and match only MechanicalOrder 2 and AirOrder 4.
                    double CAeroTotal = coefficients[3, c] + coefficients[4, c] + coefficients[5, c] + coefficients[6, c] + coefficients[7, c];
                    
                    csv.AppendLine($"{c + 1}," + $"{Math.Round(vehicleSpeed.Value, 3)}," + $"{Math.Round(windSpd.Value, 3)}," + $"{Math.Round(windSpd.Value - vehicleSpeed.Value, 3)}," + $"{Math.Round(windYaw.Value, 3)}," + $"{coefficients[0, c]}," + $"{coefficients[1, c]}," + $"{coefficients[2, c]}," + $"{coefficients[3, c]}," + $"{coefficients[4, c]}," + $"{coefficients[5, c]}," + $"{coefficients[6, c]}," + $"{coefficients[7, c]}," + $"{CAeroTotal}," + $"{forceFromAccel.Value}");

					// The last row gets the known aerodynamic force CdAp·w². With iSize equal to
					// Terms this replaces the highest yaw row, and Mlr's constrained path
					// subtracts row Terms - 1 from measured force.
					if (CdAp.HasValue)
                    {
                        coefficients[iSize - 1, c] = CdAp.Value * Math.Pow(windSpd.Value * SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0);
                    }
                    c++;
                }
            }
             // The CSV is written only if this folder already exists under the common application
             // data folder; otherwise it is built and discarded.
             string sSubDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Melmevo\VBOXTestSuite\SaeJ2263";
             if(Directory.Exists(sSubDir))
             {
                string filepath = sSubDir + @"\CAeroCoEfficients_NormalMode.csv";
                File.WriteAllText(filepath, csv.ToString());   
            }
        }

        /// <summary>
        /// Evaluates the aerodynamic model for one sample: the sum of constants[offset + i]·angle^i
        /// for i from 0 to order, times wind speed squared in m/s. With order 1, constants 2 and
        /// 0.1, 36 km/h and 5°, it gives 100 × (2 + 0.5) = 250.
        /// </summary>
        internal static double Drag(int order, double[] constants, int offset, double windSpeed, double angle)
        {
            double chi = 0.0;
            for (int i = 0; i <= order; i++)
            {
                chi += constants[i + offset] * Math.Pow(angle, i);
            }
            chi = Math.Pow(windSpeed * SpeedConstants.KilometresPerHourToMetresPerSecond, 2.0) * chi;
            return chi;
        }

        /// <summary>
        /// Ideal-gas density ρ = pM/(RT) in kg/m³: pressure is converted to pascals, R is in
        /// J/(kmol·K) and M in kg/kmol, so kmol cancels.
        /// </summary>
        internal static double GasLaw(double temperateureC, double pressurekPa)
        {
            const double gasConstant = 8314.4;
            const double molarMass = 28.964; // Molar mass of dry air.

            return ((pressurekPa * 1000.0) * molarMass) / ((temperateureC + 273.15) * gasConstant);
        }

        /// <summary>
        /// Solves a·x = C for n unknowns. The in-process path runs Gaussian elimination ordered
        /// through o, overwrites a and C, and always returns true. The legacy path writes a and C
        /// to a temp file, runs saecomsolver.vbs under cscript from the assembly's folder, and
        /// reads back the result. It returns false only when no result file appears.
        /// </summary>
        internal static bool MatrixSolve(ref double[,] a, ref double[] C, int n, out double[] x, bool legacyMode)
        {
            bool result = true;
            x = null;
            
            if (legacyMode)
            {
                // Use a VBS script to solve the system of equations.
                x = new double[0]; 

                // The GUID name keeps concurrent solves apart; the script's output is expected at
                // the same path with _result.txt in place of .txt.
                string InputArray = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";

                using (TextWriter fileWriter = new StreamWriter(InputArray))
                {
                    fileWriter.WriteLine($"a[{a.GetLength(0)},{a.GetLength(1)}]");
                    for (int i = 0; i < a.GetLength(0); i++)
                    {
                        for (int j = 0; j < a.GetLength(1); j++)
                        {
                            fileWriter.Write(a[i, j] + " ");
                        }
                        fileWriter.WriteLine();
                    }

                    fileWriter.WriteLine($"C[{C.GetLength(0)}]");
                    for (int i = 0; i < C.GetLength(0); i++)
                    {
                        fileWriter.Write(C[i] + " ");
                    }
                    fileWriter.WriteLine();
                }

                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cscript.exe");
                process.StartInfo.Arguments = $"saecomsolver.vbs {'\"'}{InputArray}{'\"'} {n} {n}";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(CoastdownSaeJ2263)).Location);
                process.Start();
                // The call blocks until the script exits; its exit code is not read, only whether
                // the result file exists.
                process.WaitForExit();

                string OutputArray = InputArray.Remove(InputArray.IndexOf(".txt")) + "_result.txt";
                if (File.Exists(OutputArray))
                {
                    string[] s = File.ReadAllLines(OutputArray);
                    // Any line count other than eight leaves x as the empty array while result
                    // stays true.
                    if (s.Length == 8)
                    {
                        // Output array should have 8 elements
                        x = new double[8];
                        for (int i = 0; i < 8; i++)
                        {
                            x[i] = Convert.ToDouble(s[i]);
                        }
                    }
                    File.Delete(OutputArray);
                }
                else
                {
                    result = false;
                }
                File.Delete(InputArray);
            }
            else
            {

                // o is the row order and s the per-row scale; rows of a and C never move, only
                // their positions in o.
                int[] o = new int[n];
                double[] s = new double[n];

                Order(ref s, ref o, a, n);
                Elim(ref s, ref C, ref a, ref o, n);
                Subst(C, a, o, n, out x);
            }

            return result;
        }

        /// <summary>
        /// Mechanical force for one speed, Σ constants[i]·v^i with v in m/s: constants 100, 2 and
        /// 0.4 at 36 km/h give 100 + 20 + 40 = 160.
        /// </summary>
        internal static double MechDrag(int order, double[] constants, double vehicleSpeed)
        {
            double chi = 0;
            for (int i = 0; i <= order; i++)
            {
                chi += constants[i] * Math.Pow(vehicleSpeed * SpeedConstants.KilometresPerHourToMetresPerSecond, i);
            }
            return chi;
        }

        /// <summary>
        /// Least-squares fit through the normal equations: x[r,k] sums row r times row k of
        /// coefficients over samples, and c[r] sums measured force times row r. The standard path
        /// fits all Terms unknowns; the constrained path fits one fewer after subtracting the known
        /// aerodynamic force in row Terms - 1. samples is enumerated once per term plus once to
        /// count.
        /// </summary>
        internal static bool Mlr(IEnumerable<Sample> samples, double[,] coefficients, MelmevoChannel force, bool isStandard, out double[] unknown, 
                                 bool legacyMode)
        {
            int n = 0;
            int terms = isStandard ? CoastdownSaeJ2263.Terms : CoastdownSaeJ2263.Terms - 1;
            double[,] x = new double[terms, terms];
            double[] c = new double[terms];
            double y;

            n = samples.Count();

            // Only k ≤ r is summed, and each sum is mirrored into both halves because the matrix
            // is symmetric.
            for (int r = 0; r < terms; r++)
            {
                for (int k = 0; k <= r; k++)
                {
                    y = 0;
                    for (int i = 0; i < n; i++)
                    {
                        y += coefficients[r, i] * coefficients[k, i];
                    }
                    x[r, k] = y;
                    x[k, r] = y;
                }

                y = 0;
                int sampleCount = 0;
                foreach (Sample sample in samples)
                {
                    if (isStandard)
                    {
                        y += sample.CanChannels.Channels.Find(ch => ch.Equals(force)).Value * coefficients[r, sampleCount];
                    }
                    else
                    {
                        // Here coefficients[terms, …] is row Terms - 1, the CdAp term that
                        // CalculateCoefficients placed last.
                        y += (sample.CanChannels.Channels.Find(ch => ch.Equals(force)).Value - coefficients[terms, sampleCount]) * coefficients[r, sampleCount];
                    }
                    sampleCount++;
                }
                c[r] = y;
            }

            bool result = CoastdownSaeJ2263.MatrixSolve(ref x, ref c, terms, out unknown, legacyMode);

            return result;
        } // Mlr

        /// <summary>
        /// Forward elimination: for each column k, Pivot picks the working row, and each later row
        /// in o subtracts the multiple of it that cancels column k, with the same step applied to
        /// C. Only columns after k are updated.
        /// </summary>
        private static void Elim(ref double[] s, ref double[] C, ref double[,] a, ref int[] o, int n)
        {
            for (int k = 0; k < n - 1; k++)
            {
                Pivot(s, a, ref o, n, k);
                for (int i = k + 1; i < n; i++)
                {
                    // A zero pivot produces infinity or NaN here, because double division does not
                    // throw.
                    double x = a[o[i], k] / a[o[k], k];
                    for (int j = k + 1; j < n; j++)
                    {
                        a[o[i], j] = a[o[i], j] - x * a[o[k], j];
                    }
                    C[o[i]] = C[o[i]] - x * C[o[k]];
                }
            }
        }

        private static IEnumerable<Sample> LimitData(IEnumerable<Sample> samples, MelmevoChannel windSpeedKmh, MelmevoChannel yaw,
                                                           double minVelocityKmh = 16.09344,
                                                           double maxVelocityKmh = 112.65408,
                                                           double minWindVelocityKmh = 8.04672,
                                                           double maxWindVelocityKmh = 35996.4,
                                                           double minYaw = -20.0,
                                                           double maxYaw = 20.0)
        {
            foreach (Sample sample in samples)
            {
                double temp = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value;
                // Checks are nested, so wind and yaw are read only for samples already inside the
                // speed range; all bounds are inclusive.
                if (temp >= minVelocityKmh && temp <= maxVelocityKmh)
                {
                    temp = sample.CanChannels.Channels.Find(c => c.Equals(windSpeedKmh)).Value;
                    if (temp >= minWindVelocityKmh && temp <= maxWindVelocityKmh)
                    {
                        temp = sample.CanChannels.Channels.Find(c => c.Equals(yaw)).Value;
                        if (temp >= minYaw && temp <= maxYaw)
                        {
                            yield return sample;
                        }
                    }
                }
            }
        } // LimitData.

        /// <summary>
        /// Orders values for use in <see cref="Pivot"/>.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="o"></param>
        /// <param name="a"></param>
        /// <param name="n"></param>
        private static void Order(ref double[] s, ref int[] o, double[,] a, int n)
        {
            // s[i] becomes the largest absolute value in row i, so a row 1, -3, 2 gives 3; o
            // starts as the identity order 0 to n-1.
            for (int i = 0; i < n; i++)
            {
                o[i] = i;
                s[i] = Math.Abs(a[i, 0]);
                for (int j = 1; j < n; j++)
                {
                    if (Math.Abs(a[i, j]) > s[i])
                    {
                        s[i] = Math.Abs(a[i, j]);
                    }
                }
            }
        }//Order finish

        /// <summary>
        /// Among positions k to n-1 of o, picks the row with the largest column-k entry after
        /// division by s[o[k]], and swaps it into position k of o; rows of a stay in place, and
        /// ties keep the earlier position.
        /// </summary>
        private static void Pivot(double[] s, double[,] a, ref int[] o, int n, int k)
        {
            int p = k;
            double big, temp;
            int ok;

            big = Math.Abs(a[o[k], k] / s[o[k]]);

            for (int i = k + 1; i < n; i++)
            {
                temp = Math.Abs(a[o[i], k] / s[o[k]]);
                if (temp > big)
                {
                    big = temp;
                    p = i;
                }
            }
            ok = o[p];
            o[p] = o[k];
            o[k] = ok;
        } // Pivot.

        /// <summary>
        /// Applies ReduceRunData's windowing to one list: output j is the mean of values 5j-2
        /// through 5j+2, for j from 1 to (count - 1) / 5 - 1. Eleven values give one output, the
        /// mean of indices 3 to 7, and fewer than eleven give an empty list.
        /// </summary>
        private static List<double> Reduce(List<double> channelValues)
        {
            List<double> reducedSampleChannelValues = new List<double>();
            int interval_size = 5;
            int max_speed_sample_size = channelValues.Count;
            int run_sample_count = (max_speed_sample_size - 1) / interval_size;

            int last = run_sample_count - 1;
            for (int j = 1; j <= last; j++)
            {
                double v = 0.0;
                int offset = j * interval_size - 1;
                for (int i = 0; i < interval_size; i++)
                {
                    int key = i + offset - 1;
                    v += channelValues[key];
                }
                reducedSampleChannelValues.Add(v / interval_size);
            }

            return reducedSampleChannelValues;
        } // Reduce

        // Remove invalid speed delta samples.
        private static IEnumerable<Sample> RemoveInvalidDeltaSpeedSamples(IEnumerable<Sample> samples)
        {
            // The Speed_delta index is taken from the first sample and reused, so all samples must
            // share its channel layout.
            int speedDeltaChannelIndex = -1;
            foreach (Sample sample in samples)
            {
                if (speedDeltaChannelIndex == -1)
                    speedDeltaChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel("Speed_delta", 0.0)));
                // Keeps samples whose speed did not rise across the span; a delta of exactly zero
                // is kept.
                if (sample.CanChannels.Channels[speedDeltaChannelIndex].Value >= 0.0)
                {
                    yield return sample;
                }
            }
        } // RemoveInvalidDeltaSpeedSamples.

        /// <summary>
        /// Back substitution in o's order: the last unknown is its right-hand side over its
        /// diagonal entry, then each earlier unknown divides what remains of its right-hand side by
        /// its own diagonal entry.
        /// </summary>
        private static void Subst(double[] C, double[,] a, int[] o, int n, out double[] x)
        {
            x = new double[n];

            x[n - 1] = C[o[n - 1]] / a[o[n - 1], n - 1];
            for (int i = n - 2; i >= 0; i--)
            {
                double sum = 0.0;
                for (int j = 1; j < n; j++)
                {
                    sum = sum + a[o[i], j] * x[j];
                }
                x[i] = (C[o[i]] - sum) / a[o[i], i];
            }
        } // Subst.
    }
}
