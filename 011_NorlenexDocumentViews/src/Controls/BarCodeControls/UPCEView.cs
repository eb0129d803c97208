/*
 * Encodes Text as UPC-E and splits it into a leading digit, six middle digits and the final check
 * digit. A 7-digit input gets its check digit appended first, so every split reads from eight
 * characters. Text the encoder rejects sets Bars to null and all three strings to empty.
 */
using Avalonia;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCEView : BarViewBase
    {
        public static readonly StyledProperty<string> FirstCharProperty =
            AvaloniaProperty.Register<UPCEView, string>(nameof(FirstChar), string.Empty);
        public static readonly StyledProperty<string> ContentTextProperty =
            AvaloniaProperty.Register<UPCEView, string>(nameof(ContentText), string.Empty);
        public static readonly StyledProperty<string> LastCharProperty =
            AvaloniaProperty.Register<UPCEView, string>(nameof(LastChar), string.Empty);

        /// <summary>
        /// Example: "0123456" gains its check digit c, giving FirstChar "0", ContentText "123456"
        /// and LastChar c.
        /// </summary>
        protected override void OnTextChanged()
        {
            string text = Text;
            UPCE upce = new UPCE(text);
            if (upce.IsValid())
            {
                // Only a 7-character input is extended; the LastChar split reads index 7 and needs
                // the eighth character.
                if (text.Length == 7)
                {
                    text += upce.GetCheckSum().ToString();
                }
                Bars = upce.Encode();
                FirstChar = text.Substring(0, 1);
                LastChar = text.Substring(7, 1);
                ContentText = text.Substring(1, 6);
            }
            else
            {
                Bars = null;
                FirstChar = string.Empty;
                LastChar = string.Empty;
                ContentText = string.Empty;
            }
        }
        public string FirstChar
        {
            get { return this.GetValue(FirstCharProperty); }
            // Protected, like the other two setters, so only OnTextChanged here or a subclass
            // writes the display strings.
            protected set { SetCurrentValue(FirstCharProperty, value); }
        }
        public string ContentText
        {
            get { return this.GetValue(ContentTextProperty); }
            protected set { SetCurrentValue(ContentTextProperty, value); }
        }
        public string LastChar
        {
            get { return this.GetValue(LastCharProperty); }
            protected set { SetCurrentValue(LastCharProperty, value); }
        }
    }
}
