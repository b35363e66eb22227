namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The names of the channel's live data request states, which the VBOX 3i robot module leaves
    /// out when it writes configuration changes to the unit: whether the first value is being
    /// asked for, and whether outstanding requests are to be cleared. This generation of the
    /// channel reads live data on request only, so both stay false.
    /// </summary>
    public partial class InternalAnalogueToDigitalChannel
    {
        public bool RequestingInitialValue { get; private set; }

        public bool _ClearLiveDataRequests { get; private set; }
    }
}
