using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace Melmevo.VBoxFileProcessor.AppendVboPlugin
{
    using Melmevo.Core;

    /// <summary>
    ///     Allows localised drop down lists to be bound to enumerated data sources.
    /// </summary>
    public class EnumDataSource : Collection<string>, IValueConverter
    {
        /// <summary>
        ///     Source of the localized description.
        /// </summary>
        private Type type;

        /// <summary>
        ///     Mapping of enumeration values to descriptions.
        /// </summary>
        private Dictionary<object, object> valueToName;

        /// <summary>
        ///     Mapping of enumeration descriptions to values.
        /// </summary>
        private Dictionary<object, object> nameToValue;

        /// <summary>
        ///     Gets or sets the Type that holds the enumerated values.
        /// </summary>
        public Type Type
        {
            get
            {
                return this.type;
            }

            set
            {
                // A non-enum type is ignored and the previous mapping kept; a null value throws
                // here before anything changes.
                if (!value.IsEnum)
                {
                    return;
                }

                this.type = value;
                this.CreateDataSource();
            }
        }

        /// <summary>
        ///     Converts the passed enumerated value to its description.
        /// </summary>
        /// <param name="value">The enumerated value to be converted to a description.</param>
        /// <param name="targetType">Not used in this converter.</param>
        /// <param name="parameter">Not used in this converter.</param>
        /// <param name="cultureInfo">Not used in this converter.</param>
        /// <returns>A localized description of the enumerated value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Throws KeyNotFoundException if the value is not a member of the current Type or if
            // Type was never set, since the dictionary is then null.
            return this.valueToName[value];
        }

        /// <summary>
        ///     Converts the passed description to its corresponding enumerated value.
        /// </summary>
        /// <param name="value">The description.</param>
        /// <param name="targetType">Not used in this converter.</param>
        /// <param name="parameter">Not used in this converter.</param>
        /// <param name="cultureInfo">Not used in this converter.</param>
        /// <returns>The corresponding enumerated value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // The description must match a list entry exactly; any other text throws rather than
            // returning a default value.
            return this.nameToValue[value];
        }

        /// <summary>
        ///     Creates the mapping of enumerated values to localized descriptions.
        /// </summary>
        private void CreateDataSource()
        {
            // Keys come from every public static field, which for an enum are exactly its members.
            // Two members with the same underlying value, or two with the same description, make
            // ToDictionary throw, so both values and descriptions must be unique.
            this.valueToName = this.type.GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(x => x.GetValue(null), GetDescription);
            this.nameToValue = this.valueToName.ToDictionary(x => x.Value, x => x.Key);
            // Rebuilding clears the old entries so changing Type does not mix descriptions from
            // two enumerations.
            this.Clear();
            // The list holds descriptions only, so a drop-down bound to this collection shows the
            // translated names while Convert and ConvertBack carry the enum values.
            foreach (string description in this.nameToValue.Keys)
            {
                this.Add(description);
            }
        }

        /// <summary>
        ///     Gets the localized description of an enumeration field, or its name if it has none.
        /// </summary>
        /// <param name="fieldInfo">The enumeration field.</param>
        /// <returns>The description as an object.</returns>
        private static object GetDescription(FieldInfo fieldInfo)
        {
            var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(LocalizableDescriptionAttribute))
                as LocalizableDescriptionAttribute;
            if (attribute != null)
            {
                return attribute.Description;
            }

            // Without the attribute the plain member name is shown, untranslated.
            return fieldInfo.Name;
        }
    }
}
