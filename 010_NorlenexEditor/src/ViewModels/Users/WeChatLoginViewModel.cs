/*
 * Supports the WeChat sign-in or binding flow. Each instance creates a random GUID State string at
 * construction and passes it to UserApi both to get the login URL and later to fetch the user
 * info, so both calls must be made on the same instance. IsModifying raises ModifyStart or
 * ModifyEnd with the WeChatBind action whenever it is set. Account keeps the current user's name
 * as it was at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;

namespace norlenex.Editor.ViewModels.Users
{
    public class WeChatLoginViewModel : ObservableObject, IPersonalModify
    {
        public event Action<object, bool> CanBeModified;
        public event Action<object, ErrorCode> ModifyError;
        /// <summary>
        /// ModifySuccess stores its handlers in this public delegate property, so code holding the
        /// instance can invoke them through it.
        /// </summary>
        public EventHandler _modifySuccess { get; private set; }
        public event EventHandler ModifySuccess
        {
            add
            {
                _modifySuccess += value;
            }
            remove
            {
                _modifySuccess -= value;
            }
        }
        public event Action<object, PersonalActions> ModifyStart;
        public event Action<object, PersonalActions> ModifyEnd;

        private bool _isModifying;
        public UserViewModel User 
        {
            get
            {
                return AppViewModel.Instance.User;
            }
        }

        private LoginThirdActionType _loginThirdAction;
        public LoginThirdActionType LoginThirdAction
        {
            get
            {
                return _loginThirdAction;
            }
            set
            {
                if (_loginThirdAction == value)
                {
                    return;
                }
                _loginThirdAction = value;
                OnPropertyChanged(nameof(LoginThirdAction));
            }
        }

        public string Account { get; private set; }

        public string State { get; protected set; }

        /// <summary>
        /// Notifies and raises the start or end event on every assignment, even when the value is
        /// unchanged; exceptions from handlers are logged.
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
                        ModifyStart?.Invoke(this, PersonalActions.WeChatBind);
                    }
                    else
                    {
                        ModifyEnd?.Invoke(this, PersonalActions.WeChatBind);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
        }

        public WeChatLoginViewModel(LoginThirdActionType loginType = LoginThirdActionType.Login)
        {
            State = Guid.NewGuid().ToString();
            LoginThirdAction = loginType;
            // Read from the app-wide user once, so Account doesn't follow later changes to the
            // name.
            Account = User.Name;
        }

        virtual public Response<string> GetLoginUrl()
        {
            return UserApi.GetWeChatLoginUrl(State);
        }

        /// <summary>
        /// Sends the same State that GetLoginUrl sent.
        /// </summary>
        virtual public Response<UserInfo> GetUserInfo()
        {
            return UserApi.GetWeChatUserInfo(State);
        }
    }
}
