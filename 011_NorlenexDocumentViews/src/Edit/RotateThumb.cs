/*
 * Rotates the bound edit container by changing its RotateTransform as the user drags this thumb
 * around the container's center, and keeps the thumb on a circle that follows the new angle.
 * DragStarted records the transform's starting angle and the vector from the container center to
 * the thumb center. Each DragDelta measures the angle between that stored vector and the vector to
 * the dragged point, adds it to the starting angle, and moves the thumb. DragCompleted clears the
 * view model's rotating flag. The container's bounds are scaled by 10 in the center and radius
 * formulas, so all three places must stay in step.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using norlenex.util;
using System;
using System.Linq;


namespace Norlenex.Document.Views.Edit
{
    public class RotateThumb : Thumb
    {
        public RotateThumb()
        {
            DragDelta += this.RotateThumb_DragDelta;
            DragStarted += this.RotateThumb_DragStarted;
            DragCompleted += this.RotateThumb_DragCompleted;
        }

        private void RotateThumb_DragDelta(object? sender, VectorEventArgs e)
        {
            // Locked or unbound targets are ignored here, but DragStarted checks only for null, so
            // start state is still recorded for a locked target.
            if (Target == null || Target.IsLocked)
            {
                return;
            }

            var thumb = (Thumb) sender!;
            double oldX = Canvas.GetLeft(thumb);
            double oldY = Canvas.GetTop(thumb);

            // The dragged point is the thumb's current center shifted by this event's offset.
            double newX = oldX + thumb.Width / 2 + e.Vector.X;
            double newY = oldY + thumb.Height / 2 + e.Vector.Y;

            var currentPoint = new Point(newX, newY);

            double left = Canvas.GetLeft(Target);
            double top = Canvas.GetTop(Target);
            double width = Target.Bounds.Width * 10;
            double height = Target.Bounds.Height * 10;
            // Same center formula as DragStarted; if the two differed, start and current vectors
            // would be measured from different points.
            var visualCenter = new Point(left + width / 2, top + height / 2);

            // 向量计算
            var currentVector = new Vector(currentPoint.X - visualCenter.X, currentPoint.Y - visualCenter.Y);
            // startVector stays fixed for the whole drag, so this is the total sweep since the
            // drag began, not an increment. For example, a start angle of 30 and a 45 sweep give
            // 75.
            double angleDelta = MathHelper.AngleBetween(startVector, currentVector);

            double newAngle = startAngle + angleDelta;
            var transform = GetRotateTransform();

            // Makes the rotation pivot the container's middle, matching the center used for the
            // vectors.
            Target.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);
            transform.Angle = newAngle;

            UpdateThumbPosition(thumb, visualCenter, newAngle);
        }

        private void UpdateThumbPosition(Thumb thumb, Point visualCenter, double angle)
        {
            // Radius is half the larger scaled side plus 30. For example, scaled sides of 200 and
            // 100 give 130.
            double radius = Math.Max(Target!.Bounds.Width * 10, Target.Bounds.Height * 10) / 2 + 30;

            // Angle 0 puts the thumb to the right of center, and 90 puts it below, since canvas Y
            // grows downward.
            double radians = angle * Math.PI / 180;
            double newX = visualCenter.X + radius * Math.Cos(radians);
            double newY = visualCenter.Y + radius * Math.Sin(radians);

            // Offsetting by half the thumb size puts the thumb's center, not its corner, on the
            // circle.
            Canvas.SetLeft(thumb, newX - thumb.Width / 2);
            Canvas.SetTop(thumb, newY - thumb.Height / 2);
        }

        private void RotateThumb_DragStarted(object? sender, VectorEventArgs e)
        {
            if (Target == null)
            {
                return;
            }

            // Kept so every DragDelta adds its sweep to the angle the drag began from.
            startAngle = GetRotateTransform()!.Angle;

            double left = Canvas.GetLeft(Target);
            double top = Canvas.GetTop(Target);
            double width = Target.Bounds.Width * 10;
            double height = Target.Bounds.Height * 10;
            var visualCenter = new Point(left + width / 2, top + height / 2);

            var thumb = (Thumb) sender!;
            double thumbLeft = Canvas.GetLeft(thumb);
            double thumbTop = Canvas.GetTop(thumb);
            var startPoint = new Point(thumbLeft + thumb.Width / 2, thumbTop + thumb.Height / 2);

            // Reference direction that each DragDelta compares against.
            startVector = new Vector(startPoint.X - visualCenter.X, startPoint.Y - visualCenter.Y);
        }

        private void RotateThumb_DragCompleted(object? sender, VectorEventArgs e)
        {
            if (Target == null || Target.IsLocked)
            {
                return;
            }

            var vm = Target.DataContext as DocumentElementViewModel;
            vm!.IsRotating = false;
            vm.OnPropertyChanged();
        }

        public RotateTransform? GetRotateTransform()
        {
            return  (Target!.RenderTransform as RotateTransform);
        }

        protected Geometry? GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        /// <summary>
        /// 当前绑定的编辑容器
        /// </summary>
        public static StyledProperty<DocumentElementEditContainer?> TargetProperty =
            AvaloniaProperty.Register<RotateThumb, DocumentElementEditContainer?>(nameof(Target));

        /// <summary>
        /// Writes use SetCurrentValue, so a binding on TargetProperty is not replaced.
        /// </summary>
        public DocumentElementEditContainer? Target
        {
            get => GetValue(TargetProperty);
            set => SetCurrentValue(TargetProperty, value);
        }

        private Vector startVector;
        private double startAngle;
    }
}
