/*
 * Lets a pressed, selected and unlocked element be dragged by moving its view-model's Left and Top
 * opposite to the pointer. The offsets are measured from the press point against the parent
 * surface. Pointer capture carries the drag until release or capture loss. Separately, the content
 * panel's margin is recomputed from the kind of view-model bound as DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Tables;
using norlenex.Util;

namespace Norlenex.Document.Views;

public partial class ElementMirrorEditView : DocumentElementEditContainerBase
{
    /// <summary>
    /// Keeps AttachMoveInput from subscribing the pointer handlers twice.
    /// </summary>
    private bool _isMoveInputAttached;
    private bool _isDragging;
    /// <summary>
    /// Pointer position at press, in the parent's coordinates; null until a drag has started.
    /// </summary>
    private Point? _lastDownPoint;
    /// <summary>
    /// Element position at press; each move sets the position from these rather than adding up
    /// small steps.
    /// </summary>
    private double _moveStartLeft;
    private double _moveStartTop;

    public ElementMirrorEditView()
    {
        InitializeComponent();
        Cursor = new Cursor(StandardCursorType.SizeAll);
        if (ContentPanel != null)
        {
            ContentPanel.RenderTransformOrigin = RelativePoint.Center;
        }
        // The margin depends on the DataContext type, so it is recomputed whenever that changes
        // and again once loaded.
        DataContextChanged += (_, _) => UpdateContentPanelMargin();
        Loaded += (_, _) => UpdateContentPanelMargin();
        AttachMoveInput();
    }

    /// <summary>
    /// Presses on the mirror copy drag its original.
    /// </summary>
    private void AttachMoveInput()
    {
        if (_isMoveInputAttached)
            return;
        _isMoveInputAttached = true;
        PointerPressed += MoveThumb_MouseLeftButtonDown;
        PointerMoved += MoveThumb_MouseMove;
        PointerReleased += MoveThumb_MouseLeftButtonUp;
        PointerCaptureLost += MoveThumb_PointerCaptureLost;
    }

    private void UpdateContentPanelMargin()
    {
        if (ContentPanel == null) return;
        var shouldFlush = TextEditBoxLayout.ShouldFlushContentToEditBox(
            DataContext is TableViewModel,
            DataContext is TextElementViewModel,
            DataContext is BarCodeViewModel,
            DataContext is CombinationViewModel);
        ContentPanel.Margin = TextEditBoxLayout.GetContentPanelMargin(shouldFlush);
    }

    private void MoveThumb_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if (IsLocked) return;
        if (!IsSelected) return;
        if (_isDragging) return;
        // A drag starts only on a left press of a selected, unlocked element with a visual parent
        // and an element view-model.
        if (Parent is not Visual surface || DataContext is not DocumentElementViewModel dataContext) return;

        _moveStartLeft = dataContext.Left;
        _moveStartTop = dataContext.Top;
        _lastDownPoint = e.GetPosition(surface);
        _isDragging = true;
        // Capturing keeps move and release events coming here even when the pointer leaves this
        // control.
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    private void MoveThumb_MouseMove(object? sender, PointerEventArgs e)
    {
        if (!_isDragging) return;
        if (Parent is not Visual surface || DataContext is not DocumentElementViewModel dataContext) return;
        if (_lastDownPoint == null) return;

        var current = e.GetPosition(surface);
        var dx = current.X - _lastDownPoint.Value.X;
        var dy = current.Y - _lastDownPoint.Value.Y;

        // Motion is inverted: a start Left of 100 with the pointer moved 15 to the right gives
        // Left 85.
        dataContext.Left = _moveStartLeft - dx;
        dataContext.Top = _moveStartTop - dy;

        e.Handled = true;
    }

    private void MoveThumb_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
    {
        if (!_isDragging) return;
        _isDragging = false;
        e.Pointer.Capture(null);
        e.Handled = true;
    }

    private void MoveThumb_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        // Clears the drag if capture is taken away, so later moves stop changing the position.
        _isDragging = false;
    }
}
