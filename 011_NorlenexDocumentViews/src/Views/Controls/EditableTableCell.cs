/*
 * Shows a cell's text in a TextBlock and swaps in a TextBox while IsEditing is true. Both controls
 * are fed from the Text property, and the TextBox uses a two-way binding so edits flow back into
 * Text. The IsEditing change handler performs the swap and sets focus. Losing focus, or pressing
 * Enter or Escape in the TextBox, sets IsEditing back to false. The TextBox handlers are hooked
 * and unhooked as the cell enters and leaves the visual tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace Norlenex.Document.Views.Views.Controls;

public class EditableTableCell : ContentControl
{
    private TextBox? _editTextBox;
    private TextBlock? _displayTextBlock;
    private Border? _container;

    /// <summary>
    /// 单元格的文本内容
    /// </summary>
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<EditableTableCell, string>(
            nameof(Text),
            defaultValue: string.Empty,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// 是否处于编辑状态
    /// </summary>
    public static readonly StyledProperty<bool> IsEditingProperty =
        AvaloniaProperty.Register<EditableTableCell, bool>(
            nameof(IsEditing),
            defaultValue: false,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public bool IsEditing
    {
        get => GetValue(IsEditingProperty);
        set => SetValue(IsEditingProperty, value);
    }

    static EditableTableCell()
    {
        // Every change to IsEditing, from any source, swaps the container's child through
        // UpdateEditState.
        IsEditingProperty.Changed.AddClassHandler<EditableTableCell>((x, _) => x.UpdateEditState(x.IsEditing));
    }

    public EditableTableCell()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        // 创建显示用的 TextBlock
        _displayTextBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

        // 创建编辑用的 TextBox
        _editTextBox = new TextBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            IsVisible = false,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent
        };

        // 创建容器边框
        _container = new Border
        {
            Child = _displayTextBlock,
            Background = Brushes.White,
            BorderBrush = Brushes.LightGray,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(5)
        };

        Content = _container;

        // 绑定 Text 到显示和编辑控件
        _displayTextBlock.Bind(
            TextBlock.TextProperty,
            this.GetObservable(TextProperty)
        );

        _editTextBox.Bind(
            TextBox.TextProperty,
            new Avalonia.Data.Binding(nameof(Text)) { Source = this, Mode = Avalonia.Data.BindingMode.TwoWay }
        );

        // 添加点击事件处理
        AddHandler(PointerPressedEvent, OnPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        // 当文本框失去焦点时退出编辑模式
        _editTextBox.LostFocus += OnEditTextBoxLostFocus;

        // 当按下回车键时退出编辑模式
        _editTextBox.KeyDown += OnEditTextBoxKeyDown;
    }

    private void UpdateEditState(bool isEditing)
    {
        if (isEditing)
        {
            // 切换到编辑模式
            _container!.Child = _editTextBox;
            _editTextBox!.IsVisible = true;
            _displayTextBlock!.IsVisible = false;
            
            // 延迟设置焦点，确保 UI 已更新
            Dispatcher.UIThread.Post(() =>
            {
                // Focus and select-all run later at Background priority, after the newly
                // swapped-in TextBox has been attached and laid out, so the whole existing text is
                // selected for replacement.
                _editTextBox!.Focus();
                _editTextBox.SelectAll();
            }, DispatcherPriority.Background);
        }
        else
        {
            // 切换到显示模式
            _container!.Child = _displayTextBlock;
            _displayTextBlock!.IsVisible = true;
            _editTextBox!.IsVisible = false;
        }
    }

    /// <summary>
    /// Registered on the tunnelling route, but it does nothing and leaves the event unhandled, so a
    /// click by itself never enters edit mode.
    /// </summary>
    private void OnPointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        //不触发编辑状态
    }

    private void OnEditTextBoxLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        IsEditing = false;
    }

    private void OnEditTextBoxKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        // Escape and Enter both just leave edit mode and mark the key handled; text typed so far
        // is already in Text through the two-way binding.
        if (e.Key == Avalonia.Input.Key.Escape)
        {
            IsEditing = false;
            e.Handled = true;
        }
        else if (e.Key == Avalonia.Input.Key.Enter)
        {
            IsEditing = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Hooks the TextBox handlers again when the cell comes back into the visual tree; they are
    /// removed first so the first attach does not add them twice.
    /// </summary>
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        if (_editTextBox != null)
        {
            _editTextBox.LostFocus -= OnEditTextBoxLostFocus;
            _editTextBox.KeyDown -= OnEditTextBoxKeyDown;
            _editTextBox.LostFocus += OnEditTextBoxLostFocus;
            _editTextBox.KeyDown += OnEditTextBoxKeyDown;
        }
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        
        // The handlers are unhooked on detach so a cell outside the visual tree does not react to
        // its TextBox; OnAttachedToVisualTree hooks them again.
        if (_editTextBox != null)
        {
            _editTextBox.LostFocus -= OnEditTextBoxLostFocus;
            _editTextBox.KeyDown -= OnEditTextBoxKeyDown;
        }
    }
}
