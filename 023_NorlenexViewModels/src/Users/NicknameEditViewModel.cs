/*
 * Holds the nickname the signed-in user is editing, decides whether it may be submitted, and sends
 * it to the server through an ApiAsyncInvoker. The text starts as the shared user's Nick. Every
 * change refreshes ActualNickname and CanModify and passes the new CanModify to CanBeModified
 * listeners. StartNicknameEdit sets IsModifying to true when the invoker runs its action. Each
 * outcome (success, server error or timeout) raises its own event and then sets IsModifying back
 * to false. Toggling IsModifying raises ModifyStart or ModifyEnd tagged NicknameEdit, so a
 * listener can lock and unlock the matching control.
 */
using System;
using Utils.MVVM;
using Norlenex.WebApi.Model;
using Norlenex.Cloud;
using Norlenex.WebApi;
using Norlenex.ViewModels.Navigates;

namespace Norlenex.ViewModels.Users
{
    public class NicknameEditViewModel : ObservableObject, IPersonalModify
    {
        /// <summary>
        /// Seeds the edit text from the shared user's Nick, once, at construction.
        /// </summary>
        public NicknameEditViewModel()
        {
            Nickname = User.Nick;
        }

        public UserViewModel User
        {
            get 
            {
                return AppViewModel.Instance.User; 
            }
        }

        /// <summary>
        /// Upper bound that CanModify applies to the trimmed nickname, not to the raw text.
        /// </summary>
        public int MaxNickLength
        {
            get 
            {
                return 20;
            }
        }

        string _nickname;
        public string Nickname 
        {
            get
            {
                return _nickname;
            }
            set
            {
                
                // string.Equals compares ordinally and treats null and "" as different, so going
                // from null to "" still counts as a change.
                if (string.Equals(_nickname,value))
                {
                    return;
                }

                _nickname = value;
                OnPropertyChanged("ActualNickname");
                OnPropertyChanged("CanModify");
                OnPropertyChanged("Nickname");
                this.OnPropertyChanged(() => Nickname);
                this.OnPropertyChanged(() => ActualNickname);
                // Recomputes CanModify and passes its value on to CanBeModified listeners.
                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// This is the text that is validated and sent. Null becomes empty and surrounding
        /// whitespace is removed, so "  Bob  " yields "Bob".
        /// </summary>
        public string ActualNickname
        {
            get 
            {
                if (Nickname == null)
                {
                    return string.Empty;
                }

                return Nickname.Trim();
            }
        }

        bool _isModifying;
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

                _isModifying = value;
                OnPropertyChanged("CanModify");
                OnPropertyChanged("IsModifying");
                this.OnPropertyChanged(() => IsModifying);

                // Exceptions from ModifyStart or ModifyEnd handlers are logged and dropped, so the
                // CanModify refresh below still runs.
                try
                {
                    if (_isModifying)
                    {
                        if (ModifyStart != null)
                        {
                            ModifyStart(this, PersonalActions.NicknameEdit);
                        }
                    }
                    else
                    {
                        if (ModifyEnd != null)
                        {
                            ModifyEnd(this, PersonalActions.NicknameEdit);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex,"");
                }

                NotifyCanModifyProperty();
            }
        }

        /// <summary>
        /// True only when no request is running and the trimmed nickname is non-blank and at most
        /// MaxNickLength characters. For example, 21 letters give false, while 20 letters padded
        /// with spaces give true.
        /// </summary>
        public bool CanModify
        {
            get
            {
                bool res = !IsModifying;
                if (String.IsNullOrWhiteSpace(ActualNickname)){
                    res = false;
                }
                else
                {
                    if (ActualNickname.Length < 1)
                    {
                        res = false;
                    }
                    if (ActualNickname.Length > MaxNickLength)
                    {
                        res = false;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Receives this instance and the current CanModify after every nickname or IsModifying
        /// change.
        /// </summary>
        public event Action<object, bool> CanBeModified;

        /// <summary>
        /// Raises PropertyChanged for CanModify, then evaluates CanModify again to hand it to
        /// CanBeModified. A throwing listener is logged and does not stop the caller.
        /// </summary>
        void NotifyCanModifyProperty()
        {
            this.OnPropertyChanged(() => CanModify);

            try
            {
                if (CanBeModified != null)
                {
                    CanBeModified(this, CanModify);
                }
             }
            catch (Exception ex){
                Utils.LogUtil.Log(ex,"");
            }
        }

        public event Action<object, PersonalActions> ModifyStart;

        public event Action<object, PersonalActions> ModifyEnd;

        public event Action<object, ErrorCode> ModifyError;

        public event EventHandler ModifySuccess;
        

        /// <summary>
        /// Returns without raising any event when the user is not logged in. It does not read
        /// CanModify, so the caller decides whether submission is allowed.
        /// </summary>
        public void StartNicknameEdit()
        {
            if (!User.IsLogined)
            {
                return;
            }
            // 30 * 1000 = 30000 is passed as the invoker's time limit.
            ApiAsyncInvoker<Response> asyncInvoker = new ApiAsyncInvoker<Response>(() => {
                // IsModifying is set inside the action, so ModifyStart fires when the invoker runs
                // this lambda, not when the invoker is created.
                IsModifying = true;
                return WebApi.UserApi.UpdateUserNickName(ActualNickname);
            },30 * 1000);

            // On timeout, ModifyError is raised with Internet_Action_Timeout before IsModifying is
            // cleared, so error listeners run before ModifyEnd listeners.
            asyncInvoker.ActionTimeOut += (s, e) =>
            {
                try
                {
                    if (ModifyError != null)
                    {
                        ModifyError(this, ErrorCode.Internet_Action_Timeout);
                    }
                }
                catch (Exception ex)
                {   Utils.LogUtil.Log(ex,"");
                }

                // Kept in its own try so that a throwing ModifyError handler cannot leave the
                // editor in the modifying state.
                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            };

            asyncInvoker.ActionCompleted += (s, resp) =>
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
                            // The server's numeric code is cast directly to ErrorCode; a number
                            // with no matching member is passed through unchanged.
                            ModifyError(this, (ErrorCode)resp.Code);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }

                // Runs after both the success and the error branch, so ModifyEnd follows every
                // completed request.
                try
                {
                    IsModifying = false;
                }
                catch (Exception ex)
                {
                    Utils.LogUtil.Log(ex, "");
                }
            };

            asyncInvoker.Start();
        }
    }
}
