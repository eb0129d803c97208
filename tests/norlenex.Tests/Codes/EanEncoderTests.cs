using System;
using Norlenex.BarCodes;
using Xunit;

namespace norlenex.Tests.Codes
{
    public class EanEncoderTests
    {
        [Fact]
        public void Ean13_AppendsCheckDigitAndDrawsGuards()
        {
            // 400638133393 has the check digit 1.
            var bars = new EAN13("400638133393").Encode();

            Assert.Equal(EAN13.BarCount, bars.Length);
            Assert.Equal(new[] { true, false, true }, bars[..3]);
            Assert.Equal(new[] { true, false, true }, bars[^3..]);
            Assert.Equal(bars, new EAN13("4006381333931").Encode());
        }

        [Fact]
        public void Ean13_RejectsLettersAndWrongCheckDigit()
        {
            Assert.Throws<Exception>(() => new EAN13("40063813339A").Encode());
            Assert.Throws<Exception>(() => new EAN13("4006381333932").Encode());
        }
    }
}
