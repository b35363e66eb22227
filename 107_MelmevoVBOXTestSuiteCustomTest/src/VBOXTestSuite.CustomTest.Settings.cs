using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CustomTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// Defines the <see cref="CustomTestSettings" />
    /// </summary>
    [DataContract]
    public class CustomTestSettings : SettingsBase
    {
        #region Fields

        /// <summary>
        /// Defines the Gate1Key
        /// </summary>
        private const string Gate1Key = "StartFinishLine";

        /// <summary>
        /// Defines the beepUponStart
        /// </summary>
        [DataMember]
        private bool beepUponStart;

        /// <summary>
        /// Defines the beepUponEnd
        /// </summary>
        [DataMember]
        private bool beepUponEnd;

        /// <summary>
        /// Defines the timeSinceLastCompletedOrStartedRun
        /// </summary>
        [DataMember]
        private bool timeSinceLastCompletedOrStartedRun;

        /// <summary>
        /// Defines the resetSetByUser
        /// </summary>
        [DataMember]
        private bool resetSetByUser;

        /// <summary>
        /// Defines the expectContinuousBrake
        /// </summary>
        [DataMember]
        private bool expectContinuousBrake;

        /// <summary>
        /// Defines the startConditions
        /// </summary>
        [DataMember]
        private ObservableCollection<CustomChannelSettingCollection> startConditions = new ObservableCollection<CustomChannelSettingCollection>();

        /// <summary>
        /// Defines the endConditions
        /// </summary>
        [DataMember]
        private ObservableCollection<CustomChannelSettingCollection> endConditions = new ObservableCollection<CustomChannelSettingCollection>();

        /// <summary>
        /// Defines the wheelChannels
        /// </summary>
        [DataMember]
        private ObservableCollection<ChannelAndDescription> wheelChannels;

        /// <summary>
        /// Defines the startConditionItemsInFirstLine
        /// </summary>
        private List<IChannelDropDownItem> startConditionItemsInFirstLine;

        /// <summary>
        /// Defines the startConditionItemsInOtherLines
        /// </summary>
        private List<IChannelDropDownItem> startConditionItemsInOtherLines;

        /// <summary>
        /// Defines the conditionTypes
        /// </summary>
        private Dictionary<ConditionType, string> conditionTypes;

        /// <summary>
        /// Defines the endConditionItemsInFirstLine
        /// </summary>
        private List<IChannelDropDownItem> endConditionItemsInFirstLine;

        /// <summary>
        /// Defines the endConditionItemsInOtherLines
        /// </summary>
        private List<IChannelDropDownItem> endConditionItemsInOtherLines;

        /// <summary>
        /// Defines the addStartConditionCommand
        /// </summary>
        private MelmevoCommand addStartConditionCommand;

        /// <summary>
        /// Defines the addEndConditionCommand
        /// </summary>
        private MelmevoCommand addEndConditionCommand;

        /// <summary>
        /// Defines the resetOnStart
        /// </summary>
        [DataMember]
        private bool resetOnStart = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTestSettings"/> class.
        /// </summary>
        public CustomTestSettings() : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The Initialise
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            // The handlers are attached before the default groups are added, so each default group
            // gets its ItemsEmpty and PropertyChanged hooks and its position flags.
            this.startConditions.CollectionChanged += this.startConditions_CollectionChanged;
            this.endConditions.CollectionChanged += this.endConditions_CollectionChanged;
            // There is always at least one start group and one end group, so the editor always has
            // a first line to show.
            if (this.startConditions.Count == 0)
            {
                this.startConditions.Add(new CustomChannelSettingCollection());
            }
            if (this.endConditions.Count == 0)
            {
                this.endConditions.Add(new CustomChannelSettingCollection());
            }
            // The wheel channel list is not created in a field initialiser, so settings loaded
            // without it would still be null here. It is created on demand.
            if (this.wheelChannels is null)
            {
                this.wheelChannels = new ObservableCollection<ChannelAndDescription>();
                this.OnPropertyChanged("Initialise", false);
            }
        }

        /// <summary>
        /// The endConditions_CollectionChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="NotifyCollectionChangedEventArgs"/></param>
        private void endConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (CustomChannelSettingCollection item in e.OldItems)
                {
                    item.ItemsEmpty -= this.EndConditions_ItemsEmpty;
                    item.PropertyChanged -= this.itm_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (CustomChannelSettingCollection item in e.NewItems)
                {
                    item.ItemsEmpty += this.EndConditions_ItemsEmpty;
                    item.PropertyChanged += this.itm_PropertyChanged;
                }
            }
            // The flags are reapplied to every group after each change, not only to new items. A
            // removal changes which group is last, so the previous last group has to lose its
            // flag. EndCollection marks each group as belonging to the end list.
            for (int i = 0; i < this.endConditions.Count; i++)
            {
                this.endConditions[i].LastInCollection = i == (this.endConditions.Count - 1);
                this.endConditions[i].EndCollection = true;
            }
        }

        /// <summary>
        /// The itm_PropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void itm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to a group's Items affects brake ambiguity, resettability and the
            // reset default. Other property changes on a group are ignored here.
            if (e.PropertyName == "Items")
            {
                this.OnPropertyChanged("HasAmbiguousBrakeTriggerCondition", false);
                this.OnPropertyChanged("StartConditionIsResettable", false);
                // This runs after the two notifications. The default it computes depends on the
                // same Items that StartConditionIsResettable reads.
                SetDefaultResetValue();
            }
        }

        /// <summary>
        /// The EndConditions_ItemsEmpty
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void EndConditions_ItemsEmpty(object sender, EventArgs e)
        {
            CustomChannelSettingCollection sendingObj = (CustomChannelSettingCollection)sender;
            // A group reports that it has become empty, and it is then taken out of the list. The
            // CollectionChanged handler then unhooks its events and moves LastInCollection to the
            // new final group.
            this.endConditions.Remove(sendingObj);
        }

        /// <summary>
        /// The startConditions_CollectionChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="NotifyCollectionChangedEventArgs"/></param>
        private void startConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (CustomChannelSettingCollection item in e.OldItems)
                {
                    item.ItemsEmpty -= this.StartConditions_ItemsEmpty;
                    item.PropertyChanged -= this.itm_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (CustomChannelSettingCollection item in e.NewItems)
                {
                    item.ItemsEmpty += this.StartConditions_ItemsEmpty;
                    item.PropertyChanged += this.itm_PropertyChanged;
                }
            }
            // The same pass as for end groups. LastInCollection moves to the new final group after
            // every add or remove, and StartCollection marks membership of the start list.
            for (int i = 0; i < this.startConditions.Count; i++)
            {
                this.startConditions[i].LastInCollection = i == (this.startConditions.Count - 1);
                this.startConditions[i].StartCollection = true;
            }
        }

        /// <summary>
        /// The StartConditions_ItemsEmpty
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void StartConditions_ItemsEmpty(object sender, EventArgs e)
        {
            CustomChannelSettingCollection sendingObj = (CustomChannelSettingCollection)sender;
            // An emptied start group removes itself. Unhooking its events and updating the
            // last-group flag happen in startConditions_CollectionChanged.
            this.startConditions.Remove(sendingObj);
        }

        /// <summary>
        /// The OnDeserialized
        /// </summary>
        /// <param name="context">The context<see cref="StreamingContext"/></param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // Deserialisation fills the collections without raising CollectionChanged, so the
            // per-group hooks and flags are set again here by hand. The flags are set in the same
            // way as in the CollectionChanged handlers.
            if (this.startConditions != null)
            {
                for (int i = 0; i < this.startConditions.Count; i++)
                {
                    this.startConditions[i].StartCollection = true;
                    this.startConditions[i].LastInCollection = i == (this.startConditions.Count - 1);
                    this.startConditions[i].ItemsEmpty += this.StartConditions_ItemsEmpty;
                    this.startConditions[i].PropertyChanged += this.itm_PropertyChanged;
                }
            }
            if (this.endConditions != null)
            {
                for (int i = 0; i < this.endConditions.Count; i++)
                {
                    this.endConditions[i].EndCollection = true;
                    this.endConditions[i].LastInCollection = i == (this.endConditions.Count - 1);
                    this.endConditions[i].ItemsEmpty += this.EndConditions_ItemsEmpty;
                    this.endConditions[i].PropertyChanged += this.itm_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The ParentChanged
        /// </summary>
        protected override void ParentChanged()
        {
            base.ParentChanged();
            if (this.startConditions != null)
            {
                for (int i = 0; i < this.startConditions.Count; i++)
                {
                    if (this.startConditions[i].Items != null)
                    {
                        foreach (var item in this.startConditions[i].Items)
                        {
                            if (item.SelectedItem != null)
                            {
                                // Gate, timed-event and event-type entries need the owning view
                                // model, and a saved selection does not carry it. Channel entries
                                // are left as they are.
                                if (item.SelectedItem.IsGate || item.SelectedItem.IsTimeEvent || item.SelectedItem.IsTimeEventType)
                                {
                                    // This cast assumes the parent of these settings is always a
                                    // CustomTestViewModel. Any other parent type throws here.
                                    item.SelectedItem.Parent = (CustomTestViewModel)this.Parent;
                                }
                            }
                        }
                    }
                }
            }
            if (this.endConditions != null)
            {
                for (int i = 0; i < this.endConditions.Count; i++)
                {
                    if (this.endConditions[i].Items != null)
                    {
                        foreach (var item in this.endConditions[i].Items)
                        {
                            if (item.SelectedItem != null)
                            {
                                if (item.SelectedItem.IsGate || item.SelectedItem.IsTimeEvent || item.SelectedItem.IsTimeEventType)
                                {
                                    item.SelectedItem.Parent = (CustomTestViewModel)this.Parent;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The IsGateUsedInTestCondition
        /// </summary>
        /// <param name="gateSetting">The gateSetting<see cref="GateSettings"/></param>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
             => this.StartConditions.Any(c => c.Items.Any(d => d.SelectedItem?.GateKey == gateSetting.Key)) || this.EndConditions.Any(c => c.Items.Any(d => d.SelectedItem?.GateKey == gateSetting.Key));

        /// <summary>
        /// The IsTimeEventOrEventTypeUsedInTestCondition
        /// </summary>
        /// <param name="timeEvent">The timeEvent<see cref="TimeEvent"/></param>
        /// <returns>The <see cref="bool"/></returns>
        protected override bool IsTimeEventOrEventTypeUsedInTestCondition(TimeEvent timeEvent)
           => this.StartConditions.Any(c => c.Items.Any(d => ((d.SelectedItem?.IsTimeEvent ?? false) && d.SelectedItem?.TimeEventCaption == timeEvent.Caption)
                                               || ((d.SelectedItem?.IsTimeEventType ?? false) && d.SelectedItem?.TimeEventTypeId == timeEvent.EventTypeId)))
           || this.EndConditions.Any(c => c.Items.Any(d => ((d.SelectedItem?.IsTimeEvent ?? false) && d.SelectedItem?.TimeEventCaption == timeEvent.Caption)
                                               || ((d.SelectedItem?.IsTimeEventType ?? false) && d.SelectedItem?.TimeEventTypeId == timeEvent.EventTypeId)));

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether HasAmbiguousBrakeTriggerCondition
        /// </summary>
        public bool HasAmbiguousBrakeTriggerCondition
        {
            get
            {
                if (this.startConditions != null)
                {
                    // The brake trigger is ambiguous when any start line uses the standard brake
                    // channel with On selected. Both channels are compared as long values, so
                    // channels from two enum types can be matched by their numeric value.
                    return this.startConditions.Any(c => c.Items != null && c.Items.Any(d => d.SelectedItem != null && d.SelectedItem.Channel != null && (long)d.SelectedItem.Channel.StandardChannel == (long)VBoxChannel.BrakeTrigger && d.On));
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether BeepUponStart
        /// </summary>
        public bool BeepUponStart
        {
            get
            {
                return this.beepUponStart;
            }
            set
            {
                if (this.beepUponStart != value)
                {
                    this.beepUponStart = value;
                    this.OnPropertyChanged("BeepUponStart", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether BeepUponEnd
        /// </summary>
        public bool BeepUponEnd
        {
            get
            {
                return this.beepUponEnd;
            }
            set
            {
                if (this.beepUponEnd != value)
                {
                    this.beepUponEnd = value;
                    this.OnPropertyChanged("BeepUponEnd", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether TimeSinceLastCompletedOrStartedRun
        /// </summary>
        public bool TimeSinceLastCompletedOrStartedRun
        {
            get
            {
                return this.timeSinceLastCompletedOrStartedRun;
            }
            set
            {
                if (this.timeSinceLastCompletedOrStartedRun != value)
                {
                    this.timeSinceLastCompletedOrStartedRun = value;
                    this.OnPropertyChanged("TimeSinceLastCompletedOrStartedRun", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ResetOnStart
        /// </summary>
        public bool ResetOnStart
        {
            get
            {
                return this.resetOnStart;
            }
            set
            {
                if (this.resetOnStart != value)
                {
                    this.resetOnStart = value;
                    // Any change made through this setter counts as a user choice, and from then
                    // on SetDefaultResetValue stops overwriting the value. Code that sets a
                    // default should write the field instead of calling this setter.
                    this.resetSetByUser = true;
                    this.OnPropertyChanged("ResetOnStart", false);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether StartConditionIsResettable
        /// </summary>
        public bool StartConditionIsResettable => this.startConditions == null || this.startConditions.Count == 0 || this.startConditions.All(items => !items.Items.Any(c => c.FirstInCollection && c.SelectedItem != null && c.SelectedItem.IsImmediately));

        /// <summary>
        /// Gets or sets a value indicating whether ExpectContinuousBrake
        /// </summary>
        public bool ExpectContinuousBrake
        {
            get
            {
                return this.expectContinuousBrake;
            }
            set
            {
                if (this.expectContinuousBrake != value)
                {
                    this.expectContinuousBrake = value;
                    this.OnPropertyChanged("ExpectContinuousBrake", false);
                }
            }
        }

        /// <summary>
        /// Gets the StartConditions
        /// </summary>
        public ObservableCollection<CustomChannelSettingCollection> StartConditions => this.startConditions;

        /// <summary>
        /// Gets the EndConditions
        /// </summary>
        public ObservableCollection<CustomChannelSettingCollection> EndConditions => this.endConditions;

        /// <summary>
        /// Gets the WheelChannels
        /// </summary>
        public ObservableCollection<ChannelAndDescription> WheelChannels => this.wheelChannels;

        /// <summary>
        /// Gets the StartConditionItemsInFirstLine
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> StartConditionItemsInFirstLine
        {
            get
            {
                if (this.startConditionItemsInFirstLine == null)
                {
                    this.startConditionItemsInFirstLine = new List<IChannelDropDownItem>();
                    // The first line gets one extra entry at the top, built with the first flag
                    // set to true, which appears to be the "immediately" choice. After it come all
                    // the other-line entries. The list is built once and kept until
                    // RefreshConditionItems clears it.
                    this.startConditionItemsInFirstLine.Add(new CustomChannelItem(true, false, null, null, null, null));
                    this.startConditionItemsInFirstLine.AddRange(this.StartConditionItemsInOtherLines);
                }
                return this.startConditionItemsInFirstLine;
            }
        }

        /// <summary>
        /// Gets the StartConditionItemsInOtherLines
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> StartConditionItemsInOtherLines
        {
            get
            {
                if (this.startConditionItemsInOtherLines == null)
                {
                    this.startConditionItemsInOtherLines = new List<IChannelDropDownItem>();
                    if (this.AvailableTimeEvents != null)
                    {
                        // One entry per distinct event type is added, then one per individual
                        // event. Because of Distinct, two events of the same type give a single
                        // type entry but two caption entries.
                        foreach (var eventTypeId in this.AvailableTimeEvents.Select(c => c.EventTypeId).Distinct())
                        {
                            this.startConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, eventTypeId, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                        foreach (var evnt in this.AvailableTimeEvents)
                        {
                            this.startConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, evnt.Caption, null, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                    }
                    if (this.Gates != null)
                    {
                        foreach (var gate in this.Gates)
                        {
                            this.startConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, gate.Key, null, null, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                    }
                    foreach (ChannelInfo channel in this.AvailableCommonChannelsIncludingBrakeTrigger)
                    {
                        // Channels with no standard mapping and the distance channel are never
                        // offered as conditions.
                        if (channel.StandardChannel == VBoxChannel.None || channel.ChannelName == ChannelNames.Distance)
                        { continue; }
                        this.startConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, null, channel));
                    }
                }
                return this.startConditionItemsInOtherLines;
            }
        }

        /// <summary>
        /// Gets the ConditionTypes
        /// </summary>
        [NoSnapShot]
        public Dictionary<ConditionType, string> ConditionTypes
        {
            get
            {
                if (this.conditionTypes == null)
                {
                    this.conditionTypes = new Dictionary<ConditionType, string>();
                    // Built once from every value of the enum, each paired with its localised
                    // text.
                    foreach (var conditionType in (ConditionType[])Enum.GetValues(typeof(ConditionType)))
                    {
                        this.conditionTypes.Add(conditionType, conditionType.LocalisedString());
                    }
                }
                return this.conditionTypes;
            }
        }

        /// <summary>
        /// Gets the EndConditionItemsInFirstLine
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> EndConditionItemsInFirstLine
        {
            get
            {
                if (this.endConditionItemsInFirstLine == null)
                {
                    this.endConditionItemsInFirstLine = new List<IChannelDropDownItem>();
                    // The end-condition first line starts with its own special entry, built with
                    // the second flag set to true, which appears to be the end-of-session choice.
                    this.endConditionItemsInFirstLine.Add(new CustomChannelItem(false, true, null, null, null, null));
                    this.endConditionItemsInFirstLine.AddRange(this.EndConditionItemsInOtherLines);
                }
                return this.endConditionItemsInFirstLine;
            }
        }

        /// <summary>
        /// Gets the EndConditionItemsInOtherLines
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> EndConditionItemsInOtherLines
        {
            get
            {
                if (this.endConditionItemsInOtherLines == null)
                {
                    this.endConditionItemsInOtherLines = new List<IChannelDropDownItem>();
                    if (this.AvailableTimeEvents != null)
                    {
                        foreach (var eventTypeId in this.AvailableTimeEvents.Select(c => c.EventTypeId).Distinct())
                        {
                            this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, eventTypeId, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                        foreach (var evnt in this.AvailableTimeEvents)
                        {
                            this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, evnt.Caption, null, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                    }
                    if (this.Gates != null)
                    {
                        foreach (var gate in this.Gates)
                        {
                            this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, gate.Key, null, null, null)
                            {
                                Parent = (CustomTestViewModel)this.Parent
                            });
                        }
                    }
                    // Two standard channels that are not in the common channel list are offered
                    // only as end conditions. They are built with an empty name and a zero value.
                    // Standard channels of another generation: this one's VBoxChannel has none such (its 64 bits are all taken).
#if EARLIER_GENERATION_CHANNELS
                    this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, null, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.rolloverDirection), null)));
                    this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, null, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.calidated), null)));
#endif
                    foreach (ChannelInfo channel in this.AvailableCommonChannelsIncludingBrakeTrigger)
                    {
                        if (channel.StandardChannel == VBoxChannel.None || channel.ChannelName == ChannelNames.Distance)
                        { continue; }
                        this.endConditionItemsInOtherLines.Add(new CustomChannelItem(false, false, null, null, null, channel));
                    }
                }
                return this.endConditionItemsInOtherLines;
            }
        }

        /// <summary>
        /// Gets the AddStartConditionCommand
        /// </summary>
        [NoSnapShot]
        public MelmevoCommand AddStartConditionCommand
        {
            get
            {
                if (this.addStartConditionCommand == null)
                {
                    // The command stays available while the start list exists, and each use adds
                    // an empty group.
                    this.addStartConditionCommand = new Melmevo.Core.Win.MelmevoCommand(this.AddNewStartItem, this.CanAddNewStartItem);
                }
                return this.addStartConditionCommand;
            }
        }

        /// <summary>
        /// The AddNewStartItem
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void AddNewStartItem(object parameter)
        {
            this.startConditions.Add(new CustomChannelSettingCollection());
        }

        /// <summary>
        /// The CanAddNewStartItem
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanAddNewStartItem(object parameter)
        {
            return this.startConditions != null;
        }

        /// <summary>
        /// Gets the AddEndConditionCommand
        /// </summary>
        [NoSnapShot]
        public MelmevoCommand AddEndConditionCommand
        {
            get
            {
                if (this.addEndConditionCommand == null)
                {
                    this.addEndConditionCommand = new Melmevo.Core.Win.MelmevoCommand(this.AddNewEndItem, this.CanAddNewEndItem);
                }
                return this.addEndConditionCommand;
            }
        }

        /// <summary>
        /// The AddNewEndItem
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        private void AddNewEndItem(object parameter)
        {
            this.endConditions.Add(new CustomChannelSettingCollection());
        }

        /// <summary>
        /// The CanAddNewEndItem
        /// </summary>
        /// <param name="parameter">The parameter<see cref="object"/></param>
        /// <returns>The <see cref="bool"/></returns>
        private bool CanAddNewEndItem(object parameter)
        {
            return this.endConditions != null;
        }

        /// <summary>
        /// Gets the GatesToBeCaptured for this channel set
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // The test always asks for one start/finish gate. Its key matches the constant
                // above.
                yield return new GateInfo(Gate1Key, Resources.Gate, true, Colors.Green, false, GateInfo.GateType.StartFinishLine, 20, null, true, Resources.StartFinishLine);
            }
        }

        /// <summary>
        /// Gets the HeadingWithParameters
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                string startCondition = string.Empty;
                string endCondition = string.Empty;
                foreach (var item in this.StartConditions)
                {
                    // A separator is added only when an earlier group has produced text and this
                    // group has at least one selection, so empty groups add no stray "; ".
                    if (!string.IsNullOrEmpty(startCondition) && item.Items.Any(c => c.SelectedItem != null))
                    {
                        startCondition += "; ";
                    }
                    string condition = string.Empty;
                    foreach (var channel in item.Items)
                    {
                        if (channel.SelectedItem != null)
                        {
                            // Lines inside a group are joined with "and". The lead-in text is
                            // added only before the first selected line.
                            if (!string.IsNullOrEmpty(condition))
                            {
                                condition += " " + Resources.And.ToLower() + " ";
                            }
                            else
                            {
                                // An "immediately" line replaces the whole lead-in text. Any lines
                                // after it are still appended.
                                if (channel.SelectedItem.IsImmediately)
                                {
                                    condition = Resources.StartsImmedietly;
                                }
                                else if (channel.SelectedItem.IsValueBasedChannel || channel.SelectedItem.IsOnOffChannel || channel.SelectedItem.IsGate || channel.SelectedItem.IsTimeEvent || channel.SelectedItem.IsTimeEventType)
                                {
                                    condition = Resources.StartConditionTitle + " ";
                                }
                            }
                            if (channel.SelectedItem.IsGate)
                            {
                                var gateDetails = this.Gates.FirstOrDefault(c => c.Key == channel.SelectedItem.GateKey);
                                condition += gateDetails.Caption + " ";
                            }
                            else if (channel.SelectedItem.IsTimeEvent)
                            {
                                condition += channel.SelectedItem.TimeEventCaption + " ";
                            }
                            else if (channel.SelectedItem.IsTimeEventType)
                            {
                                condition += channel.SelectedItem.TimeEventTypeId + " ";
                            }
                            else if (channel.SelectedItem.IsValueBasedChannel)
                            {
                                condition += channel.SelectedItem.Channel.ChannelName + " ";
                            }
                            else if (channel.SelectedItem.IsOnOffChannel)
                            {
                                condition += channel.SelectedItem.Channel.ChannelName + " " + (channel.On ? Resources.IsOn : Resources.IsOff) + " ";
                            }
                            // Gates and events end with "is crossed". Value channels add their
                            // comparison, and on/off channels have already added their on or off
                            // wording.
                            if (channel.SelectedItem.IsGate || channel.SelectedItem.IsTimeEvent || channel.SelectedItem.IsTimeEventType)
                            {
                                condition += Resources.IsCrossed;
                            }
                            else if (channel.SelectedItem.IsValueBasedChannel || channel.SelectedItem.IsOnOffChannel)
                            {
                                if (channel.SelectedItem.IsValueBasedChannel)
                                {
                                    // When the condition type takes no value, only its lower-case
                                    // name is added. Otherwise the value is formatted in the
                                    // channel's units.
                                    if (channel.IsValueApplicableForCondition)
                                    {
                                        condition += channel.ChannelConditionType.LocalisedString() + " ";
                                        condition += CommonFunctions.Instance.GetFormattedValueWithUnits(channel.ValueInBaseUnit, channel.SelectedItem.Channel);
                                    }
                                    else
                                    {
                                        condition += channel.ChannelConditionType.LocalisedString().ToLower();
                                    }
                                }
                            }
                        }
                    }
                    startCondition += condition;
                }
                // The period is added once after all groups. For example, two start groups give
                // "A; B.".
                if (!string.IsNullOrEmpty(startCondition))
                {
                    startCondition += ".";
                }
                // The end-condition heading follows the same rules as the start heading, except
                // that the lead-in is end-of-session instead of immediately.
                foreach (var item in this.EndConditions)
                {
                    if (!string.IsNullOrEmpty(endCondition) && item.Items.Any(c => c.SelectedItem != null))
                    {
                        endCondition += "; ";
                    }
                    string condition = string.Empty;
                    foreach (var channel in item.Items)
                    {
                        if (channel.SelectedItem != null)
                        {
                            if (!string.IsNullOrEmpty(condition))
                            {
                                condition += " " + Resources.And.ToLower() + " ";
                            }
                            else
                            {
                                if (channel.SelectedItem.IsEndOfSession)
                                {
                                    condition = Resources.EndOfSessionTestEnd;
                                }
                                else if (channel.SelectedItem.IsValueBasedChannel || channel.SelectedItem.IsOnOffChannel || channel.SelectedItem.IsGate || channel.SelectedItem.IsTimeEvent || channel.SelectedItem.IsTimeEventType)
                                {
                                    condition = Resources.EndConditionTitle + " ";
                                }
                            }
                            if (channel.SelectedItem.IsGate)
                            {
                                var gateDetails = this.Gates.FirstOrDefault(c => c.Key == channel.SelectedItem.GateKey);
                                condition += gateDetails.Caption + " ";
                            }
                            else if (channel.SelectedItem.IsTimeEvent)
                            {
                                condition += channel.SelectedItem.TimeEventCaption + " ";
                            }
                            else if (channel.SelectedItem.IsTimeEventType)
                            {
                                condition += channel.SelectedItem.TimeEventTypeId + " ";
                            }
                            else if (channel.SelectedItem.IsValueBasedChannel)
                            {
                                condition += channel.SelectedItem.Channel.ChannelName + " ";
                            }
                            else if (channel.SelectedItem.IsOnOffChannel)
                            {
                                condition += channel.SelectedItem.Channel.ChannelName + " " + (channel.On ? Resources.IsOn : Resources.IsOff) + " ";
                            }
                            if (channel.SelectedItem.IsGate || channel.SelectedItem.IsTimeEvent || channel.SelectedItem.IsTimeEventType)
                            {
                                condition += Resources.IsCrossed;
                            }
                            else if (channel.SelectedItem.IsValueBasedChannel || channel.SelectedItem.IsOnOffChannel)
                            {
                                if (channel.SelectedItem.IsValueBasedChannel)
                                {
                                    if (channel.IsValueApplicableForCondition)
                                    {
                                        condition += channel.ChannelConditionType.LocalisedString() + " ";
                                        condition += CommonFunctions.Instance.GetFormattedValueWithUnits(channel.ValueInBaseUnit, channel.SelectedItem.Channel);
                                    }
                                    else
                                    {
                                        condition += channel.ChannelConditionType.LocalisedString().ToLower();
                                    }
                                }
                            }
                        }
                    }
                    endCondition += condition;
                }
                if (!string.IsNullOrEmpty(endCondition))
                {
                    endCondition += ".";
                }
                // Start and end text are joined with a space. Either can be missing, and when both
                // are empty the heading is blank.
                if (!string.IsNullOrEmpty(startCondition) && !string.IsNullOrEmpty(endCondition))
                {
                    return new HeadingTitle(startCondition + " " + endCondition, new List<HeadingTitle.TitleElemment>());
                }
                else if (!string.IsNullOrEmpty(startCondition))
                {
                    return new HeadingTitle(startCondition, new List<HeadingTitle.TitleElemment>());
                }
                else if (!string.IsNullOrEmpty(endCondition))
                {
                    return new HeadingTitle(endCondition, new List<HeadingTitle.TitleElemment>());
                }
                return new HeadingTitle(string.Empty, new List<HeadingTitle.TitleElemment>());
            }
        }

        /// <summary>
        /// Gets a value indicating whether IncludeCentreLineDeviationChannelInTestRegion
        /// </summary>
        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        /// <summary>
        /// The OnChannelsRefreshed
        /// </summary>
        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            // Channel, gate and timed-event changes all invalidate the cached dropdown lists.
            this.RefreshConditionItems();
        }

        /// <summary>
        /// The GateMarked
        /// </summary>
        /// <param name="GateKey">The GateKey<see cref="string"/></param>
        protected override void GateMarked(string GateKey)
        {
            base.GateMarked(GateKey);
            this.RefreshConditionItems();
        }

        /// <summary>
        /// The GateRemoved
        /// </summary>
        /// <param name="GateKey">The GateKey<see cref="string"/></param>
        protected override void GateRemoved(string GateKey)
        {
            base.GateRemoved(GateKey);
            this.RefreshConditionItems();
        }

        /// <summary>
        /// The GateRenamed
        /// </summary>
        /// <param name="GateKey">The GateKey<see cref="string"/></param>
        protected override void GateRenamed(string GateKey)
        {
            base.GateRenamed(GateKey);
            this.RefreshConditionItems();
        }

        /// <summary>
        /// The TimeEventsModified
        /// </summary>
        protected override void TimeEventsModified()
        {
            base.TimeEventsModified();
            this.RefreshConditionItems();
        }

        /// <summary>
        /// The RefreshConditionItems
        /// </summary>
        internal void RefreshConditionItems()
        {
            // The cached dropdown lists are cleared and then rebuilt lazily on the next read,
            // which happens when the bindings respond to these notifications. Both first-line
            // lists copy the other-line lists, so all four are cleared together.
            this.startConditionItemsInFirstLine = null;
            this.startConditionItemsInOtherLines = null;
            this.OnPropertyChanged("StartConditionItemsInFirstLine", false);
            this.OnPropertyChanged("StartConditionItemsInOtherLines", false);

            this.endConditionItemsInFirstLine = null;
            this.endConditionItemsInOtherLines = null;
            this.OnPropertyChanged("EndConditionItemsInFirstLine", false);
            this.OnPropertyChanged("EndConditionItemsInOtherLines", false);
        }

        /// <summary>
        /// The SetDefaultResetValue
        /// </summary>
        private void SetDefaultResetValue()
        {
            if (!resetSetByUser)
            {
                // Only recomputed while the user has not set the reset option themselves. Every
                // start group must open with a first-line trigger that is not "immediately" and is
                // a gate, a timed event, an event type, an on/off channel, or an Equal test on a
                // non-integer channel. With no start groups the default is false. For example, two
                // groups that both open with a gate give true, but if one of them opens with a
                // value channel tested with a condition type other than Equal, the result is
                // false.
                this.resetOnStart = this.startConditions != null && this.startConditions.Count != 0 && this.startConditions.All(items => items.Items.Any(c => c.FirstInCollection && c.SelectedItem != null && !c.SelectedItem.IsImmediately && (c.SelectedItem.IsGate || c.SelectedItem.IsTimeEvent || c.SelectedItem.IsTimeEventType || c.SelectedItem.IsOnOffChannel || (c.ChannelConditionType == ConditionType.EqualTo && !c.SelectedItem.Channel.Channel.IsIntegerChannel()))));
                // The backing field is written directly so that the user flag stays false. The
                // raised notification then updates the bound control.
                this.RaisePropertyChanged("ResetOnStart");
            }
            else
            {
                // A user choice is kept unless the start condition can no longer be reset. In that
                // case the option is switched off and control goes back to automatic defaults, so
                // a later change to the conditions can turn it on again.
                if (!this.StartConditionIsResettable && resetOnStart)
                {
                    resetOnStart = false;
                    this.RaisePropertyChanged("ResetOnStart");
                    resetSetByUser = false;
                }
            }
        }

        /// <summary>
        /// This method should be used to ascertain whether a settings value 
        /// can be changed, if it cannot be changed, a string should be returned. 
        /// Used to verify Test Conditions only along with any static conditions
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        protected override string ValidateOnConfigurationChange()
        {
            // "Immediately" cannot be combined with a second start group.
            if (this.startConditions.Any(c => c.Items.Any(d => d.SelectedItem != null && d.SelectedItem.IsImmediately)) && this.startConditions.Count > 1)
            {
                return Resources.ImmedieteConditionValidation;
            }
            else if (this.startConditions.Any(c => c.Items.Any(d => d.SelectedItem != null && d.SelectedItem.IsImmediately) && c.Items.Count > 1) && this.startConditions.Count > 1)
            {
                return Resources.ImmedieteConditionValidation;
            }
            // Wheel channels that are null or empty are skipped. Any name seen more than once
            // makes the count of entries larger than the count of distinct names. For example,
            // channels A, B, A give 3 entries and 2 names, so the check fails.
            List<string> addedStringChannels = new List<string>();
            int duplicateCount = 0;
            foreach (var item in this.WheelChannels)
            {
                if (item.Channel != null && !item.Channel.IsEmpty)
                {
                    duplicateCount++;
                    if (!addedStringChannels.Contains(item.Channel.ChannelName))
                    {
                        addedStringChannels.Add(item.Channel.ChannelName);
                    }
                }
            }
            if (addedStringChannels.Count != duplicateCount)
            {
                return Resources.DuplicateWheelSpeedChannel;
            }
            // An empty string means the configuration is accepted.
            return string.Empty;
        }

        /// <summary>
        /// The OnConfigurationChanged
        /// </summary>
        protected override void OnConfigurationChanged()
        {
            base.OnConfigurationChanged();
            // Wheel rows without a channel are removed after the configuration is applied. The
            // search starts again after each removal because the collection cannot be changed
            // while it is being enumerated.
            var item = this.WheelChannels.FirstOrDefault(c => c.Channel is null || c.Channel.IsEmpty);
            while (item != null)
            {
                this.WheelChannels.Remove(item);
                item = this.WheelChannels.FirstOrDefault(c => c.Channel is null || c.Channel.IsEmpty);
            }
        }

        #endregion
    }
}
