// Stand-in for the Infralution.Localization.Wpf library (not served), its ResourceEnumConverter:
// the enum localisation converter of stubs/Enumeration.Localization under this library's name.
using System;
using System.Resources;

namespace Infralution.Localization.Wpf
{
    /// <summary>Shows enum values by the resource string named "EnumType_Value" (see the base).</summary>
    public class ResourceEnumConverter : Enumeration.Localization.ResourceEnumConverter
    {
        public ResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type, resourceManager)
        {
        }
    }
}
