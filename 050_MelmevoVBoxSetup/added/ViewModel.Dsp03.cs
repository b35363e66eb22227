namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The channels sent to the DSP03 that the API interface asks for (the VBOX 4 setup UI checks the
    /// display's limit with them): the VBOX 3i sends channels in pairs, two channels each.
    /// </summary>
    public partial class ViewModel
    {
        public int NumberOfChannelsBeingSentToDsp03 => this.NumberOfChannelPairsBeingSentToDsp03 * 2;
    }
}
