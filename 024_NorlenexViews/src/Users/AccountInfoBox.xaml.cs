/*
 * A user control that exposes a two-way bindable Text value and a non-negative
 * MaxAccountInfoLength setting as dependency properties. A clear-button handler resets Text to an
 * empty string.
 */
using Norlenex.ViewModels.Users;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using WPF.Controls;
using System.Windows.Input;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// AccountInfoBox.xaml 的交互逻辑
    /// </summary>
    public partial class AccountInfoBox : CustomUserControl
    {
        /// <summary>
        /// Text binds two-way by default, so a XAML binding pushes edits back to its source without
        /// stating Mode=TwoWay. The default value is an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AccountInfoBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        /// <summary>
        /// The default is 0, and every new value must pass MaxAccountInfoLengthValidateValue.
        /// </summary>
        public static readonly DependencyProperty MaxAccountInfoLengthProperty = DependencyProperty.Register(
            "MaxAccountInfoLength", typeof(int), typeof(AccountInfoBox), new FrameworkPropertyMetadata(0), MaxAccountInfoLengthValidateValue
        );

        public AccountInfoBox()
        {
            InitializeComponent();
        }

        private void ClearButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The reset goes through the dependency property, so a two-way binding carries the
            // empty string back to its source.
            Text = string.Empty;
        }

        /// <summary>
        ///User-specified text in TextBox
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// MaxAccountInfoLength
        /// </summary>
        public int MaxAccountInfoLength
        {
            get { return (int)GetValue(MaxAccountInfoLengthProperty); }
            set { SetValue(MaxAccountInfoLengthProperty, value); }
        }

        private static bool MaxAccountInfoLengthValidateValue(object value)
        {
            // For example, 0 and 50 pass, while -1 fails, and WPF then throws ArgumentException
            // from SetValue.
            return (int)value >= 0;
        }


    }
}
