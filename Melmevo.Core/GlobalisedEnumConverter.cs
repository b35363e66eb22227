using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Melmevo.Core
{
    /// <summary>
    /// Converts enumeration values to and from the text held for them in a resource table, under the
    /// key "EnumTypeName_ValueName" in the culture asked for; a value without an entry shows its name.
    /// </summary>
    public class GlobalisedEnumConverter : EnumConverter
    {
        private readonly ResourceManager resourceManager;

        public GlobalisedEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            this.resourceManager = resourceManager;
        }

        /// <summary>
        /// Text of an enumeration value through the converter its type declares.
        /// </summary>
        public static string ConvertToString(Enum value)
        {
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToString(value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetText(value, culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (object item in Enum.GetValues(EnumType))
                {
                    if (GetText(item, culture) == text)
                    {
                        return item;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string GetText(object value, CultureInfo culture)
        {
            string name = Enum.GetName(EnumType, value);
            if (name == null)
            {
                return value.ToString();
            }
            string text = resourceManager?.GetString(EnumType.Name + "_" + name, culture ?? CultureInfo.CurrentUICulture);
            return text ?? name;
        }
    }
}
