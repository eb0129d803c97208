/*
 * An `ItemsControl` that gives each container generated for a `DocumentElementViewModel` its own
 * rotation, bound to that item's `RotateAngle` and centred on the container. Other item types get
 * no transform.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using System;

namespace Norlenex.Document.Views;

public class CombinationItemsControl : ItemsControl
{
    /// <summary>
    /// Reuses the `ItemsControl` theme, so no separate style is needed for this type.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(ItemsControl);
    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);

        // 判断 item 是否是你的数据模型
        if (item is DocumentElementViewModel doc)
        {
            ElementRotateTransform.ApplyOwnRotation(container, doc);
        }
    }
}

internal static class ElementRotateTransform
{
    public static void ApplyOwnRotation(Control target, DocumentElementViewModel item)
    {
        if (target == null || item == null) return;

        var rotate = new RotateTransform();
        // Binds by property name with the item as source, so the angle follows `RotateAngle`
        // without re-preparing the container.
        rotate.Bind(RotateTransform.AngleProperty, new Avalonia.Data.Binding("RotateAngle")
        {
            Source = item
        });

        target.RenderTransform = rotate;

        // 旋转支持
        target.RenderTransformOrigin = RelativePoint.Center;
    }
}
