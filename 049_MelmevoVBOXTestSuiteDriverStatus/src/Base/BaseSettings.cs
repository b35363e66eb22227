/*
 * Holds the user's setup for the driver status tests and persists it through data contract
 * serialization of the backing fields. Each public property wraps one field and raises a change
 * notification so bound setup controls refresh. TriggerChannel also notifies TriggerVisibility,
 * which is computed from it. The three selected conditions are nullable and read as
 * DefaultTriggerCondition until set, and TriggerConditions lazily builds the list of choices from
 * ChannelTriggerConditions. BaseCondition and BaseViewModel read these values to build conditions
 * and plugin channels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// Holds the setup parameters for the test
    /// </summary>
    [DataContract]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public abstract class BaseSettings : SettingsBase
    {
        /// <summary>
        /// The DataMember fields, not the properties, are what gets persisted, so renaming or
        /// retyping a field changes the stored data.
        /// </summary>
        [DataMember]
        protected ChannelInfo triggerChannelBackingField;

        [DataMember]
        protected double triggerStartValueBackingField;

        [DataMember]
        protected ChannelInfo audibleWarningChannelBackingField;

        [DataMember]
        protected double audibleWarningTriggerValueBackingField;

        [DataMember]
        protected ChannelInfo visualWarningChannelBackingField;

        [DataMember]
        protected double visualWarningTriggerValueBackingField;

        /// <summary>
        /// Not a DataMember: the choices dictionary is never stored and is rebuilt on first access
        /// of TriggerConditions.
        /// </summary>
        private Dictionary<ChannelTriggerConditions, string> triggerConditionsBackingField;

        /// <summary>
        /// Null means no choice was made; the matching property then reads DefaultTriggerCondition.
        /// </summary>
        [DataMember]
        protected KeyValuePair<ChannelTriggerConditions, string>? selectedAudibleConditionBackingField;

        [DataMember]
        protected KeyValuePair<ChannelTriggerConditions, string>? selectedVisualConditionBackingField;

        /// <summary>
        /// Private, unlike the audible and visual fields, yet still persisted because DataMember
        /// also applies to private fields.
        /// </summary>
        [DataMember]
        private KeyValuePair<ChannelTriggerConditions, string>? selectedTriggerConditionBackingField;

        /// <summary>
        /// The default pairs GreaterThanOrEqual with its localised text, which matches the
        /// GreaterThanOrEqual default of GenerateLineCondition.
        /// </summary>
        protected KeyValuePair<ChannelTriggerConditions, string> defaultTriggerConditionBackingField =
            new KeyValuePair<ChannelTriggerConditions, string>(ChannelTriggerConditions.GreaterThanOrEqual,
                                                               ChannelTriggerConditions.GreaterThanOrEqual
                                                                 .LocalisedString());

        /// <summary>
        /// Gets the heading title.
        /// </summary>
        /// <remarks>
        /// Used to change what parameters are on the results output heading.
        /// </remarks>
        protected override HeadingTitle HeadingWithParameters => null;

        /// <summary>
        /// <see langword="true"/> hides the line results grid.
        /// </summary>
        /// <returns>Indication if the hide the line result grid</returns>
        protected override bool HideLineResultGrid()
        {
            // Returning true here hides the line results grid for every derived settings class
            // that does not override it again.
            return true;
        }

        /// <summary>
        /// <see langword="true"/> time event or the event type is used in the test condition.
        /// </summary>
        /// <param name="timeEvent"></param>
        /// <returns>Indication if the time event should be used</returns>
        protected override bool IsTimeEventOrEventTypeUsedInTestCondition(TimeEvent timeEvent)
        {
            // Every time event is reported as used, whatever its value.
            return true;
        }

        public KeyValuePair<ChannelTriggerConditions, string> SelectedTriggerCondition
        {
            // Example: with nothing stored the getter returns the default pair; after any set the
            // stored pair wins, and later changes to DefaultTriggerCondition no longer affect it.
            get => this.selectedTriggerConditionBackingField ?? DefaultTriggerCondition;
            set
            {
                this.selectedTriggerConditionBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public KeyValuePair<ChannelTriggerConditions, string> SelectedAudibleCondition
        {
            // Read by BaseCondition.AudioVisualLineConditions as the comparison for the audible
            // warning line.
            get => this.selectedAudibleConditionBackingField ?? DefaultTriggerCondition;
            set
            {
                this.selectedAudibleConditionBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public KeyValuePair<ChannelTriggerConditions, string> SelectedVisualCondition
        {
            // Same fallback, used for the visual warning line.
            get => this.selectedVisualConditionBackingField ?? DefaultTriggerCondition;
            set
            {
                this.selectedVisualConditionBackingField = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The trigger visibility.
        /// </summary>
        public Visibility TriggerVisibility => this.TriggerChannel != null &&
                                               this.TriggerChannel?.Channel.StandardChannel != VBoxChannel.TriggerTimeSec
                                                   ? Visibility.Visible
                                                   : Visibility.Collapsed;

        [NoSnapShot]
        public KeyValuePair<ChannelTriggerConditions, string> DefaultTriggerCondition
        {
            // Not a DataMember, so a changed default lasts only for this instance and is not
            // stored.
            get => this.defaultTriggerConditionBackingField;
            set
            {
                this.defaultTriggerConditionBackingField = value;
                OnPropertyChanged();
            }
        }

        [NoSnapShot]
        public Dictionary<ChannelTriggerConditions, string> TriggerConditions
        {
            get
            {
                // Built once and cached; later calls return the same dictionary object.
                if (this.triggerConditionsBackingField != null)
                {
                    return this.triggerConditionsBackingField;
                }

                this.triggerConditionsBackingField = new Dictionary<ChannelTriggerConditions, string>();
                // Adds one entry per enum member, six in all, keyed by the member with its
                // localised text as value; the keys are distinct, so Add cannot throw on
                // duplicates.
                foreach (ChannelTriggerConditions conditionEnum in
                    Enum.GetValues(typeof(ChannelTriggerConditions)))
                {
                    this.triggerConditionsBackingField.Add(conditionEnum, conditionEnum.LocalisedString());
                }

                return this.triggerConditionsBackingField;
            }
        }
        
        public ChannelInfo TriggerChannel
        {
            get => this.triggerChannelBackingField;
            set
            {
                this.triggerChannelBackingField = value;
                this.OnPropertyChanged();
                // TriggerVisibility has no setter and depends on TriggerChannel, so its change
                // must be raised here for bound controls to re-read it; for example, setting a
                // TriggerTimeSec channel turns it to Collapsed.
                OnPropertyChanged(nameof(TriggerVisibility));
            }
        }

        public double TriggerStartValue
        {
            // Compared against the trigger channel by BaseCondition.TriggerStartCondition, except
            // when the channel is TriggerTimeSec.
            get => this.triggerStartValueBackingField;
            set
            {
                this.triggerStartValueBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public ChannelInfo AudibleWarningChannel
        {
            // Leaving this null drops the audible line condition; BaseViewModel still lists its
            // computed channel, with empty units.
            get => this.audibleWarningChannelBackingField;
            set
            {
                this.audibleWarningChannelBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public double AudibleWarningTriggerValue
        {
            // Threshold for the audible line condition, compared using SelectedAudibleCondition.
            get => this.audibleWarningTriggerValueBackingField;
            set
            {
                this.audibleWarningTriggerValueBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public ChannelInfo VisualWarningChannel
        {
            // Null drops the visual line condition in the same way.
            get => this.visualWarningChannelBackingField;
            set
            {
                this.visualWarningChannelBackingField = value;
                this.OnPropertyChanged();
            }
        }

        public double VisualWarningTriggerValue
        {
            get => this.visualWarningTriggerValueBackingField;
            set
            {
                this.visualWarningTriggerValueBackingField = value;
                this.OnPropertyChanged();
            }
        }
    }
}
