/*
 * Presents a straight line element as a box whose Width is the line's length, whose Height is its
 * stroke thickness and whose RotateAngle gives its direction. The geometry is a horizontal segment
 * through the box's vertical middle, and StartPoint and EndPoint rotate that segment's ends about
 * the box center into document coordinates. Setting either endpoint works backwards: it recomputes
 * Left, Top, Width and RotateAngle from the two points while _isUpdatingLayout holds back the base
 * size logic, then raises the layout notifications itself.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class LineViewModel : PathViewModel, ILineViewModel
    {
        public LineViewModel(LineElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Model = element;
            // Thickness follows Height from the start, and OnHeightChanged keeps the two in step
            // afterwards.
            StrokeThickness = this.Height;
        }

        private LineElement _Model;
        /// <summary>
        /// Gets the Model owned by this ViewModel.
        /// </summary>
        public LineElement Model
        {
            get { return _Model; }
            private set
            {
                if (object.Equals(_Model, value))
                    return;

                _Model = value;

                OnPropertyChanged("Model");
            }
        }


        //禁用等比缩放
        public override bool IsLockAspectRatioPropertyEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool IsAnyAngleRotateEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each height change copies Height into StrokeThickness, and the base StrokeThickness
        /// setter then rebuilds the dash pattern.
        /// </summary>
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            //有更新线粗的需求
            this.StrokeThickness = this.Height;
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
        }

        protected override void OnLayoutUpdated()
        {
            base.OnLayoutUpdated();
            // While IsEditing is true the endpoint notifications are skipped; otherwise every
            // layout update makes bindings re-read both points.
            if (IsEditing==true)
            { return; }
            this.OnPropertyChanged(() => this.StartPoint);
            this.OnPropertyChanged(() => this.EndPoint);
        }

        protected override Geometry GetGeometry()
        {
            LineGeometry geometry = new LineGeometry();
            geometry.StartPoint = new Point(0, this.Height / 2);
            // Example: a 100 x 2 box draws from (0,1) to (100,1).
            geometry.EndPoint = new Point(this.Width, this.Height / 2);

            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// 是否显示调整框，连线类将调整框禁用
        /// </summary>
        public bool ShowResizeBorder { get { return false; } }

        /// <summary>
        /// 起始点
        /// </summary>
        public System.Windows.Point StartPoint
        {
            get
            {
                // This is the left end of the middle line, rotated by -RotateAngle about the box
                // center; with Left 0, Top 0, Width 100, Height 2 and angle 0 it is (0,1).
                Point p = new Point(this.Left, this.Top+this.Height / 2);
                Point center = new Point(this.Left + this.Width / 2, this.Top + this.Height / 2);
                return Geometrys.PointUtil.Rotate(p, center, -RotateAngle);
            }
            set
            {
                //新值=旧值，return
                if (Point.Equals(this.StartPoint, value))
                    return;

                // With the flag set, the Width setter below only stores the value and skips
                // aspect-ratio coupling, change hooks and OnLayoutUpdated; the notifications are
                // raised by hand further down.
                _isUpdatingLayout = true;

                //新起始点
                Point p1 = value;
                //旧终点
                Point p2 = this.EndPoint;
                //旧右下点
                Point p3 = this.ActualRect.BottomRight;
                //新长度
                double newLength = (p2 - p1).Length;
                //中点
                Point oldCenter = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                //新起始点当计算left
                double newLeft = oldCenter.X - newLength / 2;
                //新起始点当计算top
                double newTop = oldCenter.Y - this.Height / 2;

                // The box is rebuilt unrotated around the midpoint of the new segment, and the
                // segment's direction becomes RotateAngle. Example: start (0,0), end (100,0) and
                // Height 2 give midpoint (50,0), Width 100, Left 0 and Top -1.
                this.Left = newLeft;
                this.Top = newTop;
                this.Width = newLength;
                //计算旋转角

                double angle = (-Vector.AngleBetween(p2 - p1, new Vector(1, 0)) + 360) % 360;
                //记录旋转角
                this.RotateAngle = angle;
                // The flag is cleared before the notifications so later size changes take the
                // normal path again.
                _isUpdatingLayout = false;
                //目的：刷新其他非布局属性
                this.OnPropertyChanged(() => this.Left);
                this.OnPropertyChanged(() => this.Top);
                this.OnPropertyChanged(() => this.Width);
                this.OnPropertyChanged(() => this.RotateAngle);
                this.OnPropertyChanged(() => this.Geometry);
                this.OnPropertyChanged(() => this.ActualRect);
                //同时刷新起点
                OnPropertyChanged("StartPoint");
            }
        }
        /// <summary>
        /// 终点
        /// </summary>
        public System.Windows.Point EndPoint
        {
            get
            {
                Point p = new Point(this.Left + this.Width, this.Top + this.Height/2);
                Point center = new Point(this.Left + this.Width / 2, this.Top + this.Height / 2);
                return Geometrys.PointUtil.Rotate(p, center, -RotateAngle);
            }
            set
            {
                //新值=旧值，return
                if (Point.Equals(this.EndPoint, value))
                    return;

                // Mirrors StartPoint: the old start point stays fixed and the box is rebuilt
                // around the segment to the new end.
                _isUpdatingLayout = true;
                //旧起点
                Point p3 = this.StartPoint;
                //新终点
                Point p4 = value;

                //新长度
                double newLength = (p4 - p3).Length;
                //中点
                Point oldCenter = new Point((p3.X + p4.X) / 2, (p3.Y + p4.Y) / 2);
                //新起始点当计算left
                double newLeft = oldCenter.X - newLength / 2;
                //新起始点当计算top
                double newTop = oldCenter.Y - this.Height / 2;

                this.Left = newLeft;
                this.Top = newTop;
                this.Width = newLength;

                // Negating AngleBetween(d, x-axis) gives the angle from the x-axis to d, and
                // adding 360 before the modulo maps it into 0 to 360. Example: d = (0,1) gives
                // AngleBetween -90, so the angle is 90; d = (0,-1) gives 270.
                double angle = (-Vector.AngleBetween(p4 - p3, new Vector(1, 0)) + 360) % 360;

                //记录旋转角
                this.RotateAngle = angle;
                _isUpdatingLayout = false;
                this.OnPropertyChanged(() => this.Left);
                this.OnPropertyChanged(() => this.Top);
                this.OnPropertyChanged(() => this.Width);
                this.OnPropertyChanged(() => this.RotateAngle);
                this.OnPropertyChanged(() => this.Geometry);
                this.OnPropertyChanged(() => this.ActualRect);
                //同时刷新终点
                OnPropertyChanged("EndPoint");
            }
        }

    }
}
