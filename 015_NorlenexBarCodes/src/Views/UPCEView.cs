/*
 * Shows a UPC-E code. When the text changes, it runs a UPCEEncoder and stores the bars. It then
 * splits the text into a first character, a six-character middle, and a last character, or clears
 * all of them when the encoder rejects the text.
 */
namespace Norlenex.BarCodes.Views
{
    using Norlenex.BarCodes.Encoders;
    using System.Windows;

    public class UPCEView : BarViewBase
    {
        /// <summary>
        /// All three string properties are registered without metadata, so each one is null rather
        /// than empty until OnTextChanged first sets it.
        /// </summary>
        public static readonly DependencyProperty FirstCharProperty;
        public static readonly DependencyProperty ContentTextProperty;
        public static readonly DependencyProperty LastCharProperty;

        static UPCEView()
        {
            FirstCharProperty = DependencyProperty.Register("FirstChar", typeof(string), typeof(UPCEView));
            ContentTextProperty = DependencyProperty.Register("ContentText", typeof(string), typeof(UPCEView));
            LastCharProperty = DependencyProperty.Register("LastChar", typeof(string), typeof(UPCEView));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UPCEView), new FrameworkPropertyMetadata(typeof(UPCEView)));
        }

        public string FirstChar
        {
            get
            {
                return (string) base.GetValue(FirstCharProperty);
            }
            // The setters are protected, so only this class and its subclasses write the segments;
            // SetCurrentValue leaves any existing binding in place.
            protected set
            {
                base.SetCurrentValue(FirstCharProperty, value);
            }
        }

        public string ContentText
        {
            get
            {
                return (string) base.GetValue(ContentTextProperty);
            }
            protected set
            {
                base.SetCurrentValue(ContentTextProperty, value);
            }
        }

        public string LastChar
        {
            get
            {
                return (string) base.GetValue(LastCharProperty);
            }
            protected set
            {
                base.SetCurrentValue(LastCharProperty, value);
            }
        }

        protected override void OnTextChanged()
        {
            string text = base.Text;
            UPCEEncoder encoder = new UPCEEncoder {
                Text = text
            };
            if (encoder.IsValid())
            {
                // The substrings below read index 7, so a 7-character text first gets the check
                // digit added to the end. For example, "0123456" plus its check digit gives
                // FirstChar "0", ContentText "123456", and LastChar the check digit.
                if (text.Length == 7)
                {
                    text = text + encoder.GetCheckSum().ToString();
                }
                base.Bars = encoder.Encode();
                this.FirstChar = text.Substring(0, 1);
                this.LastChar = text.Substring(7, 1);
                this.ContentText = text.Substring(1, 6);
            }
            else
            {
                // For rejected text, the bars become null and each segment becomes an empty
                // string, so nothing from the last valid text stays on screen.
                base.Bars = null;
                this.FirstChar = string.Empty;
                this.LastChar = string.Empty;
                this.ContentText = string.Empty;
            }
        }
    }
}
