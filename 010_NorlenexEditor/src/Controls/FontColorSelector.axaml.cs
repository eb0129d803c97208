/*
 * A font-color split button: the apply button runs ApplyCommand with the current color, and the
 * drop-down button toggles a popup that hosts a color picker created on first use. That picker can
 * swap itself for a second picker bound two-way to SelectedColor. Finishing a pick in either
 * picker applies the color and closes the popup. The popup's built-in light dismiss is off.
 * Instead, a tunnelling PointerPressed handler on the host TopLevel closes it for presses outside
 * the control and the popup. The handler is attached on visual-tree attach or popup open and
 * removed on detach.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Windows.Input;

namespace norlenex.Editor.Controls;

public partial class FontColorSelector : UserControl
{
    /// <summary>
    /// Set on every popup close; DropDownButton_Click ignores clicks arriving within 150 ms of it.
    /// Null means the popup has not closed yet.
    /// </summary>
    private DateTime? _popupLastCloseTime;

    // HostTopLevel observed for pointer presses. Captured on attach so detach works
    // even after the visual has left the visual tree.
    private TopLevel? _hostTopLevel;
    /// <summary>
    /// True only while HostTopLevel_PointerPressed is registered on _hostTopLevel, so repeated
    /// attach calls add no second handler.
    /// </summary>
    private bool _lightDismissHandlerAttached;

    /// <summary>
    /// The command receives the selected Color as its parameter.
    /// </summary>
    public static readonly StyledProperty<ICommand> ApplyCommandProperty =
        AvaloniaProperty.Register<FontColorSelector, ICommand>(nameof(ApplyCommand));

    public static readonly StyledProperty<Avalonia.Media.Color> SelectedColorProperty =
        AvaloniaProperty.Register<FontColorSelector, Avalonia.Media.Color>(nameof(SelectedColor), Avalonia.Media.Colors.Black);

    private Popup? _popup;
    private CustomColorPicker? _colorPicker;
    private CustomColorPicker? _colorPlate;

    /// <summary>
    /// Created on first access and placed below this control; its child is swapped between
    /// ColorPicker and ColorPlate.
    /// </summary>
    private Popup Popup
    {
        get
        {
            if (_popup == null)
            {
                _popup = new();

                _popup.PlacementTarget = this;
                _popup.Placement = PlacementMode.Bottom;
                // We own dismissal: HostTopLevel.PointerPressed => close, except for clicks
                // inside this control or inside the popup.
                _popup.IsLightDismissEnabled = false;
                _popup.Opened += _popup_Opened;
                _popup.Closed += _popup_Closed;
                _popup.Child = ColorPicker;
            }

            return _popup;
        }
    }

    public CustomColorPicker ColorPicker
    {
        get
        {
            if (_colorPicker == null)
            {
                _colorPicker = new();

                _colorPicker.SelectColorCompleted += _colorPicker_SelectColorCompleted;
                _colorPicker.MoreColorHandler = MoreColorHandler;
            }

            return _colorPicker;
        }
    }

    /// <summary>
    /// The two-way binding writes SelectedColor through the property system, bypassing the CLR
    /// setter, so the command is not run by the binding itself; the completion handler runs it
    /// instead.
    /// </summary>
    public CustomColorPicker ColorPlate
    {
        get
        {
            if (_colorPlate == null)
            {
                _colorPlate = new();
                _colorPlate.DataContext = this;
                Binding binding = new("SelectedColor");
                binding.Mode = BindingMode.TwoWay;
                _colorPlate.Bind(CustomColorPicker.SelectedColorProperty, binding);
                _colorPlate.SelectColorCompleted += _colorPicker_SelectColorCompleted;
            }

            return _colorPlate;
        }
    }

    public FontColorSelector()
    {
        InitializeComponent();
        ApplyButton.Click += ApplyButton_Click;
        DropDownButton.Click += DropDownButton_Click;

        // Lifecycle hookup — see AttachLightDismissHandler/DetachLightDismissHandler.
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
    }

    public ICommand ApplyCommand
    {
        get => GetValue(ApplyCommandProperty);
        // SetCurrentValue keeps any binding on the property in place.
        set => SetCurrentValue(ApplyCommandProperty, value);
    }

    public Avalonia.Media.Color SelectedColor
    {
        get => GetValue(SelectedColorProperty);
        // Runs ApplyCommand on every call, even when the value is unchanged.
        set
        {
            SetCurrentValue(SelectedColorProperty, value);
            OnSelectedColorChanged();
        }
    }

    private void OnSelectedColorChanged()
    {
        if (ApplyCommand != null)
        {
            ApplyCommand.Execute(this.SelectedColor);
        }
    }

    private void ApplyButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (ApplyCommand != null)
        {
            ApplyCommand.Execute(this.SelectedColor);
        }
    }

    private void DropDownButton_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Without a close time, nothing is suppressed. Example: a close at t and a click at t+100
        // ms is ignored; a click at t+200 ms toggles.
        if (_popupLastCloseTime != null)
        {
            TimeSpan timeSpan = DateTime.Now - _popupLastCloseTime.Value;
            if (timeSpan.TotalMilliseconds < 150)
            {
                return;
            }
        }
        // Resets the child, because MoreColorHandler may have left ColorPlate in the popup.
        Popup.Child = ColorPicker;
        Popup.IsOpen = !Popup.IsOpen;
    }

    private void _colorPicker_SelectColorCompleted(object? sender, EventArgs e)
    {
        // Falls back to ColorPicker when the sender is not a CustomColorPicker.
        var picker = sender as CustomColorPicker ?? ColorPicker;
        // Equal colors occur when the ColorPlate binding has already pushed the value. The command
        // is then run directly, so each completion applies the color exactly once.
        if (SelectedColor == picker.SelectedColor)
        {
            OnSelectedColorChanged();
        }
        else
        {
            SelectedColor = picker.SelectedColor;
        }
        Popup.IsOpen = false;
    }

    private void MoreColorHandler()
    {
        // Swaps content while keeping the popup open; the plate shows SelectedColor through its
        // binding.
        Popup.Child = ColorPlate;
        Popup.IsOpen = true;
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        AttachLightDismissHandler();
    }

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        DetachLightDismissHandler();
        // Closes the popup so it does not stay open once this control has left the tree.
        if (_popup is not null)
        {
            _popup.IsOpen = false;
        }
    }

    private void AttachLightDismissHandler()
    {
        var top = TopLevel.GetTopLevel(this);
        // Skips when there is no TopLevel yet or the handler is already on this one (&& binds
        // tighter than ||).
        if (top is null || ReferenceEquals(_hostTopLevel, top) && _lightDismissHandlerAttached)
        {
            return;
        }

        // Switched hosts? Drop the old handler in case we were ever attached elsewhere.
        DetachLightDismissHandler();

        _hostTopLevel = top;
        // Tunnel routing lets this handler see the press before the element under the pointer
        // does.
        _hostTopLevel.AddHandler(
            InputElement.PointerPressedEvent,
            HostTopLevel_PointerPressed,
            RoutingStrategies.Tunnel,
            handledEventsToo: false);
        _lightDismissHandlerAttached = true;
    }

    private void DetachLightDismissHandler()
    {
        if (_hostTopLevel is not null && _lightDismissHandlerAttached)
        {
            _hostTopLevel.RemoveHandler(
                InputElement.PointerPressedEvent,
                HostTopLevel_PointerPressed);
        }

        _hostTopLevel = null;
        _lightDismissHandlerAttached = false;
    }

    private void HostTopLevel_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Nothing to dismiss when the popup was never created or is closed.
        if (_popup?.IsOpen != true)
        {
            return;
        }

        if (e.Source is not Visual source)
        {
            return;
        }

        // Click came from inside this control or the popup itself — do nothing.
        if (IsVisualDescendantOf(source, this))
        {
            return;
        }
        // The popup content lives in the popup's own visual tree, so it is not a descendant of
        // this control and needs its own check.
        if (_popup.Child is { } child && IsVisualDescendantOf(source, child))
        {
            return;
        }

        // Click landed in the popup's own top-level — do nothing.
        if (_popup.Child?.GetVisualRoot() is {} childRoot &&
            source.GetVisualRoot() is { } sourceRoot &&
            ReferenceEquals(sourceRoot, childRoot))
        {
            return;
        }

        // Any other press closes the popup, and _popup_Closed then records the close time.
        _popup.IsOpen = false;
    }

    /// <summary>
    /// Returns true if <paramref name="ancestor"/> appears in the visual-parent chain
    /// of <paramref name="source"/> (i.e. the source is owned by that visual).
    /// </summary>
    private static bool IsVisualDescendantOf(Visual source, Visual ancestor)
    {
        // Walks visual parents up to the root; the source itself counts as a match.
        for (Visual? current = source; current is not null; current = current.GetVisualParent())
        {
            if (ReferenceEquals(current, ancestor))
            {
                return true;
            }
        }

        return false;
    }

    private void _popup_Opened(object? sender, EventArgs e)
    {
        // Attaches again on open, in case the control entered the tree before a TopLevel could be
        // found.
        AttachLightDismissHandler();
    }

    private void _popup_Closed(object? sender, EventArgs e)
    {
        _popupLastCloseTime = DateTime.Now;
    }
}
