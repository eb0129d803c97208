/*
 * Checks the Code128 class against ZXing. Sets B and C must draw the same modules as ZXing's
 * Code128Writer, set A must write control characters that Code128Reader reads back through
 * Bars.Read, and each set's IsValid must refuse text that set cannot hold.
 */
using System.Collections.Generic;
using Norlenex.BarCodes;
using Xunit;
using ZXing;
using ZXing.OneD;

namespace norlenex.Tests.Codes
{
    public class Code128Tests
    {
        [Fact]
        public void Code128_SetsBAndCMatchZXingsEncoder()
        {
            // With this hint ZXing's writer keeps to set B for the whole text, so its modules can
            // be compared with the class forced to B.
            var setB = new Dictionary<EncodeHintType, object> { [EncodeHintType.CODE128_FORCE_CODESET_B] = true };

            Assert.Equal(new Code128Writer().encode("Hello, World!", setB),
                new Code128("Hello, World!") { CharSet = Code128CharSet.B }.Encode());
            Assert.Equal(new Code128Writer().encode("123456"),
                new Code128("123456") { CharSet = Code128CharSet.C }.Encode());
        }

        [Fact]
        public void Code128A_WritesControlCharacters()
        {
            var bars = new Code128("AB\tC") { CharSet = Code128CharSet.A }.Encode();

            Assert.Equal("AB\tC", Bars.Read(new Code128Reader(), bars).Text);
        }

        [Fact]
        public void Code128_RejectsWhatItsSetCannotWrite()
        {
            // Set A holds upper case and control characters but no lower case.
            Assert.False(new Code128("abc") { CharSet = Code128CharSet.A }.IsValid());
            // Set B holds printable characters but no tab.
            Assert.False(new Code128("\t") { CharSet = Code128CharSet.B }.IsValid());
            // Set C writes digits in pairs, so an odd count of five cannot be written in C alone.
            Assert.False(new Code128("12345") { CharSet = Code128CharSet.C }.IsValid());
        }
    }
}
