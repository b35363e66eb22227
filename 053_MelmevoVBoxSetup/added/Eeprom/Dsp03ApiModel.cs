namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The settings of a multi-function display (DSP03) as the unit's API reads and writes them.
    /// </summary>
    public class Dsp03ApiModel
    {
    }
}

// the display module also imports the namespace of the API models by name; the model is
// declared beside the EEPROM records, where the display's other files look for it
namespace Melmevo.VBox.Setup.Eeprom.ApiModels
{
}
