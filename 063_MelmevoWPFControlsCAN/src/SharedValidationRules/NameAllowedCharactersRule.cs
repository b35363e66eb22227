using System.Globalization;
using Melmevo.WPF.Controls.CAN.Properties;

namespace Melmevo.WPF.Controls.CAN.SharedValidationRules
{
    /// <summary>
    /// Checks that a string may only contain alphanumeric and, _ and  ' '.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    class NameAllowedCharactersRule : System.Windows.Controls.ValidationRule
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
            if (string.IsNullOrEmpty(strValue))
            {
                // Null, non-string and empty values pass here. Emptiness is left to
                // StringMustBeNonEmptyRule.
                return new System.Windows.Controls.ValidationResult(true, null);
            }

            foreach (var character in strValue)
            {
                // Only ASCII letters, digits, underscore and space are accepted. Accented or other
                // Unicode letters fail; for example, "Speed_1 kmh" passes but "Tür" fails.
                if (!(character >= 'a' && character <= 'z') &&
                    !(character >= 'A' && character <= 'Z') &&
                    !(character >= '0' && character <= '9') &&
                    character != '_' &&
                    character != ' ')
                {
                    return new System.Windows.Controls.ValidationResult(false, Resources.NamesCanOnlyContainAllowedCharacters);
                }
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    } // End of class.
} // End of namespace.
