namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The port members the set-up program (124) and its editor (067's GenericEditControl) read.
    /// </summary>
    public partial class ComPort
    {
        /// <summary>
        /// True while the list of ports is being built again; the set-up program waits for a
        /// later "ComPorts" change then (beside <see cref="IsRefreshingPortDetails"/>).
        /// </summary>
        public bool IsRefreshingPortsList { get; set; }

        /// <summary>
        /// True when the unit may leave set-up: the port is closed, or the unit answers that it
        /// is not busy synchronising its IMU (the busy state ModuleSetup reports as
        /// "VBOX is busy").
        /// </summary>
        public bool CanVBoxExitSetup()
        {
            return !IsOpen || !IsImuSynchronising_StandardProtocol();
        }
    }
}
