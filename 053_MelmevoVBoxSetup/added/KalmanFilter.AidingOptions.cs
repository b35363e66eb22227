namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The IMU aiding source that the VBOX 3i v3 module (050) reads when the IMU is not in use:
    /// the record id of the raw IMU that aids the filter, none (0) until one is chosen.
    /// </summary>
    public partial class KalmanFilter
    {
        public AidingOptions CurrentAidingOptions { get; } = new AidingOptions();

        public class AidingOptions
        {
            /// <summary>The record id of the aiding source (0: none).</summary>
            public int? SourceType { get; set; } = 0;
        }
    }
}
