/*
 * Defines the three operating modes a unit can run in. Each value has a localized description key
 * in MIM01Resources, and ViewModel reads and writes the stored value as a byte.
 */
namespace Melmevo.VBox.Setup
{
    public enum Mim01Modes
    {
        [Melmevo.Core.LocalizableDescriptionAttribute("MiniInputModule", typeof(Melmevo.VBox.Setup.Properties.MIM01Resources))]
        MiniInputModule = 1,
        [Melmevo.Core.LocalizableDescriptionAttribute("SoundMeter1", typeof(Melmevo.VBox.Setup.Properties.MIM01Resources))]
        SoundMeter1 = 2,
        [Melmevo.Core.LocalizableDescriptionAttribute("SoundMeter2", typeof(Melmevo.VBox.Setup.Properties.MIM01Resources))]
        SoundMeter2 = 3,
    }
}
