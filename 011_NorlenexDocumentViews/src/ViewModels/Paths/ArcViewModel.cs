/*
 * Keeps an arc's start and end angles in degrees on its ArcElement, normalizes them into 0–360,
 * and places them on the ellipse inscribed in the element's box. Angle 0 is the top center, and
 * angles grow clockwise: x = centerX + XRadius·sin, y = centerY − YRadius·cos. Geometry is one
 * open figure holding a clockwise arc segment from the start point to the end point. Two
 * ArcEditPointRules drag StartPoint and EndPoint, whose setters turn a point back into an angle;
 * size changes re-announce both points.
 */
using norlenex.util;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using System;
using System.Collections.Generic;
using System.Resources;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 弧线ViewModel
    /// </summary>
    public class ArcViewModel : PathViewModel
    {
        public ArcViewModel(ArcElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Model must be set before saving values, because GetCurrentValues here returns null
            // while Model is null.
            Model = element;
            SaveCurrentValues();
        }

        public virtual double XRadius { get => Width / 2.0; }

        public virtual double YRadius { get => Height / 2.0; }

        /// <summary>
        /// 起始角度
        /// </summary>
        public virtual double StartAngle
        {
            // Adding 360 before the modulo maps -30 to 330 and 400 to 40; the result lies in 0–360
            // for stored values from -360 upward.
            get { return (360 + Model.StartAngle) % 360; }

            set
            {
                if (Model.StartAngle != value)
                {
                    // Each change raises notices for the angle and Geometry, with the overridable
                    // hook called between them.
                    Model.StartAngle = (360 + value) % 360;
                    OnPropertyChanged(nameof(StartAngle));
                    OnStartAngleChanged();
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        protected virtual void OnStartAngleChanged()
        {

        }

        protected virtual void OnEndAngleChanged()
        {

        }

        /// <summary>
        /// (弧度)起始角度
        /// </summary>
        public double StartAngleR
        {
            get { return StartAngle * Math.PI / 180.0; }
        }


        /// <summary>
        /// (弧度)终止角度
        /// </summary>
        public double EndAngleR
        {
            get { return EndAngle * Math.PI / 180; }
        }

        /// <summary>
        /// 终止角度
        /// </summary>
        public virtual double EndAngle
        {
            get { return (360 + Model.EndAngle) % 360; }

            set
            {
                if (Model.EndAngle != value)
                {
                    Model.EndAngle = (360 + value) % 360;
                    OnPropertyChanged(nameof(EndAngle));
                    OnEndAngleChanged();
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        /// <summary>
        /// 起始点
        /// </summary>
        public Avalonia.Point StartPoint
        {
            get
            {
                // Example: Width 100, Height 50, StartAngle 90 gives center (50,25) and point
                // (50+50·1, 25−25·0) = (100,25), the right middle of the box.
                var center = new Avalonia.Point(Width / 2, Height / 2);
                //重新计算坐标
                double x = center.X + XRadius * Math.Sin(StartAngleR);
                double y = center.Y - YRadius * Math.Cos(StartAngleR);
                return new Avalonia.Point(x, y);
            }
            set
            {
                // Dividing Y by the height/width ratio stretches the ellipse into a circle of
                // diameter ActualWidth, so the center is (ActualWidth/2, ActualWidth/2).
                double my = ActualHeight / ActualWidth;
                Avalonia.Point temp2 = new Avalonia.Point(value.X, value.Y / my);
                double centerv = ActualWidth / 2;
                Avalonia.Point temp = new Avalonia.Point(centerv, centerv);
                Avalonia.Point temp1 = temp2 - temp;
                Avalonia.Vector ct = new Avalonia.Vector(0, -1);
                // The angle comes from the negated result of MathHelper.AngleBetween, taken
                // between the offset from the center and the upward vector (0,-1); the StartAngle
                // setter then normalizes it.
                double cct = -MathHelper.AngleBetween(temp1, ct);
                StartAngle = cct;
            }
        }


        /// <summary>
        /// 终止点
        /// </summary>
        public Avalonia.Point EndPoint
        {
            get
            {
                var center = new Avalonia.Point(Width / 2, Height / 2);
                //重新计算坐标
                double x = center.X + XRadius * Math.Sin(EndAngleR);
                double y = center.Y - YRadius * Math.Cos(EndAngleR);
                return new Avalonia.Point(x, y);
            }
            set
            {
                // Uses the same circle mapping as the StartPoint setter, but writes EndAngle.
                double my = ActualHeight / ActualWidth;
                Avalonia.Point temp2 = new Avalonia.Point(value.X, value.Y / my);
                double centerv = ActualWidth / 2;
                Avalonia.Point temp = new Avalonia.Point(centerv, centerv);
                Avalonia.Point temp1 =  temp2  - temp;
                Avalonia.Vector ct = new Avalonia.Vector(0, -1);
                double cct = -MathHelper.AngleBetween(temp1, ct);
                EndAngle = cct;
            }
        }

        public ArcElement Model
        {
            get;
            protected set;
        }

        public override Dictionary<string, object>? GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }
            var values = base.GetCurrentValues();

            values["StartAngle"] = StartAngle;
            values["EndAngle"] = EndAngle;

            return values;
        }

        protected override Avalonia.Media.Geometry GetGeometry()
        {

            //计算起始点，终止点
            var pathGeometry = new Avalonia.Media.PathGeometry();
            var pathFigure = new Avalonia.Media.PathFigure();
            pathFigure.IsClosed = false;
            var center = new Avalonia.Point(Width / 2, Height / 2);
            Avalonia.Point startPoint = new Avalonia.Point(center.X + XRadius * Math.Sin(StartAngleR), center.Y - YRadius * Math.Cos(StartAngleR));
            Avalonia.Point endPoint = new Avalonia.Point(center.X + XRadius * Math.Sin(EndAngleR), center.Y - YRadius * Math.Cos(EndAngleR));
            pathFigure.StartPoint = startPoint;
            // The sweep always runs clockwise, so the large-arc flag follows the clockwise
            // distance. Example: start 30, end 300 gives 270, so the arc is large; start 200, end
            // 100 gives -100, which is above -180, so the arc is large, because the clockwise
            // sweep from 200 to 100 covers 260 degrees.
            double angle = EndAngle - StartAngle;
            bool isLargeArc = false;
            if (angle > 0)
            {
                isLargeArc = angle > 180;
            }
            else
            {
                isLargeArc = angle > - 180;
            }
            var arcSegment = new Avalonia.Media.ArcSegment()
            {
                SweepDirection = Avalonia.Media.SweepDirection.Clockwise,
                Size = new Avalonia.Size(XRadius, YRadius),
                Point = endPoint,
                IsLargeArc = isLargeArc
            };

            pathFigure.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // The points depend on Width and Height, so bindings to them are refreshed here.
            OnPropertyChanged(nameof(StartPoint));
            OnPropertyChanged(nameof(EndPoint));
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>()
            {
                new ArcEditPointRule(this, nameof(StartPoint)),
                new ArcEditPointRule(this, nameof(EndPoint)),
            };
        }

        public override Avalonia.Input.Cursor GetCursor()
        {

            // Only an exact 90-degree clockwise difference picks the quarter cursor; every other
            // arc gets the half cursor.
            if (EndAngle - StartAngle == 90)
            {
                return CursorFactory.GetImageCursor("Arc.Quarter"); ;
            }
            else
            {
                return CursorFactory.GetImageCursor("Arc.Half"); ;
            }
        }
    }
}
