/*
 * Presents a plain line element as a box whose width is the line length, whose height is the
 * stroke thickness and whose RotateAngle gives the direction. StartPoint and EndPoint convert
 * between that rotated box and the two endpoints in document coordinates. Reading one rotates the
 * box's mid-left or mid-right point about its centre, and writing one rebuilds Left, Top, Width
 * and RotateAngle from the pair.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Norlenex.Document.Views.Elements.Paths;
using norlenex.util;
using Avalonia.Input;
using Norlenex.Document.Views.EditPointRules;
using Geometrys;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Paths;


namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class LineViewModel : PathViewModel, ILineViewModel
    {

        public LineViewModel(LineElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            // The stroke thickness follows the box height here and on every height change, so the
            // geometry itself carries no thickness.
            StrokeThickness = Height;
        }

        public LineElement Model { get; private set; }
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
        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            StrokeThickness = Height;
        }
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
        }
        protected override void OnLayoutUpdated()
        {
            base.OnLayoutUpdated();
            // While IsEditing is set, the endpoint notices are skipped. Otherwise both endpoints
            // are re-announced, because they are derived from the layout.
            if (IsEditing)
            {
                return;
            }
            OnPropertyChanged(nameof(StartPoint));
            OnPropertyChanged(nameof(EndPoint));
        }

        /// <summary>
        /// 获取图形
        /// </summary>
        /// <returns></returns>
        protected override Geometry GetGeometry()
        {
            // A horizontal line through the middle of the box; the geometry is unrotated, and
            // StartPoint and EndPoint account for RotateAngle.
            return new LineGeometry()
            {
                StartPoint = new Point(0, Height / 2),
                EndPoint = new Point(Width, Height / 2)
            };
        }
        public bool ShowResizeBorder
        {
            get
            {
                return false;
            }
        }
        public Point StartPoint
        {
            get
            {
                // With Left 10, Top 20, Width 100, Height 4 and RotateAngle 0, this is (10, 22)
                // around the centre (60, 22), and the rotation leaves it there.
                Point startPoint = new Point(Left, Top + Height / 2);
                Point center = new Point(Left + Width / 2, Top + Height / 2);
                return Geometrys.PointUtil.Rotate(startPoint, center, -RotateAngle);
            }
            set
            {
                // The flag stays set while Left, Top, Width and RotateAngle are written one by
                // one. The change notices are raised only after it is cleared.
                _isUpdatingLayout = true;
                Point startPoint = value;
                // The other endpoint is read before any property changes, so it reflects the old
                // layout and stays fixed.
                Point endPoint = EndPoint;
                Point bottomRight = ActualRect.BottomRight;

                double length = ((Vector)(endPoint - startPoint)).Length;

                Point center = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                // Example: start (0, 0) and end (100, 100) give a length of about 141.42 and a
                // centre of (50, 50). So Left is about -20.71, Top is 50 minus half the height,
                // and Height itself is kept.
                double left = center.X - (length / 2);
                double top = center.Y - Height / 2;
                Left = left;
                Top = top;
                Width = length;

                double angle = - MathHelper.AngleBetween(endPoint - startPoint, new Vector(1, 0));
                // Folds a negative angle into the 0 to 360 range, so -45 becomes 315.
                double angle1 = (angle + 360) % 360;
                RotateAngle = angle1;
                _isUpdatingLayout = false;
                OnPropertyChanged(nameof(Left));
                OnPropertyChanged(nameof(Top));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(RotateAngle));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(ActualRect));
            }
        }

        public Point EndPoint
        {
            get
            {
                Point endPoint = new Point(Left + Width, Top + Height / 2);
                Point center = new Point(Left + Width / 2, Top + Height / 2);
                return Geometrys.PointUtil.Rotate(endPoint, center, -RotateAngle);
            }
            set
            {
                _isUpdatingLayout = true;
                // Mirror of the StartPoint setter, with the start point held at its current
                // position.
                Point startPoint = StartPoint;
                Point endPoint = value;
                double length = ((Vector)(endPoint - startPoint)).Length;

                Point center = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                double left = center.X - (length / 2);
                double top = center.Y - Height / 2;
                Left = left;
                Top = top;
                Width = length;

                double angle = - MathHelper.AngleBetween(endPoint - startPoint, new Vector(1, 0));
                double angle1 = (angle + 360) % 360;
                RotateAngle = angle1;
                _isUpdatingLayout = false;
                OnPropertyChanged(nameof(Left));
                OnPropertyChanged(nameof(Top));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(RotateAngle));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(ActualRect));
            }
        }

    }
}
