using System;
using System.ComponentModel;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Editing a channel in the set-up program's channel dialog (067's CANChannelPropertiesDialog
    /// edits it as an <see cref="IEditableObject"/>): BeginEdit keeps the channel's name, units,
    /// scale, offset and extra information, CancelEdit puts them back, EndEdit keeps the changes.
    /// </summary>
    public abstract partial class CanModuleChannel : IEditableObject
    {
        private Tuple<string, string, double, double, short[]> editBackup;

        public virtual void BeginEdit()
        {
            editBackup = Tuple.Create(Name, Units, Scale, Offset, (short[])ExtraInformation.Clone());
        }

        public virtual void CancelEdit()
        {
            if (editBackup == null)
            {
                return;
            }

            Name = editBackup.Item1;
            Units = editBackup.Item2;
            Scale = editBackup.Item3;
            Offset = editBackup.Item4;
            Array.Copy(editBackup.Item5, ExtraInformation, ExtraInformationLength);
            RaisePropertyChanged(nameof(ExtraInformation));
            editBackup = null;
        }

        public virtual void EndEdit()
        {
            editBackup = null;
        }
    }
}
