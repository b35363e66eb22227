/*
 * Builds the start, end and reset conditions for a run from the settings. Each one is a tree of
 * TestCondition leaves joined by AndCondition and OrCondition nodes. StartOn and EndOn are each
 * either a channel or a gate, and every getter reads MySettings again, so a settings change shows
 * up on the next read. The brake-trigger branches depend on each other: the start and reset that
 * get built depend on TriggerStart, TriggerEnd and whether EndOn is also the brake trigger. Two
 * alert channels are also exposed as predefined line conditions, and the pre-start, pre-end and
 * validation conditions are all null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
    /// <summary>
    /// Settings and session data go straight to the base constructor, and every getter below reads
    /// the settings back through MySettings.
    /// </summary>
    public class R79CsfCondition : TestConditionBase<R79CsfSettings, R79CsfSessionData>
    {
        public R79CsfCondition(R79CsfSettings settings, R79CsfSessionData sessionData)
            : base(settings, sessionData)
        {
        }

        /// <summary>
        /// The start condition is the AND of the chosen start test and a speed test.
        /// </summary>
        protected override Condition StartCondition
        {
            get
            {
                // With no start source configured, the run has no start condition at all.
                if (MySettings.StartOn == null)
                {
                    return null;
                }

                Collection<IEvaluatesToBoolean> startConditions = null;

                //Start Conditions 
                if (MySettings.StartOn.IsChannel())
                {
                    // The "Immediately" key is a non-channel choice; it maps to an Immediately
                    // trigger on the Time channel, so the start does not wait on any measured
                    // value.
                    if (string.Equals(MySettings.StartOn.Channel.NonChannelKey, "Immediately"))
                    {
                        startConditions = new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
                                TriggerCondition.Immediately, true)
                        };
                    }
                    else if (MySettings.StartOn.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        // With TriggerStart set, a start test is built only when the end source is
                        // also the brake trigger; otherwise the list stays null.
                        if (MySettings.TriggerStart)
                        {
                            if (MySettings.TriggerStart && MySettings.EndOn != null &&
                                MySettings.EndOn.IsChannel() &&
                                MySettings.EndOn.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                            {
                                // If TriggerStart is set and TriggerEnd is not, the run starts
                                // when "Custom Trigger" is true. If both are set, the brake
                                // trigger must be true and CustomVBOX_I16 must equal 0 on the same
                                // sample.
                                if (MySettings.TriggerStart && !MySettings.TriggerEnd)
                                {
                                    startConditions = new Collection<IEvaluatesToBoolean>()
                                    {
                                        new TestCondition(new MelmevoChannel("Custom Trigger", 0,
                                                VBoxChannel.None),
                                            TriggerCondition.True, true)
                                    };
                                }
                                else
                                {
                                    startConditions = new Collection<IEvaluatesToBoolean>()
                                    {
                                        new AndCondition(
                                            new Collection<IEvaluatesToBoolean>()
                                            {
                                                new TestCondition(new MelmevoChannel(string.Empty, 0,
                                                        VBoxChannel.BrakeTrigger),
                                                    TriggerCondition.True, true),
                                                new TestCondition(new MelmevoChannel(string.Empty, 0,
                                                        VBoxChannel.CustomVBOX_I16),
                                                    TriggerCondition.Equal, 0, true)
                                            })
                                    };
                                }
                            }
                        }
                        else
                        {
                            // Without TriggerStart, the start waits for "Custom Trigger" to equal
                            // 1 rather than testing it as true.
                            startConditions = new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(new MelmevoChannel("Custom Trigger", 0,
                                        VBoxChannel.None),
                                    TriggerCondition.Equal, 1, true)
                            };
                        }
                    }
                    else
                    {
                        // Any other channel starts the run once its value is greater than
                        // StartOnVal. For example, StartOnVal = 20 starts on the first sample
                        // above 20, not on one equal to 20.
                        startConditions = new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.GreaterThan,
                                MySettings.StartOnVal, false)
                        };
                    }
                }
                else if (MySettings.StartOn.Gate != null)
                {
                    // A gate start wraps the gate's split condition in a one-item OR, which is
                    // true exactly when the split condition is.
                    startConditions = new Collection<IEvaluatesToBoolean>()
                    {
                        new OrCondition(new Collection<IEvaluatesToBoolean>() { MySettings.StartOn.Gate.SplitCondition })
                    };
                }

                // The speed test is added only to a non-empty list, so it narrows an existing
                // start and never becomes a start on its own; the outer AND needs both to hold.
                if ((startConditions != null) && startConditions.Any())
                {
                    startConditions.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.NotEqual, 2, false));
                }

                return new AndCondition(startConditions);
            }
        }

        /// <summary>
        /// The end condition is the OR of the chosen end tests; with no end source it is null.
        /// </summary>
        protected override Condition EndCondition
        {
            get
            {
                if (MySettings.EndOn == null)
                {
                    return null;
                }

                Collection<IEvaluatesToBoolean> endConditions = null;

                //End Conditions 
                if (MySettings.EndOn.IsChannel())
                {
                    // The brake-trigger end mirrors the brake-trigger start built in
                    // StartCondition.
                    if (MySettings.EndOn.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        if (MySettings.TriggerEnd)
                        {
                            // With TriggerEnd set, the run ends when either the brake trigger is
                            // true or CustomVBOX_I16 equals 0. This is the OR counterpart of the
                            // AND used to start when both trigger flags are set.
                            endConditions = new Collection<IEvaluatesToBoolean>()
                            {
                                new OrCondition(
                                    new Collection<IEvaluatesToBoolean>()
                                    {
                                        new TestCondition(
                                            new MelmevoChannel(string.Empty, 0,
                                                VBoxChannel.BrakeTrigger), TriggerCondition.True, true),
                                        new TestCondition(
                                            new MelmevoChannel(string.Empty, 0,
                                                VBoxChannel.CustomVBOX_I16), TriggerCondition.Equal, 0, true)
                                    })
                            };
                        }
                        else
                        {
                            // Without TriggerEnd, the run ends when "Custom Trigger" turns false,
                            // the opposite of the true test that starts it when only TriggerStart
                            // is set.
                            endConditions = new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(new MelmevoChannel("Custom Trigger", 0,
                                        VBoxChannel.None),
                                    TriggerCondition.False, true)
                            };
                        }
                    }
                    else if (MySettings.EndOn.Channel.StandardChannel == VBoxChannel.Distance ||
                        string.Equals(MySettings.EndOn.Channel.Channel.Name , ChannelNames.Distance))
                    {
                        // GreaterThan on the distance ends the run once the distance reaches EndOnVal. For
                        // example, with EndOnVal = 100 it fires once the distance passes 100.
                        endConditions = new Collection<IEvaluatesToBoolean>()
                        {
                            new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance),
                                TriggerCondition.GreaterThan,
                                MySettings.EndOnVal, true)
                        };
                    }
                    else
                    {
                        // Any other channel ends the run once its value exceeds EndOnVal. Unlike
                        // the distance case, the test uses the configured channel object itself
                        // rather than a new Distance channel.
                        endConditions = new Collection<IEvaluatesToBoolean>()
                        {
                            new OrCondition(new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(MySettings.EndOn.Channel.Channel, TriggerCondition.GreaterThan,
                                    MySettings.EndOnVal, false)
                            })
                        };
                    }
                }
                else if (MySettings.EndOn.Gate != null)
                {
                    // A gate end wraps the gate's split condition in a one-item OR, just as a gate
                    // start does.
                    endConditions = new Collection<IEvaluatesToBoolean>()
                    {
                        new OrCondition(new Collection<IEvaluatesToBoolean>() { MySettings.EndOn.Gate.SplitCondition })
                    };
                }


                // The outer OR lets any one entry in the list end the run.
                return new OrCondition(endConditions);
            }
        }

        /// <summary>
        /// Defines one line condition per alert channel, each marking a line when the channel value
        /// crosses 0.5; neither needs manual acknowledgment.
        /// </summary>
        protected override IEnumerable<PreDefinedLineCondition> PreDefinedLineConditions
        {
            get
            {
                // SourceDescription is set to the same key as the line condition's name.
                yield return new PreDefinedLineCondition("Condition_AudioAlert",
                    new TestCondition(new MelmevoChannel("Audio Alert", 0), TriggerCondition.ValueCrossed, 0.5, false)
                        { SourceDescription = "Condition_AudioAlert" },
                    manualAcknowledgment: false);
                yield return new PreDefinedLineCondition("Condition_OpticalAlert",
                    new TestCondition(new MelmevoChannel("Optical Alert", 0), TriggerCondition.ValueCrossed, 0.5, false)
                        { SourceDescription = "Condition_OpticalAlert" },
                    manualAcknowledgment: false);
            }
        }

        /// <summary>
        /// The reset condition follows the same branch choices as StartCondition, but most tests
        /// are flipped or reduced. "Custom Trigger" true becomes false, and equal to 1 becomes
        /// true. The brake AND keeps only its CustomVBOX_I16 test, and a gate uses AND instead of
        /// OR.
        /// </summary>
        protected override Condition ResetCondition
        {
            get
            {
                if (MySettings.StartOn == null)
                {
                    return null;
                }

                Collection<IEvaluatesToBoolean> resetConditions = null;

                //Reset Conditions
                if (MySettings.StartOn.IsChannel())
                {
                    if (string.Equals(MySettings.StartOn.Channel.NonChannelKey, "Immediately"))
                    {
                        // An immediate start has no reset condition.
                        return null;
                    }
                    else if (MySettings.StartOn.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                    {
                        if (MySettings.TriggerStart)
                        {
                            if (MySettings.TriggerStart && MySettings.EndOn != null &&
                                MySettings.EndOn.IsChannel() &&
                                MySettings.EndOn.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                            {
                                // With only TriggerStart set, the reset fires when "Custom
                                // Trigger" is false, the inverse of its start. With both flags
                                // set, the reset fires on CustomVBOX_I16 equal to 0 alone, which
                                // is the second half of the start AND.
                                if (MySettings.TriggerStart && !MySettings.TriggerEnd)
                                {
                                    resetConditions = new Collection<IEvaluatesToBoolean>()
                                    {
                                        new TestCondition(new MelmevoChannel("Custom Trigger", 0,
                                                VBoxChannel.None),
                                            TriggerCondition.False, true)
                                    };
                                }
                                else
                                {
                                    resetConditions = new Collection<IEvaluatesToBoolean>()
                                    {
                                        new TestCondition(new MelmevoChannel(string.Empty, 0,
                                                VBoxChannel.CustomVBOX_I16),
                                            TriggerCondition.Equal, 0, true)
                                    };
                                }
                            }
                        }
                        else
                        {
                            // Without TriggerStart, the reset tests "Custom Trigger" as true,
                            // where the start tested it as equal to 1.
                            resetConditions = new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(new MelmevoChannel("Custom Trigger", 0,
                                        VBoxChannel.None),
                                    TriggerCondition.True, true)
                            };
                        }
                    }
                    else
                    {
                        // Other channels reuse the start test (value above StartOnVal), here
                        // wrapped in a one-item OR.
                        resetConditions = new Collection<IEvaluatesToBoolean>()
                        {
                            new OrCondition(new Collection<IEvaluatesToBoolean>()
                            {
                                new TestCondition(MySettings.StartOn.Channel.Channel, TriggerCondition.GreaterThan,
                                    MySettings.StartOnVal, false)
                            })
                        };
                    }
                }
                else if (MySettings.StartOn.Gate != null)
                {
                    // A gate reset wraps the split condition in a one-item AND, which holds
                    // exactly when the split condition does.
                    resetConditions = new Collection<IEvaluatesToBoolean>()
                    {
                        new AndCondition(new Collection<IEvaluatesToBoolean>() { MySettings.StartOn.Gate.SplitCondition })
                    };
                }

                // Unlike the start condition, no speed test is added to the reset.
                return new AndCondition(resetConditions);
            }
        }

        /// <summary>
        /// No pre-end, pre-start or validation conditions are used; all four return null.
        /// </summary>
        protected override Condition PreEndCondition
        {
            get { return null; }
        }

        protected override Condition PreStartCondition
        {
            get { return null; }
        }

        protected override Condition TestRegionSamplesValidationCondition => null;

        protected override Condition TestEndSampleValidationCondition => null;
    }
}
