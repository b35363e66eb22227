/*
 * Exposes a unit's fixed hardware makeup: type, oscillator and RF card.
 */
namespace Melmevo.LabSat
{
    public interface IUnitConfiguration
    {
        LabSatType LabSatType { get; }

        Oscillator Oscillator { get; }

        RfCard RfCard { get; }
    }
}
