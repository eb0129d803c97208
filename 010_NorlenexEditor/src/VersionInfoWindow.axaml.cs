/*
 * Window code-behind that loads its markup layout, then binds it to the application-wide view
 * model instance.
 */
namespace norlenex.Editor;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;


public partial class VersionInfoWindow : SimpleWindow
{
    public VersionInfoWindow()
    {
        InitializeComponent();

        DataContext = AppViewModel.Instance;
    }
}
