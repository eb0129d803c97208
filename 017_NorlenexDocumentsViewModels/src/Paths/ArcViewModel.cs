/*
 * Presents an elliptical arc element for editing. Angles on the ArcElement are degrees measured
 * clockwise from the top of the bounding box and are normalized on both read and write. From them
 * the view model derives radian forms, the two end points on the ellipse, and a WPF path geometry,
 * while dragging an end point turns a point back into an angle. Changes to an angle, the model or
 * the size raise notifications for each derived property, and two edit point rules expose the
 * start and end points as handles.
 */
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class ArcViewModel : PathViewModel
    {
        private ArcElement model;

        #region Constructors

        public ArcViewModel(ArcElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            this.Model = element;

            // The snapshot is taken only after Model is set, because GetCurrentValues returns null
            // while the model is missing.
            this.SaveCurrentValues();
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Radii are half the element's width and height, so the arc always follows the ellipse
        /// inscribed in the box.
        /// </summary>
        public virtual double XRadius
        {
            get
            {
                return this.Width / 2.0;
            }
        }
        public virtual double YRadius
        {
            get
            {
                return this.Height / 2.0;
            }
        }

        public virtual  double StartAngle
        {
            get
            {
                // Adding 360 before taking the remainder maps angles from -360 upward into 0 to
                // 360; for example, -90 reads as 270 and 450 reads as 90.
                double value = 360.0 + this.Model.StartAngle;
                double num = value % 360.0;
                return num;
            }
            set
            {
                // The comparison uses the raw value, and the stored value is normalized the same
                // way as in the getter; the three notifications after the block fire even when
                // nothing changed.
                if (this.Model.StartAngle != value)
                {
                    double num = 360.0 + value;
                    double num2 = num % 360.0;
                    this.Model.StartAngle = num2;
                    this.OnPropertyChanged(() => this.StartAngle);
                    OnStartAngleChanged();
                    this.OnPropertyChanged(() => this.Geometry);
                }
                OnPropertyChanged("StartAngleR");
                OnPropertyChanged("StartPoint");
                OnPropertyChanged("StartAngle");
            }
        }
        /// <summary>
        /// This is a hook for subclasses with values that depend on the angle; it is called after
        /// the new angle is stored and before Geometry is reported changed.
        /// </summary>
        protected virtual void OnStartAngleChanged()
        {

        }
        protected virtual void OnEndAngleChanged()
        {

        } 
        public double StartAngleR
        {
            get
            {
                return this.StartAngle * 3.1415926535897931 / 180.0;
            }
        }
        public double EndAngleR
        {
            get
            {
                return this.EndAngle * 3.1415926535897931 / 180.0;
            }
        }
        public virtual double EndAngle
        {
            get
            {
                double value = 360.0 + this.Model.EndAngle;
                double num = value % 360.0;
                return num;
            }
            set
            {
                if (this.Model.EndAngle != value)
                {
                    double num = 360.0 + value;
                    double num2 = num % 360.0;
                    this.Model.EndAngle = num2;
                    this.OnPropertyChanged(() => this.EndAngle);
                    OnEndAngleChanged();
                    this.OnPropertyChanged(() => this.Geometry);
                }
                OnPropertyChanged("EndAngleR");
                OnPropertyChanged("EndPoint");
                OnPropertyChanged("EndAngle");
            }
        }

        public Point StartPoint
        {
            get
            {
                Point center = new Point(this.Width / 2, this.Height / 2);
                // Sine gives x and negative cosine gives y because angles start at the top and y
                // grows downward: 0 degrees is the top center and 90 degrees is the right edge.
                return new Point(center.X + this.XRadius * Math.Sin(this.StartAngleR), center.Y - this.YRadius * Math.Cos(this.StartAngleR));
            }
            set
            {
                if (Point.Equals(this.StartPoint, value))
                {
                    return;
                }
                // Dividing y by height over width turns the ellipse into a circle of radius
                // ActualWidth / 2, so the angle can be measured around a center at (v, v).
                double ratio = this.ActualHeight / this.ActualWidth;
                Point pp = new Point(value.X, value.Y / ratio);
                double v = this.ActualWidth / 2.0;
                Point origin = new Point(v, v);
                Vector firstAtEnd = pp - origin;
                Vector secondAtEnd = new Vector(0.0, -1.0);
                // AngleBetween gives the signed angle from the point's direction to straight up;
                // negating it yields the clockwise angle from the top. For example, a point due
                // right gives -(-90) = 90.
                double a = -Vector.AngleBetween(firstAtEnd, secondAtEnd);
                this.StartAngle = a;
                OnPropertyChanged("StartPoint");
            }
        }
        public Point EndPoint
        {
            get
            {
                Point center = new Point(this.Width / 2, this.Height / 2);
                return new Point(center.X + this.XRadius * Math.Sin(this.EndAngleR), center.Y - this.YRadius * Math.Cos(this.EndAngleR));
            }
            set
            {
                if (Point.Equals(this.EndPoint, value))
                {
                    return;
                }
                double ratio = this.ActualHeight / this.ActualWidth;
                Point pp = new Point(value.X, value.Y / ratio);
                double v = this.ActualWidth / 2.0;
                Point origin = new Point(v, v);
                Vector firstAtEnd = pp - origin;
                Vector secondAtEnd = new Vector(0.0, -1.0);
                double a = -Vector.AngleBetween(firstAtEnd, secondAtEnd);
                EndAngle = a;
                OnPropertyChanged("EndPoint");
            }
        }

        #endregion

        /// <summary>
        /// A new model changes every angle-derived value, so each one is announced along with
        /// Model.
        /// </summary>
        public ArcElement Model
        {
            get
            {
                return this.model;
            }
            protected set
            {
                if (object.Equals(this.model, value))
                {
                    return;
                }
                this.model = value;
                OnPropertyChanged("StartAngle");
                OnPropertyChanged("StartAngleR");
                OnPropertyChanged("StartPoint");
                OnPropertyChanged("EndAngle");
                OnPropertyChanged("EndAngleR");
                OnPropertyChanged("EndPoint");
                OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Adds both normalized angles to the base snapshot, or returns null when no model is set.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }
            Dictionary<string, object> currentValues = base.GetCurrentValues();
            currentValues["StartAngle"] = StartAngle;
            currentValues["EndAngle"] = EndAngle;
            return currentValues;
        }
        protected override Geometry GetGeometry()
        {
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = new PathFigure() { IsClosed = false };
            Point center = new Point(this.Width / 2, this.Height / 2);
            Point p =new Point( center.X + this.XRadius * Math.Sin(this.StartAngleR), center.Y - this.YRadius * Math.Cos(this.StartAngleR));
            Point p1 = new Point(center.X + this.XRadius * Math.Sin(this.EndAngleR), center.Y - this.YRadius * Math.Cos(this.EndAngleR));

            figure.StartPoint = p;
            // A negative sweep means the clockwise path wraps through 0 degrees. Start 300 and end
            // 60 give -240, a clockwise run of 120 degrees, so a small arc; start 200 and end 100
            // give -100, a clockwise run of 260 degrees, so a large arc.
            double sweepDegree = this.EndAngle - this.StartAngle;
            bool isLargeArc = false;
            if (sweepDegree > 0)
            {
                isLargeArc = sweepDegree > 180;
            }
            else
            {
                isLargeArc = sweepDegree > -180;
            }
            // The segment always sweeps clockwise, matching the direction in which the angles are
            // measured.
            ArcSegment segment = new ArcSegment()
            {
                SweepDirection = SweepDirection.Clockwise,
                Size = new Size(XRadius, YRadius),
                Point = p1,
                IsLargeArc = isLargeArc,
            };
            figure.Segments.Add(segment);

            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// End points are computed from Width and Height, so a resize moves them.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            OnPropertyChanged(() => this.StartPoint);
            OnPropertyChanged(() => this.EndPoint);
        }
        /// <summary>
        /// There is one handle per end point, each bound by property name.
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            return new List<EditPointRule>() { new ArcEditPointRule(this, "StartPoint"), new ArcEditPointRule(this, "EndPoint") };
        }
    }
}
