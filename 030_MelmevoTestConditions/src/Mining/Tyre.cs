using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Class to hold information about a tyre.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Tyre : BasePropertyChanged, IDataErrorInfo, IEquatable<Tyre>
    {
        #region Fields

        /// <summary>
        /// Converts between ton-mile per hour and tonne-km per hour. TkPH is always stored as
        /// tonne-km per hour, and TxPH converts it only for display when imperial units are chosen.
        /// </summary>
        public const double TmphToTkPhMultiplier = 1.459;

        #region Private Fields    

        private uint? aspectRatio;
        private string brand;
        private string compound;
        private TyreConstruction construction;
        private string customLabel;
        private int errorCode;
        private uint rimDiameter;
        private bool is2A_LS;
        private uint? loadIndex;
        private double? loadLimit;
        private double? maxDistancePerHour;
        private double? maxSpeedPerHour;
        private double? pressure;
        private double sectionWidth;
        private string speedSymbol;
        private string treadPattern;
        private double tkPH;
        private string tyreSize;
        private DateTime? createdDateTime;


        #endregion Private Fields
        #endregion Fields
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// No params so it can be deserialized.
        /// </summary>
        /// 
        public Tyre()
        {
            // Goes through the TyreSize setter. An empty string fails the description check, so
            // the size fields are set to zero and null.
            TyreSize = "";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// Sets CreatedDateTime to the current time.
        /// </summary>
        /// <param name="isnew">if setting a new tyre</param>
        public Tyre(bool isnew) : this()
        {
            // Only this constructor and the copy constructor set a creation time. A deserialized
            // tyre has a null CreatedDateTime.
            createdDateTime = DateTime.UtcNow;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// </summary>
        /// <param name="tyre">A tyre instance which contains all required settings</param>
        public Tyre(Tyre tyre)
        {
            createdDateTime = DateTime.UtcNow;
            // Copies through the property setters. Size-derived fields such as width, rim and
            // construction are parsed again from the copied size, not copied directly.
            Copy(tyre);
        }

        #endregion Constructors

        #region Properties

        #region Public Properties
        internal static bool HasImperialUnit => FormatOptions.Instance.Speed.Units == SpeedUnit.Mph;
        /// <summary>
        /// Gets the CreatedDateTime.
        /// </summary>
        /// <value>
        /// CreatedDateTime.
        /// </value>
        [JsonIgnore]
        public DateTime? CreatedDateTime
        {
            get
            {
                return createdDateTime;
            }
        }

        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        /// <value>
        /// The aspect ratio.
        /// </value>
        [JsonIgnore]
        public uint? AspectRatio
        {
            get => aspectRatio;
            set
            {
                aspectRatio = value;
                RaisePropertyChanged(nameof(AspectRatio));
            }
        }

        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        /// <value>
        /// The brand.
        /// </value>
        [JsonProperty]
        public string Brand
        {
            get => brand;
            set
            {
                brand = value;
                RaisePropertyChanged(nameof(Brand));
                RaisePropertyChanged(nameof(CustomLabel));
            }
        }

        /// <summary>
        /// Gets or sets the compound.
        /// </summary>
        /// <value>
        /// The compound.
        /// </value>
        [JsonProperty]
        public string Compound
        {
            get => compound;
            set
            {
                compound = value;
                RaisePropertyChanged(nameof(Compound));
                RaisePropertyChanged(nameof(CustomLabel));
            }
        }

        /// <summary>
        /// Gets or sets the construction.
        /// </summary>
        /// <value>
        /// The construction.
        /// </value>
        [JsonIgnore]
        public TyreConstruction Construction
        {
            get => construction;
            set
            {
                construction = value;
                RaisePropertyChanged(nameof(Construction));
            }
        }

        /// <summary>
        /// Gets the Custom label for the tyre,
        /// if this is not set then it is Tyre Size - First four character of tyre brand - Tread Pattern - Compound
        /// For example
        /// 27.00R49 Xlt A/S B70S 
        /// Note there are two spaces in the above example
        /// </summary>
        /// <value>
        /// The custom label.
        /// </value>
        [JsonProperty]
        public string CustomLabel
        {
            get
            {
                // An explicit label always wins. Otherwise the label is built from size, the first
                // four characters of the brand, then tread and compound, each only if present.
                if (!string.IsNullOrWhiteSpace(customLabel))
                {
                    return customLabel;
                }

                // Size and brand are both required. Without either one the label is empty, and
                // tyres with empty labels compare equal.
                if (!string.IsNullOrWhiteSpace(tyreSize) && !string.IsNullOrWhiteSpace(brand))
                {
                    return string.Format("{0} {1}{2}{3}", tyreSize,
                        brand.Length > 4 ? brand.Substring(0, 4) : brand,
                        string.IsNullOrEmpty(treadPattern) ? "" : " " + treadPattern,
                        string.IsNullOrEmpty(compound) ? "" : " " + compound);
                }

                return string.Empty;
            }

            set
            {
                customLabel = value;
                RaisePropertyChanged(nameof(CustomLabel));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tyre is 2A_LS.
        /// </summary> 
        /// <value>
        /// <c>true</c> if the tyre is 2A_LS; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty]
        public bool Is2A_LS
        {
            get => is2A_LS;
            set
            {
                is2A_LS = value;
                RaisePropertyChanged(nameof(Is2A_LS));
            }
        }

        /// <summary>
        /// Gets or sets the load index.
        /// </summary>
        /// <value>
        /// The load index.
        /// </value>
        [JsonProperty]
        public uint? LoadIndex
        {
            get => loadIndex;
            set
            {
                loadIndex = value;
                RaisePropertyChanged(nameof(LoadIndex));
            }
        }

        /// <summary>
        /// Gets or sets the load limit.
        /// </summary>
        /// <value>
        /// The load limit.
        /// </value>
        [JsonProperty]
        public double? LoadLimit
        {
            get => loadLimit;
            set
            {
                loadLimit = value;
                RaisePropertyChanged(nameof(LoadLimit));
                RaisePropertyChanged(nameof(LoadLimit));
            }
        }

        /// <summary>
        /// Gets or sets the max distance per hour.
        /// </summary>
        /// <value>
        /// The max distance per hour.
        /// </value>
        [JsonProperty]
        public double? MaxDistancePerHour
        {
            get => maxDistancePerHour;
            set
            {
                maxDistancePerHour = value;
                RaisePropertyChanged(nameof(MaxDistancePerHour));
            }
        }

        /// <summary>
        /// Gets or sets the maximum speed per hour.
        /// </summary>
        /// <value>
        /// The maximum speed per hour.
        /// </value>
        [JsonProperty]
        public double? MaxSpeedPerHour
        {
            get => maxSpeedPerHour;
            set
            {
                maxSpeedPerHour = value;
                RaisePropertyChanged(nameof(MaxSpeedPerHour));
            }
        }

        /// <summary>
        /// Gets or sets the pressure.
        /// </summary>
        /// <value>
        /// The pressure.
        /// </value>
        [JsonProperty]
        public double? Pressure
        {
            get => pressure;
            set
            {
                pressure = value;
                RaisePropertyChanged(nameof(Pressure));
                RaisePropertyChanged(nameof(LoadLimit));
            }
        }

        /// <summary>
        /// Gets or sets the rim diameter in inches.
        /// </summary>
        /// <value>
        /// The rim diameter.
        /// </value>
        [JsonIgnore]
        public uint RimDiameter
        {
            get => rimDiameter;
            set
            {
                rimDiameter = value;
                RaisePropertyChanged(nameof(RimDiameter));
            }
        }

        /// <summary>
        /// Gets or sets the section width in mm.
        /// </summary>
        /// <value>
        /// The width of the section.
        /// </value>
        [JsonIgnore]
        public double SectionWidth
        {
            get => sectionWidth;
            set
            {
                sectionWidth = value;
                RaisePropertyChanged(nameof(SectionWidth));
            }
        }

        /// <summary>
        /// Gets or sets the speed symbol.
        /// </summary>
        /// <value>
        /// The speed symbol.
        /// </value>
        [JsonProperty]
        public string SpeedSymbol
        {
            get => speedSymbol;
            set
            {
                speedSymbol = value;
                RaisePropertyChanged(nameof(SpeedSymbol));
            }
        }

        /// <summary>
        /// Gets or sets the tread pattern.
        /// </summary>
        /// <value>
        /// The tread pattern.
        /// </value>
        [JsonProperty]
        public string TreadPattern
        {
            get => treadPattern;
            set
            {
                treadPattern = value;
                RaisePropertyChanged(nameof(TreadPattern));
                RaisePropertyChanged(nameof(CustomLabel));
            }
        }

        /// <summary>
        /// Gets or sets the tyre coefficient.
        /// </summary>
        /// <value>
        /// The TkPH coefficient.
        /// </value>
        [JsonProperty]
        public double TkPH
        {
            get => tkPH;
            set
            {
                tkPH = value;
                RaisePropertyChanged(nameof(TkPH));
                RaisePropertyChanged(nameof(TxPH));
            }
        }

        [JsonIgnore]
        public double TxPH
        {
            get
            {
                // The value is always rounded to a whole number. For example, a TkPH of 1000 shown
                // in imperial units gives round(1000 / 1.459) = 685.
                return HasImperialUnit ? Math.Round((tkPH / TmphToTkPhMultiplier)) : Math.Round(tkPH);
            }
            set
            {
                if (HasImperialUnit)
                {
                    // An imperial entry is scaled up to tonne-km per hour before it is stored. For
                    // example, 685 becomes about 999.4.
                    value *= TmphToTkPhMultiplier;
                }
                tkPH = value;
                RaisePropertyChanged(nameof(TxPH));
            }
        }

        /// <summary>
        /// Gets or sets the tyre description.
        /// </summary>
        /// <value>
        /// The tyre description.
        /// </value>
        [JsonProperty]
        public string TyreSize
        {
            get => tyreSize;
            set
            {
                tyreSize = value;
                // The raw value is stored even when invalid, so validation can report it. Derived
                // fields are parsed only from a description that matches.
                if (TyreRegex.CheckDescription(value))
                {
                    RaisePropertyChanged(nameof(TyreSize));
                    var size = TyreRegex.GetSize(value);
                    // A slash marks a metric size such as 46/90R57: width 46 and aspect ratio 90,
                    // the two digits after the slash.
                    if (size.Contains('/'))
                    {
                        SectionWidth = Convert.ToDouble(size.Substring(0, size.IndexOf('/')), System.Globalization.CultureInfo.InvariantCulture);
                        AspectRatio = Convert.ToUInt32(size.Substring(size.IndexOf('/') + 1, 2));
                    }
                    else
                    {
                        // Without a slash, the width is the part before R (radial) or before a
                        // dash (bias). For example, 27.00R49 gives width 27.00, and 33.00-51 gives
                        // width 33.00.
                        SectionWidth = Convert.ToDouble(
                            size.Contains('R') ? size.Substring(0, size.IndexOf('R')) : size.Substring(0, size.IndexOf('-')),
                            System.Globalization.CultureInfo.InvariantCulture);
                        AspectRatio = null;
                    }

                    Construction = size.Contains("R") ? TyreConstruction.Radial : TyreConstruction.Bias;
                    // The rim diameter is every character after R or the dash, so 27.00R49 gives
                    // 49.
                    RimDiameter = Convert.ToUInt32(size.Substring((size.Contains("R") ? size.IndexOf('R') : size.IndexOf('-')) + 1));

                    // The load index and speed symbol are overwritten only when a leading index
                    // and letter are present. Otherwise the earlier values are kept.
                    if (TyreRegex.GetLoadAndSpeed(value, out var loadIndex, out var speedSymbol))
                    {
                        LoadIndex = loadIndex;
                        SpeedSymbol = speedSymbol;
                    }

                    RaisePropertyChanged(nameof(SpeedSymbol));
                }
                else
                {
                    // An invalid size also clears the load limit, load index, speed symbol and
                    // pressure, not just the size-derived fields.
                    SectionWidth = 0;
                    RimDiameter = 0;
                    AspectRatio = null;
                    LoadLimit = null;
                    LoadIndex = null;
                    SpeedSymbol = null;
                    Pressure = null;
                    SpeedSymbol = null;
                }

                RaisePropertyChanged(nameof(CustomLabel));
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        [JsonIgnore]
        public string Error { get; private set; }

        /// <summary>
        /// Gets or sets the error code, set to -1 if any error is found.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        [JsonIgnore]
        public int ErrorCode
        {
            get => errorCode;
            set
            {
                errorCode = value;
                RaisePropertyChanged(nameof(ErrorCode));
            }
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> with the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>A Error Message.</returns>
        public string this[string propertyName]
        {
            get
            {
                string result = null;
                // Each property owns one bit of ErrorCode: brand 1, TxPH 2, size 4, load and
                // pressure 8. Reading the indexer sets or clears that bit, so ErrorCode reflects
                // only the properties the UI has queried.
                var errorCode = 0;
                switch (propertyName)
                {
                    case nameof(Brand):
                        errorCode = 1;
                        result = string.IsNullOrWhiteSpace(Brand) ? "Please enter tyre brand." : null;
                        break;
                    case nameof(TxPH):
                        errorCode = 2;
                        result = TxPH > 0 ? null : "TxPH is not valid.";
                        break;
                    case nameof(TyreSize):
                        errorCode = 4;
                        if (!TyreRegex.CheckDescription(tyreSize))
                        {
                            result = string.Format("Invalid tyre description.  Valid examples are:{0}27.00R49{0}29.5R25{0}33.00-51{0}46/90R57", Environment.NewLine);
                        }

                        break;
                    case "LoadLimit":
                    case "Pressure":
                        errorCode = 8;
                        // Pressure is needed only when a load limit is set. LoadLimit and Pressure
                        // share bit 8, so validating either one updates both.
                        if (LoadLimit.HasValue)
                        {
                            if (!Pressure.HasValue)
                            {
                                result = "Please enter value for pressure at load limit";
                            }
                        }

                        break;
                    default:
                        break;
                }

                if (string.IsNullOrEmpty(result))
                {
                    ErrorCode &= ~errorCode;
                }
                else
                {
                    ErrorCode |= errorCode;
                }
                return result;
            }
        }

        #endregion Public Properties
        #endregion Properties
        #region Operators
        /// <summary>
        /// Equal operator override to account for custom labels. 
        /// </summary>
        /// <param name="tyre1">The tyre1.</param>
        /// <param name="tyre2">The tyre2.</param>
        /// <returns>True or false if tyres are equal.</returns>
        public static bool operator ==(Tyre tyre1, Tyre tyre2)
        {
            // Casting to object avoids calling this operator again. Two nulls compare equal, and
            // one null compares unequal.
            if (((object)tyre1 == null) || ((object)tyre2 == null))
            {
                return object.Equals(tyre1, tyre2);
            }

            return tyre1.Equals(tyre2);
        }

        /// <summary>
        /// Not equal operator override to account for custom labels. 
        /// </summary>
        /// <param name="tyre1">The tyre1.</param>
        /// <param name="tyre2">The tyre2.</param>
        /// <returns>True or false if tyres are equal.</returns>
        public static bool operator !=(Tyre tyre1, Tyre tyre2)
        {
            if (((object)tyre1 == null) || ((object)tyre2 == null))
            {
                return !object.Equals(tyre1, tyre2);
            }

            return !tyre1.Equals(tyre2);
        }
        #endregion Operators

        #region Public Methods
        /// <summary>
        /// Copy's all relevant information from the supplied tyre to this one.
        /// </summary>
        /// <param name="tyre">The tyre to copy.</param>
        public void Copy(Tyre tyre)
        {
            // TyreSize is set first because its setter clears the load limit, load index, speed
            // symbol and pressure on an invalid size. The fields assigned after it then restore
            // the copied values.
            TyreSize = tyre.tyreSize;
            Brand = tyre.brand;
            Compound = tyre.compound;
            Is2A_LS = tyre.is2A_LS;
            LoadIndex = tyre.loadIndex;
            LoadLimit = tyre.loadLimit;
            Pressure = tyre.pressure;
            SpeedSymbol = tyre.speedSymbol;
            // Sets TkPH directly so that imperial display conversion is not applied to the stored
            // value.
            TkPH = tyre.tkPH;
            TreadPattern = tyre.treadPattern;
            CustomLabel = tyre.customLabel;
            MaxDistancePerHour = tyre.maxDistancePerHour;
            MaxSpeedPerHour = tyre.maxSpeedPerHour;
        }
        /// <summary>
        /// Checks equality against a tyre 
        /// </summary>
        /// <param name="other">The tyre to check against.</param>
        /// <returns>True or false if the tyre is equal to the supplied one.</returns>
        public bool Equals(Tyre other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality is only a case-insensitive match of the custom label, or of the generated
            // label when none is set, so different tyres with the same label are equal.
            return CustomLabel.Equals(other.CustomLabel, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks equality against an object, object is checked to see if it is a tyre if it is then the check is run against that tyre.
        /// </summary>
        /// <param name="obj">The object to check against.</param>
        /// <returns>True or false if the object is equal to the tyre supplied.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(obj as Tyre);
        }

        /// <summary>
        /// Ges the hash code.
        /// </summary>
        /// <returns>A hash code.</returns>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(CustomLabel);
        }
        #endregion Public Methods
    }
    internal static class TyreRegex
    {
        private const string LoadIndexAndSpeedRatingRegex = @"((^([0-9]{1,3} *[A-Z] *))|^)";

        private const string PlyRatingRegex = @"(( *[0-9]{2} *[A-Z]{2}$)|$)";

        private const string TyreSizeRegex = @"([0-9]{2,3}(\.|( */ *))[0-9]{1,2} *[R-] *[0-9]{2})";

        /// <summary>
        /// Matches the whole description: an optional leading load index of 1 to 3 digits and a
        /// letter, the size, then an optional two-digit, two-letter ply rating at the end.
        /// </summary>
        private const string TyreDesignationRegex = @"((^([0-9]{1,3} *[A-Z] *))|^)([0-9]{2,3}(\.|( */ *))[0-9]{1,2} *[R-] *[0-9]{2})(( *[0-9]{2} *[A-Z]{2}$)|$)";
        #region Internal Methods
        internal static bool CheckDescription(string description)
        {
            // Throws on a null description, as Regex.Match does not accept null input.
            return System.Text.RegularExpressions.Regex.Match(description, TyreDesignationRegex).Success;
        }

        internal static string GetSize(string description)
        {
            return System.Text.RegularExpressions.Regex.Match(description, TyreSizeRegex).Value.RemoveWhiteSpace();
        }

        internal static bool GetLoadAndSpeed(string description, out uint loadIndex, out string speedRating)
        {
            bool result = false;
            loadIndex = 0;
            speedRating = "";
            var temp = System.Text.RegularExpressions.Regex.Match(description, LoadIndexAndSpeedRatingRegex).Value.RemoveWhiteSpace();
            if (!string.IsNullOrEmpty(temp))
            {
                // The match without whitespace is the load index digits followed by one speed
                // letter. For example, "152 A" becomes "152A", giving index 152 and symbol A.
                loadIndex = Convert.ToUInt32(temp.Substring(0, temp.Length - 1));
                speedRating = temp.Substring(temp.Length - 1);
                result = true;
            }

            return result;
        }

        internal static string GetPlyRating(string description)
        {
            return System.Text.RegularExpressions.Regex.Match(description, PlyRatingRegex).Value.RemoveWhiteSpace();
        }
        #endregion Internal Methods

        private static string RemoveWhiteSpace(this string input)
        {
            // Removes every whitespace character, including the spaces the patterns allow inside a
            // size such as "46 / 90 R 57".
            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
    /// <summary>
    /// Defines weight distribution per axle (axle weights)
    /// </summary>
    public class WeightDistribution : IWeightDistribution
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeightDistribution"/> class
        /// </summary>
        /// <param name="emptyWeightTonnage">The empty weight of the truck.</param>
        /// <param name="loadedWeightTonnage">The loaded weight of the truck.</param>
        /// <param name="frontAxle">The front axle weight distribution.</param>
        /// <param name="rearAxle">The rear axle weight distribution.</param>
        /// <param name="extraAxles">Additional axles; if any.</param>
        public WeightDistribution(double emptyWeightTonnage, double loadedWeightTonnage, IAxle frontAxle, IAxle rearAxle, params IAxle[] extraAxles)
        {
            EmptyWeightTonne = emptyWeightTonnage;
            LoadedWeightTonne = loadedWeightTonnage;
            FrontAxle = frontAxle;
            RearAxle = rearAxle;
            ExtraAxles = extraAxles;
        }

        /// <summary>
        /// Gets the empty weight (tonne) of the vehicle
        /// </summary>
        public double EmptyWeightTonne { get; private set; }

        /// <summary>
        /// Gets loaded weight (tonne) of the vehicle
        /// </summary>
        public double LoadedWeightTonne { get; private set; }

        /// <summary>
        /// Define the front axle
        /// </summary>
        public IAxle FrontAxle { get; private set; }

        /// <summary>
        /// Define the rear axle
        /// </summary>
        public IAxle RearAxle { get; private set; }

        public IAxle[] ExtraAxles { get; private set; }
    }
    /// <summary>
    /// Interface for an object to be used as ambient temperature
    /// </summary>
    public interface IAmbientTemperature
    {
        /// <summary>
        /// Gets the day shift average temperature.
        /// </summary>
        /// <value>
        /// The ambient temperature.
        /// </value>
        /// <remarks>
        /// The new implementation of Ambient temperature is based on 24HR profile. We will continue recording the day shift average and 
        /// night shift average for the night day to avoid the current users having problem with existing reads.
        /// e.g. an IMineReads file or an IMineTest file with ambient temp selected as "Average" will read the recordings from
        /// AverageDayShiftTemperature for the hours defined by StartOfDayShift/StartOfNightShift, as previously.
        /// This interface will then create a new property to calculate ambient temperature based on a 24HR profile 
        /// and then existing class methods calling GetAmbientTemperature will call the new property instead of existing one, that is all.
        /// </remarks>
        double DayShiftAmbientTemperature { get; }

        /// <summary>
        /// Gets the day shift average temperature.
        /// </summary>
        /// <value>
        /// The day shift average temperature.
        /// </value>
        double DayShiftAverageTemperature { get; }

        /// <summary>
        /// Gets the day shift maximum ambient temperature.
        /// </summary>
        /// <value>
        /// The day shift max temperature.
        /// </value>
        /// <remarks>
        /// The new implementation of Ambient temperature is based on 24HR profile.
        /// Max day temp. and night temp. selected by the user will be reported in the Tex CSV exports.
        /// </remarks> 
        double DayShiftMaximumAmbientTemperature { get; }

        /// <summary>
        /// Gets the night shift average ambient temperature.
        /// </summary>
        /// <value>
        /// The night shift average temperature.
        /// </value>

        double NightShiftAverageTemperature { get; }

        /// <summary>
        /// Gets the night shift ambient temperature.
        /// </summary>
        /// <value>
        /// The night shift ambient temperature.
        /// </value>
        double NightShiftAmbientTemperature { get; }

        /// <summary>
        /// Gets the night shift maximum ambient temperature.
        /// </summary>
        /// <value>
        /// The night shift max ambient temperature.
        /// </value>
        double NightShiftMaximumAmbientTemperature { get; }

        /// <summary>
        /// Gets the start of day shift.
        /// </summary>
        /// <value>
        /// The start of day shift.
        /// </value>
        TimeSeconds StartOfDayShift { get; }

        /// <summary>
        /// Gets the start of night shift.
        /// </summary>
        /// <value>
        /// The start of night shift.
        /// </value>
        TimeSeconds StartOfNightShift { get; }

    }
    /// <summary>
    /// Interface defining an axle. Specified percetages are used to calculate axle wgits in V-Mine TxPH
    /// </summary>
    public interface IAxle
    {
        /// <summary>
        /// The empy weight distrubution in percents on the axle
        /// </summary>
        double EmptyWeightDistributionPercentage { get; }

        /// <summary>
        /// The loaded weight distribution in percents on the axle
        /// </summary>
        double LoadedWeightDistributionPercentage { get; }

        /// <summary>
        /// The numbers of wheels on the axle
        /// </summary>
        int WheelsPerAxle { get; }
    }
    public interface IBasicSiteTxPHResult
    {
        /// <summary>
        /// Gets the front axle tx ph.
        /// </summary>
        /// <value>
        /// The front axle tx ph.
        /// </value>
        double FrontAxleTxPH { get; }

        /// <summary>
        /// Gets the rear axle tx ph.
        /// </summary>
        /// <value>
        /// The rear axle tx ph.
        /// </value>
        double RearAxleTxPH { get; }

        /// <summary>
        /// Gets the tx ph for extra axles.
        /// </summary>
        /// <value>
        /// The extra axles tx ph.
        /// </value>
        double[] ExtraAxlesTxPH { get; }
    }
    /// <summary>
    /// Definition of sites and test results that will be extracted for TxPH
    /// </summary>
    public interface IGetTxPHCycles
    {
        /// <summary>
        /// Gets the dump sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The dump sites.
        /// </value>
        IRegionList DumpSites { get; }

        /// <summary>
        /// Gets the load sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The load sites.
        /// </value>
        IRegionList LoadSites { get; }

        /// <summary>
        /// Gets the rest sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The rest sites.
        /// </value>
        IRegionList RestSites { get; }
    }
    /// <summary>
    /// Interface defining the property to check if the vehicle is moving or not
    /// </summary>
    public interface IIsMoving
    {
        /// <summary>
        /// Gets or sets the minimum speed that defines a movement or not
        /// </summary>
        /// <value>
        /// The minimum speed KMH.
        /// </value>
        double MinimumSpeedKmh { get; set; }

        /// <summary>
        /// Determines whether the speed defines a movement, using the <see cref="MinimumSpeedKmh"/> as the minimum speed.
        /// </summary>
        /// <param name="speedKmh">The speed to check.</param>
        /// <returns>
        /// True if the speed defines a movement, othewise false.
        /// </returns>
        bool IsMoving(double speedKmh);
    }
    public interface IRegion
    {
        /// <summary>
        /// Creates a region from the specified points. 
        /// </summary>
        /// <param name="points">The points.</param>
        void CreateRegion(System.Windows.Point[] points);

        /// <summary>
        /// Gets an identifier that is used to identify when a entering and exiting a region.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        string Identifier { get; }

        /// <summary>
        /// Indicates if the specified point is inside region.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>True if inside, otherwise false.</returns>
        bool IsPointInsideRegion(System.Windows.Point point);
    }
    public interface IRegionList
    {
        /// <summary>
        /// Checks if he specified point is inside regions.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>True is inside a region, otherwise False.</returns>
        bool IsPointInsideRegion(System.Windows.Point point);

        /// <summary>
        /// Gets or sets a list of regions.
        /// </summary>
        /// <value>
        /// The regions.
        /// </value>
        System.Collections.Generic.IEnumerable<IRegion> Regions { get; set; }

        IRegion CurrentRegion { get; }
    }
    public interface ITimer
    {
        void Start(uint startTimeMs, uint intervalMs);
        void Stop();
        bool HasExpired(uint timeNowMs);
        bool IsRunning { get; }
    }
    /// <summary>
    /// Configures the minimum speed that defines a movement or not, for each different site.
    /// </summary>
    public interface ITxPHMinimumSpeedConfiguration : IIsMoving
    {
        /// <summary>
        /// Gets or sets the minimum speed that defines a movement from a dump site.
        /// </summary>
        /// <value>
        /// The minimum move from dump speed.
        /// </value>
        double MinimumMoveFromDumpSpeed { get; set; }

        /// <summary>
        /// Gets or sets the minimum speed that defines a movement from a load site.
        /// </summary>
        /// <value>
        /// The minimum move from load speed.
        /// </value>
        double MinimumMoveFromLoadSpeed { get; set; }

        /// <summary>
        /// Gets or sets the minimum speed that defines a movement from a rest site.
        /// </summary>
        /// <value>
        /// The minimum move from rest speed.
        /// </value>
        double MinimumMoveFromRestSpeed { get; set; }
    }
    /// <summary>
    /// Configure the time in ms that is requried for when driving into a site before the event is triggered.
    /// </summary>
    public interface ITxPHTimerConfiguration
    {
        ITimer DumpTimer { get; }

        /// <summary>
        /// Gets or sets the dump timer interval miliseconds.
        /// </summary>
        /// <value>
        /// The dump timer interval miliseconds.
        /// </value>
        uint DumpTimerIntervalmS { get; set; }
        ITimer LoadTimer { get; }

        /// <summary>
        /// Gets or sets the load timer interval miliseconds.
        /// </summary>
        /// <value>
        /// The load timer interval miliseconds.
        /// </value>
        uint LoadTimerIntervalmS { get; set; }
        ITimer RestTimer { get; }

        /// <summary>
        /// Gets or sets the rest timer interval miliseconds.
        /// </summary>
        /// <value>
        /// The rest timer interval miliseconds.
        /// </value>
        uint RestTimerIntervalmS { get; set; }
    }
    public interface ITyreManufacturer
    {
        /// <summary>
        /// Gets or sets the tyre manufacturer name :
        /// Possible values: "Bridgestone" and "Michelin"
        /// </summary>
        string Name { get; set; }
    }
    public interface IWeightDistribution
    {
        /// <summary>
        /// Gets the gross vehicle weight in empty state (tonne).
        /// </summary>
        /// <value>
        /// The empty weight tonne.
        /// </value>
        double EmptyWeightTonne { get; }

        /// <summary>
        /// Gets the gross vehicle weight in loaded state (tonne).
        /// </summary>
        /// <value>
        /// The loaded weight tonne.
        /// </value>
        double LoadedWeightTonne { get; }

        /// <summary>
        /// Gets the front axle.
        /// </summary>
        /// <value>
        /// The front axle.
        /// </value>
        IAxle FrontAxle { get; }

        /// <summary>
        /// Gets the rear axle.
        /// </summary>
        /// <value>
        /// The rear axle.
        /// </value>
        IAxle RearAxle { get; }

        /// <summary>
        /// Gets the axles that are not in the front or rear of the vehicle.
        /// </summary>
        /// <value>
        /// Zero or more additional axles.
        /// </value>
        IAxle[] ExtraAxles { get; }
    }
}
