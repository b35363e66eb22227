/*
 * Gives read and write access to a unit's covariance data settings object.
 */
namespace Melmevo.VBox.Setup
{
    public interface ICovarianceData
    {
        CovarianceData CovarianceData { get; set; }
    }
}
