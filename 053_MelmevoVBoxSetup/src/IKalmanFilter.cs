/*
 * Gives read and write access to the unit's Kalman filter settings object.
 */
namespace Melmevo.VBox.Setup
{
    public interface IKalmanFilter
    {
        KalmanFilter KalmanFilter { get; set; }
    }
}
