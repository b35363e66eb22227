namespace Melmevo.SatGen.Core;

public partial class AlmanacService
{
    private bool useLegacyGalileo;

    /// <summary>
    /// Whether Galileo almanacs are read in the older format; a change refreshes every constellation's
    /// almanac information in the program (148's AlmanacsViewModel).
    /// </summary>
    public bool UseLegacyGalileo
    {
        get => this.useLegacyGalileo;
        set
        {
            if (this.useLegacyGalileo == value)
            {
                return;
            }

            this.useLegacyGalileo = value;
            OnPropertyChanged();
        }
    }
}
