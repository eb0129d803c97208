/*
 * Code-behind for a user control whose content comes from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor.Views.Options;

public partial class RecentFilesView : UserControl
{
    #region AvaloniaInitialize
    private void AvaloniaInitialize()
    {
        // Loads the markup matching this class into this instance.
        AvaloniaXamlLoader.Load(this);
    }
    #endregion
}
