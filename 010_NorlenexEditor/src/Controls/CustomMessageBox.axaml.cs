/*
 * Shows a modal dialog with a message element, a set of buttons and a caption, and returns which
 * button closed it. ShowAsync and GetNewInstance pick a parent window (the given owner, else the
 * active window, else the main window), create a box and call Initial to set its owner, content,
 * buttons and title. ShowDialog then waits until a button handler or CloseCommand closes the
 * window with a ButtonResult. Each button handler first asks the message element's matching
 * Preview method, and a false answer keeps the dialog open. The static Instance and
 * MessageBoxResult are shared by every box and hold the most recently initialized box and the most
 * recent button result.
 */
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Enums;
using norlenex.Util;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace norlenex.Editor.Controls
{
    public partial class CustomMessageBox : SimpleWindow
    {
        /// <summary>
        /// Initial sets this each time it runs, so it points at the most recently initialized box,
        /// which may already be closed.
        /// </summary>
        public static CustomMessageBox Instance { get; private set; }

        public CustomMessageBox()
        {
            InitializeComponent();
            this.CanResize = false;
            this.CanMaximize = false;
            // Setting the data context to the window itself lets the XAML bind to the styled
            // properties below and to CloseCommand.
            this.DataContext = this;
            // Closing through this command reports Cancel, like the Cancel button, but never asks
            // the message element's PreviewCancelButtonClick.
            this.CloseCommand = new RelayCommand(() =>
            {
                MessageBoxResult = ButtonResult.Cancel;
                this.Close(ButtonResult.Cancel);
            });
        }

        /// <summary>
        /// Initial must run before the box is shown. The owner is chosen in this order: the
        /// explicit owner, then the main window (unless that is this box), and otherwise no owner
        /// with Topmost turned on.
        /// </summary>
        public void Initial(string msg, string caption, ButtonEnum messageBoxButton = ButtonEnum.Ok, bool messageBoxButtonVisibility = true, CustomUserControl messageElement = null, Window owner = null)
        {

            if (owner != null)
            {
                this.Owner = owner;
            }
            else
            {
                var mainWindow = GetMainWindow();
                if (mainWindow != null && mainWindow != this)
                {
                    this.Owner = mainWindow;
                }
                else
                {
                    this.Topmost = true;
                }
            }

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (messageElement == null)
            {
                // A plain message is wrapped in MessageText; when a custom element is passed, msg
                // is not used.
                this.MessageElement = new MessageText(msg);
            }
            else
            {
                this.MessageElement = messageElement;
            }
            this.MessageBoxButtonVisibility = messageBoxButtonVisibility;
            this.MessageBoxButton = messageBoxButton;

            // The title is chosen in this order: the caption, then the element's title, then the
            // "MessageBox.Caption" resource, then the literal below when the resource lookup
            // returns null.
            if (string.IsNullOrEmpty(caption))
            {
                var tryGetTitle = GetTitleFromMessageElement();
                if (string.IsNullOrEmpty(tryGetTitle))
                    tryGetTitle = ResourceUtil.GetString("MessageBox.Caption") ?? "提示";
                this.Title = tryGetTitle;
            }
            else
            {
                this.Title = caption;
            }
            Instance = this;
        }

        /// <summary>
        /// Returns null, so an empty caption always falls through to the resource lookup in
        /// Initial.
        /// </summary>
        private string GetTitleFromMessageElement()
        {
            return null;
        }

        /// <summary>
        /// Returns null outside a classic desktop lifetime, for example in a single-view app.
        /// </summary>
        private static Window GetMainWindow()
        {
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return lifetime.MainWindow;
            }
            return null;
        }

        private static Window GetActiveWindow()
        {
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
            {
                // Prefers the window that currently has focus and falls back to the main window
                // when none is active.
                return lifetime.Windows.FirstOrDefault(w => w.IsActive) ?? lifetime.MainWindow;
            }
            return null;
        }


        /// <summary>
        /// The setter is private, so only Initial chooses which buttons are shown.
        /// </summary>
        public static readonly StyledProperty<ButtonEnum> MessageBoxButtonProperty =
            AvaloniaProperty.Register<CustomMessageBox, ButtonEnum>(nameof(MessageBoxButton));

        public ButtonEnum MessageBoxButton
        {
            get => GetValue(MessageBoxButtonProperty);
            private set => SetValue(MessageBoxButtonProperty, value);
        }


        /// <summary>
        /// Defaults to true, so the button panel is visible unless a caller turns it off.
        /// </summary>
        public static readonly StyledProperty<bool> MessageBoxButtonVisibilityProperty =
            AvaloniaProperty.Register<CustomMessageBox, bool>(nameof(MessageBoxButtonVisibility), true);

        public bool MessageBoxButtonVisibility
        {
            get => GetValue(MessageBoxButtonVisibilityProperty);
            set => SetValue(MessageBoxButtonVisibilityProperty, value);
        }


        public static readonly StyledProperty<CustomUserControl> MessageElementProperty =
            AvaloniaProperty.Register<CustomMessageBox, CustomUserControl>(nameof(MessageElement));

        public CustomUserControl MessageElement
        {
            get => GetValue(MessageElementProperty);
            private set => SetValue(MessageElementProperty, value);
        }

        /// <summary>
        /// Static and shared by all boxes. The button handlers and CloseCommand overwrite it each
        /// time a box closes.
        /// </summary>
        public static ButtonResult MessageBoxResult { get; private set; }

        /// <summary>
        /// The element can veto the click: when PreviewOKButtonClick returns false, the event is
        /// marked handled and the dialog stays open. The other three handlers follow the same
        /// pattern.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageElement != null && !MessageElement.PreviewOKButtonClick(sender, e))
            {
                e.Handled = true;
                return;
            }
            MessageBoxResult = ButtonResult.Ok;
            CloseWithResult(ButtonResult.Ok);
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageElement != null && !MessageElement.PreviewCancelButtonClick(sender, e))
            {
                e.Handled = true;
                return;
            }

            MessageBoxResult = ButtonResult.Cancel;
            CloseWithResult(ButtonResult.Cancel);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageElement != null && !MessageElement.PreviewYesButtonClick(sender, e))
            {
                e.Handled = true;
                return;
            }
            MessageBoxResult = ButtonResult.Yes;
            CloseWithResult(ButtonResult.Yes);
        }
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageElement != null && !MessageElement.PreviewNoButtonClick(sender, e))
            {
                e.Handled = true;
                return;
            }
            MessageBoxResult = ButtonResult.No;
            CloseWithResult(ButtonResult.No);
        }

        private void CloseWithResult(ButtonResult result)
        {
            // Close(result) completes the ShowDialog<ButtonResult> task awaited in ShowAsync with
            // this value.
            this.Close(result);
        }

        /// <summary>
        /// The change is marshalled to the UI thread, so callers off that thread can enable or
        /// disable the buttons. Failures are logged and not rethrown.
        /// </summary>
        public void EnableMessageBoxButtonPanel(object sender, bool isEnable)
        {
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                try
                {
                    messageBoxButtonPanel.IsEnabled = isEnable;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        public static async Task<ButtonResult> ShowAsync(string msg, string caption = default, ButtonEnum messageBoxButton = ButtonEnum.Ok, bool messageBoxButtonVisibility = true, CustomUserControl messageElement = null, Window owner = null)
        {
            // The parent window found here is also passed to Initial as owner. Initial therefore
            // falls back to its own main-window and Topmost logic only when no window is found at
            // all.
            var parentWindow = owner ?? GetActiveWindow() ?? GetMainWindow();
            CustomMessageBox messageBox = new CustomMessageBox();
            messageBox.Initial(msg, caption, messageBoxButton, messageBoxButtonVisibility, messageElement, parentWindow);
            return await messageBox.ShowDialog<ButtonResult>(parentWindow);
        }

        /// <summary>
        /// Passes every argument and default straight on to ShowAsync.
        /// </summary>
        public static async Task<ButtonResult> Show(string msg, string caption = default, ButtonEnum messageBoxButton = ButtonEnum.Ok, bool messageBoxButtonVisibility = true, CustomUserControl messageElement = null, Window owner = null)
        {
            return await ShowAsync(msg, caption, messageBoxButton, messageBoxButtonVisibility, messageElement, owner);
        }

        /// <summary>
        /// Although this is an instance method, it builds and shows a separate new box. The caption
        /// comes from the resource, with Initial's fallbacks applying when the lookup returns null
        /// or an empty string.
        /// </summary>
        public async Task<ButtonResult> Show(string msg, Window owner, ButtonEnum messageBoxButton = ButtonEnum.Ok)
        {
            return await ShowAsync(msg, ResourceUtil.GetString("MessageBox.Caption"), messageBoxButton, true, null, owner);
        }

        /// <summary>
        /// Sets up a box the same way as ShowAsync but returns it unshown. The caller keeps the
        /// reference, for example to call EnableMessageBoxButtonPanel, and shows the box itself.
        /// </summary>
        public static CustomMessageBox GetNewInstance(string msg, string caption = default, ButtonEnum messageBoxButton = ButtonEnum.Ok, bool messageBoxButtonVisibility = true, CustomUserControl messageElement = null, Window owner = null)
        {
            var parentWindow = owner ?? GetActiveWindow() ?? GetMainWindow();
            CustomMessageBox messageBox = new CustomMessageBox();
            messageBox.Initial(msg, caption, messageBoxButton, messageBoxButtonVisibility, messageElement, parentWindow);
            return messageBox;
        }
    }
}
