/*
 * Holds one user-defined maths channel: its name, unit, expression and integrate/accumulate flags
 * are stored through DataContract, next to caches that are rebuilt at run time.
 * SetDependantChannelsForCurrentSession resolves each expression element against a session. It can
 * find a session channel, another plugin's computed channel or a computed channel of the same
 * plugin, and it sets the flag that makes Evaluate return 0 when any element cannot be found. For
 * each record, Evaluate splits the elements by group. Elements in the channel's own group are read
 * straight from the record. Elements in other groups are fetched with one time lookup for VBB
 * sessions. Evaluate then maps each element's token to a current, previous, rate, integrated or
 * accumulated value, runs the expression, and can accumulate or integrate the result.
 * GetDependantMathsChannels follows references from one maths channel to another, recursively.
 */
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.TypeConverters;
using Melmevo.WPF.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Class to describe a user defined maths channel
    /// </summary>
    [DataContract]
    public class MathsChannel : INotifyPropertyChanged, IExpressionBuilderChannelItem, IChannelOrganiserItem
    {
        #region Initialisation

        /// <summary>
        /// Default constructor
        /// </summary>
        public MathsChannel()
        {
            // Makes sure calculatedForSessions is never null on instances built with new.
            Initialise();
        }

        /// <summary>
        /// Gets called after _DataContract_ deserialisation.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            // DataContract deserialisation does not run constructors, so the list has to be
            // created here. Without it, RequireChannelRequery's setter would call Clear on null.
            Initialise();
        }

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        private void Initialise()
        {
            // calculatedForSessions is not a DataMember, so every instance starts with an empty
            // list, including a freshly loaded one.
            calculatedForSessions = new List<string>();
        }
        #endregion

        #region Properties

        #region Settings

        /// <summary>
        /// Occurrs when a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name
        /// </summary>
        [DataMember]
        private string name;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    // CaptionWithoutUnits returns name, so views bound to it are told it changed
                    // as well.
                    PropertyChanged.Raise(this, "Name");
                    PropertyChanged.Raise(this, "CaptionWithoutUnits");
                }
            }
        }

        /// <summary>
        /// Unit
        /// </summary>
        [DataMember]
        private string unit;

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit
        {
            get
            {
                // The stored unit gets a "_Maths" suffix: "km/h" comes back as "km/h_Maths". A
                // null or empty unit is returned as it is. UnitWithoutSuffix, Units and Clone use
                // the raw field, so the suffix is never stored or added twice.
                if (!string.IsNullOrEmpty(unit))
                {
                    return unit + "_Maths";
                }
                return unit;
            }
            set
            {
                if (unit != value)
                {
                    unit = value;
                    PropertyChanged.Raise(this, "Unit");
                    // UnitWithoutSuffix reads the same field, so it changes whenever Unit does.
                    PropertyChanged.Raise(this, "UnitWithoutSuffix");
                }
            }
        }

        /// <summary>
        /// Gets the unit without suffix.
        /// </summary>
        /// <value>
        /// The unit without suffix.
        /// </value>
        public string UnitWithoutSuffix
        {
            get
            {
                return unit;
            }
        }

        /// <summary>
        /// Maps the GPS group identifier to 0 and passes any other group through unchanged.
        /// Elements whose ChannelGroupId is 0 therefore count as same-group when this channel sits
        /// in the GPS group. The split into SameGroupElements and DifferentGroupElements uses this
        /// value.
        /// </summary>
        private int GaugeGroupId
        {
            get
            {
                if (groupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier)
                {
                    return 0;
                }
                return groupId;
            }
        }

        /// <summary>
        /// Group ID
        /// </summary>
        private int groupId;

        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
        internal int GroupId
        {
            get
            {
                return groupId;
            }
            set
            {
                if (groupId != value)
                {
                    groupId = value;
                    // The cached element splits depend on GaugeGroupId, so they are dropped here
                    // and rebuilt on next access. groupId is not a DataMember, so after loading it
                    // is 0 until it is set.
                    sameGroupElements = null;
                    differentGroupElements = null;
                }
            } 
        }

        /// <summary>
        /// Exposes the internal group id through the interface as a nullable int. The value
        /// returned here is never null.
        /// </summary>
        int? IExpressionBuilderChannelItem.GroupId
        {
            get
            {
                return GroupId;
            }
        }
        
        /// <summary>
        /// Not a DataMember, so it is not stored with the settings; Clone copies it by hand.
        /// </summary>
        internal string GroupName { get; set; }
        
        /// <summary>
        /// Expression of the maths channels
        /// </summary>
        [DataMember]
        private string expression;
        
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public string Expression
        {
            get
            {
                return expression;
            }
            set
            {
                if (expression != value)
                {
                    expression = value;
                    // Only raises the notification. Evaluate builds a new evaluator from this text
                    // on every call, and ElementsUsed is not touched here.
                    PropertyChanged.Raise(this, "Expression");
                }
            }
        }

        /// <summary>
        /// Error message of the expression
        /// </summary>
        private string expressionError;

        /// <summary>
        /// Gets or sets the expression error.
        /// </summary>
        /// <value>
        /// The expression error.
        /// </value>
        public string ExpressionError
        {
            get
            {
                return expressionError;
            }
            set
            {
                // Raises the notification even when the value is unchanged. The error text is not
                // a DataMember, so it is not stored.
                expressionError = value;
                PropertyChanged.Raise(this, "ExpressionError");
            }
        }

        /// <summary>
        /// Integrate the value
        /// </summary>
        [DataMember]
        private bool integrate;
        
        /// <summary>
        /// Gets or sets a value indicating whether to integrate the value.
        /// </summary>
        /// <value>
        /// <c>true</c> if integrate; otherwise, <c>false</c>.
        /// </value>
        public bool Integrate
        {
            get
            {
                return integrate;
            }
            set
            {
                // Evaluate checks Accumulate first, so Integrate has no effect while Accumulate is
                // also true.
                if (integrate != value)
                {
                    integrate = value;
                    PropertyChanged.Raise(this, "Integrate");
                }
            }
        }

        /// <summary>
        /// Accumulate the value
        /// </summary>
        [DataMember]
        private bool accumulate;
        
        /// <summary>
        /// Gets or sets a value indicating whether to accumulate the value.
        /// </summary>
        /// <value>
        /// <c>true</c> if accumulate; otherwise, <c>false</c>.
        /// </value>
        public bool Accumulate
        {
            get
            {
                return accumulate;
            }
            set
            {
                if (accumulate != value)
                {
                    accumulate = value;
                    PropertyChanged.Raise(this, "Accumulate");
                }
            }
        }

        /// <summary>
        /// Clone method to copy the properties of this maths chhanel into another object
        /// </summary>
        /// <returns></returns>
        public MathsChannel Clone()
        {
            // The initializer runs after the constructor, so calculatedForSessions is replaced by
            // a new list copied from this one; clearing either list leaves the other alone.
            // ElementsUsed is the same collection reference on both instances. The setters raise
            // events on the new instance before anything can be subscribed.
            var clone = new MathsChannel()
            {
                Name = name,
                Unit = unit,
                Expression = expression,
                Integrate = integrate,
                Accumulate = accumulate,
                ElementsUsed = elementsUsed,
                calculatedForSessions = calculatedForSessions?.ToList()
            };
            // GroupId and GroupName are internal and not part of the initializer; assigning
            // GroupId through the setter also clears the clone's element caches.
            clone.GroupId = groupId;
            clone.GroupName = GroupName;
            return clone;
        }

        /// <summary>
        /// Elements used within this expression
        /// </summary>
        [DataMember]
        private ReadOnlyCollection<ExpressionElement> elementsUsed;
        
        /// <summary>
        /// Gets or sets the elements used.
        /// </summary>
        /// <value>
        /// The elements used.
        /// </value>
        public ReadOnlyCollection<ExpressionElement> ElementsUsed
        {
            get
            {
                return elementsUsed;
            }
            set
            {
                if (elementsUsed != value)
                {
                    elementsUsed = value;
                    PropertyChanged.Raise(this, "ElementsUsed");
                    //Sometimes the StorageOut context is not set after deserialization and hence the session channel can't be found -so reset these collections.
                    sameGroupElements = null;
                    differentGroupElements = null;
                    // DifferentGroupElementChannels is built from DifferentGroupElements, so it is
                    // reset together with the two group splits.
                    differentGroupElementChannels = null;
                }
            }
        }

        private bool readyForCalculation;
        internal bool ReadyForCalculation
        {
            get { return readyForCalculation; }
            set
            {
                if (readyForCalculation != value)
                {
                    // Only the change from false to true requests a requery, and that requery
                    // clears calculatedForSessions. Setting the flag back to false leaves
                    // RequireChannelRequery as it is.
                    readyForCalculation = value;
                    //Possibility that the maths channel is created or the sub channel (A_Math containing A_Math etc) is edited (later the sub channel can be deleted as well).
                    if (value)
                    {
                        this.RequireChannelRequery = true;
                    }
                }
            }
        }

        private List<ExpressionElement> sameGroupElements;

        /// <summary>
        /// Gets the same group elements.
        /// </summary>
        /// <value>
        /// The same group elements.
        /// </value>
        public List<ExpressionElement> SameGroupElements
        {
            get
            {
                if (sameGroupElements == null)
                {
                    // Built once from ElementsUsed and GaugeGroupId, then cached until GroupId,
                    // ElementsUsed or SetDependantChannelsForCurrentSession resets it.
                    // ElementsUsed must be non-null for Where, which Evaluate checks before it
                    // gets here.
                    sameGroupElements = ElementsUsed.Where(c => c.ChannelGroupId == GaugeGroupId).ToList();
                }
                return sameGroupElements;
            }
        }


        private List<ExpressionElement> differentGroupElements;

        /// <summary>
        /// Gets the different group elements.
        /// </summary>
        /// <value>
        /// The different group elements.
        /// </value>
        public List<ExpressionElement> DifferentGroupElements
        {
            get
            {
                if (differentGroupElements == null)
                {
                    // Uses the opposite test to SameGroupElements, so the two lists together hold
                    // each element of ElementsUsed exactly once.
                    differentGroupElements = ElementsUsed.Where(c => c.ChannelGroupId != GaugeGroupId).ToList();
                }
                return differentGroupElements;
            }
        }

        private List<MelmevoChannel> differentGroupElementChannels;

        /// <summary>
        /// Gets the different group elements.
        /// </summary>
        /// <value>
        /// The different group elements.
        /// </value>
        public List<MelmevoChannel> DifferentGroupElementChannels
        {
            get
            {
                if (differentGroupElementChannels == null)
                {
                    // Holds one channel per different-group element, in the same order. The whole
                    // list is handed to GetRecordAt so that all values come from a single lookup.
                    differentGroupElementChannels = DifferentGroupElements.Select(c => c.GetChannelInExpression()).ToList();
                }
                return differentGroupElementChannels;
            }
        }


        private List<string> calculatedForSessions;
        /// <summary>
        /// Returns the live list rather than a copy; it is emptied whenever RequireChannelRequery
        /// becomes true.
        /// </summary>
        internal List<string> CalculatedForSessions
        {
            get { return calculatedForSessions; }
        }

        private bool requireChannelRequery;
        internal bool RequireChannelRequery
        {
            get { return requireChannelRequery; }
            set
            {
                if (requireChannelRequery != value)
                {
                    requireChannelRequery = value;
                    // Clearing happens only on the change to true, so setting true twice clears
                    // once.
                    if (requireChannelRequery)
                    {
                        //When the sessions are swapped, the session channels need to be re-fetched for the session.
                        calculatedForSessions.Clear();
                    }
                }
            }
        }



        /// <summary>
        /// Gets the channel value from element.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="elementChannels">The element channels</param>
        /// <param name="currentRecord">The current record.</param>
        /// <param name="previousRecord">The previous record.</param>
        /// <param name="accumulatedRecord">The accumulated record.</param>
        /// <param name="integratedRecord">The integrated record.</param>
        /// <param name="session">The session to use the channels from</param>
        /// <param name="plugin">The plugin the maths channel is being calculated for</param>
        /// <returns></returns>
        private List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)> GetChannelValueFromElementOfDifferentGroup(List<ExpressionElement> elements,
                                                                                                                                                                                              List<MelmevoChannel> elementChannels,
                                                                                                                                                                                              ChannelsRecord currentRecord,
                                                                                                                                                                                              ChannelsRecord previousRecord,
                                                                                                                                                                                              ChannelsRecord accumulatedRecord,
                                                                                                                                                                                              ChannelsRecord integratedRecord,
                                                                                                                                                                                              VbbSession session, PluginViewModelBase plugin)
        {
            //Performance improvement - single GetClosestRecord with all element values being retrieved.
            if (elementChannels.Count > 0)
            {
                // All different-group values are taken from one record found at the current
                // record's UTC time, not from the current record itself.
                double timeCurrent = currentRecord.GetUtcTimeIncludingDay();
                List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)> elementValue = new List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)>();
                var recordAtMarker = session.GetRecordAt(timeCurrent, elementChannels, true, false);
                foreach (var element in elements)
                {
                    // A channel missing from the looked-up record reads as 0 before conversion.
                    // Unlike GetChannelValueFromElement, the element is still kept, and its token
                    // is set.
                    double currentValue = CommonFunctions.Instance.ConvertToUserUnit(recordAtMarker.GetChannelValue(element.GetChannelInExpression(), plugin).GetValueOrDefault(), element.GetChannelInExpression(), true, false);
                    double previousValueUserUnit = 0, accumulatedValueUserUnit = 0, integratedValueUserUnit = 0;
                    var channelOfInterest = element.InnerTextWithoutMode;
                    var elementVariableTokenForMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.MelmevoChannel) + channelOfInterest;
                    var elementVariableTokenForDiffMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.DifferenceMelmevoChannel) + channelOfInterest;
                    var elementVariableTokenForIntegratedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.IntegratedMelmevoChannel) + channelOfInterest;
                    var elementVariableTokenForAccumulatedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.AccumulatedMelmevoChannel) + channelOfInterest;
                    // A previous value is needed for the plain token (Evaluate gives it the
                    // previous sample), for the difference token (rate) and for the integrated
                    // token (trapezium). When the previous record has no value for the channel,
                    // currentValue is used as the fallback.
                    if ((element.InsertText == elementVariableTokenForMelmevoChannel) || (element.InsertText == elementVariableTokenForDiffMelmevoChannel) || (element.InsertText == elementVariableTokenForIntegratedMelmevoChannel))
                    {
                        var previousValue = previousRecord.GetTemporaryChannelValue(element.GetChannelInExpression());
                        previousValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(previousValue.GetValueOrDefault(currentValue), element.GetChannelInExpression(), true, false);
                    }
                    // Integrated and accumulated tokens cannot both match one element. Only the
                    // matching running total is read from its record, and a missing total counts
                    // as 0.
                    if (element.InsertText == elementVariableTokenForIntegratedMelmevoChannel)
                    {
                        var integratedValue = integratedRecord.GetTemporaryChannelValue(element.GetChannelInExpression());
                        integratedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(integratedValue.GetValueOrDefault(), element.GetChannelInExpression(), true, true);
                    }
                    else if (element.InsertText == elementVariableTokenForAccumulatedMelmevoChannel)
                    {
                        var accumulatedValue = accumulatedRecord.GetTemporaryChannelValue(element.GetChannelInExpression());
                        accumulatedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(accumulatedValue.GetValueOrDefault(), element.GetChannelInExpression(), true, false);
                    }
                    // The token is the bare channel name. Evaluate compares InsertText against it
                    // to spot an element that has no mode prefix.
                    elementValue.Add((element, currentValue, previousValueUserUnit, accumulatedValueUserUnit, integratedValueUserUnit, channelOfInterest));
                }
                return elementValue;
            }
            return null;
        }

        /// <summary>
        /// Gets the channel value from element.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="currentRecord">The current record.</param>
        /// <param name="previousRecord">The previous record.</param>
        /// <param name="accumulatedRecord">The accumulated record.</param>
        /// <param name="integratedRecord">The integrated record.</param>
        /// <returns></returns>
        private List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)> GetChannelValueFromElement(PluginViewModelBase plugin,
                                                                                                                            List<ExpressionElement> elements,
                                                                                                                            ChannelsRecord currentRecord,
                                                                                                                            ChannelsRecord previousRecord,
                                                                                                                            ChannelsRecord accumulatedRecord,
                                                                                                                            ChannelsRecord integratedRecord)
        {
            // Reads each element straight from the given records. Elements of other types, and
            // channels with no current value, are added with zeros and a null token. Evaluate
            // skips null tokens, so such elements leave channelValues short and the expression
            // result becomes 0.
            List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)> elementValueList = new List<(ExpressionElement element, double nonAccumulatedValue, double previousValue, double accumulatedValue, double integratedValue, string token)>();
            foreach (var element in elements)
            {
                double currentValue = 0, previousValueUserUnit = 0, accumulatedValueUserUnit = 0, integratedValueUserUnit = 0;
                string channelOfInterest = null;        
                if ((element.Type == ExpressionElementType.StandardChannel) || (element.Type == ExpressionElementType.AdditionalChannel))
                {
                    MelmevoChannel sessionChannel;
                    string contextId;
                    // A channel from another plugin is read under that plugin's context.
                    // Underscores in the extracted context id are turned into hyphens, the same
                    // change SetDependantChannelsForCurrentSession makes before comparing it with
                    // ContentID.
                    if (element.GetChannelInExpression().IsOtherPluginChannel())
                    {
                        sessionChannel = element.GetChannelInExpression().ExtractOtherPluginOriginalChannelAndContext(out contextId);
                        contextId = contextId.Replace('_', '-');
                    }
                    else
                    {
                        sessionChannel = element.GetChannelInExpression();
                        // Own channels are read under this plugin's ContentID.
                        contextId = plugin.ContentID;
                    }
                    // The UTC time channel (the race date-time) is not read as a stored channel; the record's UTC time
                    // including day is used instead.
                    var currentRecordValue = sessionChannel.StandardChannel == VBoxChannel.Time ? currentRecord.GetUtcTimeIncludingDay() : currentRecord.GetChannelValue(sessionChannel, contextId);
                    // With no current value, channelOfInterest stays null, which marks the element
                    // as unavailable for Evaluate.
                    if (currentRecordValue.HasValue)
                    {
                        currentValue = CommonFunctions.Instance.ConvertToUserUnit(currentRecordValue.GetValueOrDefault(), sessionChannel, true, false);
                        channelOfInterest = element.InnerTextWithoutMode;
                        var elementVariableTokenForMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.MelmevoChannel) + channelOfInterest;
                        var elementVariableTokenForDiffMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.DifferenceMelmevoChannel) + channelOfInterest;
                        var elementVariableTokenForIntegratedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.IntegratedMelmevoChannel) + channelOfInterest;
                        var elementVariableTokenForAccumulatedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.AccumulatedMelmevoChannel) + channelOfInterest;
                        if ((element.InsertText == elementVariableTokenForMelmevoChannel) || (element.InsertText == elementVariableTokenForDiffMelmevoChannel) || (element.InsertText == elementVariableTokenForIntegratedMelmevoChannel))
                        {
                            // When the previous record has no value, the fallback is currentValue,
                            // which is already in user units; the result is then converted once
                            // more.
                            var previousValue = previousRecord.GetTemporaryChannelValue(sessionChannel).GetValueOrDefault(currentValue);
                            previousValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(previousValue, sessionChannel, true, false);
                        }
                        if (element.InsertText == elementVariableTokenForIntegratedMelmevoChannel)
                        {
                            var integratedValue = integratedRecord.GetTemporaryChannelValue(sessionChannel);
                            // Missing running totals stay at 0, so integration or accumulation
                            // restarts from zero for that element.
                            if (integratedValue.HasValue)
                            {
                                integratedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(integratedValue.GetValueOrDefault(), sessionChannel, true, true);
                            }
                        }
                        else if (element.InsertText == elementVariableTokenForAccumulatedMelmevoChannel)
                        {
                            var accumulatedValue = accumulatedRecord.GetTemporaryChannelValue(sessionChannel);
                            if (accumulatedValue.HasValue)
                            {
                                accumulatedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(accumulatedValue.GetValueOrDefault(), sessionChannel, true, false);
                            }
                        }
                    }
                }
                elementValueList.Add((element, currentValue, previousValueUserUnit, accumulatedValueUserUnit, integratedValueUserUnit, channelOfInterest));
            }
            return elementValueList;
        }

        /// <summary>
        /// Evaluates the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="previousRecord">The previous record.</param>
        /// <param name="accumulatedRecord">The accumulated record.</param>
        /// <param name="integratedRecord">The integrated record.</param>
        /// <param name="differenceInTime">The difference in time.</param>
        /// <param name="previousNonAccumulatedValue">The previous value.</param>
        /// <param name="nonAccumulatedValue">The value.</param>
        /// <returns></returns>
        public double Evaluate(SessionBase session, PluginViewModelBase plugin, ChannelsRecord record, ChannelsRecord previousRecord, ChannelsRecord accumulatedRecord, ChannelsRecord integratedRecord, double differenceInTime, double previousNonAccumulatedValue, out double nonAccumulatedValue)
        {
            // The out value is the expression result before accumulation or integration. The
            // integration step at the end pairs the current result with
            // previousNonAccumulatedValue. Both early returns give 0 for the result and for the
            // out value.
            nonAccumulatedValue = 0;
            if (elementsUsed == null)
            {
                return 0;
            }
            // Set by SetDependantChannelsForCurrentSession when any element could not be resolved
            // for the session.
            if (AtleastOneDependantChannelNotAvailable)
            {
                return 0;
            }
            // Building the expression
            var expressionEval = (!string.IsNullOrEmpty(expression)) ? new global::Melmevo.MathsChannel.ExpressionEvaluator(Expression, true) : null;
            // Getting the values here
            var channelValues = new Dictionary<string, double>();
            if (expressionEval != null)
            {
                //Improvement - Single record retrieval for both elements with or without different group ids.
                var elementValueList = this.GetChannelValueFromElement(plugin, SameGroupElements, record, previousRecord, accumulatedRecord, integratedRecord);
                // Only VBB sessions take the time-based lookup for other groups. Other sessions
                // read those elements from the same record as the same-group ones.
                var vbbsession = session as VbbSession;
                if (vbbsession != null)
                {
                    var diffgroupelementlist = this.GetChannelValueFromElementOfDifferentGroup(DifferentGroupElements, DifferentGroupElementChannels, record, previousRecord, accumulatedRecord, integratedRecord, vbbsession, plugin);
                    // A null list means there were no different-group channels, so nothing is
                    // appended.
                    if (diffgroupelementlist != null)
                    {
                        elementValueList.AddRange(diffgroupelementlist);
                    }
                }
                else
                {
                    elementValueList.AddRange(this.GetChannelValueFromElement(plugin, DifferentGroupElements, record, previousRecord, accumulatedRecord, integratedRecord));
                }

                foreach (var element in elementValueList)
                {
                    if(element.token != null)
                    {
                        // An element whose InsertText is the bare name gets the current value.
                        if (element.element.InsertText == element.token)
                        {
                            channelValues.Add(element.token, element.nonAccumulatedValue);
                        }
                        else
                        {
                            var elementVariableTokenForMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.MelmevoChannel) + element.token;
                            var elementVariableTokenForDiffMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.DifferenceMelmevoChannel) + element.token;
                            var elementVariableTokenForIntegratedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.IntegratedMelmevoChannel) + element.token;
                            var elementVariableTokenForAccumulatedMelmevoChannel = ExpressionElement.ElementPrefixFromMode(ElementMode.AccumulatedMelmevoChannel) + element.token;
                            if (element.element.InsertText == elementVariableTokenForMelmevoChannel)
                            {
                                // The token with the MelmevoChannel prefix is given the previous
                                // sample's value, not the current one.
                                channelValues.Add(elementVariableTokenForMelmevoChannel, element.previousValue);
                            }
                            else if (element.element.InsertText == elementVariableTokenForDiffMelmevoChannel)
                            {
                                // Rate of change per unit time: current 12, previous 10 and
                                // differenceInTime 0.5 give (12 - 10) / 0.5 = 4. A zero time step
                                // gives 0 instead of dividing by zero.
                                var differenceInValues = differenceInTime != 0 ? (element.nonAccumulatedValue - element.previousValue) / differenceInTime : 0;
                                channelValues.Add(elementVariableTokenForDiffMelmevoChannel, differenceInValues);
                            }
                            else if (element.element.InsertText == elementVariableTokenForIntegratedMelmevoChannel)
                            {
                                //trapezium method
                                var integratedValue = ((element.nonAccumulatedValue + element.previousValue) * differenceInTime) / 2;
                                // Trapezium step added to the stored total: current 4, previous 2
                                // and dt 0.1 give (4 + 2) * 0.1 / 2 = 0.3, and with a stored 10
                                // the token gets 10.3.
                                var integratedValueUserUnit = element.integratedValue + integratedValue;
                                channelValues.Add(elementVariableTokenForIntegratedMelmevoChannel, integratedValueUserUnit);
                            }
                            else if (element.element.InsertText == elementVariableTokenForAccumulatedMelmevoChannel)
                            {
                                // A plain running sum with no time weighting: a stored 7 plus a
                                // current 3 gives 10.
                                var accumulatedChannelValueUserUnit = element.accumulatedValue + element.nonAccumulatedValue;
                                channelValues.Add(elementVariableTokenForAccumulatedMelmevoChannel, accumulatedChannelValueUserUnit);
                            }
                        }
                    }
                }
                // If any element added no value (null token, or an InsertText matching none of the
                // forms), the counts differ. The evaluator is then dropped, so the result and the
                // out value are 0.
                if (elementValueList.Count != channelValues.Count)
                {
                    expressionEval = null;
                }
            }
            double value = 0;
            try
            {
                if (expressionEval != null)
                {
                    // Any exception from evaluation is turned into 0 by the catch below.
                    value = expressionEval.Evaluate(channelValues);
                }
            }
            catch
            {
                value = 0;
            }
            // The out value is set before accumulation or integration changes value.
            nonAccumulatedValue = value;
            if (expressionEval != null)
            {
                double accumulatedValueUserUnit = 0, integratedValueUserUnit = 0;
                if (Accumulate)
                {
                    // This channel's own running total is read by name and converted using a
                    // channel built from the name and the raw unit, with group 0. With no stored
                    // total it starts at 0, so a stored 5 and a result of 2 give 7.
                    var accumulatedValue = accumulatedRecord.GetChannelValue(name);
                    if (accumulatedValue.HasValue)
                    {
                        accumulatedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(accumulatedValue.GetValueOrDefault(), new MelmevoChannel(name, 0, unit), true, false);
                    }
                    accumulatedValueUserUnit += value;
                    value = accumulatedValueUserUnit;
                }
                else if (Integrate)
                {
                    var integratedValue = integratedRecord.GetChannelValue(name);
                    if (integratedValue.HasValue)
                    {
                        integratedValueUserUnit = CommonFunctions.Instance.ConvertToUserUnit(integratedValue.GetValueOrDefault(), new MelmevoChannel(name, 0, unit), true, false);
                    }
                    //trapezium method
                    integratedValueUserUnit += ((value + previousNonAccumulatedValue) * differenceInTime) / 2;
                    value = integratedValueUserUnit;
                }
            }
            return value;
        }

        /// <summary>
        /// Resolves every element against the session and rebuilds DependantChannels,
        /// DependantGroupIds and the unavailability flag. With null ElementsUsed nothing is reset,
        /// and all three keep their earlier values.
        /// </summary>
        internal void SetDependantChannelsForCurrentSession(SessionBase session, PluginViewModelBase plugin)
        {
            if (ElementsUsed != null)
            {
                sameGroupElements = null;
                differentGroupElements = null;
                DependantChannels = new List<(string contextId, MelmevoChannel channel)>();
                List<int> groupIds = new List<int>();
                AtleastOneDependantChannelNotAvailable = false;
                foreach (var element in ElementsUsed)
                {
                    // The first search needs both the expression-friendly name and the group to
                    // match. The fallback accepts the first channel with that name in any group.
                    var sessionChannel = session.AvailableSessionLevelChannels.Find(c => (c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == element.ExpressionFriendlyName) && (c.GroupId == element.ChannelGroupId));
                    if (sessionChannel == null)
                    {
                        sessionChannel = session.AvailableSessionLevelChannels.Find(c => c.ToMelmevoChannel().ToMathematicalExpressionFriendlyString() == element.ExpressionFriendlyName);
                    }
                    // Non-VBB sessions, or a channel that was not found, start from the GPS group
                    // identifier; the branches below can replace it.
                    int groupid = session is VbbSession && sessionChannel != null ? sessionChannel.GroupId : MelmevoDataFile.VbbFile.GpsGroupIdentifier;//cover video session.
                    MelmevoChannel channel = sessionChannel?.ToMelmevoChannel();
                    string contextid = null;
                    // This branch runs only when the session had no such channel and the element
                    // refers to another plugin. It looks for an active plugin whose ContentID
                    // equals the hyphenated context id, then for that plugin's computed channel
                    // with the same key.
                    if (channel == null && element.GetChannelInExpression().IsOtherPluginChannel())
                    {
                        var originalOtherPluginChannel = element.GetChannelInExpression().ExtractOtherPluginOriginalChannelAndContext(out contextid);
                        contextid = contextid.Replace('_', '-');
                        //Find the context corresponding to the context id
                        var context = plugin.ParentWindowViewModel.ActivePlugins.FirstOrDefault(c => c.ViewModel?.ContentID == contextid);
                        if (context != null)
                        {
                            var mapping = context.ViewModel.ChannelsComputedByPluginMain.FirstOrDefault(c => c.Channel.GetKey() == originalOtherPluginChannel.GetKey());
                            if (mapping != null)
                            {
                                groupid = mapping.GroupId;
                                channel = mapping.Channel;
                            }
                        }
                    }
                    // As a last resort, the element is looked up among this plugin's computed
                    // channels. Group 0, or no match, becomes the GPS group identifier, the
                    // reverse of the mapping in GaugeGroupId.
                    if (channel == null)
                    {
                        //Check if channel is a maths channel in the same plugin
                        var matchingMathsChannel = plugin.ChannelsComputedByPluginMain.FirstOrDefault(c => c.ExpressionFriendlyName == element.ExpressionFriendlyName);
                        groupid = matchingMathsChannel?.GroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier;
                        if(groupid == 0)
                        {
                            groupid = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
                        }
                        channel = matchingMathsChannel?.Channel;
                        // Unavailability spreads from a dependant maths channel, but only if that
                        // channel's own flag was already set when this one is resolved.
                        if(matchingMathsChannel != null && matchingMathsChannel.IsMathsChannel && matchingMathsChannel.MathsChannel.AtleastOneDependantChannelNotAvailable)
                        {
                            AtleastOneDependantChannelNotAvailable = true;
                        }
                    }
                    // The group id is recorded even for an element that did not resolve.
                    groupIds.Add(groupid);
                    if (channel != null)
                    {
                        // contextid is non-null only when the other-plugin branch ran, even if the
                        // channel was then found among this plugin's channels.
                        this.DependantChannels.Add((contextid, channel));
                    }
                    else
                    {
                        //Note - it is possible one of the dependant maths channels is not referenced if the base maths channel or other maths channels are created during the playback see ReferenceAllDependantMathsChannels
                        AtleastOneDependantChannelNotAvailable = true;
                    }
                }
                // Duplicate group ids are removed, so each group appears once whatever the number
                // of elements in it.
                this.DependantGroupIds = groupIds.Distinct().ToList();
            }
        }

        internal bool AtleastOneDependantChannelNotAvailable { get; private set; }

        /// <summary>
        /// Stays null until SetDependantChannelsForCurrentSession runs with non-null ElementsUsed.
        /// </summary>
        internal List<(string contextId, MelmevoChannel channel)> DependantChannels { get; private set; }

        internal List<int> DependantGroupIds { get; private set; }

        /// <summary>
        /// Keyed by the raw name, so renaming the channel changes its key.
        /// </summary>
        public string ExpressionBuilderChannelKey
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Returns the raw unit, without the "_Maths" suffix that Unit adds.
        /// </summary>
        public string Units
        {
            get
            {
                return this.unit;
            }
        }

        public string CaptionWithoutUnits
        {
            get
            {
                return this.name;
            }
        }

        public bool IsStandardChannel
        {
            get
            {
                return false;
            }
        }

        public List<string> SearchTexts
        {
            get
            {
                // Name and raw unit joined by a space, for example "Speed km/h". A null unit gives
                // "Speed " with a trailing space.
                return new List<string> { $"{this.CaptionWithoutUnits} {this.unit}" };
            }
        }

        public int GroupSortOrder
        {
            get
            {
                //Even if the maths channel uses channels from multiple groups, we want the maths channel to show up in the 'Maths Channels' group.
                return MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            }
        }

        public string GroupCaption
        {
            get
            {
                return Properties.Resources.MathsChannelRibbonCaption;
            }
        }

        public int MasterGroupSortOrder
        {
            get
            {
                // Every maths channel reports the master group of the GPS group identifier,
                // whatever groups its elements use.
                return SessionChannelInfo.GetMasterGroupIdAndName(MelmevoDataFile.VbbFile.GpsGroupIdentifier).Item1;
            }
        }

        public string MasterGroupCaption
        {
            get
            {
                return SessionChannelInfo.GetMasterGroupIdAndName(MelmevoDataFile.VbbFile.GpsGroupIdentifier).Item2;
            }
        }

        #endregion

        #endregion        

        #region Methods

        /// <summary>
        /// Returns the maths channels this one references, directly or through others. The list is
        /// never null and is empty when nothing matches.
        /// </summary>
        internal List<MathsChannel> GetDependantMathsChannels(List<MathsChannel> channelsAvailable)
        {
            List<MathsChannel> existingChannels = null;
            GetDependantMathsChannel(channelsAvailable, ref existingChannels);
            return existingChannels;
        }

        /// <summary>
        /// existingChannels is passed by ref, so names added at any depth of the recursion are seen
        /// by later calls.
        /// </summary>
        private void GetDependantMathsChannel(List<MathsChannel> channelsAvailable, ref List<MathsChannel> existingChannels)
        {
            if(existingChannels == null)
            {
                existingChannels = new List<MathsChannel>();
            }
            // A pass excludes only the channel doing the search, plus names already collected.
            // Starting from a in a cycle a→b→c→a, the list ends as b, c, a; a's second pass then
            // finds every name already listed and stops.
            var existingChannelsCopy = existingChannels.ToList();
            // A maths channel counts as referenced when its name, formatted as a group-0
            // MelmevoChannel, equals an element's ExpressionFriendlyName. Equal names in one pass
            // are all added.
            var matchingChannels = channelsAvailable.Where(c => (c != this) 
            && !existingChannelsCopy.Any(ex => ex.Name == c.Name) 
            && this.ElementsUsed.Any(element => element.ExpressionFriendlyName == new MelmevoChannel(c.name, 0).ToMathematicalExpressionFriendlyString())).ToList();
            //Recursively add matching channels to the list, whilst avoiding duplicates and circular dependency (where a maths channels references another and so-forth, in a loop)
                //It's possible for example (a) -> (b) -> (c) -> (a) and for you to not be able to add a Test Parameter because they recursively depend on each other.
            existingChannels.AddRange(matchingChannels);
            // Each match searches in turn and shares the same growing list, so a channel reached
            // by two paths is added once.
            foreach(var channel in matchingChannels.ToList())
            {
                channel.GetDependantMathsChannel(channelsAvailable, ref existingChannels);
            }
        }        

        #endregion
    }


}
