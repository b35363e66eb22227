using System.Linq;
using Melmevo.Gnss.BDS;
using Melmevo.Gnss.BeiDou;
using Melmevo.Gnss.Glonass;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    public class SpreadingCodeTests
    {
        // First register all ones; sv 1 second register listed 1010111111111, the leftmost listed bit being
        // the output stage. Chips 0-12 are 1 ^ listed bits; chip 13 is the first feedback of each register
        // (G1: 1^1^1^1 = 0, G2: six ones = 0), so 0. Signed form maps 0 to -1 and 1 to +1.
        [Fact]
        public void B3ICodeStartsWithRegisterPhasesCombined()
        {
            sbyte[] code = CodeB3I.SignedCodes[0];

            Assert.Equal(10230, code.Length);
            Assert.Equal(new sbyte[] { -1, 1, -1, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 }, code.Take(14));
            Assert.Equal(-code[100], CodeB3I.NegatedSignedCodes[0][100]);
        }

        // First register all ones; sat 1 second register listed 1000000100101, so the first 13 chips
        // are 1 ^ listed bits.
        [Fact]
        public void B2aICodeStartsWithRegisterPhasesCombined()
        {
            sbyte[] code = CodeB2aI.GetCode(1);

            Assert.Equal(new sbyte[] { -1, 1, 1, 1, 1, 1, 1, -1, 1, 1, -1, 1, -1 }, code.Take(13));
            Assert.Equal(1, CodeB2aI.GetNegatedCode(1)[0]);
        }

        // Generator x^4 + x + 1: data x^10 gives check bits x^14 mod g = x^3 + 1 (x has order 15,
        // so x^14 = x^-1 = x^3 + 1), written highest power first.
        [Fact]
        public void BchEncodeAppendsRemainderOfGenerator()
        {
            byte[] data = new byte[11];
            data[0] = 1;

            byte[] codeword = BchCoding.Encode(data);

            Assert.Equal(new byte[] { 1, 0, 0, 1 }, codeword.Skip(11));
            Assert.All(codeword.Skip(1).Take(10), b => Assert.Equal(0, b));
        }

        [Fact]
        public void GlonassRelativeCodingAddsStopBit()
        {
            Assert.Equal(new byte[] { 1, 1, 0, 1 }, RelativeBiBinaryCoding.Encode(new byte[] { 1, 0, 1 }));
        }
    }
}
