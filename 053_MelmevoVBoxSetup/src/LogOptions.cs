/*
 * Holds a unit's logging settings for the setup screen: log rate, serial output rate, stop-log
 * delay, log condition and up to several advanced logging slots. Setters raise change
 * notifications, refresh a one-line Summary and call optional callbacks supplied by the outer
 * setup. The short constructor builds a fixed list of log rates plus a millisecond view of them.
 * The full constructor filters rates by unit type and default rate, and can load advanced logging
 * slots. The public *PropertyHasChanged methods take a changed property name and write the
 * matching values into caller-owned EEPROM fields passed by ref. The current LogRate and the
 * capability flags decide which serial output rates are offered, and the SerialOutputRate getter
 * coerces the stored rate into that list.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;

    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Eeprom;
    using Melmevo.VBox.Setup.Properties;

    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    public partial class LogOptions : BasePropertyChanged, ISummary
    {
        #region fields

        /// <summary>
        /// Backing list for AdvancedLogOptions, created on first read of that property. A slot's
        /// position in this list is also its bit position in the AdvancedLoggingUsage masks kept on
        /// CAN channels, so slots must not be reordered.
        /// </summary>
        private ObservableCollection<AdvancedLoggingChannel> advancedLogOptions;

        /// <summary>
        ///   Stores whether user log rate can be changed or not
        /// </summary>
        private bool logRateEnabled = true;

        /// <summary>
        /// Callback run after SerialOutputRate really changes. It is null in the short constructor
        /// and is invoked with ?. so null is allowed.
        /// </summary>
        private Action calculateSerialUsage;

        /// <summary>
        ///   Stores callback provided by outer setup to perform specific checks
        ///   See: <see cref="LogRateEnabled" />
        /// </summary>
        private Action checkLogEnabledStatus;

        /// <summary>
        /// Only IsActive is read, in GetSummary, to append a high speed logging line.
        /// </summary>
        private IHighSpeedLogging highSpeedLogging;

        /// <summary>
        ///   Backing field for <see cref="LogChannelUsagePercent" />
        /// </summary>
        private double logChannelUsagePercent;

        /// <summary>
        /// Backing field for LogCondition. The short constructor writes it directly from
        /// gpsMinimumSpeed, so no change events fire there.
        /// </summary>
        private LogCondition logCondition;

        /// <summary>
        /// Holds the log rate. LogRate and LogRateMilliSeconds are converted into each other by
        /// plain casts of the underlying value, so the two enums have to share numeric values for
        /// the same rate.
        /// </summary>
        private LogRate logRate;
        /// <summary>
        /// Last value accepted by the LogRateMilliSeconds setter. The getter ignores this field and
        /// derives its result from LogRate instead.
        /// </summary>
        private LogRateMilliSeconds logRateMilliSeconds;

        /// <summary>
        ///   Backing field for <see cref="SerialDataUsagePercent" />
        /// </summary>
        private double serialDataUsagePercent;

        /// <summary>
        /// Stored serial rate. Reading SerialOutputRate can overwrite this field when the value is
        /// no longer offered for the current log rate.
        /// </summary>
        private SerialOutputRate serialOutputRate;

        /// <summary>
        /// Warning text rebuilt on every read of SerialOutputRate. It is empty unless the rate is
        /// 100 Hz or 50 Hz.
        /// </summary>
        private string serialRateWarningMessage;

        /// <summary>
        /// Channel source for advanced logging. Its AvailableChannels[0] fills slots that are not
        /// in use. The full constructor dereferences it, so it must not be null there.
        /// </summary>
        private IStandardChannels standardChannels;
        /// <summary>
        /// The raw stop-log delay. The property reports ZeroSeconds while logging is continuous,
        /// but this value is kept, so it returns when the condition changes back.
        /// </summary>
        private StopLogDelay stopLogDelay;

        /// <summary>
        ///   Stores whether Log option supports stop log delay.
        /// </summary>
        private bool supportsStopLogDelay;

        /// <summary>
        /// Numeric unit type code. It is compared against fixed codes to set the serial capability
        /// flags and the 2 Hz and 0.5 Hz log rate options, and it is used to look up the module's
        /// GPS lockout flag.
        /// </summary>
        private short unitType;

        /// <summary>
        /// True only for unit types 60 and 107. On those units the serial rate byte gets bit 128
        /// instead of bit 1.
        /// </summary>
        private readonly bool SupportsHighPrecisionPositionMessage;

        /// <summary>
        /// When true, AvailableSerialOutputRates may offer serial rates faster than the current log
        /// rate, limited by the three flags below.
        /// </summary>
        private readonly bool LogRateIndependantOfSerialRate;

        /// <summary>
        /// The 100/50/20 Hz serial flags are set only by the full constructor, and only when
        /// logRateIndependantOfSerialRate is true. In every other case they stay false.
        /// </summary>
        private readonly bool SupportsOneHundredHzSerial;

        private readonly bool SupportsFiftyHzSerial;

        private readonly bool SupportsTwentyHzSerial;

        #endregion

        #region constructors

        /// <summary>
        /// Short form used with the millisecond rate list. It creates no commands, keeps no
        /// channels or callbacks, leaves stop-log delay unsupported and never filters rates by
        /// DefaultLogRate. AddAdvancedLogCondition and RemoveAdvancedLogCondition stay null.
        /// </summary>
        public LogOptions(short unitType, LogRate defaultLogRate, LogRate logRateHz, ushort gpsMinimumSpeed)
        {
            this.SupportsHighPrecisionPositionMessage = unitType == 60 || unitType == 107;
            // Ten hertz serial is tied to unit types 39, 41, 48 and 58. The two-and-one hertz flag
            // on the next line adds unit type 62 to those.
            this.SupportsTenHzSerial = unitType == 39 || unitType == 41 || unitType == 48 || unitType == 58;
            this.SupportsTwoAndOneHzSerial = this.SupportsTenHzSerial || unitType == 62;
            // A fixed list from 10 Hz downwards, kept in this order for the rate selector,
            // independent of the unit's default rate.
            List<LogRate> distinctLogRates = new List<LogRate>
            {
                LogRate.TenHz,
                LogRate.FiveHz,
                LogRate.ThreePointThreeHz,
                LogRate.TwoPointFiveHz,
                LogRate.TwoHz,
                LogRate.OnePointSixSevenHz,
                LogRate.OnePointFourTwoNineHz,
                LogRate.OnePointTwoFiveHz,
                LogRate.OnePointOneOneOneHz,
                LogRate.OneHz,
                LogRate.ZeroPointFiveHz,
                LogRate.ZeroPointThreeThreeThreeHz,
                LogRate.ZeroPointTwoFiveHz,
                LogRate.ZeroPointTwoHz,
                LogRate.ZeroPointOneSixSevenHz,
                LogRate.ZeroPointOneFourThreeHz,
                LogRate.ZeroPointOneTwoFiveHz,
                LogRate.ZeroPointOneOneOneHz,
                LogRate.ZeroPointOneHz,
                LogRate.ZeroPointZeroFiveHz,
                LogRate.ZeroPointZeroThreeThreeHz,
                LogRate.ZeroPointZeroTwoFiveHz,
                LogRate.ZeroPointZeroTwoHz,
                LogRate.ZeroPointZeroOneSevenHz
            };
            this.AvailableLogRates = new ReadOnlyCollection<LogRate>(distinctLogRates);

            List<LogRateMilliSeconds> distinctLogRateMilliSeconds = new List<LogRateMilliSeconds>();
            // Every defined LogRateMilliSeconds value goes in, in the order Enum.GetValues returns
            // them, which is sorted by underlying value.
            foreach (LogRateMilliSeconds logRateMilliSecond in (LogRateMilliSeconds[]) Enum.GetValues(typeof(LogRateMilliSeconds)))
            {
                distinctLogRateMilliSeconds.Add(logRateMilliSecond);
            }

            // A non-null list here is what marks this instance as millisecond mode for the
            // LogRateMilliSeconds getter and setter and for the LogRate setter's dispatcher
            // callback.
            this.AvailableLogRateMilliSeconds = new ReadOnlyCollection<LogRateMilliSeconds>(distinctLogRateMilliSeconds);

            #region Basic init

            this.unitType = unitType;

            this.AllowsStoppingOfGpsEngine = this.SetAllowsStoppingOfGpsEngine(this.unitType);

            this.DefaultLogRate = defaultLogRate;

            // Writes the field, not the property, so the IMU check, the dispatcher notifications
            // and the Summary refresh are all skipped during construction.
            this.logRate = logRateHz;

            // The same underlying value is reinterpreted as the millisecond enum. See the note on
            // the logRate field.
            this.logRateMilliSeconds = (LogRateMilliSeconds)logRateHz;

            // Advanced logging and stop-log delay are off in this mode, and the callbacks stay
            // null, so later setters skip them.
            this.SupportsAdvancedLogging = false;
            this.checkLogEnabledStatus = null;
            this.calculateSerialUsage = null;
            this.supportsStopLogDelay = false;

            #endregion

            #region LogCondition init

            // A minimum speed of 0 means Continuously. Any other value, such as 25, means
            // OnlyWhenMoving. The actual speed is not kept.
            this.logCondition = 0 == gpsMinimumSpeed ? LogCondition.Continuously : LogCondition.OnlyWhenMoving;

            #endregion
        }

        /// <summary>
        /// When true, and IsImuIntegrationEnabled returns true, the LogRate setter replaces any
        /// rate other than DefaultLogRate with the default and shows a message.
        /// </summary>
        public bool ImuRequiredDefultLogRate { get; set; } = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="LogOptions" /> class.
        /// </summary>
        /// <param name="unitType">
        /// The unit type.
        /// </param>
        /// <param name="defaultLogRate">
        /// Default log rate for this firmware
        /// </param>
        /// <param name="logRateHz">
        /// Current log rate setting
        /// </param>
        /// <param name="serialUpdateRate">
        /// SerialOutputRate setting
        /// </param>
        /// <param name="stopLoggingdelay">
        /// Value in seconds, of log stop delay
        /// </param>
        /// <param name="gpsMinimumSpeed">
        /// The GPS minimum speed setting
        /// </param>
        /// <param name="advancedLoggingSettings">
        /// List of advanced logging setting Channel , Condition, Value
        /// </param>
        /// <param name="standardChannels">
        /// standardChannels - this must not be null.
        /// </param>
        /// <param name="checkLogEnabledStatus">
        /// Callback to perform validation in outer setup
        /// </param>
        /// <param name="calculateSerialUsage">
        /// Callback to allow for re-calculation of serial usage statistics when serial output rate is changed
        /// </param>
        /// <param name="logRateIndependantOfSerialRate">Indicates that log frequency does not depend on serial output frequency</param>
        public LogOptions(
            short unitType,
            LogRate defaultLogRate,
            LogRate logRateHz,
            SerialOutputRate serialUpdateRate,
            byte stopLoggingdelay,
            ushort gpsMinimumSpeed,
            List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)> advancedLoggingSettings,
            IStandardChannels standardChannels,
            Action checkLogEnabledStatus,
            Action calculateSerialUsage,
            bool logRateIndependantOfSerialRate = false)
        {
            // Serial capability follows the default log rate in steps. A 100 Hz default enables
            // 100, 50 and 20 Hz serial. A 50 Hz default enables 50 and 20 Hz. A 20 Hz default
            // enables 20 Hz only. Any other default leaves all three off.
            this.LogRateIndependantOfSerialRate = logRateIndependantOfSerialRate;
            if (logRateIndependantOfSerialRate)
            {
                if (defaultLogRate == LogRate.OneHundredHz)
                {
                    this.SupportsOneHundredHzSerial = true;
                    this.SupportsFiftyHzSerial = true;
                    this.SupportsTwentyHzSerial = true;
                }

                if (defaultLogRate == LogRate.FiftyHz)
                {
                    this.SupportsFiftyHzSerial = true;
                    this.SupportsTwentyHzSerial = true;
                }

                if (defaultLogRate == LogRate.TwentyHz)
                {
                    this.SupportsTwentyHzSerial = true;
                }
            }

            this.SupportsHighPrecisionPositionMessage = unitType == 60 || unitType == 107;
            this.unitType = unitType;
            // Must run after unitType is stored, because the module lookup uses the field.
            this.AllowsStoppingOfGpsEngine = this.SetAllowsStoppingOfGpsEngine(this.unitType);
            this.SupportsTenHzSerial = unitType == 39 || unitType == 41 || unitType == 48 || unitType == 58;
            this.SupportsTwoAndOneHzSerial = this.SupportsTenHzSerial || unitType == 62;

            this.DefaultLogRate = defaultLogRate;
            // Goes through the LogRate setter. If logRateHz differs from the field's default
            // value, this queues a dispatcher callback, so Application.Current must exist.
            // IsImuIntegrationEnabled is still null here, so the IMU override cannot apply yet.
            this.LogRate = logRateHz;
            this.supportsStopLogDelay = true;

            // Offers each LogRate whose underlying value is at or above DefaultLogRate's. Of
            // those, 100, 50, 20, 10, 5 and 1 Hz are always kept. 2 Hz is kept for unit types 2
            // and 16 or with two-and-one serial support. 0.5 Hz is kept only for unit types 2 and
            // 16. Every other rate is dropped.
            List<LogRate> distinctLogRates = new List<LogRate>();
            foreach (LogRate rate in Enum.GetValues(typeof(LogRate)))
            {
                if (rate >= this.DefaultLogRate)
                {
                    if ((rate == LogRate.OneHundredHz) ||
                        (rate == LogRate.FiftyHz) ||
                        (rate == LogRate.TwentyHz) ||
                        (rate == LogRate.TenHz) ||
                        (rate == LogRate.FiveHz) ||
                        (rate == LogRate.OneHz))
                    {
                        distinctLogRates.Add(rate);
                    }
                    else if (rate == LogRate.TwoHz)
                    {
                        if ((this.unitType == 2) ||
                            (this.unitType == 16) ||
                            (this.SupportsTwoAndOneHzSerial))
                        {
                            distinctLogRates.Add(rate);
                        }
                    }
                    else if (rate == LogRate.ZeroPointFiveHz)
                    {
                        if ((this.unitType == 2) ||
                            (this.unitType == 16))
                        {
                            distinctLogRates.Add(rate);
                        }
                    }
                }
            }

            this.AvailableLogRates = new ReadOnlyCollection<LogRate>(distinctLogRates);
            // Null marks full mode. LogRateMilliSeconds then returns null and ignores writes.
            this.AvailableLogRateMilliSeconds = null;
            this.checkLogEnabledStatus = checkLogEnabledStatus;
            this.standardChannels = standardChannels;
            // Assigned before calculateSerialUsage is stored on a later line, so the setter's
            // callback is still null and does not run during construction.
            this.SerialOutputRate = serialUpdateRate;
            // A byte that matches a defined StopLogDelay value is used as is. Any other byte falls
            // back to ZeroSeconds.
            this.StopLogDelay = Enum.IsDefined(typeof(StopLogDelay), (int)stopLoggingdelay) ? (StopLogDelay)stopLoggingdelay : Setup.StopLogDelay.ZeroSeconds;
            this.calculateSerialUsage = calculateSerialUsage;

            // Any non-null list, even an empty one, turns advanced logging on. When advanced
            // logging is on, gpsMinimumSpeed is ignored and the condition is derived from the
            // slots instead.
            this.SupportsAdvancedLogging = advancedLoggingSettings != null;

            if (this.SupportsAdvancedLogging)
            {
                // When the channel source has no list, no slots are built and LogCondition keeps
                // its default value.
                if (standardChannels.AvailableChannels != null)
                {
                    this.ConfigureLogOptions(advancedLoggingSettings);
                }
            }
            else
            {
                this.LogCondition = 0 == gpsMinimumSpeed ? LogCondition.Continuously : LogCondition.OnlyWhenMoving;
            }

            // Commands exist only for instances built by this constructor.
            this.AddAdvancedLogCondition = new MelmevoCommand(this.ExecuteAddAdvancedLogCondition, this.CanAddAdvancedLogCondition);
            this.RemoveAdvancedLogCondition = new MelmevoCommand(this.ExecuteRemoveAdvancedLogCondition, this.CanRemoveAdvancedLogCondition);
            // Cleared last so the instance starts unmodified. Only the conversion methods and
            // SetIsModified set it again.
            this.IsModified = false;
        }
        #endregion

        #region properties

        public ICommand AddAdvancedLogCondition { get; private set; }

        public ICommand RemoveAdvancedLogCondition { get; private set; }

        /// <summary>
        /// Derived from LogCondition. The LogCondition setter raises this name too, so bindings
        /// refresh together.
        /// </summary>
        public bool AdvancedLoggingEnabled => this.LogCondition == LogCondition.Advanced;

        public ObservableCollection<AdvancedLoggingChannel> AdvancedLogOptions
        {
            get
            {
                // Created on first read, so this getter never returns null.
                return this.advancedLogOptions ?? (this.advancedLogOptions = new ObservableCollection<AdvancedLoggingChannel>());
            }
            set
            {
                // Only replacing the whole list raises a change. Adding or editing entries relies
                // on the collection's own events or on explicit raises elsewhere.
                if (!ReferenceEquals(this.advancedLogOptions, value))
                {
                    this.advancedLogOptions = value;
                    this.RaisePropertyChanged("AdvancedLogOptions");
                }
            }
        }

        /// <summary>
        /// Null for instances built with the full constructor.
        /// </summary>
        public ReadOnlyCollection<LogRateMilliSeconds> AvailableLogRateMilliSeconds
        {
            get;
            private set;
        }

        /// <summary>
        ///   Gets AvailableLogRates.
        /// </summary>
        public ReadOnlyCollection<LogRate> AvailableLogRates
        {
            get;
            private set;
        }

        /// <summary>
        ///   Gets AvailableSerialRates.
        /// </summary>
        public ReadOnlyCollection<SerialOutputRate> AvailableSerialOutputRates
        {
            // Rebuilt on every read from LogRate and the capability flags. If the GPS engine
            // cannot be stopped, or LogRate is not one of the cases below, nothing is added and
            // the result is null. Example: unit type 39 at a 20 Hz log rate, not independent,
            // yields 20, 10, 5, one-or-two and 0.5 Hz.
            get
            {
                List<SerialOutputRate> available = new List<SerialOutputRate>();

                if (this.AllowsStoppingOfGpsEngine)
                {
                    switch (this.LogRate)
                    {
                        // 100 Hz logging offers these four serial rates whatever the capability
                        // flags are.
                        case LogRate.OneHundredHz:
                            available.Add(SerialOutputRate.OneHundredHertz);
                            available.Add(SerialOutputRate.FiftyHertz);
                            available.Add(SerialOutputRate.TwentyHertz);
                            available.Add(SerialOutputRate.FiveHertz);
                            break;

                        case LogRate.FiftyHz:
                            // At 50 Hz, 100 Hz serial is offered only in independent mode with a
                            // 100 Hz default. 50, 20 and 5 Hz are always offered.
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }
                            }

                            available.Add(SerialOutputRate.FiftyHertz);
                            available.Add(SerialOutputRate.TwentyHertz);
                            available.Add(SerialOutputRate.FiveHertz);

                            break;

                        case LogRate.TwentyHz:
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }

                                if (this.SupportsFiftyHzSerial)
                                {
                                    available.Add(SerialOutputRate.FiftyHertz);
                                }
                            }

                            available.Add(SerialOutputRate.TwentyHertz);

                            if (this.SupportsTenHzSerial)
                            {
                                available.Add(SerialOutputRate.TenHertz);
                            }

                            available.Add(SerialOutputRate.FiveHertz);

                            if (this.SupportsTwoAndOneHzSerial)
                            {
                                available.Add(SerialOutputRate.OneOrTwoHertz);
                                available.Add(SerialOutputRate.ZeroPointFiveHertz);
                            }

                            break;

                        case LogRate.TenHz:
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }

                                if (this.SupportsFiftyHzSerial)
                                {
                                    available.Add(SerialOutputRate.FiftyHertz);
                                }

                                if (this.SupportsTwentyHzSerial)
                                {
                                    available.Add(SerialOutputRate.TwentyHertz);
                                }
                            }

                            if (this.SupportsTenHzSerial)
                            {
                                available.Add(SerialOutputRate.TenHertz);
                            }

                            available.Add(SerialOutputRate.FiveHertz);

                            if (this.SupportsTwoAndOneHzSerial)
                            {
                                available.Add(SerialOutputRate.OneOrTwoHertz);
                                available.Add(SerialOutputRate.ZeroPointFiveHertz);
                            }

                            break;

                        // At 5 Hz, faster serial rates need independent mode and their flag. The
                        // list then adds 5 Hz, and 0.5 Hz with two-and-one support, but no
                        // one-or-two option.
                        case LogRate.FiveHz:
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }

                                if (this.SupportsFiftyHzSerial)
                                {
                                    available.Add(SerialOutputRate.FiftyHertz);
                                }

                                if (this.SupportsTwentyHzSerial)
                                {
                                    available.Add(SerialOutputRate.TwentyHertz);
                                }

                                if (this.SupportsTenHzSerial)
                                {
                                    available.Add(SerialOutputRate.TenHertz);
                                }
                            }

                            if (this.AllowsStoppingOfGpsEngine)
                            {
                                available.Add(SerialOutputRate.FiveHertz);
                            }

                            if (this.SupportsTwoAndOneHzSerial)
                            {
                                available.Add(SerialOutputRate.ZeroPointFiveHertz);
                            }

                            break;

                        // At 2 Hz without independent mode, the only choices are one-or-two and
                        // 0.5 Hz, and only with two-and-one support. Otherwise the list is empty
                        // and the result is null.
                        case LogRate.TwoHz:
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }

                                if (this.SupportsFiftyHzSerial)
                                {
                                    available.Add(SerialOutputRate.FiftyHertz);
                                }

                                if (this.SupportsTwentyHzSerial)
                                {
                                    available.Add(SerialOutputRate.TwentyHertz);
                                }

                                if (this.SupportsTenHzSerial)
                                {
                                    available.Add(SerialOutputRate.TenHertz);
                                }

                                if (this.AllowsStoppingOfGpsEngine)
                                {
                                    available.Add(SerialOutputRate.FiveHertz);
                                }
                            }


                            if (this.SupportsTwoAndOneHzSerial)
                            {
                                available.Add(SerialOutputRate.OneOrTwoHertz);
                                available.Add(SerialOutputRate.ZeroPointFiveHertz);
                            }

                            break;
                        // At 1 Hz, the one-or-two option needs independent mode, while 0.5 Hz
                        // needs only two-and-one support.
                        case LogRate.OneHz:
                            if (this.LogRateIndependantOfSerialRate)
                            {
                                if (this.SupportsOneHundredHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneHundredHertz);
                                }

                                if (this.SupportsFiftyHzSerial)
                                {
                                    available.Add(SerialOutputRate.FiftyHertz);
                                }

                                if (this.SupportsTwentyHzSerial)
                                {
                                    available.Add(SerialOutputRate.TwentyHertz);
                                }

                                if (this.SupportsTenHzSerial)
                                {
                                    available.Add(SerialOutputRate.TenHertz);
                                }

                                if (this.AllowsStoppingOfGpsEngine)
                                {
                                    available.Add(SerialOutputRate.FiveHertz);
                                }

                                if (this.SupportsTwoAndOneHzSerial)
                                {
                                    available.Add(SerialOutputRate.OneOrTwoHertz);
                                }
                            }

                            if (this.SupportsTwoAndOneHzSerial)
                            {
                                available.Add(SerialOutputRate.ZeroPointFiveHertz);
                            }

                            break;
                    }
                }

                // An empty list is reported as null rather than an empty collection. The
                // SerialOutputRate getter checks for this.
                return available.Count <= 0 ? null : new ReadOnlyCollection<SerialOutputRate>(available);
            }
        }
        /// <summary>
        ///   Gets or sets DefaultLogRate.
        /// </summary>
        public LogRate DefaultLogRate
        {
            // Set once by each constructor. It bounds the full constructor's rate list and is the
            // value the IMU rule forces.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the High Speed Logging setting.
        /// </summary>
        public IHighSpeedLogging HighSpeedLogging
        {
            get => this.highSpeedLogging;
            // There is no equality check, so every assignment raises a change and rebuilds the
            // summary.
            set
            {
                this.highSpeedLogging = value;
                this.RaisePropertyChanged("HighSpeedLogging");
                this.Summary.Content = this.GetSummary();
            }
        }

        /// <summary>
        ///   Data usage for the Log channel
        /// </summary>
        public double LogChannelUsagePercent
        {
            get
            {
                // The getter drops the fraction with an int cast, so a stored 42.7 reads as 42,
                // while the field keeps the full value.
                return (int)this.logChannelUsagePercent;
            }

            set
            {
                this.logChannelUsagePercent = value;
                this.RaisePropertyChanged("LogChannelUsagePercent");

                // When this property changes it is because the user has made a change which

                // may affect the Stop Log Delay settings.
                CommandHelper.RefreshCommands();
            }
        }

        /// <summary>
        ///   Gets or sets LogCondition.
        /// </summary>
        public LogCondition LogCondition
        {
            // Stop-log delay, advanced-logging state and slot visibility are all computed from the
            // condition, so their names are raised here as well.
            get => this.logCondition;
            set
            {
                if (this.logCondition != value)
                {
                    this.logCondition = value;
                    this.RaisePropertyChanged("LogCondition");
                    this.RaisePropertyChanged("AdvancedLoggingEnabled");
                    this.RaisePropertyChanged("StopLogDelayIsEnabled");
                    this.RaisePropertyChanged("StopLogDelay");
                    this.RaisePropertyChanged("AdvancedLogOptions");
                    this.Summary.Content = this.GetSummary();
                }
            }
        }

        /// <summary>
        ///   Gets or sets LogRate.
        /// </summary>
        public LogRate LogRate
        {
            // Ignored when the value is unchanged or LogRateEnabled is false, but the summary is
            // rebuilt in every case.
            get => this.logRate;
            set
            {
                if (this.logRate != value && this.LogRateEnabled)
                {
                    if (value != this.DefaultLogRate &&
                        this.ImuRequiredDefultLogRate == true && this.IsImuIntegrationEnabled != null && this.IsImuIntegrationEnabled.Invoke() == true)
                    {
                        // Vbox is dereferenced here, so it has to be set before this path runs.
                        // The message is given 10000 divided by the default rate's underlying
                        // value, using integer division.
                        Vbox.ShowMessageBoxAlwaysOnTop(string.Format(BaseModulesResources.ImuFilterLogRateMessage, 10000 / (int)this.DefaultLogRate), BaseModulesResources.Information, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                        value = this.DefaultLogRate;
                    }

                    // The field is updated at once, but the notifications below run later on the
                    // UI dispatcher. The lambda captures the final value, so after an IMU override
                    // it carries the default rate.
                    this.logRate = value;

                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.RaisePropertyChanged("LogRate");
                        this.RaisePropertyChanged("AvailableSerialOutputRates");
                        this.RaisePropertyChanged("SerialOutputRate");
                        this.checkLogEnabledStatus?.Invoke();
                        if (this.AvailableLogRateMilliSeconds != null)
                        {
                            // Going back through LogRateMilliSeconds ends here: that setter
                            // assigns LogRate again, which now equals the field and changes
                            // nothing.
                            this.LogRateMilliSeconds = (LogRateMilliSeconds)value;
                        }
                    }));
                }

                this.Summary.Content = this.GetSummary();
            }
        }

        /// <summary>
        ///   Gets or sets LogRateEnabled.
        /// </summary>
        public bool LogRateEnabled
        {
            get => this.logRateEnabled;
            // There is no equality check, so each write raises a change. Turning this off makes
            // the LogRate setter ignore new values.
            set
            {
                this.logRateEnabled = value;
                this.RaisePropertyChanged("LogRateEnabled");
            }
        }

        public LogRateMilliSeconds? LogRateMilliSeconds
        {
            // Read from LogRate by cast, not from the field, so it reports the actual rate even if
            // a later LogRate write was refused.
            get
            {
                if (this.AvailableLogRateMilliSeconds == null)
                {
                    return null;
                }

                return (LogRateMilliSeconds)this.LogRate;
            }

            set
            {
                // Null values and full-mode instances are ignored.
                if (this.AvailableLogRateMilliSeconds != null && value != null)
                {
                    if (value != this.logRateMilliSeconds)
                    {
                        this.logRateMilliSeconds = value.Value;
                        this.RaisePropertyChanged("LogRateMilliSeconds");
                        // Routed through LogRate so the LogRateEnabled gate and the IMU rule also
                        // apply to millisecond selections.
                        this.LogRate = (LogRate)value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Display text: the default rate's localised name, a space, then a resource suffix.
        /// </summary>
        public string NormalOperationLogRate => this.DefaultLogRate.LocalisedString() + " " + BaseModulesResources.LogRateNormalOperation;

        /// <summary>
        ///   Data usage for the serial port
        /// </summary>
        public double SerialDataUsagePercent
        {
            get
            {
                // Truncated to a whole number in the same way as LogChannelUsagePercent.
                return (int)this.serialDataUsagePercent;
            }

            set
            {
                this.serialDataUsagePercent = value;
                this.RaisePropertyChanged("SerialDataUsagePercent");

                // When this property changes it is because the user has made a change which

                // may affect the Stop Log Delay settings.
                CommandHelper.RefreshCommands();
            }
        }

        /// <summary>
        ///   Gets or sets SerialUpdateRate.
        /// </summary>
        public SerialOutputRate SerialOutputRate
        {
            // This read has side effects. If the stored rate is not in the current available list,
            // it is replaced by the first entry without raising a change or calling
            // calculateSerialUsage. Example: stored 10 Hz at a 50 Hz log rate, not independent,
            // becomes 50 Hz. The warning message is rebuilt and its change raised on every read.
            get
            {
                SerialOutputRate rtn = this.serialOutputRate;
                if (this.AvailableSerialOutputRates != null)
                {
                    List<SerialOutputRate> available = new List<SerialOutputRate>(this.AvailableSerialOutputRates);
                    if (available.Count > 0)
                    {
                        if (!available.Contains(rtn))
                        {
                            this.serialOutputRate = available[0];
                            rtn = this.serialOutputRate;
                        }
                    }
                }

                string frequency = BaseModulesResources.SerialOutputWarningMessage + Environment.NewLine;

                // Switches on the field after the coercion above, so the warning always matches
                // the rate returned.
                switch (this.serialOutputRate)
                {
                    case SerialOutputRate.OneHundredHertz:
                        frequency += BaseModulesResources.SerialOutput100HzWarningMessage;
                        break;

                    case SerialOutputRate.FiftyHertz:
                        frequency += BaseModulesResources.SerialOutput50HzWarningMessage;
                        break;

                    default:
                        frequency = string.Empty;
                        break;
                }

                this.SerialRateWarningMessage = frequency;
                return rtn;
            }

            set
            {
                // The usage callback runs only on a real change. A rate coerced by the getter does
                // not trigger it.
                if (this.serialOutputRate != value)
                {
                    this.serialOutputRate = value;
                    this.RaisePropertyChanged("SerialOutputRate");
                    this.calculateSerialUsage?.Invoke();
                }
            }
        }

        /// <summary>
        /// String representation of the warning when using a high serial output rate
        /// </summary>
        public string SerialRateWarningMessage
        {
            get
            {
                return this.serialRateWarningMessage;
            }

            set
            {
                this.serialRateWarningMessage = value;
                this.RaisePropertyChanged("SerialRateWarningMessage");
            }
        }

        /// <summary>
        /// The content stays empty until the first GetSummary call from a setter or UpdateSummary.
        /// </summary>
        public Summary Summary { get; private set; } = new Summary(BaseModulesResources.Logging, string.Empty, null);

        public StopLogDelay StopLogDelay
        {
            get
            {
                // Continuous logging always reports zero delay, whatever value is stored.
                if (!this.StopLogDelayIsEnabled)
                {
                    return Setup.StopLogDelay.ZeroSeconds;
                }

                return this.stopLogDelay;
            }

            set
            {
                if (this.stopLogDelay != value)
                {
                    this.stopLogDelay = value;
                    this.RaisePropertyChanged("StopLogDelay");
                }
            }
        }

        /// <summary>
        ///   Gets a value indicating whether Stop Log Delay option is applicable.
        /// </summary>
        public bool StopLogDelayIsEnabled => this.LogCondition != LogCondition.Continuously;

        public void UpdateSummary()
        {
            this.Summary.Content = this.GetSummary();
        }

        /// <summary>
        /// Joins the localised rate and condition with ", ". The condition text is lower-cased,
        /// then its first letter is capitalised, and a full stop is appended. Active high speed
        /// logging adds a second line.
        /// </summary>
        private string GetSummary()
        {
            string returnValue = string.Join(
                ", ",
                this.LogRate.LocalisedString(),
                this.LogCondition.LocalisedString().ToLower().FirstLetterToUpperCase()) + ".";

            if (this.highSpeedLogging?.IsActive == true)
            {
                returnValue += Environment.NewLine + BaseModulesResources.HighSpeedLoggingSummary;
            }

            return returnValue;
        }

        /// <summary>
        ///   Gets a value indicating whether SupportsAdvancedLogging.
        /// </summary>
        public bool SupportsAdvancedLogging
        {
            get;
            private set;
        }

        /// <summary>
        ///   Gets or sets SupportsStopLogDelay.
        /// </summary>
        public bool SupportsStopLogDelay
        {
            // True only for instances from the full constructor. Nothing else changes it.
            get
            {
                return this.supportsStopLogDelay;
            }

            private set
            {
                this.supportsStopLogDelay = value;
            }
        }
        /// <summary>
        ///   Gets or sets the owning module instance.
        /// </summary>
        public MelmevoGpsModule Vbox { get; set; }

        /// <summary>
        /// Set by PropertyHasChanged, LogOptionPropertyHasChanged and SetIsModified, and cleared
        /// only at the end of the full constructor. PropertyHasChangedVBoxII does not set it.
        /// </summary>
        internal bool IsModified
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a function to query the Imu integration status.
        /// </summary>
        public Func<bool> IsImuIntegrationEnabled { get; set; }

        #endregion

        #region properties to be refactored

        /// <summary>
        ///   Gets a value indicating whether the GPS engine is able to be disabled.
        /// </summary>
        private bool AllowsStoppingOfGpsEngine
        {
            // Computed once per constructor from the module list. When it is false, no serial
            // rates are offered at all.
            get;
            set;
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the firmware supports 10Hz Serial Output
        /// </summary>
        private bool SupportsTenHzSerial
        {
            get;
            set;
        }

        private bool SupportsTwoAndOneHzSerial
        {
            get;
            set;
        }
        #endregion

        #region Conversion methods
        /// <summary>
        /// Rebuilds the slots from stored settings, then infers the condition. Each slot's channel
        /// gets a single usage bit: slot 0 gets 1, slot 1 gets 2, slot 2 gets 4. Unused slots are
        /// bound to the first available channel. The used slots then form a bitmask. No used slot
        /// means Continuously, slots 0 and 2 used give 5 and mean Advanced, and 1 is handled as a
        /// special case.
        /// </summary>
        public void ConfigureLogOptions(List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)> advancedLoggingSettings)
        {
            // Clear any previous settings
            if (this.AdvancedLoggingEnabled)
            {
                // Existing slots are reset to not used before the list is cleared, but only while
                // the condition is Advanced.
                foreach (AdvancedLoggingChannel advancedChannel in this.AdvancedLogOptions)
                {
                    advancedChannel.Condition = (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel;
                    advancedChannel.Channel = AvailableChannel.NotUsed;
                }
            }

            this.AdvancedLogOptions.Clear();

            int index = 1;
            foreach ((AvailableChannel Channel, AdvancedLogCondition Condition, float Value) in advancedLoggingSettings)
            {
                // An unused slot is bound to the first available channel, and that channel still
                // receives this slot's usage bit below.
                AvailableChannel availableChannel = Condition == (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel ? this.standardChannels.AvailableChannels[0] : Channel;

                this.AdvancedLogOptions.Add(new AdvancedLoggingChannel(availableChannel, Condition, Value, this.standardChannels));

                availableChannel.SetAdvancedLoggingUsage((AdvancedLoggingUsage)index);
                // The flag doubles per slot, so slot n carries 1 << n. This matches the bit
                // LogOptionPropertyHasChanged sets for the same slot.
                index <<= 1;
            }

            var channelBitmask = 0;
            for (var i = 0; i < this.AdvancedLogOptions.Count; i++)
            {
                if (this.AdvancedLogOptions[i].Condition != (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel)
                {
                    // Bit i is set for each slot whose condition is not the not-used marker.
                    channelBitmask |= 1 << i;
                }
            }

            switch (channelBitmask)
            {
                case 0:
                    this.LogCondition = LogCondition.Continuously;
                    break;

                case 1:
                    this.LogCondition = LogCondition.Advanced;

                    if (this.AdvancedLogOptions[0].Condition == AdvancedLogCondition.GreaterThanOrEqual)
                    {
                        if (this.AdvancedLogOptions[0].Channel.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort>)
                        {
                            if (Maths.Compare(this.advancedLogOptions[0].Value, (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour, 0.00001f) == 0
                                || Maths.Compare(this.advancedLogOptions[0].Value, 0.5f, 0.00001f) == 0)
                            {
                                this.LogCondition = LogCondition.OnlyWhenMoving;
                            }
                        }
                        else if (Maths.Compare(this.advancedLogOptions[0].Value, (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour, 0.00001f) == 0)
                        {
                            this.LogCondition = LogCondition.OnlyWhenMoving;
                        }
                    }

                    // This final assignment decides the single-slot case. Greater-than-or-equal
                    // with a value equal to MinimumGpsSpeedKilometresPerHour, within 0.00001,
                    // means OnlyWhenMoving. Anything else means Advanced. Each LogCondition
                    // assignment runs the setter and raises its events.
                    this.LogCondition = (this.AdvancedLogOptions[0].Condition == AdvancedLogCondition.GreaterThanOrEqual
                                         && Maths.Compare(
                                                this.advancedLogOptions[0].Value,
                                                (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour,
                                                0.00001f)
                                         == 0)
                                            ? LogCondition.OnlyWhenMoving
                                            : LogCondition.Advanced;

                    break;

                default:
                    this.LogCondition = LogCondition.Advanced;
                    break;
            }
        }

        /// <summary>
        /// Updates the serial config data according to property that has changed
        /// </summary>
        /// <param name="availableChannels">
        /// The available channels.
        /// </param>
        /// <param name="gpsSpeed">
        /// The Array of Bytes containing min speed
        /// </param>
        /// <param name="serialUpdateRate">
        /// The Byte containing updated settings
        /// </param>
        /// <param name="stopLoggingDelay">
        /// The Byte containing updated settings
        /// </param>
        /// <param name="e">
        /// An instance containing event data.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Unknown Property
        /// </exception>
        public void PropertyHasChanged(ObservableCollection<AvailableChannel> availableChannels, ref byte[] gpsSpeed, ref byte serialUpdateRate, ref byte stopLoggingDelay, PropertyChangedEventArgs e)
        {
            // Writes the EEPROM field for the property named in e and sets IsModified afterwards.
            // Names in the no-op group change nothing but still set IsModified. Any other name
            // throws ArgumentException before the flag is set.
            switch (e.PropertyName)
            {
                case "LogRate":
                    string stringSerialBytes;

                    // The rate's underlying value is divided by 10000 and formatted with two
                    // decimals. An underlying value of 1000 gives "0.10", whose ASCII bytes go
                    // into gpsSpeed[0] to gpsSpeed[3]. gpsSpeed must hold at least five bytes.
                    double hertzToDouble = (int)this.LogRate / 10000d;
                    stringSerialBytes = hertzToDouble.ToString("0.00");

                    ASCIIEncoding encoder = new ASCIIEncoding();
                    byte[] dataToWrite = encoder.GetBytes(stringSerialBytes);

                    for (int i = 0; i < dataToWrite.Length; i++)
                    {
                        gpsSpeed[i] = dataToWrite[i];
                    }

                    // Blank the last character to remove any unused values in eeprom
                    gpsSpeed[4] = 0;
                    break;

                case "StopLogDelay":
                    stopLoggingDelay = (byte)this.StopLogDelay;
                    break;

                case "SerialOutputRate":
                    // The serial byte is the rate value with bit 0 set, so a value of 4 becomes 5.
                    // On high-precision units the next line replaces this with the value ORed with
                    // 128, giving 132, and bit 0 is not forced.
                    serialUpdateRate = (byte)((byte)this.SerialOutputRate | 1);
                    if (this.SupportsHighPrecisionPositionMessage)
                    {
                        serialUpdateRate = (byte)((byte)this.SerialOutputRate | 128);
                    }

                    break;

                // Every slot is reset to the first available channel, marked not used and given 0.
                // Continuous and Advanced leave them blank. OnlyWhenMoving then fills slot 0.
                // availableChannels must be non-empty, and OnlyWhenMoving needs at least one slot.
                case "LogCondition":
                    if (this.SupportsAdvancedLogging)
                    {
                        foreach (AdvancedLoggingChannel logChannel in this.AdvancedLogOptions)
                        {
                            logChannel.Channel = availableChannels[0];
                            logChannel.Condition = (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel;
                            logChannel.Value = 0.0f;
                        }

                        switch (this.LogCondition)
                        {
                            case LogCondition.Continuously:
                                break;

                            case LogCondition.Advanced:
                                break;

                            case LogCondition.OnlyWhenMoving:

                                // Find the Speed standard channel
                                foreach (AvailableChannel ac in availableChannels)
                                {
                                    // The first standard channel whose name equals the localised
                                    // Speed text becomes slot 0's channel. If none matches, all
                                    // slots stay unused.
                                    if (ac.Channel is StandardChannel stdChannel)
                                    {
                                        if (string.Equals(BaseModulesResources.Speed, stdChannel.Name))
                                        {
                                            this.AdvancedLogOptions[0].Channel = ac;
                                            this.AdvancedLogOptions[0].Condition = AdvancedLogCondition.GreaterThanOrEqual;
                                            // The same greater-than-or-equal rule with the minimum
                                            // GPS speed that ConfigureLogOptions recognises as
                                            // OnlyWhenMoving, so a reload restores this condition.
                                            this.AdvancedLogOptions[0].Value = (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                                            break;
                                        }
                                    }
                                }

                                break;

                            default:
                                throw new ArgumentException("Unrecognised LogCondition value - " + e.PropertyName);
                        }
                    }

                    break;

                case "Summary":
                case "HighSpeedLogging":
                case "AdvancedLogOptions":
                case "AdvancedLoggingEnabled":
                case "LogChannelUsagePercent":
                case "SerialDataUsagePercent":
                case "StopLogDelayIsEnabled":
                case "AvailableSerialOutputRates":
                case "LogRateEnabled":
                case "SerialRateWarningMessage":
                    // Nothing to do here - Summary & HighSpeedLogging are for the setup only
                    // AdvancedLogOptions are properties of this class
                    // AdvancedLoggingEnabled has no side effects
                    // LogChannelUsagePercent and SerialDataUsagePercent have no side effects
                    break;

                default:
                    throw new ArgumentException("Unrecognised property name in class LogOptions - " + e.PropertyName);
            }

            this.IsModified = true;
        }

        /// <summary>
        /// Byte layout for another unit family. The same property names map to a skip count, a
        /// serial rate code, the stop delay and a minimum speed. Unknown names throw
        /// ArgumentException. This method does not set IsModified.
        /// </summary>
        public void PropertyHasChangedVBoxII(ref byte skipCount, ref byte serialRate, ref byte stopLoggingDelay, ref ushort gpsMinimumSpeed, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LogRate":
                    // Each skip count is 20 divided by the rate in hertz, minus one. For example,
                    // 10 Hz gives 1 and 0.5 Hz gives 39. Any rate outside these cases gives 0.
                    switch (this.LogRate)
                    {
                        case LogRate.TenHz:
                            skipCount = 1;
                            break;
                        case LogRate.FiveHz:
                            skipCount = 3;
                            break;
                        case LogRate.TwoHz:
                            skipCount = 9;
                            break;
                        case LogRate.OneHz:
                            skipCount = 19;
                            break;
                        case LogRate.ZeroPointFiveHz:
                            skipCount = 39;
                            break;
                        default:
                            skipCount = 0;
                            break;
                    }

                    break;

                case "StopLogDelay":
                    stopLoggingDelay = (byte)this.StopLogDelay;
                    break;

                case "SerialOutputRate":
                    // Only 5 Hz serial writes 24. Every other rate writes 16.
                    serialRate = this.SerialOutputRate == SerialOutputRate.FiveHertz ? (byte)24 : (byte)16;
                    break;

                case "LogCondition":
                    // OnlyWhenMoving stores 25 and every other condition stores 0, which is the
                    // same zero test the constructors use when reading the value back.
                    gpsMinimumSpeed = this.LogCondition == LogCondition.OnlyWhenMoving ? (ushort)25 : (ushort)0;
                    break;
                // The position of default does not matter in C#. The names listed after it still
                // fall through to break.
                default:
                    throw new ArgumentException("Unrecognised property name in class LogOptions - " + e.PropertyName);
                case "Summary":
                case "HighSpeedLogging":
                case "SerialRateWarningMessage":
                case "AdvancedLogOptions":
                case "AdvancedLoggingEnabled":
                case "LogChannelUsagePercent":
                case "SerialDataUsagePercent":
                case "StopLogDelayIsEnabled":
                case "AvailableSerialOutputRates":
                case "LogRateEnabled":
                    break;
            }
        }

        /// <summary>
        /// Updates the serial config data according to property that has changed
        /// </summary>
        /// <param name="logOption">
        /// The logOption.
        /// </param>
        /// <param name="advancedLoggingSettings">AdvancedLoggingFilterDefinition</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The logOption provided is not in the AdvancedLogOptions ObservableCollection
        /// </exception>
        public void LogOptionPropertyHasChanged(
            AdvancedLoggingChannel logOption,
            ref AdvancedLoggingFilterDefinition[] advancedLoggingSettings)
        {
            // Syncs one advanced slot into the EEPROM array. It first updates the slot's usage bit
            // on the newly chosen CAN channel. It then clears stale bits on the old channel, or on
            // the new one if there is no old CAN channel. Last, it writes index, condition and
            // value into advancedLoggingSettings at the same position.
            CanModuleChannel logChannel = null;
            int channelIndex = this.AdvancedLogOptions.IndexOf(logOption);

            if (channelIndex == -1)
            {
                // A slot that is not in AdvancedLogOptions has no position in the EEPROM array, so
                // it is refused.
                throw new ArgumentOutOfRangeException(
                    "logOption",
                    "LogOptions.PropertyHasChanged - AdvancedLoggingChannel logOption is not part of the ObservableCollection AdvancedLogOptions");
            }

            // Save the log channel that has been modified
            if (logOption.Channel.Channel is CanModuleChannel channel)
            {
                // The slot's bit is 1 << index. For slot 2 that is 4, which is cleared for a
                // not-used condition and set otherwise.
                logChannel = channel;

                // If we have selected NotUsed, then turn off the advanced logging flag for this channel
                if (logOption.Condition == (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel)
                {
                    logChannel.AdvancedLoggingUsage = (AdvancedLoggingUsage)((int)logChannel.AdvancedLoggingUsage & ~(1 << channelIndex));
                }
                else
                {
                    logChannel.AdvancedLoggingUsage = (AdvancedLoggingUsage)((int)logChannel.AdvancedLoggingUsage | (1 << channelIndex));
                }
            }

            // Pairs the k-th value returned by Enum.GetValues with slot k-1, skipping the first
            // value. This relies on the usage enum listing its per-slot flags in slot order after
            // its first value.
            AdvancedLoggingUsage[] usagesAllowed = (AdvancedLoggingUsage[])Enum.GetValues(typeof(AdvancedLoggingUsage));

            // Both passes apply the same rule, and a bit already cleared stays cleared, so the
            // second pass removes nothing new.
            for (var sweeps = 0; sweeps < 2; sweeps++)
            {
                // Get the legacy channel before we modified it
                if (logOption.OldChannel != null && logOption.OldChannel.Channel is CanModuleChannel canChanne)
                {
                    logChannel = canChanne;
                }

                // for the last swapped channel - only operate over the previous values - if UsageContinuous is set then there is a problem - so lets fix it.
                if (logChannel != null && (logChannel.AdvancedLoggingUsage != AdvancedLoggingUsage.None))
                {
                    var channelsToClean = (AdvancedLoggingUsage[])Enum.GetValues(typeof(AdvancedLoggingUsage));

                    for (int advancedLoggingUsage = 1; advancedLoggingUsage < channelsToClean.Length; advancedLoggingUsage++)
                    {
                        // Only bits that are fully set are examined. A set bit is cleared when its
                        // slot now holds some other non-null channel.
                        if ((logChannel.AdvancedLoggingUsage & usagesAllowed[advancedLoggingUsage]) == usagesAllowed[advancedLoggingUsage])
                        {
                            // A usage bit is dropped only when the slot it points to now holds a
                            // different channel. Bits for slots that still hold this channel
                            // are kept.
                            if (this.AdvancedLogOptions[advancedLoggingUsage - 1].Channel.Channel != null &&
                                !(this.AdvancedLogOptions[advancedLoggingUsage - 1].Channel.Channel is CanModuleChannel canModuleChannel &&
                                canModuleChannel == logChannel))
                            {
                                logChannel.AdvancedLoggingUsage = (AdvancedLoggingUsage)((int)logChannel.AdvancedLoggingUsage & ~(int)channelsToClean[advancedLoggingUsage]);
                            }
                        }
                    }
                }
            }

            // Remove references to any modified channels and update references with new index from the available channels list
            advancedLoggingSettings[channelIndex].Channel = logOption.Channel.Index;
            // The condition is stored as its byte value and the value in display units. Speed
            // values are rescaled just below.
            advancedLoggingSettings[channelIndex].Condition = (byte)logOption.Condition;
            advancedLoggingSettings[channelIndex].Value = logOption.Value;

            // For the Speed standard channel, the stored value is multiplied by
            // KilometresPerHourToKnots after the display value has been copied.
            if (logOption.Channel != null)
            {
                if (logOption.Channel.Channel != null)
                {
                    if (logOption.Channel.Channel is StandardChannel c
                        && c.Name == BaseModulesResources.Speed)
                    {
                        // Speed options are appeared in MPH or KilometresPerHour
                        // But it is stored as Knots in EEPROM
                        advancedLoggingSettings[channelIndex].Value *= (float)SpeedConstants.KilometresPerHourToKnots;
                    }
                }
            }

            this.IsModified = true;
        }

        #endregion

        #region methods

        /// <summary>
        /// Set IsModified flag 
        /// </summary>
        public void SetIsModified()
        {
            // Lets callers mark the options as changed when no property conversion has run.
            this.IsModified = true;
        }

        /// <summary>
        /// Only channel indexes are refreshed, one per slot, by looking each slot's channel up
        /// against canConfiguration. Conditions and values are left as they are.
        /// advancedLoggingSettings must have at least as many entries as there are slots.
        /// </summary>
        public void UpdateAdvancedLogConditionsInEeprom(
            CanModuleConfigurationDefinition[] canConfiguration,
            ref AdvancedLoggingFilterDefinition[] advancedLoggingSettings)
        {
            if (this.AdvancedLogOptions != null)
            {
                for (int i = 0; i < this.AdvancedLogOptions.Count; i++)
                {
                    // Remove references to any modified channels and update references with new index from the available channels list
                    advancedLoggingSettings[i].Channel = MelmevoModule.GetAvailableChannelIndex(
                        canConfiguration,
                        this.AdvancedLogOptions[i].Channel);
                }
            }
        }

        internal void Create()
        {
        }

        /// <summary>
        /// Requires Advanced mode and at least one free slot. With no channel parameter that is
        /// enough. With a channel, scanning from the last slot backwards, the first used slot must
        /// be that channel. Example: with A and B used and the third slot free, B is allowed and A
        /// is not. If no slot is used, the result is false.
        /// </summary>
        private bool CanAddAdvancedLogCondition(object param)
        {
            var isEnabled = false;
            if (this.AdvancedLoggingEnabled)
            {
                if (this.advancedLogOptions.FirstOrDefault(c => c.Condition == (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel) != null)
                {
                    if (param is AdvancedLoggingChannel logChannel)
                    {
                        for (int logIndex = this.advancedLogOptions.Count - 1; logIndex >= 0; logIndex--)
                        {
                            if (this.advancedLogOptions[logIndex].Condition != (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel)
                            {
                                if (this.advancedLogOptions[logIndex] != logChannel)
                                {
                                    break;
                                }

                                isEnabled = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isEnabled = true;
                    }
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// In Advanced mode any slot passed as the parameter can be removed. The parameter is not
        /// checked against the list.
        /// </summary>
        private bool CanRemoveAdvancedLogCondition(object param)
        {
            var isEnabled = false;
            if (this.AdvancedLoggingEnabled)
            {
                if (param is AdvancedLoggingChannel)
                {
                    isEnabled = true;
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// Turns the first free slot into a used one by giving it LessThan. Its channel is
        /// unchanged, and the parameter is ignored.
        /// </summary>
        private void ExecuteAddAdvancedLogCondition(object param)
        {
            foreach (AdvancedLoggingChannel item in this.advancedLogOptions.Where(a => a.Condition == (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel))
            {
                item.Condition = AdvancedLogCondition.LessThan;
                this.RaisePropertyChanged("AdvancedLogOptions");
                break;
            }
        }

        /// <summary>
        /// Marks the slot as not used and unbinds its channel. The slot stays in the list, so the
        /// other slots keep their positions.
        /// </summary>
        private void ExecuteRemoveAdvancedLogCondition(object param)
        {
            if (param is AdvancedLoggingChannel channel)
            {
                channel.Condition = (AdvancedLogCondition)IntegerValuesNotUsed.CanChannel;
                channel.Channel = AvailableChannel.NotUsed;
                this.RaisePropertyChanged("AdvancedLogOptions");
            }
        }

        /// <summary>
        /// Only the first module definition with this unit type is checked. It returns false if
        /// that module has the LockoutGps flag, and true if it lacks the flag or no definition
        /// matches.
        /// </summary>
        private bool SetAllowsStoppingOfGpsEngine(short unitType)
        {
            bool allowsStoppingOfGpsEngine = true;

            foreach (ModuleDefinition module in Modules.List.Where(i => i.UnitType == unitType))
            {
                allowsStoppingOfGpsEngine = !((module.ModuleFunctions & ModuleFunctionality.LockoutGps) == ModuleFunctionality.LockoutGps);
                break;
            }

            return allowsStoppingOfGpsEngine;
        }
        #endregion
    }
}
