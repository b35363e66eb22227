/*
 * Maps an enum value to the text of the Description attribute on its declared member, and falls
 * back to the member name when that attribute is absent.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Melmevo.LabSat
{
    public static class ExtensionMethods
    {
        public static string GetDescription(this Enum value)
        {
            Type type = value.GetType();
            // GetName gives null when the value matches no declared member, such as an undefined
            // cast like (MyEnum)99 or a combination of flags, so the method returns null.
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr =
                           Attribute.GetCustomAttribute(field,
                             typeof(DescriptionAttribute)) as DescriptionAttribute;
                    return attr == null ? name : attr.Description;
                }
            }
            return null;
        }
    }
}
