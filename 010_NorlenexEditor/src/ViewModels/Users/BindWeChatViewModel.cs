/*
 * Links a third-party login, identified by State, to an account chosen by account name and region.
 * Typing an account of 11 or more characters, or changing region, runs a background existence
 * check that sets IsAccountExisted. IsAccountExisted decides whether a password is asked for. Bind
 * runs its own check to choose its path: an existing account is linked with a verification code, a
 * new one is registered and then linked by password. Code requests and binding run through
 * ApiAsyncInvoker, and outcomes reach the caller through the Error and LoginSuccess events.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using norlenex.Editor.ViewModels.Regions;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Users;

public class BindWeChatViewModel : ObservableObject
{
    /// <summary>
    /// loginType defaults to Login, for which IsNeedAccount is true and nothing is prefilled.
    /// </summary>
    public BindWeChatViewModel(string state, LoginThirdActionType loginType = LoginThirdActionType.Login)
    {
        this.State = state;
        this.LoginThirdAction = loginType;

        this.MaxAccountLength = 20;     //最大用户名长度
        this.MinPasswordLength = 6;     //最小密码长度
        this.MaxPasswordLength = 20;    //最大密码长度
        this.MaxVerifyCodeLength = 6;   //验证码最大长度

        // Default region is the first one listed, or null when the list is empty.
        this.Region = RegionsViewModel.Instance.FirstOrDefault();
        try
        {
            // For actions on an existing user, account and region come from the logged-in user.
            // Account is set first, so an account of 11 or more characters starts an existence
            // check with the default region, and setting the matched Region then runs it again.
            if (LoginThirdActionType.Bind == LoginThirdAction ||
               LoginThirdActionType.ChangeBind == LoginThirdAction ||
               LoginThirdActionType.Unbind == LoginThirdAction)
            {
                this.Account = this.User.PhoneNumber;
                int code = 0;
                // A region code that is not an integer, or that matches no region, leaves the
                // default region.
                if (int.TryParse(this.User.PhoneRegionCode, out code))
                {
                    var region = RegionsViewModel.Instance.FirstOrDefault(x => code == x.Code);
                    if (region != null)
                    {
                        this.Region = region;
                    }
                }
            }


        }
        catch (Exception ex)
        {

            // Any failure while reading the user is logged and the fields keep what was set so
            // far.
            Log.Error($"Error:{ex}");

        }

    }

    /// <summary>
    /// Read from the app on each access, so it follows the current login.
    /// </summary>
    public UserViewModel User => AppViewModel.Instance.User;
    /// <summary>
    /// Identifies the third-party login to link; passed to every bind and user-info call.
    /// </summary>
    public string State { get; protected set; }

    private LoginThirdActionType _loginThirdAction;
    public LoginThirdActionType LoginThirdAction
    {
        get => _loginThirdAction;
        set
        {
            if (_loginThirdAction == value)
                return;

            _loginThirdAction = value;
            // IsNeedAccount depends on this action, so its change is raised too.
            OnPropertyChanged(nameof(LoginThirdAction));
            OnPropertyChanged(nameof(IsNeedAccount));
        }
    }

    public int MaxAccountLength { get; private set; }
    public int MinPasswordLength { get; private set; }
    public int MaxPasswordLength { get; private set; }
    public int MaxVerifyCodeLength { get; private set; }

    private string _account;
    public string Account
    {
        get => _account;
        set
        {
            if (_account != value)
            {
                _account = value;
                // Only accounts of 11 or more characters start the background existence check;
                // shorter input still refreshes CanFinish and CanGetVerifyCode.
                if (!String.IsNullOrEmpty(_account) && _account.Length >= 11)
                {
                    this.CheckAccountIsExistWorker.Run();
                }

                OnPropertyChanged(nameof(Account));
                OnPropertyChanged(nameof(CanFinish));
                OnPropertyChanged(nameof(CanGetVerifyCode));
            }
        }
    }


    private string _password;
    public string Password
    {
        get => _password;
        set
        {
            if (_password != value)
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                OnPropertyChanged(nameof(CanFinish));
            }
        }
    }

    private string _password2;
    public string Password2
    {
        get => _password2;
        set
        {
            if (_password2 != value)
            {
                _password2 = value;
                OnPropertyChanged(nameof(Password2));
                OnPropertyChanged(nameof(CanFinish));
            }
        }
    }

    public bool IsNeedAccount
    {
        get
        {
            //当前登录页面时，不需要填写账号
            if (LoginThirdActionType.Bind == LoginThirdAction ||
               LoginThirdActionType.ChangeBind == LoginThirdAction ||
               LoginThirdActionType.Unbind == LoginThirdAction)
            {

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// An account the server already knows is linked by verification code, so no password is asked
    /// for.
    /// </summary>
    public bool IsNeedPassword => !IsAccountExisted;

    private bool _isAccountExisted;
    public bool IsAccountExisted
    {
        get => _isAccountExisted;
        set
        {
            if (_isAccountExisted != value)
            {
                _isAccountExisted = value;
                OnPropertyChanged(nameof(IsAccountExisted));
                OnPropertyChanged(nameof(IsNeedPassword));
                OnPropertyChanged(nameof(IsNeedAccount));
            }
        }
    }

    private string _verifyCode;
    public string VerifyCode
    {
        get => _verifyCode;
        set
        {
            if (_verifyCode != value)
            {
                _verifyCode = value;
                OnPropertyChanged(nameof(VerifyCode));
                OnPropertyChanged(nameof(CanFinish));
            }
        }
    }

    private bool _isBinding;
    public bool IsBinding
    {
        get => _isBinding;
        set
        {
            if (_isBinding != value)
            {
                _isBinding = value;
                OnPropertyChanged(nameof(IsBinding));
                OnPropertyChanged(nameof(CanFinish));
            }
        }
    }

    private bool _acceptAgreement;
    public bool AcceptAgreement
    {
        get => _acceptAgreement;
        set
        {
            if (_acceptAgreement != value)
            {
                _acceptAgreement = value;
                OnPropertyChanged(nameof(AcceptAgreement));
                OnPropertyChanged(nameof(CanFinish));
            }
        }
    }

    /// <summary>
    /// False while the cooldown runs, or when the account is blank or shorter than 3 characters.
    /// </summary>
    public bool CanGetVerifyCode
    {
        get
        {
            if (this.GetVerifyCodeTimeSpan != 0)
            {
                return false;
            }

            if (this.IsValidAccount() == false)
            {
                return false;
            }

            return true;
        }
    }

    private RegionViewModel _region;
    public RegionViewModel Region
    {
        get => _region;
        set
        {
            if (_region != value)
            {
                _region = value;
                OnPropertyChanged(nameof(Region));
                // Existence is checked per region, so a region change with an account of 11 or
                // more characters rechecks it.
                if (!String.IsNullOrEmpty(_account) && _account.Length >= 11)
                {
                    this.CheckAccountIsExistWorker.Run();
                }
            }
        }
    }

    /// <summary>
    /// True only when no bind is running and the password, account and verification code all pass;
    /// the password check passes outright when IsAccountExisted is true.
    /// </summary>
    public bool CanFinish
    {
        get
        {
            if (this._isBinding)
            {
                return false;
            }

            if (this.IsValidPassword() == false)
            {
                return false;
            }

            if (this.IsValidAccount() == false)
            {
                return false;
            }

            if (IsValidVerifyCode() == false)
            {
                return false;
            }

            return true;
        }
    }

    private bool IsValidAccount()
    {
        if (string.IsNullOrWhiteSpace(this.Account))
        {
            return false;
        }

        if (this.Account.Length < 3)
        {
            return false;
        }

        return true;
    }

    private bool IsValidVerifyCode()
    {

        // Any non-blank code of 4 or more characters passes.
        if (string.IsNullOrWhiteSpace(this.VerifyCode) || this.VerifyCode.Length < 4)
        {
            return false;
        }

        return true;


    }

    /// <summary>
    /// Needs at least 6 characters from at least two of three classes (ASCII digits, ASCII letters,
    /// anything else) and a matching Password2. "abc123" passes with letters and digits, "abcdef"
    /// fails with one class, "12345!" passes with digits and other; non-ASCII letters count as
    /// other.
    /// </summary>
    private bool IsValidPassword()
    {
        if (IsNeedPassword == false)
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(this.Password))
        {
            return false;
        }

        if (this.Password.Length < 6)
        {
            return false;
        }

        bool hasNumber = false;
        bool hasLetter = false;
        bool hasOthers = false;

        foreach (var chr in this.Password)
        {
            if (IsNumber(chr))
            {
                hasNumber = true;
            }
            else if (IsLetter(chr))
            {
                hasLetter = true;
            }
            else
            {
                hasOthers = true;
            }
        }

        int passedCount = 0;
        if (hasNumber)
        {
            passedCount++;
        }

        if (hasLetter)
        {
            passedCount++;
        }

        if (hasOthers)
        {
            passedCount++;
        }

        if (passedCount < 2)
        {
            return false;
        }

        if (this.Password2 != this.Password)
        {
            return false;
        }

        return true;
    }

    private bool IsNumber(char c)
    {
        if (c >= '0' && c <= '9')
        {
            return true;
        }

        return false;
    }

    private bool IsLetter(char c)
    {
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A new command on each read, with no CanExecute; GetVerifyCode and StartBind guard
    /// themselves.
    /// </summary>
    public ICommand GetVerifyCodeCommand => new RelayCommand(GetVerifyCode);
    public ICommand FinishCommand => new RelayCommand(StartBind);

    public event ErrorEventHandler Error;


    /// <summary>
    /// Seconds left before another code may be requested; 0 allows a request.
    /// </summary>
    private int _getVerifyCodeTimeSpan = 0;
    public int GetVerifyCodeTimeSpan
    {
        get => _getVerifyCodeTimeSpan;
        set
        {
            if (_getVerifyCodeTimeSpan != value)
            {
                _getVerifyCodeTimeSpan = value;
                OnPropertyChanged(nameof(GetVerifyCodeTimeSpan));
                OnPropertyChanged(nameof(CanGetVerifyCode));
            }
        }
    }
    private const int MaxGetVerifyCodeTimeSpan = 60;
    private Thread _getVerifyCodeTimeSpanThread;

    public void GetVerifyCode()
    {

        if (this.GetVerifyCodeTimeSpan != 0)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(this.Account) || this.Account.Length < 3)
        {
            return;
        }

        // Set to 60 before the request starts, so CanGetVerifyCode turns false at once and
        // repeated clicks return early.
        this.GetVerifyCodeTimeSpan = MaxGetVerifyCodeTimeSpan;

        _getVerifyCodeTimeSpanThread = new Thread(StartGetVerifyCode);
        _getVerifyCodeTimeSpanThread.IsBackground = true;
        _getVerifyCodeTimeSpanThread.Start();

    }

    private ApiAsyncInvoker<norlenex.Util.Response> _sendVerifyCodeAsyncInvoker;
    private void StartGetVerifyCode()
    {
        // The request runs with a 30000 ms timeout; the two handlers below deal with completion
        // and timeout.
        _sendVerifyCodeAsyncInvoker = new ApiAsyncInvoker<Util.Response>(SendVerifyCode, 30000);
        _sendVerifyCodeAsyncInvoker.ActionCompleted += _sendVerifyCodeAsyncInvoker_ActionCompleted;
        _sendVerifyCodeAsyncInvoker.ActionTimeOut += _sendVerifyCodeAsyncInvoker_ActionTimeOut;
        _sendVerifyCodeAsyncInvoker.Start();
    }

    private void _sendVerifyCodeAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
    {
        // The cooldown is cleared so a new code can be requested right away.
        this.GetVerifyCodeTimeSpan = 0;
        this.OnError(ErrorCode.NetWorkError);
    }

    private void _sendVerifyCodeAsyncInvoker_ActionCompleted(object sender, norlenex.Util.Response response)
    {
        if (response.IsSuccess)
        {
            // Counts the cooldown down one step a second, 60 to 0, raising change notices each
            // step; Thread.Sleep holds the thread that raised ActionCompleted for that minute.
            while (this.GetVerifyCodeTimeSpan > 0)
            {
                Thread.Sleep(1000);
                this.GetVerifyCodeTimeSpan--;
            }

            this.GetVerifyCodeTimeSpan = 0;
        }
        else
        {
            this.GetVerifyCodeTimeSpan = 0;
            // The server code is cast to ErrorCode without normalising.
            this.OnError((ErrorCode)response.Code);
        }
    }

    private norlenex.Util.Response SendVerifyCode()
    {
        // Checks first whether the account exists in the chosen region, so the code is sent as a
        // Binding code for an existing account and a Registration code for a new one.
        // IsAccountExisted is updated on the way, which flips IsNeedPassword.
        int regionCode = this.Region.Code;
        string account = this.Account;
        norlenex.Util.Response emailResponse = Norlenex.WebApi.UserApi.IsAccountExisted(regionCode.ToString(), account);
        if (emailResponse.IsSuccess)
        {
            this.IsAccountExisted = true;
            return Norlenex.WebApi.UserApi.SendVerifyCode(this.Account, VerifyCodeType.Binding, this.Region.Code);
        }
        else
        {
            this.IsAccountExisted = false;
            return Norlenex.WebApi.UserApi.SendVerifyCode(this.Account, VerifyCodeType.Registration, this.Region.Code);
        }
    }

    LazyBackgroundWorker _checkAccountIsExistWorker;
    protected LazyBackgroundWorker CheckAccountIsExistWorker
    {
        get
        {
            if (_checkAccountIsExistWorker == null)
            {
                // Created on first use and reused afterwards.
                _checkAccountIsExistWorker = new LazyBackgroundWorker(CheckAccountIsExist);
            }
            return _checkAccountIsExistWorker;
        }
    }

    private void CheckAccountIsExist()
    {
        // Reads Account when it runs, so the latest typed value is checked; a failed request
        // counts as not existing.
        string account = Account;
        Util.Response response = Norlenex.WebApi.UserApi.IsAccountExisted(this.Region.Code.ToString(), account);
        this.IsAccountExisted = response.IsSuccess;
    }

    public event EventHandler LoginSuccess;

    public void StartBind()
    {
        // IsBinding blocks a second submit and keeps CanFinish false until the completion or
        // timeout handler clears it.
        if (this.IsBinding)
        {
            return;
        }

        this.IsBinding = true;
        _apiAsyncInvoker = new ApiAsyncInvoker<Util.Response<UserInfo>>(Bind, 30000);
        _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
        _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
        _apiAsyncInvoker.Start();
    }
    ApiAsyncInvoker<Util.Response<UserInfo>> _apiAsyncInvoker;

    private void _apiAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
    {
        this.IsBinding = false;
        this.OnError(ErrorCode.NetWorkError);
    }

    private void _apiAsyncInvoker_ActionCompleted(object sender, Util.Response<UserInfo> response)
    {
        // Cleared first so the user can retry whatever the outcome.
        this.IsBinding = false;
        if (response.IsSuccess)
        {
            try
            {
                // On success the user is updated and marked logged in; a response without user
                // data reverts to logged out and clears the additional and storage info.
                // LoginSuccess is raised in both cases, and also after a logged exception.
                AppViewModel.Instance.User.UpdateUserInfo(response.Data);
                AppViewModel.Instance.User.IsLogined = true;

                if (response.Data == null)
                {
                    AppViewModel.Instance.User.IsLogined = false;
                    AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                    AppViewModel.Instance.User.UpdateStorageData(null);
                }

            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

            if (this.LoginSuccess != null)
            {
                this.LoginSuccess?.Invoke(this, new EventArgs());
            }
        }
        else
        {
            this.OnError((ErrorCode)response.Code);
        }



    }

    public Util.Response<UserInfo> Bind()
    {

        // Existence is checked again here instead of taken from IsAccountExisted. An existing
        // account is linked with the verification code; a new one is registered with password and
        // code, then linked with the password. On success the linked user's info is fetched by
        // State. Failure codes pass through NormalizeBindErrorCode, and a failed registration also
        // carries its Data.
        string account = this.Account;
        string regionCode = this.Region.Code.ToString();
        if (Norlenex.WebApi.UserApi.IsAccountExisted(regionCode, account).IsSuccess)
        {
            Util.Response verifyResponse = Norlenex.WebApi.UserApi.BindWeChatAccountByVerifyCode(this.State, regionCode, account, this.VerifyCode);
            if (verifyResponse.IsSuccess)
            {
                return NormalizeBindUserInfo(Norlenex.WebApi.UserApi.GetWeChatUserInfo(this.State));
            }
            else
            {
                return new Util.Response<UserInfo>
                {
                    Code = NormalizeBindErrorCode(verifyResponse.Code)
                };
            }
        }

        Util.Response<UserInfo> registResponse = Norlenex.WebApi.UserApi.Regist(Account, Password, VerifyCode, this.Region.Code, ClientType.USBD3Editor);
        if (registResponse.IsSuccess)
        {
            var passwordResponse = Norlenex.WebApi.UserApi.BindWeChatAccountByPassword(this.State, regionCode, account, this.Password);
            if (passwordResponse.IsSuccess)
            {
                return NormalizeBindUserInfo(Norlenex.WebApi.UserApi.GetWeChatUserInfo(this.State));
            }
            else
            {
                return new Util.Response<UserInfo>
                {
                    Code = NormalizeBindErrorCode(passwordResponse.Code)
                };
            }
        }

        return new Util.Response<UserInfo>
        {
            Code = NormalizeBindErrorCode(registResponse.Code),
            Data = registResponse.Data
        };



    }

    private static norlenex.Util.Response<UserInfo> NormalizeBindUserInfo(norlenex.Util.Response<UserInfo> response)
    {
        // Successful responses are returned untouched; only a failed one has its code rewritten.
        if (!response.IsSuccess && response.Code == 30)
        {
            response.Code = (int)ErrorCode.Unknow;
        }
        else if (!response.IsSuccess)
        {
            response.Code = NormalizeBindErrorCode(response.Code);
        }

        return response;
    }

    private static int NormalizeBindErrorCode(int code)
    {
        // Keeps the cast in OnError on a named ErrorCode member: 30, or any value ErrorCode does
        // not define, becomes Unknow, and any other defined code is returned as is.
        if (code == 30)
        {
            return (int)ErrorCode.Unknow;
        }

        if (!Enum.IsDefined(typeof(ErrorCode), code))
        {
            return (int)ErrorCode.Unknow;
        }

        return code;
    }

    private void OnError(ErrorCode errorCode)
    {
        // With no subscriber the error is dropped.
        if (Error != null)
        {
            Error(this, errorCode);
        }
    }


}
