/*
 * Drives account registration. The user enters an account, requests a verification code, types the
 * code and a password, accepts the agreement and registers, after which the same credentials are
 * used to log in. Input setters announce CanGetVerifyCode and CanRegist again, and both are
 * recomputed from the current fields on every read. GetVerifyCode starts a 60-step cooldown held
 * in GetVerifyCodeTimeSpan and sends the code from a background thread through an ApiAsyncInvoker.
 * On success the completed handler counts the cooldown down once per second; on failure or timeout
 * it resets the cooldown to zero and raises Error. StartRegist runs registration plus login
 * through a second invoker, then updates the shared user and raises RegistSuccess, or raises Error
 * with the server code.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Utils.MVVM;
using System.Threading;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Norlenex.Cloud;
using Norlenex.ViewModels.Regions;

namespace Norlenex.ViewModels.Users
{
    public class RegistViewModel : ObservableObject
    {
        /// <summary>
        /// The limits are fixed here. Region starts as the first entry of
        /// RegionsViewModel.Instance, or null if that list is empty.
        /// </summary>
        public RegistViewModel()
        {
            MaxAccountLength = 20;
            MinPasswordLength = 6;
            MaxPasswordLength = 20;
            MaxVerifyCodeLength = 6;
            Region = RegionsViewModel.Instance.FirstOrDefault();
        }

        /// <summary>
        /// Changing these Max and Min properties does not change CanRegist. The helpers below use
        /// their own literal bounds (3 for the account, 4 for the code, 6 for the password) and
        /// check no upper limits.
        /// </summary>
        int _maxAccountLength;
        public int MaxAccountLength
        {
            get
            {
                return _maxAccountLength;
            }
            private set
            {
                if (_maxAccountLength == value)
                {
                    return;
                }
                _maxAccountLength = value;
                OnPropertyChanged("MaxAccountLength");
            }
        }

        int _minPasswordLength;
        public int MinPasswordLength
        {
            get
            {
                return _minPasswordLength;
            }
            private set
            {
                if (_minPasswordLength == value)
                {
                    return;
                }
                _minPasswordLength = value;
                OnPropertyChanged("MinPasswordLength");
            }
        }

        int _maxPasswordLength;
        public int MaxPasswordLength
        {
            get
            {
                return _maxPasswordLength;
            }
            private set
            {
                if (_maxPasswordLength == value)
                {
                    return;
                }
                _maxPasswordLength = value;
                OnPropertyChanged("MaxPasswordLength");
            }
        }

        int _maxVerifyCodeLength;
        public int MaxVerifyCodeLength
        {
            get
            {
                return _maxVerifyCodeLength;
            }
            private set
            {
                if (_maxVerifyCodeLength == value)
                {
                    return;
                }
                _maxVerifyCodeLength = value;
                OnPropertyChanged("MaxVerifyCodeLength");
            }
        }

        string _verifyCode;
        public string VerifyCode 
        {
            get
            {
                return _verifyCode;
            }
            set
            {
                // Inequality here is ordinal string comparison. Each change announces CanRegist
                // and RegistCommand again.
                if (_verifyCode != value)
                {
                    _verifyCode = value;
                    OnPropertyChanged("CanRegist");
                    OnPropertyChanged("RegistCommand");
                    OnPropertyChanged("VerifyCode");
                    this.OnPropertyChanged(() => VerifyCode);
                    this.OnPropertyChanged(() => CanRegist);
                }
            }
        }

        /// <summary>
        /// Account feeds both CanGetVerifyCode and CanRegist, so its setter announces both,
        /// together with both commands.
        /// </summary>
        string _account;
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
                    OnPropertyChanged("CanGetVerifyCode");
                    OnPropertyChanged("CanRegist");
                    OnPropertyChanged("GetVerifyCodeCommand");
                    OnPropertyChanged("RegistCommand");
                    OnPropertyChanged("Account");
                    this.OnPropertyChanged(() => Account);
                    this.OnPropertyChanged(() => CanRegist);
                    this.OnPropertyChanged(() => CanGetVerifyCode);
                }
            }
        }

        string _password;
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
                    OnPropertyChanged("CanRegist");
                    OnPropertyChanged("RegistCommand");
                    OnPropertyChanged("Password");
                    this.OnPropertyChanged(() => Password);
                    this.OnPropertyChanged(() => CanRegist);
                }
            }
        }

        /// <summary>
        /// Set to true by StartRegist and back to false by either invoker callback. While it is
        /// true, CanRegist is false and a second StartRegist returns at once.
        /// </summary>
        bool _isRegisting;
        public bool IsRegisting
        {
            get
            {
                return _isRegisting;
            }
            set
            {
                if (_isRegisting != value)
                {
                    _isRegisting = value;
                    OnPropertyChanged("CanRegist");
                    OnPropertyChanged("IsRegisting");
                    this.OnPropertyChanged(() => IsRegisting);
                    this.OnPropertyChanged(() => CanRegist);
                }
            }
        }

        bool _acceptAgreement;
        public bool AcceptAgreement
        {
            get
            {
                return _acceptAgreement;
            }
            set
            {
                if (_acceptAgreement != value)
                {
                    _acceptAgreement = value;
                    OnPropertyChanged("CanRegist");
                    OnPropertyChanged("AcceptAgreement");
                    this.OnPropertyChanged(() => AcceptAgreement);
                    this.OnPropertyChanged(() => CanRegist);
                }
            }
        }

        /// <summary>
        /// False while any cooldown is running (GetVerifyCodeTimeSpan not zero) or while the
        /// account fails IsValidAccount.
        /// </summary>
        public bool CanGetVerifyCode 
        {
            get 
            {
                if (GetVerifyCodeTimeSpan != 0)
                {
                    return false;
                }

                if (!IsValidAccount())
                {
                    return false;
                }

                return true;
            }
        }

        RegionViewModel _region;
        /// <summary>
        /// Its Code is read at send time for the verification request, the registration and the
        /// login.
        /// </summary>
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
                    OnPropertyChanged("GetVerifyCodeCommand");
                    OnPropertyChanged("RegistCommand");
                    OnPropertyChanged("Region");
                    this.OnPropertyChanged(() => Region);
                }
            }
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure: not already registering,
        /// agreement accepted, password, account, then verification code. It reads the field
        /// _isRegisting directly, which holds the same value as IsRegisting.
        /// </summary>
        public bool CanRegist
        {
            get
            {
                if (_isRegisting)
                {
                    return false;
                }

                if (!AcceptAgreement)
                {
                    return false;
                }

                if (!IsValidPassword())
                {
                    return false;
                }

                if (!IsValidAccount())
                {
                    return false;
                }

                if (!IsValidVerifyCode())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Requires a non-blank value of at least 3 characters, counting spaces, so " ab" passes
        /// while "ab" fails.
        /// </summary>
        private bool IsValidAccount()
        {
            if (string.IsNullOrWhiteSpace(Account))
            {
                return false;
            }

            return Account.Length >= 3;
        }

        /// <summary>
        /// Checks only blankness and length, not the kind of character: "12a4" passes and "123"
        /// fails.
        /// </summary>
        private bool IsValidVerifyCode()
        { 
            if(string.IsNullOrWhiteSpace(VerifyCode) || VerifyCode.Length < 4)
            { 
                return false;
            }
            return true;
        }

        /// <summary>
        /// 密码长度至少6，并且至少包含 字母，数字，其他字符 中的两种
        /// </summary>
        /// <returns></returns>
        private bool IsValidPassword()
        {
            // Null, blank or shorter than 6 fails before the character scan.
            if(string.IsNullOrWhiteSpace(Password) || Password.Length < 6)
            {
                return false;
            }

            bool hasNumber = false;
            bool hasLetter = false;
            bool hasOthers = false;

            foreach (var c in Password)
            {
                if (IsNumber(c))
                {
                    hasNumber = true;
                }
                else if (IsLetter(c))
                {
                    hasLetter = true;
                }
                else
                {
                   // Anything outside ASCII digits and ASCII letters lands here, including spaces,
                   // punctuation and non-ASCII letters.
                   hasOthers = true;
                }
            }

            // Counts how many of the three kinds appeared. "abc123" has letters and numbers, count
            // 2, so it is valid. "abcdef" gives 1 and is invalid. "abc de1" gives 3.
            int count = 0;
            if (hasNumber)
            {
                count++;
            }

            if (hasLetter)
            {
                count++;
            }

            if (hasOthers)
            {
                count++;
            }

            return count >= 2;
        }

        private bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        private bool IsLetter(char c)
        {
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
        }

        /// <summary>
        /// Built with no can-execute predicate. GetVerifyCode applies its own guards and returns
        /// silently when they fail.
        /// </summary>
        public ICommand GetVerifyCodeCommand
        {
            get
            {
                return new RelayCommand(GetVerifyCode);
            }
        }

        public ICommand RegistCommand
        {
            get
            {
                // Also built with no can-execute predicate. StartRegist guards only against a run
                // already in progress and does not consult CanRegist.
                return new RelayCommand(StartRegist);
            }
        }

        /// <summary>
        /// Cooldown length in countdown steps. The completed handler sleeps one second per step, so
        /// it lasts about 60 seconds.
        /// </summary>
        const int MaxGetVerifyCodeTimeSpan = 60;

        int _getVerifyCodeTimeSpan;
        public int GetVerifyCodeTimeSpan
        {
            get
            {
                return _getVerifyCodeTimeSpan;
            }
            set
            {
                if (_getVerifyCodeTimeSpan != value)
                {
                    _getVerifyCodeTimeSpan = value;
                    OnPropertyChanged("CanGetVerifyCode");
                    OnPropertyChanged("GetVerifyCodeCommand");
                    OnPropertyChanged("GetVerifyCodeTimeSpan");
                    this.OnPropertyChanged(() => GetVerifyCodeTimeSpan);
                    this.OnPropertyChanged(() => CanGetVerifyCode);
                }
            }
        }

        /// <summary>
        /// The account test repeats IsValidAccount inline.
        /// </summary>
        public void GetVerifyCode()
        {
            if (GetVerifyCodeTimeSpan != 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Account) || Account.Length < 3)
            {
                return;
            }

            // The cooldown is set before the thread starts, so CanGetVerifyCode turns false at
            // once and a second call returns at the first check.
            GetVerifyCodeTimeSpan = MaxGetVerifyCodeTimeSpan;
            _getVerifyCodeTimeSpanThread = new Thread(StartGetVerifyCode);
            // A background thread does not keep the process alive; this thread only builds and
            // starts the invoker.
            _getVerifyCodeTimeSpanThread.IsBackground = true;
            _getVerifyCodeTimeSpanThread.Start();
        }

        Thread _getVerifyCodeTimeSpanThread;

        ApiAsyncInvoker<Response> _sendVerifyCodeAsyncInvoker;
        private void StartGetVerifyCode()
        {
            // Each call replaces the stored invoker and attaches fresh handlers to the new one.
            // 30000 is passed as the invoker's time limit.
            _sendVerifyCodeAsyncInvoker = new ApiAsyncInvoker<Response>(SendVerifyCode, 30000);
            _sendVerifyCodeAsyncInvoker.ActionCompleted += _sendVerifyCodeAsyncInvoker_ActionCompleted;
            _sendVerifyCodeAsyncInvoker.ActionTimeOut += _sendVerifyCodeAsyncInvoker_ActionTimeOut;
            _sendVerifyCodeAsyncInvoker.Start();
        }

        void _sendVerifyCodeAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            // Clearing the cooldown enables the code request again before the error is reported.
            GetVerifyCodeTimeSpan = 0;
            OnError(ErrorCode.Internet_Action_Timeout);
        }

        void _sendVerifyCodeAsyncInvoker_ActionCompleted(object sender, Response response)
        {
            if (response.IsSuccess)
            {
                // Counts down in place, 60, 59, and so on to 0, sleeping one second per step on
                // whichever thread raised ActionCompleted. Each decrement raises the change
                // notifications, so a bound label can show the remaining seconds.
                while (GetVerifyCodeTimeSpan > 0)
                {
                    Thread.Sleep(1000);
                    GetVerifyCodeTimeSpan--;
                }

                GetVerifyCodeTimeSpan = 0;
            }
            else
            {
                GetVerifyCodeTimeSpan = 0;
                OnError((ErrorCode)response.Code);
            }
        }

        Response SendVerifyCode()
        {
            // Uses Account and Region as they are when the invoker runs, with
            // VerifyCodeType.Regist.
            return WebApi.UserApi.SendVerifyCode(Account,VerifyCodeType.Regist, Region.Code);
        }

        public void StartRegist() 
        {
            if (IsRegisting)
            {
                return;
            }

            // Set before the invoker is built, so CanRegist turns false before the request starts.
            IsRegisting = true;
            _apiAsyncInvoker = new ApiAsyncInvoker<Response<UserInfo>>(Regist, 30000);
            _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
            _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
            _apiAsyncInvoker.Start();

        }

        void _apiAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            IsRegisting = false;
            OnError(ErrorCode.Internet_Action_Timeout);
        }

        void _apiAsyncInvoker_ActionCompleted(object sender, Response<WebApi.Model.UserInfo> response)
        {
            // Cleared first so the registering state ends on both the success and the error
            // branch.
            IsRegisting = false;
            if (response.IsSuccess)
            {
                // On success the response is the login result produced by Regist, so its Data
                // fills the shared user, which is then marked as logged in.
                AppViewModel.Instance.User.UpdateUserInfo(response.Data);
                AppViewModel.Instance.User.IsLogined = true;

                // If the login returned no user data, the logged-in state is undone and the extra
                // info and storage data are cleared. RegistSuccess below is still raised in this
                // case.
                if (response.Data == null)
                {
                    AppViewModel.Instance.User.IsLogined = false;
                    AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                    AppViewModel.Instance.User.UpdateStorageData(null);
                }

                if (RegistSuccess != null)
                {
                    RegistSuccess(this, new EventArgs());
                }
            }
            else
            {
                // The server's numeric code is cast directly to ErrorCode before Error is raised.
                OnError((ErrorCode)response.Code);
            }
        }

        public event ErrorEventHandler Error;

        /// <summary>
        /// Registers, then on success logs in with the same account, password and region and
        /// returns the login response. On registration failure it returns the registration
        /// response. A login failure after a successful registration therefore reaches the caller
        /// as a failed response.
        /// </summary>
        public Response<UserInfo> Regist()
        {
            var res = UserApi.Regist(Account, Password,VerifyCode,Region.Code, ClientType.PC);

            if (res.IsSuccess)
            {
                return UserApi.Login(Account, Password,Region.Code,ClientType.PC);
            }
            return res;
        }

        /// <summary>
        /// Single point for raising Error; without a subscriber nothing happens.
        /// </summary>
        void OnError(ErrorCode errorCode)
        {
            if (Error != null)
            {
                Error(this, errorCode);
            }
        }

        /// <summary>
        /// Replaced on every StartRegist that gets past the IsRegisting guard.
        /// </summary>
        ApiAsyncInvoker<Response<UserInfo>> _apiAsyncInvoker;

        /// <summary>
        /// Raised only after a successful response, whether or not that response carried user data.
        /// </summary>
        public event EventHandler RegistSuccess;
    }
}
