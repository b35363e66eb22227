/*
 * Validates the multiplexor chosen for a multiplexed signal. When IsMultiplexed is false, any
 * value passes. Otherwise the value must be a CanSignal whose type is Multiplexor.
 */
using System.Windows.Controls;
using Melmevo.DataSource;
using Melmevo.WPF.Controls.CAN.Properties;
using Resources = Melmevo.WPF.Controls.CAN.Properties.Resources;

namespace Melmevo.WPF.Controls.CAN.Signal.ValidationRules
{
    class MultiplexorSignalRule : ValidationRule
    {
        public bool IsMultiplexed { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (!IsMultiplexed)
            {
                return new ValidationResult(true, null);
            }

            // The as-cast gives null for any value that is not a CanSignal, so such values get the
            // same message as an empty selection.
            CanSignal multiplexor = value as CanSignal;

            if (multiplexor == null)
            {
                return new ValidationResult(false, Resources.AMultiplexorMustBeSelected);
            }

            return multiplexor.MultiplexorType != MultiplexorType.Multiplexor ?
                new ValidationResult(false, Resources.TheSelectedSignalIsNotAMultiplexor) :
                new ValidationResult(true, null);
        }
    }
}
