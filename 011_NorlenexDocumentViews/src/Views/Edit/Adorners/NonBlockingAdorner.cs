/*
 * Marks a control being resized with two overlays. The first is a blue outline added to the
 * target's parent Panel that ignores hit testing; the second is a Popup placed on the target that
 * holds the corner thumbs and receives input. Show builds both and subscribes to the target's
 * property changes so they follow its size. Hide removes the outline, closes the popup,
 * unsubscribes and removes the popup from its logical parent. If the target's parent is not a
 * Panel, Show creates nothing and Hide has nothing to undo.
 */
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Reactive;
using Norlenex.Document.Views.Edit;

namespace Norlenex.Document.Views.Views.Edit.Adorners;

public class NonBlockingAdorner
{
    /// <summary>
    /// Both fields stay null until Show gets past the Panel check, and Hide checks them before
    /// using them.
    /// </summary>
    private Popup? _interactionPopup;
    private Control? _visualLayer;

    /// <summary>
    /// 显示调整大小的装饰层
    /// </summary>
    public void Show(Control target)
    {
        // 获取目标控件的父级Panel
        if (target.Parent is not Panel parent)
            return;

        // 创建视觉反馈装饰层
        _visualLayer = new Border
        {
            BorderBrush = new SolidColorBrush(Colors.Blue, 0.8),
            BorderThickness = new Thickness(2),
            Background = Brushes.Transparent,
            IsHitTestVisible = false, // 视觉层不接收事件
            Width = target.Bounds.Width,
            Height = target.Bounds.Height
        };

        // 匹配位置
        if (parent is Canvas)
        {
            // Position is copied only for a Canvas parent; in other panels the outline is placed
            // by that panel's layout.
            Canvas.SetLeft(_visualLayer, Canvas.GetLeft(target));
            Canvas.SetTop(_visualLayer, Canvas.GetTop(target));
        }
        
        parent.Children.Add(_visualLayer);
        
        // A ZIndex of 999 draws the outline above siblings in the shared panel whose ZIndex is
        // lower.
        _visualLayer.ZIndex = 999;

        // 创建拖拽点容器（使用Grid布局）
        var thumbContainer = CreateThumbContainer(target);

        // Light dismiss is off, so clicks outside do not close the popup; it stays open until
        // Hide.
        _interactionPopup = new Popup
        {
            PlacementTarget = target,
            Placement = PlacementMode.Custom,
            IsLightDismissEnabled = false,
            WindowManagerAddShadowHint = false,
            Child = thumbContainer
        };

        _interactionPopup.IsOpen = true;

        // 监听目标元素大小变化，同步更新容器尺寸
        target.PropertyChanged += OnTargetPropertyChanged;
    }

    private Control CreateThumbContainer(Control target)
    {
        // 使用Grid作为容器，在角落放置拖拽点
        var grid = new Grid
        {
            Background = Brushes.Transparent,
            IsHitTestVisible = true,
            Width = target.Bounds.Width,
            Height = target.Bounds.Height
        };

        // 左上角拖拽点
        var topLeftThumb = new ResizeThumb
        {
            Width = 2,
            Height = 2,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(-6), // 负边距使拖拽点悬浮在角落外
            IsHitTestVisible = true,
            Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.TopLeftCorner),
            
        };

        // 右下角拖拽点
        var bottomRightThumb = new ResizeThumb
        {
            Width = 2,
            Height = 2,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(-6),
            IsHitTestVisible = true,
            Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.TopRightCorner)
        };

        // 添加到容器
        grid.Children.Add(topLeftThumb);
        // The two thumbs sit at the grid's top-left and top-right corners, and the grid matches
        // the target's current size.
        grid.Children.Add(bottomRightThumb);

        return grid;
    }

    private void OnTargetPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only size follows the target here; the outline's Canvas position stays as copied in
        // Show.
        if (e.Property.Name == "Bounds")
        {
            var target = (Control)sender!;

            if (_visualLayer != null)
            {
                _visualLayer.Width = target.Bounds.Width;
                _visualLayer.Height = target.Bounds.Height;
            }

            if (_interactionPopup?.Child is Grid container)
            {
                container.Width = target.Bounds.Width;
                container.Height = target.Bounds.Height;
                
                // Measure is invalidated so the popup picks up the container's new size.
                _interactionPopup.InvalidateMeasure();
            }
        }
    }

    /// <summary>
    /// 隐藏装饰层
    /// </summary>
    public void Hide()
    {
        if (_visualLayer?.Parent is Panel parent)
        {
            parent.Children.Remove(_visualLayer);
        }

        if (_interactionPopup != null)
        {
            _interactionPopup.IsOpen = false;
            if (_interactionPopup.PlacementTarget is Control target)
                target.PropertyChanged -= OnTargetPropertyChanged;
            // The popup is also removed from its logical parent's children, which are reached
            // through the ILogical cast.
            var popupParent = (ILogical?)_interactionPopup.Parent;
            ((IList?)popupParent?.LogicalChildren)?.Remove(_interactionPopup);
        }
    }
}
