using System.Diagnostics.CodeAnalysis;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Collections.ObjectModel;

#nullable disable
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    /// <summary>
    /// Base test condition class for braking.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the settings object containing settings to use
    /// to build the conditions for the test.
    /// </typeparam>
    public abstract class BrakeTestConditionBase<T, S> : TestConditionBase<T, S>
        where T : BrakeTestSettingsBase where S : SessionDataBase
    {
        /// <summary>
        /// The constructor for this base class. Takes the test settings to build the conditions 
        /// and the session data to build some initial states.
        /// </summary>
        /// <param name="settings">
        /// The settings that provide the conditions to build.
        /// </param>
        /// <param name="session">
        /// The session data.
        /// </param>
        public BrakeTestConditionBase(T settings, S session)
            : base(settings, session) 
        {
        }

        /// <summary>
        /// The condition that determines when to end collecting data.
        /// In this case we end as soon as the speed falls below some threshold.
        /// </summary>
        protected sealed override Condition EndCondition
        {
            get
            {
                // Sealed here, so every brake test stops collecting data once GPS speed falls
                // below the configured end speed. The single condition sits inside an OR, so more
                // stop conditions can be added to the collection later.
                return new OrCondition(
                    new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.LessThan, this.MySettings.EndSpeed)
                    });
            }
        }

        /// <summary>
        /// There is no pre-end stage and no validation of the end sample, and derived tests cannot
        /// change either.
        /// </summary>
        protected sealed override Condition PreEndCondition { get { return null; } }

        protected sealed override Condition TestEndSampleValidationCondition { get { return null; } }

        /// <summary>
        /// Unlike the two above, this is not sealed, so a derived test can add validation of the
        /// samples in the test region.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition { get { return null; } }

        protected override Mfdd MFDD
        {
            get
            {
                // MfddSpeedType chooses whether the start and end bounds are speeds or
                // percentages. The bound values are passed through without any unit conversion.
                return new Mfdd(
                    this.MySettings.MfddSpeedType ? MfddStartEndType.SpeedKmh : MfddStartEndType.Percent, 
                    this.MySettings.MfddStartWithoutUnitConversion, 
                    this.MySettings.MfddEndWithoutUnitConversion);
            }
        }
    }
}
