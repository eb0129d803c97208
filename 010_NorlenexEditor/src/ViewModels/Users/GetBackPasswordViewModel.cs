/*
 * Drives password recovery in two steps. First it requests a verification code for an account and
 * region and runs a resend countdown. Then it verifies the code and sets a new password.
 * GetVerifyCode sets GetVerifyCodeTimeSpan to 60 before sending, which blocks further requests.
 * The countdown runs only after a successful send and is reset to 0 on timeout or server error.
 * StartFindPassword sets IsFinding and runs FindPassword on an ApiAsyncInvoker. FindPassword calls
 * UserApi.CheckVerifyCode and only then UserApi.FindPassword. Failures surface through the Error
 * event as an ErrorCode, and success through GetBackPasswordSuccess.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Editor.ViewModels.Regions;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using norlenex.Languages;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Users
{
    /// <summary>
    /// 找回密码视图模型，处理用户密码找回流程，包括账户验证、验证码获取和密码重置
    /// </summary>
    public class GetBackPasswordViewModel : ObservableObject
    {
        // 验证码
        private string _verifyCode;

        // 账户
        private string _account;

        // 密码
        private string _password;

        // 正在找回密码
        private bool _isFinding;

        // 当前地域编码
        private RegionViewModel _region;

        // 获取验证码时间间隔
        private int _getVerifyCodeTimeSpan;

        // 最大获取验证码时间间隔
        private const int MaxGetVerifyCodeTimeSpan = 60;

        // 获取验证码时间间隔线程
        private Thread _getVerifyCodeTimeSpanThread;

        // 发送验证码
        private ApiAsyncInvoker<Response> _sendVerifyCodeAsyncInvoker;

        // 异步调用器
        private ApiAsyncInvoker<Response> _apiAsyncInvoker;

        /// <summary>
        /// 构造函数
        /// </summary>
        public GetBackPasswordViewModel()
        {
            // These limits are exposed for binding. Validation below uses its own minimums: 3
            // characters for the account, MinPasswordLength for the password and 4 for the code.
            MaxAccountLength = 20;
            MinPasswordLength = 6;
            MaxPasswordLength = 20;
            MaxVerifyCodeLength = 6;

            // Defaults to the first known region. Its Code is sent with both the code request and
            // the code check.
            Region = RegionsViewModel.Instance.FirstOrDefault();
        }

        /// <summary>
        /// 账户最大长度
        /// </summary>
        public int MaxAccountLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 密码最小长度
        /// </summary>
        public int MinPasswordLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 密码最大长度
        /// </summary>
        public int MaxPasswordLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 验证码最大长度
        /// </summary>
        public int MaxVerifyCodeLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerifyCode
        {
            get
            {
                return _verifyCode;
            }
            set
            {
                if (_verifyCode != value)
                {
                    _verifyCode = value;
                    OnPropertyChanged("VerifyCode");
                    // CanFindPassword depends on the code, so the UI is told to re-evaluate it.
                    OnPropertyChanged("CanFindPassword");
                }
            }
        }

        /// <summary>
        /// 账户
        /// </summary>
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
                    OnPropertyChanged("Account");
                    OnPropertyChanged("CanFindPassword");
                    // The account feeds both availability checks, so both are announced.
                    OnPropertyChanged("CanGetVerifyCode");
                }
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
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
                    OnPropertyChanged("Password");
                    OnPropertyChanged("CanFindPassword");
                }
            }
        }

        /// <summary>
        /// 正在查找密码
        /// </summary>
        public bool IsFinding
        {
            get
            {
                return _isFinding;
            }
            set
            {
                if (_isFinding != value)
                {
                    _isFinding = value;
                    OnPropertyChanged("IsFinding");
                    // Announcing CanFindPassword here disables the recovery action while a request
                    // runs.
                    OnPropertyChanged("CanFindPassword");
                }
            }
        }

        /// <summary>
        /// 是否可以获取验证码
        /// </summary>
        public bool CanGetVerifyCode
        {
            get
            {
                // Any running countdown blocks a new request, for example 45 seconds left means
                // false.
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

        /// <summary>
        /// 当前地域编码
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
                    OnPropertyChanged("Region");
                }
            }
        }

        /// <summary>
        /// 是否可以找回密码
        /// </summary>
        public bool CanFindPassword
        {
            get
            {
                // Uses the field directly. A request already in progress always disables another.
                if (_isFinding)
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
        /// 是否有效账户
        /// </summary>
        /// <returns></returns>
        private bool IsValidAccount()
        {
            // Rejects null, empty and whitespace-only accounts, then requires at least 3
            // characters, so "ab" fails and "abc" passes.
            if (string.IsNullOrWhiteSpace(Account))
            {
                return false;
            }

            return Account.Length >= 3;
        }

        /// <summary>
        /// 验证码是否有效
        /// </summary>
        /// <returns></returns>
        private bool IsValidVerifyCode()
        {
            // Only the length is checked, so any 4 or more non-whitespace characters pass here.
            // The server decides whether the code is correct.
            if (string.IsNullOrWhiteSpace(VerifyCode) || VerifyCode.Length < 4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 密码是否有效
        /// </summary>
        /// <returns></returns>
        private bool IsValidPassword()
        {
            // Shorter than MinPasswordLength (6) fails before the character classes are inspected.
            if (string.IsNullOrWhiteSpace(Password) || Password.Length < MinPasswordLength)
            {
                return false;
            }

            bool hasNumber = false;
            bool hasLetter = false;
            bool hasSymbol = false;

            // Each character is sorted into exactly one class. Anything that is not an ASCII digit
            // or ASCII letter, including spaces and non-Latin letters, counts as a symbol.
            foreach (char c in Password)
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
                    hasSymbol = true;
                }
            }

            int combinationTypeCount = 0;
            if (hasNumber)
            {
                combinationTypeCount++;
            }

            if (hasLetter)
            {
                combinationTypeCount++;
            }

            if (hasSymbol)
            {
                combinationTypeCount++;
            }

            // At least two of the three classes are required. "abcdef" has 1 and fails, "abc123"
            // has 2 and passes, and "abc!!!" also has 2 and passes.
            return combinationTypeCount >= 2;
        }

        /// <summary>
        /// 是否是数字
        /// </summary>
        /// <param name="c">字符</param>
        /// <returns>数字返回true，否则返回false</returns>
        private bool IsNumber(char c)
        {
            // Only ASCII '0' to '9', unlike char.IsDigit, which also accepts other Unicode digits.
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// 是否是字母
        /// </summary>
        /// <param name="c">字符</param>
        /// <returns>字母返回true，否则返回false</returns>
        private bool IsLetter(char c)
        {
            // Only ASCII letters, so accented or CJK letters fall through to the symbol class.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// 获取验证码命令
        /// </summary>
        public ICommand GetVerifyCodeCommand
        {
            get
            {
                // A new RelayCommand is built on every read and has no can-execute predicate.
                // GetVerifyCode therefore performs its own guard checks.
                return new RelayCommand(GetVerifyCode);
            }
        }

        /// <summary>
        /// 找回密码命令
        /// </summary>
        public ICommand GetBackPasswordCommand
        {
            get
            {
                // No predicate here either. StartFindPassword returns early when CanFindPassword
                // is false.
                return new RelayCommand(StartFindPassword);
            }
        }

        /// <summary>
        /// 获取验证码间隔时间
        /// </summary>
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
                    OnPropertyChanged("GetVerifyCodeTimeSpan");
                    // CanGetVerifyCode depends on this value, so each countdown tick refreshes it.
                    OnPropertyChanged("CanGetVerifyCode");
                }
            }
        }

        /// <summary>
        /// 获取验证码计时器
        /// </summary>
        public void GetVerifyCode()
        {
            if (GetVerifyCodeTimeSpan != 0)
            {
                return;
            }

            // Repeats the IsValidAccount rule: a non-blank account of at least 3 characters.
            if (string.IsNullOrWhiteSpace(Account) || Account.Length < 3)
            {
                return;
            }

            // Set before the request is sent, so CanGetVerifyCode turns false at once and repeated
            // clicks cannot send twice.
            GetVerifyCodeTimeSpan = MaxGetVerifyCodeTimeSpan;

            _getVerifyCodeTimeSpanThread = new Thread(StartGetVerifyCode);
            // A background thread does not keep the process alive when the application exits.
            _getVerifyCodeTimeSpanThread.IsBackground = true;
            _getVerifyCodeTimeSpanThread.Start();
        }

        /// <summary>
        /// 开始获取验证码
        /// </summary>
        private void StartGetVerifyCode()
        {
            // The thread's only job is to create and start the invoker. The result arrives through
            // the two handlers attached next.
            _sendVerifyCodeAsyncInvoker = new ApiAsyncInvoker<Response>(SendVerifyCode, 30 * 1000);
            _sendVerifyCodeAsyncInvoker.ActionCompleted += _sendVerifyCodeAsyncInvoker_ActionCompleted;
            _sendVerifyCodeAsyncInvoker.ActionTimeOut += _sendVerifyCodeAsyncInvoker_ActionTimeOut;
            _sendVerifyCodeAsyncInvoker.Start();
        }

        /// <summary>
        /// 验证码获取超时
        /// </summary>
        /// <param name="sender">事件调用者</param>
        /// <param name="e">事件参数</param>
        private void _sendVerifyCodeAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            // Resetting to 0 lets the user request a code again immediately after a timeout.
            GetVerifyCodeTimeSpan = 0;
            OnError(ErrorCode.Unknown_TimeOut);
        }

        /// <summary>
        /// 验证码获取成功
        /// </summary>
        /// <param name="sender">异步调用</param>
        /// <param name="response">响应对象</param>
        private void _sendVerifyCodeAsyncInvoker_ActionCompleted(object sender, Response response)
        {
            if (response.IsSuccess)
            {
                // Counts down from the 60 set in GetVerifyCode, sleeping one second per step: 60,
                // 59 and so on to 0, about a minute in all. Each decrement raises change
                // notifications, and the handler's thread is blocked for that whole time.
                while (GetVerifyCodeTimeSpan > 0)
                {
                    Thread.Sleep(1000);
                    GetVerifyCodeTimeSpan--;
                }

                // Makes sure the value ends at exactly 0 even if it was changed elsewhere during
                // the loop.
                GetVerifyCodeTimeSpan = 0;
            }
            else
            {
                // A failed send frees the button at once and reports the server code as an
                // ErrorCode.
                GetVerifyCodeTimeSpan = 0;
                OnError((ErrorCode)response.Code);
            }
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <returns>响应数据</returns>
        private Response SendVerifyCode()
        {
            // Sends the code for password recovery to the current account within the selected
            // region.
            return UserApi.SendVerifyCode(Account, VerifyCodeType.FindPassword, Region.Code);
        }

        /// <summary>
        /// 开始找回密码
        /// </summary>
        public void StartFindPassword()
        {
            if (!CanFindPassword)
            {
                return;
            }

            // Set before starting, so CanFindPassword becomes false and a second submission is
            // refused.
            IsFinding = true;
            _apiAsyncInvoker = new ApiAsyncInvoker<Response>(FindPassword, 30 * 1000);
            _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
            _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
            _apiAsyncInvoker.Start();
        }

        /// <summary>
        /// 找回密码超时
        /// </summary>
        /// <param name="sender">事件调用者</param>
        /// <param name="e">事件参数</param>
        private void _apiAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            // Clears the busy flag before reporting, so handlers of Error see the form usable
            // again.
            IsFinding = false;
            OnError(ErrorCode.Unknown_TimeOut);
        }

        /// <summary>
        /// 找回密码结束
        /// </summary>
        /// <param name="sender">事件调用者</param>
        /// <param name="response">响应对象</param>
        private void _apiAsyncInvoker_ActionCompleted(object sender, Response response)
        {
            // Cleared first in both outcomes, before either the success or the error event is
            // raised.
            IsFinding = false;
            if (response.IsSuccess)
            {
                if (GetBackPasswordSuccess != null)
                {
                    GetBackPasswordSuccess(this, new EventArgs());
                }
            }
            else
            {
                OnError((ErrorCode)(response.Code));
            }
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        public Response FindPassword()
        {
            // The code is checked before the password is changed. If the check fails,
            // UserApi.FindPassword is never called.
            Response checkVerifyCodeResp = UserApi.CheckVerifyCode(Account, VerifyCode, Region.Code);
            if (!checkVerifyCodeResp.IsSuccess)
            {
                // Copies Code and Desc from the failed check into a new Response. The completion
                // handler then reports the check's error code.
                return new Response()
                {
                    Code = checkVerifyCodeResp.Code,
                    Desc = checkVerifyCodeResp.Desc,
                };
            }

            // Only the account and new password are sent in this step. Region and code were used
            // in the check above.
            return UserApi.FindPassword(Account, Password);
        }

        /// <summary>
        /// 找回密码错误
        /// </summary>
        /// <param name="errorCode">错误码</param>
        private void OnError(ErrorCode errorCode)
        {
            // Does nothing when no one subscribes to Error.
            if (Error != null)
            {
                Error(this, errorCode);
            }
        }

        /// <summary>
        /// 找回密码错误事件
        /// </summary>
        public event ErrorEventHandler Error;

        /// <summary>
        /// 找回密码成功事件
        /// </summary>
        public event EventHandler GetBackPasswordSuccess;
    }
}
