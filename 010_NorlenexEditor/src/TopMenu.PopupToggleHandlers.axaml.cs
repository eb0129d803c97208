/*
 * Click handlers for two toolbar drop-down panels: each main button flips its panel's open state,
 * and each item button inside a panel closes that panel after a choice is made.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using norlenex.Editor.ViewModels.Navigates;
using ToolBarControls.Avalonia;

namespace norlenex.Editor;

public partial class TopMenu : ToolBarTray
{
    public TopMenu()
    {
        // Builds the controls declared in the paired markup, which is how the named panels used by
        // the handlers below get assigned.
        InitializeComponent();
    }

    public void TemplateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (TemplatePanel != null)
        {
            // Flipping rather than setting lets the same button both open and close the panel.
            TemplatePanel.IsOpen = !TemplatePanel.IsOpen;
        }
    }

    public void TemplateItemButton_Click(object? sender, RoutedEventArgs e)
    {
        // Sets closed instead of toggling, so an item click can never reopen an already closed
        // panel.
        if (TemplatePanel != null)
            TemplatePanel.IsOpen = false;
    }

    public void saveAsButton_Click(object? sender, RoutedEventArgs e)
    {
        if (saveAsPanel != null)
        {
            // Same toggle as the template button, applied to the save-as panel.
            saveAsPanel.IsOpen = !saveAsPanel.IsOpen;
        }
    }

    public void SaveAsItemButton_Click(object? sender, RoutedEventArgs e)
    {
        if (saveAsPanel != null)
            saveAsPanel.IsOpen = false;
    }
}
