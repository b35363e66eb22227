namespace Melmevo.VBox.Setup
{
    public abstract partial class MelmevoModule
    {
        /// <summary>The module's help file (beside its library), when there is one.</summary>
        public string MindTouchFile { get; protected set; }

        private bool isEditingChannels;

        /// <summary>True while the user edits the unit's CAN channels; the CAN bus cannot be scanned then.</summary>
        public bool IsEditingChannels
        {
            get => isEditingChannels;
            set
            {
                isEditingChannels = value;
                RaisePropertyChanged();
            }
        }
    }
}
