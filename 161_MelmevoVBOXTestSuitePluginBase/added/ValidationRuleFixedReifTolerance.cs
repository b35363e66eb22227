using System.Globalization;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Checks a run's status as a session data view shows it (the J2909 brake test's status box):
    /// a status that is missing or empty is reported. The tree gives no tolerance figure of its own
    /// for this rule, so it judges the presence of the status only.
    /// </summary>
    public class ValidationRuleFixedReifTolerance : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return string.IsNullOrWhiteSpace(value?.ToString())
                ? new ValidationResult(false, Properties.Resources.ValidationRuleFixedReifTolerance_NoStatus)
                : ValidationResult.ValidResult;
        }
    }
}
