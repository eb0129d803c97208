using System.Linq;
using Norlenex.BarCodes;
using Xunit;

namespace norlenex.Tests.Codes
{
    public class Code25Tests
    {
        [Fact]
        public void Code25_DrawsOnesAsWideBarsWithNarrowGaps()
        {
            var modules = string.Concat(new Code25("0").Encode().Select(b => b ? '1' : '0'));

            // start (wide, wide, narrow), digit 0 (narrow, narrow, wide, wide, narrow), stop
            // (wide, narrow, wide) with no gap after its last bar.
            Assert.Equal("1110111010" + "10101110111010" + "111010111", modules);
        }

        [Fact]
        public void Code25_AcceptsDigitsOnly()
        {
            Assert.True(new Code25("0123456789").IsValid());
            Assert.False(new Code25("12A4").IsValid());
            Assert.False(new Code25(" ").IsValid());
        }
    }
}
