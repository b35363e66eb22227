using System;
using Xunit;

namespace Melmevo.Tests.CanPackage
{
    public class CanPackageWinTests
    {
        [Fact]
        public void UpdateAndLoadIsRefusedToAnUnsignedCaller()
        {
            Assert.Throws<UnauthorizedAccessException>(() => Melmevo.CanPackage.Win.CANPackage.CheckForUpdatesAndLoad("", 5));
        }
    }
}
