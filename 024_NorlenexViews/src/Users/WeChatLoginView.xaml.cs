/*
 * Runs a third-party sign-in (WeChat by default) through an embedded web page and then finishes
 * the login in the app. When the view loads, a background task asks the view model for a sign-in
 * URL, and the UI thread points the browser at it. Navigations on that browser are counted, and
 * the second one starts a background fetch of the user profile. Depending on the response, the
 * owning window closes and either a dialog to bind an existing account opens or the global user
 * state is updated. IsModifying marks the span from the first page load until that work ends.
 */
using System.Windows;
using WPF.ViewModels;
using Norlenex.ViewModels;
using Norlenex.ViewModels.Users;
using System.Threading.Tasks;
using System;
using Norlenex.Cloud;
using Norlenex.WebApi.Model;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media;
using WPF.Windows;
using Utils;
using WPF.Controls;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// WeChatLoginView.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatLoginView : CustomUserControl
    {
        public WeChatLoginView(LoginThirdActionType loginType = LoginThirdActionType.WeChat)
        {
            InitializeComponent();
            // The view model supplies the sign-in URL, the profile request, the account and the
            // success callback used below; loginType is passed straight through to it.
            this.ViewModel = new WeChatLoginViewModel(loginType);

            this.Loaded += new RoutedEventHandler(WeChatLoginView_Loaded);
            this.Unloaded += new RoutedEventHandler(WeChatLoginView_Unloaded);
        }

        public WeChatLoginViewModel ViewModel { get; private set; }

        void WeChatLoginView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the visual tree clears the busy flag, so it does not stay set if the view is
            // removed before sign-in finishes.
            this.ViewModel.IsModifying = false;
        }

        void WeChatLoginView_Loaded(object sender, RoutedEventArgs e)
        {

            // The URL request runs off the UI thread, and every control access below is marshalled
            // back through UIAction.Run.
            Task.Factory.StartNew(() =>
            {
                var response = this.ViewModel.GetLoginUrl();
                if (response.IsSuccess)
                {
                    // Reset before navigating so the new sign-in page counts as the first load
                    // again, even when the view has been loaded before.
                    _pageLoadCount = 0;

                    UIAction.Run(() =>
                        {
                            // When no browser exists yet, the window control is shown before its
                            // WebBrowser is used below.
                            if (this.WeChatLoginWindowControl.WebBrowser == null)
                            {   
                                this.WeChatLoginWindowControl.Show();
                            }
                            // Removing before adding keeps exactly one subscription when Loaded
                            // fires again, so each navigation increments the counter only once.
                            this.WeChatLoginWindowControl.WebBrowser.Navigated -= WeChatLoginWebBrowser_Navigated;
                            this.WeChatLoginWindowControl.WebBrowser.Navigated += WeChatLoginWebBrowser_Navigated;

                            this.WeChatLoginWindowControl.WebBrowser.Url = new System.Uri(response.Data);
                        });
                }
                else
                {
                    UIAction.Run(() =>
                    {
                        // The error text is looked up by the ErrorCode enum name, so a code whose
                        // member is X reads the resource "ErrorCode.X".
                        CustomMessageBox.Show(ResourceUtil.GetString("ErrorCode." + ((ErrorCode)response.Code).ToString()), this.OwnerWindow, System.Windows.MessageBoxButton.OK);
                    });
                }
            });
        }

        int _pageLoadCount;
        /// <summary>
        /// The first navigation is the sign-in page itself. The second one is treated as sign-in
        /// having completed and starts the profile fetch; later ones start nothing.
        /// </summary>
        void WeChatLoginWebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            _pageLoadCount++;

            if (_pageLoadCount == 1) {
                this.ViewModel.IsModifying = true;
            }

            if (_pageLoadCount == 2)
            {
                // The profile request also runs in the background, and its result is applied on
                // the UI thread.
                Task.Factory.StartNew(() =>
                {
                    var response = this.ViewModel.GetUserInfo();

                    UIAction.Run(() =>
                    {
                        try
                        {
                            // Code 30 takes the binding path: the owner window closes first, then
                            // the binding dialog opens modally with the view model's state and
                            // action.
                            if (response.Code == 30)
                            {
                                //没有绑定用户帐号
                                this.OwnerWindow.Close();
                                var bindView = new BindUserAccountView(ViewModel.State, ViewModel.LoginThirdAction);
                                // The success callback is raised only when binding succeeds, and
                                // any exception from it is logged so it stays inside this handler.
                                bindView.ViewModel.LoginSuccess += (object sd, EventArgs ea) =>
                                {
                                    try
                                    {
                                        if (this.ViewModel._modifySuccess != null)
                                        {
                                            this.ViewModel._modifySuccess(this, new DataEventArgs<string>(this.ViewModel.Account));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogUtil.Log(ex);
                                    }
                                };
                                bindView.ShowDialog();
                                // ShowDialog blocks until the binding dialog closes, so the busy
                                // flag clears only after binding ends, whether or not it
                                // succeeded.
                                this.ViewModel.IsModifying = false;
                            }
                            else
                            {
                                if (!response.IsSuccess)
                                {
                                    CustomMessageBox.Show(ResourceUtil.GetString("ErrorCode." + ((ErrorCode)response.Code).ToString()));
                                } else {
                                    this.OwnerWindow.Close();
                                    AppViewModel.Instance.User.UpdateUserInfo(response.Data);
                                    AppViewModel.Instance.User.IsLogined = true;
                                    // A successful response with null data still sets IsLogined
                                    // first, then reverts it and clears the extra info and storage
                                    // data, leaving the user logged out.
                                    if (response.Data == null) {
                                        AppViewModel.Instance.User.IsLogined = false;
                                        AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                                        AppViewModel.Instance.User.UpdateStorageData(null);
                                    }

                                    // The callback is raised even when the data was null.
                                    if (this.ViewModel._modifySuccess != null)
                                    {
                                        this.ViewModel._modifySuccess(this, new DataEventArgs<string>(this.ViewModel.Account));
                                    }

                                    this.ViewModel.IsModifying = false;
                                }   
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors while applying the result are logged and not rethrown, so
                            // they do not propagate out of the UI-thread action.
                            LogUtil.Log(ex);
                        }
                    });
                });
            }
        }

        public override string GetTitle()
        {
            return ResourceUtil.GetString("WeChatLoginView.Title");
        }

        public void ShowDialog(string caption)
        {
            // Builds a modal message box that shows caption with only an OK button, passing this
            // view as the last argument.
            var messageBox = CustomMessageBox.GetNewInstance(null, caption, MessageBoxButton.OK, Visibility.Collapsed, this);

            messageBox.AllowsTransparency = true;
            if (!messageBox.AllowsTransparency)
            {
                messageBox.BorderThickness = new System.Windows.Thickness(1);
                messageBox.BorderBrush = System.Windows.Application.Current.TryFindResource("Panel.Desc.Foreground.Light") as SolidColorBrush;
            }
            messageBox.ShowDialog();
        }
    }
}
