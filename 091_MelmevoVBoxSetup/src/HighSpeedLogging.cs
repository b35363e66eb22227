/*
 * Decides whether high-speed logging is allowed and whether it is on, and ties the log-rate
 * setting to that state. Logging is allowed only while the log rate equals its default. The check
 * runs again when the log rate changes or when any internal A2D channel's IsBeingLogged changes.
 */
namespace Melmevo.VBox.Setup
{
    using Utilities;

    public class HighSpeedLogging : BasePropertyChanged, IHighSpeedLogging
    {
        private bool isActive;

        private bool isEnabled;

        private LogOptions logOptions;

        internal HighSpeedLogging(LogOptions loggerOptions, InternalAnalogueToDigital internalA2D, bool active)
        {
            this.logOptions = loggerOptions;
            this.logOptions.PropertyChanged += (s, e) => { if (e.PropertyName == "LogRate") { this.CheckIsEnabled(); } };
            if (internalA2D != null)
            {
                foreach (InternalAnalogueToDigitalChannel channel in internalA2D.Channels)
                {
                    channel.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBeingLogged") { this.CheckIsEnabled(); } };
                }
            }

            // The check runs before IsActive is assigned, so the active value from the constructor
            // is applied only when logging is allowed.
            this.CheckIsEnabled();
            this.IsActive = active;
        }

        public bool IsActive
        {
            get => this.isActive;
            set
            {
                // A request to switch on while logging is not allowed is stored as false, so
                // IsActive is never true while IsEnabled is false.
                this.isActive = this.IsEnabled ? value : false;
                this.RaisePropertyChanged("IsActive");
                // This runs on every assignment, even one that leaves the value unchanged, so
                // LogRateEnabled always ends as the opposite of the stored flag.
                this.logOptions.LogRateEnabled = !this.IsActive;
            }
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
                if (!this.isEnabled)
                {
                    // Turning logging off also goes through the IsActive setter, which sets
                    // LogRateEnabled back to true.
                    this.IsActive = false;
                }
            }
        }

        private void CheckIsEnabled()
        {
            this.IsEnabled = this.logOptions.LogRate == this.logOptions.DefaultLogRate;
        }
    }
}
