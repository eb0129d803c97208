/*
 * Backs the nickname edit form, prefilled with the current user's Nick. The trimmed ActualNickname
 * drives validation and is the value sent to the server. CanModify needs a non-blank value of at
 * most MaxNickLength characters and no request in progress. StartNicknameEdit does nothing unless
 * the user is logged in; otherwise it runs UserApi.UpdateUserNickName through an ApiAsyncInvoker,
 * raises ModifySuccess or ModifyError, and always finishes by clearing IsModifying, so ModifyStart
 * and ModifyEnd bracket the request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;

namespace norlenex.Editor.ViewModels.Users;

public class NicknameEditViewModel : ObservableObject, IPersonalModify
{
    public NicknameEditViewModel()
    {
        // Reads User.Nick through AppViewModel.Instance.User, so that instance must exist before
        // this view model is built.
        Nickname = User.Nick;
    }

    public UserViewModel User => AppViewModel.Instance.User;

    public int MaxNickLength => 20;

    private string _nickname;
    public string Nickname
    {
        get
        {
            return _nickname;
        }
        set
        {
            // No equality check, so every assignment announces Nickname, ActualNickname and
            // CanModify again.
            _nickname = value;
            base.OnPropertyChanged("Nickname");
            base.OnPropertyChanged("ActualNickname");
            NotifyCanModifyProperty();
        }
    }

    /// <summary>
    /// Null becomes empty and surrounding spaces are removed; for example, "  Bob  " yields "Bob",
    /// with length 3.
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

    private bool _isModifying;
    public bool IsModifying
    {
        get
        {
            return _isModifying;
        }
        set
        {
            // Unconditional: every assignment fires ModifyStart or ModifyEnd with NicknameEdit and
            // refreshes CanModify.
            _isModifying = value;
            base.OnPropertyChanged(("IsModifying"));

            try
            {
                if (_isModifying)
                {
                    if (ModifyStart != null)
                    {
                        ModifyStart(this, Editor.ViewModels.Navigates.PersonalActions.NicknameEdit);
                    }
                }
                else
                {
                    if (ModifyEnd != null)
                    {
                        ModifyEnd(this, Editor.ViewModels.Navigates.PersonalActions.NicknameEdit);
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

    public bool CanModify
    {
        get
        {
            // Starts from not-modifying and can only turn false; a 21-character trimmed nickname
            // fails against MaxNickLength 20, while "Bob" passes when idle.
            var ret = !IsModifying;
            if (string.IsNullOrWhiteSpace(ActualNickname))
            {
                ret = false;
            }
            else
            {
                if (ActualNickname.Length < 1)
                {
                    ret = false;
                }
                if (ActualNickname.Length > MaxNickLength)
                {
                    ret = false;
                }
            }
            return ret;
        }
    }

    public event Action<object, bool> CanBeModified;
    public event Action<object, Editor.ViewModels.Navigates.PersonalActions> ModifyStart;
    public event Action<object, Editor.ViewModels.Navigates.PersonalActions> ModifyEnd;
    public event Action<object, ErrorCode> ModifyError;
    public event EventHandler ModifySuccess;

    /// <summary>
    /// Publishes CanModify both as a property change and through CanBeModified; listener exceptions
    /// are logged.
    /// </summary>
    private void NotifyCanModifyProperty()
    {
        base.OnPropertyChanged("CanModify");
        try
        {
            if (CanBeModified != null)
            {
                CanBeModified.Invoke(this, CanModify);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    public void StartNicknameEdit()
    {
        // Logged-out users get no request and no events.
        if (!User.IsLogined)
        {
            return;
        }

        var apiAsyncInvoker = new ApiAsyncInvoker<Response>(() =>
        {
            // Set inside the request body, so ModifyStart fires when the invoker runs it.
            IsModifying = true;
            return UserApi.UpdateUserNickName(ActualNickname);
        }, 30000);
        apiAsyncInvoker.ActionTimeOut += (s, e) =>
        {
            try
            {
                if (ModifyError != null)
                {
                    ModifyError(this, ErrorCode.HttpTimeOut);
                }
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
        };
        apiAsyncInvoker.ActionCompleted += (s, resp) =>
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
                        ModifyError(this, (Norlenex.WebApi.Model.ErrorCode)resp.Code);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

            // Reset in its own try so it runs even if a success or error listener threw.
            try
            {
                IsModifying = false;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        };
        apiAsyncInvoker.Start();
    }
}
