using System;
using System.Threading.Tasks;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The unit takes its changed settings at once (the VBOX 4 module's form, 091): the caller is
    /// told the outcome when it gives a callback.
    /// </summary>
    public partial class ComPort
    {
        public bool UpdateSettings(VBoxSettingsToUpdate settings, Action<bool> completed)
        {
            var updated = UpdateSettings(settings);
            completed?.Invoke(updated);
            return updated;
        }

        /// <summary>
        /// Asks the unit to reload its default settings (<see cref="VBoxSubCommand.ReloadDefaultSettings"/>);
        /// the unit answers with an ACK once they are in. No open port: NotAvailable; no valid
        /// reply within the time: Timeout; any other reply: Failed.
        /// </summary>
        public Task<ResetDefaultSettingsResponse> ResetDefaultSettingsAsync() => Task.Run(() =>
        {
            if (!IsOpen)
            {
                return ResetDefaultSettingsResponse.NotAvailable;
            }

            byte[] reply = StandardRequest(StandardProtocol.VBoxRequest(VBoxSubCommand.ReloadDefaultSettings), 4, ResetDefaultSettingsTimeOut);
            if (reply == null)
            {
                return ResetDefaultSettingsResponse.Timeout;
            }

            return StandardProtocol.IsAck(reply) ? ResetDefaultSettingsResponse.Success : ResetDefaultSettingsResponse.Failed;
        });

        // the unit writes its whole settings memory back before answering (value chosen, as ClearRam's)
        private const ushort ResetDefaultSettingsTimeOut = 5000;
    }
}
