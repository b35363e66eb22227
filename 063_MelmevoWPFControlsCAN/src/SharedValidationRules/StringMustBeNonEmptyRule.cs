using System.Globalization;
using System.Windows.Controls;
using Melmevo.WPF.Controls.CAN.Properties;

namespace Melmevo.WPF.Controls.CAN.SharedValidationRules
{
    /// <summary>
    /// Checks that the supplied <see cref="string"/> is non null and non empty.
    /// </summary>
    internal class StringMustBeNonEmptyRule : ValidationRule
    {
        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="ValidationResult"/> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value as string;
            // Any non-string value becomes null through the "as" cast and therefore fails.
            // Whitespace-only text such as " " passes, because it is not empty.
            return !string.IsNullOrEmpty(strValue) ? new ValidationResult(true, null) : new ValidationResult(false, ErrorMessage);
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; } = Resources.ThisFieldMayNotBeEmpty;
    } // End of class.
} // End of namespace.
