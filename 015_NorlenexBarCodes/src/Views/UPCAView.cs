/*
 * Shows a UPC-A code. When the text changes, it runs a UPCAEncoder over the text and splits the
 * text into display segments. If the encoder rejects the text, it clears the bars and all the
 * segments.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;
    public class UPCAView : EAN13View
    {
        /// <summary>
        /// Holds the character shown after the right half; its default is an empty string.
        /// </summary>
        public static readonly DependencyProperty LastTextProperty;

        static UPCAView()
        {
            LastTextProperty = DependencyProperty.Register("LastText", typeof(string), typeof(UPCAView), new PropertyMetadata(string.Empty));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCAView), new FrameworkPropertyMetadata(typeof(UPCAView)));
        }

        public string LastText
        {
            get
            {
                return (string) base.GetValue(LastTextProperty);
            }
            set
            {
                base.SetCurrentValue(LastTextProperty, value);
            }
        }

        protected override void OnTextChanged()
        {
            string text = base.Text;
            UPCAEncoder encoder = new UPCAEncoder
            {
                Text = text
            };
            if (encoder.IsValid())
            {
                // The substrings below read up to index 11, so an 11-character text first gets the
                // encoder's check digit added to the end. For example, "12345678901" plus its
                // check digit gives FirstChar "1", LeftText "23456", RightText "78901", and
                // LastText the check digit.
                if (text.Length == 11)
                {
                    text = text + encoder.GetCheckSum().ToString();
                }
                base.Bars = encoder.Encode();
                this.FirstChar = text.Substring(0, 1);
                this.LeftText = text.Substring(1, 5);
                this.RightText = text.Substring(6, 5);
                this.LastText = text.Substring(11, 1);
            }
            else
            {
                base.Bars = null;
                this.FirstChar = string.Empty;
                this.LeftText = string.Empty;
                this.RightText = string.Empty;
                this.LastText = string.Empty;
            }
        }
    }
}
