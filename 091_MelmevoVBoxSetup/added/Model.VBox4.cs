namespace Melmevo.VBox.Setup
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using static Eeprom.VBox4;

    /// <summary>
    /// Places in the VBOX 4 image that the module writes by field name, and the IMU's CAN output
    /// identifiers.
    /// </summary>
    internal partial class Model
    {
        /// <summary>
        /// The identifiers of the IMU's CAN output messages (the image's CanId600 to CanId603).
        /// </summary>
        internal static readonly uint[] ImuOutputIdentifiers = { 0x600, 0x601, 0x602, 0x603 };

        /// <summary>
        /// The byte offset in the image of the field named: a field of the image itself, else the
        /// first field of that name in one of its structures (the IMU integration settings'
        /// Enabled, say).
        /// </summary>
        internal static int offsetof(string fieldName)
        {
            var fields = typeof(EepromDefinition).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fields.Any(f => f.Name == fieldName))
            {
                return Marshal.OffsetOf(typeof(EepromDefinition), fieldName).ToInt32();
            }

            foreach (var field in fields.Where(f => f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum))
            {
                if (field.FieldType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                {
                    return Marshal.OffsetOf(typeof(EepromDefinition), field.Name).ToInt32() + Marshal.OffsetOf(field.FieldType, fieldName).ToInt32();
                }
            }

            throw new ArgumentException($"The VBOX 4 image has no field {fieldName}", nameof(fieldName));
        }
    }
}
