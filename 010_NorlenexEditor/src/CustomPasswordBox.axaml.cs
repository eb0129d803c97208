/*
 * Wraps a TextBox named PasswordBox as a password entry control and copies its text into the
 * Password styled property on every change. Pointer-press handlers empty the box, or switch
 * masking off and on while recording the visible state on the box through PasswordBoxExtend.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using norlenex.Editor.Controls;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
namespace norlenex.Editor
{
    /// <summary>
    /// CustomPasswordBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomPasswordBox : CustomUserControl
    {
        public CustomPasswordBox()
        {
            InitializeComponent();
            // Subscribing after InitializeComponent matters because the named PasswordBox exists
            // only once the markup is loaded.
            PasswordBox.TextChanged += PasswordBox_TextChanged;
        }

        private void PasswordBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var passwordbox = sender as TextBox;
            // Text flows one way here, from the box into Password.
            Password = passwordbox.Text;
        }

        /// <summary>
        /// 密码
        /// </summary>
        public static readonly StyledProperty<string> PasswordProperty =
                    AvaloniaProperty.Register<CustomPasswordBox, string>("Password");
        public string Password
        {
            get { return GetValue(PasswordProperty); }
            // SetCurrentValue changes the value without replacing a binding set on Password.
            set { SetCurrentValue(PasswordProperty, value); }
        }


        /// <summary>
        /// 清空密码
        /// </summary>
        private void ClearPasswordButton_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            // Emptying the text raises TextChanged, so Password becomes empty too.
            PasswordBox.Clear();
        }

        /// <summary>
        /// 显示密码
        /// </summary>
        private void ShowPasswordButton_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            // '\0' means no masking character, so the text shows plainly.
            PasswordBox.PasswordChar = '\0';
            PasswordBoxExtend.SetIsPasswordVisible(PasswordBox, true);
        }

        /// <summary>
        /// 隐藏密码
        /// </summary>
        private void HidePasswordButton_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            PasswordBox.PasswordChar = '*';
            PasswordBoxExtend.SetIsPasswordVisible(PasswordBox, false);
        }
    }
}
