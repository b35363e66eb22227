/*
 * Lists condition kinds, each with a resource key for its display text.
 */
using Melmevo.Core;

namespace Melmevo.TestConditions
{
    public enum ConditionType
    {
        [LocalizableDescriptionAttribute("ConditionType_EndOfAcceleration", typeof(Resources))]
        EndOfAcceleration,
    }
}
