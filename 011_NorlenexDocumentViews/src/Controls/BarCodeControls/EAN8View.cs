/*
 * Encodes Text as EAN-8 and splits the digits into the four shown on each side of the pattern. A
 * 7-digit input gets its check digit appended first. Text the encoder rejects sets Bars to null
 * and both strings to empty.
 */
using Avalonia;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;
namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN8View : BarViewBase
    {
        public static readonly StyledProperty<string> LeftTextProperty =
            AvaloniaProperty.Register<EAN8View, string>(nameof(LeftText), string.Empty);
        public static readonly StyledProperty<string> RightTextProperty =
            AvaloniaProperty.Register<EAN8View, string>(nameof(RightText), string.Empty);

        /// <summary>
        /// Example: "9638507" is extended with its check digit c to eight characters, giving
        /// LeftText "9638" and RightText "507" followed by c.
        /// </summary>
        protected override void OnTextChanged()
        {
            string text = Text;
            var ean = new EAN8(text);
            if (ean.IsValid())
            {
                // Only a 7-character input is extended; Substring(4, 4) needs all eight
                // characters.
                if (text.Length == 7)
                {
                    text += ean.GetCheckSum().ToString();
                }
                Bars = ean.Encode();
                LeftText = text.Substring(0, 4);
                RightText = text.Substring(4, 4);
            }
            else
            {
                Bars = null;
                LeftText = string.Empty;
                RightText = string.Empty;
            }
        }
        public string LeftText
        {
            get { return this.GetValue(LeftTextProperty); }
            protected set { SetCurrentValue(LeftTextProperty, value); }
        }
        public string RightText
        {
            get { return this.GetValue(RightTextProperty); }
            protected set { SetCurrentValue(RightTextProperty, value); }
        }
    }
}
