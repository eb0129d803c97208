/*
 * Defines a tool bar tray whose contents come from its paired XAML markup, loaded on construction.
 */
using Norlenex.Document.Views.Controls;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using ToolBarControls.Avalonia;

namespace norlenex.Editor.Menus;

/// <summary>
/// 编辑菜单栏
/// </summary>
public partial class HorizontalToolBarView: ToolBarTray
{
    public HorizontalToolBarView()
    {
        // Loads the paired markup into this tray.
        InitializeComponent();
    }
}
