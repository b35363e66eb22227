using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Evaluates all conditions and manages activation of test
    /// </summary>
    public abstract class TestConditionBase
    {
        /// <summary>
        /// Key prefix for gate pass line conditions; the gate identifier is appended to it.
        /// </summary>
        internal const string GatePassConditionLineConditionKeyPrefix = "PassCondition_Gate_";
        private bool isActive = true;

        /// <summary>
        /// To store PreDefined Line Condition to use.
        /// </summary>
        private List<PreDefinedLineCondition> preDefinedLineConditionsToUse;

        /// <summary>
        /// Line conditions
        /// </summary>
        private ObservableCollection<LineCondition> lineConditions;

        /// <summary>
        /// Settings associated with this test
        /// </summary>
        protected SettingsBase settings;

        /// <summary>
        /// Session associated with this test
        /// </summary>
        protected SessionDataBase session;
        private string id;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings associated with this test</param>
        /// <param name="session">Session associated with this test</param>
        public TestConditionBase(SettingsBase settings, SessionDataBase session)
        {
            // A new GUID for every instance, so Id tells apart objects built from the same
            // settings.
            id = System.Guid.NewGuid().ToString();

            this.settings = settings;
            this.session = session;

            if (settings != null)
            {
                // This holds a reference to the settings' own collection, so later edits to the
                // settings show up here. With null settings it stays null and no user line
                // conditions apply.
                this.lineConditions = settings.LineConditions;
            }
        }

        /// <summary>
        /// Gets the start condition of a test
        /// </summary>
        protected internal abstract Condition StartCondition { get;}

        /// <summary>
        /// Gets the end condition of a test
        /// </summary>
        protected internal abstract Condition EndCondition { get;}

        /// <summary>
        /// Gets the pre-end condition of a test
        /// </summary>
        protected internal abstract Condition PreEndCondition { get;}

        /// <summary>
        /// Gets the pre-start condition of a test
        /// </summary>
        protected internal abstract Condition PreStartCondition { get;}

        /// <summary>
        /// Gets the distance from starting condition to Start of test 
        /// i.e. from Rundown start to Test Run start
        /// </summary>
        protected internal virtual double DistanceFromStartConditionToStartOfTest => 0;

        /// <summary>
        /// Gets the soft reset condition for a test
        /// </summary>
        protected internal virtual Condition SoftResetCondition => null;

        /// <summary>
        /// Gets the reset condition of a test
        /// </summary>
        protected internal abstract Condition ResetCondition { get;}

        /// <summary>
        /// Gets the condition that must be meet for a sample to be valid
        /// </summary>
        protected internal abstract Condition TestRegionSamplesValidationCondition { get;}

        /// <summary>
        /// Gets the condition that must be meet for an end sample to be valid
        /// </summary>
        protected internal abstract Condition TestEndSampleValidationCondition { get;}

        /// <summary>
        /// Flag to indicate if a test can restart on a test sample that is falsely classified as the end of the test
        /// </summary>
        protected internal virtual bool AllowRestartOnSampleSampleAsEnding => false;

        /// <summary>
        /// Flag to indicate if a test is currently active, it is, if not - the case for collecting aggregate samples
        /// a result would get recorded
        /// </summary>
        protected internal bool IsActive
        {
           // IsActive starts as true.
           get => isActive;
            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// Should the CheckValidation function be called during the end condition delay time, the time taken to go from the last Min to the last Max speed
        /// </summary>
        protected internal virtual bool CheckValidationDuringEndConditionDelay => true;

        /// <summary>
        /// Gets the condition that must be applied to the test region, this imposes what section of data must be active for data to be registered as a run
        /// This can be preempted by the PreStart, PreStop conditions from a TestInteraction
        /// </summary>
        public abstract Condition TestRegionValidationConditionForSetup { get;}

        /// <summary>
        /// Gets the Pre-Entry validation condition
        /// </summary>
        public abstract Condition PreEntryTestRegionValidationConditionForSetup { get;}

        /// <summary>
        /// Flag to indicate whether the LineConditions collection has any user defined conditions
        /// If it only contains the placeholder condition 'TestConditions.TestCondition' then this will return false
        /// This is different to Count property as it still contains one element for the place holder condition
        /// </summary>
        internal bool HasUserDefinedLineConditionInTable => this.lineConditions != null && this.lineConditions.Count(c => !c.InColumn) != 0;

        /// <summary>
        /// Flag to indicate whether 'PreDefinedLineConditions' contains any conditions that need to be displayed in Line results grid
        /// </summary>
        internal bool HasPreDefinedLineConditionInGrid => this.PreDefinedLineConditionsToUse != null && this.PreDefinedLineConditionsToUse.Count(c => !c.HideFromLineResultsGrid) != 0;

        /// <summary>
        /// Gets a list of line conditions
        /// </summary>
        /// <returns>Returns a list of all the individual test conditions associated with line conditions</returns>
        internal IEnumerable<TestCondition> LineConditionList
        {
            get
            {
                if (this.lineConditions != null)
                {
                    foreach (LineCondition lc in this.lineConditions)
                    {
                        foreach (TestCondition tc in lc.Condition)
                        {
                            yield return tc;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the line condition that must be met for data to be valid
        /// </summary>
        public Condition LineCondition
        {
            get
            {
                // Check For 'lineConditions' (User Defined Line Condition),
                // 'PreDefinedLineConditionsToUse' or gates.
                // Return 'OrCondition' only, if anyone is Not Null AND have 1 or More than 1 Lines.
                if ((this.lineConditions != null && this.lineConditions.Count != 0) || (this.PreDefinedLineConditionsToUse != null && this.PreDefinedLineConditionsToUse.Count() != 0) || (this.settings != null && this.settings.Gates != null && this.settings.Gates.Count != 0))
                {
                    // Order of addition is user conditions, then predefined conditions, then gate
                    // splits.
                    Collection<IEvaluatesToBoolean> conditionList = [];

                    // User Defined Line Condition list.
                    if (this.lineConditions != null)
                    {
                        foreach (LineCondition lc in this.lineConditions)
                        {
                            foreach (TestCondition tc in lc.Condition)
                            {
                                conditionList.Add(tc);
                            }
                        }
                    }

                    // To also include the 'PreDefinedLineConditions'
                    if (this.PreDefinedLineConditionsToUse != null)
                    {
                        foreach (PreDefinedLineCondition preDefinedLineCondition in this.PreDefinedLineConditionsToUse)
                        {
                            IEvaluatesToBoolean lineCondition = preDefinedLineCondition.LineCondition;
                            // This sets the priority on the shared predefined condition object
                            // itself, not on a copy.
                            lineCondition.EventTimePriority = Enums.EventTimePriority.High;
                            conditionList.Add(lineCondition);
                        }
                    }

                    // Add the gate split condition
                    if (this.settings != null && this.settings.Gates != null)
                    {
                        foreach (Settings.GateSettings gate in this.settings.Gates)
                        {
                            if (gate.SplitCondition != null)
                            {
                                var splitCondition = gate.SplitCondition;
                                // Gate splits rank below predefined lines but are still marked
                                // explicitly. This also changes the gate's own condition object.
                                splitCondition.EventTimePriority = Enums.EventTimePriority.Medium;
                                conditionList.Add(splitCondition);
                            }
                        }
                    }

                    // Met when any one line condition is met.
                    return new OrCondition(conditionList);
                }

                // Null, not an empty OR, when there are no user, predefined or gate lines. Callers
                // must handle null.
                return null;
            }
        }

        /// <summary>
        /// Gets the Pre-Defined Line conditions
        /// </summary>
        internal List<PreDefinedLineCondition> PreDefinedLineConditionsToUse
        {
            get
            {
                if (this.preDefinedLineConditionsToUse == null)
                {
                    // Cached on first use. If the source is null, the cache stays null and this is
                    // re-evaluated on each call.
                    this.preDefinedLineConditionsToUse = this.PreDefinedLineConditions?.ToList();
                }

                return this.preDefinedLineConditionsToUse;
            }
        }

        /// <summary>
        /// Gets Pre-Defined Line conditions
        /// </summary>
        protected virtual IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            // To add Pre-Defined Line conditions.
            get { return null; }
        }

        /// <summary>
        /// Gets the MFDD settings, null if no MFDD
        /// </summary>
        protected internal virtual Mfdd MFDD => null;

        /// <summary>
        /// User defined starting speed for the corrected distance calculation
        /// </summary>
        protected internal virtual double? UserDefinedStartSpeedForCorrectedDistanceInUserUnit => null;

        /// <summary>
        /// Flag to show if this test condition is being used for a corner, sector or traffic island corner
        /// In these scenarios Start Speed and Distance will not get shown
        /// </summary>
        protected internal virtual bool SupplementaryTestCondition => false;

        /// <summary>
        /// Non localised key to identify the validation region
        /// </summary>
        protected internal virtual string ValidationRegionKey => null;

        /// <summary>
        /// Flag to show if there is a validation region within the test config
        /// </summary>
        internal bool ValidationRegion => !string.IsNullOrEmpty(this.ValidationRegionKey);

        /// <summary>
        /// Localised caption to identify the validation region
        /// </summary>
        protected internal virtual string ValidationRegionCaption => null;

        /// <summary>
        /// Flag to indicate whether this test config is of a type where data can be skipped within without causing the test to fail
        /// example, block transition when analysing ride comfort, as the test is collecting aggregate data
        /// There is requirement for multiple segments with in 1 region (Config)
        /// </summary>
        protected internal virtual bool CanSkip => false;

        /// <summary>
        /// Gets the Id of the test condition.
        /// </summary>
        public virtual string Id { get => id; }
    }

    /// <summary>
    /// Typed version of TestConditionBase
    /// </summary>
    public abstract class TestConditionBase<Settings, SessionData> : TestConditionBase<Settings>
        where Settings : SettingsBase
        where SessionData : SessionDataBase
    {
        /// <summary>
        /// Generic typed constructor
        /// </summary>
        /// <param name="settings">Settings</param>
        /// <param name="sessionData">Session</param>
        public TestConditionBase(Settings settings, SessionDataBase sessionData) : base(settings, sessionData)
        {
        }

        /// <summary>
        /// Gets the session handled by this condition
        /// </summary>
        public SessionData MySessionData => (SessionData)session;
    }

    /// <summary>
    /// Typed version of TestConditionBase
    /// </summary>
    public abstract class TestConditionBase<Settings> : TestConditionBase where Settings : SettingsBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings instance</param>
        /// <param name="session">Session instance</param>
        public TestConditionBase(Settings settings, SessionDataBase session):base(settings, session)
        {
        }

        /// <summary>
        /// Gets the settings that this class is handling
        /// </summary>
        public Settings MySettings => (Settings)settings;

        /// <summary>
        /// Gets the condition that must be applied to the test region, this imposes what section of data must be active for data to be registered as a run
        /// This can be preempted by the PreStart, PreStop conditions from a TestInteraction
        /// </summary>
        public sealed  override Condition PreEntryTestRegionValidationConditionForSetup
        {
            get
            {
                Collection<IEvaluatesToBoolean> conditions = new Collection<IEvaluatesToBoolean>();

                if (this.MySettings.PreEntryPassConditions != null)
                {
                    foreach (PassCondition passCondition in this.MySettings.PreEntryPassConditions)
                    {
                        if (passCondition.Channel != null && !passCondition.Channel.NonChannel)
                        {
                            // Distance and elapsed time are never turned into pre-entry checks.
                            if (passCondition.Channel.ChannelName != "Distance" && passCondition.Channel.ChannelName != "Elapsed time")
                            {
                                // The lower bound is skipped only for a free channel with a zero
                                // low threshold. For example, a free channel with low 0 and high 5
                                // gives only "less than 5".
                                if (passCondition.Channel.Channel.StandardChannel != VBoxChannel.User_Defined || passCondition.ThresholdLowInBaseUnit != 0)
                                {
                                    conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.GreaterThan, passCondition.ThresholdLowInBaseUnit, true));
                                }

                                // The upper bound is always added for an eligible channel.
                                conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.LessThan, passCondition.ThresholdHighInBaseUnit, true));
                            }
                        }
                    }
                }

                if (this.MySettings.PreEntryToleranceConditions != null)
                {
                    foreach (PassCondition passCondition in this.MySettings.PreEntryToleranceConditions)
                    {
                        if (passCondition.Channel != null && !passCondition.Channel.NonChannel)
                        {
                            if (passCondition.Channel.ChannelName != "Distance" && passCondition.Channel.ChannelName != "Elapsed time")
                            {
                                // Tolerance checks are inclusive, unlike the strict pass
                                // thresholds above.
                                conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.LessThanOrEqual, passCondition.ToleranceInBaseUnit, true));
                            }
                        }
                    }
                }

                // Returned even when no conditions were collected, so this is never null.
                return new OrCondition(conditions);
            }
        }

        /// <summary>
        /// Gets the condition that must be applied to the test region, this imposes what section of data must be active for data to be registered as a run
        /// This can be preempted by the PreStart, PreStop conditions from a TestInteraction
        /// </summary>
        public sealed override Condition TestRegionValidationConditionForSetup
        {
            get
            {
                Collection<IEvaluatesToBoolean> conditions = new Collection<IEvaluatesToBoolean>();

                if (this.MySettings.PassConditions != null)
                {
                    foreach (PassCondition passCondition in this.MySettings.PassConditions)
                    {
                        if (passCondition.Channel != null && !passCondition.Channel.NonChannel)
                        {
                            // Only conditions with no validation region key and with Anytime mode
                            // apply across the whole test region.
                            if (passCondition.Mode != null && string.IsNullOrEmpty(passCondition.Mode?.ValidationRegionKey))
                            {
                                if (passCondition.Mode.Anytime)
                                {
                                    if (passCondition.Channel.Channel.StandardChannel != VBoxChannel.User_Defined || passCondition.ThresholdLowInBaseUnit != 0)
                                    {
                                        conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.GreaterThan, passCondition.ThresholdLowInBaseUnit, true));
                                    }

                                    conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.LessThan, passCondition.ThresholdHighInBaseUnit, true));
                                }
                            }
                        }
                    }
                }

                if (this.MySettings.ToleranceConditions != null)
                {
                    foreach (PassCondition passCondition in this.MySettings.ToleranceConditions)
                    {
                        if (passCondition.Channel != null && !passCondition.Channel.NonChannel)
                        {
                            if (passCondition.Channel.ChannelName != "Distance" && passCondition.Channel.ChannelName != "Elapsed time")
                            {
                                conditions.Add(new TestCondition(passCondition.ChannelToValidate.Channel, TriggerCondition.LessThanOrEqual, passCondition.ToleranceInBaseUnit, true));
                            }
                        }
                    }
                }

                // The subclass sample condition is added last, and only when it is not null.
                if (this.TestRegionSamplesValidationCondition != null)
                {
                    conditions.Add(this.TestRegionSamplesValidationCondition);
                }

                // Never null, even when empty.
                return new OrCondition(conditions);
            }
        }

        /// <summary>
        /// Gets the condition that will be used by the MFDD 
        /// to determine which point taken should be used as the brake trigger
        /// Used to discover the brake pedal depression
        /// </summary>
        protected IEvaluatesToBoolean BrakeTriggerCondition
        {
            // A new condition is built on every read, so setting a priority on it does not carry
            // over to the next read.
            get
            {
                // Brake pedal status OR brake pedal applied
                return new OrCondition(new Collection<IEvaluatesToBoolean>() {
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.CANChannel), TriggerCondition.Equal, true),
                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel2.BButton_CAN), TriggerCondition.ValueGreaterThanOrEqualAndIncreasing, 0, true) });
            }
        }
    }
}
