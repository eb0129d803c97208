/*
 * Handler type for login failure notices that carry an ErrorCode.
 */
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels.Users
{
    public delegate void LoginFailedEventHandler(object sender, ErrorCode errorCode);
}
