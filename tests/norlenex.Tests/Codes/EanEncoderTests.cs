/*
 * Tests EAN-13, EAN-8, UPC-A, UPC-E and the two- and five-digit add-ons. It builds modules with
 * the barcode classes and reads them back with ZXing's readers through Bars.Read. A text one digit
 * short gets its check digit appended, while a full-length text must already carry the right one.
 * The last test checks that the encoder classes draw the same modules as the barcode classes for
 * the same text.
 */
using System;
using Norlenex.BarCodes;
using Norlenex.BarCodes.Encoders;
using Xunit;
using ZXing;
using ZXing.OneD;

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
            // The first three and last three modules are the bar, space, bar guards at each end of
            // the symbol.
            Assert.Equal(new[] { true, false, true }, bars[..3]);
            Assert.Equal(new[] { true, false, true }, bars[^3..]);
            // Passing the correct check digit gives the same modules as letting the class append
            // it.
            Assert.Equal(bars, new EAN13("4006381333931").Encode());
        }

        [Fact]
        public void Ean13_RejectsLettersAndWrongCheckDigit()
        {
            Assert.Throws<Exception>(() => new EAN13("40063813339A").Encode());
            // Assert.Throws matches the exact type, so these encodes must throw Exception itself.
            // The check digit 2 differs from the computed 1.
            Assert.Throws<Exception>(() => new EAN13("4006381333932").Encode());
        }

        [Fact]
        public void Ean8_AppendsTheCheckDigitThatReadersVerify()
        {
            // With weights 3 and 1 from the left, 9·3+6+3·3+8+5·3+0+7·3 = 86, so the appended
            // check digit is 4.
            Assert.Equal("96385074", Bars.Read(new EAN8Reader(), new EAN8("9638507").Encode()).Text);
            Assert.True(new EAN8("96385074").IsValid());
            Assert.False(new EAN8("96385075").IsValid());
        }

        [Fact]
        public void UpcA_IsAnEan13WithLeadingZero()
        {
            // Odd positions 0+6+0+2+1+5 = 14, times 3 gives 42, and even positions 3+0+0+9+4 = 16
            // give a total of 58, so the check digit is 2.
            Assert.Equal("036000291452", Bars.Read(new UPCAReader(), new UPCA("03600029145").Encode()).Text);
        }

        [Fact]
        public void UpcE_TakesTheCheckDigitOfItsUpcAExpansion()
        {
            // 0425261 expands to 04210000526, whose check digit is 4.
            Assert.Equal("04210000526", UPCE.convertUPCEtoUPCA("0425261"));
            // The reader returns the eight-digit UPC-E form: the seven given digits and the check
            // digit taken from the expansion.
            Assert.Equal("04252614", Bars.Read(new UPCEReader(), new UPCE("0425261").Encode()).Text);
            Assert.True(new UPCE("04252614").IsValid());
            Assert.False(new UPCE("04252615").IsValid());
            // UPC-E only allows number system 0 or 1, so a leading 2 is refused.
            Assert.False(new UPCE("2425261").IsValid());
        }

        [Fact]
        public void AddOns_CarryTheirDigitsInParity()
        {
            var ean13 = new EAN13("400638133393").Encode();

            // Bars.Read puts each add-on 9 light modules after the EAN-13. The reader reports the
            // add-on's digits in the result metadata, not in the text.
            var two = Bars.Read(new EAN13Reader(), ean13, new EANSupplement2("34").Encode());
            var five = Bars.Read(new EAN13Reader(), ean13, new EANSupplement5("52495").Encode());

            Assert.Equal("34", two.ResultMetadata[ResultMetadataType.UPC_EAN_EXTENSION]);
            Assert.Equal("52495", five.ResultMetadata[ResultMetadataType.UPC_EAN_EXTENSION]);
            // A five-digit add-on given four digits is invalid.
            Assert.False(new EANSupplement5("5249").IsValid());
        }

        [Fact]
        public void Encoders_DrawTheSameModulesAsTheBarCodeClasses()
        {
            Assert.Equal(new EAN13("400638133393").Encode(), new EAN13Encoder { Text = "400638133393" }.Encode());
            Assert.Equal(new EAN8("9638507").Encode(), new EAN8Encoder { Text = "9638507" }.Encode());
            Assert.Equal(new UPCA("03600029145").Encode(), new UPCAEncoder { Text = "03600029145" }.Encode());
            Assert.Equal(new UPCE("0425261").Encode(), new UPCEEncoder { Text = "0425261" }.Encode());
            Assert.Equal(new EANSupplement2("34").Encode(), new EANSupplement2Encoder { Text = "34" }.Encode());
            Assert.Equal(new EANSupplement5("52495").Encode(), new EANSupplement5Encoder { Text = "52495" }.Encode());
            // An encoder also accepts the full eight digits when the last one is the right check
            // digit.
            Assert.True(new UPCEEncoder { Text = "04252614" }.IsValid());
        }
    }
}
