using System;
using Melmevo.DataTypes.Properties;
using Enumeration.Localization;


namespace Globalized_Enum
{
    /// <summary>
    /// Converts split type enums to their string description based on current culture
    /// </summary>
    public class GlobalizedSplitTypeEnumConverter : ResourceEnumConverter
    {
        /// <summary>
        /// Looks strings up in the general Resources table, not in CANSignalResources, so split
        /// type names need entries there.
        /// </summary>
        public GlobalizedSplitTypeEnumConverter(Type type) : base(type, Resources.ResourceManager)
        {

        }
    }
}
