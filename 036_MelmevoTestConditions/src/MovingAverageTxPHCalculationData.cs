/*
 * Holds the result of one moving-average TxPH evaluation together with the tyre corrections
 * derived from it. The constructor copies the inputs, sets both correction arrays to empty and the
 * error message to empty, and then runs CalcuateCorrections. That method fills the arrays and
 * returns any error text. Michelin corrections are computed for each axle only when requested.
 * Bridgestone corrections are computed for each supplied tyre, or copied from a previous result
 * when one is given, and only freshly computed Bridgestone values can add error text.
 */
using System.Text;
using Melmevo.DataSource;
using Melmevo.TestConditions.Mining;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Being a struct, it is copied on assignment, and lastResult is passed as a nullable copy.
    /// </summary>
    internal struct MovingAverageTxPhCalculationData
    {
        #region Constructors

        internal MovingAverageTxPhCalculationData(CycleTxPHResult txpH, double averageSpeed, double maximumSpeed,
                                                    double ambientTemperature, double totalDistanceTravelled, double startUtcTime,
                                                    IWeightDistribution weightDistribution, bool? isLoaded,
                                                    double periodAverageSpeed, double periodDistanceTravelled, double periodActualTime, bool michelinCorrectionRequired,
                                                    Tyre[] bridgestoneTyres, bool log, MovingAverageTxPhCalculationData? lastResult = null)
        {
            Log = log;
            TxpH = txpH;
            AverageSpeed = averageSpeed;
            MaximumSpeed = maximumSpeed;
            AmbientTemperature = ambientTemperature;
            TotalDistanceTravelled = totalDistanceTravelled;
            StartUtcTime = startUtcTime;
            // These fields start empty so they are definitely assigned before CalcuateCorrections,
            // an instance method on the struct, is called; corrections that are not requested stay
            // as empty arrays.
            BridgestoneCorrections = new double[0];
            MichelinCorrections = new double[0];
            ErrorMessage = "";

            // The empty string assigned above is replaced by the joined error text, which is empty
            // when no Bridgestone call reported an error.
            ErrorMessage = CalcuateCorrections(txpH, michelinCorrectionRequired, bridgestoneTyres, averageSpeed, maximumSpeed, totalDistanceTravelled, ambientTemperature, startUtcTime, weightDistribution, isLoaded, periodAverageSpeed, periodDistanceTravelled, periodActualTime, lastResult);
         }

        #endregion

        #region Properties

        internal CycleTxPHResult TxpH { get; }

        internal double AmbientTemperature { get; }

        internal double AverageSpeed { get; }

        internal double MaximumSpeed { get; }

        internal double TotalDistanceTravelled { get; }

        internal double StartUtcTime { get; }

        internal double[] BridgestoneCorrections { get; private set; }

        internal double[] MichelinCorrections { get; private set; }

        internal string ErrorMessage { get; private set; }

        private bool Log { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Fills MichelinCorrections and BridgestoneCorrections as a side effect and returns one
        /// error line for each Bridgestone call that reported a message.
        /// </summary>
        private string CalcuateCorrections(CycleTxPHResult txpH, bool michelinCorrectionRequired, Tyre[] bridgestoneTyres, double averageSpeed,
                                    double maximumSpeed, double totalDistanceTravelled, double ambientTemperature,
                                    double startUtcTime, IWeightDistribution weightDistribution, bool? isLoaded,
                                    double periodAverageSpeed, double periodDistanceTravelled, double periodActualTime, MovingAverageTxPhCalculationData? lastResult = null)
        {
            StringBuilder errorMessage = new StringBuilder();

            if (michelinCorrectionRequired)
            {
                // The array holds the front and rear axles plus any extra axles; with 2 extra
                // axles the length is 4, and with ExtraAxles null it is 2.
                MichelinCorrections = new double[2 + (txpH.ExtraAxles?.Length ?? 0)];
                // Each Michelin correction uses that axle's time-weighted value with the shared
                // run figures and the moving-average Michelin corrections file, and it passes the
                // start UTC time as text.
                MichelinCorrections[0] = CorrectedTxPH.Michelin(txpH.FrontAxle.TimeWeighted,
                                                                averageSpeed,
                                                                totalDistanceTravelled,
                                                                ambientTemperature,
                                                                "Front axle",
                                                                "UTC time",
                                                                startUtcTime.ToString(),
                                                                null,
                                                                TxPHHelper.MichelinMovingAverageCorrectionsFile,
                                                                weightDistribution,
                                                                isLoaded,
                                                                periodAverageSpeed,
                                                                periodDistanceTravelled,
                                                                periodActualTime,
                                                                Log);

                MichelinCorrections[1] = CorrectedTxPH.Michelin(txpH.RearAxle.TimeWeighted,
                                                                averageSpeed,
                                                                totalDistanceTravelled,
                                                                ambientTemperature,
                                                                "Rear axle",
                                                                "UTC time",
                                                                startUtcTime.ToString(),
                                                                null,
                                                                TxPHHelper.MichelinMovingAverageCorrectionsFile,
                                                                weightDistribution,
                                                                isLoaded,
                                                                periodAverageSpeed,
                                                                periodDistanceTravelled,
                                                                periodActualTime,
                                                                Log);

                // The loop runs once for each extra axle, writing from slot 2 onward; for a length
                // of 4, count takes the values 0 and 1.
                for (int count = 0; count < MichelinCorrections.Length - (2); count++)
                {
                    MichelinCorrections[count + 2] = CorrectedTxPH.Michelin(txpH.ExtraAxles[count].TimeWeighted,
                                                                averageSpeed,
                                                                totalDistanceTravelled,
                                                                ambientTemperature,
                                                                "Front axle",
                                                                "UTC time",
                                                                startUtcTime.ToString(),
                                                                null,
                                                                TxPHHelper.MichelinMovingAverageCorrectionsFile,
                                                                weightDistribution,
                                                                isLoaded,
                                                                periodAverageSpeed,
                                                                periodDistanceTravelled,
                                                                periodActualTime,
                                                                Log);
                }
            }

            // The Bridgestone array is always sized to the tyre list, so an empty list gives an
            // empty array and no error text.
            BridgestoneCorrections = new double[bridgestoneTyres.Length];
            string internalErrorMessage = "";

            for (int count = 0; count < bridgestoneTyres.Length; count++)
            {
                // When a previous result is given, its Bridgestone value at the same index is
                // reused instead of being recomputed, and internalErrorMessage is not changed in
                // that branch.
                if (lastResult != null)
                {
                    BridgestoneCorrections[count] =
                        lastResult.Value.BridgestoneCorrections[count];
                }
                else
                {
                    // The message is cleared before each fresh call so an error from an earlier
                    // tyre is not appended again.
                    internalErrorMessage = "";

                    BridgestoneCorrections[count] =
                        CorrectedTxPH.Bridgestone(bridgestoneTyres[count], totalDistanceTravelled, ambientTemperature, maximumSpeed, TxPHHelper.BridgestoneMovingAverageCorrectionsFile, "UTC time", startUtcTime.ToString(), null, Log, out internalErrorMessage);
                }

                // Only a non-empty message is appended, each on its own line.
                if (!string.IsNullOrEmpty(internalErrorMessage))
                {
                    errorMessage.AppendLine(internalErrorMessage);
                }
            }

            // An empty string means that none of the fresh Bridgestone calculations reported an
            // error.
            return errorMessage.ToString();
        }

        #endregion
    }
}
