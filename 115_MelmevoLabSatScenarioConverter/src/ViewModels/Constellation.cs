/*
 * Header constellation codes read by GetFileProperties; 255 means unused.
 */
namespace Melmevo.LabSatScenarioConverter.ViewModels
{
    public enum Constellation : uint
    {
        Gps = 0,
        Glonass = 1,
        BeiDou = 2,
        Unused = 255,
    }
}
