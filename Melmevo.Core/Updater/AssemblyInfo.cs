using System;
using System.Reflection;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Version details of a plug-in's assembly, as the updater compares them.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            // The informational version may hold a "*" (e.g. "1.2.*"); callers replace it themselves.
            var informational = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute));
            this.Version = informational?.InformationalVersion ?? assembly.GetName().Version.ToString();
        }

        public string Version { get; }
    }
}
