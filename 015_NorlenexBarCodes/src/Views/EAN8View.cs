/*
 * EAN-8 view that encodes Text and splits its eight digits into two four-character strings,
 * LeftText and RightText. A seven-character input that the encoder accepts is completed with its
 * checksum first. Rejected input clears the bars and both strings.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class EAN8View : BarViewBase
    {
        public static readonly DependencyProperty LeftTextProperty =
            DependencyProperty.Register("LeftText", typeof(string), typeof(EAN8View));

        public static readonly DependencyProperty RightTextProperty =
           DependencyProperty.Register("RightText", typeof(string), typeof(EAN8View));

        static EAN8View()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN8View), new FrameworkPropertyMetadata(typeof(EAN8View)));
        }

        protected override void OnTextChanged()
        {
            string text = Text;
            EAN8Encoder encoder = new EAN8Encoder
            {
                Text = text
            };

            if (encoder.IsValid())
            {
                if (text.Length == 7)
                {
                    // Example: "1234567" plus checksum c gives LeftText "1234" and RightText
                    // "567c".
                    text = text + encoder.GetCheckSum();
                }

                // Encode works from the encoder's own Text; the appended checksum only affects the
                // display strings.
                Bars = encoder.Encode();
                LeftText = text.Substring(0, 4);
                RightText = text.Substring(4, 4);
            }
            else
            {
                // All three are cleared together, so no part of a previous value stays shown.
                Bars = null;
                LeftText = string.Empty;
                RightText = string.Empty;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Protected setters, so only the view derives these from Text.
        /// </summary>
        public string LeftText
        {
            get { return (string)GetValue(LeftTextProperty); }
            protected set { SetCurrentValue(LeftTextProperty, value); }
        }

        public string RightText
        {
            get { return (string)GetValue(RightTextProperty); }
            protected set { SetCurrentValue(RightTextProperty, value); }
        }

        #endregion

    }
}
