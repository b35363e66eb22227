/*
 * Defines an internal attribute for modules, usable once per module and not inherited, that stores
 * its constructor's integer argument in Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int c)
        {
            Version = c;
        }
    }
}
