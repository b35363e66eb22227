/*
 * Lists the comparisons a trigger can use, each tied by its description attribute to a resource
 * key for its display text.
 */
using Melmevo.Core;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Members take implicit values 0 to 16 in declaration order. Immediately is therefore the
    /// default of an unset field, and inserting or reordering members changes the numbers of every
    /// member after it.
    /// </summary>
    public enum TriggerCondition
    {
        [LocalizableDescriptionAttribute("TriggerCondition_Immediately", typeof(Resources))]
        Immediately,

        [LocalizableDescriptionAttribute("TriggerCondition_Equal", typeof(Resources))]
        Equal,

        [LocalizableDescriptionAttribute("TriggerCondition_NotEqual", typeof(Resources))]
        NotEqual,

        [LocalizableDescriptionAttribute("TriggerCondition_GreaterThan", typeof(Resources))]
        GreaterThan,

        [LocalizableDescriptionAttribute("TriggerCondition_LessThan", typeof(Resources))]
        LessThan,

        [LocalizableDescriptionAttribute("TriggerCondition_GreaterThanOrEqual", typeof(Resources))]
        GreaterThanOrEqual,

        [LocalizableDescriptionAttribute("TriggerCondition_LessThanOrEqual", typeof(Resources))]
        LessThanOrEqual,

        /// <summary>
        /// True and False sit between the numeric comparisons and the value-change members, at
        /// values 7 and 8.
        /// </summary>
        [LocalizableDescriptionAttribute("TriggerCondition_True", typeof(Resources))]
        True,

        [LocalizableDescriptionAttribute("TriggerCondition_False", typeof(Resources))]
        False,

        [LocalizableDescriptionAttribute("TriggerCondition_OutsideTolderance", typeof(Resources))]
        OutsideTolerance,

        [LocalizableDescriptionAttribute("TriggerCondition_ValueCrossed", typeof(Resources))]
        ValueCrossed,

        [LocalizableDescriptionAttribute("TriggerCondition_ValueGreaterThanOrEqualAndIncreasing", typeof(Resources))]
        ValueGreaterThanOrEqualAndIncreasing,

        [LocalizableDescriptionAttribute("TriggerCondition_ValueLessThanOrEqualAndDecreasing", typeof(Resources))]
        ValueLessThanOrEqualAndDecreasing,

        /// <summary>
        /// Shares its resource key with ValueGreaterThanOrEqualAndIncreasing, so both show the same
        /// text.
        /// </summary>
        [LocalizableDescriptionAttribute("TriggerCondition_ValueGreaterThanOrEqualAndIncreasing", typeof(Resources))]
        ValueGreaterThanAndIncreasing,

        /// <summary>
        /// Likewise reuses the ValueLessThanOrEqualAndDecreasing key and its text.
        /// </summary>
        [LocalizableDescriptionAttribute("TriggerCondition_ValueLessThanOrEqualAndDecreasing", typeof(Resources))]
        ValueLessThanAndDecreasing,

        [LocalizableDescriptionAttribute("TriggerCondition_ValueIncreasing", typeof(Resources))]
        ValueIncreasing,

        [LocalizableDescriptionAttribute("TriggerCondition_ValueDecreasing", typeof(Resources))]
        ValueDecreasing,
    }
}
