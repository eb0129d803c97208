/*
 * Reuses the EAN-13 view's FirstChar, LeftText and RightText for UPC-A and adds LastText for the
 * twelfth digit. OnTextChanged is replaced so that an 11-digit input gets its check digit appended
 * before the twelve characters are split 1, 5, 5, 1. Text the encoder rejects sets Bars to null
 * and all four strings to empty.
 */
using Avalonia;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class UPCAView : EAN13View
    {
        public static readonly StyledProperty<string> LastTextProperty =
            AvaloniaProperty.Register<UPCAView, string>(nameof(LastText), string.Empty);

        public string LastText
        {
            get { return this.GetValue(LastTextProperty); }
            set { SetCurrentValue(LastTextProperty, value); }
        }

        /// <summary>
        /// Example: "03600029145" becomes twelve characters ending in its check digit c, giving
        /// FirstChar "0", LeftText "36000", RightText "29145" and LastText c.
        /// </summary>
        protected override void OnTextChanged()
        {
            string text = Text;
            UPCA upca = new UPCA(text);
            if (upca.IsValid())
            {
                if (text.Length == 11)
                {
                    text += upca.GetCheckSum().ToString();
                }
                Bars = upca.Encode();
                FirstChar = text.Substring(0, 1);
                LeftText = text.Substring(1, 5);
                RightText = text.Substring(6, 5);
                LastText = text.Substring(11, 1);
            }
            else
            {
                Bars = null;
                FirstChar = string.Empty;
                LeftText = string.Empty;
                RightText = string.Empty;
                LastText = string.Empty;
            }
        }
    }
}
