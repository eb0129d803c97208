/*
 * Lists the four LoginThirdActionType kinds: Login, Bind, ChangeBind and Unbind.
 */
namespace norlenex.Editor.ViewModels.Users
{
    public enum LoginThirdActionType
    {
        Login,
        Bind,
        ChangeBind,
        Unbind
    }
}
