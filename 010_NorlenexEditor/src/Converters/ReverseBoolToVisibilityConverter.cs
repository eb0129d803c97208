namespace norlenex.Editor.Converters
{
    /// <summary>The editor views' name for 011's reversing converter (visible when false).</summary>
    public class ReverseBoolToVisibilityConverter : Norlenex.Document.Views.Converters.ReverseBoolConverter
    {
    }
}
