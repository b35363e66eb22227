/*
 * Holds one detected corner run as a row of result columns for the result grid. When a result
 * arrives, its start and end times are shifted into the session's local time of day. Validation
 * then flags each speed column above the configured maximum speed and a lateral acceleration over
 * its limit. The calculated maximum speeds and acceleration limits have no column attributes; they
 * are returned on request by property name and blanked according to the display setting.
 */
using Melmevo.TestConditions;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Properties;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    public class MiningCornerAnalysisTestResult : TestRunResultBase
    {
        public MiningCornerAnalysisTestResult()
        {
            // Reads the value from a newly built settings object, not from the active settings,
            // and stores it as invariant-culture text.
            var settings = new MiningCornerAnalysisSettings();
            Parameter = settings.MaximumSiteSuperelevation.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Static, so all instances share it and each construction overwrites it.
        /// </summary>
        private static string Parameter { get; set; }

        [ResultColumn(1, isAggregatable: false)]
        [LocalizableDescription("Column_Corner", typeof(Resources))]
        public string Corner { get; set; }

        [ResultColumn(2, isAggregatable: false)]
        [LocalizableDescription("Column_State", typeof(Resources))]
        public string State { get; set; }

        [ResultColumn(3, isAggregatable: false)]
        [LocalizableDescription("Column_TurnDirection", typeof(Resources))]
        public string TurnDirection { get; set; }

        [ResultColumn(4, isAggregatable: false)]
        [LocalizableDescription("Column_StartTime", typeof(Resources))]
        public TimeSeconds TestStartTime { get; set; }

        [ResultColumn(5, isAggregatable: false)]
        [LocalizableDescription("Column_StartSpeed", typeof(Resources))]
        public SpeedKilometresPerHour StartSpeed { get; set; }

        [ResultColumn(6, isAggregatable: false)]
        [LocalizableDescription("Column_MinimumSpeed", typeof(Resources))]
        public SpeedKilometresPerHour MinimumSpeed { get; set; }

        [ResultColumn(7, isAggregatable: false)]
        [LocalizableDescription("Column_AverageSpeed", typeof(Resources))]
        public SpeedKilometresPerHour AverageSpeed { get; set; }

        [ResultColumn(8, isAggregatable: false)]
        [LocalizableDescription("Column_MaximumSpeed", typeof(Resources))]
        public SpeedKilometresPerHour MaximumSpeed { get; set; }

        [ResultColumn(9, isAggregatable: false)]
        [LocalizableDescription("Column_MinimumRadiusOfTurnSpeed", typeof(Resources))]
        public SpeedKilometresPerHour MinimumRadiusOfTurnSpeed { get; set; }

        /// <summary>
        /// This and MaxSpeedAtX have no ResultColumn attribute; GetLateBindingPropertyValue returns
        /// them for the calculated maximum speed columns.
        /// </summary>
        public SpeedKilometresPerHour MaxSpeedAt0 { get; set; }

        public SpeedKilometresPerHour MaxSpeedAtX { get; set; }

        [ResultColumn(12, isAggregatable: false)]
        [LocalizableDescription("Column_CalculatedElevation", typeof(Resources))]
        public string CalculatedSuperelevation { get; set; }

        [ResultColumn(13, isAggregatable: false)]
        [LocalizableDescription("Column_EndTime", typeof(Resources))]
        public TimeSeconds TestEndTime { get; set; }

        [ResultColumn(14, isAggregatable: false)]
        [LocalizableDescription("Column_EndSpeed", typeof(Resources))]
        public SpeedKilometresPerHour EndSpeed { get; set; }

        [ResultColumn(15, isAggregatable: false)]
        [LocalizableDescription("Column_MinimumRadiusOfTurn", typeof(Resources))]
        public DistanceMetres MinimumRadiusOfTurn { get; set; }

        [ResultColumn(16, isAggregatable: false)]
        [LocalizableDescription("Column_AverageRadiusOfTurn", typeof(Resources))]
        public DistanceMetres AverageRadiusOfTurn { get; set; }

        [ResultColumn(17, isAggregatable: false)]
        [LocalizableDescription("Column_MaximumRadiusOfTurn", typeof(Resources))]
        public DistanceMetres MaximumRadiusOfTurn { get; set; }

        [ResultColumn(18, isAggregatable: false)]
        [LocalizableDescription("Column_AverageLateralAcceleration", typeof(Resources))]
        public AccelerationG AverageLateralAcceleration { get; set; }

        [ResultColumn(19, isAggregatable: false)]
        [LocalizableDescription("Column_MaximumLateralAcceleration", typeof(Resources))]
        public AccelerationG MaximumLateralAcceleration { get; set; }

        [ResultColumn(20, isAggregatable: false)]
        [LocalizableDescription("Column_MinimumLongitudinalAcceleration", typeof(Resources))]
        public AccelerationG MinimumLongitudinalAcceleration { get; set; }

        [ResultColumn(21, isAggregatable: false)]
        [LocalizableDescription("Column_MaximumLongitudinalAcceleration", typeof(Resources))]
        public AccelerationG MaximumLongitudinalAcceleration { get; set; }

        /// <summary>
        /// A column whose name starts with a key gets that key's value in
        /// GetLateBindingPropertyValue; a null or empty list turns that lookup off.
        /// </summary>
        public List<KeyValuePair<string, double>> AccelerationLimitValues { get; set; }

        /// <summary>
        /// Sorts the dash-separated parts of Corner, so both orders give one key: A-B and B-A both
        /// become A-B. A null Corner makes Split throw.
        /// </summary>
        public string GroupingKey { get { return string.Join("-", Corner.Split('-').OrderBy(x => x)); } }

        public SpeedKilometresPerHour SpeedAtMaxmimumLateralAcceleration { get; set; }

        /// <summary>
        /// FooterText in the report data reads the session and rows through this.
        /// </summary>
        internal ResultGridAreaViewModel ParentGrid { get { return parent; } }

        protected override void OnResultRecieved(ITestSetup iTestSetup, ITestResult iTestResult)
        {
            // After base handling, TestStartTime and TestEndTime are set from result's start and
            // end times converted to local time of day.
            base.OnResultRecieved(iTestSetup, iTestResult);

            var mcasd = parent.SessionData as MiningCornerAnalysisSessionData;
            TestStartTime = (TimeSeconds)ToLocalTime(result.StartTime);
            TestEndTime = (TimeSeconds)ToLocalTime(result.EndTime);

            // Returns seconds within one day and drops any day count: 86000 plus an offset of 7200
            // gives 93200, and 93200 modulo 86400 is 6800.
            double ToLocalTime(double utcTime)
            {
                // With session data of another type no offset is known, so the time passes through
                // unchanged and is not wrapped to one day.
                if (mcasd == null)
                {
                    return utcTime;
                }

                var localTime = utcTime + (mcasd.TimeZoneOffSetInSeconds ?? 0);

                if (localTime < 0)
                {
                    // C# % keeps the dividend's sign, so whole days are added first; 3600 with
                    // offset -7200 gives -3600, plus 86400 gives 82800, which is 23:00.
                    localTime += 24 * 60 * 60 * Math.Ceiling(Math.Abs(localTime / (24 * 60 * 60)));
                }

                return localTime % (24 * 60 * 60);
            }
        }

        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            // When this is null the blanking rules that test the display setting are skipped, but
            // values are still returned.
            var settings = parent.Parent.MySetting as MiningCornerAnalysisSettings;

            // Names are matched with Contains; neither speed key is a substring of the other.
            if (propertyName.Contains("Column_CalculatedMaximumSpeed"))
            {
                // With DisplayBothSpeeds this column is blank when MaxSpeedAt0 is positive and
                // above MaxSpeedAtX: 50 and 45 give an empty cell, 40 and 45 give 45.
                if (settings != null && settings.DisplayBankedUnbanked == BankedUnbankedBehaviour.DisplayBothSpeeds && MaxSpeedAt0 > 0 && MaxSpeedAt0 > MaxSpeedAtX)
                {
                    return string.Empty;
                }

                return MaxSpeedAtX;
            }
            else if (propertyName.Contains("Column_CalculatedMaximumUnbankedSpeed"))
            {
                // With DisplayOnlyBankedSpeed this column is blank whenever MaxSpeedAt0 exceeds
                // MaxSpeedAtX.
                if (settings != null && settings.DisplayBankedUnbanked == BankedUnbankedBehaviour.DisplayOnlyBankedSpeed && MaxSpeedAt0 > MaxSpeedAtX)
                {
                    return string.Empty;
                }

                // A negative MaxSpeedAt0 is shown as empty under any setting; zero is still
                // returned.
                if (MaxSpeedAt0 < 0)
                {
                    return string.Empty;
                }

                return MaxSpeedAt0;
            }
            else if (propertyName.Contains(Resources.Column_AccelerationLimitCaption) && AccelerationLimitValues != null && AccelerationLimitValues.Any())
            {
                // When no key is a prefix of the name, Find returns a default pair with value 0,
                // which the zero test below turns into an empty cell.
                var acceleration = AccelerationLimitValues.Find(k => propertyName.StartsWith(k.Key));

                // Values within 1e-11 of zero count as zero and show as empty.
                if (Maths.Compare(acceleration.Value, 0, 0.00000000001) == ValueIs.EqualTo)
                {
                    return string.Empty;
                }

                return new TimeAlwaysInSeconds(acceleration.Value);
            }

            // Any other name is resolved by the base class.
            return base.GetLateBindingPropertyValue(propertyName);
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            // Only the base checks run when the active settings are of another type.
            var settings = parent.Parent.MySetting as MiningCornerAnalysisSettings;

            if (settings == null)
            {
                return;
            }

            // Each speed column is flagged on its own when strictly above MaximumSpeed; a speed
            // equal to the limit passes, and several columns can fail together.
            if (StartSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("StartSpeed");
            }
            if (MinimumSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("MinimumSpeed");
            }
            if (AverageSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("AverageSpeed");
            }
            if (MaximumSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("MaximumSpeed");
            }
            if (MinimumRadiusOfTurnSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("MinimumRadiusOfTurnSpeed");
            }
            if (EndSpeed > settings.MaximumSpeed)
            {
                AddFailedDynamicColumn("EndSpeed");
            }
            // Compared by magnitude, so -0.35 fails a limit of 0.3 just as 0.35 would.
            if (Math.Abs(MaximumLateralAcceleration) > settings.MaximumLateralAcceleration)
            {
                AddFailedDynamicColumn("MaximumLateralAcceleration");
            }
        }
    }
}
