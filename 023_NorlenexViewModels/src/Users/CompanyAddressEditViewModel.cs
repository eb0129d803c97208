/*
 * Edits the logged-in user's company address and sends it to the server, reporting progress
 * through the IPersonalModify events. The constructor seeds the text from the current user. Each
 * edit refreshes the trimmed ActualCompanyAddress and CanModify and raises CanBeModified.
 * StartCompanyAddressEdit runs UserApi.UpdateUserAddress through an ApiAsyncInvoker. IsModifying
 * raises ModifyStart when set and ModifyEnd when cleared, and the timeout or completion handler
 * reports the outcome before clearing it.
 */
using System;
using System.Linq.Expressions;
using Norlenex.WebApi.Model;
using Norlenex.ViewModels.Navigates;
using Utils;
using Utils.MVVM;
using WPF.Windows;
using Norlenex.WebApi;

namespace Norlenex.ViewModels.Users
{
    public class CompanyAddressEditViewModel : ObservableObject, IPersonalModify
    {
        #region Constructor
        public CompanyAddressEditViewModel()
        {
            // Runs the setter, so CanModify is computed immediately. No handlers are attached yet,
            // so the events are skipped.
            CompanyAddress = User.CompanyAddress;
        }

        #endregion

        #region Current User
        public UserViewModel User
        {
            // Read from the application object on every access, never cached.
            get { return AppViewModel.Instance.User; }
        }
        #endregion

        /// <summary>
        /// 获取公司地址允许的最大字符个数
        /// </summary>
        public int MaxCompanyAddressLength
        {
            // CanModify checks this against the trimmed text, not the raw input.
            get { return 200; }
        }

        #region CompanyAddress
        private string _companyAddress;
        public string CompanyAddress
        {
            get
            {
                return _companyAddress;
            }
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a change.
                if (string.Equals(_companyAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                _companyAddress = value;
                OnPropertyChanged("ActualCompanyAddress");
                OnPropertyChanged("CanModify");
                OnPropertyChanged("CompanyAddress");

                OnPropertyChanged(() => CompanyAddress);
                OnPropertyChanged(() => ActualCompanyAddress);
                // This also pushes the new CanModify result to CanBeModified listeners.
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// This is the text sent to the server. Null becomes empty and surrounding spaces are
        /// dropped, so "  abc  " becomes "abc".
        /// </summary>
        public string ActualCompanyAddress
        {
            get
            {
                if (CompanyAddress == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CompanyAddress.Trim();
                }
            }
        }
        #endregion

        #region IPersonalModify

        public event Action<object, bool> CanBeModified;

        public event Action<object, PersonalActions> ModifyStart;

        public event Action<object, PersonalActions> ModifyEnd;

        public event Action<object, ErrorCode> ModifyError;

        public event EventHandler ModifySuccess;

        private bool _isModifying;
        /// <summary>
        /// Determines whether the server is processing this modification.
        /// </summary>
        public bool IsModifying
        {
            get
            {
                return _isModifying;
            }
            set
            {
                if (_isModifying == value)
                {
                    return;
                }

                // Set to true by the invoker's work function and back to false by the timeout or
                // completion handler.
                _isModifying = value;
                OnPropertyChanged("CanModify");
                OnPropertyChanged("IsModifying");

                OnPropertyChanged(() => IsModifying);

                // Handler exceptions are logged, so the state change and the
                // NotifyCanModifyProperty call below still complete.
                try
                {
                    if (_isModifying)
                    {
                        if (ModifyStart != null)
                        {
                            ModifyStart(this, PersonalActions.CompanyAddressEdit);
                        }
                    }
                    else
                    {
                        if (ModifyEnd != null)
                        {
                            ModifyEnd(this, PersonalActions.CompanyAddressEdit);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
                NotifyCanModifyProperty();
            }
        }

        public bool CanModify
        {
            get
            {
                // Saving is blocked while a request is running, when the trimmed text is empty or
                // whitespace, or when it exceeds 200 characters. Example: 201 characters after
                // trimming gives false.
                bool canModify = !IsModifying;

                if (string.IsNullOrWhiteSpace(ActualCompanyAddress))
                {
                    canModify = false;
                }
                else
                {
                    if (ActualCompanyAddress.Length < 1)
                    {
                        canModify = false;
                    }
                    if (ActualCompanyAddress.Length > MaxCompanyAddressLength)
                    {
                        canModify = false;
                    }
                }
                return canModify;
            }
        }

        /// <summary>
        /// Notifies bindings, then raises CanBeModified with the freshly computed value. Exceptions
        /// thrown by its handlers are logged rather than passed on.
        /// </summary>
        private void NotifyCanModifyProperty()
        {
            OnPropertyChanged(() => CanModify);
            try
            {
                if (CanBeModified != null)
                {
                    CanBeModified(this, CanModify);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        public void StartCompanyAddressEdit()
        {
            // A logged-out user gets no request and no events.
            if (!User.IsLogined)
            {
                return;
            }

            // IsModifying is set inside the work function, so ModifyStart fires when the invoker
            // runs it. The address sent is the trimmed text at that moment. 30000 is the timeout
            // passed to the invoker.
            ApiAsyncInvoker<Cloud.Response> invoker = new ApiAsyncInvoker<Cloud.Response>(() =>
            {
                IsModifying = true;
                return UserApi.UpdateUserAddress(ActualCompanyAddress);

            }, 30000);
            // On timeout, ModifyError is raised with OperationTimeout, then IsModifying is
            // cleared. The two separate try blocks keep a throwing handler from leaving
            // IsModifying stuck at true.
            invoker.ActionTimeOut += (s, e) =>
            {
                try
                {
                    if (ModifyError != null)
                    {
                        ModifyError(this, ErrorCode.OperationTimeout);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }
            };


            // A successful response raises ModifySuccess. Any other response passes its numeric
            // Code through as an ErrorCode.
            invoker.ActionCompleted += (s, resp) =>
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        if (ModifySuccess != null)
                        {
                            ModifySuccess(this, new EventArgs());
                        }
                    }
                    else
                    {
                        if (ModifyError != null)
                        {
                            ModifyError(this, (ErrorCode)resp.Code);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

            };

            // No call happens until Start runs, so both handlers are attached before any result
            // can arrive.
            invoker.Start();
        }

        #endregion


    }
}
