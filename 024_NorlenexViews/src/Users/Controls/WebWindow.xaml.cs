/*
 * Hosts a Windows Forms WebBrowser inside a borderless, fixed-size WPF window that stays out of
 * the taskbar. The constructor builds the browser after InitializeComponent, because the host is
 * added to the grid declared in the XAML. The WebBrowser property then hands that instance to
 * callers.
 */
using System.Windows;
using System.Windows.Forms;
using Wind = WPF.Windows.CustomWindow;

namespace Norlenex.Views.Users.Controls
{
    /// <summary>
    /// WebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WebWindow : Window
    {
        private WebBrowser _webBrowser;
        private System.Windows.Forms.Integration.WindowsFormsHost _formsHost;

        public WebWindow()
        {
            InitializeComponent();

            this.Initialize();
        }

        public WebBrowser WebBrowser
        {
            get { return _webBrowser; }
        }

        private void Initialize()
        {
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.ShowInTaskbar = false;

            _webBrowser = new WebBrowser();
            _webBrowser.IsWebBrowserContextMenuEnabled = false;
            // The right-click menu is off and script error dialogs are suppressed, so the page is
            // shown without extra popups from the browser itself.
            _webBrowser.ScriptErrorsSuppressed = true;

            _formsHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            _formsHost.Child = _webBrowser;

            this.grid.Children.Add(_formsHost);
        }

    }
}
