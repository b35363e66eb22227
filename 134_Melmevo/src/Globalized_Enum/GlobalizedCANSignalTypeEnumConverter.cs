using Enumeration.Localization;
using Melmevo.DataTypes.Properties;
using System;

namespace Globalized_Enum
{
    /// <summary>
    /// Converts CAN signal enums to their string description based on current culture.
    /// </summary>
    public class GlobalizedCANSignalTypeEnumConverter : ResourceEnumConverter
    {
        /// <summary>
        /// Initialises a new instance of <see cref="GlobalizedCANSignalTypeEnumConverter"/> class.
        /// </summary>
        /// <param name="type">The type being converted.</param>
        public GlobalizedCANSignalTypeEnumConverter(Type type) : base(type, CANSignalResources.ResourceManager)
        {

        }
    }
}
