/*
 * A text box derived from CustomTextBox that pulls keyboard focus back to itself after its text or
 * caret position changes. The constructor subscribes to the control's own PropertyChanged, and the
 * handler matches properties by name. It then queues a Focus call through
 * UIAction.DelayRunFunction with a delay of 100.
 */
using System;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using norlenex.Util;

namespace Norlenex.Document.Views.Controls;

public class EditTextBox : CustomTextBox
{
    public EditTextBox()
    {
        PropertyChanged += EditTextBox_OnPropertyChanged;
    }
    
    public static readonly StyledProperty<TextDecorationCollection> TextDecorationsProperty =
        AvaloniaProperty.Register<EditTextBox, TextDecorationCollection>(nameof(TextDecorations), null);

    public TextDecorationCollection TextDecorations
    {
        get => GetValue(TextDecorationsProperty);
        set => SetValue(TextDecorationsProperty, value);
    }

    private void EditTextBox_OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property.Name == nameof(Text))
        {
            try
            {
                // A text change refocuses only while the box is visible, and any exception is
                // logged rather than thrown; the caret branch below has neither guard.
                if (this.IsVisible)
                {
                    UIAction.DelayRunFunction(() => this.Focus(), 100);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error: " + ex);
            }
        }
        else if(e.Property.Name == nameof(CaretIndex))
        {
            UIAction.DelayRunFunction(() => this.Focus(), 100);
        }
    }
}
