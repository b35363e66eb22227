/*
 * Builds a multi-run plugin view model whose channels, graph axes, calibration and result columns
 * depend on which of the four wheel channels (FL, FR, RL, RR) are set in the settings. Each member
 * casts MySetting to LongAquaplaneSettings and treats a wheel as configured only when its channel
 * is non-null and not empty. Every list is a lazy iterator, so the checks run when the caller
 * enumerates it and reflect the settings at that moment. The per-wheel slip channels, their graph
 * axes and their result columns use shared string constants so the same names appear in all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.TestConditions;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using System.Windows;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    /// <summary>
    /// DataContract lets DataContractSerializer persist this view model. Only members marked
    /// DataMember are included, and none are declared here.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAJ")]
    public class LongitudinalAquaplaneViewModel : MultipleRunsTestViewModel<LongAquaplaneTestResult, LongAquaplaneLineResult>
    {
        /// <summary>
        /// Names of the per-wheel slip channels, with "%" as the unit. ChannelsComputedByPlugin and
        /// GraphDefaultYAxis build channels from the same constant, so each slip axis names a
        /// channel the plugin computes.
        /// </summary>
        internal const string FLSlipAnglePercentageChannel = "FL_Slip";
        internal const string FRSlipAnglePercentageChannel = "FR_Slip";
        internal const string RLSlipAnglePercentageChannel = "RL_Slip";
        internal const string RRSlipAnglePercentageChannel = "RR_Slip";
        /// <summary>
        /// Property names of the per-wheel maximum slip result columns declared in
        /// TestConfigBasedDynamicColumnsInTestResults.
        /// </summary>
        internal const string FL_MaxSlipColumnPropertyName = "FL_MaxSlip";
        internal const string FR_MaxSlipColumnPropertyName = "FR_MaxSlip";
        internal const string RL_MaxSlipColumnPropertyName = "RL_MaxSlip";
        internal const string RR_MaxSlipColumnPropertyName = "RR_MaxSlip";
        /// <summary>
        /// Prefixes for pre-test validation column names. A standard channel adds its enum name, so
        /// VBoxChannel.Speed gives "ValidationStandard_Speed". Any other channel adds its
        /// ChannelName.
        /// </summary>
        internal const string StandardChannelValidationColPrefix = "ValidationStandard_";
        internal const string AdditionalChannelValidationColPrefix = "ValidationAdditional_";

        #region Properties

        /// <summary>
        /// gets or sets the list of all the calibrated wheel speed channels
        /// </summary>
        internal List<MelmevoChannel> CalibratedWheelSpeedChannels { get; set; }

        internal LongAquaplaneTestResult LastReceivedValidationTestResult { get; set; }

        #endregion Properties

        #region Override Methods

        protected override bool ReportOnAllSessions
        {
            get { return true; }
        }

        #endregion Override Methods

        #region Implementation of abstract methods and properties

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get { return Properties.Resources.Description; }
        }

        /// <summary>
        /// Gets the plugin category.
        /// </summary>
        /// <value>The plugin category.</value>
        public override PluginViewModelBase.Category PluginCategory
        {
            get { return PluginViewModelBase.Category.BrakeTest; ; }
        }

        /// <summary>
        /// Gets the name of this test plugin.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }


        /// <summary>
        /// Fixed to true, so the base class is told to add pass-condition channels to the test
        /// result without any further choice here.
        /// </summary>
        protected override bool IncludePassConditionChannelsAutomaticallyToTestResult
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Gets the default gauge layout.
        /// </summary>
        /// <value>The default gauge layout.</value>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Two gauges show the speed channel and the user-defined channel. They share the y
                // value 0.3 and differ only in x, so they sit side by side. Both use an empty name
                // and index 0, so the standard channel identifies them.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.1, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.User_Defined), new Point(0.6, 0.3), DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// Gets the graph default Y axis.
        /// </summary>
        /// <value>The graph default Y axis.</value>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // The user-defined channel axis is always yielded first, even when settings or
                // calibrated channels are missing.
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.User_Defined));

                // If either value is null, the user-defined axis is the only one produced.
                if (MySetting != null && CalibratedWheelSpeedChannels != null)
                {
                    // Each wheel is checked on its own, so a setup with only FL and RR configured
                    // yields exactly those two slip axes after the user-defined one.
                    if (((LongAquaplaneSettings)MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)MySetting).FLWheelChannel.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(new MelmevoChannel(FLSlipAnglePercentageChannel, 0, "%"));
                    }

                    if (((LongAquaplaneSettings)MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)MySetting).FRWheelChannel.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(new MelmevoChannel(FRSlipAnglePercentageChannel, 0, "%"));
                    }

                    if (((LongAquaplaneSettings)MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)MySetting).RLWheelChannel.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(new MelmevoChannel(RLSlipAnglePercentageChannel, 0, "%"));
                    }

                    if (((LongAquaplaneSettings)MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)MySetting).RRWheelChannel.IsEmpty)
                    {
                        yield return new DefaultYAxisChannel(new MelmevoChannel(RRSlipAnglePercentageChannel, 0, "%"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the channels computed by plugin.
        /// </summary>
        /// <value>The channels computed by plugin.</value>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // The gating is the same as in GraphDefaultYAxis. With no settings or no
                // calibrated wheel speed channels, the plugin computes no slip channels.
                if (MySetting != null && CalibratedWheelSpeedChannels != null)
                {
                    if(((LongAquaplaneSettings)MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)MySetting).FLWheelChannel.IsEmpty)
                    {
                        yield return new PluginDefinedChannel(new MelmevoChannel(FLSlipAnglePercentageChannel,0,"%"));
                    }

                    if(((LongAquaplaneSettings)MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)MySetting).FRWheelChannel.IsEmpty)
                    {
                        yield return new PluginDefinedChannel(new MelmevoChannel(FRSlipAnglePercentageChannel,0,"%"));
                    }

                    if(((LongAquaplaneSettings)MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)MySetting).RLWheelChannel.IsEmpty)
                    {
                        yield return new PluginDefinedChannel(new MelmevoChannel( RLSlipAnglePercentageChannel,0,"%"));
                    }

                    if(((LongAquaplaneSettings)MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)MySetting).RRWheelChannel.IsEmpty)
                    {
                        yield return new PluginDefinedChannel(new MelmevoChannel(RRSlipAnglePercentageChannel,0,"%"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the calibration types.
        /// </summary>
        /// <value>The calibration types.</value>
        public override IEnumerable<Type> CalibrationTypes
        {
            get
            {
                // Only MySetting is checked here, not CalibratedWheelSpeedChannels. The
                // calibration type is therefore offered even when no calibrated channels exist.
                if (MySetting != null)//generate additional calibration configurations, if required
                {
                    // Any single configured wheel is enough. SteadySpeedCalibration is yielded at
                    // most once, however many wheels are set.
                    if ((((LongAquaplaneSettings)MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)MySetting).FLWheelChannel.IsEmpty) ||
                        (((LongAquaplaneSettings)MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)MySetting).FRWheelChannel.IsEmpty) ||
                        (((LongAquaplaneSettings)MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)MySetting).RLWheelChannel.IsEmpty) ||
                        (((LongAquaplaneSettings)MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)MySetting).RRWheelChannel.IsEmpty))
                    {
                        yield return typeof(SteadySpeedCalibration);
                    }
                }
            }
        }

        /// <summary>
        /// Gets an enumeration of dynamic columns which are defined in the test configuration (such as standard validation conditions)
        /// </summary>
        /// <value>The tolerance based dynamic columns.</value>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                
                if (MySetting.PreEntryToleranceConditions != null)
                {
                    // Pre-test columns get order values 0.01, 0.02, 0.03 and so on, one per
                    // condition in list order. These stay below the 3.1 to 3.4 used by the slip
                    // columns further down.
                    double order = 0.01;
                    foreach (PassCondition condition in MySetting.PreEntryToleranceConditions)
                    {
                        // The display name comes from the "PreTestColumnName" resource. It is
                        // given the condition channel's caption without units as its argument.
                        ResourceMapper displayName = new ResourceMapper(typeof(Properties.Resources),"PreTestColumnName", condition.Channel.CaptionWithoutUnits);

                        // The name is keyed on ChannelToValidate, while the caption and unit come
                        // from condition.Channel. Two conditions that validate the same channel
                        // would produce the same property name.
                        string propertyName = condition.ChannelToValidate.StandardChannel != VBoxChannel.None?
                   StandardChannelValidationColPrefix + condition.ChannelToValidate.StandardChannel.ToString() :
                   AdditionalChannelValidationColPrefix + condition.ChannelToValidate.ChannelName;


                        // Each pre-test column takes its unit type from the condition channel and
                        // its position from the running order value.
                        yield return new TestConfigBasedColumnInfo(propertyName, condition.Channel.UnitType, new ResultColumnAttribute(order), displayName);
                        order += 0.01;
                    }
                }

                // Max slip columns depend only on the wheel channel settings, not on
                // CalibratedWheelSpeedChannels. A column can therefore appear even when the
                // matching slip channel is not computed.
                if (((LongAquaplaneSettings)MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)MySetting).FLWheelChannel.IsEmpty)
                {
                    // The unit type is Unknown and "%" is passed straight to
                    // ResultColumnAttribute. The order values 3.1 to 3.4 run FL, FR, RL, RR.
                    yield return new TestConfigBasedColumnInfo(FL_MaxSlipColumnPropertyName, ParameterUnitType.Unknown, new ResultColumnAttribute(3.1, "%"), new ResourceMapper(typeof(Properties.Resources), "FLSlipColumnCaption"));
                }
                if (((LongAquaplaneSettings)MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)MySetting).FRWheelChannel.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(FR_MaxSlipColumnPropertyName, ParameterUnitType.Unknown, new ResultColumnAttribute(3.2, "%"), new ResourceMapper(typeof(Properties.Resources), "FRSlipColumnCaption"));
                }
                if (((LongAquaplaneSettings)MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)MySetting).RLWheelChannel.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(RL_MaxSlipColumnPropertyName, ParameterUnitType.Unknown, new ResultColumnAttribute(3.3,"%"), new ResourceMapper(typeof(Properties.Resources), "RLSlipColumnCaption"));
                }
                if (((LongAquaplaneSettings)MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)MySetting).RRWheelChannel.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(RR_MaxSlipColumnPropertyName, ParameterUnitType.Unknown, new ResultColumnAttribute(3.4, "%"), new ResourceMapper(typeof(Properties.Resources), "RRSlipColumnCaption"));
                }
            }
        }
        #endregion Implementation of abstract properties

    }

}
