/*
 * Backs the change-password form. The three password setters refresh CanModify and report it
 * through CanBeModified, and StartUpdatePassword sends the old and new password through an
 * ApiAsyncInvoker. The IsModifying setter raises ModifyStart when set true and ModifyEnd when set
 * false, always with PasswordUpdate, which fits PersonalAccountViewModel.OnModifyStart and
 * OnModifyEnd. On success the shared user is logged out and cleared, and ModifySuccess carries the
 * account name. On failure or timeout, ModifyError carries the code. IsModifying is reset in every
 * completion path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Users
{
    public class UpdatePasswordViewModel : ObservableObject, IPersonalModify
    {
        private ApiAsyncInvoker<Response> _apiAsyncInvoker;

        private string _oldPassword;
        private string _password1;
        private string _password2;
        private bool _isModifying;

        /// <summary>
        /// The user's name is copied at construction, so Account still holds it after the success
        /// handler clears the user info.
        /// </summary>
        public UpdatePasswordViewModel()
        {
            Account = User.Name;
        }

        /// <summary>
        /// Hard-coded, and IsValidPassword uses its own literal 6 rather than reading this
        /// property.
        /// </summary>
        public int MinPasswordLength
        {
            get
            {
                return 6;
            }
        }

        public int MaxPasswordLength
        {
            get
            {
                return 20;
            }
        }

        public UserViewModel User
        {
            get { return AppViewModel.Instance.User; }
        }

        public string Account { get; private set; }

        public string? OldPassword
        {
            get { return _oldPassword; }
            set
            {
                if (_oldPassword != value)
                {
                    _oldPassword = value;
                    OnPropertyChanged(nameof(OldPassword));
                    NotifyCanModifyProperty();
                }
            }
        }

        public string? Password1
        {
            get { return _password1; }
            set
            {
                if (_password1 != value)
                {
                    _password1 = value;
                    OnPropertyChanged(nameof(Password1));
                    NotifyCanModifyProperty();
                }
            }
        }

        public string? Password2
        {
            get { return _password2; }
            set
            {
                if (_password2 != value)
                {
                    _password2 = value;
                    OnPropertyChanged(nameof(Password2));
                    NotifyCanModifyProperty();
                }
            }
        }

        /// <summary>
        /// No equality guard, so every assignment raises ModifyStart or ModifyEnd even when the
        /// value is unchanged. Handler exceptions are logged, so NotifyCanModifyProperty still runs
        /// afterwards.
        /// </summary>
        public bool IsModifying
        {
            get
            {
                return _isModifying;
            }
            set
            {
                _isModifying = value;
                OnPropertyChanged(nameof(IsModifying));
                try
                {
                    if (_isModifying)
                    {
                        if (ModifyStart != null)
                        {
                            ModifyStart(this, Navigates.PersonalActions.PasswordUpdate);
                        }
                    }
                    else
                    {
                        if (ModifyEnd != null)
                        {
                            ModifyEnd(this, Navigates.PersonalActions.PasswordUpdate);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// The old password needs only 4 non-blank characters. Both new passwords must pass
        /// IsValidPassword and be equal under the case-sensitive ordinal comparison that == uses
        /// for strings.
        /// </summary>
        public bool CanModify
        {
            get
            {
                if (IsModifying)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(OldPassword) || OldPassword.Length < 4)
                {
                    return false;
                }

                if (IsValidPassword(Password1) == false || IsValidPassword(Password2) == false)
                {
                    return false;
                }

                if (Password1 != Password2)
                {
                    return false;
                }

                return true;
            }
        }

        public event Action<object, bool> CanBeModified;

        public event Action<object, ErrorCode> ModifyError;

        public event EventHandler ModifySuccess;

        public event Action<object, Navigates.PersonalActions> ModifyStart;

        public event Action<object, Navigates.PersonalActions> ModifyEnd;

        public ICommand UpdatePasswordCommand
        {
            get
            {
                return new RelayCommand(StartUpdatePassword);
            }
        }

        /// <summary>
        /// Raises the property change and then CanBeModified with a freshly computed value, so
        /// bindings and event listeners see the same result. Listener exceptions are logged.
        /// </summary>
        private void NotifyCanModifyProperty()
        {
            OnPropertyChanged(nameof(CanModify));
            try
            {
                if (CanBeModified != null)
                {
                    CanBeModified(this, CanModify);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Same rule as in registration: at least 6 characters and two of three classes (ASCII
        /// digit, ASCII letter, other). For example, "123456" fails and "12345a" passes.
        /// </summary>
        private bool IsValidPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password) || password.Length < 6)
            {
                return false;
            }

            bool containsNumber = false;
            bool containsLetter = false;
            bool containsSpecial = false;

            foreach (char c in password)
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

        private bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        private bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Returns silently when no user is logged in. It does not consult CanModify and only
        /// re-checks that the two new passwords match before starting the request.
        /// </summary>
        public void StartUpdatePassword()
        {
            if (User.IsLogined == false)
            {
                return;
            }
            if (Password1 != Password2)
            {
                OnError(ErrorCode.PasswordNotSame);
                return;
            }
            _apiAsyncInvoker = new ApiAsyncInvoker<Response>(UpdatePassword, 30000);
            _apiAsyncInvoker.ActionTimeOut += _apiAsyncInvoker_ActionTimeOut;
            _apiAsyncInvoker.ActionCompleted += _apiAsyncInvoker_ActionCompleted;
            _apiAsyncInvoker.Start();
        }

        /// <summary>
        /// Runs as the invoker's action, so IsModifying, and with it ModifyStart, is set on the
        /// thread that executes the request, not when StartUpdatePassword is called.
        /// </summary>
        public Response UpdatePassword()
        {
            IsModifying = true;
            return UserApi.ResetPassword(OldPassword, Password1);
        }

        /// <summary>
        /// Each step has its own try, so IsModifying is reset and ModifyEnd raised even if an error
        /// listener throws.
        /// </summary>
        private void _apiAsyncInvoker_ActionTimeOut(object? sender, EventArgs e)
        {
            try
            {
                OnError(ErrorCode.ConnectFailed);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            try
            {
                IsModifying = false;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Logout(false) is wrapped separately so that the local clearing below still happens if it
        /// throws.
        /// </summary>
        private void _apiAsyncInvoker_ActionCompleted(object sender, Response response)
        {
            try
            {
                if (response.IsSuccess)
                {
                    try
                    {
                        AppViewModel.Instance.User.Logout(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error:{ex}");
                    }
                    AppViewModel.Instance.User.IsLogined = false;
                    AppViewModel.Instance.User.UpdateUserInfo(null);
                    AppViewModel.Instance.User.UpdateUserAdditionInfo(null);
                    AppViewModel.Instance.User.UpdateStorageData(null);
                    if (ModifySuccess != null)
                    {
                        // ModifySuccess is an EventHandler, so the account name travels inside a
                        // DataEventArgs<string>.
                        ModifySuccess(this, new DataEventArgs<string>(Account));
                    }
                }
                else
                {
                    OnError((ErrorCode)response.Code);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            try
            {
                // This separate try resets the flag even when the success or error path above
                // threw, so ModifyEnd listeners always see the end of the run.
                IsModifying = false;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void OnError(ErrorCode errorCode)
        {
            if (ModifyError != null)
            {
                ModifyError(this, errorCode);
            }
        }
    }
}
