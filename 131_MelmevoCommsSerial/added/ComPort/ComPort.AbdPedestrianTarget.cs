namespace Melmevo.Comms.Serial.ComPort
{
    using System.Threading.Tasks;

    /// <summary>
    /// The VBOX 3i v3 module's (050) ABD pedestrian target set-up: the unit's set-up sent over
    /// its radio link to the target, as the ADAS set-up is sent to its targets
    /// (<see cref="SetupProtocol.AdasSetupToTarget"/>, every target).
    /// </summary>
    public partial class ComPort
    {
        /// <summary>Sends the set-up to the pedestrian target; true when the target acknowledged it.</summary>
        public Task<bool> SendSetupToAbdPedestrianTarget() =>
            Task.Run(() => StandardCommand(StandardProtocol.VBoxRequest((VBoxSubCommand)SetupProtocol.AdasSetupToTarget, (byte)AdasSyncTargetNumber.AllTargets), 5000));
    }
}
