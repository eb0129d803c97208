/*
 * Shows short toast notifications through the ToastNotifications library, anchored top-center to a
 * window or, when there is none, to the primary screen. A shared notifier for the main window at
 * the default offset is created on first use and kept. Any other window or offset gets a notifier
 * built for one message and disposed after it is shown. ShowMessage displays on the window's
 * dispatcher thread, and the four public helpers only choose the message type. Errors are logged
 * rather than thrown.
 */
using System;
using System.Windows;
using ToastNotifications.Position;
using ToastNotifications.Core;
using System.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications;

namespace Utils
{
    public static class ToastUtil
    {
        private const int DefOffestY = 60;
        /// <summary>
        /// Lazy creation defers reading the main window until the first toast. With Lazy's default
        /// thread-safety mode, only one shared notifier is ever built.
        /// </summary>
        private static readonly Lazy<Notifier> _defNotifierLazy = new Lazy<Notifier>(() => GetNewNotifier(DefWindow, DefOffestY));
        /// <summary>
        /// One options instance, with font size 14 and a close button, is shared by every toast.
        /// </summary>
        private static readonly Lazy<MessageOptions> _msgOptionsLazy = new Lazy<MessageOptions>(() => new MessageOptions { FontSize = 14, ShowCloseButton = true });

        private static Notifier GetNewNotifier(Window parentWindow, double offestY = DefOffestY)
        {
            IPositionProvider positionProvider = null;
            var corner = Corner.TopCenter;
            var defOffestX = 0;
            // Without a window, toasts are placed on the primary screen at the same corner and
            // offsets.
            if (parentWindow == null)
            {
                positionProvider = new PrimaryScreenPositionProvider(corner, defOffestX, offestY);
            }
            else
            {
                positionProvider = new WindowPositionProvider(parentWindow,
                    corner,
                    defOffestX,
                    offestY);

            }
            return new Notifier(cfg =>
            {
                cfg.PositionProvider = positionProvider;

                // Each toast closes after 3 seconds, and at most 10 are kept at once.
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                    TimeSpan.FromSeconds(3),
                    MaximumNotificationCount.FromCount(10));

                // The window's dispatcher is preferred; Application.Current.Dispatcher is used
                // when no window is given.
                cfg.Dispatcher = parentWindow?.Dispatcher ?? Application.Current.Dispatcher;
                cfg.DisplayOptions.Width = 316;
                cfg.DisplayOptions.TopMost = true;
            });
        }


        private static Window DefWindow
        {
            get
            {
                // Application.MainWindow may be read only on the UI thread, so from any other
                // thread the read is marshalled through Dispatcher.Invoke.
                if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
                {
                    return Application.Current.Dispatcher.Invoke(new Func<Window>(() => Application.Current.MainWindow)) as Window;
                }
                return Application.Current.MainWindow;
            }
        }
        private static Notifier DefNotifier => _defNotifierLazy.Value;
        private static MessageOptions DefMessageOptions => _msgOptionsLazy.Value;

        public static void ShowMessage(string msg, ToastMessageType messageType, Window parentWindow, double offestY = DefOffestY)
        {
            try
            {
                bool isNewNotifier = false;
                // Starts with the shared notifier and replaces it only when the target differs
                // from the shared one.
                var notifier = DefNotifier; try
                {
                    //如果现有窗口,则获取新窗口,否则使用旧窗口;
                    parentWindow = parentWindow ?? DefWindow;
                    // Any window other than the main window, or any offset other than 60, needs
                    // its own notifier, because the position provider is fixed when a notifier is
                    // built.
                    if (parentWindow != DefWindow || offestY != DefOffestY)
                    {
                        notifier = GetNewNotifier(parentWindow, offestY);
                        isNewNotifier = true;
                    }
                    // parentWindow can still be null when there is no main window, and the
                    // application dispatcher is used then.
                    var dp = parentWindow?.Dispatcher ?? Application.Current.Dispatcher;
                    if (notifier == null || dp == null)
                    {
                        // When nothing can be displayed, the message text is written to the log
                        // instead.
                        LogUtil.Info("Toast: " + msg);
                        return;
                    }

                    // Invoke is synchronous, so the show call has already run when the finally
                    // block below disposes a temporary notifier.
                    dp.Invoke(new Action(() =>
                    {
                        try
                        {
                            switch (messageType)
                            {
                                case ToastMessageType.Information:
                                    notifier.ShowInformation(msg, DefMessageOptions);
                                    break;
                                case ToastMessageType.Success:
                                    notifier.ShowSuccess(msg, DefMessageOptions);
                                    break;
                                case ToastMessageType.Warning:
                                    notifier.ShowWarning(msg, DefMessageOptions);
                                    break;
                                case ToastMessageType.Error:
                                    notifier.ShowError(msg, DefMessageOptions);
                                    break;
                                // Question, and any other value, shows as an information toast.
                                default:
                                    notifier.ShowInformation(msg, DefMessageOptions);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex);
                        }
                    }));
                }
                finally
                {
                    // Only a notifier created for this call is disposed; the shared one is kept
                    // for later calls.
                    if (isNewNotifier && notifier != null)
                    {
                        notifier.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {

                LogUtil.Log(ex);
            }

        }



        public static void ShowInformation(string msg, Window parentWindow = null, double offestY = DefOffestY)
        {
            // A null window becomes the main window, which together with the default offset
            // selects the shared notifier.
            ShowMessage(msg, ToastMessageType.Information, parentWindow ?? DefWindow, offestY);
        }

        public static void ShowSuccess(string msg, Window parentWindow = null, double offestY = DefOffestY)
        {
            ShowMessage(msg, ToastMessageType.Success, parentWindow ?? DefWindow, offestY);
        }

        public static void ShowWarning(string msg, Window parentWindow = null, double offestY = DefOffestY)
        {
            ShowMessage(msg, ToastMessageType.Warning, parentWindow ?? DefWindow, offestY);
        }
        public static void ShowError(string msg, Window parentWindow = null, double offestY = DefOffestY)
        {
            ShowMessage(msg, ToastMessageType.Error, parentWindow ?? DefWindow, offestY);
        }
    }
}
