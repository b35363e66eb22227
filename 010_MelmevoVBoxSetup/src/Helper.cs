/*
 * Builds a text dump of an object's public fields through reflection, one entry per field, with
 * special handling for three version text fields and the CAN pass-through array.
 */
using System.Reflection;
using System.Text;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    internal class Helper
    {
       internal static string GetObjectAsString(object o)
        {
            StringBuilder text = new StringBuilder();

            foreach (FieldInfo memberInfo in o.GetType().GetFields())
            {
                switch (memberInfo.Name)
                {
                    case "EepromVersionString":
                    case "EepromVersionDate":
                    case "EepromVersionTime":
                    {
                        // Expects a non-null sbyte array; copying stops at the first zero byte,
                        // which leaves the rest of the buffer zero.
                        sbyte[] val = (sbyte[]) memberInfo.GetValue(o);
                        byte[] bytes = new byte[val.Length];
                        for (var i = 0; i < val.Length; i++)
                        {
                            bytes[i] = (byte)val[i];

                            if (bytes[i] == 0)
                                break;
                        }

                        text.AppendLine(memberInfo.Name + " : " + new ASCIIEncoding().GetString(bytes) + System.Environment.NewLine);
                        break;
                    }

                    case "CanPassThrough":
                        {
                            Eeprom.CanPassThrough_t[] passThroughs = (Eeprom.CanPassThrough_t[])memberInfo.GetValue(o);
                            // Each entry goes on its own indented line through its ToString, and
                            // the list ends with a blank line.
                            text.AppendLine("CAN pass through");
                            foreach (Eeprom.CanPassThrough_t passThrough in passThroughs)
                                text.AppendLine(string.Format("   {0}", passThrough));
                            text.AppendLine();
                            break;
                        }

                    default:
                        // The extra NewLine followed by AppendLine leaves a blank line between
                        // entries.
                        text.AppendLine(memberInfo.Name + " : " + memberInfo.GetValue(o) + System.Environment.NewLine);
                        break;
                }
            }

            return text.ToString();
        }
       
    }
}
