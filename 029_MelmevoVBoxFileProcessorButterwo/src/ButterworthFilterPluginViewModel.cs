/*
 * Configures and runs a Butterworth filter over one selected channel of a sample stream. The
 * results go either back into that channel or into a named CAN channel. UpdateOutgoingData takes
 * the upstream channel list and log rate, rebuilds the selectable channel lists, derives the
 * sample rate and cutoff limit, and registers the output channel in the outgoing details. Bound
 * properties raise change notifications. Validate returns the first failing rule for the named
 * property, or for all properties when the name is empty. DoWork filters lazily: either in one
 * pass at the full order, or, when bidirectional, forward over buffered samples and then back
 * again, each pass at half the order.
 */
using System.Runtime.Serialization;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.ButterworthFilterPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Core;
    using Core.Filters;
    using DataSource;
    using FileRoutines;
    using FileRoutines.MelmevoDataFile.File;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
    using PluginInterfaces;
    using Properties;
    using Resources = Properties.Resources;

    /// <summary>
    /// View model class for calculation plugin 
    /// </summary>
    [VBoxFileProcessorPluginAttribute(ProductIdentifier = "AAF", ProductName = "Butterworth Filter", RequiresRegistration = false)]
    [DataContract]
    [CLSCompliant(false)]
    public class ButterworthFilterPluginViewModel : VBoxFileProcessorPluginBase, IButterworthPlugin
    {
        #region Private Field members               
        /// <summary>
        /// Persisted filter order, starting at 1. Validate accepts 1 to 20 and, in bidirectional
        /// mode, only even values, because DoWork then runs two passes at half this order each.
        /// </summary>
        [DataMember]
        private int filterOrder = 1;
        
        /// <summary>
        /// Indicates if the filter runs forwards and then backwards over the signal
        /// </summary>
        [DataMember]
        private bool bidirectional;

        /// <summary>
        /// The available standard channels
        /// </summary>
        private ChannelSelections availableStandardChannels;

        /// <summary>
        /// The all available specified record channels
        /// </summary>
        private ChannelSelections availableAdditionalChannels;

        /// <summary>
        /// The all available specified record channels
        /// </summary>
        private ReadOnlyCollection<CanChannel> availableAdditionalChannelsUnion;

        /// <summary>
        /// The operand channel
        /// </summary>
        [DataMember]
        private ChannelSelection filterChannel = ChannelSelection.None;

        /// <summary> 
        /// Indicates whether the original field need to be overwritten 
        /// </summary> 
        [DataMember]
        private bool overwrite;
        
        /// <summary>
        /// Output channel name
        /// </summary>
        [DataMember]
        private string outputChannel;

        /// <summary>
        /// Cutoff frequency for Butterworth filter
        /// </summary>
        [DataMember]
        private double cutoffFrequency = 1;

        /// <summary>
        /// Sample rate for Butterworth filter
        /// </summary>
        private double sampleRate;
        /// <summary>
        /// Upper cutoff limit used by Validate. It starts at 100; once a non-zero sample rate
        /// arrives it holds half that rate minus 0.01, e.g. 49.99 for 100 Hz.
        /// </summary>
        private double maxCuttOffRate = 100;
        /// <summary>
        /// Set by the CutoffFrequency setter so that the next Validate call returns no error;
        /// Validate clears it again.
        /// </summary>
        private bool dynamicValidationMessageExists;
        /// <summary>
        /// Message returned when the cutoff exceeds MaxCutOffrate. It stays null until
        /// MaxCutOffrate is first assigned, and a null value forces that setter to run its update.
        /// </summary>
        private string cutoffMaximumValidationMessage;
        /// <summary>
        /// True when the incoming Details carries a file; only then does Validate report a
        /// non-positive sample rate.
        /// </summary>
        private bool fileLoaded;
        /// <summary>
        /// True when the incoming log rate is positive; only then does Validate report a
        /// FilterChannel flagged IsComingFromPersistence.
        /// </summary>
        private bool incomingdataExists;

        /// <summary>
        /// Backing field for FilterOrderValidationFailed, written by Validate whenever it checks
        /// the even-order rule.
        /// </summary>
        private bool filterOrderValidationFailed;
        #endregion              

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the ButterworthFilterPluginViewModel class.
        /// </summary>
        public ButterworthFilterPluginViewModel()
        {
        }
        #endregion        

        #region Public Property members
      
        /// <summary>
        /// Gets a value indicating whether this plugin requires the main software to be registered.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance requires registration; otherwise, <c>false</c>.
        /// </value>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <value>
        /// The configurable channels.
        /// </value>
        public ChannelSelections AvailableStandardChannels
        {
            get
            {
                return this.availableStandardChannels;
            }
        }
        /// <summary>
        /// Gets the category of plugin.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public override Category Category
        {
            get
            {
                return Category.Filter;
            }
        }

        /// <summary>
        /// Gets the configurable channels.
        /// </summary>
        /// <value>
        /// The configurable channels.
        /// </value>
        public ChannelSelections AvailableAdditionalChannels
        {
            get
            {
                return this.availableAdditionalChannels;
            }
        }

        /// <summary>
        /// Gets or sets the filter channel.
        /// </summary>
        /// <value>
        /// The filter channel.
        /// </value>
        public ChannelSelection FilterChannel
        {
            get { return this.filterChannel; }
            set
            {
                // A null on either side skips Equals and always counts as a change. Each change
                // replaces OutputChannel with the default derived from the new selection,
                // discarding any name entered earlier.
                if (this.filterChannel == null || value == null || !this.filterChannel.Equals(value))
                {
                    this.filterChannel = value;
                    this.OnPropertyChanged("FilterChannel");
                    this.OnPropertyChanged("HasFilterChannel");
                    this.SetDefaultOutputChannel();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has filter channel.
        /// </summary>
        public bool HasFilterChannel
        {
            get
            {
                // None is detected by name, so any selection whose Name equals
                // ChannelSelection.None.Name counts as no channel.
                return (this.filterChannel != null) && (this.filterChannel.Name != ChannelSelection.None.Name);
            }
        }

        public override bool MultipleInputFilesNeedToHaveSameLogRate
        {
            get
            {
                // Returns true; DoWork builds its filters from a single sampleRate.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to overwrite the selected Can channel or not.
        /// </summary>
        public bool Overwrite
        {
            get
            {
                return this.overwrite;
            }

            set
            {
                if (this.overwrite != value)
                {
                    this.overwrite = value;
                    this.OnPropertyChanged("Overwrite");
                    // OutputChannel is announced here and then reset by SetDefaultOutputChannel:
                    // to the source channel's own name when overwriting, to a generated name
                    // otherwise.
                    this.OnPropertyChanged("OutputChannel");
                    this.SetDefaultOutputChannel();
                    // OutgoingDataChanged follows every toggle; UpdateOutgoingData adds an output
                    // CAN channel only while overwrite is false.
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating whether the filter runs forwards and then backwards over the signal.
        /// </summary>
        public bool Bidirectional
        {
            get
            {
                return this.bidirectional;
            }

            set
            {
                if (this.bidirectional != value)
                {
                    this.bidirectional = value;
                    this.OnPropertyChanged("Bidirectional");
                    // FilterOrder is raised too, because its validity depends on this flag:
                    // bidirectional mode accepts only even orders.
                    this.OnPropertyChanged("FilterOrder");
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the output channel.
        /// </summary>
        /// <value>
        /// The output channel.
        /// </value>
        public string OutputChannel
        {
            get
            {
                return this.outputChannel;
            }

            set
            {
                if (this.outputChannel != value)
                {
                    this.outputChannel = value;
                    this.OnPropertyChanged("OutputChannel");
                    // The name is not checked here; Validate reports an empty name or one that
                    // clashes with an existing CAN channel.
                    this.OutgoingDataChanged();                   
                }
            }
        }

        /// <summary>
        /// Gets or sets the validation message when the cut-off frequency reaches its maximum allowed value.
        /// </summary>
        public string CutoffMaximumValidationMessage
        {
            get { return this.cutoffMaximumValidationMessage; }
            set 
            {
                if (this.cutoffMaximumValidationMessage != value)
                {
                    this.cutoffMaximumValidationMessage = value;
                    this.OnPropertyChanged("CutoffMaximumValidationMessage");
                }
            }
        }        
        #endregion

        #region Butterworth Properties
        /// <summary>
        /// Gets or sets the filter order.
        /// </summary>
        /// <value>
        /// The filter order.
        /// </value>
        public int FilterOrder
        {
            get
            {
                return this.filterOrder;
            }

            set
            {
                // No equality check and no OutgoingDataChanged: every assignment notifies, and
                // DoWork reads the value when it builds its filters.
                this.filterOrder = value;
                this.OnPropertyChanged("FilterOrder");
            }
        }

        /// <summary>
        /// Gets or sets the sample rate.
        /// </summary>
        /// <value>
        /// The sample rate.
        /// </value>
        public double SampleRate
        {
            get
            {
                return this.sampleRate;
            }

            set
            {
                this.sampleRate = value;
                this.OnPropertyChanged("SampleRate");

                // Zero leaves MaxCutOffrate at its previous value (100 before any rate arrives).
                // Otherwise the limit becomes the Nyquist frequency, half the sample rate, e.g.
                // 200 Hz gives 100.
                if (this.sampleRate != 0)
                {
                    this.MaxCutOffrate = this.sampleRate / 2;
                }
            }
        }

        public double MaxCutOffrate
        {
            get
            {
                return this.maxCuttOffRate;
            }
            set
            {
                // Runs when the new value differs from the stored limit by at least 0.01, or on
                // the first assignment while the message is still null. The stored limit is
                // already reduced by 0.01, so the comparison is against that reduced number.
                if (Math.Abs(this.maxCuttOffRate - value) >= 0.01 || this.cutoffMaximumValidationMessage == null)
                {
                    // Stores the value minus 0.01, so a cutoff exactly at half the sample rate
                    // fails Validate. For 100 Hz, the value 50 is stored as 49.99 and a cutoff of
                    // 50 is rejected.
                    this.maxCuttOffRate = value - 0.01;
                    this.OnPropertyChanged("MaxCutOffrate");
                    // The message shows the unreduced value with two decimals, e.g. "50.00".
                    // CutoffFrequency is then raised so the current cutoff is checked against the
                    // new limit.
                    this.CutoffMaximumValidationMessage = 
                        string.Format(CultureInfo.CurrentCulture, Resources.CutoffFrequencyRangeValidation, 
                            value.ToString("0.00", CultureInfo.CurrentCulture));
                    this.OnPropertyChanged("CutoffFrequency");                    
                }   
            }
        }

        /// <summary>
        /// Gets or sets the cutoff frequency.
        /// </summary>
        /// <value>
        /// The cutoff frequency.
        /// </value>
        public double CutoffFrequency
        {
            get
            {
                return this.cutoffFrequency;
            }

            set
            {              
                this.cutoffFrequency = value;
                // While this flag is set, the next Validate call returns an empty message
                // regardless of the property it is asked about.
                this.dynamicValidationMessageExists = true; 
                this.OnPropertyChanged("CutoffFrequency");
                // One-shot System.Threading.Timer: due after 10 ms, period Timeout.Infinite. It
                // runs RefreshCutofFrequencyAgain on a thread-pool thread, which raises
                // CutoffFrequency a second time.
                var dummy = new Timer(this.RefreshCutofFrequencyAgain, null, 10, Timeout.Infinite); 
            }
        }
        #endregion

        #region Public Methods

        public override string Title
        {
            get { return Resources.Title; }
        }

        public override string Description
        {
            get { return Resources.Description; }
        }

        /// <summary>
        /// This is main function. Apply the filter over here.
        /// </summary>
        /// <param name="details">The MelmevoFile details.</param>
        /// <param name="data">The data which user need to process.</param>
        /// <param name="additionalFilesUsed">Additional files used by other adjacent input pins</param>
        /// <returns>
        /// Need to return the data after it process.
        /// </returns>
        public override IEnumerable<Sample> DoWork(Melmevo.FileRoutines.MelmevoDataFile.File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // DoWork is an iterator, so nothing runs until the result is enumerated, and the
            // settings are read at that time. In unidirectional mode one full-order filter
            // processes samples in arrival order, and each sample is yielded as soon as it is
            // handled.
            if (!this.bidirectional)
            {
                // The filter is stateful: each GetNextValue call advances it, so each output
                // depends on every source value fed before it in this enumeration.
                ButterworthFilter filter = new ButterworthFilter(this.sampleRate, this.CutoffFrequency, this.FilterOrder);

                foreach (var sample in data)
                {
                    // With no channel selected, every sample passes through unchanged.
                    if (this.FilterChannel == null || this.FilterChannel.IsNone)
                    {
                        // Nothing selected
                        yield return sample;
                    }
                    else
                    {
                        MelmevoChannel standardChannel;

                        // Standard channels are matched by their VBoxChannel value, CAN channels
                        // by exact, case-sensitive name.
                        if (this.FilterChannel.IsStandard)
                        {
                            standardChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == this.FilterChannel.StandardChannel);
                        }
                        else
                        {
                            standardChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == this.FilterChannel.Name);
                        }

                        // A sample lacking the source channel is yielded unchanged and does not
                        // advance the filter.
                        if (standardChannel != null)
                        {
                            // outputChannel
                            MelmevoChannel outputChannel;

                            // When overwriting, the output is the same channel as the source, so
                            // the filtered value replaces the raw one in place.
                            if (this.overwrite)
                            {
                                if (this.FilterChannel.IsStandard)
                                {
                                    outputChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == this.FilterChannel.StandardChannel);
                                }
                                else
                                {
                                    outputChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == this.FilterChannel.Name);
                                }
                            }
                            else
                            {
                                // Otherwise the output is a CAN channel looked up by lowercased
                                // name. If the sample lacks it, one is created with value 0 and
                                // the source units and appended to the sample; an existing one
                                // takes the source units.
                                outputChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name.ToLower(CultureInfo.InvariantCulture) == this.OutputChannel.ToLower());

                                if (outputChannel == null)
                                {
                                    outputChannel = new MelmevoChannel(this.OutputChannel, 0, this.FilterChannel.Units);
                                    sample.CanChannels.Channels.Add(outputChannel);
                                }
                                else
                                {
                                    outputChannel.Units = this.FilterChannel.Units;
                                }
                            }

                            if (outputChannel != null)
                            {
                                // The source value is read before the assignment, which matters
                                // when overwriting because source and output are then the same
                                // object.
                                outputChannel.Value = filter.GetNextValue(standardChannel.Value);
                            }
                        }
                        yield return sample;
                    }
                }
            }
            else
            {
                // Bidirectional mode splits the order across two passes: order 4 gives a forward
                // and a reverse filter of order 2 each. Validate accepts only even orders in this
                // mode.
                ButterworthFilter filter = new ButterworthFilter(this.sampleRate, this.CutoffFrequency, this.FilterOrder / 2);
                // Processed samples are buffered here because the reverse pass needs the whole
                // forward output. Nothing is yielded until the input is exhausted, except samples
                // passed straight through when no channel is selected.
                List<Sample> lst = new List<Sample>();

                // The output target is resolved once, before the loop: a standard channel when
                // overwriting a standard source, otherwise a CAN channel name. A VBoxChannel of 0
                // means no standard target is set.
                VBoxChannel outputStandardChannel = 0;
                string outputChannelName=null;
                if (this.FilterChannel != null && !this.FilterChannel.IsNone)
                {
                    if (this.overwrite)
                    {
                        if (this.FilterChannel.IsStandard)
                        {
                            outputStandardChannel = this.FilterChannel.StandardChannel;
                        }
                        else
                        {
                            outputChannelName = this.FilterChannel.Name;
                        }
                    }
                    else
                    {
                        outputChannelName = this.OutputChannel;
                    }

                    
                }
                // Sliding window of the last two forward outputs, used for extrapolation before
                // the reverse pass.
                List<double> last2values=new List<double>(2);
                foreach (var sample in data)
                {
                    // With no channel selected, samples are yielded immediately and lst stays
                    // empty, so the reverse loops below do nothing.
                    if (this.FilterChannel == null || this.FilterChannel.IsNone)
                    {
                        // Nothing selected
                        yield return sample;
                    }
                    else
                    {
                        MelmevoChannel standardChannel;

                        if (this.FilterChannel.IsStandard)
                        {
                            standardChannel =
                                sample.StandardChannels.Channels.FirstOrDefault(c =>
                                    c.StandardChannel == this.FilterChannel.StandardChannel);
                        }
                        else
                        {
                            standardChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == this.FilterChannel.Name);
                        }

                        if (standardChannel != null)
                        {
                            // outputChannel
                            MelmevoChannel outputChannel;

                            // A standard target is the source channel found just above, so it is
                            // looked up again rather than created. A CAN target is matched
                            // ignoring case and is created with value 0 and the source units if
                            // absent.
                            if (outputStandardChannel != 0)
                            {
                                // Override
                                outputChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == outputStandardChannel);
                            }
                            else
                            {
                                outputChannel = sample.CanChannels.Channels.FirstOrDefault(c => string.Compare(c.Name, outputChannelName, true) == 0);

                                if (outputChannel == null)
                                {
                                    outputChannel = new MelmevoChannel(outputChannelName, 0, this.FilterChannel.Units);
                                    sample.CanChannels.Channels.Add(outputChannel);
                                }
                                else
                                {
                                    outputChannel.Units = this.FilterChannel.Units;
                                }
                            }

                            if (outputChannel != null)
                            {
                                outputChannel.Value = filter.GetNextValue(standardChannel.Value);
                                // Drops the older value once two are held: outputs 3, 4, 5 leave
                                // [4, 5].
                                if (last2values.Count == 2)
                                    last2values.RemoveAt(0);
                                last2values.Add(outputChannel.Value);
                            }
                        }

                        // Samples without the source channel are buffered too, so they keep their
                        // position in the final output.
                        lst.Add(sample);
                    }
                }

                //reverse Axis
                ButterworthFilter filter2 = new ButterworthFilter(this.sampleRate, this.CutoffFrequency, this.FilterOrder / 2);
                // The reverse filter is primed only when at least two forward outputs exist; with
                // fewer, it starts from its initial state.
                if (last2values.Count == 2)
                {
                    double diff = last2values[1] - last2values[0];
                    // Feeds ten points on the straight line through the last two outputs, farthest
                    // first, so the filter reaches the last real sample with state built from the
                    // continued trend. Example: last outputs 4 and 5 give diff 1, and the filter
                    // receives 15, 14, ..., 6, whose results are discarded.
                    for (int i = 10; i >= 1; i--)
                    {
                        filter2.GetNextValue(last2values[1]+diff*i); // initialize filter with values extrapolated beyond the end of the signal
                    }
                }

                // Walks the buffer from end to start, writing into the channel objects of the
                // buffered samples; the final loop yields those same samples in their original
                // order.
                for (int i = lst.Count - 1; i >= 0; i--)
                {
                    Sample sample = lst[i];

                    // Samples lacking the source channel were not filtered forwards, so they are skipped.
                    MelmevoChannel sourceChannel = this.FilterChannel.IsStandard
                        ? sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == this.FilterChannel.StandardChannel)
                        : sample.CanChannels.Channels.FirstOrDefault(c => c.Name == this.FilterChannel.Name);
                    if (sourceChannel == null)
                    {
                        continue;
                    }

                    // outputChannel
                    MelmevoChannel outputChannel;
                    // The target is resolved as in the forward pass, so it finds the channel the
                    // forward pass wrote. Its current value is the forward output, which becomes
                    // this pass's input.
                    if (outputStandardChannel != 0)
                    {
                        // Override
                        outputChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == outputStandardChannel);
                    }
                    else
                    {
                        outputChannel = sample.CanChannels.Channels.FirstOrDefault(c => string.Compare(c.Name, outputChannelName, true) == 0);

                        if (outputChannel == null)
                        {
                            outputChannel = new MelmevoChannel(outputChannelName, 0, this.FilterChannel.Units);
                            sample.CanChannels.Channels.Add(outputChannel);
                        }
                        else
                        {
                            outputChannel.Units = this.FilterChannel.Units;
                        }
                    }

                    if (outputChannel != null)
                    {
                        // Filters the output channel's own value, not the raw source, so the
                        // reverse pass runs over the forward result.
                        outputChannel.Value = filter2.GetNextValue(outputChannel.Value);
                    }

                }

                // Samples are yielded in their original order, after both passes have finished.
                foreach (var sample in lst)
                {
                    yield return sample;
                }
            }
        }

        public bool FilterOrderValidationFailed
        {
            get { return this.filterOrderValidationFailed; }
            set
            {
                // Notifies only on an actual change, so repeated Validate calls with the same
                // outcome raise nothing.
                if (this.filterOrderValidationFailed != value)
                {
                    this.filterOrderValidationFailed = value;
                    RaisePropertyChanged("FilterOrderValidationFailed");
                }
            }
        }

        /// <summary>
        /// Validate the current plugin view model.
        /// </summary>        
        /// <param name="propertyName">The property name.</param>
        /// <returns>
        /// Returns <c>error message</c> when invalid details otherwise return <see cref="string.Empty"/>.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // A pending flag from the CutoffFrequency setter suppresses one whole validation,
            // whatever property is asked about, and is then cleared.
            if (this.dynamicValidationMessageExists)
            {
                this.dynamicValidationMessageExists = false;
                return string.Empty;
            } 

            // An empty propertyName runs every group below; otherwise only the group for that
            // property runs. The first failing check returns its message, so later rules go
            // unreported until it passes.
            if (string.IsNullOrEmpty(propertyName) || propertyName == "OutputChannel")
            {
                // Only when a real channel is selected and not overwritten must the output name be
                // non-empty.
                if (!this.overwrite && string.IsNullOrEmpty(this.OutputChannel) && this.FilterChannel != null && this.FilterChannel.Name != ChannelSelection.None.Name)
                {
                    return string.Format(CultureInfo.CurrentCulture, Melmevo.VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, Resources.OutputChannel);
                }

                if (!this.overwrite && !string.IsNullOrEmpty(this.OutputChannel) && this.FilterChannel != null && this.FilterChannel.Name != ChannelSelection.None.Name)
                {
                    // The name clashes when any upstream CAN channel has it, ignoring case. In the
                    // fallback case the union is a ToList copy taken before UpdateOutgoingData
                    // appends this plugin's output name.
                    if (availableAdditionalChannelsUnion != null && 
                        availableAdditionalChannelsUnion.Any(c => c.Name.ToLower() == this.OutputChannel.ToLower()))
                    {
                        return Melmevo.VBoxFileProcessor.Properties.Resources.ChannelAlreadyExistsMessage;
                    }
                }
            }


            if (String.IsNullOrEmpty(propertyName) || propertyName == "Bidirectional" || propertyName=="FilterOrder")
            {
                // Bidirectional mode needs an even order because DoWork gives each pass
                // FilterOrder / 2. As a side effect, this check sets FilterOrderValidationFailed
                // to true or false.
                if (this.Bidirectional && this.FilterOrder % 2 != 0)
                {
                    FilterOrderValidationFailed = true;
                    return Resources.BiDirectionalValidation;

                }
                else
                {
                    FilterOrderValidationFailed = false;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "CutoffFrequency")
            {
                // MaxCutOffrate is half the sample rate minus 0.01, so at 100 Hz a cutoff of 49.99
                // passes and 50 fails. Cutoffs below 0.01, including 0 and negatives, are rejected
                // next.
                if (this.CutoffFrequency > MaxCutOffrate)
                {
                    return this.CutoffMaximumValidationMessage;
                }

                if (this.CutoffFrequency < 0.01)
                {
                    return Resources.CutoffFrequencyLessThanZeroValidation;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "FilterChannel")
            {
                // Reported only once incoming data has a positive log rate and the selection
                // carries the IsComingFromPersistence flag.
                if (this.incomingdataExists && this.FilterChannel !=null && this.FilterChannel.IsComingFromPersistence)
                {
                    return Melmevo.VBoxFileProcessor.Properties.Resources.SelectedChannelNotAvailable;
                }
            }

            if (String.IsNullOrEmpty(propertyName) || propertyName == "FilterOrder")
            {
                // Orders outside 1 to 20 are rejected. This check runs after the bidirectional
                // one, so an odd order above 20 in bidirectional mode reports the even-order
                // message first.
                if (this.filterOrder < 1 || this.filterOrder > 20)
                {
                    return Resources.FilterOrderValidation;
                }
            }

            if (String.IsNullOrEmpty(propertyName) || propertyName == "SampleRate")
            {
                // A sample rate of 0 or less is an error only after a file has been loaded, so a
                // plugin with no file yet validates.
                if (this.sampleRate <= 0 && this.fileLoaded)
                {
                    return Resources.SampleRateValidation;
                }
            }

            return string.Empty;
        }        
        #endregion

        #region Protected Interface members
        
        /// <summary>
        /// This method will updated outgoing data to next plugin from the current plugin.
        /// </summary>
        /// <param name="incomingData">The incoming data details.</param>
        /// <param name="changedBySelf">if set to <c>true</c> when it changed by self.</param>
        /// <returns>
        /// Returns updated outgoing data.
        /// </returns>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            #region If incoming data changed initialize old values with default

            // Only upstream changes, not this plugin's own, refresh the channel-name union used
            // for the clash check. It comes from MultipleFileInfo when CustomObject is one,
            // otherwise from a copy of the incoming CAN channel list.
            if (!changedBySelf)
            {
                var additionalFiles = incomingData.CustomObject as MultipleFileInfo;
                this.availableAdditionalChannelsUnion =
                    additionalFiles != null
                        ? additionalFiles.AdditionalChannelsUnion
                        : new ReadOnlyCollection<CanChannel>(incomingData.AvailableCanChannels.ToList());
            }
            #endregion

            #region Set the available channels
            // incomingdataExists and fileLoaded gate the FilterChannel and SampleRate checks in
            // Validate.
            this.incomingdataExists= incomingData.LogRateHz > 0;
            this.fileLoaded = incomingData.TheFile!=null;
            // A negative log rate is clamped to 0, which leaves MaxCutOffrate unchanged. A
            // positive one sets the limit, e.g. 50 Hz gives 24.99.
            this.SampleRate = incomingData.LogRateHz >= 0 ? incomingData.LogRateHz : 0;
            ChannelSelections _availableStandardChannels = new ChannelSelections();
            ChannelSelections _availableAdditionalChannels = new ChannelSelections();

            // Tests every VBoxChannel value as a bit against the AvailableChannels mask; a member
            // with value 0 never passes, since x & 0 is 0.
            foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
            {
                if ((incomingData.AvailableChannels & channel) != 0)
                {
                    ChannelSelection selection = new ChannelSelection(channel);
                    _availableStandardChannels.Add(selection);
                }
            }

            // One selection per incoming CAN channel, with its name and units; this runs before
            // the plugin's own output channel is appended below.
            foreach (CanChannel canChannel in incomingData.AvailableCanChannels)
            {
                _availableAdditionalChannels.Add(new ChannelSelection(canChannel.Name, canChannel.Units));
            }

            this.availableStandardChannels = _availableStandardChannels;
            this.OnPropertyChanged("AvailableStandardChannels");

            this.availableAdditionalChannels = _availableAdditionalChannels;
            this.OnPropertyChanged("AvailableAdditionalChannels");
            // CutoffFrequency is raised so it is checked again against the limit derived from the
            // new sample rate.
            this.OnPropertyChanged("CutoffFrequency");

            #endregion

            // When not overwriting, the output name is registered in the returned Details' CAN
            // list. An existing channel with the same name, compared in invariant upper case, only
            // takes the source units.
            if (!this.overwrite && !string.IsNullOrEmpty(this.OutputChannel))
            {
                if (incomingData.AvailableCanChannels == null)
                {
                    incomingData.AvailableCanChannels = new List<CanChannel>();
                }

                CanChannel canChannel = incomingData.AvailableCanChannels.FirstOrDefault(c => c.Name.ToUpper(CultureInfo.InvariantCulture) == this.OutputChannel.ToUpper(CultureInfo.InvariantCulture));

                if (canChannel == null)
                {
                    incomingData.AvailableCanChannels.Add(new CanChannel(this.OutputChannel, this.FilterChannel.Units));
                }
                else
                {
                    canChannel.Units = this.FilterChannel.Units;
                }
            }

            // The incoming Details object itself is modified and returned, not a copy.
            return incomingData;
        }
        #endregion

        #region Private Interface members

        /// <summary>
        /// Timer callback from the CutoffFrequency setter; it only raises the property notification
        /// again.
        /// </summary>
        private void RefreshCutofFrequencyAgain(object o)
        {
            this.OnPropertyChanged("CutoffFrequency");
        }

        /// <summary>
        /// Set default output channel
        /// </summary>
        private void SetDefaultOutputChannel()
        {
            // The default name depends on both the selection and the overwrite mode, so both
            // setters call this. Assigning OutputChannel goes through its setter, which notifies
            // and calls OutgoingDataChanged when the name changes.
            if (this.FilterChannel != null && this.FilterChannel.Name != ChannelSelection.None.Name)
            {
                if (!this.overwrite)
                {
                    // Not overwriting: the name is built from the FilteredOutputDefaultChannelName
                    // resource with the source channel name inserted.
                    this.OutputChannel = string.Format(
                        CultureInfo.CurrentCulture, 
                        Resources.FilteredOutputDefaultChannelName,
                        this.filterChannel.Name);
                }
                else
                {
                    // Overwriting: the output name is the source's own name. DoWork writes into
                    // the source channel, and UpdateOutgoingData adds nothing in this mode.
                    this.OutputChannel = this.filterChannel.Name;
                }
            }
            else
            {
                // No channel selected: the name is emptied, which Validate accepts because its
                // output-name checks require a selected channel.
                this.OutputChannel = string.Empty;
            }
        }        
        #endregion
    }    
}
