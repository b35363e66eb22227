using System;
using System.IO;
using Melmevo.VBOXTestSuite.ParkAssistTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ParkAssistTest
{
    /// <summary>
    /// Park Assist as the program finds it: 015's composition over its Plugins folder gives the
    /// plug-in's view model (exported as "BAY"), and the view model finds its test service. The
    /// catalogue reads every type of the assembly, the views too, so the views' signatures (a
    /// Border field, the colour picker's and the lane control's event arguments) must load. The run
    /// on a VBO file goes no further under Mono (see VboRun).
    /// </summary>
    public class ParkAssistVboRunTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ParkAssistVboRun_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void TheHostsCompositionFindsTheParkAssistPluginAndItsTestService()
        {
            var plugin = VboRun.Compose(this.folder, "Melmevo.VBOXTestSuite.ParkAssistTest.dll", "BAY");

            Assert.IsType<ParkAssistTestViewModel>(plugin);
            Assert.IsType<ParkAssistTestService>(plugin.GetService());
        }
    }
}
