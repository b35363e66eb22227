/*
 * Holds the CAN settings of a speed sensor module: input and output baud rates, input and output
 * termination, and the output rate. The identifier and extra-channel settings go straight to the
 * base class, with fixed constants for the other base arguments. The constructor fills the fields
 * directly and raises no notifications. Each public setter stores its value and then notifies
 * twice: once through the base RaisePropertyChanged, then through an optional callback given at
 * construction that also receives the new value.
 */
namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class Vb3iSSVboxCan : VBoxCan
    {
        private ReadOnlyCollection<LogRate> availableOutputRates;
        private DefaultBaudRate inputBaudRate;
        private bool isInputTerminationEnabled;
        private bool isOutputTerminationEnabled;
        private DefaultBaudRate outputBaudRate;
        private LogRate outputRate;

        /// <summary>
        /// Any integer baud rate that is not defined in DefaultBaudRate is replaced by 125 before
        /// the cast, so an out-of-range input never leaves an undefined enum value in the field.
        /// </summary>
        internal Vb3iSSVboxCan(SpeedSensorModule vbox, System.Action<string, object> propertyHasChanged, int inputBaudRate, int outputBaudRate, LogRate outputRate, bool isInputTerminationEnabled, bool isOutputTerminationEnabled, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels, VBoxCanChannel[] extraChannelsInformation)
            : base(vbox, null, null, 0, 16, 0, 0, NumberOfSamples.One, new CanTermination[] { 0 }, 0, default(bool?), default(CanBusConfiguration?), default(int?), false, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, extraChannels, extraChannelsInformation, null)
        {
            // The callback is stored here because the fields below are set directly and fire
            // nothing; only later setter calls use it.
            this.PropertyHasChanged = propertyHasChanged;
            this.inputBaudRate = (DefaultBaudRate)(System.Enum.IsDefined(typeof(DefaultBaudRate), inputBaudRate) ? inputBaudRate : 125);
            this.outputBaudRate = (DefaultBaudRate)(System.Enum.IsDefined(typeof(DefaultBaudRate), outputBaudRate) ? outputBaudRate : 125);
            this.isInputTerminationEnabled = isInputTerminationEnabled;
            this.isOutputTerminationEnabled = isOutputTerminationEnabled;
            // The six selectable output rates are fixed when the object is built and wrapped
            // read-only, so callers cannot add to or remove from the list.
            this.availableOutputRates = new ReadOnlyCollection<LogRate>(new List<LogRate> { LogRate.OneHz, LogRate.TwoHz, LogRate.FiveHz, LogRate.TenHz, LogRate.TwentyHz, LogRate.OneHundredHz });
            // The output rate is stored as given; the constructor does not compare it with the
            // list of available rates.
            this.outputRate = outputRate;
        }

        public ReadOnlyCollection<LogRate> AvailableOutputRates
        {
            get
            {
                return this.availableOutputRates;
            }

            private set
            {
                this.availableOutputRates = value;
            }
        }

        public DefaultBaudRate InputBaudRate
        {
            get
            {
                return this.inputBaudRate;
            }

            // Every setter, this one included, notifies even when the new value equals the old
            // one.
            set
            {
                this.inputBaudRate = value;
                this.RaiseNewPropertyChangedEvent("InputBaudRate", value);
            }
        }

        public bool IsInputTerminationEnabled
        {
            get
            {
                return this.isInputTerminationEnabled;
            }

            set
            {
                this.isInputTerminationEnabled = value;
                this.RaiseNewPropertyChangedEvent("IsInputTerminationEnabled", value);
            }
        }

        public bool IsOutputTerminationEnabled
        {
            get
            {
                return this.isOutputTerminationEnabled;
            }

            set
            {
                this.isOutputTerminationEnabled = value;
                this.RaiseNewPropertyChangedEvent("IsOutputTerminationEnabled", value);
            }
        }

        public DefaultBaudRate OutputBaudRate
        {
            get
            {
                return this.outputBaudRate;
            }

            set
            {
                this.outputBaudRate = value;
                this.RaiseNewPropertyChangedEvent("OutputBaudRate", value);
            }
        }

        public LogRate OutputRate
        {
            get
            {
                return this.outputRate;
            }

            set
            {
                this.outputRate = value;
                this.RaiseNewPropertyChangedEvent("OutputRate", value);
            }
        }

        /// <summary>
        /// May be null; RaiseNewPropertyChangedEvent then skips the callback and only the base
        /// notification fires.
        /// </summary>
        private System.Action<string, object> PropertyHasChanged { get; set; }

        /// <summary>
        /// The base event is raised before the callback, so a listener on the base event sees the
        /// new value first; for example, setting OutputRate to TenHz raises "OutputRate" and then
        /// calls the callback with ("OutputRate", TenHz) boxed as object.
        /// </summary>
        private void RaiseNewPropertyChangedEvent(string propertyName, object newValue)
        {
            this.RaisePropertyChanged(propertyName);
            if (this.PropertyHasChanged != null)
            {
                this.PropertyHasChanged(propertyName, newValue);
            }
        }
    }
}
