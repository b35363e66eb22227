using System;
using System.ComponentModel;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Editing an internal A/D channel in the set-up program's channel dialog (067's
    /// CANChannelPropertiesDialog): BeginEdit keeps its name, units, scale and offset, CancelEdit
    /// puts them back, EndEdit keeps the changes.
    /// </summary>
    public partial class InternalAnalogueToDigitalChannel : IEditableObject
    {
        private Tuple<string, string, double, double> editBackup;

        public void BeginEdit()
        {
            editBackup = Tuple.Create(Name, Units, Scale, Offset);
        }

        public void CancelEdit()
        {
            if (editBackup == null)
            {
                return;
            }

            Name = editBackup.Item1;
            Units = editBackup.Item2;
            Scale = editBackup.Item3;
            Offset = editBackup.Item4;
            editBackup = null;
        }

        public void EndEdit()
        {
            editBackup = null;
        }
    }
}
