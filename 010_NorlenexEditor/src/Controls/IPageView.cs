namespace norlenex.Editor.Controls
{
    /// <summary>
    /// A page shown in LoginWindow, which takes the page's title as its own.
    /// </summary>
    public interface IPageView
    {
        string GetTitle();
    }
}
