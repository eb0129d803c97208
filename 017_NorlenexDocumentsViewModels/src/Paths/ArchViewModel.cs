/*
 * Extends the arc view model into a closed ring sector made of an outer arc, an inner arc scaled
 * by InnerScale, and the two radial edges joining them. The inner scale is clamped before use. An
 * extra edit point sits on the inner arc halfway between the start and end angles, and the base
 * class hooks for angle and size changes re-announce it. Snapshots of current values add the inner
 * scale to the base angles.
 */
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Norlenex.Documents.ViewModels.Paths
{
    public class ArchViewModel : ArcViewModel
    {
        private ArchElement model;

        #region Constructors

        public ArchViewModel(ArchElement archElement, DocumentViewModel parent)
            : base(archElement, parent)
        {
            // The base constructor has already run with the same element; any GetCurrentValues
            // call made during it sees this class's null Model and returns null, so the snapshot
            // is taken again here once the arch model is in place.
            this.Model = archElement;


            this.SaveCurrentValues();
        }
        #endregion

    

        /// <summary>
        /// Holds the element as ArchElement so InnerScale can be reached; the base class keeps the
        /// same object typed as ArcElement.
        /// </summary>
        public ArchElement Model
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
                OnPropertyChanged("InnerScale");
                OnPropertyChanged("ActualInnerScale");
                OnPropertyChanged("XInnerRadius");
                OnPropertyChanged("EditPoint");
                OnPropertyChanged("YInnerRadius");
                OnPropertyChanged("Model");
            }
        }
        public double InnerScale
        {
            get
            {
                return this.Model.InnerScale;
            }
            set
            {
                // Changing the scale reshapes the inner arc, so Geometry is announced as well.
                if (this.Model.InnerScale != value)
                {
                    this.Model.InnerScale = value;
                    this.OnPropertyChanged(() => this.InnerScale);
                    this.OnPropertyChanged(() => this.Geometry);
                }
                OnPropertyChanged("InnerScale");
            }
        }
        public virtual double XInnerRadius
        {
            get
            {
                return this.XRadius * this.ActualInnerScale;
            }
        }
        public virtual double YInnerRadius
        {
            get
            {
                return this.YRadius * this.ActualInnerScale;
            }
        }
        public virtual double ActualInnerScale
        {
            get
            {
                // The stored scale is clamped to 0 through 0.99 for drawing: -0.2 becomes 0 and
                // 1.5 becomes 0.99, so the inner arc never reaches the outer one.
                double num = this.Model.InnerScale;
                bool flag = num < 0.0;
                double result;
                if (flag)
                {
                    result = 0.0;
                }
                else
                {
                    bool flag2 = num > 0.99;
                    if (flag2)
                    {
                        result = 0.99;
                    }
                    else
                    {
                        result = num;
                    }
                }
                return result;
            }
        }
        public virtual Point EditPoint
        {
            get
            {
                // When start is greater than end, the arc wraps through 0 and the plain average
                // lies opposite the arc, so 180 is added. Start 300 and end 60 average 180, plus
                // 180 gives 360, the top, which is the middle of the clockwise run.
                double num = (this.StartAngle + this.EndAngle) / 2.0;
                bool flag = this.StartAngle > this.EndAngle;
                if (flag)
                {
                    num = 180.0 + num;
                }
                double d = num * 3.1415926535897931 / 180.0;
                Point point = new Point(this.Width / 2.0, this.Height / 2.0);
                // The handle sits on the inner ellipse, so dragging it relates to the inner scale
                // rather than to the outer radius.
                return new Point(point.X + this.XInnerRadius * Math.Sin(d), point.Y - this.YInnerRadius * Math.Cos(d));
            }
        }
        /// <summary>
        /// EditPoint depends on both angles and on the size, so each of these overrides
        /// re-announces it.
        /// </summary>
        protected override void OnStartAngleChanged()
        {
            base.OnStartAngleChanged();
            this.OnPropertyChanged(() => this.EditPoint);
        }

        protected override void OnEndAngleChanged()
        {
            base.OnEndAngleChanged();
            this.OnPropertyChanged(() => this.EditPoint);
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => this.EditPoint);
        }
    
        /// <summary>
        /// Keeps the start and end handles from the base class and adds the inner-scale handle.
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            List<EditPointRule> rules = base.GetEditPointRules();
            rules.Add(new ArchInnerEditPoint(this, "EditPoint"));
            return rules;
        }

        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }
            Dictionary<string, object> currentValues = base.GetCurrentValues();
            currentValues["InnerScale"] = InnerScale;
            return currentValues;
        }

        protected override Geometry GetGeometry()
        {
            var geometry = new PathGeometry();
            var figure = new PathFigure() { IsClosed = true };
            // The same large-arc rule as the plain arc is used for both arcs, so the inner arc
            // bends the same way as the outer one.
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
            Point center = new Point(this.Width / 2, this.Height / 2);
            Point p = new Point(center.X + this.XRadius * Math.Sin(this.StartAngleR), center.Y - this.YRadius * Math.Cos(this.StartAngleR));
            Point p1 = new Point(center.X + this.XRadius * Math.Sin(this.EndAngleR), center.Y - this.YRadius * Math.Cos(this.EndAngleR));

            figure.StartPoint = p;
            ArcSegment segment = new ArcSegment()
            {
                SweepDirection = SweepDirection.Clockwise,
                Size = new Size(XRadius, YRadius),
                Point = p1,
                IsLargeArc = isLargeArc,
            };
            figure.Segments.Add(segment);


            // These equal XInnerRadius and YInnerRadius: the clamped scale times half the width
            // and height.
            var innerXR = this.ActualInnerScale * this.Width / 2;
            var innerYR = this.ActualInnerScale * this.Height / 2;

            Point p1_0 = new Point(center.X + innerXR * Math.Sin(this.StartAngleR), center.Y - innerYR * Math.Cos(this.StartAngleR));
            Point p1_1 = new Point(center.X + innerXR * Math.Sin(this.EndAngleR), center.Y - innerYR * Math.Cos(this.EndAngleR));
            // The path runs as an outer arc clockwise from start to end, then a straight line in
            // to the inner end point, then an inner arc counterclockwise back to the inner start
            // point; IsClosed then draws the last radial edge back to the outer start.
            var seg_ = new LineSegment()
            {
                Point = p1_1,
            };
            figure.Segments.Add(seg_);
            figure.Segments.Add(new ArcSegment()
            {
                SweepDirection = SweepDirection.Counterclockwise,
                Size = new Size(innerXR, innerYR),
                Point = p1_0,
                IsLargeArc = isLargeArc,
            });

            geometry.Figures.Add(figure);
            return geometry;

        }
    }
}
