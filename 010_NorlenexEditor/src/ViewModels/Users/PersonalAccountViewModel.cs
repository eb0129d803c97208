/*
 * Backs a personal account page where nine Can* flags each gate one command, and every command
 * only raises CommandRequest with its PersonalActions value, leaving the actual work to whoever
 * handles that event. The OnModify* methods close the loop. OnModifyStart clears the flag for an
 * action and OnModifyEnd sets it again, so that command stays disabled while its edit runs. Their
 * signatures match the ModifyStart and ModifyEnd events of UpdatePasswordViewModel. OnModifyError
 * turns an ErrorCode into a message box, and OnModifySuccess asks the shared user object to
 * refresh its additional info and storage data. That user object is read from
 * AppViewModel.Instance and is shared with the other view models.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using norlenex.Editor.ViewModels.Navigates;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels.Users
{
    public class PersonalAccountViewModel : ObservableObject
    {
        /// <summary>
        /// Subscribes to property changes of the shared user object. Removing the handler before
        /// adding it keeps this instance from being subscribed twice. Because the shared user holds
        /// the delegate, this view model stays reachable for as long as that user object does.
        /// </summary>
        public PersonalAccountViewModel()
        {
            User.PropertyChanged -= User_PropertyChanged;
            User.PropertyChanged += User_PropertyChanged;
        }

        /// <summary>
        /// Not cached: each read goes back to AppViewModel.Instance.User, so the constructor
        /// subscribes to whichever object is current at that moment.
        /// </summary>
        public UserViewModel User
        {
            get
            {
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// All nine Can* flags start true and follow the same pattern. The setter has no equality
        /// check, so every assignment notifies, even when the value is unchanged.
        /// </summary>
        private bool _canProfilePictureUpload = true;
        public bool CanProfilePictureUpload
        {
            get { return _canProfilePictureUpload; }
            set
            {
                _canProfilePictureUpload = value;
                OnPropertyChanged(nameof(CanProfilePictureUpload));
                // This second notification is what refreshes the button. The command getter builds
                // a new RelayCommand on each read and no CanExecuteChanged is raised on the old
                // one, so a bound control only sees the new flag by re-reading the command
                // property.
                OnPropertyChanged(nameof(ProfilePictureUploadCommand));
            }
        }

        private bool _canUsernameEdit = true;
        public bool CanUsernameEdit
        {
            get { return _canUsernameEdit; }
            set
            {
                _canUsernameEdit = value;
                OnPropertyChanged(nameof(CanUsernameEdit));
                OnPropertyChanged(nameof(UsernameEditCommand));
            }
        }

        private bool _canNicknameEdit = true;
        public bool CanNicknameEdit
        {
            get { return _canNicknameEdit; }
            set
            {
                _canNicknameEdit = value;
                OnPropertyChanged(nameof(CanNicknameEdit));
                OnPropertyChanged(nameof(NicknameEditCommand));
            }
        }

        private bool _canPasswordUpdate = true;
        public bool CanPasswordUpdate
        {
            get { return _canPasswordUpdate; }
            set
            {
                _canPasswordUpdate = value;
                OnPropertyChanged(nameof(CanPasswordUpdate));
                OnPropertyChanged(nameof(PasswordUpdateCommand));
            }
        }

        private bool _canMobilePhoneChange = true;
        public bool CanMobilePhoneChange
        {
            get { return _canMobilePhoneChange; }
            set
            {
                _canMobilePhoneChange = value;
                OnPropertyChanged(nameof(CanMobilePhoneChange));
                OnPropertyChanged(nameof(MobilePhoneChangeCommand));
            }
        }

        private bool _canWeChatBind = true;
        public bool CanWeChatBind
        {
            get { return _canWeChatBind; }
            set
            {
                _canWeChatBind = value;
                OnPropertyChanged(nameof(CanWeChatBind));
                OnPropertyChanged(nameof(WeChatBindCommand));
            }
        }

        private bool _canCompanyNameEdit = true;
        public bool CanCompanyNameEdit
        {
            get { return _canCompanyNameEdit; }
            set
            {
                _canCompanyNameEdit = value;
                OnPropertyChanged(nameof(CanCompanyNameEdit));
                OnPropertyChanged(nameof(CompanyNameEditCommand));
            }
        }

        private bool _canIndustryChange = true;
        public bool CanIndustryChange
        {
            get { return _canIndustryChange; }
            set
            {
                _canIndustryChange = value;
                OnPropertyChanged(nameof(CanIndustryChange));
                OnPropertyChanged(nameof(IndustryChangeCommand));
            }
        }

        private bool _canCompanyAddressEdit = true;
        public bool CanCompanyAddressEdit
        {
            get { return _canCompanyAddressEdit; }
            set
            {
                _canCompanyAddressEdit = value;
                OnPropertyChanged(nameof(CanCompanyAddressEdit));
                OnPropertyChanged(nameof(CompanyAddressEditCommand));
            }
        }

        private void User_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Raised by every command with this view model as sender, the chosen action, and an
        /// optional argument. The commands in this class never pass an argument, so the third value
        /// is always null here.
        /// </summary>
        public event Action<object, PersonalActions, object> CommandRequest;
        /// <summary>
        /// When nothing is subscribed the request is silently dropped, so the commands do nothing
        /// until a handler is attached.
        /// </summary>
        void CommandDo(PersonalActions action, object agrs = null)
        {
            if (CommandRequest != null)
            {
                CommandRequest(this, action, agrs);
            }
        }

        /// <summary>
        /// Each read returns a fresh RelayCommand. Its execute raises CommandRequest with
        /// ProfilePictureUpload, and its canExecute reads the flag live each time it is queried.
        /// The other eight command properties repeat this shape with their own action and flag.
        /// </summary>
        public System.Windows.Input.ICommand ProfilePictureUploadCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.ProfilePictureUpload);
                    },
                    canExecute: () =>
                    {
                        return CanProfilePictureUpload;
                    });
            }
        }

        public System.Windows.Input.ICommand UsernameEditCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.UsernameEdit);
                    },
                    canExecute: () =>
                    {
                        return CanUsernameEdit;
                    });
            }
        }

        public System.Windows.Input.ICommand NicknameEditCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.NicknameEdit);
                    },
                    canExecute: () =>
                    {
                        return CanNicknameEdit;
                    });
            }
        }

        public System.Windows.Input.ICommand PasswordUpdateCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.PasswordUpdate);
                    },
                    canExecute: () =>
                    {
                        return CanPasswordUpdate;
                    });
            }
        }

        public System.Windows.Input.ICommand MobilePhoneChangeCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.MobilePhoneChange);
                    },
                    canExecute: () =>
                    {
                        return CanMobilePhoneChange;
                    });
            }
        }

        public System.Windows.Input.ICommand WeChatBindCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.WeChatBind);
                    },
                    canExecute: () =>
                    {
                        return CanWeChatBind;
                    });
            }
        }

        public System.Windows.Input.ICommand CompanyNameEditCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.CompanyNameEdit);
                    },
                    canExecute: () =>
                    {
                        return CanCompanyNameEdit;
                    });
            }
        }

        public System.Windows.Input.ICommand IndustryChangeCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.IndustryChange);
                    },
                    canExecute: () =>
                    {
                        return CanIndustryChange;
                    });
            }
        }

        public System.Windows.Input.ICommand CompanyAddressEditCommand
        {
            get
            {
                return new RelayCommand(
                    execute: () =>
                    {
                        CommandDo(PersonalActions.CompanyAddressEdit);
                    },
                    canExecute: () =>
                    {
                        return CanCompanyAddressEdit;
                    });
            }
        }

        /// <summary>
        /// Disables the command for the given action. For example, PasswordUpdate sets
        /// CanPasswordUpdate to false, which notifies both CanPasswordUpdate and
        /// PasswordUpdateCommand. Actions outside the nine cases fall to the default and are
        /// ignored. Exceptions thrown by property-change handlers are logged, not rethrown.
        /// </summary>
        public void OnModifyStart(object sender, PersonalActions action)
        {
            try
            {
                switch (action)
                {
                    case PersonalActions.ProfilePictureUpload:
                        CanProfilePictureUpload = false;
                        break;
                    case PersonalActions.UsernameEdit:
                        CanUsernameEdit = false;
                        break;
                    case PersonalActions.NicknameEdit:
                        CanNicknameEdit = false;
                        break;
                    case PersonalActions.PasswordUpdate:
                        CanPasswordUpdate = false;
                        break;
                    case PersonalActions.MobilePhoneChange:
                        CanMobilePhoneChange = false;
                        break;
                    case PersonalActions.WeChatBind:
                        CanWeChatBind = false;
                        break;
                    case PersonalActions.CompanyNameEdit:
                        CanCompanyNameEdit = false;
                        break;
                    case PersonalActions.IndustryChange:
                        CanIndustryChange = false;
                        break;
                    case PersonalActions.CompanyAddressEdit:
                        CanCompanyAddressEdit = false;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Mirror of OnModifyStart that re-enables the flag for the action. Each start must be
        /// followed by an end for the same action, or the command stays disabled, because nothing
        /// else in this class sets the flags back to true.
        /// </summary>
        public void OnModifyEnd(object sender, PersonalActions action)
        {
            try
            {
                switch (action)
                {
                    case PersonalActions.ProfilePictureUpload:
                        CanProfilePictureUpload = true;
                        break;
                    case PersonalActions.UsernameEdit:
                        CanUsernameEdit = true;
                        break;
                    case PersonalActions.NicknameEdit:
                        CanNicknameEdit = true;
                        break;
                    case PersonalActions.PasswordUpdate:
                        CanPasswordUpdate = true;
                        break;
                    case PersonalActions.MobilePhoneChange:
                        CanMobilePhoneChange = true;
                        break;
                    case PersonalActions.WeChatBind:
                        CanWeChatBind = true;
                        break;
                    case PersonalActions.CompanyNameEdit:
                        CanCompanyNameEdit = true;
                        break;
                    case PersonalActions.IndustryChange:
                        CanIndustryChange = true;
                        break;
                    case PersonalActions.CompanyAddressEdit:
                        CanCompanyAddressEdit = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Shows a message for an error code. The resource key is built from the enum name, so
        /// ErrorCode.ConnectFailed looks up "ErrorCode.ConnectFailed". A null or blank result falls
        /// back to the bare name "ConnectFailed". The box has an empty title.
        /// </summary>
        public void OnModifyError(object sender, ErrorCode agrs)
        {
            try
            {
                // The lookup and the box are wrapped in UIAction.Run. The catch below only sees
                // exceptions thrown while calling Run or synchronously from inside it.
                UIAction.Run(() =>
                {
                    string msg = ResourceUtil.GetString($"ErrorCode.{agrs}");
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = agrs.ToString();
                    }
                    // The task returned by ShowAsync is not awaited, so the lambda returns without
                    // waiting for the box to close.
                    MessageBoxManager.GetMessageBoxStandard(string.Empty, msg).ShowAsync();
                });
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Ignores both arguments and asks the shared user to refresh two sets of data. Neither
        /// call is awaited, so both are started back to back, and the catch only sees exceptions
        /// thrown before each call returns.
        /// </summary>
        public void OnModifySuccess(object sender, object agrs)
        {
            try
            {
                User.RefreshUserAdditionInfoAsync();
                User.RefreshUserCloudStorageAsync();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
