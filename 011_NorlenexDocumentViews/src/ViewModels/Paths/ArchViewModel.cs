/*
 * Turns the arc view model into a ring segment: an outer arc between StartAngle and EndAngle
 * joined to an inner arc whose radii are the outer radii times a clamped InnerScale. Angles are in
 * degrees, measured clockwise from straight up, because points are placed at centre + (r·sin,
 * −r·cos). EditPoint is a drag handle on the inner arc at the segment's middle angle, and setting
 * it computes InnerScale back from the point. InnerScale writes the model and raises Geometry, so
 * GetGeometry rebuilds the outline, and angle or size changes re-raise EditPoint so the handle
 * follows.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using norlenex.util;
using Norlenex.Document.Views.EditPointRules;
using Norlenex.Document.Views.Elements.Paths;
using System;
using System.Collections.Generic;


namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class ArchViewModel : ArcViewModel
    {
        public ArchViewModel(ArchElement archElement,DocumentViewModel parent):base(archElement,parent)
        {
            Model = archElement;
            SaveCurrentValues();
        }

        public new ArchElement  Model { get; protected set; }

        public double InnerScale
        {
            get => Model.InnerScale;
            set
            {
                if (Model.InnerScale != value)
                {
                    Model.InnerScale = value;
                    OnPropertyChanged("InnerScale");
                    OnPropertyChanged("Geometry");
                }
            }
        }

        public virtual double XInnerRadius
        {
            get =>XRadius * ActualInnerScale;
        }

        public virtual double YInnerRadius
        {
            get => YRadius * ActualInnerScale;
        }        

        /// <summary>
        /// Clamps the stored scale to 0..0.99 for drawing, so the inner radius never reaches the
        /// outer one. A stored 1.5 draws as 0.99 and −0.2 draws as 0, while InnerScale still
        /// returns the raw value.
        /// </summary>
        public virtual double ActualInnerScale
        {
            get
            {
                if (Model.InnerScale < 0)
                {
                    return 0;
                }
                if (Model.InnerScale > 0.99)
                {
                    return 0.99;
                }
                return Model.InnerScale;
            }
        }

        public virtual Point EditPoint
        {
            get
            {
                // Middle angle of the segment. When StartAngle > EndAngle the arc wraps through
                // 0°, and the plain average points the opposite way, so 180 is added: Start 300
                // and End 60 average to 180, which becomes 360, straight up.
                var agl = (StartAngle+EndAngle)/2;
                if (StartAngle > EndAngle)
                {
                    agl = 180+agl;
                }
                double a = agl * Math.PI / 180;
                Point p = new(Width / 2, Height / 2);
                return new Point(p.X + XInnerRadius * Math.Sin(a), p.Y - YInnerRadius * Math.Cos(a));
            }
            set
            {
                var agl = (StartAngle + EndAngle) / 2;
                if (StartAngle > EndAngle)
                {
                    agl = 180 + agl;
                }
                // Dividing Y by Height/ActualWidth squashes the ellipse into a circle of radius
                // Width/2, so a single length can be compared with xRadius. With a zero Width or
                // Height the ratio stays 1.
                double pointRatio = 1;
                double xRadius = Width/2;
                if(Height!=0&&Width != 0)
                {
                    pointRatio = Height/ActualWidth;
                }
                Point p2 = new(value.X,value.Y/pointRatio);
                Point p = new(Width / 2, Height / 2 / pointRatio);
                Vector v1 = p2 - p;
                Vector v2 = new(0, -1);
                // Projects the drag onto the middle-angle ray: the cosine of the angle between the
                // drag vector and that ray gives the part along it. With Width = Height =
                // ActualWidth = 100 and a middle angle of 0, dragging to (50, 20) gives v1 = (0,
                // −30), angle 0 and r = 30 / 50 = 0.6.
                var angle = -MathHelper.AngleBetween(v1,v2)-agl;
                var r = v1.Length* Math.Cos(angle * Math.PI / 180)/ xRadius;
                // A drag past the centre projects to a negative length and is held at 0.
                if (r < 0)
                {
                    r = 0;
                }
                InnerScale = r;
                OnPropertyChanged("EditPoint");
            }
        }


        protected override  void OnStartAngleChanged()
        {
            base.OnStartAngleChanged();
            OnPropertyChanged("EditPoint");
        }
        protected override void OnEndAngleChanged()
        {
            base.OnEndAngleChanged();
            OnPropertyChanged("EditPoint");
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged("EditPoint");
        }
        protected override List<EditPointRule> GetEditPointRules()
        {
            var list =  base.GetEditPointRules();
            list.Add(new EditPointRule(this,"EditPoint"));
            return list;
        }

        public override Dictionary<string, object?>? GetCurrentValues()
        {
            if(Model == null) { return null; }
            var v = base.GetCurrentValues();
            v["InnerScale"] = InnerScale;
            return v;
        }

        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            var figure = new PathFigure();
            figure.IsClosed = true;
            var arcAngle = EndAngle - StartAngle;
            // IsLargeArc follows the real clockwise sweep. A negative difference wraps, giving a
            // sweep of 360 + difference, which is over 180 when the difference is above −180. So
            // 90→0 gives −90 and a 270° sweep (large), and 300→60 gives −240 and a 120° sweep
            // (small).
            bool IsLargeArg = false;
            if (arcAngle>0)
            {
                IsLargeArg =arcAngle > 180;
            }
            else
            {
                IsLargeArg = arcAngle > -180;
            }      
            Point point = new(Width / 2, Height / 2);
            Point startPoint = new(point.X + XRadius * Math.Sin(StartAngleR), point.Y - YRadius * Math.Cos(StartAngleR));
            Point endPoint = new(point.X + XRadius * Math.Sin(EndAngleR), point.Y - YRadius * Math.Cos(EndAngleR));
            figure.StartPoint = startPoint;

            // Outline order: the outer arc runs clockwise from start to end, a line goes in to the
            // inner end point, and the inner arc runs counter-clockwise back to the inner start.
            // IsClosed then adds the last edge out to the outer start.
            ArcSegment arcOut = new ArcSegment
            {
                SweepDirection = SweepDirection.Clockwise,
                Size = new Size(XRadius, YRadius),
                Point = endPoint,
                IsLargeArc = IsLargeArg,
            };
            figure.Segments.Add(arcOut);

            double iXRadius = ActualInnerScale * Width / 2;
            double iYRadius = ActualInnerScale * Height / 2;

            Point innerStart = new Point(point.X + iXRadius * Math.Sin(StartAngleR), point.Y - iYRadius * Math.Cos(StartAngleR));
            Point innerEnd = new Point(point.X + iXRadius * Math.Sin(EndAngleR), point.Y - iYRadius * Math.Cos(EndAngleR));
            var lineInner = new LineSegment { Point = innerEnd };
            figure.Segments.Add(lineInner);
            ArcSegment arcInner = new()
            {
                SweepDirection = SweepDirection.CounterClockwise,
                Size = new Size(iXRadius, iYRadius),
                Point = innerStart,
                IsLargeArc = IsLargeArg,
            };
            figure.Segments.Add(arcInner);
            geometry.Figures.Add(figure);
            return geometry;


        }

        public override Cursor GetCursor()
        {
            // Only a difference of exactly 90 picks the quarter cursor; any other span, including
            // a wrapped one, gets the half cursor.
            if (EndAngle - StartAngle == 90)
            {
                return CursorFactory.GetImageCursor("Arch.Quarter");
            }
            return CursorFactory.GetImageCursor("Arch.Half");
        }
    }
}
