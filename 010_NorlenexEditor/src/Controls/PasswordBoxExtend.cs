/*
 * Attached properties that expose a TextBox's text as a bindable string. Enabling
 * IsPasswordBindingEnabled, through its setter or any other change of the property, subscribes
 * PasswordBox_PasswordChanged to the box's TextChanged. Each text change then copies Text into
 * BindingPassword through SetBindingPassword, which also writes a differing value back into Text.
 * IsPasswordVisible holds a boolean set through SetIsPasswordVisible.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;

namespace norlenex.Editor.Controls
{
    public class PasswordBoxExtend : AvaloniaObject
    {

        /// <summary>
        /// 是否明文密码
        /// </summary>
        public static readonly AttachedProperty<bool> IsPasswordVisibleProperty =
            AvaloniaProperty.RegisterAttached<PasswordBoxExtend, bool>(
            nameof(IsPasswordVisible), typeof(PasswordBoxExtend), false, false, Avalonia.Data.BindingMode.OneWay);


        /// <summary>
        /// 绑定密码
        /// </summary>
        public static readonly AttachedProperty<string> BindingPasswordProperty =
           AvaloniaProperty.RegisterAttached<PasswordBoxExtend, string>(
           nameof(BindingPassword), typeof(PasswordBoxExtend), string.Empty, false, Avalonia.Data.BindingMode.OneWay);


        /// <summary>
        /// 是否启用绑定密码
        /// </summary>
        public static readonly StyledProperty<bool> IsPasswordBindingEnabledProperty =
                 AvaloniaProperty.RegisterAttached<PasswordBoxExtend, bool>(
                     "IsPasswordBindingEnabled", typeof(PasswordBoxExtend), false);

        /// <summary>
        /// The class handler reacts to IsPasswordBindingEnabled changes from any source, e.g. XAML
        /// or a binding, not only from SetIsPasswordBindingEnabled.
        /// </summary>
        static PasswordBoxExtend()
        {
            IsPasswordBindingEnabledProperty.Changed.AddClassHandler<AvaloniaObject>(OnIsPasswordBindingEnabledChanged);
        }



        /// <summary>
        /// 是否明文密码 设定值
        /// </summary>
        public bool IsPasswordVisible
        {
            get { return GetValue(IsPasswordVisibleProperty); }
            set { SetValue(IsPasswordVisibleProperty, value); }
        }


        /// <summary>
        /// 绑定密码 设定值
        /// </summary>
        public string BindingPassword
        {
            get { return GetValue(BindingPasswordProperty); }
            set { SetValue(BindingPasswordProperty, value); }
        }



        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            //绑定密码
            if (change.Property == BindingPasswordProperty)
            {

                var passwordValue = change.GetNewValue<string>();
            }
            //设置密码可见
            else if (change.Property == IsPasswordVisibleProperty)
            {
                change.GetNewValue<bool>();
            }
        }


        /// <summary>
        /// 设置密码是否可见
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="value"></param>
        public static void SetIsPasswordVisible(AvaloniaObject dependencyObject, bool value)
        {
            // SetCurrentValue keeps any binding on the property in place.
            dependencyObject.SetCurrentValue(IsPasswordVisibleProperty, value);
        }


        /// <summary>
        /// 设置绑定密码
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="value"></param>
        public static void SetBindingPassword(AvaloniaObject dependencyObject, string value)
        {
            // Text is written first and only when it differs, so a call from the TextChanged
            // handler, where Text already equals value, does not set Text again and start a loop.
            var tb = dependencyObject as TextBox;

            //值不等时
            if (tb != null && tb.Text != value)
            {
                tb.Text = value;
            }


            dependencyObject.SetCurrentValue(BindingPasswordProperty, value);
        }


        /// <summary>
        /// 设置是否启用绑定密码
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void OnIsPasswordBindingEnabledChanged(AvaloniaObject dependencyObject, AvaloniaPropertyChangedEventArgs args)
        {
            // Removing before adding leaves one subscription however often binding is enabled, and
            // disabling just removes it; objects that are not a TextBox are ignored.
            var passwordBox = dependencyObject as TextBox;
            if (passwordBox != null)
            {
                passwordBox.TextChanged -= PasswordBox_PasswordChanged;

                //如果启动 新变动事件则绑定
                if ((bool)args.NewValue)
                {
                    passwordBox.TextChanged += PasswordBox_PasswordChanged;
                }
            }
        }


        /// <summary>
        /// 设置是否启用绑定密码
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="value"></param>
        public static void SetIsPasswordBindingEnabled(AvaloniaObject dependencyObject, bool value)
        {
            // Performs the same remove-then-add as OnIsPasswordBindingEnabledChanged before
            // storing the value; when the stored value actually changes the class handler repeats
            // it, still leaving a single subscription.
            var passwordBox = dependencyObject as TextBox;
            if (passwordBox != null)
            {
                passwordBox.TextChanged -= PasswordBox_PasswordChanged;

                //如果启动 则绑定
                if (value)
                {
                    passwordBox.TextChanged += PasswordBox_PasswordChanged;
                }
            }



            //附加属性赋值
            dependencyObject.SetCurrentValue(IsPasswordBindingEnabledProperty, value);
        }


        /// <summary>
        /// 获取是否启用绑定密码
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <returns></returns>
        public static bool GetIsPasswordBindingEnabled(AvaloniaObject dependencyObject)
        {
            return dependencyObject.GetValue(IsPasswordBindingEnabledProperty);
        }



        /// <summary>
        /// 密码变更事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PasswordBox_PasswordChanged(object? sender, RoutedEventArgs e)
        {
            // Both subscription paths attach this handler only after a successful TextBox cast, so
            // the sender here is the TextBox whose text changed.
            var passwordBox = sender as TextBox;

            //进行绑定
            PasswordBoxExtend.SetBindingPassword(passwordBox, passwordBox.Text);
        }





    }
}
