    /*
     * Avalonia user control code-behind whose constructor only loads its markup-defined layout.
     */
    using Avalonia.Controls;

    namespace norlenex.Editor.Views.Users
    {
        /// <summary>
        /// 登录用户信息显示和设置界面视图
        /// </summary>
        public partial class UserView : UserControl
        {
            /// <summary>
            /// 初始化<see cref="UserView"/>类的新实例
            /// </summary>
            public UserView()
            {
                // Builds the controls declared in the paired markup file.
                InitializeComponent();
            }
        }
    }
