/*
 * Adapts the shared brake-test service to the R78 test. It supplies the trigger gauge text, the
 * report header, calibration titles and the channel lists for calibration. It also adds a second
 * set of threshold conditions to each run. When a run starts with a hand or foot brake force
 * channel configured, TestRunInitiated registers a dynamic condition whose thresholds are
 * percentages of the run's start speed, and stores its Id and the run on the view model.
 * AdditionalConditionTestResultReceived then matches incoming results against that stored Id and
 * hands them to the stored run. Every method reads its settings from plugin.MySetting as
 * R78BrakeTestSettings, so the view model is expected to carry that settings type.
 */
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    /// <summary>
    /// The R78 Brake Test Service.
    /// </summary>
    public class R78BrakeTestService : BrakeTestServiceBase<R78BrakeTestViewModel, R78TestResult, R78LineResult>
    {
        /// <summary>
        /// The start-on channel is the only dependency of the "Trigger" gauge. Nothing is yielded
        /// for any other key, or when the settings have no start-on channel.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, R78BrakeTestViewModel plugin, string pluginDefinedGaugeKey)
        {
            if (pluginDefinedGaugeKey == "Trigger")
            {
                if ((plugin.MySetting as R78BrakeTestSettings)?.StartOn?.Channel != null)
                {
                    yield return session.GetSessionChannelInfo((plugin.MySetting as R78BrakeTestSettings).StartOn.Channel, plugin);
                }
            }
        }

        /// <summary>
        /// Turns the start-on channel reading into on/off text for the "Trigger" gauge. Any other
        /// key, a missing start-on setting or a sample without a value falls through to the base
        /// implementation. The out category is set first because the out parameter must be assigned
        /// on every return path.
        /// </summary>
        protected override object GetCustomGaugeValue(R78BrakeTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime,
            SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            valueCategory = DashBoardDataEventArgs.ValueCategory.Default;

            if (key == "Trigger")
            {
                var startOn = (plugin.MySetting as R78BrakeTestSettings).StartOn;
                if (startOn != null)
                {
                    // GNSS group records are searched across all groups by the raw channel; other
                    // records are read through the ChannelInfo.
                    var channelValue = record is GNSSGroupChannelsRecord gnssGroupRecord
                        ? gnssGroupRecord.GetChannelValueFromAnyGroup(startOn.Channel, plugin)
                        : record.GetChannelValue(startOn, plugin);

                    if (channelValue.HasValue)
                    {
                        // For the standard-channel value 288230376151711744 the reading is treated
                        // as a flag: exactly 1 shows on, and any other value shows off.
                        if ((long)startOn.StandardChannel == 288230376151711744L)
                        {
                            if (channelValue == 1d)
                                return Properties.Resources.TriggerGaugeOnText;
                            else
                                return Properties.Resources.TriggerGaugeOffText;
                        }
                        else
                        {
                            // For other channels, the sign of the stored threshold picks the
                            // direction. A threshold of 5 shows on for readings of 5 or more; -5
                            // shows on for readings of -5 or less. Zero uses the at-or-above test.
                            if ((plugin.MySetting as R78BrakeTestSettings).startOnMinVal >= 0)
                            {
                                if (channelValue >= (plugin.MySetting as R78BrakeTestSettings).startOnMinVal)
                                    return Properties.Resources.TriggerGaugeOnText;
                                else
                                    return Properties.Resources.TriggerGaugeOffText;
                            }
                            else
                            {
                                if (channelValue <= (plugin.MySetting as R78BrakeTestSettings).startOnMinVal)
                                    return Properties.Resources.TriggerGaugeOnText;
                                else
                                    return Properties.Resources.TriggerGaugeOffText;
                            }
                        }
                    }
                }
            }

            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        /// <summary>
        /// The heading is passed as a delegate, so the header reads the view model's heading when
        /// it needs it, not once here.
        /// </summary>
        protected override ReportHeaderBase FetchReportHeader(R78BrakeTestViewModel plugin)
        {
            return new R78BrakeTestReportHeader(GetSessionDataList<R78BrakeTestSessionData>(plugin), plugin.MySetting as R78BrakeTestSettings,
                () => plugin.HeadingWithParametersToDisplay);
        }

        /// <summary>
        /// Only the continuous accel offset average calibration gets a title here, the brake force
        /// text. Every other type gets null, and the base is not consulted.
        /// </summary>
        public override string CalibrationTitle(R78BrakeTestViewModel plugin, Type calibrationType)
        {

            if (ReferenceEquals(calibrationType, typeof(ContinuousAccelOffsetAverageValueCalibration)))
            {
                return Properties.Resources.BrakeForce;
            }
            return null;
        }

        /// <summary>
        /// Gives the brake force message for the same calibration type as CalibrationTitle; other
        /// types defer to the base.
        /// </summary>
        public override string FileNotCalibratedMessage(R78BrakeTestViewModel plugin, Type CalibrationType)
        {
            if (ReferenceEquals(CalibrationType, typeof(ContinuousAccelOffsetAverageValueCalibration)))
            {
                return Properties.Resources.BrakeForceNotCalibrated;
            }
            return base.FileNotCalibratedMessage(plugin, CalibrationType);
        }

        /// <summary>
        /// For the accel-offset calibration, lists the first start channel, then the second start
        /// channel while the second condition is active, then the hand and foot brake force
        /// channels. A start channel is listed only when it is non-empty and not the
        /// standard-channel value 288230376151711744. Base channels follow, for every calibration
        /// type.
        /// </summary>
        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(R78BrakeTestViewModel plugin, Type calibrationType)
        {
            if (ReferenceEquals(calibrationType, typeof(ContinuousAccelOffsetAverageValueCalibration)))
            {
                if (plugin.MySetting != null &&
                    (plugin.MySetting as R78BrakeTestSettings).StartOn != null &&
                    !(plugin.MySetting as R78BrakeTestSettings).StartOn.IsEmpty &&
                    (long)(plugin.MySetting as R78BrakeTestSettings).StartOn.StandardChannel != 288230376151711744L)
                {
                    yield return (plugin.MySetting as R78BrakeTestSettings).StartOn.Channel;
                }
                if (plugin.MySetting != null &&
                    (plugin.MySetting as R78BrakeTestSettings).HasSecondStartCondition &&
                    (plugin.MySetting as R78BrakeTestSettings).StartOn2 != null &&
                    !(plugin.MySetting as R78BrakeTestSettings).StartOn2.IsEmpty &&
                    (long)(plugin.MySetting as R78BrakeTestSettings).StartOn2.StandardChannel != 288230376151711744L)
                {
                    yield return (plugin.MySetting as R78BrakeTestSettings).StartOn2.Channel;
                }
                if(plugin.MySetting != null &&
                    (plugin.MySetting as R78BrakeTestSettings).HandControlBrakeForceChannel != null &&
                    !(plugin.MySetting as R78BrakeTestSettings).HandControlBrakeForceChannel.IsEmpty)
                {
                    // A brake force channel is skipped when its name equals StartOn's name, or
                    // StartOn2's name while the second condition is active, so a channel already
                    // used as a start condition is not listed twice.
                    if((plugin.MySetting as R78BrakeTestSettings).HandControlBrakeForceChannel.ChannelName != (plugin.MySetting as R78BrakeTestSettings).StartOn?.ChannelName)
                    {
                        if (!(plugin.MySetting as R78BrakeTestSettings).HasSecondStartCondition ||
                            (plugin.MySetting as R78BrakeTestSettings).HandControlBrakeForceChannel.ChannelName != (plugin.MySetting as R78BrakeTestSettings).StartOn2?.ChannelName)
                        {
                            yield return (plugin.MySetting as R78BrakeTestSettings).HandControlBrakeForceChannel.Channel;
                        }
                    }
                }
                if(plugin.MySetting != null &&
                    (plugin.MySetting as R78BrakeTestSettings).FootControlBrakeForceChannel != null &&
                    !(plugin.MySetting as R78BrakeTestSettings).FootControlBrakeForceChannel.IsEmpty)
                {
                    if((plugin.MySetting as R78BrakeTestSettings).FootControlBrakeForceChannel.ChannelName != (plugin.MySetting as R78BrakeTestSettings).StartOn?.ChannelName)
                    {
                        if (!(plugin.MySetting as R78BrakeTestSettings).HasSecondStartCondition ||
                            (plugin.MySetting as R78BrakeTestSettings).FootControlBrakeForceChannel.ChannelName != (plugin.MySetting as R78BrakeTestSettings).StartOn2?.ChannelName)
                        {
                            yield return (plugin.MySetting as R78BrakeTestSettings).FootControlBrakeForceChannel.Channel;
                        }
                    }
                }
            }

            // Runs for every calibration type, after any R78 channels.
            foreach (var channel in base.ChannelsToCalibrate(plugin, calibrationType))
                yield return channel;
        }

        /// <summary>
        /// After the base has started the run, adds a run-scoped dynamic condition that brackets
        /// the brake force analysis window. This happens only when a hand or foot brake force
        /// channel is set.
        /// </summary>
        protected override void TestRunInitiated(R78BrakeTestViewModel plugin, string testSetupID, R78TestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);

            R78BrakeTestSettings setttings = (R78BrakeTestSettings)plugin.MySetting;

            //add conditons to check if the hand control or foot control is set

            if((setttings.FootControlBrakeForceChannel != null && !setttings.FootControlBrakeForceChannel.IsEmpty) || (setttings.HandControlBrakeForceChannel != null && !setttings.HandControlBrakeForceChannel.IsEmpty))
            {
                // With a start speed of 100 and the default 80 and 10 percent, the start threshold
                // is 80 and the end threshold is 10.
                double brakeForceStartSpeed = (double)testRun.StartSpeed.Value * ((R78BrakeTestSettings)plugin.MySetting).BrakeForceAnalysisStartPercentage / 100;
                double brakeForceEndSpeed = (double)testRun.StartSpeed.Value * ((R78BrakeTestSettings)plugin.MySetting).BrakeForceAnalysisEndPercentage / 100;


                // Each OrCondition wraps one TestCondition on the channel built from VBoxChannel
                // 16. The first pair compares against the start threshold: at or above it, then
                // below it.
                OrCondition breakForceStartCondition = new OrCondition(new Collection<IEvaluatesToBoolean> {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, (VBoxChannel)16L), TriggerCondition.GreaterThanOrEqual, brakeForceStartSpeed,true)
                });

                OrCondition breakForceStopContition = new OrCondition(new Collection<IEvaluatesToBoolean> {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, (VBoxChannel)16L), TriggerCondition.LessThan, brakeForceStartSpeed,true)
                });

                // The second pair does the same around the end threshold.
                OrCondition breakForceEndCondition = new OrCondition(new Collection<IEvaluatesToBoolean> {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, (VBoxChannel)16L), TriggerCondition.GreaterThanOrEqual, brakeForceEndSpeed,true)
                });

                OrCondition breakForceEndStopCondition = new OrCondition(new Collection<IEvaluatesToBoolean> {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, (VBoxChannel)16L), TriggerCondition.LessThan, brakeForceEndSpeed,true)
                });

                // Only the first four condition slots are filled; the rest are passed as null.
                var testConditions = new DynamicTestCondition(breakForceStartCondition,breakForceStopContition,breakForceEndCondition,breakForceEndStopCondition, null, null, null, null, null);

                // Stored so AdditionalConditionTestResultReceived can route this condition's
                // results back to this run.
                plugin.CurrentDynamicTestID = testConditions.Id;
                plugin.CurrentActiveMainTest = testRun;

                // Registered on the run's session with the CurrentMainTest lifetime.
                AddDynamicTestCondition(plugin, testRun.Session, testConditions, DynamicConditionLife.CurrentMainTest);

            }

        }

        protected override void LineResultReceived(R78BrakeTestViewModel plugin, R78TestResult parentTest, R78LineResult lineResult, string LineConditionSourceDescription)
        {
            // The base handles the line result first, then the parent run receives it with its
            // source description.
            base.LineResultReceived(plugin, parentTest, lineResult, LineConditionSourceDescription);
            parentTest.LineResultReceived(lineResult, LineConditionSourceDescription);
        }

        protected override void AdditionalConditionTestResultReceived(R78BrakeTestViewModel plugin, string ConditionID, R78TestResult testResult)
        {
            base.AdditionalConditionTestResultReceived(plugin, ConditionID, testResult);


            // Forwards a condition result only when its setup or condition Id equals the Id stored
            // at run start and a run is stored. Any other result stops after the base handling.
            if (plugin.CurrentDynamicTestID.Equals(testResult.TestSetupOrConditionID) && plugin.CurrentActiveMainTest != null)
            {
                plugin.CurrentActiveMainTest.BrakForceResultRecieved(testResult);
            }

        }

    }
}
