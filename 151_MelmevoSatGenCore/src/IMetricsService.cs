namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface for the metrics service
    /// </summary>
    public interface IMetricsService
    {
        void Log();

        void Push();
    }
}
