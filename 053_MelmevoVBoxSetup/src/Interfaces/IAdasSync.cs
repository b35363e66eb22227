/*
 * Exposes switching CAN output on or off and a command that sends configuration to targets.
 */
using System.Windows.Input;

namespace Melmevo.VBox.Setup.Interfaces
{
    public interface IAdasSync

    {
        bool SetMelmevoCanOutputStatus(bool enableOutput);
        ICommand SendConfigToTargets(Comms.Serial.AdasSyncTargetNumber target);
    }
}
