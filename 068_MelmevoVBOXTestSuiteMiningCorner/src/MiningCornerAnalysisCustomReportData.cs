/*
 * Carries one run's report values (lateral and longitudinal acceleration, latitude and longitude,
 * grouping key, state and run number) together with the minimum number of runs, and hands the
 * report header straight to the ReportDataBase constructor. Alongside these values it exposes a
 * long set of read-only caption strings taken from the project's resources, so report layouts
 * bound to this object can show the values and the matching localized labels from the same source.
 * Apart from passing the header on, the type does no calculation of its own.
 */
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// This class is used to hold custom reporting data as the file is being loaded.  
    /// Then this collection is sent to the base plug-in class that contains extra reporting data. 
    /// </summary>
    public class MiningCornerAnalysisCustomReportData : ReportDataBase
    {
        /// <summary>
        /// Each argument is copied into one property, with no checks or unit conversion. For
        /// example, minimumRunsRequired of 3 sets MinimumRunsForReporting to 3, and a negative or
        /// zero value would be stored just the same.
        /// </summary>
        public MiningCornerAnalysisCustomReportData(ReportHeaderBase header,
                                                    double lateralAcceleration, double longitudinalAcceleration,
                                                    double latitude, double longitude,
                                                    string groupingKey, string state, int run, int minimumRunsRequired) : base(header)
        {
            MinimumRunsForReporting = minimumRunsRequired;
            Latitude = latitude;
            Longitude = longitude;
            LongAcc = longitudinalAcceleration;
            LatAcc = lateralAcceleration;
            GroupingKey = groupingKey;
            State = state;
            Run = run;
        }

        /// <summary>
        /// Both accelerations are kept in whatever unit the caller supplies, and both setters stay
        /// public, so the values can be changed after construction.
        /// </summary>
        public double LongAcc { get; set; }
        public double LatAcc { get; set; }
        /// <summary>
        /// GroupingKey and State are stored as given, so a null or empty string is kept unchanged.
        /// </summary>
        public string GroupingKey { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Run holds the run number passed to the constructor, and MinimumRunsForReporting holds
        /// the separate run threshold that was supplied with it.
        /// </summary>
        public int Run { get; set; }
        public int MinimumRunsForReporting { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// RunImage is the only data property the constructor leaves unset, so it stays null until
        /// a caller assigns it.
        /// </summary>
        public string RunImage { get; set; }

        /// <summary>
        /// None of the caption getters caches its text: each read goes back to
        /// Properties.Resources, so the string returned is whatever that resource lookup gives at
        /// the moment of reading.
        /// </summary>
        public string Caption_AtMinRoT => Properties.Resources.Caption_AtMinRoT;
        public string Caption_AtPeakG => Properties.Resources.Caption_AtPeakG;
        public string Caption_Avg => Properties.Resources.Caption_Avg;
        public string Caption_BankedSpeedLimitAt => Properties.Resources.Caption_BankedSpeedLimitAt;
        public string Caption_BasedOnMinRoT => Properties.Resources.Caption_BasedOnMinRoT;
        public string Caption_BasedOnSpeedAtMinRoT => Properties.Resources.Caption_BasedOnSpeedAtMinRoT;
        public string Caption_CornerG => Properties.Resources.Caption_CornerG;
        public string Caption_CV => Properties.Resources.Caption_CV;
        public string Caption_DeltaHeadingForTurnDetection => Properties.Resources.Caption_DeltaHeadingForTurnDetection;
        public string Caption_EndOfTurn => Properties.Resources.Caption_EndOfTurn;
        public string Caption_Exclusions => Properties.Resources.Caption_Exclusions;
        public string Caption_Fleet => Properties.Resources.Caption_Fleet;
        public string Caption_HeadingGateDifference => Properties.Resources.Caption_HeadingGateDifference;
        public string Caption_Inclusions => Properties.Resources.Caption_Inclusions;
        public string Caption_LateralAcceleration => Properties.Resources.Caption_LateralAcceleration;
        public string Caption_Left => Properties.Resources.Caption_Left;
        public string Caption_LoadedRuns => Properties.Resources.Caption_LoadedRuns;
        public string Caption_Max => Properties.Resources.Caption_Max;
        public string Caption_MaximumDistance => Properties.Resources.Caption_MaximumDistance;
        public string Caption_Min => Properties.Resources.Caption_Min;
        public string Caption_MinimumNumberOfRuns => Properties.Resources.Caption_MinimumNumberOfRuns;
        public string Caption_MinimumSpeed => Properties.Resources.Caption_MinimumSpeed;
        public string Caption_MinRoT => Properties.Resources.Caption_MinRoT;
        public string Caption_PeakG => Properties.Resources.Caption_PeakG;
        public string Caption_PercentSimulatedSuperelevation => Properties.Resources.Caption_PercentSimulatedSuperelevation;
        public string Caption_RadiusOfTurn => Properties.Resources.Caption_RadiusOfTurn;
        public string Caption_Recommendations => Properties.Resources.Caption_Recommendations;
        public string Caption_RequiredSuperelevation => Properties.Resources.Caption_RequiredSuperelevation;
        public string Caption_Right => Properties.Resources.Caption_Right;
        public string Caption_SampleRate => Properties.Resources.Caption_SampleRate;
        public string Caption_SimulatedSuperelevation => Properties.Resources.Caption_SimulatedSuperelevation;
        public string Caption_StartOfTurn => Properties.Resources.Caption_StartOfTurn;
        public string Caption_SummaryOfInputs => Properties.Resources.Caption_SummaryOfInputs;
        public string Caption_TestConfigurationSettings => Properties.Resources.Caption_TestConfigurationSettings;
        public string Caption_UnbankedSpeedLimit => Properties.Resources.Caption_UnbankedSpeedLimit;
        public string Caption_UnloadedRuns => Properties.Resources.Caption_UnloadedRuns;
        public string Caption_UserDefinedParameters => Properties.Resources.Caption_UserDefinedParameters;
        public string Caption_VboxFile => Properties.Resources.Caption_VboxFile;
        public string Caption_VehicleId => Properties.Resources.Caption_VehicleId;
        public string Caption_VehicleSpecification => Properties.Resources.Caption_VehicleSpecification;
        public string Caption_VehicleType => Properties.Resources.Caption_VehicleType;
    }
}
