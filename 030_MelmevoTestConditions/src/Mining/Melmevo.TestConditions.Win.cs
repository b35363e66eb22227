/*
 * Turns one vehicle cycle, running from a start line to a dump line to an end line, into results.
 * CycleResult derives the loaded, empty and total times and distances from those three lines and
 * hands three CycleCalculationData sets to TxPHHelper, which returns a CycleTxPHResult holding a
 * TxPHAxleResult for the front axle, the rear axle and any extra axles. TxPHCalculations gives
 * per-axle TxPH figures from tyre load and average speed. CorrectedTxPH scales a TxPH by
 * tyre-based factors or by distance and temperature factors (K1, K2), and can log each input and
 * factor through TxPHHelper.LogData. Site and SiteList test whether a point lies inside one of
 * several polygons, and the two default configuration classes hold minimum-move speeds, timer
 * intervals and timer instances for other code to read.
 */
namespace Melmevo.TestConditions.Mining
{
    using Melmevo.DataSource;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    
    
    /// <summary>
    /// Snapshot of one cycle whose derived values are all set in the constructor; only DayCount,
    /// DumpDayCount and LoadSiteTime have public setters and can change afterwards.
    /// </summary>
    public class CycleResult : ITestResult
    {
        /// <summary>
        /// All three lines are dereferenced, so none may be null. Nothing checks that start, dump
        /// and end are in time order, so a dump line earlier than the start line gives a negative
        /// TimeLoaded. The speed arguments are stored as given and are not recomputed from distance
        /// and time.
        /// </summary>
        internal CycleResult(LineResult startofCycle, LineResult dumpInfo, LineResult endofCycle, double maximumCycleSpeedKmh, double maximumLoadedSpeedKmh, double averageSpeedKmh, double loadedAverageSpeedKmh, double emptyAverageSpeedKmh, IWeightDistribution weightDistribution, double ambientTemperatureDegreesC, System.Nullable<double> loadSiteTime=default(System.Nullable<double>))
        {
            // StartTime and DumpTime take each line's UtcTimeIncludingDayCount, while DayCount and
            // DumpDayCount are set to 0 here.
            this.StartTime = startofCycle.UtcTimeIncludingDayCount;
            this.DayCount = 0;
            // A null loadSiteTime becomes 0 seconds because GetValueOrDefault returns 0 for a null
            // double.
            this.LoadSiteTime = ((TimeSeconds)(loadSiteTime.GetValueOrDefault()));
            // Rebuilds the start line as a new LineResult. Its time is StartTime, and its earlier
            // time is StartTime minus TimeBetweenTestLines. Its distance and speed are each paired
            // with that value minus the matching between-lines delta. Its channels go into a new
            // Collection, and the last argument is 0. The dump and end lines below are rebuilt the
            // same way.
            this.StartOfTest = new LineResult(((double)(this.StartTime)), new System.Nullable<double>(((double)(this.StartTime)) - ((double)(startofCycle.TimeBetweenTestLines))), ((double)(this.StartTime)), ((double)(startofCycle.DistanceTravelled)), new System.Nullable<double>(((double)(startofCycle.DistanceTravelled)) - ((double)(startofCycle.DistanceBetweenLines))), ((double)(startofCycle.SpeedKmh)), new System.Nullable<double>(((double)(startofCycle.SpeedKmh)) - ((double)(startofCycle.SpeedKmhBetweenLines))), startofCycle.Description, new System.Collections.ObjectModel.Collection<MelmevoChannelResult>(startofCycle.RequiredChannels), 0);
            this.DumpTime = dumpInfo.UtcTimeIncludingDayCount;
            this.DumpDayCount = 0;
            this.DumpInformation = new LineResult(((double)(this.DumpTime)), new System.Nullable<double>(((double)(this.DumpTime)) - ((double)(dumpInfo.TimeBetweenTestLines))), ((double)(this.DumpTime)), ((double)(dumpInfo.DistanceTravelled)), new System.Nullable<double>(((double)(dumpInfo.DistanceTravelled)) - ((double)(dumpInfo.DistanceBetweenLines))), ((double)(dumpInfo.SpeedKmh)), new System.Nullable<double>(((double)(dumpInfo.SpeedKmh)) - ((double)(dumpInfo.SpeedKmhBetweenLines))), dumpInfo.Description, new System.Collections.ObjectModel.Collection<MelmevoChannelResult>(dumpInfo.RequiredChannels), 0);
            this.EndTime = endofCycle.UtcTimeIncludingDayCount;
            this.EndOfTest = new LineResult(((double)(this.EndTime)), new System.Nullable<double>(((double)(this.EndTime)) - ((double)(endofCycle.TimeBetweenTestLines))), ((double)(this.EndTime)), ((double)(endofCycle.DistanceTravelled)), new System.Nullable<double>(((double)(endofCycle.DistanceTravelled)) - ((double)(endofCycle.DistanceBetweenLines))), ((double)(endofCycle.SpeedKmh)), new System.Nullable<double>(((double)(endofCycle.SpeedKmh)) - ((double)(endofCycle.SpeedKmhBetweenLines))), endofCycle.Description, new System.Collections.ObjectModel.Collection<MelmevoChannelResult>(endofCycle.RequiredChannels), 0);
            this.AmbientTemperatureAtCycleStartDegreesC = ambientTemperatureDegreesC;
            // Phase durations are differences of the three boundary times. For example, start 1000
            // s, dump 1600 s and end 2500 s give 600 s loaded, 900 s empty and a 1500 s TestTime.
            this.TimeLoaded = ((TimeSeconds)(((double)(this.DumpTime)) - ((double)(this.StartTime))));
            this.TimeEmpty = ((TimeSeconds)(((double)(EndTime)) - ((double)(DumpTime))));
            this.TestTime = ((TimeSeconds)(((double)(EndTime)) - ((double)(StartTime))));
            // Distances are differences of the lines' cumulative DistanceTravelled, so loaded plus
            // empty equals the total up to floating-point rounding. For example, 2000, 5500 and
            // 9000 m give 3500 m loaded, 3500 m empty and 7000 m in all.
            this.DistanceTravelled = ((DistanceMetres)(((double)(endofCycle.DistanceTravelled)) - ((double)(startofCycle.DistanceTravelled))));
            this.DistanceTravelledLoaded = ((DistanceMetres)(((double)(dumpInfo.DistanceTravelled)) - ((double)(startofCycle.DistanceTravelled))));
            this.DistanceTravelledEmpty = ((DistanceMetres)(((double)(endofCycle.DistanceTravelled)) - ((double)(dumpInfo.DistanceTravelled))));
            this.AverageSpeedKmh = ((SpeedKilometresPerHour)(averageSpeedKmh));
            this.EmptyAverageSpeedKmh = ((SpeedKilometresPerHour)(emptyAverageSpeedKmh));
            this.LoadedAverageSpeedKmh = ((SpeedKilometresPerHour)(loadedAverageSpeedKmh));
            this.MaximumCycleSpeedKmh = ((SpeedKilometresPerHour)(maximumCycleSpeedKmh));
            this.MaximumLoadedSpeedKmh = ((SpeedKilometresPerHour)(maximumLoadedSpeedKmh));
            // Each CycleCalculationData pairs one phase's average speed with its distance and
            // duration. The three sets are passed to CalculateTxPh by position as total, loaded,
            // empty, so swapping them would swap the phases in the result.
            CycleCalculationData totalData = new CycleCalculationData(((double)(this.AverageSpeedKmh)), ((double)(this.DistanceTravelled)), ((double)(this.TestTime)));
            CycleCalculationData loadedData = new CycleCalculationData(((double)(this.LoadedAverageSpeedKmh)), ((double)(this.DistanceTravelledLoaded)), ((double)(this.TimeLoaded)));
            CycleCalculationData emptyData = new CycleCalculationData(((double)(this.EmptyAverageSpeedKmh)), ((double)(this.DistanceTravelledEmpty)), ((double)(this.TimeEmpty)));
            // This depends on every speed, distance and time assigned above, so it has to stay the
            // last step of the constructor.
            this.TxPH = TxPHHelper.CalculateTxPh(totalData, loadedData, emptyData, weightDistribution, ambientTemperatureDegreesC);
        }
        
        /// <summary>
        /// Date and Time that the cycle started.
        /// Specified in Seconds.
        /// </summary>
        public TimeSeconds StartTime
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Date and Time that the cycle was dumped.
        /// Specifined in seconds.
        /// </summary>
        public TimeSeconds DumpTime
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Date and Time that the cycle ended.
        /// Specified in seconds.
        /// </summary>
        public TimeSeconds EndTime
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Ambient temperature when the cycle began.
        /// </summary>
        public double AmbientTemperatureAtCycleStartDegreesC
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The average cycle speed (in km/h).
        /// </summary>
        public SpeedKilometresPerHour AverageSpeedKmh
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Day cound at cycle start.
        /// </summary>
        public uint DayCount
        {
            // Set to 0 by the constructor; only an outside caller changes it.
            get;
            set;
        }
        
        /// <summary>
        /// Day count at dump.
        /// </summary>
        public uint DumpDayCount
        {
            get;
            set;
        }
        
        /// <summary>
        /// The distance in metres covered by the cycle.
        /// </summary>
        public DistanceMetres DistanceTravelled
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Distance in metres whilst empty.
        /// </summary>
        public DistanceMetres DistanceTravelledEmpty
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Distance in metres whilst loaded.
        /// </summary>
        public DistanceMetres DistanceTravelledLoaded
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Information at the dump time.
        /// </summary>
        public LineResult DumpInformation
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The average cycle speed when empty (in km/h).
        /// </summary>
        public SpeedKilometresPerHour EmptyAverageSpeedKmh
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Information at the end of the cycle.
        /// </summary>
        public LineResult EndOfTest
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Retrieves a list of LineResults regarding the cycle.
        /// </summary>
        public ReadOnlyCollection<LineResult> LineResults
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The time the vehicle spent at the load site.
        /// </summary>
        public TimeSeconds LoadSiteTime
        {
            // Starts as the constructor's optional loadSiteTime, or 0 when that was null.
            get;
            set;
        }
        
        /// <summary>
        /// The average cycle speed when loaded (in km/h).
        /// </summary>
        public SpeedKilometresPerHour LoadedAverageSpeedKmh
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The maximum speed in km/h of the cycle.
        /// </summary>
        public SpeedKilometresPerHour MaximumCycleSpeedKmh
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The maximum speed when loaded in km/h.
        /// </summary>
        public SpeedKilometresPerHour MaximumLoadedSpeedKmh
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Information at the start of the cycle.
        /// </summary>
        public LineResult StartOfTest
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The time between the start and the end of the cycle.
        /// </summary>
        public TimeSeconds TestTime
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Flag that is true after having crosses a line when post resets are enabled.
        /// </summary>
        public bool TestWasReset
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Time empty.
        /// </summary>
        public TimeSeconds TimeEmpty
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Time Loaded.
        /// </summary>
        public TimeSeconds TimeLoaded
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Retrieves a list of ValidationResults regarding the cycle.
        /// </summary>
        public ReadOnlyCollection<ValidationResult> ValidationErrors
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The TxPH for this cycle.
        /// </summary>
        public CycleTxPHResult TxPH
        {
            get;
            private set;
        }
    }
    
    /// <summary>
    /// Stateless correction helpers. Each internal method has a public overload that chooses the
    /// TxPHHelper log file and labels the entry with a run number.
    /// </summary>
    public static class CorrectedTxPH
    {
        /// <summary>
        /// Multiplies the tyre's TkPH by four factors: return distance, ambient temperature by
        /// section width, maximum loaded speed and tyre type. It then optionally logs the inputs
        /// and factors, and returns the product, divided by 1.459 when Tyre.HasImperialUnit is set.
        /// errorMessage is an empty string unless the radial speed warning was added.
        /// </summary>
        internal static double Bridgestone(Tyre tyre, double maximumReturnDistanceMetres, double ambientTemperatureDegreesC, double maximumLoadedSpeedKmh, string fileName, string identifier, string identifierValue, System.Nullable<TimeSeconds> cycleStartTime, bool log, out string errorMessage)
        {
            System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
            double revisedTxPH = tyre.TkPH;
            double returnDistanceCorrection;
            // Only return distances under 5000 m get a factor above 1. For example, 4000 m gives
            // 1.12, while anything from 5000 m upwards, including above 16000 m, gives 1.
            if ((maximumReturnDistanceMetres > 16000))
            {
                returnDistanceCorrection = 1;
            }
            else
            {
                if ((maximumReturnDistanceMetres < 5000))
                {
                    returnDistanceCorrection = 1.12;
                }
                else
                {
                    returnDistanceCorrection = 1;
                }
            }
            double maxSpeedCorrection;
            // A radial tyre above 65 km/h is not derated. Instead the resource warning text is
            // appended to the error message and the factor stays 1.
            if (((maximumLoadedSpeedKmh > 65) 
                        && (tyre.Construction == TyreConstruction.Radial)))
            {
                maxSpeedCorrection = 1;
                if ((errorBuilder.Length > 0))
                {
                    errorBuilder.AppendLine();
                }
                errorBuilder.Append(Melmevo.TestConditions.Resources.BridgestoneCorrectionMaximumSpeedExceeded);
            }
            else
            {
                // A bias tyre above 50 km/h is scaled by 50 divided by the speed, so 62.5 km/h
                // gives 0.8. A bias tyre at or below 50 km/h, or a radial tyre at or below 65
                // km/h, keeps 1.
                if (((tyre.Construction == TyreConstruction.Bias) 
                            && (50 < maximumLoadedSpeedKmh)))
                {
                    maxSpeedCorrection = (50 / maximumLoadedSpeedKmh);
                }
                else
                {
                    maxSpeedCorrection = 1;
                }
            }
            double tyreTypeCorrection;
            // Tyres flagged Is2A_LS get a fixed factor of 0.8.
            if (tyre.Is2A_LS)
            {
                tyreTypeCorrection = 0.8;
            }
            else
            {
                tyreTypeCorrection = 1;
            }
            // Chooses a per-degree coefficient from section width and construction. Below 27 it is
            // 0.006 for bias and 0.01 otherwise; above 30 it is 0.005 for bias and 0.009
            // otherwise. Widths from 27 to 30 inclusive keep 0, so their temperature factor
            // becomes exactly 1.
            double tyreTemperatureCorrection = 0;
            if ((tyre.SectionWidth < 27))
            {
                if ((tyre.Construction == TyreConstruction.Bias))
                {
                    tyreTemperatureCorrection = 0.006;
                }
                else
                {
                    tyreTemperatureCorrection = 0.01;
                }
            }
            else
            {
                if ((30 < tyre.SectionWidth))
                {
                    if ((tyre.Construction == TyreConstruction.Bias))
                    {
                        tyreTemperatureCorrection = 0.005;
                    }
                    else
                    {
                        tyreTemperatureCorrection = 0.009;
                    }
                }
            }
            // Turns the coefficient into a factor centred on 38 °C. A radial tyre narrower than 27
            // gives 1 + 0.01 × (38 − 28) = 1.1 at 28 °C and 0.9 at 48 °C.
            tyreTemperatureCorrection = (1 
                        + (tyreTemperatureCorrection 
                        * (38 - ambientTemperatureDegreesC)));
            // Worked example: TkPH 1000, a 4000 m return (1.12), a temperature factor of 1.1, a
            // radial tyre at 60 km/h (1) and no 2A_LS flag (1) give 1232.
            revisedTxPH = (tyre.TkPH 
                        * returnDistanceCorrection 
                        * tyreTemperatureCorrection 
                        * maxSpeedCorrection 
                        * tyreTypeCorrection);
            errorMessage = errorBuilder.ToString();
            if (log)
            {
                // Log rows in order: the identifier, the inputs, three of the factors, the error
                // text and the result. The temperature factor is not among them.
                List<Tuple<string, string>> data = new List<Tuple<string, string>> {
                        new Tuple<string, string>(identifier, identifierValue),
                        new Tuple<string, string>("Basic tyre txPH", tyre.TkPH.ToString()),
                        new Tuple<string, string>("Tyre construction", tyre.Construction.ToString()),
                        new Tuple<string, string>("Return dist.", maximumReturnDistanceMetres.ToString()),
                        new Tuple<string, string>("Max loaded speed", maximumLoadedSpeedKmh.ToString()),
                        new Tuple<string, string>("Ambient temp.", ambientTemperatureDegreesC.ToString()),
                        new Tuple<string, string>("Return Distance Correction", returnDistanceCorrection.ToString()),
                        new Tuple<string, string>("Speed Correction", maxSpeedCorrection.ToString()),
                        new Tuple<string, string>("2A-LS Correction", tyreTypeCorrection.ToString()),
                        new Tuple<string, string>("Error", errorMessage),
                        new Tuple<string, string>("Revised TkPH", revisedTxPH.ToString())};
                // The start-time row goes in at index 1. The UTC row is inserted at index 0
                // afterwards, so the final order is the formatted UTC time, the identifier, the
                // cycle start time, then the remaining rows.
                if (cycleStartTime.HasValue)
                {
                    data.Insert(1, new Tuple<string, string>("Cycle start time", cycleStartTime.Value.ToString(TimeUnit.UkTime)));
                }
                // When the identifier is exactly "UTC time", identifierValue must parse as a
                // double in the current culture. Otherwise double.Parse throws, and the method
                // neither logs nor returns.
                if (string.Equals(identifier, "UTC time"))
                {
                    data.Insert(0, new Tuple<string, string>("dd:hh:mm:ss.ss", new TimeSeconds(double.Parse(identifierValue)).ToString(TimeUnit.UkTimeIncludingDayCount)));
                }
                TxPHHelper.LogData(fileName, data);
            }
            // The unit conversion runs after logging, so the logged Revised TkPH is always the
            // unconverted value.
            if (Tyre.HasImperialUnit)
            {
                return (revisedTxPH / 1.459);
            }
            return revisedTxPH;
        }
        
        /// <summary>
        /// Labels the log entry "Run number". It always supplies a cycle start time, so with
        /// logging on the start-time row is always written. Logging is on unless the caller passes
        /// false.
        /// </summary>
        public static double Bridgestone(Tyre tyre, double maximumReturnDistanceMetres, double ambientTemperatureDegreesC, double maximumLoadedSpeedKmh, int runNumber, TimeSeconds cycleStartTime, out string errorMessage, bool log = true)
        {
            return CorrectedTxPH.Bridgestone(tyre, maximumReturnDistanceMetres, ambientTemperatureDegreesC, maximumLoadedSpeedKmh, Melmevo.TestConditions.Mining.TxPHHelper.BridgestoneCorrectionsFile, "Run number", runNumber.ToString(), cycleStartTime, log, out errorMessage);
        }
        
        /// <summary>
        /// Returns inputTxPh × K1(totalDistanceMetres) × K2(averageCycleSpeedKmh,
        /// ambientTemperatureDegreesC). The axle text, weight distribution, loaded flag and period
        /// values are only written to the log and never change the result.
        /// </summary>
        internal static double Michelin(double inputTxPh, double averageCycleSpeedKmh, double totalDistanceMetres, double ambientTemperatureDegreesC, string axle, string identifier, string identifierValue, System.Nullable<TimeSeconds> cycleStartTime, string fileName, IWeightDistribution weightDistribution, System.Nullable<bool> isLoaded, double periodAverageSpeed, double periodDistanceTravelled, double periodActualTime, bool log)
        {
            double k1 = K1(totalDistanceMetres);
            double k2 = K2(averageCycleSpeedKmh, ambientTemperatureDegreesC);
            double michelinTxPH = inputTxPh * k1 * k2;
            if (log)
            {
                List<Tuple<string, string>> data = new List<Tuple<string, string>> {
                        new Tuple<string, string>(identifier, identifierValue),
                        new Tuple<string, string>("Description", axle),
                        new Tuple<string, string>("Site TxPH", inputTxPh.ToString()),
                        new Tuple<string, string>("Average speed", averageCycleSpeedKmh.ToString()),
                        new Tuple<string, string>("Total dist.", totalDistanceMetres.ToString()),
                        new Tuple<string, string>("Ambient temp.", ambientTemperatureDegreesC.ToString()),
                        new Tuple<string, string>("K1", k1.ToString()),
                        new Tuple<string, string>("K2", k2.ToString()),
                        new Tuple<string, string>("Michelin TxPH", michelinTxPH.ToString())};
                if (cycleStartTime.HasValue)
                {
                    data.Insert(1, new Tuple<string, string>("Cycle start time", cycleStartTime.Value.ToString(TimeUnit.UkTime)));
                }
                // Weight and axle rows are logged only when a distribution is supplied. Extra
                // axles are numbered from 0 in the row labels.
                if ((weightDistribution != null))
                {
                    data.Add(new Tuple<string, string>("Loaded weight", weightDistribution.LoadedWeightTonne.ToString()));
                    data.Add(new Tuple<string, string>("Empty weight", weightDistribution.EmptyWeightTonne.ToString()));
                    data.Add(new Tuple<string, string>("Front axle loaded %", weightDistribution.FrontAxle.LoadedWeightDistributionPercentage.ToString()));
                    data.Add(new Tuple<string, string>("Front axle empty %", weightDistribution.FrontAxle.EmptyWeightDistributionPercentage.ToString()));
                    data.Add(new Tuple<string, string>("Rear axle loaded %", weightDistribution.RearAxle.LoadedWeightDistributionPercentage.ToString()));
                    data.Add(new Tuple<string, string>("Rear axle empty %", weightDistribution.RearAxle.EmptyWeightDistributionPercentage.ToString()));
                    if (((weightDistribution.ExtraAxles != null) 
                                && (weightDistribution.ExtraAxles.Length != 0)))
                    {
                        for (int i = 0; (i < weightDistribution.ExtraAxles.Length); i = (i + 1))
                        {
                            data.Add(new Tuple<string, string>(string.Format("Extra axle {0} loaded %", i), weightDistribution.ExtraAxles[i].LoadedWeightDistributionPercentage.ToString()));
                            data.Add(new Tuple<string, string>(string.Format("Extra axle {0} empty %", i), weightDistribution.ExtraAxles[i].EmptyWeightDistributionPercentage.ToString()));
                            data.Add(new Tuple<string, string>(string.Format("Extra axle {0} wheels per axle", i), weightDistribution.ExtraAxles[i].WheelsPerAxle.ToString()));
                        }
                    }
                    // A null isLoaded is logged as "50/50"; otherwise it is logged as "Loaded" or
                    // "Empty".
                    data.Add(new Tuple<string, string>("Loaded or Empty", (isLoaded.HasValue ? (isLoaded.Value ? "Loaded" : "Empty") : "50/50")));
                }
                data.Add(new Tuple<string, string>("Avg. period time (s)", periodActualTime.ToString()));
                data.Add(new Tuple<string, string>("Avg. period avg. speed", periodAverageSpeed.ToString()));
                data.Add(new Tuple<string, string>("Avg. period dist.)", periodDistanceTravelled.ToString()));
                TxPHHelper.LogData(fileName, data);
            }
            return michelinTxPH;
        }
        
        /// <summary>
        /// Passes no weight distribution, a null loaded flag and zero period values. The log
        /// therefore holds the core inputs, K1, K2, the result and three period rows showing 0.
        /// </summary>
        public static double Michelin(double basicSiteTxPh, double averageCycleSpeedKmh, double totalDistanceMetres, double ambientTemperatureDegreesC, string axle, int runNumber, TimeSeconds cycleStartTime, bool log = true)
        {
            return CorrectedTxPH.Michelin(basicSiteTxPh, averageCycleSpeedKmh, totalDistanceMetres, ambientTemperatureDegreesC, axle, "Run number", runNumber.ToString(), cycleStartTime, Melmevo.TestConditions.Mining.TxPHHelper.MichelinCorrectionsFile, null, null, 0, 0, 0, log);
        }
        
        /// <summary>
        /// Distance factor for each whole kilometre of cycle distance, indexed from 0 km. The
        /// values never decrease, and the final entry also serves every distance beyond the end of
        /// the table.
        /// </summary>
        private static readonly double[] K1Coefficients = new double[] {
                1,
                1,
                1,
                1,
                1,
                1,
                1.04,
                1.06,
                1.09,
                1.1,
                1.12,
                1.13,
                1.14,
                1.15,
                1.16,
                1.16,
                1.17,
                1.17,
                1.18,
                1.18,
                1.19,
                1.19,
                1.19,
                1.2,
                1.2,
                1.2,
                1.2,
                1.21,
                1.21,
                1.21,
                1.21,
                1.21,
                1.21,
                1.22,
                1.22,
                1.22,
                1.22,
                1.22,
                1.22,
                1.22,
                1.22,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23,
                1.23};
        
        /// <summary>
        /// Finds the table entries for the whole kilometre below and above the distance, then
        /// passes both kilometre bounds, the exact distance in kilometres and the two coefficients
        /// to Maths.FindExactValue. For example, 7500 m passes 7 and 8, then 7.5, then entries 7
        /// and 8 (1.06 and 1.09).
        /// </summary>
        internal static double K1(double totalDistanceMetres)
        {
            // The int cast truncates toward zero, so 7999 m gives kilometre 7.
            int kilometreAverageCycle = ((int)((totalDistanceMetres / 1000)));
            double currentKm = K1Coefficients[(K1Coefficients.Length - 1)];
            double nextKm = currentKm;
            // At or past the last index both coefficients stay at the final entry, so every longer
            // distance gets that same pair.
            if ((kilometreAverageCycle < (K1Coefficients.Length - 1)))
            {
                currentKm = K1Coefficients[kilometreAverageCycle];
                nextKm = K1Coefficients[(kilometreAverageCycle + 1)];
            }
            return Melmevo.Core.Maths.FindExactValue(kilometreAverageCycle, (kilometreAverageCycle + 1), (totalDistanceMetres / 1000), currentKm, nextKm);
        }
        
        /// <summary>
        /// Temperature and speed factor, equal to 1 / (1 − c × (T − 38) / v). Below 38 °C it raises
        /// the divisor and lowers the factor; above 38 °C it does the opposite.
        /// </summary>
        internal static double K2(double averageCycleSpeedKmh, double ambientTemperatureDegreesC)
        {
            // The coefficient c is 0.25 below 38 °C and 0.4 from 38 °C upwards.
            double temperatureCoefficient = ((ambientTemperatureDegreesC < 38) ? 0.25 : 0.4);
            // Examples: 28 °C at 20 km/h gives 1 + 0.25 × 10 / 20 = 1.125, so K2 ≈ 0.889. 48 °C at
            // 20 km/h gives 1 − 0.4 × 10 / 20 = 0.8, so K2 = 1.25.
            double denominator = (1 
                        - ((temperatureCoefficient 
                        * (ambientTemperatureDegreesC - 38)) 
                        / averageCycleSpeedKmh));
            double k2Value = (1 / denominator);
            // Any unusable result falls back to 0.5. Examples: 48 °C at 3 km/h gives a divisor of
            // −0.33 and a negative K2. A speed of 0 gives an infinite divisor and K2 of 0 or −0. A
            // speed of 0 at exactly 38 °C gives NaN.
            if (((k2Value <= 0) 
                        || double.IsNaN(k2Value)))
            {
                return 0.5;
            }
            return k2Value;
        }
    }
    
    /// <summary>
    /// Per-axle TxPH for one cycle: a front result, a rear result and an optional array of
    /// extra-axle results.
    /// </summary>
    public struct CycleTxPHResult
    {
        private TxPHAxleResult frontAxle;
        private TxPHAxleResult rearAxle;
        private TxPHAxleResult[] extraAxles;
        
        /// <summary>
        /// A null or empty extraAxles array is stored as null. ExtraAxles is therefore null both
        /// here and for a default-constructed struct, and callers must check for null before
        /// indexing.
        /// </summary>
        internal CycleTxPHResult(TxPHAxleResult frontAxle, TxPHAxleResult rearAxle, params TxPHAxleResult[] extraAxles)
        {
            this.frontAxle = new TxPHAxleResult(frontAxle);
            this.rearAxle = new TxPHAxleResult(rearAxle);
            if (((extraAxles != null) 
                        && (extraAxles.Length != 0)))
            {
                this.extraAxles = new TxPHAxleResult[extraAxles.Length];
                for (int i = 0; (i < this.extraAxles.Length); i = (i + 1))
                {
                    this.extraAxles[i] = new TxPHAxleResult(extraAxles[i]);
                }
            }
            else
            {
                this.extraAxles = null;
            }
        }
        
        public TxPHAxleResult FrontAxle
        {
            get
            {
                return this.frontAxle;
            }
        }
        
        public TxPHAxleResult RearAxle
        {
            get
            {
                return this.rearAxle;
            }
        }
        
        /// <summary>
        /// Returns the struct's own array rather than a new one.
        /// </summary>
        public TxPHAxleResult[] ExtraAxles
        {
            get
            {
                return this.extraAxles;
            }
        }
    }
    
    /// <summary>
    /// One axle's TxPH in three forms: a plain average-load figure, a distance-weighted figure and
    /// a time-weighted figure.
    /// </summary>
    public struct TxPHAxleResult
    {
        private double standard;
        private double distanceWeighted;
        private double timeWeighted;
        
        internal TxPHAxleResult(double txPHstandard, double txPHDistanceWeighted, double txPHTimeWeighted)
        {
            this.standard = txPHstandard;
            this.distanceWeighted = txPHDistanceWeighted;
            this.timeWeighted = txPHTimeWeighted;
        }
        
        /// <summary>
        /// Field-by-field copy, used by CycleTxPHResult to store each axle it is given.
        /// </summary>
        internal TxPHAxleResult(TxPHAxleResult result)
        {
            this.standard = result.standard;
            this.distanceWeighted = result.distanceWeighted;
            this.timeWeighted = result.timeWeighted;
        }
        
        public double Standard
        {
            get
            {
                return this.standard;
            }
        }
        
        public double DistanceWeighted
        {
            get
            {
                return this.distanceWeighted;
            }
        }
        
        public double TimeWeighted
        {
            get
            {
                return this.timeWeighted;
            }
        }
    }
    
    public partial class Site : IRegion
    {
        /// <summary>
        /// Builds the polygon immediately, so construction fails with the same exceptions as
        /// CreateRegion.
        /// </summary>
        public Site(Point[] points, string identifier)
        {
            this.Identifier = identifier;
            this.CreateRegion(points);
        }
        
        public string Identifier
        {
            get;
            private set;
        }
        
        private System.Drawing.Region Region
        {
            get;
            set;
        }
        
        /// <summary>
        /// Replaces the region with a closed polygon through the given points, in order. It throws
        /// for a null array or fewer than three points.
        /// </summary>
        public void CreateRegion(Point[] points)
        {
            if ((points == null))
            {
                throw new System.ArgumentNullException("points");
            }
            if ((points.Length < 3))
            {
                throw new System.ArgumentException("Must be a minimum of three points.");
            }
            // Marks every point as a line point and sets the close-subpath bit (128) on the last,
            // so GDI+ joins the last point back to the first.
            byte[] pathTypes = new byte[points.Length];
            System.Drawing.PointF[] pointsF = new System.Drawing.PointF[points.Length];
            for (int i = 0; (i < pathTypes.Length); i = (i + 1))
            {
                pathTypes[i] = 1;
                // The double coordinates are narrowed to float, so coordinates that differ only
                // beyond about seven significant digits map to the same float.
                pointsF[i] = new System.Drawing.PointF(System.Convert.ToSingle(points[i].X), System.Convert.ToSingle(points[i].Y));
            }
            pathTypes[(pathTypes.Length - 1)] = ((byte)((pathTypes[(pathTypes.Length - 1)] | 128)));
            this.Region = new System.Drawing.Region(new System.Drawing.Drawing2D.GraphicsPath(pointsF, pathTypes));
        }
        
        /// <summary>
        /// Region.IsVisible reports whether the float-converted point lies inside the polygon.
        /// </summary>
        public bool IsPointInsideRegion(Point point)
        {
            return this.Region.IsVisible(System.Convert.ToSingle(point.X), System.Convert.ToSingle(point.Y));
        }
    }
    
    public partial class SiteList : IRegionList
    {
        private IRegion[] sites
        {
            get;
            set;
        }
        
        /// <summary>
        /// Rejects a null or empty array and keeps its own copy of the array, so later changes to
        /// the caller's array are not seen.
        /// </summary>
        public SiteList(IRegion[] sites)
        {
            if ((sites == null))
            {
                throw new System.ArgumentNullException("sites");
            }
            if ((sites.Length == 0))
            {
                throw new System.ArgumentException("Must be a minimum of one site.");
            }
            this.sites = new IRegion[sites.Length];
            for (int i = 0; (i < sites.Length); i = (i + 1))
            {
                this.sites[i] = sites[i];
            }
        }
        
        public IRegion CurrentRegion
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Unlike the constructor, the setter accepts null and leaves the list empty.
        /// IsPointInsideRegion then always returns false.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRegion> Regions
        {
            get
            {
                return sites;
            }
            set
            {
                if ((value == null))
                {
                    sites = new IRegion[0];
                }
                else
                {
                    List<IRegion> newSites = new List<IRegion>();
                    foreach (IRegion item in value)
                    {
                        newSites.Add(item);
                    }
                    sites = newSites.ToArray();
                }
            }
        }
        
        /// <summary>
        /// Clears CurrentRegion, then checks the sites in array order and keeps the first that
        /// contains the point. Where sites overlap, the earliest wins; with no match CurrentRegion
        /// stays null and the method returns false.
        /// </summary>
        public bool IsPointInsideRegion(Point point)
        {
            this.CurrentRegion = null;
            for (int i = 0; (i < sites.Length); i = (i + 1))
            {
                if (sites[i].IsPointInsideRegion(point))
                {
                    this.CurrentRegion = sites[i];
                    break;
                }
            }
            return (CurrentRegion != null);
        }
    }
    
    /// <summary>
    /// Per-axle TxPH arithmetic built on per-tyre load in tonnes and average speeds in km/h.
    /// </summary>
    internal static class TxPHCalculations
    {
        /// <summary>
        /// Computes one axle's per-tyre loaded and empty loads, then three TxPH figures. Standard
        /// is the mean load times the whole-cycle speed; the other two weight the loaded and empty
        /// products by the loaded share of distance or of time. All three are divided by 1.459 when
        /// Tyre.HasImperialUnit is set.
        /// </summary>
        internal static TxPHAxleResult GetBasicTxPHAxleResult(IWeightDistribution weightDistribution, IAxle axle, CycleCalculationData totalData, CycleCalculationData loadedData, CycleCalculationData emptyData)
        {
            double loadedTyreLoad;
            double emptyTyreLoad;
            GetAxleLoad(weightDistribution, axle, out loadedTyreLoad, out emptyTyreLoad);
            // Example: 30 t loaded, 10 t empty and 25 km/h overall give (30 + 10) / 2 × 25 = 500.
            double standard = ((((loadedTyreLoad + emptyTyreLoad) / 2) 
                        * totalData.AverageSpeedKmh));
            double loadedBasicTxPH = (loadedTyreLoad 
                        * loadedData.AverageSpeedKmh);
            double emptyBasicTxPH = (emptyTyreLoad 
                        * emptyData.AverageSpeedKmh);
            double distanceWeighted = GetWeightedTxPH(loadedBasicTxPH, emptyBasicTxPH, totalData.DistanceTravelledMetres, loadedData.DistanceTravelledMetres);
            double timeWeighted = GetWeightedTxPH(loadedBasicTxPH, emptyBasicTxPH, totalData.TimeSeconds, loadedData.TimeSeconds);
            if (Tyre.HasImperialUnit)
            {
                return new TxPHAxleResult((standard / 1.459), (distanceWeighted / 1.459), (timeWeighted / 1.459));
            }
            return new TxPHAxleResult(standard, distanceWeighted, timeWeighted);
        }
        
        /// <summary>
        /// Per-tyre load is the vehicle weight times the axle's percentage divided by 100, divided
        /// by the wheel count. For example, 200 t at 60% on 4 wheels gives 30 t. A WheelsPerAxle of
        /// 0 gives an infinite load, because this is double division.
        /// </summary>
        private static void GetAxleLoad(IWeightDistribution weightDistribution, IAxle axle, out double loadedTyreLoad, out double emptyTyreLoad)
        {
            loadedTyreLoad = ((weightDistribution.LoadedWeightTonne 
                        * (axle.LoadedWeightDistributionPercentage / 100)) 
                        / ((double)(axle.WheelsPerAxle)));
            emptyTyreLoad = ((weightDistribution.EmptyWeightTonne 
                        * (axle.EmptyWeightDistributionPercentage / 100)) 
                        / ((double)(axle.WheelsPerAxle)));
        }
        
        /// <summary>
        /// Blends by the loaded share. For example, loaded 1200, empty 400, 10000 m in total and
        /// 4000 m loaded give 0.4, so the result is 480 + 240 = 720. A zero total gives a NaN or
        /// infinite share.
        /// </summary>
        private static double GetWeightedTxPH(double loadedTxPH, double emptyTxPH, double totalvalue, double loadedValue)
        {
            double loadedPercentage = (loadedValue / totalvalue);
            return ((loadedTxPH * loadedPercentage) 
                        + (emptyTxPH * (1 - loadedPercentage)));
        }
    }
    
    /// <summary>
    /// Minimum-move speeds for dump, load and rest. The movement test and its MinimumSpeedKmh are
    /// forwarded to a CheckSpeedAgainstGpsMinium instance created in the constructor.
    /// </summary>
    public class TxPHDefaultMinimumSpeedConfiguration : ITxPHMinimumSpeedConfiguration, IIsMoving
    {
        private double dumpSpeed;
        private double loadSpeed;
        private double restSpeed;
        
        /// <summary>
        /// Defaults are 0 km/h for dump, 5 for load and 5 for rest.
        /// </summary>
        public TxPHDefaultMinimumSpeedConfiguration(double dumpSpeedKmh=0, double loadSpeedKmh=5, double restSpeedKmh=5)
        {
            this.dumpSpeed = dumpSpeedKmh;
            this.loadSpeed = loadSpeedKmh;
            this.restSpeed = restSpeedKmh;
            this.CheckIsMoving = new CheckSpeedAgainstGpsMinium();
        }
        
        public double MinimumMoveFromDumpSpeed
        {
            get
            {
                return this.dumpSpeed;
            }
            set
            {
                this.dumpSpeed = value;
            }
        }
        
        public double MinimumMoveFromLoadSpeed
        {
            get
            {
                return this.loadSpeed;
            }
            set
            {
                this.loadSpeed = value;
            }
        }
        
        public double MinimumMoveFromRestSpeed
        {
            get
            {
                return this.restSpeed;
            }
            set
            {
                this.restSpeed = value;
            }
        }
        
        private IIsMoving CheckIsMoving
        {
            get;
            set;
        }
        
        /// <summary>
        /// Reads and writes go straight to the inner checker, so a change here also changes what
        /// IsMoving compares against.
        /// </summary>
        public double MinimumSpeedKmh
        {
            get
            {
                return this.CheckIsMoving.MinimumSpeedKmh;
            }
            set
            {
                this.CheckIsMoving.MinimumSpeedKmh = value;
            }
        }
        
        public bool IsMoving(double speedKmh)
        {
            return this.CheckIsMoving.IsMoving(speedKmh);
        }
    }
    
    /// <summary>
    /// Timeout intervals in milliseconds and one MiningTimer each for dump, load and rest. The
    /// timers are created once and exposed through ITimer.
    /// </summary>
    public class TxPHDefaultTimerConfiguration : ITxPHTimerConfiguration
    {
        private uint loadTimerTimeout;
        private uint dumpTimerTimeout;
        private uint restTimerTimeout;
        private MiningTimer dumpTimer;
        private MiningTimer loadTimer;
        private MiningTimer restTimer;
        
        /// <summary>
        /// Default timeouts are 500 ms for dump, 20000 ms for load and 5 ms for rest.
        /// </summary>
        public TxPHDefaultTimerConfiguration(uint dumpTimerTimeoutmS=500, uint loadTimerTimeoutmS=20000, uint restTimerTimeoutmS=5)
        {
            this.loadTimerTimeout = loadTimerTimeoutmS;
            this.dumpTimerTimeout = dumpTimerTimeoutmS;
            this.restTimerTimeout = restTimerTimeoutmS;
            this.dumpTimer = new MiningTimer();
            this.loadTimer = new MiningTimer();
            this.restTimer = new MiningTimer();
        }
        
        public ITimer DumpTimer
        {
            get
            {
                return this.dumpTimer;
            }
        }
        
        /// <summary>
        /// Only stores the value; nothing in this class passes it to DumpTimer. The load and rest
        /// interval setters work the same way.
        /// </summary>
        public uint DumpTimerIntervalmS
        {
            get
            {
                return this.dumpTimerTimeout;
            }
            set
            {
                this.dumpTimerTimeout = value;
            }
        }
        
        public ITimer LoadTimer
        {
            get
            {
                return this.loadTimer;
            }
        }
        
        public uint LoadTimerIntervalmS
        {
            get
            {
                return this.loadTimerTimeout;
            }
            set
            {
                this.loadTimerTimeout = value;
            }
        }
        
        public ITimer RestTimer
        {
            get
            {
                return this.restTimer;
            }
        }
        
        public uint RestTimerIntervalmS
        {
            get
            {
                return this.restTimerTimeout;
            }
            set
            {
                this.restTimerTimeout = value;
            }
        }
    }
}
