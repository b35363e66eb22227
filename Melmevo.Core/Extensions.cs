using System;
using System.ComponentModel;
using System.Reflection;

namespace Melmevo.Core
{
    /// <summary>
    /// Extension methods shared by the suite.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Gives the text shown to the user for an enumeration value: the text of its
        /// <see cref="DescriptionAttribute"/> (or a derived, localised one), else the value's name.
        /// </summary>
        public static string LocalisedString(this Enum value, bool shortName = true)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A value can have several names (another generation's names share its value), and
            // ToString gives any one of them: the description is looked for on each.
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Equals(field.GetValue(null), value) && Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute description)
                {
                    return description.Description;
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Gives the text of an enumeration value through the converter its type declares (see
        /// <see cref="GlobalisedEnumConverter.ConvertToString"/>).
        /// </summary>
        public static string ConvertToString(this Enum value)
        {
            return GlobalisedEnumConverter.ConvertToString(value);
        }
    }
}
