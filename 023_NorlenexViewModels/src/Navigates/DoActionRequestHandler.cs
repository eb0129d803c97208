/*
 * Handler type for requesting an action; the arguments are optional and default to null.
 */
namespace norlenex.Editor.ViewModels.Navigates
{
    public delegate void DoActionRequestHandler(object sender, Actions action, object args = null);
}
