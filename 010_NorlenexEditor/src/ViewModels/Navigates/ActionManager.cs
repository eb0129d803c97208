/*
 * One static instance, created by the static constructor, relays action requests. Do raises
 * DoActionRequest with the sender, the action and its args, and does nothing when no handler is
 * subscribed.
 */
namespace norlenex.Editor.ViewModels.Navigates;

public class ActionManager
{
    public static ActionManager? Instance { get; private set; }

    static ActionManager()
    {
        Instance = new ActionManager();
    }

    private ActionManager()
    {
    }

    public event DoActionRequestHandler? DoActionRequest;

    public static void Do(object? sender, Actions action, object? args = null)
    {
        if (Instance!.DoActionRequest is not null)
        {
            Instance.DoActionRequest(sender, action, args);
        }
    }
}
