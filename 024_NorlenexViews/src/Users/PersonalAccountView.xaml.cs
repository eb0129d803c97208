/*
 * Lets the signed-in user edit their account details: the constructor creates a
 * PersonalAccountViewModel, starts refreshing extra user info and cloud storage, and listens to
 * its CommandRequest event. Each requested PersonalActions value opens a matching editor dialog,
 * and that dialog's ModifyStart, ModifyEnd, ModifyError and ModifySuccess events are passed on to
 * this window's view model. A profile picture is handled here instead: it is picked from disk,
 * then on a worker thread it is shrunk to fit 300 pixels, cropped square, uploaded and set as the
 * head image. A successful password or mobile phone change also reaches OnModifySuccess, which
 * closes this window and reopens the login view with the account filled in.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using Utils;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Norlenex.ViewModels.Users;
using Norlenex.ViewModels.Navigates;
using WPF.Windows;
using HandyControl.Tools.Extension;
using HandyControl.Controls;

namespace Norlenex.Views.Users
{
    /// <summary>
    /// 个人账户
    /// </summary>
    public partial class PersonalAccountView : SimpleWindow
    {
        public PersonalAccountView()
        {
            InitializeComponent();
            ViewModel = new PersonalAccountViewModel();
            // Both refresh calls are started without being awaited, so the window is built and
            // shown while the data is still loading and bindings update when it arrives.
            ViewModel.User.RefreshUserAdditionInfoAsync();
            ViewModel.User.RefreshUserCloudStorageAsync();
            // Removing the handler before adding it means this code attaches it at most once.
            ViewModel.CommandRequest -= PersonalAccountViewModel_CommandRequest;
            ViewModel.CommandRequest += PersonalAccountViewModel_CommandRequest;
            // DataContext is set last, after the view model exists and its event is wired, so XAML
            // bindings resolve against a ready object.
            DataContext = ViewModel;
        }

        public PersonalAccountViewModel ViewModel { get; private set; }

        /// <summary>
        /// Sends each action raised by the view model to the method that opens its editor. Actions
        /// not listed in the switch do nothing. Any exception from opening a dialog is logged and
        /// not rethrown, so a failed editor never escapes this event handler.
        /// </summary>
        private void PersonalAccountViewModel_CommandRequest(object sender, PersonalActions action, object agrs)
        {
            try
            {
                switch (action)
                {
                    case PersonalActions.EditProfilePicture:
                        ShowProfilePictureUploadView(sender, agrs);
                        break;
                    case PersonalActions.EditNickname:
                        ShowNicknameEditView(sender, agrs);
                        break;
                    case PersonalActions.EditPassword:
                        ShowPasswordUpdateView(sender, agrs);
                        break;
                    case PersonalActions.EditMobilePhone:
                        ShowMobilePhoneChangeView(sender, agrs);
                        break;
                    case PersonalActions.EditWeChat:
                        ShowWeChatBindView(sender, agrs);
                        break;
                    case PersonalActions.EditCompanyName:
                        ShowCompanyNameEditView(sender, agrs);
                        break;
                    case PersonalActions.EditIndustry:
                        ShowIndustryChangeView(sender, agrs);
                        break;
                    case PersonalActions.EditCompanyAddress:
                        ShowCompanyAddressEditView(sender, agrs);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Only updates from UpdatePasswordViewModel or MobilePhoneChangeViewModel are acted on;
        /// any other sender is ignored. For those two, the user is sent back to the login screen.
        /// </summary>
        public void OnModifySuccess(object sender, object agrs)
        {
            try
            {
                if (sender is UpdatePasswordViewModel)
                {
                    // The work is queued on this window's dispatcher, so it runs on the UI thread
                    // after the current event handler has returned.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // This window is closed before the message box is shown, so the
                            // message is owned by the login window, not by a window that is
                            // closing.
                            this.Close();
                            CustomMessageBox.Show(ResourceUtil.GetString("LoginView.ResetPasswordSuccess"), LoginWindow.Current, MessageBoxButton.OK);
                            string account = string.Empty;
                            // If agrs is not a DataEventArgs<string>, the account stays empty and
                            // the login view opens with a blank account field.
                            DataEventArgs<string> args = agrs as DataEventArgs<string>;
                            if (args != null && args != null)
                            {
                                account = args.Data;
                            }
                            LoginView view = new LoginView();
                            // Saved login details are cleared first, then the account name is set.
                            // The user must sign in again with the new credentials.
                            view.LoginViewModel.ClearLoginInfo();
                            view.LoginViewModel.Account = account;
                            LoginWindow.Show(view);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }));
                }
                else if (sender is MobilePhoneChangeViewModel)
                {
                    // Same flow as the password branch: close this window, show a message on the
                    // login window, then open a cleared login view with the account from agrs.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            this.Close();
                            CustomMessageBox.Show(ResourceUtil.GetString("AccountModifyView.BindSuccess.WeChat"), LoginWindow.Current, MessageBoxButton.OK);
                            string account = string.Empty;
                            DataEventArgs<string> args = agrs as DataEventArgs<string>;
                            if (args != null && args != null)
                            {
                                account = args.Data;
                            }
                            LoginView view = new LoginView();
                            view.LoginViewModel.ClearLoginInfo();
                            view.LoginViewModel.Account = account;
                            LoginWindow.Show(view);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Runs in two stages. On the calling thread it asks for a PNG or JPEG file and checks it.
        /// On a background thread it processes the image and uploads it.
        /// </summary>
        private void ShowProfilePictureUploadView(object sender, object agrs)
        {
            System.IO.FileInfo imgFile = null;

            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "File|*.png;*.jpg;*.jpeg";
                ofd.Multiselect = false;
                ofd.CheckFileExists = true;
                ofd.Title = ResourceUtil.GetString("AccountModifyView.OpenFile.ProfilePicture");
                // ShowDialog returns a nullable bool, and anything other than true (cancelled or
                // closed) ends the method with no message.
                var result = ofd.ShowDialog();
                if (result != true)
                {
                    return;
                }

                imgFile = new System.IO.FileInfo(ofd.FileName);
                // A file that is missing or has zero length is dropped without telling the user.
                if (!imgFile.Exists || imgFile.Length == 0) //大小不能为空
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                UIAction.Run(() =>
                {
                    CustomMessageBox.Show(ex.Message, this, MessageBoxButton.OK);
                });
                return;
            }

            var thread = new Thread(() =>
            {
                // If no user is signed in, the thread exits before OnModifyStart is called, so the
                // view model sees no start or end for this attempt.
                if (!ViewModel.User.IsLogined)
                {
                    return;
                }

                Bitmap bmp = null, resizeImage = null, cutImage = null;

                try
                {
                    // OnModifyStart is paired with the OnModifyEnd in the finally block below, so
                    // the end call runs on success, on an API error and on an exception.
                    ViewModel.OnModifyStart(this, PersonalActions.EditProfilePicture);
                    UIAction.Run(() =>
                    {
                        this.Cursor = Cursors.Wait;
                    });

                    bmp = new Bitmap(imgFile.FullName);

                    // Scales the image to fit in 300 by 300 and keeps its aspect ratio. For
                    // example, 400x900 first becomes 300x675 because of the width, then 133x300
                    // because of the height (300/675 of 300 is about 133.3, cut to 133 by the int
                    // cast).
                    if (bmp.Width > 300 || bmp.Height > 300)
                    {
                        double w1, h1;
                        w1 = bmp.Width;
                        h1 = bmp.Height;
                        if (w1 > 300)
                        {
                            double rate = (double)300 / w1;
                            w1 = 300;
                            h1 = h1 * rate;

                        }
                        if (h1 > 300)
                        {
                            double rate = (double)300 / h1;
                            h1 = 300;
                            w1 = w1 * rate;
                        }
                        resizeImage = ImageUtil.Resize(bmp, (int)w1, (int)h1);
                    }
                    else
                    {
                        resizeImage = bmp;
                    }

                    // Takes a square from the top-left corner, with sides equal to the shorter
                    // side. For example, 300x150 becomes a 150x150 square starting at (0,0).
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, Math.Min(resizeImage.Width, resizeImage.Height), Math.Min(resizeImage.Width, resizeImage.Height));
                    //截取原始图片，不能做引用
                    cutImage = ImageUtil.CutBitmap(resizeImage, rect);

                    // The cropped image is written as a PNG with a GUID file name, so separate
                    // uploads do not overwrite each other's temp file.
                    var filepath = EnvironmentUtil.GetDocTempDir(true);
                    if (!Directory.Exists(filepath))
                    {
                        Directory.CreateDirectory(filepath);
                    }
                    filepath = System.IO.Path.Combine(filepath, Guid.NewGuid().ToString() + ".png");
                    cutImage.Save(filepath, System.Drawing.Imaging.ImageFormat.Png);

                    // Uploading is a two-step process: the file is sent first to get a URL, then
                    // that URL is saved as the user's head image. Success is reported only if both
                    // calls succeed. Otherwise the failing call's Code is cast to ErrorCode and
                    // passed to OnModifyError.
                    var response = CommonApi.UploadFileNochange(filepath);
                    if (response.IsSuccess && !string.IsNullOrWhiteSpace(response.Data.file_url))
                    {
                        var response2 = UserApi.UpdateUserHeadImg(response.Data.file_url);
                        if (response2.IsSuccess)
                        {
                            ViewModel.OnModifySuccess(this, null);
                        }
                        else
                        {
                            ViewModel.OnModifyError(this, (ErrorCode)response2.Code);
                        }
                    }
                    else
                    {
                        ViewModel.OnModifyError(this, (ErrorCode)response.Code);
                    }

                    // The temp PNG is only needed for the upload, so it is deleted once both API
                    // calls have returned.
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                    UIAction.Run(() =>
                    {
                        CustomMessageBox.Show(ex.Message, this, MessageBoxButton.OK);
                    });
                    return;
                }
                finally
                {
                    // Runs on every path, including the early return in the catch block. It ends
                    // the operation, disposes the three bitmaps and puts back the normal cursor on
                    // the UI thread.
                    ViewModel.OnModifyEnd(this, PersonalActions.EditProfilePicture);
                    if (bmp != null)
                    {
                        bmp.Dispose();
                    }
                    if (resizeImage != null)
                    {
                        resizeImage.Dispose();
                    }
                    if (cutImage != null)
                    {
                        cutImage.Dispose();
                    }
                    UIAction.Run(() =>
                    {
                        this.Cursor = Cursors.Arrow;
                    });
                }
            });
            // As a background thread it does not keep the process alive on exit. STA is set for
            // the Bitmap and UI-related calls made on it.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Editors are created new on each call. Their four events are pointed at this window's
        /// view model, so progress, errors and success show up in the personal account view.
        /// </summary>
        private void ShowNicknameEditView(object sender, object agrs)
        {
            NicknameEditView view = new NicknameEditView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            // Opens as a modal dialog owned by this window, so the call blocks until the editor
            // closes.
            view.ShowDialog(this);
        }

        private void ShowPasswordUpdateView(object sender, object agrs)
        {
            UpdatePasswordView view = new UpdatePasswordView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            // Subscribed after the view model's handler, so on success the view model updates
            // first, and then OnModifySuccess closes this window and returns to login.
            view.ViewModel.ModifySuccess -= OnModifySuccess;
            view.ViewModel.ModifySuccess += OnModifySuccess;
            view.ShowDialog(this);
        }

        private void ShowMobilePhoneChangeView(object sender, object agrs)
        {
            MobilePhoneChangeView view = new MobilePhoneChangeView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            // As with the password editor, a successful phone change also calls OnModifySuccess,
            // which returns the user to the login screen.
            view.ViewModel.ModifySuccess -= OnModifySuccess;
            view.ViewModel.ModifySuccess += OnModifySuccess;
            view.ShowDialog(this);
        }

        private void ShowWeChatBindView(object sender, object agrs)
        {
            // The WeChat view is opened in bind mode (LoginThirdActionType.ThirdBind), not as a
            // login, so it links WeChat to the signed-in account.
            var view = new WeChatLoginView(LoginThirdActionType.ThirdBind);
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            // This dialog is given a localized title string instead of an owner window.
            view.ShowDialog(ResourceUtil.GetString("AccountModifyView.Title.WeChat"));
        }

        private void ShowCompanyNameEditView(object sender, object agrs)
        {
            // Company name, industry and company address editors are wired the same way as the
            // nickname editor. Success is reported only to the view model, and this window stays
            // open.
            var view = new Norlenex.Views.Users.CompanyNameEditView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            view.ShowDialog(this);
        }

        private void ShowIndustryChangeView(object sender, object agrs)
        {
            var view = new Norlenex.Views.Users.IndustryChangeView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            view.ShowDialog(this);
        }

        private void ShowCompanyAddressEditView(object sender, object agrs)
        {
            var view = new Norlenex.Views.Users.CompanyAddressEditView();
            view.ViewModel.ModifyStart -= ViewModel.OnModifyStart;
            view.ViewModel.ModifyStart += ViewModel.OnModifyStart;
            view.ViewModel.ModifyEnd -= ViewModel.OnModifyEnd;
            view.ViewModel.ModifyEnd += ViewModel.OnModifyEnd;
            view.ViewModel.ModifyError -= ViewModel.OnModifyError;
            view.ViewModel.ModifyError += ViewModel.OnModifyError;
            view.ViewModel.ModifySuccess -= ViewModel.OnModifySuccess;
            view.ViewModel.ModifySuccess += ViewModel.OnModifySuccess;
            view.ShowDialog(this);
        }
    }
}
