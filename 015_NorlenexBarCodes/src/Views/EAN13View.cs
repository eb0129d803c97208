/*
 * EAN-13 view that encodes Text and splits its 13 digits into FirstChar, LeftText and RightText
 * for display. When the encoder accepts Text, a 12-character input is completed with the encoder's
 * checksum before splitting. When it rejects Text, Bars and all three strings are cleared.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Windows;
    using Norlenex.BarCodes.Encoders;

    public class EAN13View : BarViewBase
    {
        public static readonly DependencyProperty FirstCharProperty =
            DependencyProperty.Register("FirstChar", typeof(string), typeof(EAN13View));

        public static readonly DependencyProperty LeftTextProperty =
            DependencyProperty.Register("LeftText", typeof(string), typeof(EAN13View));

        public static readonly DependencyProperty RightTextProperty =
            DependencyProperty.Register("RightText", typeof(string), typeof(EAN13View));

        static EAN13View()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EAN13View), new FrameworkPropertyMetadata(typeof(EAN13View)));
        }

        protected override void OnTextChanged()
        {
            string text = Text;
            EAN13Encoder encoder = new EAN13Encoder
            {
                Text = text
            };

            if (encoder.IsValid())
            {
                // Example: "123456789012" plus checksum c becomes 13 characters, giving FirstChar
                // "1", LeftText "234567" and RightText "89012c".
                if (text.Length == 12)
                {
                    text = text + encoder.GetCheckSum();
                }

                // Encode works from the encoder's own Text; the checksum appended above only
                // changes the display strings.
                Bars = encoder.Encode();
                FirstChar = text.Substring(0, 1);
                LeftText = text.Substring(1, 6);
                RightText = text.Substring(7, 6);
            }
            else
            {
                // All four are cleared together, so no part of a previous valid value stays shown.
                Bars = null;
                FirstChar = string.Empty;
                LeftText = string.Empty;
                RightText = string.Empty;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Protected setters, so only the view derives these from Text.
        /// </summary>
        public string FirstChar
        {
            get { return (string)GetValue(FirstCharProperty); }
            protected set { SetCurrentValue(FirstCharProperty, value); }
        }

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
