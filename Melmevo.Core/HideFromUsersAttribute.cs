using System;

namespace Melmevo.Core
{
    /// <summary>
    /// Marks an enumeration value that is not offered to users.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideFromUsersAttribute : Attribute
    {
    }
}
