/*
 * Backs the login form: the constructor moves a legacy saved-login file into place and then
 * refills Account and Password from it. Login sends those fields, with the selected region,
 * through an ApiAsyncInvoker. On success its completion handler saves the login info, pushes the
 * returned user data into AppViewModel.Instance.User and raises LoginSuccess. Failures and
 * timeouts raise LoginFailed with an ErrorCode. IsLogining stays true for the whole request, which
 * blocks a second Login and keeps CanLogin false until a handler clears it.
 */
using System.Text;
using System.Windows.Input;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Editor.ViewModels.Regions;
using norlenex.util;
using norlenex.Util;
using Norlenex.WebApi;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace norlenex.Editor.ViewModels.Users;

public class LoginViewModel : ObservableObject
{
    /// <summary>
    /// Age limit in days for a remembered password. GetLoginInfo decrypts the password only when
    /// the last login is less than this many days old: a login 3 days ago keeps it, while one 8
    /// days ago blanks the password but keeps the account.
    /// </summary>
    public const int ExpiredDay = 7;
    public LoginViewModel(bool isForAutoLogin = false)
    {
        MaxAccountLength = 20;
        MinPasswordLength = 6;
        MaxPasswordLength = 20;

        // Runs before GetLoginInfo so that a copied legacy file is read from the current location.
        Upgrade();

        IsForAutoLogin = isForAutoLogin;

        // Defaults to the first known region; Region stays null when the list is empty, and
        // LoginAcion reads Region.Code.
        Region = RegionsViewModel.Instance.FirstOrDefault();
        var info = GetLoginInfo();
        // A missing or unreadable file leaves both fields unset; an expired entry still restores
        // the account, with an empty password.
        if (info != null)
        {
            Account = info.Account;
            Password = info.Password;
        }
    }

    /// <summary>
    /// Logs in only when the restored fields already satisfy CanLogin, so an expired, blanked
    /// password skips the attempt.
    /// </summary>
    public void TryAutoLogin()
    {
        if(CanLogin)
        {
            Login();
        }
    }

    private bool _isForAutoLogin;
    public bool IsForAutoLogin
    {
        get
        {
            return _isForAutoLogin;
        }
        set
        {
            if (_isForAutoLogin != value)
            {
                _isForAutoLogin = value;
                base.OnPropertyChanged("IsForAutoLogin");
            }
        }
    }

    private RegionViewModel _region;
    public RegionViewModel Region
    {
        get
        {
            return _region;
        }
        set
        {
            if (_region != value)
            {
                _region = value;
                base.OnPropertyChanged("Region");
            }
        }
    }

    /// <summary>
    /// Set once in the constructor for the view; CanLogin applies its own literal minimums of 3 and
    /// 6.
    /// </summary>
    public int MaxAccountLength { get; private set; }

    public int MinPasswordLength { get; private set; }

    public int MaxPasswordLength { get; private set; }

    private string _account;
    public string Account
    {
        get
        {
            return _account;
        }
        set
        {
            if (_account != value)
            {
                _account = value;
                base.OnPropertyChanged("Account");
                // CanLogin depends on Account, so its change is announced as well for bound
                // controls.
                base.OnPropertyChanged("CanLogin");
            }
        }
    }

    private string _password;
    public string Password
    {
        get
        {
            return _password;
        }
        set
        {
            if (_password != value)
            {
                _password = value;
                base.OnPropertyChanged("Password");
                base.OnPropertyChanged("CanLogin");
            }
        }
    }

    /// <summary>
    /// Each read builds a new RelayCommand around Login with no can-execute check, so Login's
    /// IsLogining guard is what stops repeated attempts.
    /// </summary>
    public ICommand LoginCommand => new RelayCommand(Login);

    /// <summary>
    /// False while a request is running, when Account is blank or shorter than 3 characters, or
    /// when Password is blank or shorter than 6; for example, account "abc" with password "12345"
    /// fails on the password.
    /// </summary>
    public bool CanLogin
    {
        get
        {
            if (IsLogining)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(Account) || Account.Length < 3)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(Password) || Password.Length < 6)
            {
                return false;
            }
            return true;
        }
    }

    public event EventHandler LoginSuccess;
    public event LoginFailedEventHandler LoginFailed;
    private bool _isLogining;
    public bool IsLogining
    {
        get
        {
            return _isLogining;
        }
        set
        {
            if (_isLogining != value)
            {
                _isLogining = value;
                base.OnPropertyChanged("IsLogining");
                base.OnPropertyChanged("CanLogin");
            }
        }
    }

    /// <summary>
    /// Holds the invoker for the latest attempt; each Login replaces it and subscribes the handlers
    /// again.
    /// </summary>
    private ApiAsyncInvoker<Response<Norlenex.WebApi.Model.UserInfo>> _apiAsyncInvoker;
    /// <summary>
    /// Request body run by the invoker; it uses Account, Password and Region as they are when it
    /// runs, with the desktop client type.
    /// </summary>
    private Response<Norlenex.WebApi.Model.UserInfo> LoginAcion()
    {
        return UserApi.Login(Account, Password, Region.Code, Norlenex.WebApi.Model.ClientType.LeaDesignerDesktop);
    }

    public void Login()
    {
        try
        {
            if (IsLogining)
            {
                return;
            }
            // Set before the invoker starts so a second call returns early; only the completion
            // and timeout handlers reset it.
            IsLogining = true;
            _apiAsyncInvoker = new ApiAsyncInvoker<Response<Norlenex.WebApi.Model.UserInfo>>(LoginAcion, 30000);
            _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
            // Handlers are attached before Start so the outcome of this attempt reaches them.
            _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
            _apiAsyncInvoker.Start();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    private void _apiAsyncInvoker_ActionCompleted(object sender, Response<Norlenex.WebApi.Model.UserInfo> response)
    {
        if (response.IsSuccess)
        {
            // Credentials are saved first, which restarts the seven-day window from now.
            SaveLoginInfo();

            AppViewModel.Instance.User.UpdateUserInfo(response.Data);

            AppViewModel.Instance.User.IsLogined = true;

            // A success without user data is treated as not logged in: the flag set just above is
            // reverted and the additional and storage data are cleared, yet LoginSuccess is still
            // raised below.
            if (response.Data == null)
            {
                AppViewModel.Instance.User.IsLogined = false;
                AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                AppViewModel.Instance.User.UpdateStorageData(null);
            }

            if (LoginSuccess != null)
            {
                LoginSuccess.Invoke(this, new EventArgs());
            }
        }
        else
        {
            if (LoginFailed != null)
            {
                // The numeric response code is cast directly to ErrorCode for listeners.
                LoginFailed.Invoke(this, (Norlenex.WebApi.Model.ErrorCode)response.Code);
            }
        }

        // Cleared last so CanLogin turns true again only after listeners have handled the result.
        IsLogining = false;
    }

    private void _apiAsyncInvoker_ActionTimeOut(object? sender, EventArgs e)
    {
        if (LoginFailed != null)
        {
            LoginFailed.Invoke(this, Norlenex.WebApi.Model.ErrorCode.HttpTimeOut);
        }
        IsLogining = false;
    }

    // 退出登录
    public void Logout()
    {
        try
        {
            // Empty credentials are saved before the server call, so the next start restores
            // nothing usable even if that call fails.
            ClearLoginInfo();
            // The server logout runs as a fire-and-forget task; exceptions thrown inside it do not
            // reach this catch.
            Task.Factory.StartNew(() => UserApi.Logout());
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    public void ClearLoginInfo()
    {
        // Setting the fields raises Account, Password and CanLogin changes; SaveLoginInfo then
        // overwrites the file with an empty account, the encrypted empty password and the current
        // time.
        Account = "";
        Password = "";
        SaveLoginInfo();
    }

    private void SaveLoginInfo()
    {
        try
        {
            var info = new LoginInfo();
            info.Account = Account;
            // Only the password goes through DesUtil; the account is written as plain JSON text.
            info.Password = DesUtil.DESEncrypt(Password);
            info.LastLoginTime = DateTime.Now;
            string fileName = EnvironmentUtil.GetLoginInfoFileName();
            string folder = Path.GetDirectoryName(fileName);
            // The folder is created on the first save; any failure here is only logged, so callers
            // never see it.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var str = JsonUtil.ToJsonString(info);
            File.WriteAllText(fileName, str);
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    private LoginInfo GetLoginInfo()
    {
        try
        {
            var fileName = EnvironmentUtil.GetLoginInfoFileName();
            // Falls back to the legacy file when the current one is missing, which also covers a
            // failed Upgrade copy.
            if (!File.Exists(fileName))
            {
                fileName = EnvironmentUtil.GetOldLoginInfoFileName();
            }

            if (File.Exists(fileName))
            {
                var str = File.ReadAllText(fileName, Encoding.UTF8);
                var info = JsonUtil.Deserialize<LoginInfo>(str);
                // Deserialization can yield null, which is returned as is.
                if (info != null)
                {
                    if ((DateTime.Now - info.LastLoginTime).TotalDays < ExpiredDay)
                    {
                        info.Password = DesUtil.DESDecrypt(info.Password);
                    }
                    else
                    {
                        // Expired entries keep the account but blank the password, so TryAutoLogin
                        // does not proceed.
                        info.Password = string.Empty;
                    }
                }
                return info;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
        // Reached when neither file exists, or when reading, parsing or decrypting threw.
        return null;
    }

    private void Upgrade()
    {
        try
        {
            // Copies the legacy file only when the current file is absent, so an existing current
            // file is never overwritten here.
            if (File.Exists(EnvironmentUtil.GetLoginInfoFileName()))
            {
                return;
            }
            if (File.Exists(EnvironmentUtil.GetOldLoginInfoFileName()))
            {
                FileUtil.CopyFile(EnvironmentUtil.GetOldLoginInfoFileName(), EnvironmentUtil.GetLoginInfoFileName(), false, true);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// Serialized shape of the saved-login file; Password holds DES text on disk and plain text
    /// once GetLoginInfo has decrypted it.
    /// </summary>
    public class LoginInfo
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public DateTime LastLoginTime { get; set; }
    }
}
