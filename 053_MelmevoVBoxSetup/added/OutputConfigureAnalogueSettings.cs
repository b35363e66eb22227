using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The settings of one analogue output of the unit.
    /// </summary>
    public class OutputConfigureAnalogueSettings : BasePropertyChanged
    {
    }
}
