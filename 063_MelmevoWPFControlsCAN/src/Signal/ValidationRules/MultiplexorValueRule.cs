/*
 * Requires a multiplexor value while IsMultiplexed is set and passes everything otherwise.
 */
using System.Windows.Controls;
using Melmevo.WPF.Controls.CAN.Properties;

namespace Melmevo.WPF.Controls.CAN.Signal.ValidationRules
{
    class MultiplexorValueRule : ValidationRule
    {
        public bool IsMultiplexed { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (!IsMultiplexed)
            {
                return new ValidationResult(true, null);
            }

            // For a boxed value, "is int?" matches only a boxed int, so null and values of any
            // other type fail.
            if (!(value is int?))
            {
                return new ValidationResult(false, Resources.AMultiplexorValueMustBeSpecified);
            }

            return new ValidationResult(true, null);
        }
    }
}
