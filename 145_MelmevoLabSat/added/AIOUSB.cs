namespace Melmevo.LabSat
{
    /// <summary>
    /// The board driver as the LabSat classes name it without importing LabSat_Library: its calls and
    /// port constants come from LabSat_Library.AIOUSB, and its DeviceInfo takes the one that
    /// IHardwareAbstractionLayer.QueryDeviceInfo returns.
    /// </summary>
    internal class AIOUSB : LabSat_Library.AIOUSB
    {
        internal struct DeviceInfo
        {
            public int Pid;

            public static implicit operator DeviceInfo(Melmevo.LabSat.DeviceInfo info)
            {
                return new DeviceInfo { Pid = info.Pid };
            }
        }
    }
}
