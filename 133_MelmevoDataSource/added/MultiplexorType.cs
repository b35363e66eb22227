namespace Melmevo.DataSource
{
    /// <summary>
    /// Role of a signal in a multiplexed CAN frame.
    /// </summary>
    public enum MultiplexorType
    {
        None,

        /// <summary>The signal whose value selects which multiplexed signals the frame holds.</summary>
        Multiplexer,

        /// <summary>A signal present only when the multiplexer has the signal's value.</summary>
        Multiplexed,

        Multiplexor = Multiplexer,
        Standard = Multiplexer,
        MultiplexedSignal = Multiplexed,
        Extended = Multiplexed,
        Mux = Multiplexed,
        // the VBOX 4 setup UI's (098) names: I (independent), a signal that is not multiplexed
        I = None
    }
}
