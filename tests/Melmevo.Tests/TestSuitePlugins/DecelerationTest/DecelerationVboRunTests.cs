using System;
using System.IO;
using Melmevo.VBOXTestSuite.DecelerationTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.DecelerationTest
{
    /// <summary>
    /// Deceleration as the program finds it: 015's composition over its Plugins folder gives the
    /// plug-in's view model (exported as "BAC"), and the view model finds its test service. The run
    /// on a VBO file goes no further under Mono (see VboRun).
    /// </summary>
    public class DecelerationVboRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DecelerationVboRun_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void TheHostsCompositionFindsTheDecelerationPluginAndItsTestService()
        {
            var plugin = VboRun.Compose(this.folder, "Melmevo.VBOXTestSuite.DecelerationTest.dll", "BAC");

            Assert.IsType<DecelerationTestViewModel>(plugin);
            Assert.IsType<DecelTestService>(plugin.GetService());
        }
    }
}
