/*
 * A font-size picker that keeps three properties in step: Value holds the numeric size, Text feeds
 * the edit box, and DisplayText is the label shown when the box is not being edited. Setting Value
 * rewrites Text and DisplayText under the _syncing guard. A parsed Text edit that differs from
 * Value goes through ApplyFontSize, which sets the size on the editing document's selection and
 * then updates Value. A drop-down popup lists the sizes; opening it preselects the matching entry
 * under _applyingSelection so the list's own SelectionChanged does not reapply it. A tunnelling
 * pointer handler on the host TopLevel, attached on Loaded and removed on Unloaded, closes the
 * popup on outside presses and switches between edit and display modes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using Norlenex.Documents;
using Norlenex.Documents.Converters;
using Norlenex.Documents.ViewModels;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace norlenex.Editor.Views;

public partial class FontSizeSelector : UserControl
{
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<FontSizeSelector, double>(nameof(Value), 12);

    /// <summary>
    /// True while OnValueChanged writes Text, so the OnTextChanged call this triggers returns at
    /// once instead of applying the size a second time.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// True while SyncListSelection sets SelectedItem, so FontSizeListView_SelectionChanged ignores
    /// that programmatic change.
    /// </summary>
    private bool _applyingSelection;
    /// <summary>
    /// The TopLevel whose tunnel handler is registered, kept so that the same instance is the one
    /// detached later.
    /// </summary>
    private TopLevel? _hostTopLevel;

    static FontSizeSelector()
    {
        // Class handlers run for every instance on each change and forward to instance methods;
        // the pattern checks skip values of other types and null strings.
        ValueProperty.Changed.AddClassHandler<FontSizeSelector>((view, e) =>
        {
            if (e.NewValue is double value)
                view.OnValueChanged(value);
        });
        TextProperty.Changed.AddClassHandler<FontSizeSelector>((view, e) =>
        {
            if (e.NewValue is string value)
                view.OnTextChanged(value);
        });
    }

    public FontSizeSelector()
    {
        InitializeComponent();

        Loaded += FontSizeSelector_Loaded;
        Unloaded += FontSizeSelector_Unloaded;
        LostFocus += FontSizeSelector_LostFocus;

        // Assigned after InitializeComponent, so it replaces any name set in markup.
        Name = "_this";
    }

    private void FontSizeSelector_Loaded(object? sender, RoutedEventArgs e)
    {
        // Detaching first keeps a repeated Loaded from registering the handler twice.
        DetachHostTopLevel();
        _hostTopLevel = TopLevel.GetTopLevel(this);
        // Tunnel routing lets the window-level handler see each press before the controls under
        // the pointer can mark it handled.
        _hostTopLevel?.AddHandler(PointerPressedEvent, ParentWindow_PreviewMouseDown, RoutingStrategies.Tunnel);
    }

    private void FontSizeSelector_Unloaded(object? sender, RoutedEventArgs e)
    {
        DetachHostTopLevel();
    }

    private void DetachHostTopLevel()
    {
        if (_hostTopLevel != null)
        {
            _hostTopLevel.RemoveHandler(PointerPressedEvent, ParentWindow_PreviewMouseDown);
            _hostTopLevel = null;
        }
    }

    /// <summary>
    /// The 50 ms wait lets focus settle on its new element before deciding. The IsOpen recheck
    /// afterwards covers the popup having closed during the wait.
    /// </summary>
    private async void FontSizeSelector_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (!DropDownPopup.IsOpen)
        {
            return;
        }

        await Task.Delay(50);
        if (!DropDownPopup.IsOpen)
        {
            return;
        }

        var focused = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Visual;
        if (IsFocusInsideSelectorOrPopup(focused))
        {
            return;
        }

        DropDownPopup.IsOpen = false;
    }

    /// <summary>
    /// Walks from the focused visual up through its visual parents and returns true on reaching
    /// this control, the popup, or any PopupRoot, so focus inside any popup keeps the drop-down
    /// open.
    /// </summary>
    private bool IsFocusInsideSelectorOrPopup(Visual? focused)
    {
        if (focused == null)
        {
            return false;
        }

        for (Visual? visual = focused; visual != null; visual = visual.GetVisualParent())
        {
            if (visual == this || visual == DropDownPopup)
            {
                return true;
            }

            if (visual is PopupRoot)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs for every press in the host window. The popup stays open only when the press lands
    /// inside the popup's child or inside this selector.
    /// </summary>
    private void ParentWindow_PreviewMouseDown(object? sender, PointerPressedEventArgs e)
    {
        Visual? clickSource = e.Source as Visual;

        // 先处理弹出层关闭
        if (DropDownPopup.IsOpen)
        {
            Visual? popupChild = DropDownPopup.Child;
            bool clickOnPopup = popupChild != null && clickSource != null && IsVisualDescendantOf(clickSource, popupChild);
            bool clickOnSelector = clickSource != null && IsVisualDescendantOf(clickSource, this);

            if (!clickOnPopup && !clickOnSelector)
            {
                DropDownPopup.IsOpen = false;
            }
        }

        // 再处理编辑框显示模式切换
        Point pos = e.GetPosition(EditTextBox);
        // The position is relative to EditTextBox. With a 40×20 box, a press at (45, 5) has X > 40
        // and switches to display mode, while a press at (10, 5) switches to edit mode.
        if (pos.X < 0 || pos.Y < 0 || pos.X > EditTextBox.Bounds.Width || pos.Y > EditTextBox.Bounds.Height)
        {
            ShowDisplayMode();
        }
        else
        {
            ShowEditMode();
        }
    }

    /// <summary>
    /// A visual counts as its own descendant, because the walk starts at descendant itself.
    /// </summary>
    private static bool IsVisualDescendantOf(Visual descendant, Visual ancestor)
    {
        for (Visual? visual = descendant; visual != null; visual = visual.GetVisualParent())
        {
            if (visual == ancestor)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The two modes swap the label panel and the edit box, so exactly one of them is visible.
    /// </summary>
    private void ShowEditMode()
    {
        DisplayTextPanel.IsVisible = false;
        EditTextBox.IsVisible = true;
    }

    private void ShowDisplayMode()
    {
        DisplayTextPanel.IsVisible = true;
        EditTextBox.IsVisible = false;
    }

    private void EditTextBox_LostKeyboardFocus(object? sender, RoutedEventArgs e)
    {
        ShowDisplayMode();
    }

    public double Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Only a size that is in FontSizeValues and whose converted font name starts with "C" can take
    /// a string resource as its label. Every other path shows the number as text. SetCurrentValue
    /// leaves any bindings on Text and DisplayText in place, and the finally block clears the guard
    /// even if a lookup throws.
    /// </summary>
    private void OnValueChanged(double value)
    {
        if (_syncing) return;
        _syncing = true;
        try
        {
            SetCurrentValue(TextProperty, value.ToString());
            // Contains compares doubles exactly, unlike the 0.0001 tolerance used elsewhere.
            if (FontSizeValues.Contains(value))
            {
                var font = FontSizeConverter.GetFontSize(value);
                if (font.ToString().StartsWith("C", System.StringComparison.Ordinal))
                {
                    string key = "DataTemplate.FontSizes." + font.ToString();
                    if (this.TryFindResource(key, out var res))
                    {
                        if (res is string s)
                        {
                            SetCurrentValue(DisplayTextProperty, s);
                        }
                        else
                        {
                            SetCurrentValue(DisplayTextProperty, value.ToString());
                        }
                    }
                    else
                    {
                        SetCurrentValue(DisplayTextProperty, value.ToString());
                    }
                }
                else
                {
                    SetCurrentValue(DisplayTextProperty, value.ToString());
                }
            }
            else
            {
                SetCurrentValue(DisplayTextProperty, value.ToString());
            }
        }
        finally
        {
            _syncing = false;
        }
    }

    private static List<double>? _fontSizeValues;
    /// <summary>
    /// Built once, on first use, from every FontSizes member in Enum.GetValues order, and cached in
    /// a static field that all instances share.
    /// </summary>
    private static List<double> FontSizeValues
    {
        get
        {
            if (_fontSizeValues == null)
            {
                _fontSizeValues = new List<double>();
                foreach (FontSizes item in System.Enum.GetValues(typeof(FontSizes)))
                {
                    _fontSizeValues.Add(FontSizeConverter.GetValue(item));
                }
            }
            return _fontSizeValues;
        }
    }



    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<FontSizeSelector, string>(nameof(Text), "12");

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Empty or unparsable text is ignored. Differences of 0.0001 or less are also ignored, so
    /// typing "12.00001" while Value is 12 changes nothing.
    /// </summary>
    private void OnTextChanged(string value)
    {
        if (_syncing || string.IsNullOrEmpty(value)) return;
        if (double.TryParse(value, out double newValue))
        {
            if (System.Math.Abs(Value - newValue) > 0.0001)
            {
                ApplyFontSize(newValue);
            }
        }
    }

    public static readonly StyledProperty<string> DisplayTextProperty =
        AvaloniaProperty.Register<FontSizeSelector, string>(nameof(DisplayText), "12");

    public string DisplayText
    {
        get => GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    private void DisplayTextPanel_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
    {
        ShowEditMode();
    }



    private void EditTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        ShowDisplayMode();
    }

    /// <summary>
    /// Works as a toggle: a click on an open popup closes it. When opening, the list highlight is
    /// first synced to Value, and PlacementTarget anchors the popup to this control.
    /// </summary>
    private void DropDownButton_Click(object? sender, RoutedEventArgs e)
    {
        ShowDisplayMode();
        DropDownPopup.PlacementTarget = this;
        if (DropDownPopup.IsOpen)
        {
            DropDownPopup.IsOpen = false;
            return;
        }

        SyncListSelection(Value);
        DropDownPopup.IsOpen = true;
    }

    /// <summary>
    /// Selects the first item that is a double within 0.0001 of value, or clears the selection if
    /// none matches. The finally block still runs after the early return.
    /// </summary>
    private void SyncListSelection(double value)
    {
        _applyingSelection = true;
        try
        {
            var items = FontSizeListView.ItemsSource;
            if (items != null)
            {
                foreach (object? item in items)
                {
                    if (item is double dbl && System.Math.Abs(dbl - value) < 0.0001)
                    {
                        FontSizeListView.SelectedItem = dbl;
                        return;
                    }
                }
            }
            FontSizeListView.SelectedItem = null;
        }
        finally
        {
            _applyingSelection = false;
        }
    }

    /// <summary>
    /// Only user selections made while the popup is open are applied. A cleared selection (null)
    /// fails TryGetFontSize and returns.
    /// </summary>
    private void FontSizeListView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_applyingSelection)
        {
            return;
        }
        if (!DropDownPopup.IsOpen) return;
        if (!TryGetFontSize(FontSizeListView.SelectedItem, out double value))
        {
            return;
        }

        ApplyFontSizeAndClose(value);
    }

    /// <summary>
    /// Marking the press handled stops its further routing once the size is applied.
    /// </summary>
    private void Border_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
    {
        if (!TryGetFontSizeFromSender(sender, out double value))
        {
            return;
        }

        ApplyFontSizeAndClose(value);
        e.Handled = true;
    }

    private void ApplyFontSizeAndClose(double value)
    {
        ApplyFontSize(value);
        DropDownPopup.IsOpen = false;
        ShowDisplayMode();
    }

    /// <summary>
    /// The order of checks matters. Selected cells come first. Next come text collections, unless
    /// they are SelectedElementsViewModel or TextElementViewModel. Everything else, including a
    /// null SelectedObj, goes to SelectedElements. Value is set even when no document is found.
    /// </summary>
    private void ApplyFontSize(double value)
    {
        DocumentViewModel? doc = GetEditingDocument();
        if (doc != null)
        {
            if (doc.SelectedObj is SelectedCellsViewModel cells)
            {
                cells.FontSize = value;
            }
            else if (doc.SelectedObj is ITextElementViewModelCollection textColls
                && doc.SelectedObj is not SelectedElementsViewModel
                && doc.SelectedObj is not TextElementViewModel)
            {
                TextElementViewModelCollectionUtil.SetFontSize(textColls, value);
            }
            else
            {
                doc.SelectedElements.FontSize = value;
            }
        }

        SetCurrentValue(ValueProperty, value);
    }

    /// <summary>
    /// The control's own DataContext is checked first, then the visual root's. The result is that
    /// context's EditingParagraph, or null when neither context is an AppViewModel.
    /// </summary>
    private DocumentViewModel? GetEditingDocument()
    {
        if (DataContext is AppViewModel appFromSelf)
        {
            return appFromSelf.EditingParagraph;
        }

        if (this.GetVisualRoot() is StyledElement styledElement && styledElement.DataContext is AppViewModel appFromRoot)
        {
            return appFromRoot.EditingParagraph;
        }

        return null;
    }

    /// <summary>
    /// Uses the enclosing ListBoxItem, found as an ancestor or as the templated parent, and tries
    /// its Content and then its DataContext. Without such an item, it falls back to the control's
    /// own DataContext.
    /// </summary>
    private static bool TryGetFontSizeFromSender(object? sender, out double value)
    {
        value = 0;
        if (sender is not Control control)
        {
            return false;
        }

        var listBoxItem = control.FindAncestorOfType<ListBoxItem>()
            ?? control.TemplatedParent as ListBoxItem;
        if (listBoxItem != null)
        {
            return TryGetFontSize(listBoxItem.Content, out value)
                || TryGetFontSize(listBoxItem.DataContext, out value);
        }

        return TryGetFontSize(control.DataContext, out value);
    }

    /// <summary>
    /// A double, float, int or parsable string is accepted: "14" gives 14.0 and int 9 gives 9.0.
    /// Anything else gives 0 and false.
    /// </summary>
    private static bool TryGetFontSize(object? data, out double value)
    {
        switch (data)
        {
        case double d:
            value = d;
            return true;
        case float f:
            value = f;
            return true;
        case int i:
            value = i;
            return true;
        case string text when double.TryParse(text, out double parsed):
            value = parsed;
            return true;
        default:
            value = 0;
            return false;
        }
    }
}
