/*
 * Pushes session load and unload events out to a plugin's graphs, map, video and validation state.
 * It also computes maths channels and plugin-defined channel placeholders on each incoming record,
 * manages map outlines and points for a plugin, and logs usage once per device. Maths channel
 * state lives in plugin.MathsChannelIntermediateDataByChannelGroup, keyed by channel group. It
 * carries previous, accumulated and integrated values from one record to the next, so records of a
 * group must be fed in time order. Map outlines and points created through these helpers get the
 * id prefix PluginID + "_". That prefix lets RemoveMapOutline, RemoveMapPoint and
 * RemoveAllMapOutlines find them again, and any add or remove sets OutlineFilesModifiedByPlugin.
 */
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// Runs the whole update synchronously on the UI dispatcher via Invoke. Graph and
        /// frequency-distribution updates are handed to Task.Run and not awaited, so map, video and
        /// validation refreshes below can finish before the graphs do.
        /// </summary>
        private void RefreshFramesBasedOnSessionLoadedOrRemoved(PluginViewModelBase plugin, bool loaded, bool rescanning, List<string> sessionNames, bool ignoreGraphRefresh = false, List<ChannelInfo> smoothLevelChangedChannels = null, bool reloadingAfterCut = false, bool reloadingAfterVideoMerge = false, bool reloadingAfterLatLongChannelChange = false)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                if (rescanning)
                {
                    // Only sessions present in PastSessionColorsBeforeCut get a colour restored;
                    // the dictionary is read here but not cleared.
                    if (loaded)
                    {
                        //restore previous graph colors if session reloaded after cut
                        foreach (var sessionName in sessionNames)
                        {
                            if (plugin.PastSessionColorsBeforeCut.ContainsKey(sessionName))
                            {
                                plugin.SessionInfos[sessionName].Colour = plugin.PastSessionColorsBeforeCut[sessionName];
                            }
                        }
                    }
                }
                // When rescanning an unload, everything below is skipped, including map, video and
                // validation refreshes.
                if (!loaded && rescanning)//if rescanning, then plugin has been already cleared and hence there is no need to handle unloads
                {
                    return;//session removals are ignored during rescanning
                }

                if (!ignoreGraphRefresh)
                {
                    // Every threshold is checked against every graph; a graph whose available list
                    // lacks the channel yields null from FirstOrDefault and is left alone.
                    if (plugin.ChannelThresholds != null && plugin.GraphVMCollection != null)
                    {
                        //restore selection for channels that have thresholds (if the channel has been removed, the code below will simply find no channel and return null, so there is no need to check for availability)
                        foreach (ChannelThreshold channelThreshold in plugin.ChannelThresholds)
                        {
                            foreach (var graphvm in plugin.GraphVMCollection)
                            {
                                var channel = graphvm.ChannelsAvailableList.FirstOrDefault(c => c.Channel.Equals(channelThreshold.Channel));
                                if (channel != null)
                                {
                                    channel.SelectedForYAxis = true;
                                }
                            }
                        }
                    }
                    if (plugin.GraphVMCollection != null)
                    {
                        foreach (var graphvm in plugin.GraphVMCollection)
                        {
                            // Each graph gets its own background task; the foreach variable is a
                            // fresh variable per iteration, so each lambda sees its own graphvm.
                            Task.Run(() =>
                            {
                                // An empty graph or a rescan gets one call with a null session
                                // name and true as the last argument; otherwise each name in
                                // sessionNames is passed in its own call with false.
                                if (graphvm.EmptyGraph || rescanning)
                                {
                                    graphvm.SessionLoadedOrRemoved(loaded, null, rescanning, smoothLevelChangedChannels, reloadingAfterCut, true);
                                }
                                else
                                {
                                    foreach (string session in sessionNames)
                                    {
                                        graphvm.SessionLoadedOrRemoved(loaded, session, rescanning, smoothLevelChangedChannels, reloadingAfterCut, false);
                                    }
                                }
                            });
                        }
                    }
                    // Only multiple-runs plugins carry frequency-distribution graphs; their
                    // SessionLoadedOrRemoved takes rescanning before the session name, unlike the
                    // graph call above.
                    if (plugin is MultipleRunsTestViewModel multipleRunsTest && multipleRunsTest.FreqDistGraphVMs != null)
                    {
                        foreach (var graphvm in multipleRunsTest.FreqDistGraphVMs)
                        {
                            Task.Run(() =>
                            {
                                if (rescanning)
                                {
                                    graphvm.SessionLoadedOrRemoved(loaded, rescanning, null, smoothLevelChangedChannels);
                                }
                                else
                                {
                                    foreach (string session in sessionNames)
                                    {
                                        graphvm.SessionLoadedOrRemoved(loaded, rescanning, session, smoothLevelChangedChannels);
                                    }
                                }
                            });
                        }
                    }
                }

                if (plugin.HasMap)
                {
                    // The map gets a single reload flag that is true after either a cut or a
                    // latitude/longitude channel change.
                    plugin.MapVM.SessionLoadedOrRemoved(loaded, rescanning, reloadingAfterCut || reloadingAfterLatLongChannelChange, sessionNames);
                }
                if (plugin.HasVideo)
                {
                    plugin.VideoVM.SessionLoadedOrRemoved(loaded, rescanning);
                    // The video flag is refreshed unless this is a rescan with visibility set
                    // manually and no video merge, e.g. rescanning=true,
                    // reloadingAfterVideoMerge=false, InVisibilitySetManually=true skips it.
                    if (!rescanning || reloadingAfterVideoMerge || !plugin.VideoVM.InVisibilitySetManually)
                    {
                        plugin.HasVideoFile = plugin.VideoVM.HasVideo;
                        plugin.ShowOrHideVideoBasedOnFileAvailability();
                    }
                }
                // The null check reads the mySetting field while the refresh goes through the
                // MySetting property; the PropertyRefresh calls that follow make bindings re-read
                // the validation properties after the validity recalculation.
                if (plugin.mySetting != null)
                {
                    plugin.MySetting.RefreshConfigurationValidity();
                    plugin.PropertyRefresh(nameof(plugin.ConfigurationInvalid));
                    plugin.PropertyRefresh(nameof(plugin.DataValidationMessage));
                    plugin.PropertyRefresh(nameof(plugin.DataInValid));
                    plugin.PropertyRefresh(nameof(plugin.ValidationMessages));
                    plugin.PropertyRefresh(nameof(plugin.DataBasedWarningMessage));
                }
            });
        }

        /// <summary>
        /// Called once per record; nothing happens unless at least one maths channel belongs to the
        /// record's channel group.
        /// </summary>
        private void CalculateMathsChannels(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record, List<Settings.MathsChannel> mathsChannelsToCompute)
        {
            if (mathsChannelsToCompute != null && mathsChannelsToCompute.Any(c => c.GroupId == record.GroupId))
            {
                MathsChannelCalculationData currentChannelGroupMathsData;
                // The first record of a group creates its intermediate data and seeds
                // UtcTimeIncludingDay with that record's time, so timeDiff for that first record
                // is 0.
                if (plugin.MathsChannelIntermediateDataByChannelGroup.ContainsKey(record.GroupId))
                {
                    currentChannelGroupMathsData = plugin.MathsChannelIntermediateDataByChannelGroup[record.GroupId];
                }
                else
                {
                    currentChannelGroupMathsData = new MathsChannelCalculationData();
                    currentChannelGroupMathsData.UtcTimeIncludingDay = record.GetUtcTimeIncludingDay();
                    plugin.MathsChannelIntermediateDataByChannelGroup.Add(record.GroupId, currentChannelGroupMathsData);
                }

                foreach (Settings.MathsChannel mathsChannel in mathsChannelsToCompute)
                {
                    if (mathsChannel.GroupId == record.GroupId)
                    {
                        // Every maths channel of the group is first written with value 0, so the
                        // record holds all of them before any is evaluated; VbbSession records get
                        // the group-aware channel type.
                        MelmevoChannel channelToAdd = session is VbbSession ? new VbbMelmevoChannel(mathsChannel.Name, mathsChannel.Unit, 0, mathsChannel.GroupId, mathsChannel.GroupName) : new MelmevoChannel(mathsChannel.Name, 0, mathsChannel.Unit);//add or replace maths channels with some initial values, so that each channels record will have all maths channels
                        record.AddOrModifyChannelValue(session, channelToAdd, plugin);
                    }
                }

                // This is the group's own dictionary, not a copy, so the writes made further down
                // persist into the next record's call.
                Dictionary<string, double> rawDataForMathsChannelValueAccumulation = currentChannelGroupMathsData.RecentRawDataForMathsChannel;//if any sub channel of a maths channel is a maths channel then all raw data needs to be held to accumulate them when maths channels are calculted further down

                //accumulated maths channels need very raw data from the sensors as it must be calculated on every record. once the accumulated value is calculated, the raw data is no longer kept as a reference
                #region keep track of accumulated maths channel values using a seperate record

                //save accumulated maths channel values on a seperate track
                if (currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation == null)
                {
                    currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation = new ChannelsRecord(record.GroupId);
                }

                //variable to save integrated values for maths channels
                if (currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation == null)
                {
                    currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation = new ChannelsRecord(record.GroupId);
                }

                //variable to save previous sample values for maths channels
                if (currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation == null)
                {
                    // The previous-sample record starts as a copy of the first record, so prev_
                    // and roc_ terms on the first record see the same values as the current
                    // record.
                    currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation = record.CloneChannelValues();//this record is cleared at the end of the foreach and hence set as a clone of the original record here
                }
                #endregion

                // The tracking lists are built once per group, from the maths channels passed on
                // that first call; later calls reuse them as they are.
                if (currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels == null)//this code needs to run only once, populating the channels required for processing maths channels
                {
                    currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels = new List<MelmevoChannel>();
                    currentChannelGroupMathsData.RequiresPreviousSampleValue = new List<string>();
                    currentChannelGroupMathsData.RequiresAccumulativeSampleValue = new List<string>();
                    currentChannelGroupMathsData.RequiresIntegratedSampleValue = new List<string>();

                    foreach (Settings.MathsChannel mathsChannel in mathsChannelsToCompute)
                    {
                        // Maths channels with an unavailable dependant are left out of tracking
                        // here, but they still get a placeholder above and are still evaluated in
                        // the loop further down.
                        if (mathsChannel.GroupId == record.GroupId && !mathsChannel.AtleastOneDependantChannelNotAvailable)
                        {
                            // The maths channel itself is tracked by name, so its own computed
                            // value can feed previous, accumulated or integrated tracking.
                            currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels.Add(new MelmevoChannel(mathsChannel.Name, 0, mathsChannel.Unit)); //such maths channels are those that require significant calculation in each run. Setting value to 0 because it would be overwritten with results of calculation

                            //determine whether any sub-channel of the maths channel is accumulated one. for those channels we need to track the raw data if the raw data specified is a maths channel or the sub-channel representing a maths channel
                            if (mathsChannel.Accumulate)
                            {
                                currentChannelGroupMathsData.RequiresAccumulativeSampleValue.Add(mathsChannel.Name);
                            }
                            else if (mathsChannel.Integrate)
                            {
                                currentChannelGroupMathsData.RequiresIntegratedSampleValue.Add(mathsChannel.Name);
                                currentChannelGroupMathsData.RequiresPreviousSampleValue.Add(mathsChannel.Name);
                            }

                            if (mathsChannel.ElementsUsed != null)
                            {
                                foreach (ExpressionElement expressionElement in mathsChannel.ElementsUsed)
                                {
                                    MelmevoChannel rchnl = expressionElement.GetChannelInExpression();
                                    if (rchnl != null)
                                    {
                                        //grab track channels available in the expression to the collection of channels that requires to be tracked for computing maths channels
                                        if (!currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels.Any(c => (c.StandardChannel == rchnl.StandardChannel && rchnl.StandardChannel != VBoxChannel.None) ||
                                                                                                                                (string.Compare(c.Name, rchnl.Name, true) == 0 && !string.IsNullOrEmpty(c.Name) && c.StandardChannel == VBoxChannel.None)))
                                        {
                                            currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels.Add(rchnl);
                                        }

                                        #region grab previous/accumulative sample values in seperate list but without duplicating values from standard channels
                                        // The expression prefix decides which history a channel
                                        // needs: prev_ and roc_ need the previous sample, accum_
                                        // needs a running sum, and intgr_ needs both a running
                                        // integral and the previous sample for the trapezoid.
                                        if (expressionElement.InsertText.StartsWith("prev_") || expressionElement.InsertText.StartsWith("roc_")) //use of roc_ is just one level more abstraction from prev_ for end user
                                        {
                                            if (!currentChannelGroupMathsData.RequiresPreviousSampleValue.Contains(rchnl.GetKey()))
                                            {
                                                currentChannelGroupMathsData.RequiresPreviousSampleValue.Add(rchnl.GetKey());
                                            }
                                        }
                                        else if (expressionElement.InsertText.StartsWith("accum_"))
                                        {
                                            if (!currentChannelGroupMathsData.RequiresAccumulativeSampleValue.Contains(rchnl.GetKey()))
                                            {
                                                currentChannelGroupMathsData.RequiresAccumulativeSampleValue.Add(rchnl.GetKey());
                                            }
                                        }
                                        else if (expressionElement.InsertText.StartsWith("intgr_"))
                                        {
                                            if (!currentChannelGroupMathsData.RequiresIntegratedSampleValue.Contains(rchnl.GetKey()))
                                            {
                                                currentChannelGroupMathsData.RequiresIntegratedSampleValue.Add(rchnl.GetKey());
                                            }
                                            if (!currentChannelGroupMathsData.RequiresPreviousSampleValue.Contains(rchnl.GetKey()))
                                            {
                                                currentChannelGroupMathsData.RequiresPreviousSampleValue.Add(rchnl.GetKey());
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }

                #region append maths channels
                // Captured once, before any tracking update, so advancing UtcTimeIncludingDay
                // later in this call does not change the interval used for this record; e.g. a
                // stored 100.0 and a record at 100.1 give 0.1.
                double timeDiff = record.GetUtcTimeIncludingDay() - currentChannelGroupMathsData.UtcTimeIncludingDay;
                foreach (Settings.MathsChannel mathsChannel in mathsChannelsToCompute)
                {
                    if (mathsChannel.GroupId == record.GroupId)
                    {
                        double updatedRawDataForMathsChannelValueAccumulation;
                        // Each maths channel's raw carry-over from the previous record's
                        // evaluation, or 0 before the first evaluation.
                        double rawDataForMathsChannel = rawDataForMathsChannelValueAccumulation.ContainsKey(mathsChannel.Name) ? rawDataForMathsChannelValueAccumulation[mathsChannel.Name] : 0;
                        // Evaluation sees the tracking records as they stood after the previous
                        // record; they are only updated for this record further down.
                        double mathsChannelValue = mathsChannel.Evaluate(session, plugin, record, currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation, currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation, currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation, timeDiff, rawDataForMathsChannel, out updatedRawDataForMathsChannelValueAccumulation);
                        // The computed value overwrites the 0 placeholder; this channel type is
                        // used for every session type, with an empty group name.
                        VbbMelmevoChannel vbbMelmevoChannel = new VbbMelmevoChannel(mathsChannel.Name, mathsChannel.Unit, mathsChannelValue, mathsChannel.GroupId, string.Empty);
                        record.AddOrModifyChannelValue(session, vbbMelmevoChannel, plugin);

                        // Stores the updated raw value under the maths channel's name, for the
                        // next record's evaluation and for the previous-sample update below.
                        if (rawDataForMathsChannelValueAccumulation.ContainsKey(mathsChannel.Name))//important to update as mathsChannel elements used could be used in accumulated channels which rely on the raw data (non-maths) values which this node holds
                        {
                            rawDataForMathsChannelValueAccumulation[mathsChannel.Name] = updatedRawDataForMathsChannelValueAccumulation;
                        }
                        else
                        {
                            rawDataForMathsChannelValueAccumulation.Add(mathsChannel.Name, updatedRawDataForMathsChannelValueAccumulation);
                        }
                    }
                }
                #endregion


                #region keep track of accumulated maths channel values using a seperate record
                // Runs after every maths channel has been evaluated, so the previous, accumulated
                // and integrated records move forward to this record only once its results are in.
                foreach (MelmevoChannel chnl in currentChannelGroupMathsData.ChannelsRequiresToBeTrackedForMathsChannels)
                {
                    // Find returns null for tracked sensor channels, so a null mathsChannel means
                    // a plain channel and takes the else branch below.
                    Settings.MathsChannel mathsChannel = mathsChannelsToCompute.Find(c => c.GroupId == record.GroupId && c.Name == chnl.Name);

                    double? currentRawValue, lastRawValue = null, accumulatedValue = null, integratedValue = null;
                    if (chnl.StandardChannel == VBoxChannel.Time)
                    {
                        // The Time channel is tracked as UTC time including day, not as a stored
                        // channel value.
                        currentRawValue = record.GetUtcTimeIncludingDay();
                    }
                    else
                    {
                        currentRawValue = record.GetChannelValue(chnl, plugin);
                    }

                    double tempUtcTimeIncludingDay = record.GetUtcTimeIncludingDay();

                    #region update local chnlValue.Value (recalc)
                    if (currentChannelGroupMathsData.RequiresPreviousSampleValue.Contains(chnl.GetKey()))
                    {
                        lastRawValue = currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation.GetTemporaryChannelValue(chnl);
                        // Falls back to the current value when no previous value is stored, giving
                        // a constant (zero rate of change) instead of a gap.
                        lastRawValue = (lastRawValue != null) ? lastRawValue : currentRawValue; //important to keep a constant value for rate of change maths channel even if tracked channel value is not available
                        // Only reached when both previous and current values are missing; the
                        // previous record is seeded with 0 and the group time is reset to that
                        // record's time.
                        if (lastRawValue == null)
                        {
                            MelmevoChannel channel = chnl.Clone();//when lastRawValue is missed, updating previous sample record with zero, so that the zeroed value is used for next run
                            channel.Value = 0;
                            currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                            currentChannelGroupMathsData.UtcTimeIncludingDay = currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation.GetUtcTimeIncludingDay();
                        }
                    }
                    if (currentChannelGroupMathsData.RequiresAccumulativeSampleValue.Contains(chnl.GetKey()))
                    {
                        accumulatedValue = currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation.GetChannelValue(chnl, (PluginViewModelBase)null);
                        // The first record seeds a running sum of 0 but leaves accumulatedValue
                        // null, so that record itself is not added; e.g. raw values 5 then 7 store
                        // 0 and then 7.
                        if (accumulatedValue == null)//if there is no cumulative value recorded before, start accumulating the current rawValue
                        {
                            MelmevoChannel channel = chnl.Clone();
                            channel.Value = 0;
                            currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                        }
                    }
                    if (currentChannelGroupMathsData.RequiresIntegratedSampleValue.Contains(chnl.GetKey()))
                    {
                        integratedValue = currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation.GetChannelValue(chnl, (PluginViewModelBase)null);
                        // The running integral is seeded the same way; the seeding record adds no
                        // area.
                        if (integratedValue == null)//if there is no integrated value recorded before, start accumulating the current rawValue
                        {
                            MelmevoChannel channel = chnl.Clone();
                            channel.Value = 0;
                            currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                        }
                    }
                    // With no current value, nothing is updated for this channel: the previous
                    // sample keeps its older value and the group time stays where it was.
                    if (currentRawValue != null)
                    {
                        if (lastRawValue != null || accumulatedValue != null || integratedValue != null)
                        {
                            if (mathsChannel != null) //non-maths channels should never trigger accumulating raw data
                            {
                                // A maths channel marked Integrate stores its own evaluated value
                                // as the integral instead of summing here.
                                if (integratedValue != null && mathsChannel.Integrate)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    channel.Value = currentRawValue.Value;//this more like accumulating value after exploiting the trapezoidal rule to reduce the curve between integration samples
                                    currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }
                                else if (integratedValue != null && lastRawValue != null)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // Trapezoid step; e.g. last 10, current 14 and timeDiff 0.5
                                    // give (24 × 0.5) / 2 = 6, which is added to the stored
                                    // integral.
                                    channel.Value = ((currentRawValue.Value + lastRawValue.Value) * timeDiff) / 2;//this is like accumulating value after exploiting the trapezoidal rule to reduce the curve between integration samples
                                    channel.Value += integratedValue.Value;
                                    currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }
                                if (accumulatedValue != null && mathsChannel.Accumulate)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // A maths channel marked Accumulate stores its own evaluated
                                    // value as the running sum.
                                    channel.Value = currentRawValue.Value;//this more like accumulating value after exploiting the trapezoidal rule to reduce the curve between integration samples
                                    currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }
                                else if (accumulatedValue != null)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // Other tracked maths channels add the current value to the
                                    // running sum.
                                    channel.Value = accumulatedValue.Value + currentRawValue.Value;
                                    currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }

                                //now update current raw value for next run for rate of change values
                                if (lastRawValue != null)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // For a maths channel, the previous sample keeps the raw
                                    // carry-over stored after evaluation rather than the displayed
                                    // result; it falls back to the current value when no
                                    // carry-over exists.
                                    channel.Value = rawDataForMathsChannelValueAccumulation.ContainsKey(chnl.Name) ? rawDataForMathsChannelValueAccumulation[chnl.Name] : currentRawValue.Value; //channels normally need the channel value of previous sample but when channel is a maths channel then we need to ensure to keep track of actual previous sample rather than maths channel result of previous sample, which doesn't reflect the reality
                                    currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);

                                    // Advances the group time, but only for channels that track a
                                    // previous sample; the next record's timeDiff is measured from
                                    // here.
                                    currentChannelGroupMathsData.UtcTimeIncludingDay = tempUtcTimeIncludingDay;
                                }
                            }
                            else
                            {
                                if (integratedValue != null && lastRawValue != null)
                                {
                                    // Sensor channels get the same trapezoid step as above, added
                                    // onto the stored integral.
                                    double integratedSampleForMathsChannel = ((currentRawValue.Value + lastRawValue.Value) * timeDiff) / 2;//this is like accumulating value after exploiting the trapezoidal rule to reduce the curve between integration samples
                                    MelmevoChannel channel = chnl.Clone();
                                    channel.Value = integratedValue.Value + integratedSampleForMathsChannel;
                                    currentChannelGroupMathsData.IntegratedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }
                                if (accumulatedValue != null)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // Sensor channels sum their raw values.
                                    channel.Value = accumulatedValue.Value + currentRawValue.Value;
                                    currentChannelGroupMathsData.AccumulatedSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                }
                                if (lastRawValue != null)
                                {
                                    MelmevoChannel channel = chnl.Clone();
                                    // Sensor channels store their current raw value as the next
                                    // record's previous sample, and the group time moves forward.
                                    channel.Value = currentRawValue.Value;
                                    currentChannelGroupMathsData.PreviousSampleForMathsChannelCalculation.AddOrModifyChannelValueTemporarilyInRecord(channel, null);
                                    currentChannelGroupMathsData.UtcTimeIncludingDay = tempUtcTimeIncludingDay;
                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
        }

        /// <summary>
        /// Writes a default-valued placeholder for each plugin-defined channel of the record's
        /// group that is not computed during test processing and not yet complete for this session.
        /// The default comes from SamplesInternalStorageOrganiser.GetDefaultValue by channel name.
        /// </summary>
        private void PopulatePluginDefinedChannels(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record)
        {
            if (plugin.ChannelsComputedByPluginMain != null)
            {
                foreach (PluginDefinedChannel newChannel in plugin.ChannelsComputedByPluginMain.Where(c => c.GroupId == record.GroupId && !c.ComputedWhileTestProcessing))
                {
                    if (!newChannel.IsCalculationCompleteForSession(session))
                    {
                        MelmevoChannel channelToAdd = session is VbbSession ? new VbbMelmevoChannel(newChannel.Channel.Name, newChannel.Channel.Units, SamplesInternalStorageOrganiser.GetDefaultValue(newChannel.Channel.Name), newChannel.GroupId, newChannel.GroupName) : new MelmevoChannel(newChannel.Channel.Name, SamplesInternalStorageOrganiser.GetDefaultValue(newChannel.Channel.Name), newChannel.Channel.Units);//add or replace plugin defined channels with some initial values, so that each channels record will have all plugin defined channels
                        record.AddOrModifyChannelValue(session, channelToAdd, plugin);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every mark from every graph before clearing the list; the removals need the
        /// list's contents, so the clear must come last. GraphVMCollection and XAxisEventMarks are
        /// not null-checked here.
        /// </summary>
        protected internal virtual void ClearXAxisEventMarks(PluginViewModelBase plugin)
        {
            foreach (GraphAreaViewModel graphvm in plugin.GraphVMCollection)
            {
                foreach (XAxisEventMark xaxismark in plugin.XAxisEventMarks)
                {
                    graphvm.RemoveXAxisEventMark(xaxismark);
                }
            }
            plugin.XAxisEventMarks.Clear();
        }

        /// <summary>
        /// Redraws by reusing the session-selection handler with a null sender.
        /// </summary>
        protected internal void RedrawFrames(PluginViewModelBase plugin)
        {
            PluginSessionInfo_SelectionChanged(null, plugin);
        }

        /// <summary>
        /// Matches on the end of the outline id, ignoring case; returns false when the plugin has
        /// no map.
        /// </summary>
        public bool IsOutlineLoaded(PluginViewModelBase plugin, string outlineFilename)
        {
            return plugin.HasMap && plugin.MapVM.outlineFiles.Any(o => o.Id.EndsWith(outlineFilename, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Data arrives through the callback; an outline is added only if the file yielded points,
        /// the plugin has a map, and the plugin has not changed outlines, unless force is set.
        /// </summary>
        protected internal void LoadCirFile(PluginViewModelBase plugin, string cirFilename, bool force = false)
        {
            MelmevoDataFile.MelmevoDataFile.Load(MelmevoDataFile.RequiredChannel.CIRFileData, MelmevoDataFile.RequiredCalculatedChannel.None, cirFilename, e =>
            {
                if (e.CirFileData != null && e.CirFileData.Count > 0)
                {
                    if (plugin.HasMap && (plugin.OutlineFilesModifiedByPlugin == false || force))
                    {
                        // The id is a new GUID without the plugin prefix, so RemoveAllMapOutlines
                        // only removes this outline when includeUserManuallyAddedOutlines is true.
                        plugin.MapVM.AddOutlineFile(new OutlineFile(Guid.NewGuid().ToString(), System.IO.Path.GetFileName(cirFilename), e.CirFileData.Select(d => new LatLongAndXY(d)).ToList(), new Geodetic(00, 00), Colors.Yellow, false, false, false, false, null, cirFilename));
                    }
                }
            });
        }

        protected void AddOrModifyMapOutline(PluginViewModelBase plugin, string outlineId, string caption, bool showCaptionOnMap, System.Windows.Media.Color outlineColour, Geodetic reference, List<LocalTangentPlane> XYpoints, bool refreshImmediately = false, bool addedByPlugin = true, bool isWgs84Points = false)
        {
            // Wraps each local tangent plane point in a LatLongAndXY with its other parts null,
            // then uses the list overload.
            AddOrModifyMapOutline(plugin, outlineId, caption, showCaptionOnMap, outlineColour, reference, XYpoints.Select(d => new LatLongAndXY(null, d, null)).ToList(), refreshImmediately, addedByPlugin, isWgs84Points);
        }

        /// <summary>
        /// Acts as add-or-replace: any outline with the same prefixed id is removed first. A
        /// non-null map label setting takes precedence over showCaptionOnMap.
        /// </summary>
        protected void AddOrModifyMapOutline(PluginViewModelBase plugin, string outlineId, string caption, bool showCaptionOnMap, System.Windows.Media.Color outlineColour, Geodetic reference, List<LatLongAndXY> points, bool refreshImmediately = false, bool addedByPlugin = true, bool isWgs84Points = false)
        {
            if (plugin.HasMap)
            {
                RemoveMapOutline(plugin, outlineId);
                plugin.MapVM.AddOutlineFile(new OutlineFile(plugin.PluginID + "_" + outlineId, caption, points, reference, outlineColour, plugin.MapVM?.ShowLabelForPathOrOutline ?? showCaptionOnMap, addedByPlugin, isWgs84Points), refreshImmediately);
                // Once set, later LoadCirFile calls without force add nothing.
                plugin.OutlineFilesModifiedByPlugin = true;
            }
        }

        protected void AddOrModifyMapPoint(PluginViewModelBase plugin, string pointid, string Caption, LocalTangentPlane XYLocation, Geodetic reference, System.Windows.Media.Color color, int size, System.Windows.Point? labelOffset)
        {
            if (plugin.HasMap)
            {
                // Add-or-replace for points, using the same prefixed id scheme as outlines.
                RemoveMapPoint(plugin, pointid);
                plugin.MapVM.AddMapPoint(plugin.PluginID + "_" + pointid, Caption, XYLocation, reference, color, size, labelOffset);
                plugin.OutlineFilesModifiedByPlugin = true;
            }
        }

        /// <summary>
        /// The modified flag is set whenever the map has a point list, even if no point with that
        /// id existed.
        /// </summary>
        protected void RemoveMapPoint(PluginViewModelBase plugin, string id)
        {
            if (plugin.HasMap && plugin.MapVM.MapPoints != null)
            {
                plugin.MapVM.RemoveMapPoint(plugin.PluginID + "_" + id);
                plugin.OutlineFilesModifiedByPlugin = true;
            }
        }

        /// <summary>
        /// Returns the outline that was removed, or null when the plugin has no map or the map has
        /// no outline files.
        /// </summary>
        protected OutlineFile RemoveMapOutline(PluginViewModelBase plugin, string id)
        {
            OutlineFile removedOutlineFile = null;
            if (plugin.HasMap && plugin.MapVM.HasOutlineFiles)
            {
                removedOutlineFile = plugin.MapVM.RemoveOutlineFile(plugin.PluginID + "_" + id);
                plugin.OutlineFilesModifiedByPlugin = true;
            }
            return removedOutlineFile;
        }

        protected void RemoveAllMapOutlines(PluginViewModelBase plugin, bool includeUserManuallyAddedOutlines = false)
        {
            if (plugin.HasMap && plugin.MapVM.HasOutlineFiles)
            {
                // Walks backwards so removing an entry does not shift the indices still to be
                // visited.
                for (int i = plugin.MapVM.outlineFiles.Count - 1; i >= 0; i--)
                {
                    // By default only ids carrying this plugin's prefix are removed; the flag
                    // extends removal to every outline.
                    if (includeUserManuallyAddedOutlines || plugin.MapVM.outlineFiles[i].Id.StartsWith(plugin.PluginID + "_"))
                    {
                        plugin.MapVM.RemoveOutlineFile(plugin.MapVM.outlineFiles[i]);
                        plugin.OutlineFilesModifiedByPlugin = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one usage log entry per device for sessions not yet logged; returns early when
        /// there are no sessions or all are already logged.
        /// </summary>
        private void Log(PluginViewModelBase plugin) 
        {
            if (plugin.SessionInfos.Count == 0) 
            {
                return;
            }

            if (plugin.SessionInfoList.All(c => c.Logged == true)) 
            {
                return;
            }

            // The plugin name is the last segment of the runtime type's namespace, so a derived
            // plugin logs under its own namespace.
            string pluginName = GetType().Namespace.Split('.').Last();
            // Sessions without a session object or device name are neither listed nor marked, so
            // they keep the All check false on later calls but never produce an entry.
            List<string> devices = plugin.SessionInfoList.Where(c => c.Session?.MelmevoName != null && c.Logged == false).Select(d => d.Session.MelmevoName).Distinct().ToList();

            foreach (string device in devices)
            {
                List<PluginLevelSessionInfo> deviceSessions = plugin.SessionInfoList.Where(d => d.Session?.MelmevoName == device && d.Logged == false).ToList();
                if (deviceSessions.Count == 0) 
                {
                    continue;
                }
                // Sessions are marked logged before the logger call, so they are not logged again
                // even when Instance is null and nothing is sent.
                deviceSessions.ForEach(c => c.Logged = true);

                List<string> sessionIds = deviceSessions.Select(c => c.Session.SessionKey.ToString()).ToList();

                // The version string is the plugin version and the parent window version separated
                // by " / ", with the second part empty when there is no parent window.
                Licensing.SoftwareUsageLogger.Instance?.Log(SoftwareSuites.TestSuite, pluginName, $"{plugin.VersionText} / {plugin.ParentWindowViewModel?.Version ?? string.Empty}", plugin.IsInOnlineMode ? "Online" : "Offline", device, sessionIds);
            }
        }
    }
}
