/*
 * Adapts the generic multiple-runs test service to this test. It builds the report header from the
 * view model's heading text and marks each received line result on the graph's x-axis. It also
 * keeps chart thresholds, y-axis channels and result-grid columns in step with the pass conditions
 * held in the view model's settings. OnDeserialized first copies trigger and pass-condition values
 * kept on the view model into a new settings object when none was loaded, then calls the base and
 * rebuilds the thresholds. OnConfigurationChanged rebuilds thresholds and swaps the end-trigger
 * channel on the y-axis before handing on to the base.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.FileRoutines;
using System.Linq;
using Melmevo.Utilities;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.ADASGeneralTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    public partial class ADASGeneralTestService : TestServiceBase<ADASGeneralTestViewModel, ADASTestResult, ADASLineTestResult>
    {
        protected override ReportHeaderBase FetchReportHeader(ADASGeneralTestViewModel plugin)
        {
            // The header receives a delegate rather than a string, so
            // HeadingWithParametersToDisplay is read each time the title is needed, and parameter
            // changes made after the header was built still show.
            return new ReportHeader(() => plugin.HeadingWithParametersToDisplay);
        }

        protected override void LineResultReceived(ADASGeneralTestViewModel plugin, ADASTestResult parent, ADASLineTestResult lineResult, string LineSourceDescription)
        {
            base.LineResultReceived(plugin, parent, lineResult, LineSourceDescription);
            // After the base has handled the line result, a trigger-icon mark keyed by the line's
            // Id is placed on the x-axis, with dragging of the mark turned off.
            AddXAxisEventMarks(plugin, lineResult.Id.ToString(), parent, lineResult, Resources.Trigger, triggerIconSupportsDragging: false);
        }

        protected override void OnConfigurationChanged(ADASGeneralTestViewModel plugin)
        {
            // The try/finally makes base.OnConfigurationChanged run even when one of the steps
            // below throws.
            try
            {
                ClearXAxisEventMarks(plugin);
                ClearThresholds(plugin);
                // FixThresholds turns each condition's current, possibly widened, min/max into its
                // directly set range, so later threshold edits are measured against these values.
                foreach (PassCondition passCnd in ((ADASGeneralSettings)plugin.MySetting).ADASPassConditions) passCnd.FixThresholds();
                SetColumnThresholdsBasedOnPassConditions(plugin);
                // The end-trigger channel added by the previous change is removed first, so
                // switching to another end channel does not leave the old one on the main y-axis.
                if (((ADASGeneralSettings)plugin.MySetting).PreviousEndConditionTriggerChannel != null)
                {
                    plugin.RemoveChannelFromYAxisMain(((ADASGeneralSettings)plugin.MySetting).PreviousEndConditionTriggerChannel);
                }
                // The end-trigger channel is shown only when a non-zero EndConditionDelay is set,
                // and it is then remembered for removal at the next change; otherwise
                // PreviousEndConditionTriggerChannel keeps its old value.
                if ((((ADASGeneralSettings)plugin.MySetting).EndConditionTriggerChannel != null) && (((ADASGeneralSettings)plugin.MySetting).EndConditionDelay != 0))
                {
                    IncludeChannelInYAxis(plugin, ((ADASGeneralSettings)plugin.MySetting).EndConditionTriggerChannel);
                    ((ADASGeneralSettings)plugin.MySetting).PreviousEndConditionTriggerChannel = ((ADASGeneralSettings)plugin.MySetting).EndConditionTriggerChannel;
                }
            }
            finally
            {
                base.OnConfigurationChanged(plugin);
            }
        }

        protected override void OnDeserialized(ADASGeneralTestViewModel plugin, StreamingContext context)
        {
            // With no settings object after loading, the values held in the view model's own
            // data-contract fields are copied into a new ADASGeneralSettings.
            if (plugin.MySetting == null)
            {
                ADASGeneralSettings settings = new ADASGeneralSettings();
                settings.StartConditionTriggerChannel = plugin.StartConditionTriggerChannel;
                settings.StartConditionTriggerValue = plugin.StartConditionTriggerValue;
                settings.StartConditionIncreasingTriggerMode = plugin.StartConditionIncreasingTriggerMode;
                settings.StartConditionDecreasingTriggerMode = plugin.StartConditionDecreasingTriggerMode;
                settings.EndConditionTriggerChannel = plugin.EndConditionTriggerChannel;
                settings.EndConditionTriggerValue = plugin.EndConditionTriggerValue;
                settings.EndConditionIncreasingTriggerMode = plugin.EndConditionIncreasingTriggerMode;
                settings.EndConditionDecreasingTriggerMode = plugin.EndConditionDecreasingTriggerMode;
                settings.EndConditionDelay = plugin.EndConditionDelay;
                if (plugin.PassConditions != null)
                {
                    foreach (PassCondition passCnd in plugin.PassConditions)
                    {
                        // Channel is assigned first in the initializer, which matters because the
                        // Channel setter zeroes every other value; the later setters then convert
                        // the user-unit values back to base units, and setting the thresholds may
                        // widen MaxValue or MinValue beyond the copied range.
                        settings.ADASPassConditions.Add(new PassCondition() { Channel = passCnd.Channel, MaxValue = passCnd.MaxValue, MinValue = passCnd.MinValue, ThresholdHigh = passCnd.ThresholdHigh, ThresholdLow = passCnd.ThresholdLow });
                    }
                }
                plugin.OverWriteSettings(settings);//Need to throw the settings into the spot where they are expected to go
            }
            base.OnDeserialized(plugin, context);
            // Thresholds are rebuilt after the base deserialization so that they come from the
            // settings now in place.
            SetColumnThresholdsBasedOnPassConditions(plugin);
        }

        /// <summary>
        /// Clears all thresholds, then adds threshold information for each pass condition that has
        /// a channel and, for most channels, makes sure the result grid has a column for that
        /// channel with the default aggregate mode.
        /// </summary>
        private void SetColumnThresholdsBasedOnPassConditions(ADASGeneralTestViewModel plugin)
        {
            ClearThresholds(plugin);
            foreach (PassCondition passcnd in ((ADASGeneralSettings)plugin.MySetting).ADASPassConditions)
            {
                if (passcnd.Channel != null)
                {
                    double? lowThreshold = null;
                    double? highThreshold = null;
                    // A threshold is passed as null only when both thresholds are zero; otherwise
                    // both are passed. For example, Low 0 and High 0 give null and null, while Low
                    // 0 and High 5 give 0 and 5.
                    if ((passcnd.ThresholdLow != passcnd.ThresholdHigh) || (passcnd.ThresholdLow != 0))
                    {
                        lowThreshold = passcnd.ThresholdLow;
                    }
                    if ((passcnd.ThresholdLow != passcnd.ThresholdHigh) || (passcnd.ThresholdHigh != 0))
                    {
                        highThreshold = passcnd.ThresholdHigh;
                    }
                    AddThresholdInformation(plugin, passcnd.Channel, lowThreshold, highThreshold, passcnd.MinValue, passcnd.MaxValue);
                    // Conditions on distance, elapsed time, longitudinal acceleration or the
                    // YourMessage standard channel get threshold information but no grid-column
                    // handling.
                    if ((passcnd.Channel.ChannelName != ChannelNames.Distance) &&
                                (passcnd.Channel.ChannelName != ChannelNames.ElapsedTime) &&
                                (passcnd.Channel.StandardChannel2 != VBoxChannel2.YourMessage) &&
                                (passcnd.Channel.ChannelName != ChannelNames.LongitudinalAcceleration))
                    {
                        // Every column is deselected before one is made current for this
                        // condition.
                        for (int i = plugin.SelectedGridArea.GridColumns.Count - 1; i >= 0; i--) plugin.SelectedGridArea.GridColumns[i].IsSelected = false;
                        eAggregateMode defaultMode = ((ADASGeneralSettings)plugin.MySetting).EndConditionDelay != 0 ? eAggregateMode.Average : eAggregateMode.Average;
                        // Looks up an existing column for the condition's channel by Equals,
                        // skipping columns that have no channel.
                        GridColumnInfo LongColumn = plugin.SelectedGridArea.GridColumns.FirstOrDefault(c => ((c.Channel != null) && (c.Channel.Equals(passcnd.Channel))));
                        if (LongColumn == null)
                        {
                            plugin.CurrentlySelectedColumn = plugin.SelectedGridArea.GridColumns.Last();
                            plugin.AddColumnToResultGrid(passcnd.Channel, defaultMode);
                        }
                        else
                        {
                            plugin.CurrentlySelectedColumn = LongColumn;
                            //need to set the selected item, otherwise the ItemBinding where the AggregateMode is stored will be overwritten
                            LongColumn.ChangeAggregateMode(plugin.AvailableAggregateModes.First(d => d.Mode == defaultMode));
                        }
                        // The current column is cleared after each condition, so the next one
                        // starts with no column selected.
                        plugin.CurrentlySelectedColumn = null;
                    }
                }
            }
        }
    }
}
