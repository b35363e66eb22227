/*
 * Defines a class that has only an empty parameterless constructor and no rule logic.
 */
namespace Melmevo.WPF.Controls.CAN.Message.ValidationRules
{
    internal class DataLengthCodeRule
    {
        public DataLengthCodeRule()
        {
        }
    }
}
