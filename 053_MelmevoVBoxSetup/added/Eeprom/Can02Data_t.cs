using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A value that the unit takes from a CAN02 module's channel (the robot's pedestrian position,
    /// a wheel speed). The robot settings (<see cref="RobotConfig_t"/>) only carry it; the fields
    /// are for the modules that read them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Can02Data_t
    {
        public override string ToString() => string.Empty;
    }
}
