using System.Globalization;
using Melmevo.WPF.Controls.CAN.Properties;

namespace Melmevo.WPF.Controls.CAN.SharedValidationRules
{
    /// <summary>
    /// Checks that a string may only start with alphabetic characters and _.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    class NameStartCharacterRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value as string;
            // Empty input passes here, so an empty name reports only the non-empty rule's error.
            if (string.IsNullOrEmpty(strValue))
            {
                return new System.Windows.Controls.ValidationResult(true, null);
            }

            // Only the first character is checked; digits and spaces are still allowed later. For
            // example, "_a1" passes but "1a" fails.
            if (!(strValue[0] >= 'a' && strValue[0] <= 'z') &&
                !(strValue[0] >= 'A' && strValue[0] <= 'Z') &&
                strValue[0] != '_')
            {
                return new System.Windows.Controls.ValidationResult(false, Resources.NamesMustStartWithAllowedCharacters);
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    } // End of class.
} // End of namespace.
