/*
 * Declares callback signatures for finished actions, receiving a Response or any typed result.
 */
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    public delegate void ActionCompletedEventHandler(object sender, Response response);
    public delegate void ActionCompletedEventHandler<T>(object sender, T response);
}
