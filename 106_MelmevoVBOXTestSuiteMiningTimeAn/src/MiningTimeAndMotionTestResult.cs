/*
 * Holds one row of the results grid for a single mining cycle. Properties marked with ResultColumn
 * become ordered columns, and the rest only hold values. OnResultRecieved fills the cycle label
 * and three clock times from an incoming CycleResult, using the session's time zone offset.
 * Dynamic columns are answered from SpeedLimitValues by key. Background colouring highlights
 * negative values in columns whose names start with QueueIf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    public class MiningTimeAndMotionTestResult : TestRunResultBase
    {
        /// <summary>
        /// This property is imported from API and has feature to get this value Localised.
        /// </summary>
        [ResultColumn(1, null, false)]
        [LocalizableDescription("Column_Cycle", typeof(Properties.Resources))]
        public string Cycle { get; set; }

        /// <summary>
        /// Gets the Depart Dump.
        /// </summary>
        [ResultColumn(2, null, false)]
        [LocalizableDescription("Column_DepartDump", typeof(Properties.Resources))]
        public NegatingTimeSeconds DepartDump { get; set; }

        /// <summary>
        /// Gets the Duration.
        /// </summary>
        [ResultColumn(3, null, false)]
        [LocalizableDescription("Column_Duration", typeof(Properties.Resources))]
        public NegatingTimeSeconds Duration { get; set; }

        /// <summary>
        /// Gets the Queue Time.
        /// </summary>
        [ResultColumn(4, null, false)]
        [LocalizableDescription("Column_QueueTime", typeof(Properties.Resources))]
        public TimeAlwaysInMinutes QueueTime { get; set; }

        /// <summary>
        /// Gets the Load Start.
        /// </summary>
        [ResultColumn(5, null, false)]
        [LocalizableDescription("Column_LoadStart", typeof(Properties.Resources))]
        public NegatingTimeSeconds LoadStart { get; set; }

        /// <summary>
        /// Gets the Queue Count.
        /// </summary>
        [ResultColumn(6, null, false)]
        [LocalizableDescription("Column_QueueCount", typeof(Properties.Resources))]
        public double QueueCount { get; set; }

        /// <summary>
        /// Gets or sets Arrive Load Time.
        /// </summary>
        public NegatingTimeSeconds ArriveLoad { get; set; }

        /// <summary>
        /// Gets the No Queue Time.
        /// </summary>
        public TimeAlwaysInMinutes NoQueueTime { get; set; }

        /// <summary>
        /// Gets the Maximum Speed.
        /// </summary>
        public SpeedKilometresPerHour MaximumSpeed { get; set; }

        /// <summary>
        /// speed limit values
        /// </summary>
        public List<KeyValuePair<string, double>> SpeedLimitValues { get; set; }

        /// <summary>
        /// Mark
        /// </summary>
        public void MarkAsPassed(bool select)
        {
            // Passing true does nothing, so it neither clears nor adds any failed column.
            if (!select)
            {
                // The failed column is recorded first so that ValidateResult works on the updated
                // set of failures.
                AddFailedColumn("Duration");
                ValidateResult();
            }
        }

        #region Override Members
        /// <summary>
        /// A null SpeedLimitValues skips straight to the base lookup. Names with no matching key
        /// also go to the base.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            if (SpeedLimitValues != null)
            {
                // Key matching is exact and case-sensitive. If keys are duplicated, Find returns
                // the first match. For example, a list holding ("X", 3.5) answers "X" with
                // TimeAlwaysInMinutes(3.5).
                if (SpeedLimitValues.Select(x => x.Key).Contains(propertyName))
                {
                    return new TimeAlwaysInMinutes(SpeedLimitValues.Find(k => string.Equals(k.Key, propertyName)).Value);
                }
            }

            return base.GetLateBindingPropertyValue(propertyName);
        }

        /// <summary>
        /// The base handling runs first. Any result that is not a CycleResult gets only that base
        /// handling.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            var cycleResult = result as CycleResult;
            // If the parent's session data is not this plugin's type, sessionData is null and
            // every time below gets a null offset.
            var sessionData = parent.SessionData as MiningTimeAndMotionSessionData;

            if (cycleResult != null)
            {
                // Joins the two descriptions with a hyphen, so "A" and "B" give "A-B".
                this.Cycle = $"{cycleResult.DumpInformation.Description}-{cycleResult.EndOfTest.Description}";

                // All three times share the same offset and the 24-hour clock. DumpTime maps to
                // DepartDump, LoadSiteTime to ArriveLoad and EndTime to LoadStart.
                this.DepartDump = new NegatingTimeSeconds(cycleResult.DumpTime, sessionData?.TimeZoneOffSetInSeconds, NegatingTimeSeconds.ClockType.TwentyFour);
                this.ArriveLoad = new NegatingTimeSeconds(cycleResult.LoadSiteTime, sessionData?.TimeZoneOffSetInSeconds, NegatingTimeSeconds.ClockType.TwentyFour);
                this.LoadStart = new NegatingTimeSeconds(cycleResult.EndTime, sessionData?.TimeZoneOffSetInSeconds, NegatingTimeSeconds.ClockType.TwentyFour);
            }
        }
        
        #endregion
        /// <summary>
        /// Starts from the base brush and changes it only for columns named QueueIf… whose value
        /// converts to a number below zero.
        /// </summary>
        protected override Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            var brush = base.GetBackroundColourOfColumn(column);
            if (column.PropertyName.StartsWith("QueueIf") &&
                Convert.ToDouble(this.GetPropertyValueForDynamicColumn(column.PropertyName)) < 0)
            {
                // Semi-transparent orange with alpha 0x7F, about half opacity. A new brush is
                // created on each call.
                brush = new SolidColorBrush(Color.FromArgb(0x7f, 0xff, 0xA5, 0x00));
            }

            // Every other column keeps the brush chosen by the base.
            return brush;
        }
    }
}
