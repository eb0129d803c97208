using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace norlenex.Editor;

public partial class TextPropertyView : UserControl
{
    // The bindable text value.
    public static readonly StyledProperty<string?> BoundTextProperty =
        AvaloniaProperty.Register<TextPropertyView, string?>(
            nameof(BoundText),
            defaultValue: string.Empty,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    // Property accessor.
    public string? BoundText
    {
        // Returns an empty string until a binding or setter supplies a value.
        get => GetValue(BoundTextProperty);
        // Because the binding is two-way by default, each keystroke written here reaches the bound
        // source at once.
        set => SetValue(BoundTextProperty, value);
    }

    public TextPropertyView()
    {
        // This must run before the subscription below, because it creates textEditor from the
        // XAML.
        InitializeComponent();
        // each time the text content changes, we explicitly update the Text property
        textEditor.TextChanged += OnTextChanged;
    }

    /// <summary>
    /// When the editor content changes, we proactively push it to the styled property.
    /// This keeps the ViewModel in sync without waiting for LostFocus.
    /// </summary>
    private void OnTextChanged(object? sender, EventArgs e)
    {
        // ! to offset compiler warning of possible null value
        BoundText = textEditor.Text!;
    }
}
