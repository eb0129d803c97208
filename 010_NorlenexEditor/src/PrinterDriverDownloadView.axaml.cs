/*
 * An Avalonia user control whose layout comes from its paired XAML markup file.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor;

public partial class PrinterDriverDownloadView : UserControl
{
    public PrinterDriverDownloadView()
    {
        // Loads that markup, so the named controls exist only after this call returns.
        InitializeComponent();
    }

    private void DriverDownloadButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
    }
    public void ShowDialog(string? caption = null, Window? owner = null)
    {
    }
}
