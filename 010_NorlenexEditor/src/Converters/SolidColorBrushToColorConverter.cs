namespace norlenex.Editor.Converters
{
    /// <summary>The editor views' name for 011's brush-to-colour converter.</summary>
    public class SolidColorBrushToColorConverter : Norlenex.Document.Views.Converters.SolidColorBrushToColorConverter
    {
    }
}
