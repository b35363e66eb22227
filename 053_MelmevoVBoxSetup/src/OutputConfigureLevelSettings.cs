/*
 * Holds a level-triggered digital output's channel, comparison condition, trigger value and
 * hysteresis, decoded from a DigitalPulseOutputDefinition. A SpeedSensorModule supplies its own
 * channel list. Otherwise a local list is built from the standard channels, with a logging-state
 * entry (Index 255) replacing the first standard entry. The old* fields snapshot the constructor's
 * values so IsModified reports edits until ResetOnSave.
 */
namespace Melmevo.VBox.Setup
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>
    /// Level settings for Output Configure.
    /// </summary>
    public class OutputConfigureLevelSettings : BasePropertyChanged
    {
        private ObservableCollection<AvailableChannel> availableChannels;
        private AvailableChannel channel;
        private OutputConfigureLevelSettingsCondition condition;
        private ICommand getAvailableChannels;
        private double hysteresis;
        private AvailableChannel oldChannel;
        private OutputConfigureLevelSettingsCondition oldCondition;
        private double oldHysteresis;
        /// <summary>
        /// Supplies the channel list whenever the module is not a SpeedSensorModule.
        /// </summary>
        private IStandardChannels oldStandardChannels;
        private double oldTriggerValue;
        private double triggerValue;

        internal OutputConfigureLevelSettings(MelmevoGpsModule vbox, IStandardChannels standardChannels, DigitalPulseOutputDefinition settings)
        {
            // VBox stays null unless the module is a SpeedSensorModule, and a null VBox selects
            // the local channel list everywhere below.
            if (vbox != null)
            {
                var speedModule = vbox as SpeedSensorModule;
                if (speedModule != null)
                {
                    this.VBox = speedModule;
                }
            }

            this.oldStandardChannels = standardChannels;
            this.CreateAvailableChannels();
            // Hysteresis and the trigger value are passed by ref, so SetChannel can change them
            // before they are assigned.
            this.Channel = OutputConfigure.SetChannel(this.AvailableChannels, settings.ChannelNumber, ref settings.Hysteresis, ref settings.TriggerValue);
            this.Hysteresis = settings.Hysteresis;
            this.TriggerValue = settings.TriggerValue;

            // When bit 0 of StatusFlags is clear, the output uses the list's first channel, which
            // in the local list is the logging-state entry.
            if ((settings.StatusFlags & 1) != 1)
            {
                this.Channel = this.AvailableChannels[0];
            }

            // Bits 1 and 2 hold the condition code, shifted down to 0–3; for example, flags 5 keep
            // the channel and give code 2. The result is written back into settings.StatusFlags.
            settings.StatusFlags &= 6;
            settings.StatusFlags >>= 1;
            // An unknown condition code falls back to GreaterThan.
            if (!System.Enum.IsDefined(typeof(OutputConfigureLevelSettingsCondition), (int)settings.StatusFlags))
            {
                settings.StatusFlags = (int)OutputConfigureLevelSettingsCondition.GreaterThan;
            }

            this.Condition = (OutputConfigureLevelSettingsCondition)settings.StatusFlags;

            // The snapshot is taken after all setters have run, so IsModified starts false.
            oldChannel = Channel;
            oldHysteresis = Hysteresis;
            oldTriggerValue = TriggerValue;
            oldCondition = Condition;
        }

        /// <summary>
        /// Gets or sets Available Channels for OutputConfigureLevel.
        /// </summary>
        public ObservableCollection<AvailableChannel> AvailableChannels
        {
            get
            {
                // Without a SpeedSensorModule, the local list is built on first use; otherwise the
                // module's list is returned.
                if (this.VBox == null)
                {
                    if (availableChannels == null)
                    {
                        CreateAvailableChannels();
                    }

                    return availableChannels;
                }
                
                return this.VBox.AvailableChannels;
            }

            private set
            {
                availableChannels = value;
                this.RaisePropertyChanged("AvailableChannels");
            }
        }

        /// <summary>
        /// Gets or sets Channel.
        /// </summary>
        public AvailableChannel Channel
        {
            get
            {
                return this.channel;
            }

            set
            {
                // Null and unchanged values are ignored. OldChannel holds the previously selected
                // channel, whereas oldChannel is the saved snapshot.
                if (this.channel != value && value != null)
                {
                    this.OldChannel = this.channel;
                    this.channel = value;
                    this.RaisePropertyChanged("Channel");

                    // The logging-state entry forces Equal, and ConditionEnabled reports false for
                    // it.
                    if (value.Index == 255)
                    {
                        this.Condition = OutputConfigureLevelSettingsCondition.Equal;
                    }

                    this.RaisePropertyChanged("ConditionEnabled");
                    this.RaisePropertyChanged("Units");
                }
            }
        }

        /// <summary>
        /// Gets or sets Condition.
        /// </summary>
        public OutputConfigureLevelSettingsCondition Condition
        {
            get
            {
                return this.condition;
            }

            set
            {
                this.condition = value;
                this.RaisePropertyChanged("Condition");
            }
        }

        /// <summary>
        /// Gets a value indicating whether ConditionEnabled.
        /// </summary>
        public bool ConditionEnabled
        {
            get
            {
                return this.Channel != null && !(this.Channel.Index == 255);
            }
        }

        /// <summary>
        /// Gets or sets GetAvailableChannels Command.
        /// </summary>
        public ICommand GetAvailableChannels
        {
            get
            {
                // The command is created on first read and calls CreateAvailableChannels, which
                // rebuilds only when VBox is null.
                return this.getAvailableChannels ?? (this.getAvailableChannels = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteGetAvailableChannels, this.CanExecuteGetAvailableChannels));
            }

            set
            {
                this.getAvailableChannels = value;
            }
        }

        /// <summary>
        /// Gets or sets the hysteresis.
        /// </summary>
        public double Hysteresis
        {
            get
            {
                return this.hysteresis;
            }

            set
            {
                // Rounding to three decimals means IsModified's exact comparison sees changes only
                // at that precision; TriggerValue does the same.
                this.hysteresis = value.Round(3);
                this.RaisePropertyChanged("Hysteresis");
            }
        }

        /// <summary>
        /// Gets a value indicating whether OutputConfigureLevelSettings is Modified.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this.oldChannel != this.Channel || this.oldHysteresis != Hysteresis || this.oldTriggerValue != TriggerValue || this.oldCondition != this.Condition;
            }
        }

        /// <summary>
        /// Gets or sets the trigger value.
        /// </summary>
        public double TriggerValue
        {
            get
            {
                return this.triggerValue;
            }

            set
            {
                this.triggerValue = value.Round(3);
                this.RaisePropertyChanged("TriggerValue");
            }
        }

        /// <summary>
        /// Gets the units of measurement selected.
        /// </summary>
        public string Units
        {
            get
            {
                return OutputConfigure.GetChannelUnits(this.Channel);
            }
        }

        internal AvailableChannel OldChannel { get; private set; }

        private SpeedSensorModule VBox { get; set; }

        /// <summary>
        /// Resets properties following a save.
        /// </summary>
        public void ResetOnSave()
        {
            // Taking a new snapshot makes IsModified report false until the next edit.
            this.oldChannel = this.Channel;
            this.oldHysteresis = this.Hysteresis;
            this.oldTriggerValue = this.TriggerValue;
            this.oldCondition = this.Condition;
        }

        // CanExecute Command for GetAvailableChannels.
        private bool CanExecuteGetAvailableChannels(object param)
        {
            return true;
        }

        private void CreateAvailableChannels()
        {
            if (this.VBox == null)
            {
                // Index 255 marks the logging-state entry that Channel and ConditionEnabled check.
                var tempList = new ObservableCollection<AvailableChannel>
                {
                    new AvailableChannel(255, BaseModulesResources.LoggingState, false, 0, 0, 0)
                };

                // Starting at 1 leaves out the standard list's first entry. oldStandardChannels
                // must be set when VBox is null.
                for (var n = 1; n < this.oldStandardChannels.AvailableChannels.Count; n++)
                {
                    tempList.Add(this.oldStandardChannels.AvailableChannels[n]);
                }

                this.AvailableChannels = tempList;
                // Channel is raised so bindings reselect it in the new list.
                this.RaisePropertyChanged("Channel");
            }
        }

        // Execute Command for GetAvailableChannels.
        private void ExecuteGetAvailableChannels(object param)
        {
            this.CreateAvailableChannels();
        }
    }
}
