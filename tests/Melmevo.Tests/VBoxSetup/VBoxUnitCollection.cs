using Xunit;

namespace Melmevo.Tests.VBoxSetup
{
    /// <summary>
    /// Tests that talk to the VBOX unit stand-in over a pseudo-terminal run on their own, so the
    /// replies' timing does not depend on the load of the other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class VBoxUnitCollection
    {
        public const string Name = "VBOX unit";
    }
}
