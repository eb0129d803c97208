/*
 * Encodes GS1 DataBar (RSS-14) with the RSS14 class and reads it back with ZXing's RSS14Reader. It
 * also checks that IsValid refuses a wrong length, a non-digit and a wrong check digit.
 */
using Norlenex.BarCodes;
using Xunit;
using ZXing.OneD.RSS;

namespace norlenex.Tests.Codes
{
    public class Rss14Tests
    {
        [Fact]
        public void Rss14_ReadsBackWithItsCheckDigit()
        {
            // One reader serves all three reads, because what it saw on earlier rows counts toward
            // the later ones.
            var reader = new RSS14Reader();
            var bars = new RSS14("0001234567890").Encode();

            // The reader trusts a symbol only once it has seen it on three rows.
            Bars.Read(reader, bars);
            Bars.Read(reader, bars);
            var result = Bars.Read(reader, bars);

            // From the right with weights 3 and 1: 0+9+24+7+18+5+12+3+6+1 = 85, so the appended
            // check digit is 5.
            Assert.Equal("00012345678905", result.Text);
        }

        [Fact]
        public void Rss14_ChecksLengthDigitsAndCheckDigit()
        {
            Assert.True(new RSS14("00012345678905").IsValid());
            Assert.False(new RSS14("00012345678906").IsValid());
            // Twelve digits is too short.
            Assert.False(new RSS14("000123456789").IsValid());
            Assert.False(new RSS14("000123456789A").IsValid());
        }
    }
}
