/*
 * Rotates a document element by dragging a Thumb around it. Drag start marks the view model as
 * rotating and saves its values. It also records the target's angle and the vector from the
 * target's centre to the thumb's centre, in the parent's coordinates. Each drag delta measures the
 * angle from that vector to the vector from the centre to the mouse and adds it to the start
 * angle; drag end clears the rotating flag. All three handlers do nothing when the target is
 * missing or locked.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Norlenex.Documents.ViewModels;
using Utils;
using Primitives = System.Windows.Controls.Primitives;
using Media = System.Windows.Media;

namespace Norlenex.Documents.Views.Edit
{
    public class RotateThumb : Primitives.Thumb
    {
        #region Methods

        public RotateThumb()
        {
            this.DragDelta += new Primitives.DragDeltaEventHandler(this.RotateThumb_DragDelta);
            this.DragStarted += new Primitives.DragStartedEventHandler(this.RotateThumb_DragStarted);
            this.DragCompleted += new Primitives.DragCompletedEventHandler(this.RotateThumb_DragCompleted);
        }

        private Vector startVector;
        private double startAngle;

        /// <summary>
        /// 开始旋转按钮被按下时
        /// </summary>
        private void RotateThumb_DragStarted(object sender, Primitives.DragStartedEventArgs e)
        {
            if (this.Target == null || Target.IsLocked)
                return;

            var element = this.Target.DataContext as DocumentElementViewModel;
            element.IsRotating = true;

            Point ptCenterOfRotateThumb = this.TranslatePoint(
                            new Point(this.ActualWidth / 2, this.ActualHeight / 2), Target.Parent as UIElement);

            Point CenterOfTarget = Target.TranslatePoint(
                                                new Point(Target.ActualWidth / 2, Target.ActualHeight / 2), Target.Parent as UIElement);

            // Measuring from the thumb's centre rather than the press point means the angle is
            // relative to where the handle sits, not where it was grabbed.
            this.startVector = ptCenterOfRotateThumb - CenterOfTarget;
            this.startAngle = GetRotateTransform().Angle;

            element.SaveCurrentValues();
        }

        private void RotateThumb_DragCompleted(object sender, Primitives.DragCompletedEventArgs e)
        {
            if (this.Target == null || Target.IsLocked)
                return;
            var element = this.Target.DataContext as DocumentElementViewModel;

            element.IsRotating = false;
            element.OnPropertyChanged();
        }

        private void RotateThumb_DragDelta(object sender, Primitives.DragDeltaEventArgs e)
        {
            if (this.Target == null || Target.IsLocked)
                return;

            Point ptCenterOfRotateThumb = Mouse.GetPosition(Target.Parent as UIElement);
            Point CenterOfTarget = Target.TranslatePoint(new Point(Target.ActualWidth / 2, Target.ActualHeight / 2),
                                                         Target.Parent as UIElement);
            Vector newVector = ptCenterOfRotateThumb - CenterOfTarget;

            // AngleBetween gives signed degrees in (-180, 180]; adding 360 and taking the
            // remainder maps that into [0, 360), so -30 becomes 330.
            var degree = (Vector.AngleBetween(this.startVector, newVector) + 360) % 360;
            // The sum is not reduced again, so a start angle of 300 plus 90 gives 390.
            this.GetRotateTransform().Angle = this.startAngle % 360 + degree;
        }

        public Media.RotateTransform GetRotateTransform()
        {
            Media.RotateTransform rotateTransform = Target.RenderTransform as Media.RotateTransform;
            return rotateTransform;
        }

        /// <summary>
        /// Returning null disables clipping so the thumb can draw outside its layout slot.
        /// </summary>
        protected override Media.Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
        #endregion

        #region Properties

        public static DependencyProperty TargetProperty = DependencyProperty.Register(
            "Target", typeof(DocumentElementEditContainer), typeof(RotateThumb));

        public DocumentElementEditContainer Target
        {
            get { return (DocumentElementEditContainer)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }
        #endregion
    }
}
