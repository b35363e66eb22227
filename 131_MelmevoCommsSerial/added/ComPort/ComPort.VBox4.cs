using System;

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
    }
}
