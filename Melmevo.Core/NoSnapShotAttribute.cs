using System;

namespace Melmevo.Core
{
    /// <summary>
    /// Marks a property that is left out when a snapshot of the settings is taken.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NoSnapShotAttribute : Attribute
    {
    }
}
