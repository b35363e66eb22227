using Melmevo.DataSource;

namespace Melmevo.DataSource.Channel
{
    /// <summary>
    /// The standard channels that the lateral aquaplane test shows by default on its gauges and
    /// graph: the speed, and the lateral acceleration (the unit's corrected lateral acceleration
    /// channel).
    /// </summary>
    public static class Channels
    {
        public const VBoxChannel Speed = VBoxChannel.Speed;

        public const VBoxChannel LatAcc_Corr = VBoxChannel.LatAccelerationG;
    }
}
