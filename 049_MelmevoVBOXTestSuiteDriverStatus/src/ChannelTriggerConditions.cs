/*
 * Lists the six comparisons a user can pick for trigger and warning channels. Each member's
 * LocalizableDescription names the resource string used as its display text, and
 * BaseSettings.TriggerConditions gathers these into the dictionary of choices. GreaterThanOrEqual
 * is the default pair in BaseSettings.
 */
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest
{
    public enum ChannelTriggerConditions
    {
        [LocalizableDescription(nameof(Properties.Resources.Enum_Equal), typeof(Properties.Resources))]
        Equal,
        [LocalizableDescription(nameof(Properties.Resources.Enum_NotEqual), typeof(Properties.Resources))]

        NotEqual,
        [LocalizableDescription(nameof(Properties.Resources.Enum_GreaterThan), typeof(Properties.Resources))]
        GreaterThan,
        [LocalizableDescription(nameof(Properties.Resources.Enum_LessThan), typeof(Properties.Resources))]
        LessThan,
        [LocalizableDescription(nameof(Properties.Resources.Enum_GreaterThanOrEqual), typeof(Properties.Resources))]

        GreaterThanOrEqual,
        [LocalizableDescription(nameof(Properties.Resources.Enum_LessThanOrEqual), typeof(Properties.Resources))]
        LessThanOrEqual
    }
}
