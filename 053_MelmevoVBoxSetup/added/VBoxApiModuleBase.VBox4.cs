using System.Linq;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 module's (091) check of the channels each module sends to another module over
    /// CAN, made before the unit reloads its settings.
    /// </summary>
    public static class VBoxApiModuleSendOverCanExtensions
    {
        /// <summary>
        /// Writes the module's channels to the unit again when any of them is sent over CAN, so the
        /// unit sends them in the module's channel order; on the dispatcher when one is given (the
        /// channels are bound to the view).
        /// </summary>
        public static void CheckSendOverCanChannels(this IVBoxApiModule module, Dispatcher dispatcher)
        {
            if (module is VBoxApiModuleBase apiModule && module.Channels.Any(c => c.IsBeingSentOverCan))
            {
                if (dispatcher == null)
                {
                    apiModule.WriteSettings();
                }
                else
                {
                    dispatcher.Invoke(apiModule.WriteSettings);
                }
            }
        }
    }

    /// <summary>
    /// The CAN identifier a module is polled on, as the VBOX 4 module (091) looks for an IMU on the
    /// CAN bus: a CAN module's group poll identifier (none for the other modules); one above the
    /// 11-bit range is an extended (29-bit) identifier.
    /// </summary>
    public static class CanBaseModuleIdentifierExtensions
    {
        extension(CanBaseModule module)
        {
            public (uint Identifier, bool Extended) IdentifierConfiguration =>
                module is CanModule canModule ? ((uint)canModule.GroupPollIdentifier, (uint)canModule.GroupPollIdentifier > 0x7FF) : (0u, false);

            public bool Extended => module.IdentifierConfiguration.Extended;
        }
    }
}
