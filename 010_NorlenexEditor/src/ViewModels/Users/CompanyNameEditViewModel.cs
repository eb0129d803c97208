/*
 * Holds an editable company name for the current user, validates its trimmed form and submits it
 * with UserApi.UpdateUserCompanyName. Text edits and IsModifying changes both end in
 * NotifyCanModifyProperty, which publishes CanModify as a property change and through the
 * CanBeModified event. StartCompanyNameEdit runs the request on an ApiAsyncInvoker. IsModifying
 * goes true when the invoker executes the call and back to false after the timeout or completion
 * handler has raised the result event. The IsModifying setter reports these transitions as
 * ModifyStart and ModifyEnd with PersonalActions.CompanyNameEdit.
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
    /// 公司名称编辑视图模型，用于处理公司名称的编辑和验证
    /// </summary>
    public class CompanyNameEditViewModel : ObservableObject, IPersonalModify
    {
        // 公司名称
        private string _companyName;

        // 公司修改标志
        private bool _isModifying;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CompanyNameEditViewModel()
        {
            // 从用户信息中获取公司名称
            CompanyName = User.CompanyName;
        }

        /// <summary>
        /// 用户视图模型
        /// </summary>
        public UserViewModel User
        {
            get
            {
                // Not cached, so it always reflects the user object AppViewModel currently holds.
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// 公司名称的最大长度
        /// </summary>
        public int MaxCompanyNameLength
        {
            get
            {
                // Limit applied by CanModify to the trimmed name.
                return 200;
            }
        }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                // Setting the same value again still raises all notifications, because nothing
                // compares old and new.
                _companyName = value;
                OnPropertyChanged("CompanyName");
                // ActualCompanyName depends on this field, so its bindings are refreshed together
                // with it.
                OnPropertyChanged("ActualCompanyName");
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// 实际公司名称
        /// </summary>
        public string ActualCompanyName
        {
            get
            {
                // Null is mapped to an empty string, so callers never have to handle null here.
                if (CompanyName == null)
                {
                    return string.Empty;
                }

                // Trimming means "  Acme  " is checked and sent as "Acme".
                return CompanyName.Trim();
            }
        }

        /// <summary>
        /// 公司名称正在修改标志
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
                // The new value is stored and announced before ModifyStart or ModifyEnd fires.
                OnPropertyChanged("IsModifying");

                // Subscriber exceptions are logged and swallowed so the CanModify refresh below
                // still runs.
                try
                {
                    if (_isModifying)
                    {
                        ModifyStart?.Invoke(this, PersonalActions.CompanyNameEdit);
                    }
                    else
                    {
                        ModifyEnd?.Invoke(this, PersonalActions.CompanyNameEdit);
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
                // False while a request is in flight, whatever the text.
                bool canModify = !IsModifying;

                // Whitespace-only input trims to empty and is refused here.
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

                    // Example: 201 trimmed characters fail against the limit of 200, while 200
                    // pass.
                    if (ActualCompanyName.Length > MaxCompanyNameLength)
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
        /// 个人信息修改开始事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyStart;

        /// <summary>
        /// 个人信息修改结束事件
        /// </summary>
        public event Action<object, PersonalActions> ModifyEnd;

        /// <summary>
        /// 个人信息修改出错事件
        /// </summary>
        public event Action<object, ErrorCode> ModifyError;
        /// <summary>
        /// 个人信息修改成功事件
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
                if (CanBeModified != null)
                {
                    // The current CanModify value is passed along, recomputed at the moment of
                    // notification.
                    CanBeModified(this, CanModify);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 开始公司名称修改
        /// </summary>
        public void StartCompanyNameEdit()
        {
            // Does nothing, with no event, when no user is logged in.
            if (!User.IsLogined)
            {
                return;
            }

            ApiAsyncInvoker<Response> invoker = new ApiAsyncInvoker<Response>(
                () =>
                {
                    // IsModifying is raised only once the invoker actually runs this delegate. The
                    // trimmed name is sent.
                    IsModifying = true;
                    return UserApi.UpdateUserCompanyName(ActualCompanyName);
                }, 30 * 1000);
            // Fires when the invoker's 30 * 1000 limit is reached and reports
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

                // Kept in its own try block so that a throwing error subscriber cannot leave
                // IsModifying stuck at true.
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
                        // The response code is cast straight to ErrorCode for subscribers.
                        ModifyError?.Invoke(this, (ErrorCode)(resp.Code));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }

                try
                {
                    // Resetting last means ModifyEnd is raised after the success or error event.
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
