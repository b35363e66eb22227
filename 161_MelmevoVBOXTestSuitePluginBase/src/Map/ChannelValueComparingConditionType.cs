#region


using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

#endregion

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    #region Enumerators

    /// <summary>
    ///     The type of Required Value or Tolerance Condition used within the Map Channel Event.
    /// </summary>
    public enum ChannelValueComparingConditionType
    {
        /// <summary>
        ///     Signifies that it should Equal
        /// </summary>
        [LocalizableDescription(nameof(Resources.EqualTo), typeof(Resources))]
        EqualTo = 0,

        /// <summary>
        ///     Signifies that it should not be Equal
        /// </summary>
        [LocalizableDescription(nameof(Resources.NotEqualTo), typeof(Resources))]
        NotEqualTo,

        /// <summary>
        ///     Signifies that it should be GreaterThen
        /// </summary>
        [LocalizableDescription(nameof(Resources.GreaterThan), typeof(Resources))]
        GreaterThan,

        /// <summary>
        ///     Signifies that it should be LessThen
        /// </summary>
        [LocalizableDescription(nameof(Resources.LesserThan), typeof(Resources))]
        LesserThan,

        /// <summary>
        ///     Signifies that it should be GreaterThenOrEqualTo
        /// </summary>
        [LocalizableDescription(nameof(Resources.GreaterThanOrEqualTo), typeof(Resources))]
        GreaterThanOrEqualTo,

        /// <summary>
        ///     Signifies that it should be LessThenOrEqualTo
        /// </summary>
        [LocalizableDescription(nameof(Resources.LesserThanOrEqualTo), typeof(Resources))]
        LesserThanOrEqualTo,

        /// <summary>
        ///     Signifies that the value has to be between a specified range
        /// </summary>
        [LocalizableDescription(nameof(Resources.Between), typeof(Resources))]
        Between
    }

    #endregion
}
