/*
 * Drives the registration form. The account, password, code, agreement and busy-state setters all
 * notify CanRegist, while CanGetVerifyCode depends on the account and on a seconds countdown.
 * GetVerifyCode starts the countdown at 60 and, on a background thread, sends the code request
 * through an ApiAsyncInvoker. A successful send counts the value down once per second, while a
 * failure or timeout resets it to 0. StartRegist runs Regist (register, then log in) through
 * another invoker. Its completion either updates the shared user and raises RegistSuccess, or
 * raises Error with the server's code.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels.Users
{
    public class RegistViewModel : ObservableObject
    {
        private string _verifyCode;
        private string _account;
        private string _password;
        private bool _isRegisting;
        private bool _acceptAgreement;
        private Regions.RegionViewModel _region;

        /// <summary>
        /// MaxAccountLength, MaxPasswordLength and MaxVerifyCodeLength are only published as
        /// properties, and none of the checks below read them. IsValidPassword hard-codes its own
        /// 6, so changing MinPasswordLength alone does not change validation.
        /// </summary>
        public RegistViewModel()
        {
            MaxAccountLength = 20;
            MinPasswordLength = 6;
            MaxPasswordLength = 20;
            MaxVerifyCodeLength = 6;
            // FirstOrDefault leaves Region null when the region list is empty, yet SendVerifyCode
            // and Regist both read Region.Code.
            Region = Regions.RegionsViewModel.Instance.FirstOrDefault();
        }

        public int MaxAccountLength { get; private set; }
        public int MinPasswordLength { get; private set; }
        public int MaxPasswordLength { get; private set; }
        public int MaxVerifyCodeLength { get; private set; }

        /// <summary>
        /// Each setter here skips equal values to avoid redundant notifications. It also notifies
        /// CanRegist, because that getter reads the field. Account additionally notifies
        /// CanGetVerifyCode.
        /// </summary>
        public string VerifyCode {
            get
            {
                return _verifyCode;
            }
            set
            {
                if (_verifyCode != value)
                {
                    _verifyCode = value;
                    OnPropertyChanged(nameof(VerifyCode));
                    OnPropertyChanged(nameof(CanRegist));
                }
            }
        }
        public string Account {
            get
            {
                return _account;
            }
            set
            {
                if (_account != value)
                {
                    _account = value;
                    OnPropertyChanged(nameof(Account));
                    OnPropertyChanged(nameof(CanRegist));
                    OnPropertyChanged(nameof(CanGetVerifyCode));
                }
            }
        }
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
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(CanRegist));
                }
            }
        }
        public bool IsRegisting {
            get
            {
                return _isRegisting;
            }
            set
            {
                if (_isRegisting != value)
                {
                    _isRegisting = value;
                    OnPropertyChanged(nameof(IsRegisting));
                    OnPropertyChanged(nameof(CanRegist));
                }
            }
        }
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
                    OnPropertyChanged(nameof(AcceptAgreement));
                    OnPropertyChanged(nameof(CanRegist));
                }
            }
        }
        public bool CanGetVerifyCode
        {
            get
            {
                if (GetVerifyCodeTimeSpan != 0)
                {
                    return false;
                }

                if (IsValidAccount() == false)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Changing the region notifies only Region, since neither CanRegist nor CanGetVerifyCode
        /// depends on it.
        /// </summary>
        public Regions.RegionViewModel Region {
            get { return _region; }
            set
            {
                if (_region != value)
                {
                    _region = value;
                    OnPropertyChanged(nameof(Region));
                }
            }
        }

        /// <summary>
        /// True only when no registration is running, the agreement is accepted, and the password,
        /// account and code all pass their checks. It stops at the first failure.
        /// </summary>
        public bool CanRegist
        {
            get
            {
                if (_isRegisting)
                {
                    return false;
                }

                if (AcceptAgreement == false)
                {
                    return false;
                }

                if (IsValidPassword() == false)
                {
                    return false;
                }

                if (IsValidAccount() == false)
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

        /// <summary>
        /// The account must not be blank and must have at least 3 characters. For example, "ab"
        /// fails and "abc" passes, while "   " fails at the blank check even though it has 3
        /// characters.
        /// </summary>
        private bool IsValidAccount()
        {
            if (string.IsNullOrWhiteSpace(Account))
            {
                return false;
            }
            if (Account.Length < 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a non-blank value of at least 4 characters is required; the content is not
        /// restricted to digits.
        /// </summary>
        private bool IsValidVerifyCode()
        {
            if (string.IsNullOrWhiteSpace(VerifyCode) || VerifyCode.Length < 4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires at least 6 characters and at least two of three classes: ASCII digits, ASCII
        /// letters, and everything else. "abcdef" has one class and fails, "abc123" has two and
        /// passes, and "abc déf" also passes because the space and 'é' fall into the third class.
        /// </summary>
        private bool IsValidPassword()
        {
            if (string.IsNullOrWhiteSpace(Password) || Password.Length < 6)
            {
                return false;
            }

            bool containsNumber = false;
            bool containsLetter = false;
            bool containsSpecial = false;

            foreach (char c in Password)
            {
                if (IsNumber(c))
                {
                    containsNumber = true;
                }
                else if (IsLetter(c))
                {
                    containsLetter = true;
                }
                else
                {
                    containsSpecial = true;
                }
            }
            int typeCount = 0;
            if (containsNumber)
            {
                typeCount++;
            }
            if (containsLetter)
            {
                typeCount++;
            }
            if (containsSpecial)
            {
                typeCount++;
            }
            return typeCount >= 2;
        }

        /// <summary>
        /// ASCII only, so digits from other scripts count as the special class.
        /// </summary>
        private bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        private bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Built without a canExecute, so the command itself is always enabled. GetVerifyCode
        /// repeats the countdown and account checks before doing anything.
        /// </summary>
        public ICommand GetVerifyCodeCommand
        {
            get
            {
                return new RelayCommand(GetVerifyCode);
            }
        }

        /// <summary>
        /// StartRegist guards only against a registration already in progress. The field checks
        /// live in CanRegist, which this command does not consult.
        /// </summary>
        public ICommand RegistCommand
        {
            get
            {
                return new RelayCommand(StartRegist);
            }
        }

        private int _getVerifyCodeTimeSpan;

        /// <summary>
        /// Seconds left before another code may be requested; any nonzero value blocks
        /// GetVerifyCode and CanGetVerifyCode. It is changed from the threads that run the invoker
        /// callbacks, so its change notifications are raised on those threads.
        /// </summary>
        public int GetVerifyCodeTimeSpan {
            get { return _getVerifyCodeTimeSpan; }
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
            if (GetVerifyCodeTimeSpan != 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Account) || Account.Length < 3)
            {
                return;
            }

            // Setting the countdown before the thread starts makes a second click return at the
            // first check, even while the request is still in flight.
            GetVerifyCodeTimeSpan = MaxGetVerifyCodeTimeSpan;
            // A background thread does not keep the process alive on exit. Its only job is to
            // create and start the invoker.
            _getVerifyCodeTimeSpanThread = new Thread(StartGetVerifyCode);
            _getVerifyCodeTimeSpanThread.IsBackground = true;
            _getVerifyCodeTimeSpanThread.Start();
        }

        private ApiAsyncInvoker<norlenex.Util.Response> _sendVerifyCodeAsyncInvoker;

        private void StartGetVerifyCode()
        {
            // 30000 is passed as the invoker's timeout argument. A new invoker is created per
            // request, and its handlers are attached before Start.
            _sendVerifyCodeAsyncInvoker = new ApiAsyncInvoker<norlenex.Util.Response>(SendVerifyCode, 30000);
            _sendVerifyCodeAsyncInvoker.ActionCompleted += _sendVerifyCodeAsyncInvoker_ActionCompleted;
            _sendVerifyCodeAsyncInvoker.ActionTimeOut += _sendVerifyCodeAsyncInvoker_ActionTimeOut;
            _sendVerifyCodeAsyncInvoker.Start();
        }

        private void _sendVerifyCodeAsyncInvoker_ActionTimeOut(object? sender, EventArgs e)
        {
            GetVerifyCodeTimeSpan = 0;
            OnError(ErrorCode.ConnectFailed);
        }

        /// <summary>
        /// On success, the thread raising this event sleeps 1000 ms per step, so starting from 60
        /// it is blocked about 60 seconds while the value counts 59, 58 ... 0. On failure the
        /// countdown is cleared at once so the user can retry, and the server code is cast to
        /// ErrorCode.
        /// </summary>
        private void _sendVerifyCodeAsyncInvoker_ActionCompleted(object sender, norlenex.Util.Response response)
        {
            if (response.IsSuccess)
            {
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
                OnError((ErrorCode)(response.Code));
            }
        }

        /// <summary>
        /// Runs on the invoker and uses the Account and Region values current at that moment, not
        /// those at the click.
        /// </summary>
        private norlenex.Util.Response SendVerifyCode()
        {
            return UserApi.SendVerifyCode(Account, VerifyCodeType.Regist, Region.Code);
        }



        private ApiAsyncInvoker<norlenex.Util.Response<UserInfo>> _apiAsyncInvoker;

        /// <summary>
        /// IsRegisting is set before the invoker starts, which makes CanRegist false and makes a
        /// repeat call return at once.
        /// </summary>
        public void StartRegist()
        {
            if (IsRegisting)
            {
                return;
            }

            IsRegisting = true;
            _apiAsyncInvoker = new ApiAsyncInvoker<norlenex.Util.Response<UserInfo>>(Regist, 30000);
            _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
            _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
            _apiAsyncInvoker.Start();
        }

        private void _apiAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            IsRegisting = false;
            OnError(ErrorCode.ConnectFailed);
        }

        /// <summary>
        /// IsRegisting is cleared first so the form's busy state ends on both success and failure.
        /// </summary>
        private void _apiAsyncInvoker_ActionCompleted(object sender, norlenex.Util.Response<UserInfo> response)
        {
            IsRegisting = false;
            if ((response).IsSuccess)
            {
                AppViewModel.Instance.User.UpdateUserInfo(response.Data);
                AppViewModel.Instance.User.IsLogined = true;
                // If the login response has no data, the logged-in flag set just above is reverted
                // and the user's additional info and storage data are cleared. RegistSuccess is
                // still raised in that case.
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
                OnError((ErrorCode)(response.Code));
            }
        }

        /// <summary>
        /// Runs on the invoker. It registers and then, only if that succeeds, logs in with the same
        /// account, password and region, so a successful result carries the logged-in user's info.
        /// A failed login after a successful registration comes back as a failure carrying the
        /// login's code.
        /// </summary>
        public norlenex.Util.Response<UserInfo> Regist()
        {
            var registResult = UserApi.Regist(Account, Password, VerifyCode, Region.Code, ClientType.Desktop);
            if (registResult.IsSuccess)
            {
                return UserApi.Login(Account, Password, Region.Code, ClientType.Desktop);
            }
            return registResult;
        }

        /// <summary>
        /// Raises Error only when something is subscribed; otherwise the code is dropped.
        /// </summary>
        private void OnError(ErrorCode errorCode)
        {
            if (Error != null)
            {
                Error(this, errorCode);
            }
        }

        public event ErrorEventHandler Error;

        public event EventHandler RegistSuccess;
    }
}
