/*
 * Static helpers for the TxPH cycle calculations: one combines per-axle results into a cycle
 * result, one picks the shift ambient temperature for a time of day, and the rest manage CSV debug
 * files under a shared mining folder. LogData creates the folder before each write, and
 * DeleteExistingFile and LogData both treat a file name as relative to MiningFolder, so callers
 * pass bare names such as the properties below.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Melmevo.DataSource;

namespace Melmevo.TestConditions.Mining
{
    internal static class TxPHHelper
    {
        #region Properties

        /// <summary>
        /// Bare file names only; DeleteExistingFile and LogData join them onto MiningFolder.
        /// </summary>
        internal static string AmbientTemperatureCalculationsFile { get; } = "Ambient Temperature Calculations.csv";
        internal static string AmbientTemperatureMovingAverageCalculationsFile { get; } = "Ambient Temperature Moving Average Calculations.csv";
        internal static string BridgestoneCorrectionsFile { get; } = "Bridgestone Corrections.csv";
        internal static string BridgestoneMovingAverageCorrectionsFile { get; } = "Bridgestone Moving Average Corrections.csv";
        internal static string MichelinCorrectionsFile { get; } = "Michelin Corrections.csv";
        internal static string TexDebugFile { get; } = "Tex Debug File.csv";
        internal static string MichelinMovingAverageCorrectionsFile { get; } = "Michelin Moving Average Corrections.csv";
        /// <summary>
        /// Under the machine-wide common application data folder, so every user of the machine
        /// shares these files.
        /// </summary>
        internal static string MiningFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOXTestSuite", "Mining");

        #endregion

        #region Methods

        /// <summary>
        /// This method calculate the tex using the actual vehicle weight.
        /// </summary>
        /// <param name="totalData">The total cycle data.</param>
        /// <param name="loadedData">The loaded cycle data.</param>
        /// <param name="emptyData">The unloaded cycle data.</param>
        /// <param name="weightDistribution">The weight distribution of the axles.</param>
        /// <param name="ambientTemperatureDegreesC">The ambient temperature in degrees C.</param>
        /// <returns>The actual vehicle weight tex results.</returns>
        internal static CycleTxPHResult CalculateTxPh(CycleCalculationData totalData, CycleCalculationData loadedData, CycleCalculationData emptyData, IWeightDistribution weightDistribution, double ambientTemperatureDegreesC)
        {
            // Each axle is computed from the same vehicle weights and the same total, loaded and
            // empty cycle data; only the axle passed in differs.
            TxPHAxleResult frontAxle = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.FrontAxle, totalData, loadedData, emptyData);

            TxPHAxleResult rearAxle = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.RearAxle, totalData, loadedData, emptyData);

            TxPHAxleResult[] extraAxles = null;

            if (weightDistribution.ExtraAxles != null && weightDistribution.ExtraAxles.Length > 0)
            {
                extraAxles = new TxPHAxleResult[weightDistribution.ExtraAxles.Length];

                for (int i = 0; i < extraAxles.Length; i++)
                {
                    extraAxles[i] = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.ExtraAxles[i], totalData, loadedData, emptyData);
                }
            }

            // A null or zero-length ExtraAxles gives an empty array, never null, so readers of the
            // result can loop over extra axles without a null check.
            return extraAxles == null
                ? new CycleTxPHResult(frontAxle, rearAxle, Array.Empty<TxPHAxleResult>())
                : new CycleTxPHResult(frontAxle, rearAxle, extraAxles);
        }

        /// <summary>
        /// create the mining folder if it does not exist
        /// </summary>
        internal static void CheckMiningFolderExists()
        {
            if (!Directory.Exists(MiningFolder))
            {
                _ = Directory.CreateDirectory(MiningFolder);
            }
        }

        /// <summary>
        /// Does nothing when the file is not there, so it can be called before a run whether or not
        /// an earlier log exists.
        /// </summary>
        internal static void DeleteExistingFile(string fileToDelete)
        {
            fileToDelete = Path.Combine(MiningFolder, fileToDelete);

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }
        }

        internal static double GetAmbientTemperature(IAmbientTemperature ambientTemperature, TimeSeconds utcTime, bool logCalculations, string fileName)
        {
            double temperature = 0.0;

            // Folds a time past midnight back into one day by repeated subtraction, e.g. 90000 s
            // becomes 3600 s; times below zero are left as they are.
            while ((double)utcTime >= 86400)
            {
                utcTime = (TimeSeconds)((double)utcTime - 86400);
            }

            // When the day shift starts earlier in the day, the day window is [day start, night
            // start]. For example, with starts at 21600 and 64800, a time of 3600 falls outside it
            // and gets the night temperature.
            if ((double)ambientTemperature.StartOfDayShift < (double)ambientTemperature.StartOfNightShift)
            {   // Find correct ambient temperature based on day shift start time of night shift start time
                temperature = (double)utcTime >= (double)ambientTemperature.StartOfDayShift && (double)utcTime <= (double)ambientTemperature.StartOfNightShift
                    ? ambientTemperature.DayShiftAmbientTemperature
                    : ambientTemperature.NightShiftAmbientTemperature;
            }
            else
            {   // Find correct ambient temperature based on night shift start time of day shift start time
                // Here the night shift starts earlier in the day, so the window is reversed. Both
                // bounds are inclusive in either branch; if the two start times are equal, only
                // that exact second gets the night temperature.
                temperature = (double)utcTime >= (double)ambientTemperature.StartOfNightShift && (double)utcTime <= (double)ambientTemperature.StartOfDayShift
                    ? ambientTemperature.NightShiftAmbientTemperature
                    : ambientTemperature.DayShiftAmbientTemperature;
            }

            if (logCalculations)
            {
                // The time logged is the value after folding into one day, not the sample's
                // original time.
                LogData(fileName, new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Utc time", utcTime.ToString()), 
                    new Tuple<string, string>("Start of day shift", ambientTemperature.StartOfDayShift.ToString()),
                    new Tuple<string, string>("Day shift temp.", ambientTemperature.DayShiftAmbientTemperature.ToString()),
                    new Tuple<string, string>("Start of night shift", ambientTemperature.StartOfNightShift.ToString()),
                    new Tuple<string, string>("Night shift temp.", ambientTemperature.NightShiftAmbientTemperature.ToString()),
                    new Tuple<string, string>("Ambient temperature used", temperature.ToString())
                });
            }

            return temperature;
        }

        /// <summary>
        /// general method for the logging debug csv file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="data">data</param>
        internal static void LogData(string fileName, List<Tuple<string, string>> data)
        {
            CheckMiningFolderExists();
            
            fileName = Path.Combine(MiningFolder, fileName);
            
            // Checked before the writer opens the file, because opening it in append mode creates
            // it. The header therefore comes from the first call's labels only.
            bool addHeaderInfo = !File.Exists(fileName);

            // Opened in append mode, so each call adds one row; the file is closed again before
            // the method returns.
            using (TextWriter tw = new StreamWriter(fileName, true))
            {
                if (addHeaderInfo)
                {   // add header info
                    foreach (Tuple<string, string> item in data)
                    {
                        tw.Write(item.Item1);

                        // Uses the current culture's list separator, so the delimiter depends on
                        // the machine's regional settings, and every field, including the last, is
                        // followed by one.
                        tw.Write(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                    }

                    tw.WriteLine();
                }

                foreach(Tuple<string, string> item in data)
                {
                    tw.Write(item.Item2);

                    tw.Write(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                }

                tw.WriteLine();
            }
        }

        #endregion
    }
}
