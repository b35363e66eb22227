namespace Melmevo.WPF.Controls
{
    public partial struct InterpolatableTime
    {
        /// <summary>No time: a point that was not recorded at a known moment.</summary>
        public static InterpolatableTime None => default;
    }
}
