/*
 * Controls a high-speed logging switch that can be on only while the logger runs at its default
 * log rate. A change to LogOptions.LogRate or to any internal A/D channel's IsBeingLogged re-runs
 * CheckIsEnabled. Turning IsEnabled off forces IsActive off, and while IsActive is true the log
 * rate control is disabled through LogOptions.LogRateEnabled.
 */
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class VB3iv2HighSpeedLogging : BasePropertyChanged, IHighSpeedLogging
    {
        private bool isActive;
        private bool isEnabled;
        private LogOptions logOptions;

        internal VB3iv2HighSpeedLogging(LogOptions loggerOptions, InternalAnalogueToDigital internalA2D, bool active)
        {
            logOptions = loggerOptions;

            logOptions.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(LogOptions.LogRate))
                {
                    CheckIsEnabled();
                }
            };

            // With a null converter, no channel events are watched.
            if (internalA2D != null)
            {
                foreach (InternalAnalogueToDigitalChannel channel in internalA2D.Channels)
                {
                    channel.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(InternalAnalogueToDigitalChannel.IsBeingLogged))
                        {
                            CheckIsEnabled();
                        }
                    };
                }
            }


            // IsEnabled is evaluated first, so the active value is then applied only when
            // high-speed logging is allowed.
            CheckIsEnabled();
            IsActive = active;
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                // A request to activate is ignored while disabled. Activating locks the log rate
                // setting, and deactivating unlocks it.
                isActive = IsEnabled ? value : false;
                RaisePropertyChanged(nameof(IsActive));
                logOptions.LogRateEnabled = !IsActive;
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));

                // If this becomes false, since it's no longer a supported configuration
                // make sure it is reset to false
                if (!isEnabled)
                {
                    IsActive = false;
                }
            }
        }

        /// <summary>
        /// Example: if LogRate moves away from DefaultLogRate, IsEnabled becomes false, which
        /// clears IsActive and re-enables the rate setting.
        /// </summary>
        private void CheckIsEnabled() => IsEnabled = logOptions.LogRate == logOptions.DefaultLogRate;
    }
}
