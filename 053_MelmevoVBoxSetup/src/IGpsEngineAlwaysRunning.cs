/*
 * Reports whether the GPS engine should be kept running.
 */
namespace Melmevo.VBox.Setup
{
    public interface IGpsEngineAlwaysRunning
    {
        bool KeepGpsEngineRunning { get; }
    }
}
