// Stand-in for the Infralution.Localization.Wpf library (not served), its ResourceEnumConverter:
// a TypeConverter that shows enum values by the resource string named "EnumType_Value".
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Infralution.Localization.Wpf
{
    /// <summary>
    /// Converts enum values to and from the text that a resource table holds for them under the key
    /// "EnumTypeName_ValueName", in the culture asked for; values without an entry use their own name.
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager resourceManager;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            this.resourceManager = resourceManager;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return GetText(value, culture);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (object item in Enum.GetValues(EnumType))
                {
                    if (GetText(item, culture) == text)
                        return item;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>Text of an enum value through the converter that its type declares.</summary>
        public static string ConvertToString(Enum value)
        {
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToString(value);
        }

        private string GetText(object value, CultureInfo culture)
        {
            string name = Enum.GetName(EnumType, value);
            if (name == null)
                return value.ToString();
            string text = resourceManager?.GetString(EnumType.Name + "_" + name, culture ?? CultureInfo.CurrentUICulture);
            return text ?? name;
        }
    }
}
