/*
 * Scenario categories with fixed explicit numbers, so stored integers stay stable.
 */
namespace Melmevo.SessionManager
{
    public enum IsoMmeScenarioCategory
    {
        AebCarToCar = 0,
        AebMotorcycle = 1,
        AebPedestrian = 2,
        AebBicyclist = 3,
        LaneSupport = 4,
        Dooring = 5,
        Assisted = 6,
    }
}
