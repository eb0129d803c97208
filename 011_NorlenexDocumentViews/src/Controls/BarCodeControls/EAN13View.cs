/*
 * Turns the Text inherited from the bar view base into an EAN-13 bar pattern and three display
 * strings, and recomputes all four in OnTextChanged. When the encoder accepts the text, a 12-digit
 * input gets its check digit appended before the split, so the substrings read from a 13-character
 * string. Text the encoder rejects sets Bars to null and all three strings to empty. The setters
 * are protected, so only this class and its subclasses write these values.
 */
using Avalonia;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EAN13View : BarViewBase
    {
        public static readonly StyledProperty<string> FirstCharProperty =
            AvaloniaProperty.Register<EAN13View, string>(nameof(FirstChar), string.Empty);
        public static readonly StyledProperty<string> LeftTextProperty =
            AvaloniaProperty.Register<EAN13View, string>(nameof(LeftText), string.Empty);
        public static readonly StyledProperty<string> RightTextProperty =
            AvaloniaProperty.Register<EAN13View, string>(nameof(RightText), string.Empty);

        /// <summary>
        /// Example: "400638133393" (12 digits) is extended with its check digit c, giving FirstChar
        /// "4", LeftText "006381" and RightText "33393" followed by c.
        /// </summary>
        protected override void OnTextChanged()
        {
            string text = Text;
            EAN13 ean13 = new EAN13(text);
            if (ean13.IsValid())
            {
                // Only a 12-character input is extended; the splits below read up to index 12, so
                // they need the full 13 characters.
                if (text.Length == 12)
                {
                    text += ean13.GetCheckSum().ToString();
                }
                Bars = ean13.Encode();
                FirstChar = text.Substring(0, 1);
                LeftText = text.Substring(1, 6);
                RightText = text.Substring(7, 6);
            }
            else
            {
                Bars = null;
                FirstChar = string.Empty;
                LeftText = string.Empty;
                RightText = string.Empty;
            }
        }

        public string FirstChar
        {
            get { return this.GetValue(FirstCharProperty); }
            // SetCurrentValue changes the value without replacing a binding or local value set on
            // the property.
            protected set { SetCurrentValue(FirstCharProperty, value); }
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
