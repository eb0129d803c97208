/*
 * Holds an editable company address for the current user, validates its trimmed form and sends it
 * to the server through UserApi.UpdateUserAddress. Every change to the text or to IsModifying goes
 * through NotifyCanModifyProperty, which recomputes CanModify and reports it both as a property
 * change and through the CanBeModified event. StartCompanyAddressEdit runs the update through an
 * ApiAsyncInvoker. IsModifying becomes true when the invoker runs the call and false after the
 * timeout or completion handler has reported the result. Its setter raises ModifyStart and
 * ModifyEnd tagged with PersonalActions.CompanyAddressEdit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.ViewModels.Navigates;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;

namespace norlenex.Editor.ViewModels.Users
{
    /// <summary>
    /// 公司地址编辑视图模型，用于处理公司地址的修改和验证
    /// </summary>
    public class CompanyAddressEditViewModel : ObservableObject, IPersonalModify
    {
        // 公司地址
        private string _companyAddress;

        // 公司修改标志
        private bool _isModifying;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CompanyAddressEditViewModel()
        {
            // 从用户信息中获取公司地址
            CompanyAddress = User.CompanyAddress;
        }

        /// <summary>
        /// 用户视图模型
        /// </summary>
        public UserViewModel User
        {
            get
            {
                // Read on every access, so it follows whichever user object AppViewModel holds at
                // that moment.
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// 公司地址的最大长度
        /// </summary>
        public int MaxCompanyAddressLength
        {
            get
            {
                // Upper bound used by CanModify on the trimmed text, not on the raw input.
                return 200;
            }
        }

        /// <summary>
        /// 公司地址
        /// </summary>
        public string CompanyAddress
        {
            get
            {
                return _companyAddress;
            }
            set
            {
                // There is no equality check, so assigning the same text still raises every
                // notification below.
                _companyAddress = value;
                OnPropertyChanged("CompanyAddress");
                // ActualCompanyAddress is derived from this value, so bindings to it must be
                // refreshed as well.
                OnPropertyChanged("ActualCompanyAddress");
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// 实际公司地址
        /// </summary>
        public string ActualCompanyAddress
        {
            get
            {
                // A null address is treated as empty, which makes CanModify false.
                if (CompanyAddress == null)
                {
                    return string.Empty;
                }

                // Surrounding whitespace is removed, so "  Main St  " is both validated and sent
                // as "Main St".
                return CompanyAddress.Trim();
            }
        }

        /// <summary>
        /// 公司地址正在修改标志
        /// </summary>
        public bool IsModifying
        {
            get
            {
                return _isModifying;
            }

            set
            {
                // The field is updated and announced before the events fire, so ModifyStart and
                // ModifyEnd handlers already see the new state.
                _isModifying = value;
                OnPropertyChanged("IsModifying");

                // A throwing ModifyStart or ModifyEnd subscriber is only logged, so CanModify is
                // still recomputed afterwards.
                try
                {
                    if (_isModifying)
                    {
                        ModifyStart?.Invoke(this, PersonalActions.CompanyAddressEdit);
                    }
                    else
                    {
                        ModifyEnd?.Invoke(this, PersonalActions.CompanyAddressEdit);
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
        /// 修改是否可以开始
        /// </summary>
        public bool CanModify
        {
            get
            {
                // Starts from "not busy", and any failed length rule below turns it false.
                bool canModify = !IsModifying;

                // Checks the trimmed value, so text made only of spaces is rejected.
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

                    // Example: a trimmed address of 201 characters exceeds the limit of 200 and is
                    // rejected, while exactly 200 is accepted.
                    if (ActualCompanyAddress.Length > MaxCompanyAddressLength)
                    {
                        canModify = false;
                    }
                }

                return canModify;
            }
        }

        /// <summary>
        /// 是否允许修改事件
        /// </summary>
        public event Action<object, bool> CanBeModified;

        /// <summary>
        /// 公司地址修改开始事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyStart;

        /// <summary>
        /// 公司地址修改结束事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyEnd;

        /// <summary>
        /// 公司地址修改出错事件
        /// </summary>
        public event Action<object, ErrorCode> ModifyError;

        /// <summary>
        /// 公司地址修改成功事件
        /// </summary>
        public event EventHandler ModifySuccess;

        /// <summary>
        /// 更新可修改状态
        /// </summary>
        private void NotifyCanModifyProperty()
        {
            OnPropertyChanged("CanModify");

            try
            {
                // CanModify is evaluated again here, so subscribers receive the value as of this
                // call.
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
        /// 开始公司地址修改
        /// </summary>
        public void StartCompanyAddressEdit()
        {
            // Without a logged-in user nothing is sent and no event is raised.
            if (!User.IsLogined)
            {
                return;
            }

            ApiAsyncInvoker<Response> invoker = new ApiAsyncInvoker<Response>(
                () =>
                {
                    // Set inside the delegate, so IsModifying turns true only when the invoker
                    // runs the call, not when this method returns. The trimmed address is what
                    // gets sent.
                    IsModifying = true;
                    return UserApi.UpdateUserAddress(ActualCompanyAddress);
                }, 30 * 1000);
            // The 30 * 1000 limit is handed to the invoker. When it expires, subscribers receive
            // ErrorCode.Unknown_TimeOut.
            invoker.ActionTimeOut += delegate (object s, EventArgs e)
            {
                try
                {
                    ModifyError?.Invoke(this, ErrorCode.Unknown_TimeOut);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                // A separate try block makes sure IsModifying is reset even if a ModifyError
                // subscriber throws.
                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            invoker.ActionCompleted += delegate (object s, Response resp)
            {
                try
                {
                    if (resp.IsSuccess)
                    {
                        ModifySuccess?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        // The server's numeric code is cast directly to ErrorCode.
                        ModifyError?.Invoke(this, (ErrorCode)(resp.Code));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                try
                {
                    // Cleared after the result events, so ModifyEnd always follows ModifySuccess
                    // or ModifyError.
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            };
            invoker.Start();
        }
    }
}
