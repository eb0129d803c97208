/*
 * Shows color swatches. A press on any rectangle, or on something inside one, sets SelectedColor
 * from that rectangle's solid fill and raises SelectColorCompleted. The extra button only invokes
 * the MoreColorHandler callback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Controls;

namespace norlenex.Editor;

public partial class CustomColorPicker : UserControl
{
    public static readonly StyledProperty<Color> SelectedColorProperty
        = AvaloniaProperty.Register<CustomColorPicker, Color>(
            nameof(SelectedColor),
            Colors.Black);

    public Color SelectedColor
    {
        get => GetValue(SelectedColorProperty);
        // SetCurrentValue changes the value without removing a binding set on the property.
        set => SetCurrentValue(SelectedColorProperty, value);
    }

    public Action? MoreColorHandler;
   
    public CustomColorPicker()
    {
        InitializeComponent();
        MoreColorButton.Click += MoreColorButton_Click;
        // Bubble routing lets presses anywhere in the control reach this one handler.
        this.AddHandler(PointerPressedEvent, OnColorPointerPressed, RoutingStrategies.Bubble);
    }

    private void MoreColorButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        MoreColorHandler?.Invoke();
    }

    private void OnColorPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.Source is not Visual v) return;

        // Only solid-brush fills count. Other fills or elements leave the press unhandled.
        if ((v as Rectangle ?? v.FindAncestorOfType<Rectangle>()) is { Fill: ISolidColorBrush b })
        {
            SelectedColor = b.Color;
            SelectColorCompleted?.Invoke(this, e);     
            // Stops the press from bubbling further once a swatch is chosen.
            e.Handled = true;                          
        }
    }
    
    public event EventHandler? SelectColorCompleted;
    
}
