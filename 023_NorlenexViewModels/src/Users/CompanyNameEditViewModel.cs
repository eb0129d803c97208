/*
 * Edits the logged-in user's company name and sends it to the server, reporting progress through
 * the IPersonalModify events. The constructor seeds the text from the current user. Every edit
 * refreshes the trimmed ActualCompanyName and CanModify and raises CanBeModified.
 * StartCompanyNameEdit sends the name through UserApi.UpdateUserCompanyName inside an
 * ApiAsyncInvoker. IsModifying raises ModifyStart and ModifyEnd around the request, and the
 * timeout or completion handler reports success or an error code before resetting it.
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
    public class CompanyNameEditViewModel : ObservableObject, IPersonalModify
    {
        #region Constructor
        public CompanyNameEditViewModel()
        {
            // Goes through the setter, so CanModify is known immediately. The events have no
            // handlers yet and are skipped.
            CompanyName = User.CompanyName;
        }
        #endregion

        #region Current User
        public UserViewModel User
        {
            // Taken from the application object on each access.
            get { return AppViewModel.Instance.User; }
        }
        #endregion

        /// <summary>
        /// 获取公司名称允许的最大字符个数
        /// </summary>
        public int MaxCompanyNameLength
        {
            // Compared with the trimmed name in CanModify.
            get { return 200; }
        }

        #region CompanyName
        private string _companyName;
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                // Ordinal comparison, so changing only the letter case still counts as an edit.
                if (string.Equals(_companyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _companyName = value;
                OnPropertyChanged("ActualCompanyName");
                OnPropertyChanged("CanModify");
                OnPropertyChanged("CompanyName");

                OnPropertyChanged(() => CompanyName);
                OnPropertyChanged(() => ActualCompanyName);
                // Passes the new CanModify result to CanBeModified listeners as well.
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// The value actually sent to the server. Null maps to empty and outer spaces are trimmed,
        /// so "  abc  " becomes "abc".
        /// </summary>
        public string ActualCompanyName
        {
            get
            {
                if (CompanyName == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CompanyName.Trim();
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

                // Becomes true when the invoker runs its work function and false again in the
                // timeout or completion handler.
                _isModifying = value;
                OnPropertyChanged("CanModify");
                OnPropertyChanged("IsModifying");

                OnPropertyChanged(() => IsModifying);

                // Handler exceptions are logged so that the flag change and the CanModify refresh
                // below still happen.
                try
                {
                    if (_isModifying)
                    {
                        if (ModifyStart != null)
                        {
                            ModifyStart(this, PersonalActions.CompanyNameEdit);
                        }
                    }
                    else
                    {
                        if (ModifyEnd != null)
                        {
                            ModifyEnd(this, PersonalActions.CompanyNameEdit);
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
                // Blocked while a request is in flight, when the trimmed name is blank, or when it
                // is longer than 200 characters. A trimmed length of 201 gives false.
                bool canModify = !IsModifying;

                if (string.IsNullOrWhiteSpace(ActualCompanyName))
                {
                    canModify = false;
                }
                else
                {
                    if (ActualCompanyName.Length < 1)
                    {
                        canModify = false;
                    }
                    if (ActualCompanyName.Length > MaxCompanyNameLength)
                    {
                        canModify = false;
                    }
                }
                return canModify;
            }
        }

        /// <summary>
        /// Raises the binding notification first, then CanBeModified with the recomputed value.
        /// Exceptions from handlers are logged and swallowed.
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

        public void StartCompanyNameEdit()
        {
            // Nothing is sent and no events fire unless the user is logged in.
            if (!User.IsLogined)
            {
                return;
            }

            // ModifyStart fires from inside the work function, when the invoker runs it. The
            // trimmed name is read at that point. 30000 is handed to the invoker as its timeout.
            ApiAsyncInvoker<Cloud.Response> invoker = new ApiAsyncInvoker<Cloud.Response>(() =>
            {
                IsModifying = true;
                return UserApi.UpdateUserCompanyName(ActualCompanyName);
                
            }, 30000);
            // A timeout reports OperationTimeout through ModifyError, then resets IsModifying.
            // Each step is guarded separately so a failing handler cannot leave the flag set.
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


            // Success raises ModifySuccess. Otherwise the response's numeric Code is cast to
            // ErrorCode and passed to ModifyError.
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

            // Both handlers are attached before Start, so no result can be missed.
            invoker.Start();
        }

        #endregion
    }
}
