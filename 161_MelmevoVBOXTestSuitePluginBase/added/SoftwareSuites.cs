namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>The software codes under which the suite's use is logged (the host logs under the same code).</summary>
    internal static class SoftwareSuites
    {
        public const string TestSuite = "VBOX Test Suite";
    }
}
