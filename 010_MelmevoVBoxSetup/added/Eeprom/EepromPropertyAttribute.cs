using System;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// Marks a field of an EEPROM layout that was added in the given layout version; a dump of
    /// an older layout leaves it out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EepromPropertyAttribute : Attribute
    {
        public EepromPropertyAttribute(ushort layoutVersionAdded)
        {
            LayoutVersionAdded = layoutVersionAdded;
        }

        public ushort LayoutVersionAdded { get; }
    }
}
