namespace Melmevo.VBOXTestSuite.CustomTest
{
    #region Using Statements

    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.WPF.Controls;

    #endregion

    /// <summary>
    /// General Test.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAS")]
    public class CustomTestViewModel : MultipleRunsTestViewModel<CustomTestResult, CustomTestLineResult>
    {
        #region Constants

        /// <summary>
        /// The name of the plugin defined custom brake trigger channel.
        /// </summary>
        internal const string CustomBrakeTriggerChannelName = "CustomBrakeTrigger";

        /// <summary>
        /// The name of the plugin defined slip angle percentage channel.
        /// </summary>
        internal const string SlipAnglePercentageChannelPostfix = "_Slip";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTestViewModel"/> class.
        /// </summary>
        public CustomTestViewModel()
            : base()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the calibrated wheel speed channels.
        /// </summary>
        internal List<MelmevoChannel> CalibratedWheelSpeedChannels
        {
            // Read and written by the calibration code; no value is assigned here.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this plugin supports time events.
        /// </summary>
        public override bool SupportsGenericTimeEvents
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value that defines when in the list of plugins this one should be considered.
        /// </summary>
        public override Nullable<int> PluginOrder
        {
            get { return 2; }
        }

        /// <summary>
        /// Gets the types of calibration that can be performed for the plugin.
        /// </summary>
        public override IEnumerable<Type> CalibrationTypes
        {
            get
            {
                // Steady-speed calibration is offered only when at least one wheel channel is
                // configured.
                if (this.MySetting != null && ((CustomTestSettings)this.MySetting).WheelChannels != null && ((CustomTestSettings)this.MySetting).WheelChannels.Count != 0)
                {
                    yield return typeof(SteadySpeedCalibration);
                }
            }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the time and distance since mode.
        /// </summary>
        protected override eTimeAndDstanceSinceMode TimeAndDistanceSinceMode
        {
            get
            {
                // The setting picks whether time and distance since the last run count from that
                // run's start scan or from its completion.
                if (!((CustomTestSettings)this.MySetting).TimeSinceLastCompletedOrStartedRun)
                {
                    return eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted;
                }
                else
                {
                    return eTimeAndDstanceSinceMode.SinceLastCompletedRun;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether status should be reported on all sessions.
        /// </summary>
        /// <remarks>False mean only report on current/recent session status.</remarks>
        protected override bool ReportOnAllSessions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the calculation mode to use for online reporting.
        /// </summary>
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
        {
            get
            {
                return OnlineTestRunsCheckingMode.AllValid;
            }
        }

        /// <summary>
        /// Gets any channels that are computed by the plugin which can be used as conditions but which 
        /// may not be needed in any plugin results.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // The brake trigger channel is always published, even with no wheels, because the
                // start, end and reset conditions all reference it by name.
                yield return new PluginDefinedChannel(
                    new MelmevoChannel(CustomBrakeTriggerChannelName, 0),
                    null,
                    true, 
                    false, 
                    false,
                    0,
                    false);

                if (this.MySetting != null && ((CustomTestSettings)this.MySetting).WheelChannels != null && ((CustomTestSettings)this.MySetting).WheelChannels.Count != 0)
                {
                    foreach (ChannelAndDescription wheelChannel in ((CustomTestSettings)this.MySetting).WheelChannels)
                    {
                        // Wheel entries with no channel are skipped; each other wheel gets a
                        // "<channel name>_Slip" channel in percent, for example a wheel channel
                        // named "WheelFL" gives "WheelFL_Slip".
                        if (wheelChannel.Channel != null)
                        {
                            yield return new PluginDefinedChannel(
                                new MelmevoChannel(wheelChannel.Channel.ChannelName + SlipAnglePercentageChannelPostfix, 0, "%"),
                                null,
                                false,
                                false,
                                false,
                                0,
                                false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether to include any channels included in pass condition as part of the channels
        /// included in the Test Result.
        /// </summary>
        protected override bool IncludePassConditionChannelsAutomaticallyToTestResult
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Gets a description on the plugin.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.Resources.GeneralTestDesc;
            }
        }

        /// <summary>
        /// Gets the plugin category.
        /// </summary>
        public override Category PluginCategory
        {
            get
            {
                return Category.General;
            }
        }

        /// <summary>
        /// Gets the plugin title.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.GeneralTestTitle;
            }
        }

        /// <summary>
        /// Gets the default dashboard layouts.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Gauge positions are fractions of the dashboard area: 0.1 and 0.6 across, both
                // 0.3 down.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), new System.Windows.Point(0.1, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new System.Windows.Point(0.6, 0.3), DashboardDataMode.DisplayValue);
            }
        }
    }
}
