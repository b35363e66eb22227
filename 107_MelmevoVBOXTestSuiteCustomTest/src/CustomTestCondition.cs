/*
 * Turns the Custom Test settings into the condition trees that drive a run. StartCondition,
 * EndCondition and ResetCondition each walk the same grouped settings and return an OrCondition of
 * per-group AndConditions, or null when nothing usable was configured. Each setting item is
 * mapped, by its selected kind, to a gate split, a time event, a brake trigger rule or a value
 * comparison on a channel. Brake rules use either the raw brake channel with a speed fallback or
 * the plugin-computed CustomBrakeTrigger channel, depending on ExpectContinuousBrake. The
 * remaining overrides return fixed values, so the pre-start, pre-end and validation stages get no
 * conditions from this class.
 */
namespace Melmevo.VBOXTestSuite.CustomTest
{
    #region Using Statements

    using System.Collections.ObjectModel;
    using System.Linq;
    using Melmevo.DataSource;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    #endregion

    /// <summary>
    /// The test condition for Custom Test.
    /// </summary>
    public class CustomTestCondition : TestConditionBase<CustomTestSettings>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTestCondition"/> class.
        /// </summary>
        /// <param name="settings">The test settings.</param>
        /// <param name="session">The session.</param>
        public CustomTestCondition(CustomTestSettings settings, SessionDataBase session)
            : base(settings, session)
        {
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the end condition.
        /// </summary>
        protected override Condition EndCondition
        {
            // Builds a new tree from MySettings on every read. Each group in EndConditions becomes
            // one AndCondition of its usable items, and the groups are joined by an OrCondition.
            // For groups [A, B] and [C] the result is Or(And(A, B), And(C)), so the run ends when
            // A and B both hold, or when C holds.
            get
            {
                // Gets one AndCondition per group that yields at least one item. It stays empty
                // when no group yields an item.
                Collection<IEvaluatesToBoolean> overallConditions = new Collection<IEvaluatesToBoolean>();

                // A null EndConditions list counts as no end groups, which makes the getter return
                // null below.
                if (this.MySettings.EndConditions != null)
                {
                    foreach (CustomChannelSettingCollection endCondGroup in this.MySettings.EndConditions)
                    {
                        // These items are wrapped in an AndCondition at the end of the group, so
                        // every item in a group must hold on the same sample.
                        Collection<IEvaluatesToBoolean> orConditions = new Collection<IEvaluatesToBoolean>();

                        if (endCondGroup.Items != null)
                        {
                            foreach (CustomChannelSetting endCond in endCondGroup.Items)
                            {
                                // Items with no selection are skipped and add nothing to the
                                // group.
                                if (endCond.SelectedItem != null)
                                {
                                    // The branches are tried in this order, so an item is mapped
                                    // by the first kind flag that is set.
                                    if (endCond.SelectedItem.IsImmediately)
                                    {
                                        // Immediately is a TestCondition with the Immediately
                                        // trigger on the standard Satellites channel, not on a
                                        // user-selected channel.
                                        orConditions.Add(
                                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), TriggerCondition.Immediately, true));
                                    }
                                    else if (endCond.SelectedItem.IsEndOfSession)
                                    {
                                        // Only the end tree has an EndOfSession branch. In
                                        // StartCondition and ResetCondition, items of this kind
                                        // reach no branch and add nothing.
                                        orConditions.Add(new EndOfSessionCondition());
                                    }
                                    else if (endCond.SelectedItem.IsGate)
                                    {
                                        // The gate is looked up by matching GateKey against the
                                        // Gates keys. When no gate matches, or the match is empty,
                                        // the item is dropped silently and the group continues
                                        // without it.
                                        GateSettings endGate = this.MySettings.Gates.FirstOrDefault(c => c.Key == endCond.SelectedItem.GateKey);
                                        if (endGate != null && !endGate.IsEmpty)
                                        {
                                            // The gate's own SplitCondition becomes the group
                                            // item, so crossing the gate's split line satisfies
                                            // this requirement.
                                            orConditions.Add(endGate.SplitCondition);
                                        }
                                    }
                                    else if (endCond.SelectedItem.IsTimeEvent)
                                    {
                                        // Matches a time event by its caption. The next branch
                                        // matches by type id instead.
                                        orConditions.Add(new TimeEventCondition(endCond.SelectedItem.TimeEventCaption));
                                    }
                                    else if (endCond.SelectedItem.IsTimeEventType)
                                    {
                                        orConditions.Add(new TimeEventTypeCondition(endCond.SelectedItem.TimeEventTypeId));
                                    }
                                    else if (endCond.SelectedItem.IsOnOffChannel)
                                    {
                                        // Only process the brake channel here
                                        if (endCond.SelectedItem.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                                        {
                                            // Brake on ends the test either on the raw brake bits
                                            // or on the speed falling to the GNSS minimum, so
                                            // a run still ends when the brake input misses the
                                            // stop.
                                            if (endCond.On)
                                            {
                                                // This creates a new condition which can be satisfied by brake being on or speed going from 1+ to 0
                                                OrCondition brakeOnCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                                                {
                                                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.True, true),
                                                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueLessThanOrEqualAndDecreasing, SpeedConstants.MinimumGpsSpeedKilometresPerHour, true)
                                                });
                                                // The brake-or-speed alternative goes in as one
                                                // item, so inside an AND group it counts as a single
                                                // requirement. For example, the group [brake on,
                                                // Gate G] ends the run when G is crossed while the
                                                // brake is on, or while speed has just dropped to
                                                // the GNSS minimum.
                                                orConditions.Add(brakeOnCondition);
                                            }
                                            else
                                            {
                                                // Brake off is tested as False on
                                                // CustomBrakeTrigger. CustomTestViewModel declares
                                                // this name as CustomBrakeTriggerChannelName and
                                                // yields it from ChannelsComputedByPlugin. On/off
                                                // channels other than the brake trigger fall through
                                                // the check above and add nothing.
                                                orConditions.Add(new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.False, true));
                                            }
                                        }
                                    }
                                    else if (endCond.SelectedItem.IsValueBasedChannel)
                                    {
                                        // Maps the user's comparison to a TriggerCondition, with
                                        // the setting's ValueInBaseUnit as the threshold. For
                                        // example, GreaterThan with ValueInBaseUnit 50 holds on
                                        // samples where the selected channel exceeds 50. The
                                        // switch has no default, so a ConditionType not listed
                                        // here adds nothing.
                                        switch (endCond.ChannelConditionType)
                                        {
                                            case ConditionType.EqualTo:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.Equal, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.NotEqualTo:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.NotEqual, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThan:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThan, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThanOrEqualTo:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThanOrEqual, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThan:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.LessThan, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThanOrEqualTo:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.LessThanOrEqual, endCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.Increasing:
                                                // Increasing and Decreasing are built without
                                                // ValueInBaseUnit, so the entered value plays no
                                                // part in them.
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.ValueIncreasing, true));
                                                break;
                                            case ConditionType.Decreasing:
                                                orConditions.Add(new TestCondition(endCond.SelectedItem.Channel.Channel, TriggerCondition.ValueDecreasing, true));
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // Groups whose items were all skipped are left out, instead of adding an
                        // empty AndCondition.
                        if (orConditions.Count != 0)
                        {
                            overallConditions.Add(new AndCondition(orConditions));
                        }
                    }
                }
                
                // With no usable group, the getter returns null rather than an OrCondition with no
                // members.
                if (overallConditions.Count != 0)
                {
                    return new OrCondition(overallConditions);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the pre end condition.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get
            {
                // No pre-end condition is supplied for this test.
                return null;
            }
        }

        /// <summary>
        /// Gets the pre start condition.
        /// </summary>
        protected override Condition PreStartCondition
        {
            get
            {
                // No pre-start condition is supplied for this test.
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to allow restart on end condition.
        /// </summary>
        /// <remarks>
        /// If true it means that the test can end and also start again on the same scan.
        /// Having this off can be useful if start conditions are set to immediately and the test should
        /// only restart if the vehicle is coming to a stop.</remarks>
        protected override bool AllowRestartOnSampleSampleAsEnding
        {
            get
            {
                // With true, the sample that satisfies EndCondition can also satisfy
                // StartCondition. An Immediately start item would therefore begin a new run on the
                // very sample that ended the last one.
                return true;
            }
        }

        /// <summary>
        /// Gets the reset condition.
        /// </summary>
        protected override Condition ResetCondition
        {
            // Built from the StartConditions groups in the same shape as StartCondition, but only
            // when ResetOnStart is set. Each item maps to the reset counterpart of its start
            // trigger. A brake-release group may also be added after the loop. Returns null when
            // neither part produced a group.
            get
            {
                Collection<IEvaluatesToBoolean> overallConditions = new Collection<IEvaluatesToBoolean>();

                // Without ResetOnStart, the start groups are ignored here, but the brake-release
                // group further down can still be added.
                if (this.MySettings.ResetOnStart && this.MySettings.StartConditions != null)
                {
                    foreach (CustomChannelSettingCollection startCondGroup in this.MySettings.StartConditions)
                    {
                        Collection<IEvaluatesToBoolean> orConditions = new Collection<IEvaluatesToBoolean>();

                        if (startCondGroup.Items != null)
                        {
                            foreach (CustomChannelSetting startCond in startCondGroup.Items)
                            {
                                if (startCond.SelectedItem != null)
                                {
                                    // An Immediately item has no reset counterpart. The break
                                    // leaves the item loop, so later items of this group are
                                    // skipped, while items already added to it remain.
                                    if (startCond.SelectedItem.IsImmediately)
                                    {
                                        break;
                                    }
                                    else if (startCond.SelectedItem.IsGate)
                                    {
                                        // A gate start item resets on the same gate split that
                                        // starts the run. A missing or empty gate is skipped
                                        // silently, as in the start tree.
                                        GateSettings startGate = this.MySettings.Gates.FirstOrDefault(c => c.Key == startCond.SelectedItem.GateKey);
                                        if (startGate != null && !startGate.IsEmpty)
                                        {
                                            orConditions.Add(startGate.SplitCondition);
                                        }
                                    }
                                    else if (startCond.SelectedItem.IsTimeEvent)
                                    {
                                        // Time event items reset on the same event, or event type,
                                        // that starts the run.
                                        orConditions.Add(new TimeEventCondition(startCond.SelectedItem.TimeEventCaption));
                                    }
                                    else if (startCond.SelectedItem.IsTimeEventType)
                                    {
                                        orConditions.Add(new TimeEventTypeCondition(startCond.SelectedItem.TimeEventTypeId));
                                    }
                                    else if (startCond.SelectedItem.IsOnOffChannel)
                                    {
                                        // Only process the brake channel here
                                        if (startCond.SelectedItem.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                                        {
                                            // For a brake-on start item, reset watches for the
                                            // opposite state. In continuous-brake mode that is
                                            // CustomBrakeTrigger going False; otherwise it is only
                                            // the speed drop to the GNSS minimum, without the raw
                                            // BrakeTrigger alternative that StartCondition
                                            // includes.
                                            if (startCond.On)
                                            {
                                                // The rules here is rest subsequent conditions (not first condition) when
                                                // 1) brake on for non-ambiguous brake channel; or
                                                // 2) brake on or speed is 0 for ambiguous brake channel
                                                if (this.MySettings.ExpectContinuousBrake)
                                                {
                                                    // Resets when CustomBrakeTrigger reads False, the
                                                    // inverse of the True test that StartCondition uses
                                                    // for this same item.
                                                    orConditions.Add(new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.False, true));
                                                }
                                                else
                                                {
                                                    // This creates a new condition which can be satisfied by speed going from 1+ to 0
                                                    OrCondition brakeOnCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                                                {
                                                    new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueLessThanOrEqualAndDecreasing, SpeedConstants.MinimumGpsSpeedKilometresPerHour, true)
                                                });
                                                    // The OrCondition wraps a single speed test, so it
                                                    // holds exactly when speed is at or below
                                                    // MinimumGpsSpeedKilometresPerHour while decreasing.
                                                    orConditions.Add(brakeOnCondition);
                                                }
                                            }
                                            else
                                            {
                                                // A brake-off start item resets when
                                                // CustomBrakeTrigger reads True, the inverse of its
                                                // start test.
                                                orConditions.Add(new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.True, true));
                                            }
                                        }
                                    }
                                    else if (startCond.SelectedItem.IsValueBasedChannel)
                                    {
                                        // Uses the same mapping as StartCondition, so a value item
                                        // resets on the very comparison that starts the run.
                                        switch (startCond.ChannelConditionType)
                                        {
                                            case ConditionType.EqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.Equal, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.NotEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.NotEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThan:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThan, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThanOrEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThanOrEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThan:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.LessThan, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThanOrEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.LessThanOrEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.Increasing:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.ValueIncreasing, true));
                                                break;
                                            case ConditionType.Decreasing:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.ValueDecreasing, true));
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // Groups whose items were all skipped, or cut short by an Immediately item
                        // before anything was added, are left out.
                        if (orConditions.Count != 0)
                        {
                            overallConditions.Add(new AndCondition(orConditions));
                        }
                    }
                }

                // if in ambiguous brake mode, and existing conditions doesn't trigger on a constant parking brake/speed==0 then
                // add one anyway to ensure a valid "reset on the initial stop"                      
                if (this.MySettings.ExpectContinuousBrake && this.MySettings.HasAmbiguousBrakeTriggerCondition)
                {
                    // Set when some end group holds only a brake-trigger item with Off true. That
                    // end condition already fires on brake release, so the extra group is not
                    // added.
                    bool existingResetConditionFound = false;
                    if (this.MySettings.EndConditions != null)
                    {
                        foreach (CustomChannelSettingCollection endCondGroup in this.MySettings.EndConditions)
                        {
                            if (endCondGroup.Items != null)
                            {
                                // Only single-item groups count. A brake-off item ANDed with other
                                // items would not fire on brake release alone. Each null check
                                // guards the member access that follows it.
                                if ((endCondGroup.Items.Count == 1)
                                    && (endCondGroup.Items[0].SelectedItem != null)
                                    && (endCondGroup.Items[0].SelectedItem.Channel != null)
                                    && (endCondGroup.Items[0].SelectedItem.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                                    && (endCondGroup.Items[0].Off == true))
                                {
                                    existingResetConditionFound = true;
                                    // One matching group is enough to skip the extra reset group.
                                    break;
                                }
                            }
                        }
                    }

                    // This block does not depend on ResetOnStart. For example, with
                    // ExpectContinuousBrake and an ambiguous brake trigger, end groups [[Speed >
                    // 100]] find no match, so the reset tree gains And(CustomBrakeTrigger False).
                    if (!existingResetConditionFound)
                    {
                        overallConditions.Add(new AndCondition(new Collection<IEvaluatesToBoolean>
                        {
                            new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.False, true)
                        }));
                    }
                }

                // Returns null when neither the start groups nor the brake-release block added a
                // group.
                if (overallConditions.Count != 0)
                {
                    return new OrCondition(overallConditions);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether additional validation should be done on the test sample.
        /// </summary>
        protected override bool CheckValidationDuringEndConditionDelay
        {
            get
            {
                // Samples are not checked further while the end condition delay runs.
                return false;
            }
        }

        /// <summary>
        /// Gets the start condition.
        /// </summary>
        protected override Condition StartCondition
        {
            // Builds Or(And(group items)) from StartConditions, in the same way as EndCondition.
            // It differs in two ways: it has no EndOfSession branch, and a brake-on item reads the
            // computed CustomBrakeTrigger when ExpectContinuousBrake is set. ResetCondition
            // mirrors this mapping item by item.
            get
            {
                Collection<IEvaluatesToBoolean> overallConditions = new Collection<IEvaluatesToBoolean>();

                // A null StartConditions list gives no groups, and so a null start condition.
                if (this.MySettings.StartConditions != null)
                {
                    foreach (CustomChannelSettingCollection startCondGroup in this.MySettings.StartConditions)
                    {
                        Collection<IEvaluatesToBoolean> orConditions = new Collection<IEvaluatesToBoolean>();

                        if (startCondGroup.Items != null)
                        {
                            foreach (CustomChannelSetting startCond in startCondGroup.Items)
                            {
                                if (startCond.SelectedItem != null)
                                {
                                    // Immediately lets the run start on the first sample on which
                                    // its group's other items also hold.
                                    if (startCond.SelectedItem.IsImmediately)
                                    {
                                        orConditions.Add(
                                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Satellites), TriggerCondition.Immediately, true));
                                    }
                                    else if (startCond.SelectedItem.IsGate)
                                    {
                                        // The gate is looked up by GateKey. A missing or empty
                                        // gate is dropped, which leaves the group with fewer
                                        // requirements.
                                        GateSettings startGate = this.MySettings.Gates.FirstOrDefault(c => c.Key == startCond.SelectedItem.GateKey);
                                        if (startGate != null && !startGate.IsEmpty)
                                        {
                                            orConditions.Add(startGate.SplitCondition);
                                        }
                                    }
                                    else if (startCond.SelectedItem.IsTimeEvent)
                                    {
                                        orConditions.Add(new TimeEventCondition(startCond.SelectedItem.TimeEventCaption));
                                    }
                                    else if (startCond.SelectedItem.IsTimeEventType)
                                    {
                                        orConditions.Add(new TimeEventTypeCondition(startCond.SelectedItem.TimeEventTypeId));
                                    }
                                    else if (startCond.SelectedItem.IsOnOffChannel)
                                    {
                                        // Only process the brake channel here
                                        if (startCond.SelectedItem.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                                        {
                                            // In continuous-brake mode, brake on starts the run
                                            // when CustomBrakeTrigger is True. Otherwise it starts
                                            // on the raw BrakeTrigger or on speed falling to the
                                            // GNSS minimum, which matches the brake-on end rule.
                                            if (startCond.On)
                                            {
                                                // The rules here is: start subsequent conditions (not first condition) when
                                                // 1) brake on for non-ambiguous brake channel; or
                                                // 2) brake on or speed is 0 for ambiguous brake channel
                                                if (this.MySettings.ExpectContinuousBrake)
                                                {
                                                    orConditions.Add(new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.True, true));
                                                }
                                                else
                                                {
                                                    // This creates a new condition which can be satisfied by brake being on or speed going from 1+ to 0
                                                    OrCondition brakeOnCondition = new OrCondition(new Collection<IEvaluatesToBoolean>
                                                    {
                                                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger), TriggerCondition.True, true),
                                                        new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueLessThanOrEqualAndDecreasing, SpeedConstants.MinimumGpsSpeedKilometresPerHour, true)
                                                    });
                                                    orConditions.Add(brakeOnCondition);
                                                }
                                            }
                                            else
                                            {
                                                // Brake off starts the run when CustomBrakeTrigger
                                                // reads False, the same test EndCondition uses for a
                                                // brake-off end item.
                                                orConditions.Add(new TestCondition(new MelmevoChannel("CustomBrakeTrigger", 0, VBoxChannel.CANChannel), TriggerCondition.False, true));
                                            }
                                        }
                                    }
                                    else if (startCond.SelectedItem.IsValueBasedChannel)
                                    {
                                        // Same comparison mapping as in EndCondition. For example,
                                        // LesserThan with ValueInBaseUnit 5 starts a run on a
                                        // sample where the selected channel is below 5.
                                        // ConditionType values not listed here add nothing.
                                        switch (startCond.ChannelConditionType)
                                        {
                                            case ConditionType.EqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.Equal, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.NotEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.NotEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThan:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThan, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.GreaterThanOrEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.GreaterThanOrEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThan:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.LessThan, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.LesserThanOrEqualTo:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.LessThanOrEqual, startCond.ValueInBaseUnit, true));
                                                break;
                                            case ConditionType.Increasing:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.ValueIncreasing, true));
                                                break;
                                            case ConditionType.Decreasing:
                                                orConditions.Add(new TestCondition(startCond.SelectedItem.Channel.Channel, TriggerCondition.ValueDecreasing, true));
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // Groups that yielded no items are left out of the start tree.
                        if (orConditions.Count != 0)
                        {
                            overallConditions.Add(new AndCondition(orConditions));
                        }
                    }
                }

                // With no usable group there is no start condition, and the getter returns null.
                if (overallConditions.Count != 0)
                {
                    return new OrCondition(overallConditions);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the test region samples validation condition.
        /// </summary>
        protected override Condition TestRegionSamplesValidationCondition
        {
            get
            {
                // No condition is supplied for validating the samples of the test region.
                return null;
            }
        }

        /// <summary>
        /// Gets the test end sample validation condition.
        /// </summary>
        protected override Condition TestEndSampleValidationCondition
        {
            get
            {
                // No condition is supplied for validating the sample at which the test ends.
                return null;
            }
        }

        #endregion
    }
}
