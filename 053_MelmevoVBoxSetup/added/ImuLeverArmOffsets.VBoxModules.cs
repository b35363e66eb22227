namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the dual antenna settings of the VBOX 3i v3 and VBOX 4 modules ask of a lever arm
    /// offset: whether the point it gives is in use (a slip point the unit measures).
    /// </summary>
    public partial class ImuLeverArmOffsets
    {
        private bool isInUse;

        public bool IsInUse
        {
            get => isInUse;
            set
            {
                isInUse = value;
                RaisePropertyChanged(nameof(IsInUse));
            }
        }
    }
}
