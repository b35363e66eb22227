namespace Melmevo.VBox.Setup.Eeprom.ApiModels
{
    /// <summary>
    /// The settings of a multi-function display (DSP03) as the unit's API reads and writes them.
    /// </summary>
    public class Dsp03ApiModel
    {
    }
}
