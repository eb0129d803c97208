using Norlenex.WebApi.Model;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Norlenex.ViewModels.Users
{
    /// <summary>
    /// Raised with the server ErrorCode when a third-party login fails.
    /// </summary>
    public delegate void LoginFailedEventHandler(object sender, ErrorCode errorCode);
}
