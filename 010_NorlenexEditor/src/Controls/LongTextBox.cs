/*
 * A text box that scrolls its template's scroll viewer fully to the right whenever the text
 * changes, so the end of a long single line stays visible. It also exposes a CornerRadius styled
 * property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using Avalonia.Input;
using Avalonia.Collections;
using norlenex.Util;

namespace norlenex.Editor.Controls;

public class LongTextBox : TextBox
{
    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
        AvaloniaProperty.Register<LongTextBox, CornerRadius>(nameof(CornerRadius), defaultValue: new CornerRadius());

    public LongTextBox()
    {
        TextChanged += OnTextChanged;
    }

    private ScrollViewer? _scrollViewer;

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // The scroll viewer exists only once the template is applied, and until then the
        // text-changed handler does nothing.
        _scrollViewer = e.NameScope.Find<ScrollViewer>("PART_ScrollViewer");
    }

    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        try
        {
            if (sender is TextBox textbox && _scrollViewer is not null)
            {
                // A horizontal offset of double.MaxValue asks the scroll viewer to move as far
                // right as it can, and the vertical offset is kept unchanged.
                _scrollViewer.Offset = new Vector(double.MaxValue, _scrollViewer.Offset.Y);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }
    protected void OnTextChanged(TextChangedEventArgs e)
    {

    }

    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}
