extern alias GalviVanJapan;

using Xunit;
using ObdRequestDefinition = GalviVanJapan::Melmevo.VBox.Setup.ObdRequestDefinition;

namespace Melmevo.Tests.SetupModules.GalviVan_Japan
{
    /// <summary>
    /// The GalviVan (Japan) module's OBD requests (117's ObdRequestDefinition): payload lengths
    /// entered out of range are held to the lengths the request's frames can carry.
    /// </summary>
    public class ObdRequestTests
    {
        [Fact]
        public void TxPayloadLengthBelowTwo_IsHeldAtTwo()
        {
            var request = new ObdRequestDefinition();

            request.TxPayloadLength = 1;

            Assert.Equal(2, request.TxPayloadLength);
            Assert.Equal(2, request.TxPayload.Count);
        }

        [Fact]
        public void RxPayloadLengthAbove32_IsHeldAt32()
        {
            var request = new ObdRequestDefinition();

            request.RxPayloadLength = 33;

            Assert.Equal(32, request.RxPayloadLength);
        }
    }
}
