/*
 * Drives the change-mobile-phone form: Account is sent as the new number, with Region.Code, to
 * UserApi.SendVerifyCode, and then to UserApi.MobileNew together with VerifyCode. GetVerifyCode
 * starts a 60-second cooldown in GetVerifyCodeTimeSpan that blocks further requests, and the
 * countdown runs only after a successful send. StartMobilePhoneChange toggles IsModifying around
 * the request, which raises ModifyStart and ModifyEnd. On success it logs the user out and clears
 * their data before raising ModifySuccess. Each input change recomputes CanModify and pushes it
 * both as a property change and through CanBeModified.
 */
using System.Windows.Input;
using norlenex.Editor.ViewModels.Regions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using norlenex.Util;
using System;
using System.Linq;
using System.Threading;

namespace norlenex.Editor.ViewModels.Users;

public class MobilePhoneChangeViewModel : ObservableObject, IPersonalModify
{
    public MobilePhoneChangeViewModel()
    {
        // Defaults to the first region, or null when none exist; GetVerifyCode then refuses to
        // send.
        Region = RegionsViewModel.Instance.FirstOrDefault();
    }

    /// <summary>
    /// Seconds of cooldown after a verification code request.
    /// </summary>
    private const int MaxGetVerifyCodeTimeSpan = 60;

    public UserViewModel User => AppViewModel.Instance.User;

    /// <summary>
    /// Length caps exposed for the view; validation enforces only the minimums, 3 for Account and 4
    /// for VerifyCode.
    /// </summary>
    public int MaxAccountLength => 20;
    public int MaxVerifyCodeLength => 6;

    private string _account;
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
                base.OnPropertyChanged("Account");
                // Account feeds both CanGetVerifyCode and CanModify, so both are announced again.
                base.OnPropertyChanged("CanGetVerifyCode");
                NotifyCanModifyProperty();
            }
        }
    }

    private string _verifyCode;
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
                base.OnPropertyChanged("VerifyCode");
                NotifyCanModifyProperty();
            }
        }
    }

    /// <summary>
    /// Remaining cooldown in seconds; any nonzero value blocks GetVerifyCode, and it is already
    /// nonzero while the send request is pending.
    /// </summary>
    private int _getVerifyCodeTimeSpan;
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
                base.OnPropertyChanged("GetVerifyCodeTimeSpan");
                base.OnPropertyChanged("CanGetVerifyCode");
            }
        }
    }

    /// <summary>
    /// True only when the cooldown is at 0 and Account is valid; Region is not checked here, but
    /// GetVerifyCode checks it separately.
    /// </summary>
    public bool CanGetVerifyCode
    {
        get
        {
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

    private RegionViewModel _region;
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
                base.OnPropertyChanged("Region");
            }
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
            // No equality check: every assignment fires ModifyStart or ModifyEnd and re-evaluates
            // CanModify, even when the value is unchanged.
            _isModifying = value;
            base.OnPropertyChanged(("IsModifying"));

            try
            {
                if (_isModifying)
                {
                    if (ModifyStart != null)
                    {
                        ModifyStart.Invoke(this, Editor.ViewModels.Navigates.PersonalActions.MobilePhoneChange);
                    }
                }
                else
                {
                    if (ModifyEnd != null)
                    {
                        ModifyEnd.Invoke(this, Editor.ViewModels.Navigates.PersonalActions.MobilePhoneChange);
                    }
                }
            }
            catch (Exception ex)
            {
                // Listener exceptions are logged so the CanModify refresh below still happens.
                Log.Error($"Error:{ex}");
            }

            NotifyCanModifyProperty();
        }
    }

    /// <summary>
    /// For example, Account "138" with VerifyCode "1234" passes; VerifyCode "123" fails, and so
    /// does any input while IsModifying is true.
    /// </summary>
    public bool CanModify
    {
        get
        {
            if (IsModifying)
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

    public event Action<object, bool> CanBeModified;
    public event Action<object, ErrorCode> ModifyError;
    public event EventHandler ModifySuccess;
    public event Action<object, Editor.ViewModels.Navigates.PersonalActions> ModifyStart;
    public event Action<object, Editor.ViewModels.Navigates.PersonalActions> ModifyEnd;

    /// <summary>
    /// Called by every setter that affects CanModify; listener exceptions are logged instead of
    /// reaching the setter.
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

    /// <summary>
    /// Accepts any non-blank Account of at least 3 characters; its content and format are not
    /// checked.
    /// </summary>
    private bool IsValidAccount()
    {
        if (string.IsNullOrWhiteSpace(Account))
        {
            return false;
        }
        if (Account.Length < 3)
        {
            return false;
        }
        return true;
    }

    private bool IsValidVerifyCode()
    {
        if (string.IsNullOrWhiteSpace(VerifyCode) || VerifyCode.Length < 4)
        {
            return false;
        }

        return true;
    }

    public ICommand GetVerifyCodeCommand => new RelayCommand(GetVerifyCode);

    /// <summary>
    /// Repeats the CanGetVerifyCode checks plus a Region null check, so a direct call with invalid
    /// input does nothing.
    /// </summary>
    public void GetVerifyCode()
    {
        if (GetVerifyCodeTimeSpan != 0)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(Account) || Account.Length < 3)
        {
            return;
        }
        if (Region == null)
        {
            return;
        }

        // Set before the request starts, so repeated clicks while it is pending are refused.
        GetVerifyCodeTimeSpan = MaxGetVerifyCodeTimeSpan;

        // A background thread hosts the request so the one-second sleeps of the countdown do not
        // block the caller; as a background thread it does not keep the process alive.
        var thread = new Thread(() =>
        {
            var apiAsyncInvoker = new ApiAsyncInvoker<Response>(() =>
            {
                var resp = UserApi.SendVerifyCode(Account, Norlenex.WebApi.Model.VerifyCodeType.MobilePhone2New, Region.Code);
                return resp;
            }, 30000);
            apiAsyncInvoker.ActionTimeOut += (s, e) =>
            {
                GetVerifyCodeTimeSpan = 0;
                OnError(ErrorCode.HttpTimeOut);
            };
            apiAsyncInvoker.ActionCompleted += (s, resp) =>
            {
                if (resp.IsSuccess)
                {
                    // After a successful send the countdown runs inside this handler: 60 reaches 0
                    // after about 60 one-second steps, and each step raises property changes.
                    while (GetVerifyCodeTimeSpan > 0)
                    {
                        Thread.Sleep(1000);
                        GetVerifyCodeTimeSpan--;
                    }
                    GetVerifyCodeTimeSpan = 0;
                }
                else
                {
                    // Failures and timeouts reset the cooldown at once, so the user can request a
                    // code again immediately.
                    GetVerifyCodeTimeSpan = 0;
                    OnError((Norlenex.WebApi.Model.ErrorCode)resp.Code);
                }
            };
            apiAsyncInvoker.Start();
        })
        { IsBackground = true };
        thread.Start();
    }

    public void StartMobilePhoneChange()
    {
        // IsModifying is set inside the request body, so ModifyStart fires when the invoker runs
        // it; both handlers end by resetting IsModifying in its own try, so the reset happens even
        // if an error listener throws.
        var apiAsyncInvoker = new ApiAsyncInvoker<Response>(() =>
        {
            IsModifying = true;
            return UserApi.MobileNew(Account, Region.Code, VerifyCode);
        }, 30000);
        apiAsyncInvoker.ActionTimeOut += (s, e) =>
        {
            try
            {
                OnError(ErrorCode.HttpTimeOut);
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
        apiAsyncInvoker.ActionCompleted += (e, resp) =>
        {
            try
            {
                if (resp.IsSuccess)
                {
                    try
                    {
                        // The phone change ends the session: the server logout is attempted first,
                        // and local user state is cleared below even if it throws.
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
                        // DataEventArgs<string> passes the submitted Account to ModifySuccess
                        // listeners.
                        ModifySuccess.Invoke(this, new DataEventArgs<string>(Account));
                    }
                }
                else
                {
                    OnError((ErrorCode)resp.Code);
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
        apiAsyncInvoker.Start();
    }

    /// <summary>
    /// Shared by the send and change paths; it raises ModifyError only when there is a subscriber.
    /// </summary>
    private void OnError(ErrorCode errorCode)
    {
        if (ModifyError != null)
        {
            ModifyError.Invoke(this, errorCode);
        }
    }
}
