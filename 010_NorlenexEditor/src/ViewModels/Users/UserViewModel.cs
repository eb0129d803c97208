/*
 * Holds the signed-in user's state for the editor's views. Three backing records (basic user info,
 * additional profile info and cloud storage figures) are replaced through the Update methods, and
 * each replacement raises PropertyChanged for the display properties derived from it. IsLogined
 * drives the session: turning it on subscribes to ApiBase.LoginError and raises Logined, and
 * turning it off unsubscribes and raises LoginOuted. The Refresh methods fetch additional info and
 * storage from UserApi through ApiAsyncInvoker with a 30 second limit and report through success
 * and error events. Logout first asks the supplied callback to close all labels, and only then
 * ends the session and resets the records.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.ViewModels.Navigates;
using System;
using System.Windows.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System.IO;
using norlenex.Editor.Controls;
using Norlenex.Templates;
using Norlenex.WebApi;
using Norlenex.Templates.Cloud;
using norlenex.util;
using System.Threading.Tasks;
using Actions = norlenex.Editor.ViewModels.Navigates.Actions;

namespace norlenex.Editor.ViewModels.Users
{
    public class UserViewModel : ObservableObject
    {
        private UserInfo _model;
        private UserAdditionInfoData _addModel;
        private StorageData _storageData;

        /// <summary>
        /// Shared default icons, loaded once per process from embedded assets; ProfileIcon returns
        /// them whenever no downloaded picture is available.
        /// </summary>
        private static Bitmap _defUnloginIcon = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/User/UnloginDef.png")));
        private static Bitmap _defLoginedIcon = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/User/LoginedDef.png")));
        private Bitmap _profileIcon;
        private bool _isLoginEnabled = true;
        private bool _isLogined;
        private bool _isShowUserInfoEntry;
        /// <summary>
        /// Supplied by the constructor's caller; Logout proceeds only when this callback exists and
        /// returns true.
        /// </summary>
        private Func<Task<bool>> closeAllLabel;

        /// <summary>
        /// Never returns null: a missing or null-assigned record is replaced by an empty UserInfo,
        /// so derived properties read empty fields instead of throwing. Every assignment also runs
        /// ModelsPropertysChanged.
        /// </summary>
        protected UserInfo Model
        {
            get
            {
                if (_model == null)
                {
                    _model = new UserInfo();
                }
                return _model;
            }
            private set
            {
                if (value == null)
                {
                    _model = new UserInfo();
                }
                else
                {
                    _model = value;
                }
                OnPropertyChanged(nameof(Model));
                ModelsPropertysChanged();
            }
        }

        protected UserAdditionInfoData AddModel
        {
            get
            {
                if (_addModel == null)
                {
                    _addModel = new UserAdditionInfoData();
                }
                return _addModel;
            }
            private set
            {
                if (value == null)
                {
                    _addModel = new UserAdditionInfoData();
                }
                else
                {
                    _addModel = value;
                }
                OnPropertyChanged(nameof(AddModel));
                ModelsPropertysChanged();
            }
        }
        
        /// <summary>
        /// A null assignment resets to an empty StorageData. UsedTemplateCount is announced only
        /// for a non-null value, while LimitTemplateCount and CanUploadTemplate are announced
        /// either way.
        /// </summary>
        protected StorageData CloudStorage
        {
            get
            {
                if (_storageData == null)
                {
                    _storageData = new StorageData();
                }
                return _storageData;
            }
            private set
            {
                if (value == null)
                {
                    _storageData = new StorageData();
                }
                else
                {
                    _storageData = value;
                    OnPropertyChanged(nameof(UsedTemplateCount));
                }
                OnPropertyChanged(nameof(CloudStorage));
                OnPropertyChanged(nameof(LimitTemplateCount));
                OnPropertyChanged(nameof(CanUploadTemplate));
            }
        }

        public event Action Logined;
        public event Action LoginOuted;

        public string Name
        {
            get
            {
                return Model.user_name;
            }
        }

        public string Nick
        {
            get
            {
                return Model.nick_name;
            }
        }

        /// <summary>
        /// Falls back to DataOwner.Default when no user name is set, for example after logout, when
        /// Model is an empty UserInfo.
        /// </summary>
        public string DisPlayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return DataOwner.Default;
                }
                return Name;
            }
        }

        public string DisPlayNameWithMask
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return DataOwner.Default;
                }
                // Only this property and DisPlayNickWithMask pass the user name through
                // StringUtil.PhoneNumberMasking; a set nick is shown unmasked.
                return Util.StringUtil.PhoneNumberMasking(Name);
            }
        }

        /// <summary>
        /// Falls back through DisPlayName, so an empty nick together with an empty name ends at
        /// DataOwner.Default.
        /// </summary>
        public string DisPlayNick
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Nick))
                {
                    return DisPlayName;
                }
                return Nick;
            }
        }

        public string DisPlayNickWithMask
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Nick))
                {
                    return DisPlayNameWithMask;
                }
                return Nick;
            }
        }

        public string UserId
        {
            get
            {
                return Model.user_id;
            }
        }

        public string DisplayUserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(UserId))
                {
                    return DisPlayName;
                }
                return UserId;
            }
        }

        /// <summary>
        /// While logged in with a head image URL, the first read returns the default logged-in icon
        /// and starts a download. If the file then exists and decodes, the field is replaced and
        /// PropertyChanged is raised, so bindings read again and get the downloaded bitmap. Storing
        /// the default in the field before the download means later reads return it without
        /// starting a second download. When logged out, the unlogged icon is returned and the
        /// cached field is left as it is.
        /// </summary>
        public Bitmap ProfileIcon
        {
            get
            {
                if (IsLogined)
                {
                    if (_profileIcon is null)
                    {
                        if (string.IsNullOrWhiteSpace(Model.head_img_url))
                        {
                            return _defLoginedIcon;
                        }
                        _profileIcon = _defLoginedIcon;
                        // The download is waited on synchronously inside the delegate handed to
                        // UIAction.STAAsync, not in the getter itself.
                        UIAction.STAAsync(() =>
                        {
                            // The profile picture is stored under the current user's id, while
                            // symbol images use the Owner scope, which defaults to "Public".
                            var img = new CloudImage(Model.head_img_url, AppViewModel.Instance.GetCurrentUserId());
                            img.DownloadAsync()
                               .GetAwaiter()
                               .GetResult();
                            if (File.Exists(img.LocalPath))
                            {
                                _profileIcon = ImageUtil.GetImageSource(img.LocalPath);
                                if (_profileIcon is not null)
                                {
                                    OnPropertyChanged(nameof(ProfileIcon));
                                }
                            }
                        });
                    }
                    return _profileIcon;
                }
                return _defUnloginIcon;
            }
            set
            {
                _profileIcon = value;
                OnPropertyChanged(nameof(ProfileIcon));
            }
        }

        public string CompanyAddress
        {
            get
            {
                return AddModel.address;
            }
        }

        /// <summary>
        /// Splits the phone at the first '-': for "86-12345" the region code is "86". With no '-',
        /// the whole phone is returned here, and PhoneNumber returns it too.
        /// </summary>
        public string PhoneRegionCode
        {
            get
            {
                if (string.IsNullOrWhiteSpace(AddModel.phone))
                {
                    return null;
                }
                var n = AddModel.phone.IndexOf('-');
                if (n < 0)
                {
                    return AddModel.phone;
                }
                return AddModel.phone.Substring(0, n);
            }
        }

        public bool HasPhoneRegionCode
        {
            get
            {
                return !string.IsNullOrWhiteSpace(PhoneRegionCode);
            }
        }

        /// <summary>
        /// Text after the first '-', for example "12345" from "86-12345". When no phone is stored,
        /// the user name is used instead.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(AddModel.phone))
                {
                    return Name;
                }
                var n = AddModel.phone.IndexOf('-');
                if (n < 0)
                {
                    return AddModel.phone;
                }
                return AddModel.phone.Substring(n + 1, AddModel.phone.Length - (n + 1));
            }
        }

        /// <summary>
        /// True whenever the user name is non-empty, since PhoneNumber also falls back to Name.
        /// </summary>
        public bool HasBoundPhone
        {
            get
            {
                return !string.IsNullOrWhiteSpace(PhoneNumber) || !string.IsNullOrWhiteSpace(Name);
            }
        }

        public string CompanyName
        {
            get
            {
                return AddModel.company_name;
            }
        }

        public string IndustryId
        {
            get
            {
                return AddModel.industry;
            }
        }

        public string WxOpenId
        {
            get
            {
                return AddModel.wx_open_id;
            }
        }

        public bool HasBoundWeChat
        {
            get
            {
                return !string.IsNullOrWhiteSpace(WxOpenId);
            }
        }
        
        public int LimitTemplateCount
        {
            get
            {
                return CloudStorage.limitTemplateCount;
            }
        }

        public int UsedTemplateCount
        {
            get
            {
                return CloudStorage.usedTemplateCount;
            }
        }

        public bool CanUploadTemplate
        {
            get
            {
                return true;
            }
        }

        public event Action<object, ErrorCode> RefreshUserAdditionInfoError;
        public event EventHandler RefreshUserAdditionInfoSuccess;

        public event Action<object, ErrorCode> RefreshCloudStorageError;
        public event EventHandler RefreshCloudStorageSuccess;

        public bool IsLoginEnabled
        {
            get
            {
                return _isLoginEnabled;
            }
            private set
            {
                _isLoginEnabled = value;
                OnPropertyChanged(nameof(IsLoginEnabled));
            }
        }

        public bool IsLogined
        {
            get
            {
                return _isLogined;
            }
            set
            {
                // Only a real change does work. Exceptions from Logined or LoginOuted subscribers
                // are logged and don't stop the rest, and any other exception is logged and
                // rethrown.
                if (_isLogined != value)
                {
                    try
                    {
                        _isLogined = value;
                        if (_isLogined)
                        {
                            // Removing before adding keeps this handler attached to
                            // ApiBase.LoginError at most once, even across repeated logins.
                            ApiBase.LoginError -= ApiBase_LoginError;
                            ApiBase.LoginError += ApiBase_LoginError;
                            try
                            {
                                if (Logined != null)
                                {
                                    Logined();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Error:{ex}");
                            }
                        }
                        else
                        {
                            ApiBase.LoginError -= ApiBase_LoginError;
                            // Ending the session also hides the user info entry.
                            IsShowUserInfoEntry = false;
                            try
                            {
                                if (LoginOuted != null)
                                {
                                    LoginOuted();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Error:{ex}");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                        throw ex;
                    }
                    finally
                    {
                        // Raised in finally, so bindings refresh even if something above throws;
                        // ProfileIcon is included because its result depends on the login state.
                        OnPropertyChanged(nameof(IsLogined));
                        OnPropertyChanged(nameof(ProfileIcon));
                    }
                }
            }
        }

        public bool IsShowUserInfoEntry
        {
            get
            {
                return _isShowUserInfoEntry;
            }
            set
            {
                _isShowUserInfoEntry = value;
                OnPropertyChanged(nameof(IsShowUserInfoEntry));
            }
        }

        /// <summary>
        /// Model is assigned first, so ModelsPropertysChanged runs once with an empty record before
        /// Initialize reads the app setting.
        /// </summary>
        public UserViewModel(Func<Task<bool>> closeAllLabelOnLogout)
        {
            Model = new UserInfo();
            closeAllLabel = closeAllLabelOnLogout;
            Initialize();
        }

        /// <summary>
        /// Announces every property derived from Model or AddModel. A new derived property must be
        /// added here, or its bindings won't refresh when a record is replaced. The storage-based
        /// properties are announced by the CloudStorage setter instead.
        /// </summary>
        protected virtual void ModelsPropertysChanged()
        {
            OnPropertyChanged(nameof(IsLogined));
            OnPropertyChanged(nameof(UserId));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Nick));
            OnPropertyChanged(nameof(DisPlayName));
            OnPropertyChanged(nameof(DisPlayNick));
            OnPropertyChanged(nameof(DisPlayNameWithMask));
            OnPropertyChanged(nameof(DisPlayNickWithMask));
            OnPropertyChanged(nameof(ProfileIcon));
            OnPropertyChanged(nameof(DisplayUserId));
            OnPropertyChanged(nameof(CompanyAddress));
            OnPropertyChanged(nameof(PhoneRegionCode));
            OnPropertyChanged(nameof(PhoneNumber));
            OnPropertyChanged(nameof(HasPhoneRegionCode));
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(IndustryId));
            OnPropertyChanged(nameof(WxOpenId));
            OnPropertyChanged(nameof(HasBoundWeChat));
            OnPropertyChanged(nameof(HasBoundPhone));
        }
        
        private void Initialize()
        {
            // The flag is copied once at construction, so later changes to the app setting are not
            // seen here.
            IsLoginEnabled = AppViewModel.Instance.AppInfo.IsLoginEnabled;
        }

        public void Login()
        {
            Navigates.Commands.Login();
        }

        public void TryAutoLogin()
        {
            try
            {
                // Reads the flag through the app-wide User instance rather than this object's own
                // property.
                if (!AppViewModel.Instance.User.IsLoginEnabled)
                {
                    return;
                }
                var model = new LoginViewModel(true); 
                model.TryAutoLogin();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Writes the field directly instead of going through the IsLogined setter. The handler
        /// therefore stays subscribed, and neither LoginOuted nor the IsShowUserInfoEntry reset
        /// runs. If login is enabled, the login view is then shown through UIAction.Run.
        /// </summary>
        private void ApiBase_LoginError(object sender, EventArgs e)
        {
            _isLogined = false;
            OnPropertyChanged(nameof(IsLogined));
            if (AppViewModel.Instance.User.IsLoginEnabled)
            {
                UIAction.Run(() =>
                {
                    ActionManager.Do(this, Actions.ShowLoginView, null);
                });
            }
        }
            
        /// <summary>
        /// Clearing the cached icon makes the next ProfileIcon read download the new picture;
        /// passing null resets Model to an empty record.
        /// </summary>
        public void UpdateUserInfo(UserInfo newUserInfo)
        {
            _profileIcon = null;
            Model = newUserInfo;
        }

        /// <summary>
        /// Copies the name, nick, id and head image URL from the addition info into Model so both
        /// records agree, then announces every derived property. Passing null resets AddModel to an
        /// empty record and so writes that record's values into Model as well.
        /// </summary>
        public void UpdateUserAdditionInfo(UserAdditionInfoData newUserAdditionInfo)
        {
            _profileIcon = null;
            AddModel = newUserAdditionInfo;
            if (Model.user_name != AddModel.username)
            {
                Model.user_name = AddModel.username;
            }
            if (Model.nick_name != AddModel.nickname)
            {
                Model.nick_name = AddModel.nickname;
            }
            if (Model.user_id != AddModel.userId)
            {
                Model.user_id = AddModel.userId;
            }
            if (Model.head_img_url != AddModel.headImgUrl)
            {
                Model.head_img_url = AddModel.headImgUrl;
                _profileIcon = null;
            }
            ModelsPropertysChanged();
        }

        public void UpdateStorageData(StorageData newCloudStorage)
        {
            CloudStorage = newCloudStorage;
        }

        public void ShowUserInfo()
        {
            IsShowUserInfoEntry = false;
            if (!IsLogined)
            {
                return;
            }
            Navigates.Commands.ShowUserInfoView();
        }

        /// <summary>
        /// When isUser is true, the user must confirm in a message box first. After that, nothing
        /// happens unless closeAllLabel is set and returns true. The finally block resets all three
        /// records even when the LoginViewModel logout throws, and also when the session is already
        /// logged out, because the early return inside try still runs finally.
        /// </summary>
        public async void Logout(bool isUser = false)
        {
            IsShowUserInfoEntry = false;
            if (isUser)
            {
                var r = await CustomMessageBox.ShowAsync(ResourceUtil.GetString("UserView.LogoutTip"), ResourceUtil.GetString("MessageBox.Tip"), ButtonEnum.OkCancel);
                if (r != ButtonResult.Ok)
                {
                    return;
                }
           }
            if(closeAllLabel is not null)
            {
                var res = await closeAllLabel();
                if (res)
                {
                    try
                    {
                        if (!IsLogined)
                        {
                            return;
                        }
                        var model = new LoginViewModel();
                        model.Logout();
                        IsLogined = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    finally
                    {
                        UpdateUserInfo(null);
                        UpdateUserAdditionInfo(null);
                        UpdateStorageData(null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once while logged out. The request runs through ApiAsyncInvoker with a 30000
        /// ms limit. A timeout raises RefreshUserAdditionInfoError with ErrorCode.TimeOut, and a
        /// failed response raises it with the response code cast to ErrorCode. Success updates
        /// AddModel and Model before RefreshUserAdditionInfoSuccess is raised. Exceptions thrown by
        /// handlers are logged.
        /// </summary>
        public void RefreshUserAdditionInfoAsync()
        {
            if (!IsLogined)
            {
                return;
            }
            var ac = new ApiAsyncInvoker<norlenex.Util.Response<UserAdditionInfoData>>(() =>
            {
                var res = UserApi.GetUserAdditionInfo();
                return res;
            }, 30000);
            ac.ActionTimeOut += (s, e) =>
            {
                try
                {
                    RefreshUserAdditionInfoError?.Invoke(this, ErrorCode.TimeOut);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            ac.ActionCompleted += (s, resp) =>
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        UpdateUserAdditionInfo(resp.Data);
                        RefreshUserAdditionInfoSuccess?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        RefreshUserAdditionInfoError?.Invoke(this, (ErrorCode)resp.Code);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            ac.Start();            
        }

        /// <summary>
        /// Follows the same pattern for storage figures, but returns the invoker so callers can
        /// wait on it; null means the user is logged out and no request was made.
        /// </summary>
        public ApiAsyncInvoker<Util.Response<StorageData>> RefreshUserCloudStorageAsync()
        {
            if (!IsLogined)
            {
                return null;
            }
            var ac = new ApiAsyncInvoker<norlenex.Util.Response<StorageData>>(() =>
            {
                var res = UserApi.GetStorage();
                return res;
            }, 30000);
            ac.ActionTimeOut += (s, e) =>
            {
                try
                {
                    RefreshCloudStorageError?.Invoke(this, ErrorCode.TimeOut);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            ac.ActionCompleted += (s, resp) =>
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        UpdateStorageData(resp.Data);
                        RefreshCloudStorageSuccess?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        RefreshCloudStorageError?.Invoke(this, (ErrorCode)resp.Code);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            ac.Start();
            return ac;
        }

        /// <summary>
        /// Blocking variant: it waits on the invoker returned above. While logged out it returns at
        /// once with nothing refreshed, and any exception is logged.
        /// </summary>
        public void RefreshUserCloudStorage()
        {
            try
            {
                var ac = RefreshUserCloudStorageAsync();
                if(ac is not null)
                {
                    ac.Wait();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Each read of this property creates a new RelayCommand.
        /// </summary>
        public ICommand LoginCommand
        {
            get
            {
                return new RelayCommand(Login);
            }
        }

        public ICommand ShowUserInfoCommand
        {
            get
            {
                return new RelayCommand(ShowUserInfo);
            }
        }

        /// <summary>
        /// RelayCommand&lt;bool&gt; passes the command parameter to Logout as isUser.
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return new RelayCommand<bool>(Logout);
            }
        }
    }
}
