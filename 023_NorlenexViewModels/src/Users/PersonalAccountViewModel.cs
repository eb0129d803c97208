/*
 * Backs the personal account page with one enabled flag and one command for each PersonalActions
 * value. Each command raises CommandRequest with its action for a listener to act on.
 * OnModifyStart, OnModifyEnd, OnModifyError and OnModifySuccess match the shapes of an editor's
 * ModifyStart, ModifyEnd, ModifyError and ModifySuccess events, so an editor such as
 * NicknameEditViewModel can be wired to them. A start clears the flag for that action and an end
 * sets it again. Each flag setter also announces its command property, and every command getter
 * builds a new RelayCommand whose can-execute reads the flag. Errors appear as a localized message
 * box, and success asks the shared user to refresh its extra info and cloud storage.
 */
using System;
using System.Text;
using Utils.MVVM;
using System.Windows.Input;
using Norlenex.ViewModels.Navigates;
using Norlenex.WebApi.Model;
using WPF.Windows;
using Utils;
using System.Windows;
using Norlenex.WebApi;



namespace Norlenex.ViewModels.Users
{
    public class PersonalAccountViewModel : ObservableObject
    {
        public PersonalAccountViewModel()
        {
            // Removing before adding keeps at most one subscription of this instance's handler on
            // the shared user.
            User.PropertyChanged -= User_PropertyChanged;
            User.PropertyChanged += User_PropertyChanged;

        }

        /// <summary>
        /// Always the app-wide user from AppViewModel.Instance. Nothing is cached here, so each
        /// read returns whatever instance the app currently holds.
        /// </summary>
        public UserViewModel User 
        {
            get
            {
                return AppViewModel.Instance.User;
            }
        }

        /// <summary>
        /// Every flag starts true, so each action is available until an OnModifyStart for it
        /// arrives.
        /// </summary>
        bool _canProfilePictureUpload = true;
        public bool CanProfilePictureUpload
        {
            get
            {
                return _canProfilePictureUpload;
            }
            set
            {
                if (_canProfilePictureUpload == value)
                {
                    return;
                }

                _canProfilePictureUpload = value;
                // Announcing the command property makes bindings read the getter again, which
                // returns a new RelayCommand whose can-execute sees the updated flag.
                OnPropertyChanged("ProfilePictureUploadCommand");
                OnPropertyChanged("CanProfilePictureUpload");
                this.OnPropertyChanged(() => CanProfilePictureUpload);
            }
        }

        bool _canUsernameEdit = true;
        /// <summary>
        /// Cleared by OnModifyStart and restored by OnModifyEnd for PersonalActions.UsernameEdit.
        /// It is the can-execute of UsernameEditCommand.
        /// </summary>
        public bool CanUsernameEdit
        {
            get
            {
                return _canUsernameEdit;
            }
            set
            {
                if (_canUsernameEdit == value)
                {
                    return;
                }
                _canUsernameEdit = value;
                OnPropertyChanged("UsernameEditCommand");
                OnPropertyChanged("CanUsernameEdit");
                this.OnPropertyChanged(() => CanUsernameEdit);
            }
        }

        bool _canNicknameEdit = true;
        /// <summary>
        /// Toggled for PersonalActions.NicknameEdit, which is the action NicknameEditViewModel
        /// reports, and gates NicknameEditCommand.
        /// </summary>
        public bool CanNicknameEdit
        {
            get
            {
                return _canNicknameEdit;
            }
            set
            {
                if (_canNicknameEdit == value)
                {
                    return;
                }

                _canNicknameEdit = value;
                OnPropertyChanged("NicknameEditCommand");
                OnPropertyChanged("CanNicknameEdit");
                this.OnPropertyChanged(() => CanNicknameEdit);
            }
        }

        bool _canPasswordUpdate = true;
        /// <summary>
        /// Toggled for PersonalActions.PasswordUpdate and gates PasswordUpdateCommand.
        /// </summary>
        public bool CanPasswordUpdate
        {
            get
            {
                return _canPasswordUpdate;
            }
            set
            {
                if (_canPasswordUpdate == value)
                {
                    return;
                }

                _canPasswordUpdate = value;
                OnPropertyChanged("PasswordUpdateCommand");
                OnPropertyChanged("CanPasswordUpdate");
                this.OnPropertyChanged(() => CanPasswordUpdate);
            }
        }

        bool _canMobilePhoneChange = true;
        /// <summary>
        /// Toggled for PersonalActions.MobilePhoneChange and gates MobilePhoneChangeCommand.
        /// </summary>
        public bool CanMobilePhoneChange
        {
            get
            {
                return _canMobilePhoneChange;
            }
            set
            {
                if (_canMobilePhoneChange == value)
                {
                    return;
                }

                _canMobilePhoneChange = value;
                OnPropertyChanged("MobilePhoneChangeCommand");
                OnPropertyChanged("CanMobilePhoneChange");
                this.OnPropertyChanged(() => CanMobilePhoneChange);
            }
        }

        bool _canWeChatBind = true;
        /// <summary>
        /// Toggled for PersonalActions.WeChatBind and gates WeChatBindCommand.
        /// </summary>
        public bool CanWeChatBind
        {
            get
            {
                return _canWeChatBind;
            }
            set
            {
                if (_canWeChatBind == value)
                {
                    return;
                }
                _canWeChatBind = value;
                OnPropertyChanged("WeChatBindCommand");
                OnPropertyChanged("CanWeChatBind");
                this.OnPropertyChanged(() => CanWeChatBind);
            }
        }

        bool _canCompanyNameEdit = true;
        /// <summary>
        /// Toggled for PersonalActions.CompanyNameEdit and gates CompanyNameEditCommand.
        /// </summary>
        public bool CanCompanyNameEdit
        {
            get
            {
                return _canCompanyNameEdit;
            }
            set
            {
                if (_canCompanyNameEdit == value)
                {
                    return;
                }

                _canCompanyNameEdit = value;
                OnPropertyChanged("CompanyNameEditCommand");
                OnPropertyChanged("CanCompanyNameEdit");
                this.OnPropertyChanged(() => CanCompanyNameEdit);
            }
        }

        bool _canIndustryChange = true;
        /// <summary>
        /// Toggled for PersonalActions.IndustryChange and gates IndustryChangeCommand.
        /// </summary>
        public bool CanIndustryChange
        {
            get
            {
                return _canIndustryChange;
            }
            set
            {
                if (_canIndustryChange == value)
                {
                    return;
                }
                _canIndustryChange = value;
                OnPropertyChanged("IndustryChangeCommand");
                OnPropertyChanged("CanIndustryChange");
                this.OnPropertyChanged(() => CanIndustryChange);
            }
        }

        bool _canCompanyAddressEdit = true;
        /// <summary>
        /// Toggled for PersonalActions.CompanyAddressEdit and gates CompanyAddressEditCommand.
        /// </summary>
        public bool CanCompanyAddressEdit
        {
            get
            {
                return _canCompanyAddressEdit;
            }
            set
            {
                if (_canCompanyAddressEdit == value)
                {
                    return;
                }

                _canCompanyAddressEdit = value;
                OnPropertyChanged("CompanyAddressEditCommand");
                OnPropertyChanged("CanCompanyAddressEdit");
                this.OnPropertyChanged(() => CanCompanyAddressEdit);
            }
        }

        /// <summary>
        /// Carries the sender, the requested action and an optional argument. Every command in this
        /// class calls CommandDo with the action only, so the third value is always null.
        /// </summary>
        public event Action<object, PersonalActions, object> CommandRequest;

        void User_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// With no subscriber this does nothing, so executing a command with no listener is silent.
        /// </summary>
        void CommandDo(PersonalActions action, object agrs = null)
        {
            if (CommandRequest != null)
            {
                CommandRequest(this, action, agrs);
            }
        }

        /// <summary>
        /// Locks the control for the reported action by clearing its flag. The setter raises
        /// PropertyChanged for the flag and its command, and any exception from that chain is
        /// logged, not rethrown. An action with no case here leaves every flag unchanged.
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
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex,"");
            }
        }

        /// <summary>
        /// Mirror of OnModifyStart. It sets the action's flag back to true, which announces the
        /// command again so it becomes executable. Because the setters ignore equal values, an end
        /// without a matching start raises nothing.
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
                        CanMobilePhoneChange = true; ;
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
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex,"");
            }
        }

        /// <summary>
        /// Builds the resource key by prefixing the enum name. For example, Internet_Action_Timeout
        /// gives "ErrorCode.Internet_Action_Timeout". A code cast from a server number with no
        /// named member formats as that number, so the key becomes "ErrorCode.1234" for code 1234.
        /// </summary>
        public void OnModifyError(object sender, ErrorCode agrs)
        {
            try
            {
                // The message box call is handed to UIAction.Run rather than shown directly. An
                // exception raised while passing it on is logged.
                UIAction.Run(() =>
                    {
                        CustomMessageBox.Show(ResourceUtil.GetString("ErrorCode." + agrs.ToString()));
                    });
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex,"");
            }

        }

        /// <summary>
        /// Takes object as its second parameter, so it can be bound to an EventHandler-shaped
        /// success event through delegate parameter variance. The argument is not used.
        /// </summary>
        public void OnModifySuccess(object sender, object agrs)
        {
            try
            {
                // Both refresh calls are made in order and their results are not awaited here.
                // Only exceptions they throw during the call itself reach the catch.
                User.RefreshUserAdditionInfoAsync();
                User.RefreshUserCloudStorageAsync();
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex,"");
            }
        }

        /// <summary>
        /// Each read creates a new RelayCommand. Its execute raises CommandRequest with
        /// ProfilePictureUpload, and its can-execute reads CanProfilePictureUpload at the moment it
        /// is queried.
        /// </summary>
        public ICommand ProfilePictureUploadCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.ProfilePictureUpload);
                },
                () =>
                {
                    return CanProfilePictureUpload;
                });
            }
        }

        /// <summary>
        /// Same construction as ProfilePictureUploadCommand, for UsernameEdit and CanUsernameEdit.
        /// </summary>
        public ICommand UsernameEditCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.UsernameEdit);
                },
                () =>
                {
                    return CanUsernameEdit;
                });
            }
        }

        /// <summary>
        /// Same construction, for NicknameEdit. While a nickname request is running, OnModifyStart
        /// has set CanNicknameEdit to false, so this command reports it cannot execute.
        /// </summary>
        public ICommand NicknameEditCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.NicknameEdit);
                },
                () =>
                {
                    return CanNicknameEdit;
                });
            }
        }

        /// <summary>
        /// Same construction, for PasswordUpdate and CanPasswordUpdate.
        /// </summary>
        public ICommand PasswordUpdateCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.PasswordUpdate);
                },
                () =>
                {
                    return CanPasswordUpdate;
                });
            }
        }

        /// <summary>
        /// Same construction, for MobilePhoneChange and CanMobilePhoneChange.
        /// </summary>
        public ICommand MobilePhoneChangeCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.MobilePhoneChange);
                },
                () =>
                {
                    return CanMobilePhoneChange;
                });
            }
        }

        /// <summary>
        /// Same construction, for WeChatBind and CanWeChatBind.
        /// </summary>
        public ICommand WeChatBindCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.WeChatBind);
                },
                () =>
                {
                    return CanWeChatBind;
                });
            }
        }

        /// <summary>
        /// Same construction, for CompanyNameEdit and CanCompanyNameEdit.
        /// </summary>
        public ICommand CompanyNameEditCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.CompanyNameEdit);
                },
                () =>
                {
                    return CanCompanyNameEdit;
                });
            }
        }

        /// <summary>
        /// Same construction, for IndustryChange and CanIndustryChange.
        /// </summary>
        public ICommand IndustryChangeCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.IndustryChange);
                },
                () =>
                {
                    return CanIndustryChange;
                });
            }
        }

        /// <summary>
        /// Same construction, for CompanyAddressEdit and CanCompanyAddressEdit.
        /// </summary>
        public ICommand CompanyAddressEditCommand
        {
            get
            {
                return new RelayCommand(
                () =>
                {
                    CommandDo(PersonalActions.CompanyAddressEdit);
                },
                () =>
                {
                    return CanCompanyAddressEdit;
                });
            }
        }

    }
}
