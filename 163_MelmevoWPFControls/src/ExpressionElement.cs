/*
 * Describes one entry of an expression editor: a standard channel, additional channel, column,
 * method, parameter or operator, with its display text, tooltip, type, mode, unit and optional
 * group id. The text written into an expression is built in layers. InnerTextWithoutMode gives a
 * type prefix plus the name in expression-friendly form, with a group suffix for additional
 * channels. InsertText puts a mode prefix in front of that, and Display adds a localized mode
 * label to the button text. CompareTo sorts operators first, by Value, and everything else by
 * Display. The static PreserveSpacesInChannelNames switch, shared by all instances, picks which
 * friendly-string conversion is used.
 */
using Resources = Melmevo.WPF.Controls.Properties.Resources;
using Melmevo.Compression;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.Properties;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Under DataContract serialization only the [DataMember] fields travel, so fromPersistence,
    /// channel and expressionFriendlyName start at their defaults after a round trip; tag and tagEx
    /// are also excluded from binary serialization.
    /// </summary>
    [Serializable, DataContract]
    public class ExpressionElement : BasePropertyChanged, IComparable, ICloneable
    {
        #region Constants

        /// <summary>
        /// Mode prefixes such as this one go in front of the type prefix, e.g. "accum_" + "std_" +
        /// friendly name.
        /// </summary>
        public const string ACCUMULATIVE_CHANNEL_PREFIX = "accum_";

        /// <summary>
        /// Type prefix for additional channels; group ids are appended after the name, never before
        /// this prefix.
        /// </summary>
        public const string ADDITIONAL_CHANNEL_PREFIX = "add_";

        /// <summary>
        /// Prefix for the channel that represents the time-weighted summation of a channel's values.
        /// </summary>
        public const string INTEGRATION_CHANNEL_PREFIX = "intgr_";

        /// <summary>
        /// Prefix for the channel that represents the value of a channel at the previous non-null measurement.
        /// </summary>
        public const string PREVIOUS_CHANNEL_PREFIX = "prev_";

        /// <summary>
        /// Prefix for the channel that represents the differece between the current and previous value of a channel's measurements.
        /// </summary>
        public const string RATEOFCHANGE_CHANNEL_PREFIX = "roc_";

        /// <summary>
        /// Type prefix for standard channels, the only kind whose Channel is resolved by parsing
        /// the raw name as a VBoxChannel.
        /// </summary>
        public const string STANDARD_CHANNEL_PREFIX = "std_";

        /// <summary>
        /// Joins an additional channel's friendly name to its group id in expression text, e.g.
        /// group 3 gives "add_" + friendly name + "_groupid_3".
        /// </summary>
        internal const string CHANNEL_GROUPID_SEPARATOR = "_groupid_";
        internal const string CHANNEL_GROUPNAME_SEPARATOR = "_groupname_";

        /// <summary>
        /// The private mode prefixes below are reachable only through ElementPrefixFromMode.
        /// </summary>
        private const string AVG_CHANNEL_PREFIX = "avg_";

        /// <summary>
        /// Prefix for the column
        /// </summary>
        public const string COLUMN_PREFIX = "col_";

        private const string MAX_CHANNEL_PREFIX = "max_";

        private const string MIN_CHANNEL_PREFIX = "min_";

        private const string DELTA_CHANNEL_PREFIX = "delta_";
        private const string STDDEV_CHANNEL_PREFIX = "stddev_";

        private const string AtSTART_CHANNEL_PREFIX = "atstart_";

        private const string AtEND_CHANNEL_PREFIX = "atend_";

        #endregion

        #region Fields

        /// <summary>
        ///     Element identifier
        /// </summary>
        [DataMember]
        private readonly Guid id;
        /// <summary>
        ///     Original name of the element
        /// </summary>
        [DataMember]
        private readonly string name;

        /// <summary>
        ///     Description of purpose of element
        /// </summary>
        [DataMember]
        private readonly string tooltip;

        /// <summary>
        ///     Type of the element
        /// </summary>
        [DataMember]
        private readonly ExpressionElementType type;

        /// <summary>
        ///     In case if the element is property of ExpressionEvaluator class store appropriate index
        /// </summary>
        [DataMember]
        private readonly int value;

        /// <summary>
        ///     Element display in expression buttons panel
        /// </summary>
        [DataMember]
        private string display;

        /// <summary>
        ///     Flag that element loaded from persistence
        /// </summary>
        private bool fromPersistence;

        /// <summary>
        ///     Element mode, that is added as prefix during expression evaluation
        /// </summary>
        [DataMember]
        private ElementMode mode;

        /// <summary>
        /// Reference to any relevant object.
        /// </summary>
        [NonSerialized]
        private object tag;

        /// <summary>
        /// Reference to any relevant object.
        /// </summary>
        [NonSerialized]
        private object tagEx;

        /// <summary>
        /// Zero means no group, and no group suffix is written; the grouped constructors store the
        /// GPS group identifier as 0.
        /// </summary>
        [DataMember]
        private int channelGroupId;

        /// <summary>
        ///     Element unit
        /// </summary>
        [DataMember]
        private string unit;

        /// <summary>
        /// Lazily built by Channel or set by SetChannel; it is not a DataMember, so it is rebuilt
        /// after deserialization.
        /// </summary>
        private Melmevo.DataSource.MelmevoChannel channel;

        /// <summary>
        /// Cache for ExpressionFriendlyName, filled on first read.
        /// </summary>
        private string expressionFriendlyName = null;
        #endregion

        #region Properties

        /// <summary>
        /// Static, so toggling it changes text generation for every element at once, except values
        /// already cached in expressionFriendlyName.
        /// </summary>
        public static bool PreserveSpacesInChannelNames { get; set; }

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Json.NET uses this constructor when deserializing, matching parameters by name, so the
        /// element keeps its stored id rather than getting a new one.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public ExpressionElement(
            Guid id,
            string name,
            string tooltip,
            ExpressionElementType type,
            int value, 
            string display, 
            ElementMode mode, 
            int channelGroupId,
            string unit)
        {
            // fromPersistence is not a parameter and stays false here.
            this.id = id;
            this.name = name;
            this.tooltip = tooltip;
            this.type = type;
            this.value = value;
            this.display = display;
            this.mode = mode;
            this.channelGroupId = channelGroupId;
            this.unit = unit;
        }

        /// <summary>
        /// Value defaults to 0, the value used for every non-operator element built through this
        /// chain.
        /// </summary>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type)
            : this(name, display, tooltip, type, 0)
        {
        }

        /// <summary>
        /// Each element built this way gets a fresh Guid; mode, unit and group id keep their field
        /// defaults.
        /// </summary>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type, int value)
        {
            this.id = System.Guid.NewGuid();
            this.type = type;
            this.name = name;
            this.display = display;
            this.tooltip = tooltip;
            this.value = value;
        }

        /// <summary>
        /// Initializes a new isntance of the <paramref name="ExpressionElement" /> class.
        /// </summary>
        /// <param name="name">Original name of the element (that is used in mathematical expression).</param>
        /// <param name="display">Element display in buttons panel</param>
        /// <param name="tooltip">Description of purpose of element</param>
        /// <param name="fromPersistance">Flag that element loaded from persistence</param>
        /// <param name="type">Type of the element</param>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type, bool fromPersistance) : this(name, display, tooltip, type, 0)
        {
            // Assigned after the chained constructor has set the other fields.
            this.fromPersistence = fromPersistance;
        }

        /// <summary>
        /// The GPS group identifier is stored as 0 so that such channels are written without a
        /// "_groupid_" suffix.
        /// </summary>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type, int value, bool channelWithGroup, int channelGroupId) : this(name, display, tooltip, type, value)
        {
            this.channelGroupId = channelGroupId == VbbFile.GpsGroupIdentifier ? 0 : channelGroupId;
        }

        /// <summary>
        /// Same as the overload above with Value fixed at 0; Clone goes through this path.
        /// </summary>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type, bool channelWithGroup, int channelGroupId) : this(name, display, tooltip, type, 0, channelWithGroup, channelGroupId)
        {}

        /// <summary>
        /// Same group-id normalization as above, on top of the fromPersistence overload.
        /// </summary>
        public ExpressionElement(string name, string display, string tooltip, ExpressionElementType type, bool fromPersistance, bool channelWithGroup, int channelGroupId) : this(name, display, tooltip, type, fromPersistance)
        {
            this.channelGroupId = channelGroupId == VbbFile.GpsGroupIdentifier ? 0 : channelGroupId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The raw stored name, before any expression-friendly conversion.
        /// </summary>
        public string ChannelName { get { return name; } }

        /// <summary>
        /// Used when the Channel getter builds an additional channel, so set it before Channel is
        /// first read.
        /// </summary>
        public string ChannelUnit { get { return unit; } set { unit = value; } }

        public Melmevo.DataSource.MelmevoChannel Channel
        {
            get
            {
                // Once built or set, the cached channel is returned even if name, unit or type
                // would now give a different one.
                if (channel != null) return channel;

                if (type == ExpressionElementType.StandardChannel)
                {
                    // Enum.Parse throws ArgumentException if the raw name is not a VBoxChannel
                    // member name.
                    var param = (VBoxChannel)System.Enum.Parse(typeof(VBoxChannel), name);
                    channel = new Melmevo.DataSource.MelmevoChannel(String.Empty, 0, param);
                }
                else if (type == ExpressionElementType.AdditionalChannel)
                {
                    // The stored name is turned back from its expression-friendly form before it
                    // is used as the channel name.
                    channel = new MelmevoChannel(name.FromMathematicalExpressionFriendlyString(), 0, unit);
                }

                // For methods, parameters, operators and columns nothing is cached and the result
                // is null on every read.
                return channel;
            }
        }


        /// <summary>
        ///     Element display in expression buttons panel
        /// </summary>
        public string Display
        {
            // Non-Current modes get a localized label in parentheses, e.g. display "Speed" in
            // Maximum mode becomes "Speed (" + Resources.Max + ")"; GetBaseDisplayText returns the
            // text without the label.
            get
            {
                if (mode == ElementMode.Previous)
                {
                    return this.display + " (" + Resources.PreviousChannelTitle + ")";
                }
                else if (mode == ElementMode.RateOfChange)
                {
                    return this.display + " (" + Resources.RateOfChangeChannelTitle + ")";
                }
                else if (mode == ElementMode.Integration)
                {
                    return this.display + " (" + Resources.IntegrationChannelTitle + ")";
                }
                else if (mode == ElementMode.Accumulative)
                {
                    return this.display + " (" + Resources.AccumulativeChannelTitle + ")";
                }
                else if (mode == ElementMode.Average)
                {
                    return this.display + " (" + Resources.Avg + ")";
                }
                else if (mode == ElementMode.Maximum)
                {
                    return this.display + " (" + Resources.Max + ")";
                }
                else if (mode == ElementMode.Minimum)
                {
                    return this.display + " (" + Resources.Min + ")";
                }
                else if (mode == ElementMode.Delta)
                {
                    return this.display + " (" + Resources.Delta + ")";
                }
                else if (mode == ElementMode.StdDev)
                {
                    return this.display + " (" + Resources.StdDev + ")";
                }
                else if (mode == ElementMode.AtStart)
                {
                    return this.display + " (" + Resources.AtStart + ")";
                }
                else if (mode == ElementMode.AtEnd)
                {
                    return this.display + " (" + Resources.AtEnd + ")";
                }
                else
                {
                    return this.display;
                }

            }
        }

        public string ExpressionFriendlyName
        {
            // Computed once; later changes to PreserveSpacesInChannelNames do not update it, and a
            // null name leaves the cache empty so the conversion runs again on each read.
            get { return expressionFriendlyName ?? (expressionFriendlyName = this.ConvertToExpressionFriendlyString(ChannelName)); }
        }

        public int ChannelGroupId => channelGroupId;

        /// <summary>
        /// Instance wrapper kept for callers that hold an element; it delegates to the static
        /// conversion.
        /// </summary>
        public string ConvertToExpressionFriendlyString(string input)
        {
            return ExpressionFriendlyString(input);
        }

        public static string ExpressionFriendlyString(string input)
        {
            // Null input returns null in either branch because of the null-conditional call.
            if (PreserveSpacesInChannelNames)
            {
                return input?.ToMathematicalExpressionFriendlyString();
            }
            else
            {
                return input?.ToMathematicalExpressionFriendlyString2();
            }
           
        }

        /// <summary>
        ///     Flag that element loaded from persistence
        /// </summary>
        public bool FromPersistence
        {
            get { return fromPersistence; }
            set { fromPersistence = value; }
        }

        /// <summary>
        ///     Element identifier
        /// </summary>
        public Guid Id => id;

        /// <summary>
        /// Pack URIs of the icons embedded in this assembly; operators and any other type get null.
        /// </summary>
        public string Image
        {
            get
            {
                if (this.Type == ExpressionElementType.StandardChannel)
                {
                    return "pack://application:,,,/Melmevo.WPF.Controls;component/Resources/Satellite.png";
                }
                else if (this.Type == ExpressionElementType.AdditionalChannel)
                {
                    return "pack://application:,,,/Melmevo.WPF.Controls;component/Resources/additional.png";
                }
                else if (this.Type == ExpressionElementType.Column)
                {
                    return "pack://application:,,,/Melmevo.WPF.Controls;component/Resources/TableColumnAdd32.png";
                }
                else if (this.Type == ExpressionElementType.Method)
                {
                    return "pack://application:,,,/Melmevo.WPF.Controls;component/Resources/bullet-green-icon.png";
                }
                else if (this.Type == ExpressionElementType.Parameter)
                {
                    return "pack://application:,,,/Melmevo.WPF.Controls;component/Resources/bullet-purple-icon.png";
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// String representation to be rendered in expression text box.
        /// </summary>
        /// <remarks>No mode in the output!</remarks>
        public string InnerTextWithoutMode
        {
            get
            {
                // Operators are written as their display text and never get a type or mode prefix.
                if (this.type == ExpressionElementType.Operators)
                {
                    return display;
                }
                else if (this.type == ExpressionElementType.Method)
                {
                    // Methods are written with empty parentheses, e.g. name "sin" gives "sin()".
                    return name + "()";
                }
                else if (this.type == ExpressionElementType.Parameter)
                {
                    return name;
                }
                else if (this.type == ExpressionElementType.StandardChannel ||
                         this.type == ExpressionElementType.AdditionalChannel ||
                         this.type == ExpressionElementType.Column)
                {
                    string elementStartString;

                    if (this.type == ExpressionElementType.StandardChannel)
                    {
                        elementStartString = STANDARD_CHANNEL_PREFIX + ConvertToExpressionFriendlyString(name);
                    }
                    else if (this.type == ExpressionElementType.AdditionalChannel)
                    {
                        // Example: an additional channel in group 3 gives "add_" + friendly name +
                        // "_groupid_3", while group 0 gives just "add_" + friendly name.
                        elementStartString = ADDITIONAL_CHANNEL_PREFIX + ConvertToExpressionFriendlyString(name) + (this.ChannelGroupId == 0 ? string.Empty : (CHANNEL_GROUPID_SEPARATOR + this.ChannelGroupId.ToString()));
                    }
                    else
                    {
                        elementStartString = COLUMN_PREFIX + ConvertToExpressionFriendlyString(name);
                    }

                    return elementStartString;
                }

                // Any other element type contributes no text.
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as InnerTextWithoutMode but without the group suffix, so additional channels that
        /// differ only in group give the same text.
        /// </summary>
        public string InnerTextWithoutModeAndGroup
        {
            get
            {
                if (this.type == ExpressionElementType.Operators)
                {
                    return display;
                }
                else if (this.type == ExpressionElementType.Method)
                {
                    return name + "()";
                }
                else if (this.type == ExpressionElementType.Parameter)
                {
                    return name;
                }
                else if (this.type == ExpressionElementType.StandardChannel ||
                         this.type == ExpressionElementType.AdditionalChannel ||
                         this.type == ExpressionElementType.Column)
                {
                    string elementStartString;

                    if (this.type == ExpressionElementType.StandardChannel)
                    {
                        elementStartString = STANDARD_CHANNEL_PREFIX + ConvertToExpressionFriendlyString(name);
                    }
                    else if (this.type == ExpressionElementType.AdditionalChannel)
                    {
                        elementStartString = ADDITIONAL_CHANNEL_PREFIX + ConvertToExpressionFriendlyString(name);
                    }
                    else
                    {
                        elementStartString = COLUMN_PREFIX + ConvertToExpressionFriendlyString(name);
                    }

                    return elementStartString;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// String to be inserted in expression text box.
        /// </summary>
        public string InsertText
        {
            get
            {
                // Builds on InnerTextWithoutMode, so the group suffix is kept.
                string result = InnerTextWithoutMode;

                if (type == ExpressionElementType.StandardChannel ||
                    type == ExpressionElementType.AdditionalChannel ||
                    type == ExpressionElementType.Column)
                {
                    // The mode prefix goes before the type prefix, e.g. a standard channel in
                    // Previous mode gives "prev_std_" + friendly name; Current mode adds nothing.
                    return ElementPrefixFromMode(mode) + result;
                }

                return result;
            }
        }


        /// <summary>
        /// String to be inserted in expression text box.
        /// </summary>
        public string InsertTextWithoutGroup
        {
            get
            {
                // Builds on InnerTextWithoutModeAndGroup, so no group suffix appears.
                string result = InnerTextWithoutModeAndGroup;

                if (type == ExpressionElementType.StandardChannel ||
                    type == ExpressionElementType.AdditionalChannel ||
                    type == ExpressionElementType.Column)
                {
                    // Same prefix rule as InsertText.
                    return ElementPrefixFromMode(mode) + result;
                }

                return result;
            }
        }

        /// <summary>
        ///     Element mode, that is added as prefix during expression evaluation
        /// </summary>
        public ElementMode Mode
        {
            // Unlike Tag and TagEx, setting Mode raises no PropertyChanged, even though Display
            // and InsertText depend on it.
            get { return mode; }
            set
            {
                if (mode != value)
                {
                    mode = value;
                }
            }
        }

        /// <summary>
        /// Reference to any relevant object.
        /// </summary>
        public object Tag
        {
            // The setter compares object references, so assigning an equal but distinct object
            // still raises PropertyChanged.
            get { return tag; }
            set
            {
                if (tag != value)
                {
                    tag = value;
                    this.OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Reference to any relevant object.
        /// </summary>
        public object TagEx
        {
            get { return tagEx; }
            set
            {
                if (tagEx != value)
                {
                    tagEx = value;
                    this.OnPropertyChanged("TagEx");
                }
            }
        }

        /// <summary>
        ///     Description of purpose of element
        /// </summary>
        public string Tooltip => tooltip;

        /// <summary>
        ///     Type of the element
        /// </summary>
        public ExpressionElementType Type => type;

        /// <summary>
        ///     In case if the element is property of ExpressionEvaluator class store appropriate index
        /// </summary>
        public int Value => value;
        #endregion

        #region Methods

        public object Clone()
        {
            // The copy gets a new Id and Value 0, keeps mode, unit and group id, and has no cached
            // channel.
            return new ExpressionElement(name, display, tooltip, type, true, channelGroupId) { mode = mode, ChannelUnit = ChannelUnit};
        }

        /// <summary>
        /// Compares the current instance of the class with other instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance..</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter.
        /// -1 = this instance is less than value
        ///  0 = this instance is equal to value
        ///  1 = this instance is greater than value
        /// </returns>
        public int CompareTo(object obj)
        {
            // The cast throws if obj is another type, and a null obj fails on element.type.
            var element = (ExpressionElement)obj;
            if ((type == ExpressionElementType.Operators) && (element.type != ExpressionElementType.Operators))
            {
                return -1;
            }
            if ((type != ExpressionElementType.Operators) && (element.type == ExpressionElementType.Operators))
            {
                return 1;
            }
            if ((type == ExpressionElementType.Operators) && (element.type == ExpressionElementType.Operators))
            {
                // Operators among themselves are ordered by their stored Value.
                return Value.CompareTo(element.Value);
            }
            // Non-operators are ordered by Display, which includes the mode label, so modes of the
            // same channel sort by that label.
            return Display.CompareTo(element.Display);
        }

        /// <summary>
        /// Return the correct prefix for an element depending on what Mode it is set to.
        /// </summary>
        /// <param name="elementMode"></param>
        /// <returns></returns>
        public static string ElementPrefixFromMode(ElementMode elementMode)
        {
            string elementEndString;
            // Current and any unlisted mode map to an empty prefix, so the channel text is left
            // unchanged.
            switch (elementMode)
            {

                case ElementMode.Previous:
                    elementEndString = PREVIOUS_CHANNEL_PREFIX;
                    break;
                case ElementMode.RateOfChange:
                    elementEndString = RATEOFCHANGE_CHANNEL_PREFIX;
                    break;
                case ElementMode.Integration:
                    elementEndString = INTEGRATION_CHANNEL_PREFIX;
                    break;
                case ElementMode.Accumulative:
                    elementEndString = ACCUMULATIVE_CHANNEL_PREFIX;
                    break;
                case ElementMode.Average:
                    elementEndString = AVG_CHANNEL_PREFIX;
                    break;
                case ElementMode.Maximum:
                    elementEndString = MAX_CHANNEL_PREFIX;
                    break;
                case ElementMode.Minimum:
                    elementEndString = MIN_CHANNEL_PREFIX;
                    break;
                case ElementMode.Delta:
                    elementEndString = DELTA_CHANNEL_PREFIX;
                    break;
                case ElementMode.StdDev:
                    elementEndString = STDDEV_CHANNEL_PREFIX;
                    break;
                case ElementMode.AtStart:
                    elementEndString = AtSTART_CHANNEL_PREFIX;
                    break;
                case ElementMode.AtEnd:
                    elementEndString = AtEND_CHANNEL_PREFIX;
                    break;
                default:
                    elementEndString = string.Empty;
                    break;
            }

            return elementEndString;
        }

        /// <summary>
        /// For various reasons returns the display word without
        /// any pre or post string augmentation.
        /// </summary>
        /// <returns></returns>
        internal string GetBaseDisplayText()
        {
            // Returns the display text without the mode label that the Display property adds.
            return display;
        }

        /// <summary>
        /// Core method when changing the display string.
        /// 
        /// </summary>
        /// <param name="display"></param>
        internal void SetBaseDisplayText(string display)
        {
            // Raises PropertyChanged for Display so bound buttons refresh after the base text
            // changes.
            this.display = display;
            this.OnPropertyChanged("Display");
        }

        public void SetChannel(Melmevo.DataSource.MelmevoChannel melmevoChannel)
        {
            // Replaces the lazily built channel; passing null makes the Channel getter build it
            // again on the next read.
            channel = melmevoChannel;
        }

        #endregion
    }
}
