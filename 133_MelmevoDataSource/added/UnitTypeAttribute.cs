using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The kind of quantity a property holds, so that its caption can carry the user's unit
    /// (report columns, settings).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnitTypeAttribute : Attribute
    {
        public UnitTypeAttribute(ParameterUnitType unitType)
        {
            UnitType = unitType;
        }

        public ParameterUnitType UnitType { get; }
    }
}
