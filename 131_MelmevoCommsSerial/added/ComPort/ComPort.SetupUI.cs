namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The port member the set-up program's editor (067's GenericEditControl) polls before it
    /// disconnects from the unit.
    /// </summary>
    public partial class ComPort
    {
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
