/*
 * These helpers keep a plugin view model's own lists of thresholds, x-axis event marks and areas
 * in step with every graph area view model in its GraphVMCollection and with its map. Most add and
 * remove helpers first change the plugin-level list and then pass the same object to each graph
 * area, skipping the graphs when the collection is null. Some steps pump the dispatcher at
 * background priority so that bound UI lists catch up before the next step reads them. Record
 * post-processing applies per-channel smoothing filters, and a maths-channel rescan walks the
 * session records, reports progress through the weak reference messenger and then calls itself
 * again to recheck completion.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Charts;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Base class for all plugin services
    /// </summary>
    public partial class PluginServiceBase
    {
        /// <summary>
        /// Adds the calibrated channels.
        /// </summary>
        /// <returns>Calibrated channels used by the plugin based on calibration type</returns>
        protected internal IEnumerable<MelmevoChannel> CalibratedChannels(PluginViewModelBase plugin, Type calibrationType)
        {
            // As an iterator, nothing here runs until the caller enumerates the result.
            // ChannelsToCalibrate is called twice, once for the null check and once to loop, and a
            // null result gives an empty sequence.
            if (ChannelsToCalibrate(plugin, calibrationType) != null)
            {
                // The calibration is looked up once per enumeration, and its postfix is appended
                // to every yielded name.
                Calibration calib = CalibrationManager.GetCalibrationForType(calibrationType);

                foreach (MelmevoChannel ch in ChannelsToCalibrate(plugin, calibrationType))
                {
                    // Channels with a null or empty name are skipped, so the output can be shorter
                    // than the input.
                    if (!string.IsNullOrEmpty(ch.Name))
                    {
                        // A new channel is built rather than the input being changed, so a channel
                        // named Speed yields one named Speed followed by the calibration's
                        // postfix, keeping the original units.
                        yield return new MelmevoChannel(ch.Name + calib.ChannelPostFix, 0, ch.Units);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the threshold information. It will inform graph and map about the threshold information
        /// Use it in loading results to paint pass/fail information on the map and graph
        /// </summary>
        protected void AddThresholdInformation(PluginViewModelBase plugin, ChannelInfo channel, double? thresholdLow, double? thresholdHigh, double? minrange, double? maxrange)
        {
            // The channel is selected on each graph's Y axis before the threshold is created, and
            // the dispatcher is pumped so the graphs' series lists reflect that selection before
            // threshold lines are added to the relevant data series.
            IncludeChannelInYAxis(plugin, channel);
            //Force y available channel list to get updated
            CommandHelper.DoEvents(DispatcherPriority.Background);
            ChannelThreshold threshold = new ChannelThreshold(channel, thresholdLow, thresholdHigh, minrange, maxrange);
            // The threshold is kept on the plugin even when there are no graphs; ClearThresholds
            // later uses this list to remove lines from every graph.
            plugin.ChannelThresholds.Add(threshold);

            if (plugin.GraphVMCollection != null)
            {
                foreach (GraphAreaViewModel graphVM in plugin.GraphVMCollection)
                {
                    graphVM.AddThresholdLineToRelevantDataSeries(threshold);
                }
            }
        }

        /// <summary>
        /// Imports the areas from other active plugins.
        /// </summary>
        protected void ImportAreasFromOtherActivePlugins(PluginViewModelBase plugin)
        {
            // The flag lets the validation message be refreshed once after all prompts, and not at
            // all if every prompt was declined.
            bool areasImported = false;

            //do not proceed if the map doesn't have category
            if (plugin.MapVM.MapRegionAvailableCategories == null)
            {
                // Without map region categories the imported polygons could not be categorised, so
                // the method returns before any prompt is shown.
                return;
            }

            //IF have selected something in the list, don't proceed
            if (plugin.MySetting == null || (plugin.MySetting.Areas != null && plugin.MySetting.Areas.Any()))
            {
                // Import is only offered when this plugin has settings and no areas of its own
                // yet.
                return;
            }

            // Each other active plugin that has areas gets its own yes/no prompt, so accepting
            // several prompts merges the areas of all of them into this plugin.
            foreach (Dockable item in plugin.ParentWindowViewModel.ActivePlugins)
            {
                // The plugin's own dockable entry is skipped by reference comparison.
                if (item.ViewModel != plugin)
                {
                    //If not have settings or not have settings with areas, iterate with next plugin
                    if (item.ViewModel?.MySetting?.Areas == null || !item.ViewModel.MySetting.Areas.Any())
                    {
                        continue;
                    }

                    if (DialogService.MyInstance.ShowMessageBox(plugin.ParentWindowViewModel, String.Format(Properties.Resources.ImportAreasMessage, item.Caption), Properties.Resources.ImportAreasCaption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        // Each area is both stored in settings and drawn on the map, so the two
                        // stay consistent.
                        item.ViewModel.MySetting.Areas.ForEach(a =>
                        {
                            plugin.MySetting.AddArea(a);
                            plugin.MapVM.ImportPolygon(a);
                        });

                        areasImported = true;
                    }
                }
            }

            //Do event arg message only if something is imported
            if (areasImported)
            {
                plugin.RefreshDataValidationMessage();
            }
        }

        /// <summary>
        /// Includes the channel in Y axis ( Channel must be available in channel list, else not included).
        /// </summary>
        protected void IncludeChannelInYAxis(PluginViewModelBase plugin, ChannelInfo channel)
        {
            // Nothing happens until the plugin is loaded and has graphs; each graph is searched
            // with Equals, and graphs whose available list lacks the channel are left unchanged
            // without error.
            if (plugin.GraphVMCollection != null && plugin.IsPluginLoaded)
            {
                foreach (GraphAreaViewModel graphVM in plugin.GraphVMCollection)
                {
                    AxisChannel axisChannel = graphVM.ChannelsAvailableList.FirstOrDefault(c => c.Channel.Equals(channel));
                    if (axisChannel != null)
                    {
                        axisChannel.SelectedForYAxis = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the x axis event marks to the Graph
        /// </summary>
        protected internal void AddXAxisEventMarks(PluginViewModelBase plugin, string eventmarkerid, TimeSeconds eventTime, string sessionKey, Guid? testId = null, string label = null, bool alwaysShowLabel = false, bool tieEventMarkColourWithDataseriesColor = false, ImageSource icontoDisplayInsteadofLabel = null, Action<ThresholdLineIconClickedEventArgs> iconClickCallBack = null)
        {
            // This overload positions the mark by time within a session and can tie it to a test
            // through testId.
            XAxisEventMark xAxisEventMark = new XAxisEventMark(eventmarkerid, eventTime, sessionKey, testId, label, alwaysShowLabel, tieEventMarkColourWithDataseriesColor, icontoDisplayInsteadofLabel, iconClickCallBack);
            plugin.XAxisEventMarks.Add(xAxisEventMark);
            if (plugin.GraphVMCollection != null)
            {
                foreach (GraphAreaViewModel graphVM in plugin.GraphVMCollection)
                {
                    graphVM.AddXAxisEventMark(xAxisEventMark);
                }
            }
        }

        /// <summary>
        /// Adds an x axis event mark when a xaxis channel is being used
        /// </summary>
        protected internal XAxisEventMark AddXAxisEventMarks(PluginViewModelBase plugin, string eventMarkerId, string sessionKey, MelmevoChannel xaxisChannel, double xaxisValueInBaseUnit, string label = null, bool alwaysShowLabel = false, bool tieEventMarkColourWithDataseriesColor = false, ImageSource icontoDisplayInsteadofLabel = null, Action<ThresholdLineIconClickedEventArgs> iconClickCallBack = null)
        {
            // This overload positions the mark by a value of an x-axis channel in its base unit,
            // and returns the mark so the caller can keep it.
            XAxisEventMark xAxisEventMark = new XAxisEventMark(eventMarkerId, sessionKey, xaxisChannel, xaxisValueInBaseUnit, label, alwaysShowLabel, tieEventMarkColourWithDataseriesColor, icontoDisplayInsteadofLabel, iconClickCallBack);
            plugin.XAxisEventMarks.Add(xAxisEventMark);
            if (plugin.GraphVMCollection != null)
            {
                foreach (GraphAreaViewModel graphVM in plugin.GraphVMCollection)
                {
                    graphVM.AddXAxisEventMark(xAxisEventMark);
                }
            }

            return xAxisEventMark;
        }

        /// <summary>
        /// Adds the completed test marker line in the graph
        /// </summary>
        protected internal void AddXAxisEventMarks(PluginViewModelBase plugin, string eventmarkerid, TestRunResultBase testResult, TestRunLineResultBase lineResult, string label = null, bool alwaysShowLabel = false, bool tieEventMarkColourWithDataseriesColor = false, ImageSource icontoDisplayInsteadofLabel = null, Action<ThresholdLineIconClickedEventArgs> iconClickCallBack = null)
        {
            // The line result's UTC time including the day is cast to TimeSeconds, and the test
            // result's session key and Id are passed through to the time-based overload.
            AddXAxisEventMarks(plugin, eventmarkerid, (TimeSeconds)lineResult.TestConditionLineResult.GetUtcTimeIncludingDay(lineResult.Session), testResult.SessionKey, testResult.Id, label, alwaysShowLabel, tieEventMarkColourWithDataseriesColor, icontoDisplayInsteadofLabel, iconClickCallBack);
        }

        /// <summary>
        /// Removes the x axis event mark.
        /// </summary>
        protected internal void RemoveXAxisEventMark(PluginViewModelBase plugin, TimeSeconds eventTime)
        {
            // Matching is by exact double equality of EventTime; only the first match is removed
            // even if several marks share a time, and no match does nothing.
            XAxisEventMark xAxisEventMarkRemove = plugin.XAxisEventMarks.FirstOrDefault(c => (double)c.EventTime == (double)eventTime);
            if (xAxisEventMarkRemove != null)
            {
                plugin.XAxisEventMarks.Remove(xAxisEventMarkRemove);
                if (plugin.GraphVMCollection != null)
                {
                    foreach (GraphAreaViewModel graphVM in plugin.GraphVMCollection)
                    {
                        graphVM.RemoveXAxisEventMark(xAxisEventMarkRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the threshold.
        /// </summary>
        protected void ClearThresholds(PluginViewModelBase plugin)
        {
            foreach (GraphAreaViewModel gm in plugin.GraphVMCollection)
            {
                // Zoom is reset only when thresholds exist, and the command is run synchronously
                // through the application dispatcher.
                if (plugin.ChannelThresholds.Count > 0 && gm.ZoomResetCommand != null)
                {
                    Helper.ApplicationCurrentDispatcher.Invoke(() => gm.ZoomResetCommand.Execute(null));
                }
                // The dispatcher is pumped after the zoom reset so it is processed before the
                // threshold lines are removed.
                CommandHelper.DoEvents(DispatcherPriority.Background);
                foreach (ChannelThreshold threshold in plugin.ChannelThresholds)
                {
                    gm.RemoveThreshold(threshold);
                }
            }
            // The plugin list is cleared only after the loop, so every graph is given the full set
            // of thresholds to remove.
            plugin.ChannelThresholds.Clear();
        }

        /// <summary>
        /// Apply smoothing information.
        /// </summary>
        private void ApplySmoothingBasedOnConfig(PluginViewModelBase plugin, SessionBase session, ChannelsRecord currentRecord, List<ChannelsRecord> forwardRecords)
        {
            // Only smoothing entries that need calculation for the current session and have a
            // nonzero smooth level change the record.
            if (plugin.SmoothingInformationHavingSmoothLevels != null && plugin.SmoothingInformationHavingSmoothLevels.Count > 0)
            {
                foreach (ChannelSmoothingInfo smoothingInfo in plugin.SmoothingInformationHavingSmoothLevels.Where(c => c.RequiresSmoothingCalculationForCurrentSession))
                {
                    if (smoothingInfo.SmoothLevel != 0)
                    {
                        // For VBB sessions only channels whose group id matches the current
                        // record's group are smoothed; for other session types every qualifying
                        // channel is.
                        if (!(session is VbbSession) || smoothingInfo.Channel.GetGroupId(session, plugin) == currentRecord.GroupId)
                        {
                            // The filter reads ahead by the smooth level: with SmoothLevel 3 and
                            // five forward records the index is 2, the third record ahead; with
                            // only two forward records the index is -1 and the current record's
                            // own value is used.
                            int forwardRecordIndex = forwardRecords != null && forwardRecords.Count >= smoothingInfo.SmoothLevel ? smoothingInfo.SmoothLevel - 1 : -1;
                            ChannelsRecord forwardRecord = forwardRecordIndex == -1 ? null : forwardRecords[forwardRecordIndex];
                            MelmevoChannel channel = currentRecord.GetMelmevoChannelAndValue(session, smoothingInfo.Channel, plugin, false);
                            MelmevoChannel forwardChannel = forwardRecord == null ? channel : forwardRecord.GetMelmevoChannelAndValue(session, smoothingInfo.Channel, plugin, false);
                            // If the current record lacks the channel, nothing is written for that
                            // smoothing entry.
                            if (channel != null)
                            {
                                // The filter is fed the forward value; a null output falls back to
                                // the raw forward value, and the result is written back into the
                                // current record under the plugin's ContentID.
                                double? nextSmoothedValue = smoothingInfo.Filter.GetNextValue(forwardChannel.Value);
                                channel.Value = nextSmoothedValue.HasValue ? nextSmoothedValue.Value : forwardChannel.Value;
                                currentRecord.ReplaceChannelValue(session, plugin.ContentID, channel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the rescan for math channel if necessary.
        /// </summary>
        private void DoRescanForMathsChannelIfNecessary(PluginViewModelBase plugin, VbbSession session)
        {
            // Only plugin-computed channels not yet complete for this session are considered; an
            // empty list ends the method, which is what stops the repeated call at the end.
            List<PluginDefinedChannel> channelsComputedByPluginMain = plugin.ChannelsComputedByPluginMain.Where(c => !c.IsCalculationCompleteForSession(session)).ToList();
            if (channelsComputedByPluginMain.Count != 0)
            {
                //Wait for CommandManager to settle down
                CommandHelper.DoEvents(DispatcherPriority.Background);
                CommandManager.InvalidateRequerySuggested();

                // The dependant channels of all pending channels, with null lists treated as
                // empty, limit which channels are read from the session records.
                List<MelmevoChannel> channelToScan = channelsComputedByPluginMain.SelectMany(c => c.DependantChannels ?? new List<MelmevoChannel>()).ToList();

                // Intermediate maths data is cleared and each incomplete channel is told a rescan
                // started before any record is processed, so calculations begin from a fresh
                // state.
                plugin.MathsChannelIntermediateDataByChannelGroup.Clear();
                plugin.ChannelsComputedByPluginMain.Where(c => !c.IsCalculationCompleteForSession(session)).ToList().ForEach(c => c.ReScanInitiated(session, plugin));

                // Only maths channels that report ready for calculation are computed in this pass.
                List<Melmevo.VBOXTestSuite.PluginBase.Settings.MathsChannel> mathsChannels = plugin.ChannelsComputedByPluginMain.Where(c => c.IsMathsChannel && c.ReadyForCalculation).Select(d => d.MathsChannel).ToList();

                // The session length is the progress maximum, and each record's progress is its
                // time minus the start, so start 100 and end 400 give a maximum of 300 and a
                // record at 250 gives 150. Both StartTime and EndTime must have values.
                double overAllSessionTime = (double)session.EndTime.Value - (double)session.StartTime.Value;
                session.ClearTemporarilyStoredData();
                foreach (ChannelsRecord channelRecord in session.GetAllRecords(channelToScan))
                {
                    CalculateMathsChannels(plugin, session, channelRecord, mathsChannels);

                    double progressValue = channelRecord.GetUtcTimeIncludingDay() - (double)session.StartTime.Value;
                    //Update progress bar message
                    WeakReferenceMessenger.Default.Send(new ProgressBarMessage() { ProgressBarType = PluginBase.Messages.eProgressBarType.PreOrPostProcess, ProgressMax = overAllSessionTime, ProgressStep = 10, ProgressMessage = Properties.Resources.RescanningForMathsChannelMessage, ProgressValue = progressValue });
                }

                //Finally mark the recalculation as complete
                plugin.ChannelsComputedByPluginMain.ToList().ForEach(c => c.ReScanComplete(session));

                //Reset the progress bar
                WeakReferenceMessenger.Default.Send(new ProgressBarMessage() { ProgressBarType = PluginBase.Messages.eProgressBarType.PreOrPostProcess, ProgressMax = 0, ProgressMessage = string.Empty, ProgressValue = 0 });
                // Every plugin-computed channel has just been marked complete, so the repeated
                // call runs another pass only for channels that still report an incomplete
                // calculation.
                DoRescanForMathsChannelIfNecessary(plugin, session); //This should not cause infinite recursive call since there is a check in the beginning.
            }
        }

        /// <summary>
        /// NOTE: This method is intended to be used only internally.
        /// Gets the required channels for test.
        /// </summary>
        /// <returns>List of required channels for the test</returns>
        internal List<MelmevoChannel> GetRequiredChannelsForTest(PluginViewModelBase plugin, SessionBase session)
        {
            // Only services implementing ITestService return channels; the plugin is converted
            // with as, so a plugin that is not a MultipleRunsTestViewModel is passed as null, and
            // other services get an empty list.
            if (this is ITestService)
            {
                return (this as ITestService).GetRequiredChannelsForTest(plugin as MultipleRunsTestViewModel, session);
            }
            return new List<MelmevoChannel>();
        }
    }
}
