namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// The values of a run's direction (<see cref="PluginBase.MultipleRunsTest.TestRunResultBase.Direction"/>):
    /// the way of the session's first run, or the opposite way, as the coastdown tests pair them.
    /// </summary>
    internal static class CompassDirection
    {
        public const int Forward = 1;

        public const int Backward = 2;
    }
}
