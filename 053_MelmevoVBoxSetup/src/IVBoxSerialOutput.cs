using Melmevo.Comms.Serial;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This interface provides access to the configure output form (as it controls the firmware of the USB VBox) and therefore has to restart any communications occuring.
    /// </summary>
    public interface IVBoxSerialOutput
    {
        /// <summary>
        /// Restarts the communications of the setup; this is mainly required for the Outputs tab and saving the eeproms.
        /// </summary>
        /// <param name="port"></param>
        void RestartComms(ComPort port);
    }
}
