/*
 * A rotation-angle editor that keeps a numeric Value, an editable Text and a degree-suffixed
 * DisplayText in step. A Value change reformats both strings, and a Text change is parsed back
 * into a clamped Value. The _syncing flag stops each direction from re-triggering the other. While
 * the text box has focus, _isEditing shows the bare number, and Enter, focus loss or the dropdown
 * button commits it. Picking an angle from the popup list sets Value directly.
 */
using System.Globalization;
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Norlenex.Document.Views.Controls;
using FocusChangedEventArgs = Avalonia.Input.GotFocusEventArgs;

namespace Norlenex.Document.Views.Edit;

public partial class RotateAngleEditView : UserControl
{
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<RotateAngleEditView, double>(nameof(Value), defaultValue: 0);

    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<RotateAngleEditView, string?>(nameof(Text), defaultValue: "0");

    public static readonly StyledProperty<string?> DisplayTextProperty =
        AvaloniaProperty.Register<RotateAngleEditView, string?>(nameof(DisplayText), defaultValue: "0°");

    /// <summary>
    /// Set while ApplyValueToUi writes Text, so the resulting Text change handler returns early
    /// instead of parsing the text back.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// True from BeginEdit until a commit; while set, ApplyValueToUi leaves the text box content
    /// alone so typing isn't overwritten.
    /// </summary>
    private bool _isEditing;

    static RotateAngleEditView()
    {
        ValueProperty.Changed.AddClassHandler<RotateAngleEditView>((view, e) =>
        {
            if (e.NewValue is double value)
                view.ApplyValueToUi(value);
        });
        TextProperty.Changed.AddClassHandler<RotateAngleEditView>((view, e) =>
        {
            if (e.NewValue is string text)
                view.ApplyTextToValue(text);
        });
    }

    public RotateAngleEditView()
    {
        InitializeComponent();
        // Listens during tunnelling and for already-handled events, so Enter reaches
        // EditTextBox_KeyDown even if the TextBox consumes it.
        EditTextBox.AddHandler(KeyDownEvent, EditTextBox_KeyDown, RoutingStrategies.Tunnel, true);
        ApplyValueToUi(Value);
        Loaded += (_, _) => ApplyValueToUi(Value);
    }

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string? DisplayText
    {
        get => GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    private void ApplyValueToUi(double value)
    {
        if (_syncing)
            return;

        _syncing = true;
        try
        {
            var formatted = FormatNumber(value);
            // SetCurrentValue keeps any binding on Text and DisplayText in place rather than
            // replacing it with a local value.
            SetCurrentValue(TextProperty, formatted);
            SetCurrentValue(DisplayTextProperty, formatted + "°");
            if (!_isEditing && EditTextBox is not null)
                EditTextBox.Text = DisplayText;
        }
        finally
        {
            _syncing = false;
        }
    }

    private void ApplyTextToValue(string text)
    {
        if (_syncing || string.IsNullOrWhiteSpace(text))
            return;

        var numeric = text
            .Replace("°", string.Empty, StringComparison.Ordinal)
            .Trim();

        // Tries invariant culture first, then current culture, so "12.5" always parses and "12,5"
        // parses where comma is the decimal separator; unparsable text leaves Value unchanged.
        if (!double.TryParse(numeric, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) &&
            !double.TryParse(numeric, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed))
            return;

        // Example: 400 becomes 359.9 and -10 becomes 0; a difference under 0.0001 skips the
        // update.
        parsed = Math.Clamp(parsed, 0, 359.9);
        if (Math.Abs(Value - parsed) > 0.0001)
            SetCurrentValue(ValueProperty, parsed);
    }

    private static string FormatNumber(double value)
    {
        var rounded = Math.Round(value, 1);
        // Example: 89.96 rounds to 90 and prints "90"; 12.34 prints "12.3".
        if (Math.Abs(rounded - Math.Round(rounded)) < 0.05)
            rounded = Math.Round(rounded);
        return rounded.ToString(CultureInfo.InvariantCulture);
    }

    private void BeginEdit()
    {
        if (_isEditing)
            return;

        _isEditing = true;
        EditTextBox.Text = FormatNumber(Value);
        // Deferred to a later dispatcher pass at Input priority; SelectEditText rechecks
        // _isEditing in case the edit ended meanwhile.
        Dispatcher.UIThread.Post(SelectEditText, DispatcherPriority.Input);
    }

    private void SelectEditText()
    {
        if (!_isEditing)
            return;
        EditTextBox.SelectAll();
    }

    private void CommitEdit()
    {
        if (!_isEditing)
            return;

        // Cleared first so the ApplyValueToUi call below writes the degree-suffixed DisplayText
        // back into the box.
        _isEditing = false;
        ApplyTextToValue(EditTextBox.Text ?? Text!);
        ApplyValueToUi(Value);
    }

    private void EditTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        BeginEdit();
    }

    private void EditTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return || !_isEditing)
            return;

        CommitEdit();
        // Moving focus onto the control takes it off the text box; the LostFocus commit then
        // returns early because editing already ended.
        Focusable = true;
        Focus();
        e.Handled = true;
    }

    private void EditTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        CommitEdit();
    }

    private void DropDownButton_Click(object? sender, RoutedEventArgs e)
    {
        // Commits pending typing so the preset highlight reflects it.
        CommitEdit();
        DropDownPopup.PlacementTarget = this;
        RotateAngleListView.SelectedItem = SnapToPreset(Value);
        DropDownPopup.IsOpen = !DropDownPopup.IsOpen;
    }

    /// <summary>
    /// Example: 90.02 snaps to 90, while 45 returns null so no list item is selected.
    /// </summary>
    private static double? SnapToPreset(double value)
    {
        double[] presets = [0, 90, 180, 270];
        foreach (var preset in presets)
        {
            if (Math.Abs(value - preset) < 0.05)
                return preset;
        }
        return null;
    }

    private void AngleItem_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Prefers the templated ListBoxItem's DataContext, falling back to the sender's own.
        var item = (sender as Control)?.TemplatedParent as ListBoxItem;
        var dataContext = item?.DataContext ?? (sender as Control)?.DataContext;
        if (dataContext is double angle)
        {
            Value = angle;
            DropDownPopup.IsOpen = false;
            // Setting Value above already refreshed the UI, but with editing possibly active;
            // clearing it lets this call overwrite the box.
            _isEditing = false;
            ApplyValueToUi(Value);
            e.Handled = true;
        }
    }
}
