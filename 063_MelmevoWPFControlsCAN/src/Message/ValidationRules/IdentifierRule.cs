/*
 * Validates a CAN identifier for a WPF binding: the value must be a boxed int from 0 to 2047, or
 * up to 536870911 when IsExtendedFrameFormat is set. A failure returns the resource message
 * formatted with the maximum in force.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.Message.ValidationRules
{
    internal class IdentifierRule : ValidationRule
    {
        /// <summary>
        /// These are the largest 11-bit and 29-bit values.
        /// </summary>
        private const int MAXIMUM_CAN_IDENTIFIER = 2047;
        private const int MAXIMUM_EXTENDED_FRAME_CAN_IDENTIFIER = 536870911;
        /// <summary>
        /// Set for extended frames, so the 29-bit limit applies; otherwise the 2047 limit applies.
        /// </summary>
        public bool IsExtendedFrameFormat { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any value that is not a boxed int, including a numeric string, becomes null and
            // fails.
            int? nullableValue = value as int?;
            int maximumValue = IsExtendedFrameFormat ? MAXIMUM_EXTENDED_FRAME_CAN_IDENTIFIER : MAXIMUM_CAN_IDENTIFIER;

            if (!nullableValue.HasValue || nullableValue < 0 || nullableValue > maximumValue)
            {
                return new ValidationResult(false, string.Format(Properties.Resources.MessageIdentifierIntegerInRangeRequired, maximumValue));
            }

            return new ValidationResult(true, null);
        }
    }
}
