/*
 * Holds the signed-in user's state for data binding. That state comes from three web models (basic
 * info, additional info and cloud storage), each replaced through a private setter that
 * substitutes an empty instance for null and raises change notifications for every derived
 * property. Display properties build fallback chains over these models, for example nickname, then
 * name, then a default owner. Setting IsLogined subscribes to or unsubscribes from
 * ApiBase.LoginError and raises Logined or LoginOuted. The refresh methods fetch data from UserApi
 * through ApiAsyncInvoker and pass the results to the Update methods. Logout acts only when the
 * close-all callback passed to the constructor returns true.
 */
using System;
using System.Text;
using System.Windows.Input;
using Norlenex.ViewModels;
using Utils;
using Utils.MVVM;
using WPF.Windows;
using System.Windows.Media;
using Norlenex.ViewModels.Navigates;

namespace Norlenex.ViewModels.Users
{
    public class UserViewModel : ObservableObject
    {
        /// <summary>
        /// The three model fields below are never exposed as null: each getter creates an empty
        /// instance on demand, and each setter maps null to a new empty instance.
        /// </summary>
        private Norlenex.WebApi.Model.UserInfo _model = null;
        private Norlenex.WebApi.Model.UserAdditionInfoData _addModel = null;
        private Norlenex.WebApi.Model.StorageData _storageData = null;
        /// <summary>
        /// Cached avatar. Null means the next ProfileIcon read while logged in decides again which
        /// image to use and may start a download.
        /// </summary>
        private ImageSource _profileIcon = null;
        private bool _isLoginEnabled = true;
        private bool _isLogined = false;
        private bool _isShowUserInfoEntry = false;
        /// <summary>
        /// Logout proceeds only when this callback returns true. If it is null, Logout never clears
        /// anything.
        /// </summary>
        private Func<bool> closeAllLabel;

        public UserViewModel(Func<bool> closeAllLabelOnLogout)
        {
            // Assigning a new instance raises every Model-dependent notification once, because the
            // field is still null at this point.
            this.Model = new WebApi.Model.UserInfo();
            this.closeAllLabel = closeAllLabelOnLogout;
            this.Initialize();
        }

        protected Norlenex.WebApi.Model.UserInfo Model
        {
            get
            {
                if (this._model == null)
                    this._model = new WebApi.Model.UserInfo();
                return this._model;
            }
            private set
            {
                // object.Equals skips the update when the same instance, or one equal under
                // UserInfo's Equals, is passed.
                if (object.Equals(this._model, value))
                    return;
                // Both branches raise the same property names; the null branch differs only in
                // storing a fresh empty UserInfo, so getters such as Name never dereference null.
                if (value == null)
                {
                    this._model = new Norlenex.WebApi.Model.UserInfo();
                    this.OnPropertyChanged("Name");
                    this.OnPropertyChanged("DisPlayName");
                    this.OnPropertyChanged("DisPlayNick");
                    this.OnPropertyChanged("DisplayUserId");
                    this.OnPropertyChanged("DisPlayNameWithMask");
                    this.OnPropertyChanged("DisPlayNickWithMask");
                    this.OnPropertyChanged("PhoneNumber");
                    this.OnPropertyChanged("HasBoundPhone");
                    this.OnPropertyChanged("Nick");
                    this.OnPropertyChanged("UserId");
                    this.OnPropertyChanged("ProfileIcon");
                    this.OnPropertyChanged("LogoutCommand");
                    this.OnPropertyChanged("Model");
                }
                else
                {
                    this._model = value;
                    this.OnPropertyChanged("Name");
                    this.OnPropertyChanged("DisPlayName");
                    this.OnPropertyChanged("DisPlayNick");
                    this.OnPropertyChanged("DisplayUserId");
                    this.OnPropertyChanged("DisPlayNameWithMask");
                    this.OnPropertyChanged("DisPlayNickWithMask");
                    this.OnPropertyChanged("PhoneNumber");
                    this.OnPropertyChanged("HasBoundPhone");
                    this.OnPropertyChanged("Nick");
                    this.OnPropertyChanged("UserId");
                    this.OnPropertyChanged("ProfileIcon");
                    this.OnPropertyChanged("LogoutCommand");
                    this.OnPropertyChanged("Model");
                }
                this.OnPropertyChanged(() => this.Model);
                // Raises the derived properties again, this time through expression-based
                // notifications.
                this.ModelsPropertysChanged();
            }
        }

        protected Norlenex.WebApi.Model.UserAdditionInfoData AddModel
        {
            get
            {
                if (this._addModel == null)
                    this._addModel = new Norlenex.WebApi.Model.UserAdditionInfoData();
                return this._addModel;
            }
            private set
            {
                // Example: setting this to null twice in a row still notifies both times, because
                // each call compares null against the non-null empty instance stored by the
                // previous call.
                if (object.Equals(this._addModel, value))
                    return;
                if (value == null)
                {
                    this._addModel = new Norlenex.WebApi.Model.UserAdditionInfoData();
                    this.OnPropertyChanged("CompanyAddress");
                    this.OnPropertyChanged("PhoneRegionCode");
                    this.OnPropertyChanged("HasPhoneRegionCode");
                    this.OnPropertyChanged("PhoneNumber");
                    this.OnPropertyChanged("HasBoundPhone");
                    this.OnPropertyChanged("CompanyName");
                    this.OnPropertyChanged("IndustryId");
                    this.OnPropertyChanged("WxOpenId");
                    this.OnPropertyChanged("HasBoundWeChat");
                    this.OnPropertyChanged("LogoutCommand");
                    this.OnPropertyChanged("AddModel");
                }
                else
                {
                    this._addModel = value;
                    this.OnPropertyChanged("CompanyAddress");
                    this.OnPropertyChanged("PhoneRegionCode");
                    this.OnPropertyChanged("HasPhoneRegionCode");
                    this.OnPropertyChanged("PhoneNumber");
                    this.OnPropertyChanged("HasBoundPhone");
                    this.OnPropertyChanged("CompanyName");
                    this.OnPropertyChanged("IndustryId");
                    this.OnPropertyChanged("WxOpenId");
                    this.OnPropertyChanged("HasBoundWeChat");
                    this.OnPropertyChanged("LogoutCommand");
                    this.OnPropertyChanged("AddModel");
                }
                this.OnPropertyChanged(() => this.AddModel);
                this.ModelsPropertysChanged();
            }
        }

        protected Norlenex.WebApi.Model.StorageData CloudStorage
        {
            get
            {
                if (this._storageData == null)
                    this._storageData = new Norlenex.WebApi.Model.StorageData();
                return this._storageData;
            }
            private set
            {
                // The comparison goes through the getter, which first creates an empty StorageData
                // if none exists. UsedTemplateCount is raised by expression only in the non-null
                // branch, though both branches raise it by name below.
                if (object.Equals(this.CloudStorage, value))
                    return;
                if (value == null)
                {
                    this._storageData = new WebApi.Model.StorageData();
                }
                else
                {
                    this._storageData = value;
                    this.OnPropertyChanged(() => this.UsedTemplateCount);
                }
                this.OnPropertyChanged(() => this.CloudStorage);
                this.OnPropertyChanged(() => this.LimitTemplateCount);
                this.OnPropertyChanged(() => this.CanUploadTemplate);
                this.OnPropertyChanged("LimitTemplateCount");
                this.OnPropertyChanged("UsedTemplateCount");
                this.OnPropertyChanged("CloudStorage");
            }
        }

        public string Name
        {
            get { return this.Model.user_name; }
        }

        public string Nick
        {
            get { return this.Model.nick_name; }
        }

        /// <summary>
        /// Falls back to DataOwner.Default when the user name is blank, so the displayed name is
        /// never empty even when logged out.
        /// </summary>
        public string DisPlayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Name))
                    return Norlenex.Cloud.DataOwner.Default;
                else
                    return this.Name;
            }
        }

        /// <summary>
        /// The user name is passed to the phone-number masking helper with '*' as the mask
        /// character.
        /// </summary>
        public string DisPlayNameWithMask
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Name))
                    return Norlenex.Cloud.DataOwner.Default;
                else
                    return Utils.StringUtil.PhoneNumberMasking(this.Name, '*');
            }
        }

        /// <summary>
        /// Resolution order: nickname, then user name, then DataOwner.Default.
        /// </summary>
        public string DisPlayNick
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Nick))
                    return this.DisPlayName;
                else
                    return this.Nick;
            }
        }

        /// <summary>
        /// Same order as DisPlayNick, but the user-name step uses the masked form.
        /// </summary>
        public string DisPlayNickWithMask
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Nick))
                    return this.DisPlayNameWithMask;
                else
                    return this.Nick;
            }
        }

        public string UserId
        {
            get { return this.Model.user_id; }
        }

        /// <summary>
        /// Falls back to DisPlayName, so a user without an id shows the name or the default owner
        /// instead.
        /// </summary>
        public string DisplayUserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.UserId))
                    return this.DisPlayName;
                else
                    return this.UserId;
            }
        }

        public ImageSource ProfileIcon
        {
            get
            {
                // When logged out, the unlogged-in default icon is always returned and the cache
                // is not touched.
                if (this.IsLogined)
                {
                    // With no image URL, the logged-in default is returned without caching it, so
                    // each read checks the URL again.
                    if (this._profileIcon == null)
                    {
                        // 默认头像
                        if (string.IsNullOrWhiteSpace(this.Model.head_img_url))
                            return _defLoginedIcon;

                        // The cache is set to the default before the download is queued, so later
                        // reads return it and do not start more downloads while the first one
                        // runs.
                        this._profileIcon = _defLoginedIcon;
                        // The download is queued through UIAction.STAAsync. Only if the local file
                        // exists and loads to a non-null image does the cache switch to it and
                        // raise ProfileIcon again.
                        UIAction.STAAsync(() =>
                        {
                            Templates.CloudImage cloudImage = new Templates.CloudImage(this.Model.head_img_url, AppViewModel.Instance.GetCurrentUserId());
                            cloudImage.Download();
                            // 使用用户自定义头像
                            if (System.IO.File.Exists(cloudImage.LocalPath))
                            {
                                this._profileIcon = ImageUtil.GetImageSource(cloudImage.LocalPath);
                                if (this._profileIcon != null)
                                    this.OnPropertyChanged(() => this.ProfileIcon);
                            }
                        });
                    }
                    return this._profileIcon;
                }
                return _defUnloginIcon;
            }
            set
            {
                if (object.Equals(this._profileIcon, value))
                    return;
                this._profileIcon = value;
                OnPropertyChanged("ProfileIcon");
                OnPropertyChanged(() => this.ProfileIcon);
            }
        }

        /// <summary>
        /// 单位地址。
        /// </summary>
        public string CompanyAddress
        {
            get { return this.AddModel.address; }
        }

        /// <summary>
        /// Example: a phone value of "86-12345" gives "86" here and "12345" from PhoneNumber. A
        /// value without '-' is returned whole by both properties, so HasPhoneRegionCode is then
        /// true as well.
        /// </summary>
        public string PhoneRegionCode
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.AddModel.phone))
                    return null;
                int posi = this.AddModel.phone.IndexOf('-');
                if (posi < 0)
                    return this.AddModel.phone;
                return this.AddModel.phone.Substring(0, posi);
            }
        }

        public bool HasPhoneRegionCode
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.PhoneRegionCode);
            }
        }

        /// <summary>
        /// 电话。
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                // With no stored phone, the user name is returned as the phone number.
                if (string.IsNullOrWhiteSpace(this.AddModel.phone))
                    return this.Name;
                int posi = this.AddModel.phone.IndexOf('-');
                if (posi < 0)
                    return this.AddModel.phone;
                // Takes everything after the first '-', so any later '-' characters remain in the
                // number.
                return this.AddModel.phone.Substring(posi + 1, this.AddModel.phone.Length - (posi + 1));
            }
        }

        public bool HasBoundPhone
        {
            get
            {
                // Because PhoneNumber already falls back to Name, this is true whenever either the
                // phone or the user name is non-blank.
                return !string.IsNullOrWhiteSpace(this.PhoneNumber) || !string.IsNullOrWhiteSpace(this.Name);
            }
        }

        /// <summary>
        /// 公司名称。
        /// </summary>
        public string CompanyName
        {
            get { return this.AddModel.company_name; }
        }

        /// <summary>
        /// 行业ID。
        /// </summary>
        public string IndustryId
        {
            get { return this.AddModel.industry; }
        }

        /// <summary>
        /// 微信OpenId。
        /// </summary>
        public string WxOpenId
        {
            get { return this.AddModel.wx_open_id; }
        }

        /// <summary>
        /// 已绑定微信。
        /// </summary>
        public bool HasBoundWeChat
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.WxOpenId);
            }
        }

        /// <summary>
        /// 限制的模板数量
        /// </summary>
        public int LimitTemplateCount
        {
            get { return this.CloudStorage.limitTemplateCount; }
        }

        /// <summary>
        /// 已使用的模板数量
        /// </summary>
        public int UsedTemplateCount
        {
            get { return this.CloudStorage.usedTemplateCount; }
        }

        /// <summary>
        /// 是否可以上传模板
        /// </summary>
        public bool CanUploadTemplate
        {
            get
            {
                // Returns true regardless of LimitTemplateCount and UsedTemplateCount.
                return true;
            }
        }

        public bool IsLoginEnabled
        {
            // Read once from AppInfo in Initialize; the private setter has no other caller here.
            get { return _isLoginEnabled; }
            private set
            {
                if (_isLoginEnabled == value)
                    return;
                this._isLoginEnabled = value;
                this.OnPropertyChanged("IsLoginEnabled");
                this.OnPropertyChanged(() => IsLoginEnabled);
            }
        }

        public bool IsLogined
        {
            get { return _isLogined; }
            set
            {
                // The whole block runs only on a real change, so Logined and LoginOuted fire once
                // per transition.
                if (_isLogined != value)
                {
                    try
                    {
                        _isLogined = value;
                        OnPropertyChanged("ProfileIcon");
                        OnPropertyChanged("ShowUserInfoCommand");
                        OnPropertyChanged("LogoutCommand");
                        OnPropertyChanged("IsLogined");
                        if (_isLogined)
                        {
                            // Removing the handler before adding it keeps exactly one subscription
                            // to the static LoginError event, even if this becomes true more than
                            // once.
                            Norlenex.WebApi.ApiBase.LoginError -= new EventHandler(this.ApiBase_LoginError);
                            Norlenex.WebApi.ApiBase.LoginError += new EventHandler(this.ApiBase_LoginError);
                            try
                            {
                                if (this.Logined != null)
                                    this.Logined();
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log(ex);
                            }
                        }
                        else
                        {
                            // On logout the handler is removed and the user-info entry is hidden
                            // before LoginOuted fires.
                            Norlenex.WebApi.ApiBase.LoginError -= new EventHandler(this.ApiBase_LoginError);
                            this.IsShowUserInfoEntry = false;
                            try
                            {
                                if (this.LoginOuted != null)
                                    this.LoginOuted();
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                        throw ex;
                    }
                    finally
                    {
                        // Runs even when an exception is rethrown, so bindings still see the new
                        // IsLogined and ProfileIcon values.
                        this.OnPropertyChanged(() => IsLogined);
                        this.OnPropertyChanged(() => this.ProfileIcon);
                    }
                }
            }
        }

        public bool IsShowUserInfoEntry
        {
            get { return _isShowUserInfoEntry; }
            set
            {
                if (_isShowUserInfoEntry == value)
                    return;
                this._isShowUserInfoEntry = value;
                this.OnPropertyChanged("IsShowUserInfoEntry");
                this.OnPropertyChanged(() => IsShowUserInfoEntry);
            }
        }

        public event Action Logined;

        /// <summary>
        /// 退出登录事件处理器
        /// </summary>
        public event Action LoginOuted;

        /// <summary>
        /// 刷新用户附加信息失败事件处理器。
        /// </summary>
        public event Action<object, Norlenex.WebApi.Model.ErrorCode> RefreshUserAdditionInfoError;

        /// <summary>
        /// 刷新用户附加信息成功事件处理器。
        /// </summary>
        public event EventHandler RefreshUserAdditionInfoSuccess;

        /// <summary>
        /// 刷新用户云存储信息失败事件处理器。
        /// </summary>
        public event Action<object, Norlenex.WebApi.Model.ErrorCode> RefreshCloudStorageError;

        /// <summary>
        /// 刷新用户云存储信息成功事件处理器。
        /// </summary>
        public event EventHandler RefreshCloudStorageSuccess;

        /// <summary>
        /// Virtual, so subclasses can raise more names. It is called after every model replacement
        /// and after UpdateUserAdditionInfo.
        /// </summary>
        protected virtual void ModelsPropertysChanged()
        {
            this.OnPropertyChanged(() => IsLogined);
            this.OnPropertyChanged(() => UserId);
            this.OnPropertyChanged(() => Name);
            this.OnPropertyChanged(() => Nick);
            this.OnPropertyChanged(() => DisPlayName);
            this.OnPropertyChanged(() => DisPlayNick);
            this.OnPropertyChanged(() => DisPlayNameWithMask);
            this.OnPropertyChanged(() => DisPlayNickWithMask);
            this.OnPropertyChanged(() => ProfileIcon);
            this.OnPropertyChanged(() => DisplayUserId);
            this.OnPropertyChanged(() => this.CompanyAddress);
            this.OnPropertyChanged(() => this.PhoneRegionCode);
            this.OnPropertyChanged(() => this.PhoneNumber);
            this.OnPropertyChanged(() => this.HasPhoneRegionCode);
            this.OnPropertyChanged(() => this.CompanyName);
            this.OnPropertyChanged(() => this.IndustryId);
            this.OnPropertyChanged(() => this.WxOpenId);
            this.OnPropertyChanged(() => this.HasBoundWeChat);
            this.OnPropertyChanged(() => this.HasBoundPhone);
        }

        private void Initialize()
        {
            // Copies the application's login-enabled flag; TryAutoLogin and ApiBase_LoginError
            // check it on the shared user before acting.
            this.IsLoginEnabled = AppViewModel.Instance.AppInfo.IsLoginEnabled;
        }

        /// <summary>
        /// 登录、显示登录界面。
        /// </summary>
        public void Login()
        {
            Commands.Login();
        }

        /// <summary>
        /// 客户端启动时的自动登录。
        /// </summary>
        public void TryAutoLogin()
        {
            try
            {
                // The flag is read from AppViewModel.Instance.User rather than this instance. Any
                // exception during auto-login is logged, not thrown.
                if (!AppViewModel.Instance.User.IsLoginEnabled)
                    return;
                LoginViewModel loginViewModel = new LoginViewModel(true);
                loginViewModel.TryAutoLogin();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Writes the field directly instead of going through the IsLogined setter. As a result the
        /// LoginError subscription stays in place, LoginOuted does not fire, and the models are not
        /// cleared; only the IsLogined notification is raised.
        /// </summary>
        private void ApiBase_LoginError(object sender, EventArgs e)
        {
            this._isLogined = false;
            this.OnPropertyChanged(() => this.IsLogined);

            if (AppViewModel.Instance.User.IsLoginEnabled)
            {
                // The login view is shown through UIAction.Run, and only when login is enabled on
                // the shared user.
                UIAction.Run((Action)(() =>
                {
                    ActionManager.Do(this, Actions.ShowLoginView, null);
                }));
            }
        }

        /// <summary>
        /// 更新用户基本信息。
        /// </summary>
        /// <param name="newUserInfo"></param>
        public void UpdateUserInfo(Norlenex.WebApi.Model.UserInfo newUserInfo)
        {
            // Clearing the cached icon makes the next ProfileIcon read reload the avatar from the
            // new model's image URL.
            this._profileIcon = null;
            this.Model = newUserInfo;
        }

        /// <summary>
        /// 更新用户附加信息。
        /// </summary>
        /// <param name="newUserAdditionInfo"></param>
        public void UpdateUserAdditionInfo(Norlenex.WebApi.Model.UserAdditionInfoData newUserAdditionInfo)
        {
            this._profileIcon = null;
            // When the argument is null, AddModel becomes an empty instance. The copy steps below
            // then write its field values into Model as well.
            this.AddModel = newUserAdditionInfo;
            // The name, nickname, id and image URL are copied into Model in place, so Model's own
            // setter does not fire; ModelsPropertysChanged at the end raises the affected names
            // instead.
            if (this.Model.user_name != this.AddModel.username)
                this.Model.user_name = this.AddModel.username;
            if (this.Model.nick_name != this.AddModel.nickname)
                this.Model.nick_name = this.AddModel.nickname;
            if (this.Model.user_id != this.AddModel.userId)
                this.Model.user_id = this.AddModel.userId;
            if (this.Model.head_img_url != this.AddModel.headImgUrl)
            {
                this.Model.head_img_url = this.AddModel.headImgUrl;
                this._profileIcon = null;
            }
            this.ModelsPropertysChanged();
        }

        /// <summary>
        /// 更新用户云空间信息。
        /// </summary>
        /// <param name="newCloudStorage"></param>
        public void UpdateStorageData(Norlenex.WebApi.Model.StorageData newCloudStorage)
        {
            this.CloudStorage = newCloudStorage;
        }

        public void ShowUserInfo()
        {
            this.IsShowUserInfoEntry = false;
            if (!this.IsLogined)
                return;
            Commands.ShowUserInfoView();
        }

        /// <summary>
        /// isUser true shows an OK/Cancel confirmation first, and any answer other than OK cancels.
        /// Callers that pass false skip the prompt.
        /// </summary>
        public void Logout(bool isUser = false)
        {
            this.IsShowUserInfoEntry = false;
            if (isUser && CustomMessageBox.Show(ResourceUtil.GetString("UserView.LogoutTip"), ResourceUtil.GetString("MessageBox.Tip"), System.Windows.MessageBoxButton.OKCancel)
                != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            // A null callback, or one that returns false, leaves the login state and models
            // untouched.
            if (closeAllLabel != null && closeAllLabel.Invoke())
            {
                try
                {
                    // An early return here still runs the finally block, so the models are cleared
                    // even when the user was not logged in.
                    if (!this.IsLogined)
                        return;
                    LoginViewModel loginViewModel = new LoginViewModel(false);
                    loginViewModel.Logout();
                    // Runs only if the server logout call does not throw; otherwise the exception
                    // is logged and IsLogined keeps its value while the models are still reset.
                    this.IsLogined = false;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
                finally
                {
                    this.UpdateUserInfo(null);
                    this.UpdateUserAdditionInfo(null);
                    this.UpdateStorageData(null);
                }
            }
        }

        /// <summary>
        /// 刷新用户附加信息。
        /// </summary>
        public void RefreshUserAdditionInfoAsync()
        {
            if (!this.IsLogined)
                return;

            // Fire-and-forget refresh with a time-out value of 30000. The result is reported only
            // through the RefreshUserAdditionInfo events.
            WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.UserAdditionInfoData>> apiAsyncInvoker = new WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.UserAdditionInfoData>>(() =>
            {
                return WebApi.UserApi.GetUserAdditionInfo();
            }, 30000);
            apiAsyncInvoker.ActionTimeOut += (s, e) =>
            {
                try
                {
                    if (this.RefreshUserAdditionInfoError != null)
                        this.RefreshUserAdditionInfoError(this, WebApi.Model.ErrorCode.TimeOutError);
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            };
            apiAsyncInvoker.ActionCompleted += (s, resp) =>
            {
                try
                {
                    // On success the new data goes through UpdateUserAdditionInfo, which also
                    // syncs the name, nickname, id and avatar URL into Model.
                    if (resp.IsSuccess)
                    {
                        this.UpdateUserAdditionInfo(resp.Data);
                        if (this.RefreshUserAdditionInfoSuccess != null)
                            this.RefreshUserAdditionInfoSuccess(this, new EventArgs());
                    }
                    else
                    {
                        // A failed response's code is cast directly to ErrorCode.
                        if (this.RefreshUserAdditionInfoError != null)
                            this.RefreshUserAdditionInfoError(this, (WebApi.Model.ErrorCode)resp.Code);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            };
            apiAsyncInvoker.Start();
        }

        /// <summary>
        /// 刷新用户云存储信息。
        /// </summary>
        /// <returns></returns>
        public Norlenex.WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.StorageData>> RefreshUserCloudStorageAsync()
        {
            // Returns the started invoker so callers can wait on it; returns null when not logged
            // in, which RefreshUserCloudStorage checks before waiting.
            if (!this.IsLogined)
                return null;

            WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.StorageData>> apiAsyncInvoker = new WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.StorageData>>(() =>
            {
                return WebApi.UserApi.GetStorage();
            }, 30000);
            apiAsyncInvoker.ActionTimeOut += (s, e) =>
            {
                try
                {
                    if (this.RefreshCloudStorageError != null)
                        this.RefreshCloudStorageError(this, WebApi.Model.ErrorCode.TimeOutError);
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            };
            apiAsyncInvoker.ActionCompleted += (s, resp) =>
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        this.UpdateStorageData(resp.Data);
                        if (this.RefreshCloudStorageSuccess != null)
                            this.RefreshCloudStorageSuccess(this, new EventArgs());
                    }
                    else
                    {
                        if (this.RefreshCloudStorageError != null)
                            this.RefreshCloudStorageError(this, (WebApi.Model.ErrorCode)resp.Code);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            };
            apiAsyncInvoker.Start();
            return apiAsyncInvoker;
        }

        /// <summary>
        /// Blocking variant: waits for the async refresh to finish. Any exception, including one
        /// from Wait, is logged instead of thrown.
        /// </summary>
        public void RefreshUserCloudStorage()
        {
            try
            {

                Norlenex.WebApi.ApiAsyncInvoker<Norlenex.Cloud.Response<WebApi.Model.StorageData>> cloudStorageInvoker = this.RefreshUserCloudStorageAsync();
                if (cloudStorageInvoker != null)
                    cloudStorageInvoker.Wait();
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Each command getter below builds a new RelayCommand on every read.
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                return new RelayCommand(this.Login);
            }
        }

        public ICommand ShowUserInfoCommand
        {
            get
            {
                return new RelayCommand(this.ShowUserInfo);
            }
        }

        public ICommand LogoutCommand
        {
            get
            {
                // The command parameter is bound to Logout's isUser argument, which decides
                // whether the confirmation prompt is shown.
                return new RelayCommand<bool>(this.Logout);
            }
        }

        /// <summary>
        /// Static default avatars loaded from resources in the Norlenex.Views assembly, shared by
        /// every instance.
        /// </summary>
        private static ImageSource _defUnloginIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Norlenex.Views;component/Themes/Images/User/UnloginDef.png", UriKind.Relative));
        private static ImageSource _defLoginedIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Norlenex.Views;component/Themes/Images/User/LoginedDef.png", UriKind.Relative));
    }
}
