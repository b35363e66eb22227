// Stands in for Caliburn.Micro's marker of a class whose properties carry NotifyOnChangeOf.
using System;

namespace Caliburn.Micro
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HasInterdependentPropertiesAttribute : Attribute
    {
    }
}
