namespace Melmevo.TestConditions.Mining
{
    using System;
    using System.ComponentModel;
    using Newtonsoft.Json;
    using Melmevo.DataSource;
    using Melmevo.Utilities;

    /// <summary>
    /// Encapsulates a data structure for tire data.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Tyre : BasePropertyChanged, IDataErrorInfo, IEquatable<Tyre>
    {
        #region Constants

        /// <summary>
        /// Value taken from Bridgestone for Giant Mining Tyres
        /// </summary>
        public const double TmphToTkPhMultiplier = 1.459;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// </summary>
        public Tyre()
        {
            this.TyreSize = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// </summary>
        public Tyre(bool isnew): this()
        {
            // Only this constructor and the copy constructor set the creation time. The default
            // constructor leaves it null.
            this.createdDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tyre"/> class.
        /// </summary>
        /// <param name="tyre">The tyre to copy from.</param>
        public Tyre(Tyre tyre)
        {
            this.createdDateTime = DateTime.UtcNow;
            // Copy goes through the public setters, so TyreSize parsing fills width, rim, aspect
            // ratio and construction again.
            this.Copy(tyre);
        }

        #endregion

        #region Fields

        private DateTime? createdDateTime;

        private uint? aspectRatio;

        private string brand;

        private string compound;

        private TyreConstruction construction;

        private string customLabel;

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

        private int errorCode = 0;

        /// <summary>
        /// Read on each TxPH access, so a change to the speed unit setting changes TxPH without
        /// changing the stored TkPH.
        /// </summary>
        internal static bool HasImperialUnit => FormatOptions.Instance.Speed.Units == SpeedUnit.MilesPerHour;
        [JsonIgnore]
        public DateTime? CreatedDateTime
        {
            get
            {
                return this.createdDateTime;

            }
        }

        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        [JsonIgnore]
        public uint? AspectRatio
        {
            get
            {
                return this.aspectRatio;
            }

            set
            {
                this.aspectRatio = value;
                this.RaisePropertyChanged("AspectRatio");
            }
        }

        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        [JsonProperty]
        public string Brand
        {
            get
            {
                return this.brand;
            }

            set
            {
                this.brand = value;
                this.RaisePropertyChanged("Brand");
                this.RaisePropertyChanged("CustomLabel");
            }
        }

        /// <summary>
        /// Gets or sets the compound.
        /// </summary>
        [JsonProperty]
        public string Compound
        {
            get
            {
                return this.compound;
            }

            set
            {
                this.compound = value;
                this.RaisePropertyChanged("Compound");
                this.RaisePropertyChanged("CustomLabel");
            }
        }

        /// <summary>
        /// Gets or sets the construction.
        /// </summary>
        [JsonIgnore]
        public TyreConstruction Construction
        {
            get
            {
                return this.construction;
            }

            set
            {
                this.construction = value;
                this.RaisePropertyChanged("Construction");
            }
        }

        /// <summary>
        /// Gets or sets the custom label.
        /// </summary>
        [JsonProperty]
        public string CustomLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.customLabel))
                {
                    return this.customLabel;
                }

                if (!string.IsNullOrWhiteSpace(this.tyreSize) && !string.IsNullOrWhiteSpace(this.brand))
                {
                    // The default label is the size, the first four brand characters, then tread
                    // and compound when given, e.g. "27.00R49 Brid XDR".
                    return $"{this.tyreSize} {(this.brand.Length > 4 ? this.brand.Substring(0, 4) : this.brand)}{(string.IsNullOrEmpty(this.treadPattern) ? "" : " " + this.treadPattern)}{(string.IsNullOrEmpty(this.compound) ? "" : " " + this.compound)}";
                }

                return string.Empty;
            }

            set
            {
                this.customLabel = value;
                this.RaisePropertyChanged("CustomLabel");
            }
        }

        /// <summary>
        /// Gets or sets whether the tyre is 2A/LS.
        /// </summary>
        [JsonProperty]
        public bool Is2A_LS
        {
            get
            {
                return this.is2A_LS;
            }

            set
            {
                this.is2A_LS = value;
                this.RaisePropertyChanged("Is2A_LS");
            }
        }

        /// <summary>
        /// Gets or sets the load index.
        /// </summary>
        [JsonProperty]
        public uint? LoadIndex
        {
            get
            {
                return this.loadIndex;
            }

            set
            {
                this.loadIndex = value;
                this.RaisePropertyChanged("LoadIndex");
            }
        }

        /// <summary>
        /// Gets or sets the load limit.
        /// </summary>
        [JsonProperty]
        public double? LoadLimit
        {
            get
            {
                return this.loadLimit;
            }

            set
            {
                this.loadLimit = value;
                this.RaisePropertyChanged("LoadLimit");
                this.RaisePropertyChanged("LoadLimit");
            }
        }

        /// <summary>
        /// Gets or sets the maximum distance per hour.
        /// </summary>
        [JsonProperty]
        public double? MaxDistancePerHour
        {
            get
            {
                return this.maxDistancePerHour;
            }

            set
            {
                this.maxDistancePerHour = value;
                this.RaisePropertyChanged("MaxDistancePerHour");
            }
        }

        /// <summary>
        /// Gets or sets the maximum speed per hour.
        /// </summary>
        [JsonProperty]
        public double? MaxSpeedPerHour
        {
            get
            {
                return this.maxSpeedPerHour;
            }

            set
            {
                this.maxSpeedPerHour = value;
                this.RaisePropertyChanged("MaxSpeedPerHour");
            }
        }

        /// <summary>
        /// Gets or sets the pressure.
        /// </summary>
        [JsonProperty]
        public double? Pressure
        {
            get
            {
                return this.pressure;
            }

            set
            {
                this.pressure = value;
                this.RaisePropertyChanged("Pressure");
                this.RaisePropertyChanged("LoadLimit");
            }
        }
        [JsonIgnore]
        public uint RimDiameter
        {
            get
            {
                return this.rimDiameter;
            }

            set
            {
                this.rimDiameter = value;
                this.RaisePropertyChanged("RimDiameter");
            }
        }
        [JsonIgnore]
        public double SectionWidth
        {
            get
            {
                return this.sectionWidth;
            }

            set
            {
                this.sectionWidth = value;
                this.RaisePropertyChanged("SectionWidth");
            }
        }

        /// <summary>
        /// Gets or sets the speed symbol.
        /// </summary>
        [JsonProperty]
        public string SpeedSymbol
        {
            get
            {
                return this.speedSymbol;
            }

            set
            {
                this.speedSymbol = value;
                this.RaisePropertyChanged("SpeedSymbol");
            }
        }

        /// <summary>
        /// Gets or sets the tread pattern.
        /// </summary>
        [JsonProperty]
        public string TreadPattern
        {
            get
            {
                return this.treadPattern;
            }

            set
            {
                this.treadPattern = value;
                this.RaisePropertyChanged("TreadPattern");
                this.RaisePropertyChanged("CustomLabel");
            }
        }


        /// <summary>
        /// Gets or sets the TKPH in Km/H
        /// </summary>
        [JsonProperty]
        public double TkPH
        {
            get
            {
                return this.tkPH;
            }

            set
            {
                this.tkPH = value;
                this.RaisePropertyChanged("TkPH");
                this.RaisePropertyChanged("TxPH");
            }
        }

        /// <summary>
        /// Gets or sets the TxPH in mi/h or km/h depending on the setting
        /// </summary>
        [JsonIgnore]
        public double TxPH
        {
            get
            {
                if (HasImperialUnit)
                {
                    // Stored TkPH is turned into a miles-based figure by dividing by 1.459 and
                    // rounding to a whole number, e.g. 1459 gives 1000.
                    return Math.Round(tkPH / TmphToTkPhMultiplier, 0);
                }
                else
                {
                    return Math.Round(tkPH, 0);
                }
            }

            set
            {
                if (HasImperialUnit)
                {
                    // Input in miles is turned to km before storing, so tkPH is always kept in km
                    // units.
                    value *= TmphToTkPhMultiplier;
                }

                // Sets the field directly, so there is no TkPH change notification.
                tkPH = value;
                this.RaisePropertyChanged("TxPH");
            }
        }

        /// <summary>
        /// Gets or sets the tire size.
        /// </summary>
        [JsonProperty]
        public string TyreSize
        {
            get
            {
                return this.tyreSize;
            }

            set
            {
                this.tyreSize = value;

                // Setting a valid description parses size fields out of it. Setting an invalid one
                // clears the fields the description controls.
                if (TyreRegex.CheckDescription(value))
                {
                    this.RaisePropertyChanged("TyreSize");
                    var size = TyreRegex.GetSize(value);

                    if (size.Contains('/'))
                    {
                        this.SectionWidth = Convert.ToDouble(size.Substring(0, size.IndexOf('/')), System.Globalization.CultureInfo.InvariantCulture);
                        // Takes only two characters after "/" for the aspect ratio, e.g.
                        // "46/90R57" gives 90.
                        this.AspectRatio = Convert.ToUInt32(size.Substring(size.IndexOf('/') + 1, 2));
                    }
                    else
                    {
                        this.SectionWidth = Convert.ToDouble(size.Contains('R') ? size.Substring(0, size.IndexOf('R')) : size.Substring(0, size.IndexOf('-')), System.Globalization.CultureInfo.InvariantCulture);
                        this.AspectRatio = null;
                    }

                    this.Construction = size.Contains("R") ? TyreConstruction.RadialPacific : TyreConstruction.Radial;
                    // The rim diameter is the digits after "R" or "-", e.g. 57 from "46/90R57".
                    this.RimDiameter = Convert.ToUInt32(size.Substring((size.Contains("R") ? size.IndexOf('R') : size.IndexOf('-')) + 1));
                    uint loadIndex;
                    string speedRating;

                    // The load index and speed symbol are changed only when the description has
                    // ratings. If not, earlier values stay.
                    if (TyreRegex.GetLoadAndSpeed(value, out loadIndex, out speedRating))
                    {
                        this.LoadIndex = loadIndex;
                        this.SpeedSymbol = speedRating;
                     }
                    this.RaisePropertyChanged("SpeedSymbol");
                }
                else
                {
                    this.SectionWidth = 0;
                    this.RimDiameter = 0;
                    this.AspectRatio = null;
                    this.LoadLimit = null;
                    this.LoadIndex = null;
                    this.SpeedSymbol = null;
                    this.Pressure = null;
                    this.SpeedSymbol = null;

                }

                this.RaisePropertyChanged("CustomLabel");
            }
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        [JsonIgnore]
        public string Error { get; private set; }

        [JsonIgnore]
        public int ErrorCode
        {
            get { return errorCode; }
            set
            {
                errorCode = value;
                this.RaisePropertyChanged("ErrorCode");
            }
        }
        #endregion

        public string this[string propertyName]
        {
            get
            {
                // Return error message if any.
                string validationMessage = null;
                // Error groups are bit flags (1, 2, 4, 8) so ErrorCode can hold several failing
                // fields at once.
                int errorGroup = 0;

                switch (propertyName)
                {
                    case "Brand":
                        errorGroup = 1;
                        validationMessage = string.IsNullOrWhiteSpace(this.Brand) ? "Please enter tyre brand." : null;
                        break;
                    case "TxPH":
                        errorGroup = 2;
                        validationMessage = this.TxPH > 0 ? null : "TxPH is not valid.";
                        break;
                    case "TyreSize":
                        errorGroup = 4;
                        validationMessage = TyreRegex.CheckDescription(this.tyreSize) ? null : $"Invalid tyre description.  Valid examples are:{Environment.NewLine}27.00R49{Environment.NewLine}29.5R25{Environment.NewLine}33.00-51{Environment.NewLine}46/90R57";
                        break;
                    case "LoadLimit":
                    case "Pressure":
                        errorGroup = 8;
                        // A load limit needs a pressure. Either field name checks the same rule.
                        validationMessage = this.LoadLimit.HasValue && !this.Pressure.HasValue ? "Please enter value for pressure at load limit" : null;
                        break;
                }

                // Update the error code if there's an error, otherwise remove the error code.
                if (string.IsNullOrEmpty(validationMessage))
                {
                    // Reading a property's validation also sets or clears its bit in ErrorCode, so
                    // reading changes state.
                    this.ErrorCode &= ~errorGroup;
                }
                else
                {
                    this.ErrorCode |= errorGroup;
                }

                return validationMessage;
        }
        }

        #region Methods
        public bool Equals(Tyre other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality compares the displayed label, ignoring case, so two tyres with the same
            // size and brand prefix match.
            return this.CustomLabel.Equals(other.CustomLabel, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return this.Equals(obj as Tyre);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.CustomLabel);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Tyre" /> has reference equality with this instance.
        /// </summary>
        /// <param name="tyre1">The <see cref="Tyre" /> to compare with this instance.</param>
        /// <param name="tyre2">The <see cref="Tyre" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Tyre" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(Tyre tyre1, Tyre tyre2)
        {
            // The object casts stop this operator from calling itself when checking for null.
            if ((object)tyre1 == null || (object)tyre2 == null)
            {
                return Object.Equals(tyre1, tyre2);
            }
            return tyre1.Equals(tyre2);

        }

        /// <summary>
        /// Determines whether the specified <see cref="Tyre" /> does not have reference equality with this instance.
        /// </summary>
        /// <param name="tyre1">The <see cref="Tyre" /> to compare with this instance.</param>
        /// <param name="tyre2">The <see cref="Tyre" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the <see cref="Tyre" /> is not equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Tyre tyre1, Tyre tyre2)
        {
            if ((object)tyre1 == null || (object)tyre2 == null)
            {
                return !Object.Equals(tyre1, tyre2);
            }
            return !tyre1.Equals(tyre2);
        }

        /// <summary>
        /// Copies the specified tyre object.
        /// </summary>
        /// <param name="tyre">The tyre.</param>
        public void Copy(Tyre tyre)
        {
            // TyreSize is copied first because its setter clears load index, pressure and speed
            // symbol when the size is invalid. The lines after then restore them.
            this.TyreSize = tyre.tyreSize;
            this.Brand = tyre.brand;
            this.Compound = tyre.compound;
            this.Is2A_LS = tyre.is2A_LS;
            this.LoadIndex = tyre.loadIndex;
            this.LoadLimit = tyre.loadLimit;
            this.Pressure = tyre.pressure;
            this.SpeedSymbol = tyre.speedSymbol;
            this.TkPH = tyre.tkPH;
            this.TreadPattern = tyre.treadPattern;
            this.CustomLabel = tyre.customLabel;
            this.MaxDistancePerHour = tyre.maxDistancePerHour;
            this.MaxSpeedPerHour = tyre.maxSpeedPerHour;
        }

        #endregion
    }
}
