using System;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Marks a settings property whose change does not make the sessions' results need working out
    /// again (SettingsBase.HasChanged passes over it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NoRescanAttribute : Attribute
    {
    }
}
