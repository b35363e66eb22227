using System;
using Melmevo.DataTypes.Properties;
using Enumeration.Localization;

namespace Globalized_Enum
{
  /// <summary>
  /// Converts enums to their string description based on current culture
  /// </summary>
  public class GlobalizedEnumConverter : ResourceEnumConverter
  {
    /// <summary>
    /// Shares the general Resources table with the split type converter; CAN signal enums use their
    /// own converter.
    /// </summary>
    public GlobalizedEnumConverter(Type type) : base(type, Resources.ResourceManager)
    {

    }
  }
}
