/*
 * Decides whether high-speed logging may be used and whether it is on. It may be enabled only
 * while the log rate equals its default, and this is re-checked whenever LogRate or any analogue
 * channel's IsBeingLogged changes. Turning it on locks the rate setting by clearing
 * LogRateEnabled; turning it off or losing eligibility releases it. PropertyHasChanged reports the
 * state as a 255 or 0 byte.
 */
using Melmevo.Utilities;

#pragma warning disable SA1649 // File name should match first type name

namespace Melmevo.VBox.Setup
{
    public class VB3iHighSpeedLogging : BasePropertyChanged, IHighSpeedLogging
#pragma warning restore SA1649 // File name should match first type name
    {
        private InternalAnalogueToDigital internalAnalogueToDigital;
        private bool isActive;
        private bool isEnabled;
        private LogOptions logOptions;

        internal VB3iHighSpeedLogging(LogOptions logOptions, InternalAnalogueToDigital internalAnalogueToDigital, bool isActive)
        {
            this.logOptions = logOptions;
            this.logOptions.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "LogRate")
                {
                    CheckIsEnabled();
                }
            };

            this.internalAnalogueToDigital = internalAnalogueToDigital;

            foreach (var channel in this.internalAnalogueToDigital.Channels)
            {
                channel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsBeingLogged")
                    {
                        CheckIsEnabled();
                    }
                };
            }

            // This runs before IsActive is assigned, so the stored value is applied only when the
            // rate is the default at this point.
            CheckIsEnabled();
            this.IsActive = isActive;
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                // A request is limited by IsEnabled. Setting true while not enabled stores false,
                // leaves LogRateEnabled true, and still raises the event.
                isActive = IsEnabled ? value : false;
                RaisePropertyChanged(nameof(IsActive));

                this.logOptions.LogRateEnabled = !this.isActive;
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
                if (!isEnabled)
                {
                    // Losing eligibility goes through the IsActive setter, so the rate control is
                    // unlocked too. Becoming enabled again does not restore IsActive.
                    IsActive = false;
                }
            }
        }

        internal void PropertyHasChanged(ref byte isHighSpeedLoggingEnabled) => isHighSpeedLoggingEnabled = IsActive ? (byte)255 : (byte)0;

        private void CheckIsEnabled()
        {
            IsEnabled = logOptions.LogRate == logOptions.DefaultLogRate;
        }
    }
}
