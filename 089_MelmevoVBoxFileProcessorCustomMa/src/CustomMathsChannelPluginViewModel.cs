/*
 * Evaluates a user expression against every sample of a logged file and writes the result into an
 * output channel, optionally as a running sum (Accumulate) or a time integral (Integrate).
 * UpdateOutgoingData reads the incoming file details to build the standard and CAN channel lists
 * the view binds to, picks a default output name when none is set, and adds the output as a CAN
 * channel to the details it returns. DoWork is an iterator: for each sample it builds named inputs
 * from ElementsUsed, evaluates, and yields the sample with the output written in. The Expression,
 * Accumulate and Integrate setters call SetRequiredChannel, which asks for the Time channel when
 * time steps are needed. Changes to that required channel, OutputChannel or OutputUnits call
 * OutgoingDataChanged. DataMember fields are persisted, and OnDeserialized rebuilds the state that
 * is not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.CustomMathsChannelPlugin
{
    /// <summary>       
    /// The main entry point for the <see cref="CustomMathsChannelPlugin"/>
    /// </summary>
    [DataContract]
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAI", ProductName = "Custom Maths Channel", RequiresRegistration = false)]
    [CLSCompliant(false)]
    public class CustomMathsChannelPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Pattern for default output names; UpdateOutgoingData fills "{0}" with a counter that
        /// starts at 1, giving Maths1, Maths2 and so on.
        /// </summary>
        private const string OutputChannelName = "Maths{0}";
        /// <summary>
        /// Persisted. When true, DoWork outputs the running sum of evaluated values; it is checked
        /// before integrate, so it wins when both are set.
        /// </summary>
        [DataMember]
        private bool accumulate;
        /// <summary>
        /// CAN channels of the current file, rebuilt by UpdateOutgoingData and null when the log
        /// rate is zero.
        /// </summary>
        private ChannelSelections additionalChannels;
        private Collection<Unit> availableUnits;
        [DataMember]
        private string expression;
        private string expressionError;
        private bool forceCheckError;
        /// <summary>
        /// Persisted. When true, DoWork outputs the trapezoidal time integral of evaluated values,
        /// and SetRequiredChannel demands the Time channel.
        /// </summary>
        [DataMember]
        private bool integrate;
        /// <summary>
        /// Persisted. True for a newly constructed instance.
        /// </summary>
        [DataMember]
        private bool isNewChannel = true;
        /// <summary>
        /// Read by Validate, which reports a duplicate output name while this is true.
        /// </summary>
        private bool newChannelAlreadyExists;
        [DataMember]
        private ChannelSelection outputChannel;
        [DataMember]
        private string outputUnits;
        /// <summary>
        /// Backing value for RequiredStandardChannel, written only through the RequiredChannel
        /// property by SetRequiredChannel.
        /// </summary>
        private VBoxChannel requiredChannel;
        private ChannelSelections standardChannels;
        /// <summary>
        /// CAN channels that already exist in the incoming data, built by UpdateOutgoingData; in
        /// the multi-file case it is the union across files.
        /// </summary>
        private ChannelSelections additionalChannelsAlreadyExists;

        public CustomMathsChannelPluginViewModel()
        {
            // Fills the unit list and sets ForceCheckError; OnDeserialized repeats this.
            this.Initialise();
        }

        #region VBoxFileProcessorPluginBaseProperties

        /// <summary>
        /// Agrees with RequiresRegistration = false on the plugin attribute.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => false;

        #endregion

        #region Properties

        /// <summary>
        /// A new value re-runs SetRequiredChannel before the change is announced; an equal value
        /// returns early, so no notification fires.
        /// </summary>
        public bool Accumulate
        {
            get
            {
                return this.accumulate;
            }

            set
            {
                if (this.accumulate == value)
                {
                    return;
                }

                this.accumulate = value;
                this.SetRequiredChannel();
                this.OnPropertyChanged("Accumulate", false);
            }
        }

        /// <summary>
        /// The setter always notifies, even when the same collection is assigned again.
        /// </summary>
        public ChannelSelections AdditionalChannels
        {
            get
            {
                return this.additionalChannels;
            }

            internal set
            {
                this.additionalChannels = value;
                this.OnPropertyChanged("AdditionalChannels", false);
            }
        }

        public ChannelSelections AdditionalChannelsAlreadyExists
        {
            get
            {
                return this.additionalChannelsAlreadyExists;
            }

            internal set
            {
                this.additionalChannelsAlreadyExists = value;
                this.OnPropertyChanged("AdditionalChannelsAlreadyExists", false);
            }
        }

        public Collection<Unit> AvailableUnits => this.availableUnits;

        public override Category Category => Category.MathsChannel;

        public override string Description => Properties.Resources.Description;

        /// <summary>
        /// DoWork uses each element's ChannelName, InsertText, Type and Mode to decide which inputs
        /// to build and under which names.
        /// </summary>
        public ReadOnlyCollection<ExpressionElement> ElementsUsed { get; set; }

        /// <summary>
        /// A new value re-runs SetRequiredChannel, because roc_ or intgr_ inside the text makes the
        /// Time channel required.
        /// </summary>
        public string Expression
        {
            get
            {
                return this.expression;
            }

            set
            {
                if (this.expression == value)
                {
                    return;
                }

                this.expression = value;
                this.SetRequiredChannel();
                this.OnPropertyChanged("Expression", false);
            }
        }

        /// <summary>
        /// While this is non-empty, validating all properties returns the marker
        /// "NonDisplayedError" rather than a message.
        /// </summary>
        public string ExpressionError
        {
            get
            {
                return this.expressionError;
            }

            set
            {
                this.expressionError = value;
                this.OnPropertyChanged("ExpressionError", false);
            }
        }

        /// <summary>
        /// Initialise sets this to true; the setter notifies on every assignment, even with an
        /// unchanged value.
        /// </summary>
        public bool ForceCheckError
        {
            get
            {
                return this.forceCheckError;
            }

            set
            {
                this.forceCheckError = value;
                this.OnPropertyChanged("ForceCheckError", false);
            }
        }

        public bool Integrate
        {
            get
            {
                return this.integrate;
            }

            set
            {
                if (this.integrate == value)
                {
                    return;
                }

                this.integrate = value;
                this.SetRequiredChannel();
                this.OnPropertyChanged("Integrate", false);
            }
        }

        public bool IsNewChannel
        {
            get
            {
                return this.isNewChannel;
            }

            set
            {
                if (this.isNewChannel == value)
                {
                    return;
                }

                this.isNewChannel = value;
                this.OnPropertyChanged("IsNewChannel", false);
            }
        }

        public bool NewChannelAlreadyExists
        {
            get
            {
                return this.newChannelAlreadyExists;
            }

            set
            {
                if (this.newChannelAlreadyExists == value)
                {
                    return;
                }

                this.newChannelAlreadyExists = value;
                this.OnPropertyChanged("NewChannelAlreadyExists", false);
            }
        }

        /// <summary>
        /// Besides notifying, this calls OutgoingDataChanged, because the output name decides which
        /// CAN channel UpdateOutgoingData adds to the outgoing details.
        /// </summary>
        public ChannelSelection OutputChannel
        {
            get
            {
                return this.outputChannel;
            }

            set
            {
                if (this.outputChannel == value)
                {
                    return;
                }

                this.outputChannel = value;
                this.OnPropertyChanged("OutputChannel", false);
                this.OutgoingDataChanged();
            }
        }

        /// <summary>
        /// The units are stored with the CAN channel that UpdateOutgoingData adds and with the
        /// channel DoWork creates, so a change calls OutgoingDataChanged.
        /// </summary>
        public string OutputUnits
        {
            get
            {
                return this.outputUnits;
            }

            set
            {
                if (this.outputUnits == value)
                {
                    return;
                }

                this.outputUnits = value;
                this.OnPropertyChanged("OutputUnits", false);
                this.OutgoingDataChanged();
            }
        }

        /// <summary>
        /// Only fires OutgoingDataChanged on a real change; unlike the public properties, it raises
        /// no property-changed event.
        /// </summary>
        private VBoxChannel RequiredChannel
        {
            get
            {
                return this.requiredChannel;
            }

            set
            {
                if (this.requiredChannel == value)
                {
                    return;
                }

                this.requiredChannel = value;
                this.OutgoingDataChanged();
            }
        }

        public override VBoxChannel RequiredStandardChannel => this.requiredChannel;

        /// <summary>
        /// Rebuilt by UpdateOutgoingData from the AvailableChannels flags and set to null when the
        /// incoming log rate is zero.
        /// </summary>
        public ChannelSelections StandardChannels
        {
            get
            {
                return this.standardChannels;
            }

            internal set
            {
                this.standardChannels = value;
                this.OnPropertyChanged("StandardChannels", false);
            }
        }

        
        public override string Title => Properties.Resources.Title;

        #endregion

        #region Methods

        /// <summary>
        /// Evaluates the expression for every sample and writes the result to the output channel.
        /// </summary>
        /// <param name="data">The samples read from the file.</param>
        /// <param name="details">Additional details about the file.</param>
        /// <param name="additionalFilesUsed">list of additional files to do the analysis</param>
        /// <returns>The samples with the output channel set.</returns>
        public override IEnumerable<Sample> DoWork(MelmevoDataFile.File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Created once per enumeration. With no expression it stays null: no inputs are
            // gathered, nothing is written, and each sample passes through unchanged.
            var expressionEvaluator = string.IsNullOrEmpty(this.expression) ? null : new ExpressionEvaluator(this.Expression, true);
            // State carried across samples: the previous sample, the previous raw output for the
            // trapezoid, the running output total, and per-channel running totals for the accum_
            // and intgr_ inputs, keyed by enum value for standard channels and by name for CAN.
            Sample previousData = null;
            var previousValue = 0D;
            var accumulatedValue = 0D;
            var accumulatedValues = new Dictionary<VBoxChannel, double>();
            var accumulatedCan = new Dictionary<string, double>();
            var integratedValues = new Dictionary<VBoxChannel, double>();
            var integratedCan = new Dictionary<string, double>();

            // Gates the time-step calculation. When false, diffTime stays 0 for every sample, so
            // roc_ inputs come out 0 and intgr_ inputs gain nothing.
            var requiresStandard = this.Integrate || (this.ElementsUsed != null && this.ElementsUsed.Any(c => c.Mode == ElementMode.Subtraction || c.Mode == ElementMode.Addition));
            var requiresCan = this.ElementsUsed != null && this.ElementsUsed.Any(c => c.Type == ExpressionElementType.Can);
            // Every standard-channel input (std_, prev_, roc_, intgr_, accum_) is built only if at
            // least one element is a BuiltInFunction; otherwise none are added.
            var requiresStandardBuiltInFunctions = this.ElementsUsed != null && this.ElementsUsed.Any(c => c.Type == ExpressionElementType.BuiltInFunction);

            foreach (var sample in data)
            {
                var input = new Dictionary<string, object>();
                double diffTime = 0;
                // Without an expression no inputs are gathered; the sample still reaches the output
                // below unchanged.
                if (sample.StandardChannels != null && expressionEvaluator != null)
                {
                    if (requiresStandard)
                    {
                        var currentTime = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);
                        var previousTime = previousData?.StandardChannels?.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);
                        // Time step between this sample and the previous one, e.g. 10.1 - 10.0 =
                        // 0.1. It is 0 on the first sample and whenever either sample lacks a Time
                        // channel.
                        diffTime = currentTime == null || previousTime == null ? 0 : currentTime.Value - previousTime.Value;
                    }

                    // Each element is matched against both the standard and CAN channels of the
                    // sample. An input is added only when InsertText equals a generated name
                    // exactly. Dictionary.Add throws if a key is added twice in one sample, so
                    // each generated name may appear in at most one element.
                    foreach (var element in this.ElementsUsed)
                    {
                        if (requiresStandardBuiltInFunctions)
                        {
                            // Names are compared after escaping and without regard to case, so
                            // "a.b-c d" matches "A_B_C_D".
                            var stdChannel = sample.StandardChannels.Channels.FirstOrDefault(c => string.Equals(CustomMathsChannelPluginViewModel.EscapeChannelName(c.StandardChannel.ToString()), CustomMathsChannelPluginViewModel.EscapeChannelName(element.ChannelName), StringComparison.InvariantCultureIgnoreCase));

                            if (stdChannel != null)
                            {
                                // Base input name for a standard channel: "std_" plus the escaped
                                // enum name. The prev_, roc_, intgr_ and accum_ names below are
                                // all built on it.
                                var currentChannelName = "std_" + CustomMathsChannelPluginViewModel.EscapeChannelName(stdChannel.StandardChannel.ToString());
                                if (string.Equals(element.InsertText, $"{currentChannelName}"))
                                {
                                    input.Add(currentChannelName, stdChannel.Value);
                                }

                                // Previous Standard Channel
                                var previousChannelName = string.Concat("prev_", currentChannelName);
                                MelmevoChannel previousChannel = null;
                                double previousValueHolder = 0;
                                // Value of the same channel in the previous sample, or 0 on the
                                // first sample or when that sample lacks it.
                                if (element.InsertText == previousChannelName)
                                {
                                    previousChannel = previousData?.StandardChannels?.Channels.FirstOrDefault(c => c.StandardChannel == stdChannel.StandardChannel);
                                    previousValueHolder = previousChannel?.Value ?? 0;
                                    input.Add(previousChannelName, previousValueHolder);
                                }

                                // Rate of Change Standard Channel
                                var rocName = string.Concat("roc_", currentChannelName);
                                // Rate of change (current - previous) / diffTime, e.g. values 18
                                // then 20 with diffTime 0.1 give 20. With diffTime 0, as on the
                                // first sample, it is 0 rather than a division by zero.
                                if (string.Equals(element.InsertText, rocName))
                                {
                                    if (previousChannel == null)
                                    {
                                        previousChannel = previousData?.StandardChannels?.Channels.FirstOrDefault(c => c.StandardChannel == stdChannel.StandardChannel);
                                        previousValueHolder = previousChannel?.Value ?? 0;
                                    }

                                    var currentValue = diffTime == 0 ? 0 : (stdChannel.Value - previousValueHolder) / diffTime;
                                    input.Add(rocName, currentValue);
                                }
                     
                                //// Integrate
                                var intgrName = $"intgr_{currentChannelName}";
                                if (string.Equals(element.InsertText, intgrName))
                                {
                                    if (previousChannel == null)
                                    {
                                        previousChannel = previousData?.StandardChannels?.Channels.FirstOrDefault(c => c.StandardChannel == stdChannel.StandardChannel);
                                        previousValueHolder = previousChannel?.Value ?? 0;
                                    }
                                    // Trapezoid area for this step, e.g. previous 10 and current
                                    // 12 with diffTime 0.1 give 1.1. It is added to the channel's
                                    // running total, and that total becomes the input.
                                    var integratedValue = ((stdChannel.Value + previousValueHolder) * diffTime) / 2;
                                    if (integratedValues.ContainsKey(stdChannel.StandardChannel))
                                    {
                                        integratedValues[stdChannel.StandardChannel] += integratedValue;
                                    }
                                    else
                                    {
                                        integratedValues.Add(stdChannel.StandardChannel, integratedValue);
                                    }

                                    input.Add(intgrName, integratedValues[stdChannel.StandardChannel]);
                                }
                                

                                //// Accumulate
                                var accumulateName = $"accum_{currentChannelName}";
                                // Running sum of the raw channel values across samples, e.g. 3, 4,
                                // 5 give inputs 3, 7, 12.
                                if (string.Equals(element.InsertText, accumulateName))
                                {
                                    if (accumulatedValues.ContainsKey(stdChannel.StandardChannel))
                                    {
                                        accumulatedValues[stdChannel.StandardChannel] += stdChannel.Value;
                                    }
                                    else
                                    {
                                        accumulatedValues.Add(stdChannel.StandardChannel, stdChannel.Value);
                                    }

                                    input.Add(accumulateName, accumulatedValues[stdChannel.StandardChannel]);
                                }
                            }
                        }

                        // CAN Channels
                        if (requiresCan)
                        {
                            // CAN matching also escapes both names, but unlike the standard lookup
                            // it is case-sensitive.
                            var canChannel = sample.CanChannels.Channels.FirstOrDefault(c =>
                                string.Equals(CustomMathsChannelPluginViewModel.EscapeChannelName(c.Name), CustomMathsChannelPluginViewModel.EscapeChannelName(element.ChannelName)));
                            if (canChannel != null)
                            {
                                // CAN inputs use the "add_" prefix, so the derived names are
                                // prev_add_x, roc_add_x, intgr_add_x and accum_add_x.
                                var cName = $"add_{CustomMathsChannelPluginViewModel.EscapeChannelName(canChannel.Name)}";
                                if (element.InsertText == cName)
                                {
                                    input.Add(cName, canChannel.Value);
                                }

                                // Previous CAN Channel
                                var previousChannelName = string.Concat("prev_", cName);
                                MelmevoChannel previousChannel = null;
                                double previousValueHolder = 0;
                                if (element.InsertText == previousChannelName)
                                {
                                    // Looked up by the raw, unescaped CAN name in the previous
                                    // sample; 0 when there is none.
                                    previousChannel = previousData?.CanChannels.Channels.FirstOrDefault(c => c.Name == canChannel.Name);
                                    previousValueHolder = previousChannel?.Value ?? 0;
                                    input.Add(previousChannelName, previousValueHolder);
                                }

                                // Rate of Change CAN Channel
                                var rocName = $"roc_{cName}";
                                if (element.InsertText == rocName)
                                {
                                    if (previousChannel == null)
                                    {
                                        previousChannel = previousData?.CanChannels.Channels.FirstOrDefault(c => c.Name == canChannel.Name);
                                        previousValueHolder = previousChannel?.Value ?? 0;
                                    }

                                    // Same rate-of-change rule as for standard channels: 0 when
                                    // diffTime is 0.
                                    var currentValue = diffTime == 0 ? 0 : (canChannel.Value - previousValueHolder) / diffTime;
                                    input.Add(rocName, currentValue);
                                }

                                //// Integrate
                                var intgrName = $"intgr_{cName}";
                                if (element.InsertText == intgrName)
                                {
                                    if (previousChannel == null)
                                    {
                                        previousChannel = previousData?.CanChannels.Channels.FirstOrDefault(c => c.Name == canChannel.Name);
                                        previousValueHolder = previousChannel?.Value ?? 0;
                                    }
                                    // Same trapezoid step as for standard channels, with the
                                    // running total kept per CAN name.
                                    var integratedValue = ((canChannel.Value + previousValueHolder) * diffTime) / 2;
                                    if (integratedCan.ContainsKey(canChannel.Name))
                                    {
                                        integratedCan[canChannel.Name] += integratedValue;
                                    }
                                    else
                                    {
                                        integratedCan.Add(canChannel.Name, integratedValue);
                                    }

                                    input.Add(intgrName, integratedCan[canChannel.Name]);
                                }


                                //// Accumulate
                                var accumulateName = $"accum_{cName}";
                                if (element.InsertText == accumulateName)
                                {
                                    // Running sum of the raw CAN values, kept per channel name
                                    // across the whole enumeration.
                                    if (accumulatedCan.ContainsKey(canChannel.Name))
                                    {
                                        accumulatedCan[canChannel.Name] += canChannel.Value;
                                    }
                                    else
                                    {
                                        accumulatedCan.Add(canChannel.Name, canChannel.Value);
                                    }

                                    input.Add(accumulateName, accumulatedCan[canChannel.Name]);
                                }
                            }
                        }
                    }
                }

                // Standard outputs are found by enum value and CAN outputs by name without regard
                // to case. When neither matches in this sample, a CAN channel is appended further
                // down.
                var outputChannel = this.OutputChannel.IsStandard
                    ? sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == this.OutputChannel.StandardChannel)
                    : sample.CanChannels.Channels.FirstOrDefault(c => string.Equals(c.Name, this.OutputChannel.Name, StringComparison.InvariantCultureIgnoreCase));
                // The evaluator's result is converted to double; without an evaluator the value is
                // 0 and is never written.
                var outputValue = expressionEvaluator == null ? 0 : Convert.ToDouble(expressionEvaluator.Evaluate(input));
                
                // We evaluated previously
                if (expressionEvaluator != null)
                {
                    // Accumulate takes precedence. With Integrate alone, e.g. outputs 2 then 4
                    // with diffTime 0.5, the total gains (4 + 2) * 0.5 / 2 = 1.5. On the first
                    // sample diffTime is 0, so nothing is added.
                    if (this.Accumulate)
                    {
                        // Remember sum of values
                        accumulatedValue += outputValue;
                    }
                    else if (this.Integrate)
                    {
                        // Remember sum of time steps times value
                        accumulatedValue += (outputValue + previousValue) * diffTime / 2;
                    }

                    // Stores the raw evaluated value before it may be replaced by the total, so
                    // the next trapezoid step uses raw outputs, not totals.
                    previousValue = outputValue;

                    if (this.Accumulate || this.Integrate)
                    {
                        outputValue = accumulatedValue;
                    }

                    // With no existing output channel in this sample, a new CAN channel with the
                    // output name and OutputUnits is appended to it.
                    if (outputChannel == null)
                    {
                        sample.CanChannels.Channels.Add(new MelmevoChannel(this.OutputChannel.Name, outputValue, this.OutputUnits));
                    }
                    else
                    {
                        outputChannel.Value = outputValue;
                    }
                }

                // previousData is kept even for samples without standard channels. The next sample
                // then finds no previous standard values in it, as on the first sample.
                previousData = sample;
                // Each sample is yielded after it is changed. Because this is an iterator,
                // enumerating again starts with fresh totals and no previous sample.
                yield return sample;
            }
        }

        /// <summary>
        /// Validates the given property name.
        /// </summary>
        /// <param name="propertyName">Name of the property to validate. An empty string will validate all</param>
        /// <returns>Any validation issues with the given channel</returns>
        public override string Validate(string propertyName)
        {
            // An empty name means the whole object is validated, and a pending expression error is
            // reported first, as the marker string.
            if (string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(this.ExpressionError))
            {
                return "NonDisplayedError";
            }

            // The output channel is mandatory: a null or "none" selection gets the formatted
            // mandatory-field message. Otherwise a clashing new name gets
            // OutputChannelAlreadyExists, and an empty string means valid.
            if (string.IsNullOrEmpty(propertyName) || string.Equals(propertyName, "OutputChannel"))
            {
                if (this.outputChannel == null || this.outputChannel.IsNone)
                {
                    return string.Format(CultureInfo.CurrentCulture, Melmevo.VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, CustomMathsChannelPlugin.Properties.Resources.OutputChannel);
                }

                if (this.NewChannelAlreadyExists)
                {
                    return Properties.Resources.OutputChannelAlreadyExists;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A callback method invoked when the serialization process is complete.
        /// </summary>
        /// <param name="context"><see cref="StreamingContext"/></param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // availableUnits and requiredChannel are not DataMembers, so they are rebuilt here.
            // SetRequiredChannel recomputes the latter from the restored expression and integrate
            // flag.
            this.Initialise();
            this.SetRequiredChannel();
        }

        /// <summary>
        /// Sets the outgoing data.
        /// </summary>
        /// <param name="incomingData">The incoming data.</param>
        /// <param name="changedBySelf">indicates whether it changed by itself or become a main software need to update this</param>
        /// <returns>
        /// The outgoing data.
        /// </returns>
        protected override MelmevoDataFile.File.Details UpdateOutgoingData(MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // With several files, CustomObject carries a MultipleFileInfo whose
            // AdditionalChannelsUnion lists CAN channels across all files; otherwise this file's
            // own CAN channels are used.
            var multi = incomingData.CustomObject as MultipleFileInfo;
            // Lambda invoked at once. The output name is dropped from the union only when it is
            // found there (case-sensitive) but is absent from this file's CAN channels
            // (case-insensitive); in every other case the full union is returned.
            var availableAdditionalChannels = multi != null
                ? new Func<ReadOnlyCollection<CanChannel>>(() =>
                {
                    if (this.outputChannel == null)
                    {
                        return multi.AdditionalChannelsUnion;
                    }

                    var fCurrChannelExist = multi.AdditionalChannelsUnion.FirstOrDefault(c => c.Name == this.OutputChannel.Name);

                    if (fCurrChannelExist == null || incomingData.AvailableCanChannels.Any(c => string.Equals(c.Name, this.OutputChannel.Name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return multi.AdditionalChannelsUnion;
                    }
                    else
                    {
                        return new ReadOnlyCollection<CanChannel>(multi.AdditionalChannelsUnion.Where(c=>c != fCurrChannelExist).ToList());
                    }
                    
                })()
                : new ReadOnlyCollection<CanChannel>(incomingData.AvailableCanChannels);

            // Existing channels are offered as name and units pairs; this list is rebuilt on every
            // call.
            this.AdditionalChannelsAlreadyExists = new ChannelSelections(availableAdditionalChannels.Select(c => new ChannelSelection(c.Name, c.Units)));


            // Picks the first free default name, compared without regard to case. Existing
            // "maths1" and "MATHS2" lead to Maths3. Assigning OutputChannel also calls
            // OutgoingDataChanged.
            if (this.OutputChannel == null)
            {
                var count = 1;
                var newChannelName = string.Format(CultureInfo.InvariantCulture, OutputChannelName, count);
                while (availableAdditionalChannels.Any(c => c.Name.ToLower() == newChannelName.ToLower()))
                {
                    count++;
                    newChannelName = string.Format(CultureInfo.InvariantCulture, OutputChannelName, count);
                }

                this.OutputChannel = new ChannelSelection(newChannelName, string.Empty, true);
            }

            // A zero log rate clears both channel lists. Otherwise every available channel is
            // offered, pre-selected.
            if (incomingData.LogRateHz != 0)
            {
                var standardChannels = new ChannelSelections();
                var canChannels = new ChannelSelections();

                foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
                {
                    // AvailableChannels is a flag mask; only enum values whose bits are set are
                    // offered, and a zero-valued member never passes this test.
                    if ((incomingData.AvailableChannels & channel) != 0)
                    {
                        var selection = new ChannelSelection(channel) { Selected = true };
                        standardChannels.Add(selection);
                    }
                }

                foreach (var item in incomingData.AvailableCanChannels)
                {
                    var selection = new ChannelSelection(item.Name, item.Units) { Selected = true };
                    canChannels.Add(selection);
                }

                this.StandardChannels = standardChannels;
                this.AdditionalChannels = canChannels;
            }
            else
            {
                this.StandardChannels = null;
                this.AdditionalChannels = null;
            }

            // For a CAN output, the returned details must list the output channel. It is added
            // with OutputUnits unless a channel of the same name (upper-case invariant) exists,
            // and the list is created first if it is null.
            if (this.OutputChannel != null && !this.OutputChannel.IsStandard)
            {
                if (incomingData.AvailableCanChannels == null)
                {
                    incomingData.AvailableCanChannels = new List<CanChannel>();
                }

                if (incomingData.AvailableCanChannels.All(c => c.Name.ToUpper(CultureInfo.InvariantCulture) != this.OutputChannel.Name.ToUpper(CultureInfo.InvariantCulture)))
                {
                    var newChannel = new CanChannel(this.OutputChannel.Name, this.OutputUnits);
                    incomingData.AvailableCanChannels.Add(newChannel);
                }
            }

           
            return incomingData;
        }

        private void Initialise()
        {
            // Display name and stored abbreviation pairs offered for OutputUnits; the first, empty
            // entry allows an output with no units.
            this.availableUnits = new Collection<Unit>
                                      {
                                          new Unit(string.Empty, string.Empty),
                                          new Unit(DistanceUnit.Meters.LocalisedString(), "m"),
                                          new Unit(DistanceUnit.Kilometers.LocalisedString(), "km"),
                                          new Unit(DistanceUnit.Feet.LocalisedString(), "feet"),
                                          new Unit(DistanceUnit.Miles.LocalisedString(), "mi"),
                                          new Unit(DistanceUnit.NauticalMiles.LocalisedString(), "nmi"),
                                          new Unit(SpeedUnit.MetersPerSecond.LocalisedString(), "m/s"),
                                          new Unit(SpeedUnit.MilesPerHour.LocalisedString(), "mph"),
                                          new Unit(SpeedUnit.KilometersPerHour.LocalisedString(), "km/h"),
                                          new Unit(SpeedUnit.Knots.LocalisedString(), "knots"),
                                          new Unit(SpeedUnit.FeetPerSecond.LocalisedString(), "f/s"),
                                          new Unit(TimeUnit.Seconds.LocalisedString(), "s"),
                                          new Unit(AccelerationUnit.g.LocalisedString(), "g"),
                                          new Unit(AccelerationUnit.FeetPerSecondSquared.LocalisedString(), "feetpersecondsquared"),
                                          new Unit(AccelerationUnit.MeterPerSecondSquared.LocalisedString(), "meterpersecondsquared"),
                                          new Unit(AngleUnit.Degree.LocalisedString(), "degree"),
                                          new Unit(AngleUnit.Radian.LocalisedString(), "radian"),
                                      };

            this.OnPropertyChanged("AvailableUnits", false);
            // Set on construction and after deserialization.
            this.ForceCheckError = true;
        }

        private void SetRequiredChannel()
        {
            // Integrating the output needs time steps, so Time is required whatever the expression
            // contains.
            if (this.Integrate)
            {
                this.RequiredChannel = VBoxChannel.Time;
            }
            else
            {
                // Requires time to perform any of these actions.
                if (!string.IsNullOrEmpty(this.expression))
                {
                    // A plain substring test: any occurrence of roc_ or intgr_ in the text counts.
                    // accum_ and prev_ need no time, so they leave the requirement at None.
                    if (this.expression.Contains("roc_") || this.expression.Contains("intgr_"))
                    {
                        this.RequiredChannel = VBoxChannel.Time;
                        return;
                    }
                }

                this.RequiredChannel = VBoxChannel.None;
            }
        }

        /// <summary>
        /// Maps space, dot and dash to underscore, e.g. "Lap-time 1.2" becomes "Lap_time_1_2", so
        /// channel names can match expression identifiers. A null argument throws
        /// NullReferenceException.
        /// </summary>
        internal static string EscapeChannelName(string channelNameToEscape)
        {
            return channelNameToEscape.Replace(' ', '_')
                .Replace('.', '_')
                .Replace('-', '_');
        }

        #endregion
    }
}
