/*
 * Kinds of personal and company profile edits, passed with the ModifyStart and ModifyEnd events of
 * IPersonalModify.
 */
namespace norlenex.Editor.ViewModels.Navigates
{
    public enum PersonalActions
    {
        ProfilePictureUpload,
        UsernameEdit,
        NicknameEdit,
        PasswordUpdate,
        MobilePhoneChange,
        WeChatBind,
        CompanyNameEdit,
        IndustryChange,
        CompanyAddressEdit
    }
}
