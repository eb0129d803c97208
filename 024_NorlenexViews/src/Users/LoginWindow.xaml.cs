/*
 * Keeps one shared modal window whose content is swapped among the account pages. Show creates the
 * window on first use, owned by the main window, loads the content and calls ShowDialog only if
 * the window is not already loaded. Later calls while it is open just replace the content and
 * title. Closed clears Current, so the next Show builds a fresh window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WPF.Windows;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : SimpleWindow
    {
        /// <summary>
        /// Holds at most one instance; only Show and Current_Closed change it.
        /// </summary>
        public static LoginWindow Current
        {
            get;
            private set;
        }
        private LoginWindow()
        {
            InitializeComponent();
            System.Windows.Application.Current.Navigating += new NavigatingCancelEventHandler(Current_Navigating);
        }
        private void LoadContent(System.Windows.FrameworkElement content)
        {
            ContentPanel.Content = content;
            // Content that is not an IPageView leaves the previous title in place.
            if (content is IPageView)
            {
                this.Title = (content as IPageView).GetTitle();
            }
        }
        public static void Show(System.Windows.FrameworkElement content)
        {
            if (Current == null)
            {
                Current = new LoginWindow();
                Current.Owner = System.Windows.Application.Current.MainWindow;
                Current.Closed += Current_Closed;
            }
            Current.LoadContent(content);
            // ShowDialog blocks the first caller. Show calls made from pages inside the open
            // dialog fall through here and only swap content.
            if (!Current.IsLoaded)
            {
                Current.ShowDialog();
            }
        }

        private static void Current_Closed(object sender, EventArgs e)
        {
            // The sender is checked so that a late Closed from an older window cannot clear a
            // newer instance.
            if (Current == sender)
            {
                Current = null;
            }
        }
        private void Current_Navigating(object sender, NavigatingCancelEventArgs e)
        {

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
