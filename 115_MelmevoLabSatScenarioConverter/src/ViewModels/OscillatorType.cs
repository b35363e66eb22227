/*
 * Oscillator kinds, written by name as the .ini OSC value.
 */
namespace Melmevo.LabSatScenarioConverter.ViewModels
{
    public enum OscillatorType
    {
        OCXO,
        TCXO,
        EXT
    }
}
