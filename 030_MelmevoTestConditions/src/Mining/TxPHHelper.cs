/*
 * Helpers for TxPH work: combining per-axle results into one cycle result, choosing a day or night
 * shift ambient temperature for a time of day, and appending rows to CSV files. Every file path is
 * built under MiningFolder. LogData creates that folder before writing, and GetAmbientTemperature
 * can log each temperature choice through LogData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Melmevo.FileRoutines;
using Melmevo.DataSource;

namespace Melmevo.TestConditions.Mining
{
    internal static class TxPHHelper
    {
        #region Internal Methods

        /// <summary>
        /// Front and rear axle results are always built from the same total, loaded and empty data.
        /// Extra axles get one result each, in order. When ExtraAxles is null or empty, the result
        /// holds an empty array rather than null.
        /// </summary>
        internal static CycleTxPHResult CalculateTxPh(CycleCalculationData totalData, CycleCalculationData loadedData, CycleCalculationData emptyData, IWeightDistribution weightDistribution, double ambientTemperatureDegreesC)
        {
            var front = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.FrontAxle, totalData, loadedData, emptyData);
            var rear = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.RearAxle, totalData, loadedData, emptyData);
            TxPHAxleResult[] extraAxles = null;
            if (weightDistribution.ExtraAxles != null
            && weightDistribution.ExtraAxles.Length > 0)
            {
                extraAxles = new TxPHAxleResult[weightDistribution.ExtraAxles.Length];
                for (var i = 0; i < extraAxles.Length; i++)
                {
                    extraAxles[i] = TxPHCalculations.GetBasicTxPHAxleResult(weightDistribution, weightDistribution.ExtraAxles[i], totalData, loadedData, emptyData);
                }
            }

            return extraAxles != null ? new CycleTxPHResult(front, rear, extraAxles) : new CycleTxPHResult(front, rear, Array.Empty<TxPHAxleResult>());
        }

        internal static void CheckMiningFolderExists()
        {
            if (!Directory.Exists(MiningFolder))
            {
                Directory.CreateDirectory(MiningFolder);
            }
        }

        /// <summary>
        /// The name is taken as relative to MiningFolder. If the file or folder does not exist,
        /// nothing happens.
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
            double ambientTemperatureDegreesC = 0;

            // Reduces the time to seconds within a single day, so 90000 becomes 3600. Values below
            // 86400, including negative ones, are left unchanged.
            while ((double)utcTime >= 86400)
            {
                utcTime = (TimeSeconds)((double)utcTime - 86400);
            }

            // If the day shift starts before the night shift, the day window is the span between
            // the two, and both ends are inclusive. For example, with a day start of 21600, a
            // night start of 64800 and a time of 3600, the night temperature is chosen. Otherwise
            // the night window lies between the two values and the day window wraps past midnight.
            if (ambientTemperature.StartOfDayShift < ambientTemperature.StartOfNightShift)
            {
                ambientTemperatureDegreesC = utcTime >= ambientTemperature.StartOfDayShift && utcTime <= ambientTemperature.StartOfNightShift ? ambientTemperature.DayShiftAmbientTemperature : ambientTemperature.NightShiftAmbientTemperature;
            }
            else
            {
                ambientTemperatureDegreesC = utcTime >= ambientTemperature.StartOfNightShift && utcTime <= ambientTemperature.StartOfDayShift ? ambientTemperature.NightShiftAmbientTemperature : ambientTemperature.DayShiftAmbientTemperature;
            }

            // The logged time is the value after it has been reduced to within a day, not the time
            // that was passed in.
            if (logCalculations)
            {
                LogData(fileName, new List<Tuple<string, string>>
            {
                new("Utc time", utcTime.ToString()),
                new("Start of day shift", ambientTemperature.StartOfDayShift.ToString()),
                new("Day shift temp.", ambientTemperature.DayShiftAmbientTemperature.ToString()),
                new("Start of night shift", ambientTemperature.StartOfNightShift.ToString()),
                new("Night shift temp.", ambientTemperature.NightShiftAmbientTemperature.ToString()),
                new("Ambient temperature used", ambientTemperatureDegreesC.ToString()),
            });
            }

            return ambientTemperatureDegreesC;
        }

        internal static void LogData(string fileName, List<Tuple<string, string>> data)
        {
            CheckMiningFolderExists();
            fileName = Path.Combine(MiningFolder, fileName);

            // This check must run before the StreamWriter opens, because opening in append mode
            // creates the file. After that, the header would never be written.
            var newFile = !File.Exists(fileName);

            using (TextWriter textWriter = new StreamWriter(fileName, true))
            {
                if (newFile)
                {
                    foreach (Tuple<string, string> entry in data)
                    {
                        // Each field is followed by the current culture's list separator, so every
                        // row ends with a separator. The separator character depends on the
                        // culture at the time of writing.
                        textWriter.Write(entry.Item1);
                        textWriter.Write(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                    }

                    textWriter.WriteLine();
                }

                // One row of values is written per call. The order of the tuples must match the
                // header order from the first write to this file.
                foreach (Tuple<string, string> entry in data)
                {
                    textWriter.Write(entry.Item2);
                    textWriter.Write(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                }

                textWriter.WriteLine();
            };
        }

        #endregion Internal Methods

        #region Internal Properties

        internal static string AmbientTemperatureCalculationsFile { get; } = "Ambient Temperature Calculations.csv";
        internal static string AmbientTemperatureMovingAverageCalculationsFile { get; } = "Ambient Temperature Moving Average Calculations.csv";
        internal static string BridgestoneCorrectionsFile { get; } = "Bridgestone Corrections.csv";
        internal static string BridgestoneMovingAverageCorrectionsFile { get; } = "Bridgestone Moving Average Corrections.csv";
        internal static string MichelinCorrectionsFile { get; } = "Michelin Corrections.csv";
        internal static string TexDebugFile { get; } = "Tex Debug File.csv";
        internal static string MichelinMovingAverageCorrectionsFile { get; } = "Michelin Moving Average Corrections.csv";
        /// <summary>
        /// The shared base folder is under common application data, and CheckMiningFolderExists
        /// creates it on demand.
        /// </summary>
        internal static string MiningFolder { get; } = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOXTestSuite", "Mining");

        #endregion Internal Properties
    }
}
