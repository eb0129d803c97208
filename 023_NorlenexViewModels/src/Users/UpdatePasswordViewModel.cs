/*
 * Backs a change-password form for the signed-in user, whose account name is read from the shared
 * AppViewModel user at construction. Each edit to the old or new passwords, and each change of
 * IsModifying, re-evaluates CanModify and reports the result through CanBeModified.
 * StartUpdatePassword runs UpdatePassword through an ApiAsyncInvoker, and that method raises
 * IsModifying, which fires ModifyStart. On success the shared user is logged out and its models
 * are cleared before ModifySuccess fires. A failure or time-out raises ModifyError, and in every
 * case IsModifying is reset to false afterwards, which fires ModifyEnd.
 */
using System;
using Norlenex.WebApi;
using Norlenex.Cloud;
using Utils.MVVM;
using Utils;
using System.Windows.Input;
using Norlenex.WebApi.Model;
using Norlenex.ViewModels.Navigates;

namespace Norlenex.ViewModels.Users
{
    public class UpdatePasswordViewModel : ObservableObject, IPersonalModify
    {
        /// <summary>
        /// Replaced by a new invoker on each StartUpdatePassword call; the time-out and completion
        /// handlers are attached to that new instance only.
        /// </summary>
        private ApiAsyncInvoker<Response> _apiAsyncInvoker = null;

        private string _account = null;
        private string _oldPassword = null;
        private string _password1 = null;
        private string _password2 = null;
        private bool _isModifying = false;
        public UpdatePasswordViewModel()
        {
            // Captured once here, so ModifySuccess can still report the account name after the
            // shared user has been cleared on success.
            this.Account = User.Name;
        }

        /// <summary>
        /// 密码最小长度
        /// </summary>
        public int MinPasswordLength
        {
            // IsValidPassword hard-codes its own minimum of 6 rather than reading this property,
            // so changing the value here does not change validation.
            get { return 6; }
        }

        /// <summary>
        /// 密码最大长度
        /// </summary>
        public int MaxPasswordLength
        {
            // Neither CanModify nor IsValidPassword checks this upper bound.
            get { return 20; }
        }

        public UserViewModel User
        {
            get { return AppViewModel.Instance.User; }
        }

        /// <summary>
        /// 用户账号
        /// </summary>
        public string Account
        {
            get
            {
                return _account;
            }
            private set
            {
                if (string.Equals(this._account, value, StringComparison.Ordinal))
                    return;
                this._account = value;
                // The UpdatePasswordCommand getter builds a new RelayCommand on every read, so
                // raising a change for it makes bindings fetch a fresh command object.
                this.OnPropertyChanged("UpdatePasswordCommand");
                this.OnPropertyChanged("Account");
            }
        }

        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword
        {
            get
            {
                return this._oldPassword;
            }
            set
            {
                // Notifications are raised only on a real change. NotifyCanModifyProperty then
                // recomputes CanModify and passes the result to CanBeModified listeners.
                if (this._oldPassword != value)
                {
                    this._oldPassword = value;
                    this.OnPropertyChanged("CanModify");
                    this.OnPropertyChanged("UpdatePasswordCommand");
                    this.OnPropertyChanged("OldPassword");
                    this.OnPropertyChanged(() => this.OldPassword);
                    this.NotifyCanModifyProperty();
                }
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password1
        {
            get
            {
                return this._password1;
            }
            set
            {
                if (this._password1 != value)
                {
                    this._password1 = value;
                    OnPropertyChanged("CanModify");
                    OnPropertyChanged("UpdatePasswordCommand");
                    OnPropertyChanged("Password1");
                    OnPropertyChanged(() => this.Password1);
                    this.NotifyCanModifyProperty();
                }
            }
        }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password2
        {
            get
            {
                return this._password2;
            }
            set
            {
                if (this._password2 != value)
                {
                    this._password2 = value;
                    OnPropertyChanged("CanModify");
                    OnPropertyChanged("UpdatePasswordCommand");
                    OnPropertyChanged("Password2");
                    OnPropertyChanged(() => this.Password2);
                    this.NotifyCanModifyProperty();
                }
            }
        }

        /// <summary>
        /// 是否正在修改中
        /// </summary>
        public bool IsModifying
        {
            get
            {
                return this._isModifying;
            }
            set
            {
                // The equality guard means ModifyStart and ModifyEnd fire once per actual
                // transition, not on repeated sets of the same value.
                if (_isModifying == value)
                    return;
                this._isModifying = value;
                OnPropertyChanged("CanModify");
                OnPropertyChanged("IsModifying");
                OnPropertyChanged(() => this.IsModifying);
                // Exceptions from ModifyStart and ModifyEnd handlers are logged, so the CanModify
                // notification below still runs.
                try
                {
                    if (_isModifying)
                    {
                        if (this.ModifyStart != null)
                            this.ModifyStart(this, PersonalActions.PasswordUpdate);
                    }
                    else
                    {
                        if (this.ModifyEnd != null)
                            this.ModifyEnd(this, PersonalActions.PasswordUpdate);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
                this.NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// 个人资料是否可以修改
        /// </summary>
        public bool CanModify
        {
            get
            {
                // While a request is in flight the form is always disabled, whatever the inputs
                // are.
                if (IsModifying)
                    return false;

                // The old password only needs at least 4 non-blank characters; the stricter rules
                // apply to the new passwords only.
                if (string.IsNullOrWhiteSpace(this.OldPassword) || this.OldPassword.Length < 4)
                    return false;
                // 新密码
                if (!this.IsValidPassword(this.Password1) || !this.IsValidPassword(this.Password2))
                    return false;

                // Example: with old "abcd" and both new passwords set to "abc123", every check
                // passes and the result is true. If the two new passwords differ, the result is
                // false.
                if (this.Password1 != this.Password2)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// 个人资料是否可以修改事件处理器
        /// </summary>
        public event Action<object, bool> CanBeModified;

        /// <summary>
        /// 修改错误事件处理器。
        /// </summary>
        public event Action<object, ErrorCode> ModifyError;

        /// <summary>
        /// 修改成功事件处理器
        /// </summary>
        public event EventHandler ModifySuccess;

        /// <summary>
        /// 修改开始事件处理器。
        /// </summary>
        public event Action<object, PersonalActions> ModifyStart;

        /// <summary>
        /// 修改结束事件处理器。
        /// </summary>
        public event Action<object, PersonalActions> ModifyEnd;

        public ICommand UpdatePasswordCommand
        {
            get { return new RelayCommand(new Action(this.StartUpdatePassword)); }
        }

        /// <summary>
        /// Exceptions thrown by CanBeModified handlers are logged here, so they never escape the
        /// property setters that call this method.
        /// </summary>
        private void NotifyCanModifyProperty()
        {
            this.OnPropertyChanged(() => this.CanModify);
            try
            {
                if (this.CanBeModified != null)
                    this.CanBeModified(this, this.CanModify);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Example: "abc12!" has all three kinds and passes, "abc123" has two kinds and passes, and
        /// "123456" has one kind and fails. Only ASCII digits and letters are recognised, so
        /// spaces, accented letters and symbols all count as other characters.
        /// </summary>
        private bool IsValidPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
                return false;

            if (password.Length < 6)
                return false;

            bool hasNumber = false, hasLetter = false, hasOtherChar = false;
            foreach (char c in password)
            {
                if (this.IsNumber(c))
                    hasNumber = true;
                else if (this.IsLetter(c))
                    hasLetter = true;
                else
                    hasOtherChar = true;
            }

            int count = 0;
            if (hasNumber)
                count++;
            if (hasLetter)
                count++;
            if (hasOtherChar)
                count++;
            // 密码中至少包含两种类型
            if (count < 2)
                return false;

            return true;
        }

        private bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        private bool IsLetter(char c)
        {
            return c >= 'a' && c <= 'z'
                || c >= 'A' && c <= 'Z';
        }

        /// <summary>
        /// 开始修改密码
        /// </summary>
        public void StartUpdatePassword()
        {
            // Does nothing when no user is logged in. Only the match between the two new passwords
            // is rechecked here; the length and character-kind rules are enforced only through
            // CanModify.
            if (!this.User.IsLogined)
                return;

            if (this.Password1 != Password2)
            {
                this.OnError(ErrorCode.InconsistentPassword);
                return;
            }

            // The invoker runs UpdatePassword with a time-out value of 30000. Exactly one of
            // ActionTimeOut or ActionCompleted is then expected to report the outcome.
            this._apiAsyncInvoker = new ApiAsyncInvoker<Response>(this.UpdatePassword, 30000);
            this._apiAsyncInvoker.ActionTimeOut += this._apiAsyncInvoker_ActionTimeOut;
            this._apiAsyncInvoker.ActionCompleted += this._apiAsyncInvoker_ActionCompleted;
            this._apiAsyncInvoker.Start();
        }

        /// <summary>
        /// Runs as the invoker's action. It sets IsModifying first, so ModifyStart fires and
        /// CanModify turns false before the server request is sent.
        /// </summary>
        public Response UpdatePassword()
        {
            this.IsModifying = true;
            Response response = UserApi.ResetPassword(this.OldPassword, this.Password1);
            return response;
        }

        /// <summary>
        /// The error and the reset are in separate try blocks, so IsModifying is cleared even if a
        /// ModifyError handler throws.
        /// </summary>
        private void _apiAsyncInvoker_ActionTimeOut(object sender, EventArgs e)
        {
            try
            {
                this.OnError(ErrorCode.TimeOutError);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            try
            {
                this.IsModifying = false;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// On success the shared user is logged out and all of its models are reset before
        /// ModifySuccess fires with the account captured at construction. On failure the server's
        /// response code is cast directly to ErrorCode.
        /// </summary>
        private void _apiAsyncInvoker_ActionCompleted(object sender, Response response)
        {
            try
            {
                if (response.IsSuccess)
                {
                    try
                    {
                        // Logout with its default argument shows no prompt, but it only acts when
                        // its close-all callback returns true. The lines after it therefore clear
                        // the login flag and models directly.
                        AppViewModel.Instance.User.Logout();// 退出登录
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex);
                    }
                    AppViewModel.Instance.User.IsLogined = false;
                    AppViewModel.Instance.User.UpdateUserInfo(null);
                    AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                    AppViewModel.Instance.User.UpdateStorageData(null);
                    if (this.ModifySuccess != null)
                        this.ModifySuccess(this, new DataEventArgs<string>(this.Account));
                }
                else
                {
                    this.OnError((ErrorCode)response.Code);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            try
            {
                // Runs after both outcomes and after any logged exception, so the form never stays
                // in the modifying state.
                this.IsModifying = false;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// With no subscriber attached, the error is dropped silently.
        /// </summary>
        private void OnError(ErrorCode errorCode)
        {
            if (this.ModifyError != null)
                this.ModifyError(this, errorCode);
        }
    }
}
