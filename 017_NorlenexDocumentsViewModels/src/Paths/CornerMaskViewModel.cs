/*
 * Presents a corner-mask element as an editable rectangle whose four corners are cut or curved by
 * a single radius stored on the model. The radius comes in three ways: from the CornerRadius
 * setter, from the draggable EditPoint, or as a default set while the shape is being drawn. Only
 * EditPoint clamps it on the way in. DisplayCornerRadius clamps it again on every read, against
 * the size and the stroke. GetGeometry and Clip rebuild their shapes from DisplayCornerRadius and
 * CornerType on each call, and the setters raise notifications for Geometry, Clip and EditPoint so
 * bindings re-read them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// Extends the rectangle base with a corner radius and a corner style read from the
    /// CornerMaskElement; the inherited Width and Height bound every corner computation.
    /// </summary>
    public class CornerMaskViewModel : RectangleViewModel
    {

        /// <summary>
        /// Model is null until this body assigns it, and GetCurrentValues returns null in that
        /// state; SaveCurrentValues runs only after the assignment.
        /// </summary>
        public CornerMaskViewModel(CornerMaskElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            //初始化你的ViewModel成员属性
            Model = element;
            this.SaveCurrentValues();
        }

        /// <summary>
        /// Typed reference to the same element passed to the base constructor; every radius and
        /// corner-type read or write in this class goes through it.
        /// </summary>
        private CornerMaskElement _model;
        public CornerMaskElement Model
        {
            get { return _model; }
            // An equal element is ignored; otherwise the element is swapped and every property
            // computed from it is notified, then Model itself.
            protected set
            {
                if (object.Equals(_model, value))
                {
                    return;
                }
                _model = value;
                this.OnPropertyChanged("DisplayCornerRadius");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("Clip");
                this.OnPropertyChanged("CornerType");

                this.OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Handle for the radius: X is the clamped display radius and Y is always 0, so the handle
        /// sits on the top edge at that distance from the left.
        /// </summary>
        public Point EditPoint
        {
            get
            {
                return new Point(this.DisplayCornerRadius, 0);
            }
            set
            {
                // Compares against the displayed, clamped position, so a drag to the current X is
                // ignored even if the stored radius differs.
                if (Point.Equals(this.EditPoint, value))
                {
                    return;
                }
                // Only X is used and the dragged Y is discarded. The radius is clamped to 0
                // through half the shorter side: Width 100 and Height 60 give a maximum of 30, so
                // X 45 stores 30 and X -5 stores 0.
                var cornerRadius = value.X;
                if (cornerRadius < 0)
                {
                    cornerRadius = 0;
                }
                var max = Math.Min(this.Width, this.Height) / 2;
                if (cornerRadius > max)
                {
                    cornerRadius = max;
                }
                // Writes the model directly rather than going through the CornerRadius setter, so
                // the dependent notifications are raised here.
                this.Model.CornerRadius = cornerRadius;

                this.OnPropertyChanged(() => this.EditPoint);
                this.OnPropertyChanged(() => this.Geometry);
                this.OnPropertyChanged(() => this.Clip);
                this.OnPropertyChanged(() => this.CornerRadius);
                this.OnPropertyChanged("EditPoint");
            }
        }

        /// <summary>
        /// When the width changes, it is written to the model, the dash pattern is refreshed, and
        /// Geometry and EditPoint are notified, because DisplayCornerRadius subtracts half the
        /// stroke.
        /// </summary>
        public override double StrokeThickness
        {
            get
            {
                return base.StrokeThickness;
            }
            set
            {
                if (this.StrokeThickness != value)
                {
                    this.Model.StrokeThickness = value;
                    this.OnPropertyChanged(() => this.StrokeThickness);
                    this.UpdateStrokeDash();
                    this.OnPropertyChanged(() => this.Geometry);
                    this.OnPropertyChanged(() => this.EditPoint);
                }
                // These four notifications are raised on every set, including when the value is
                // unchanged.
                this.OnPropertyChanged("DisplayCornerRadius");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("Clip");
                this.OnPropertyChanged("StrokeThickness");
            }
        }

        /// <summary>
        /// Radius actually drawn: the stored radius clamped to at most half the shorter side minus
        /// half the stroke, and to at least 0.
        /// </summary>
        public override double DisplayCornerRadius
        {
            get
            {
                var maxCornerRadius = Math.Min(this.Width, this.Height) / 2 - this.StrokeThickness / 2;//缩短StrokeThickness/2使拐角处刚好为StrokeThickness
                // Width 100, Height 60 and stroke 4 give 30 - 2 = 28, so a stored 35 reads as 28.
                // The limit never drops below the stroke width: a 6 by 6 shape with stroke 4 gives
                // 3 - 2 = 1, which is raised to 4.
                if (maxCornerRadius < this.StrokeThickness)
                {
                    maxCornerRadius = this.StrokeThickness;
                }
                // Only the limit is rounded to one decimal; a stored radius below the limit is
                // returned unrounded.
                maxCornerRadius = Math.Round(maxCornerRadius, 1);
                if (this.Model.CornerRadius > maxCornerRadius)
                {
                    return maxCornerRadius;
                }
                // Negative stored values, which the unclamped CornerRadius setter can store, read
                // as 0.
                if (this.Model.CornerRadius < 0)
                {
                    return 0;
                }
                return this.Model.CornerRadius;
            }
        }

        /// <summary>
        /// Stores the value on the model without clamping; clamping happens only when
        /// DisplayCornerRadius reads it.
        /// </summary>
        public override double CornerRadius
        {
            get
            {
                return base.CornerRadius;
            }
            set
            {
                if (this.Model.CornerRadius != value)
                {
                    this.Model.CornerRadius = value;
                    this.OnPropertyChanged(() => this.CornerRadius);
                    this.OnPropertyChanged(() => this.DisplayCornerRadius);

                    this.OnPropertyChanged(() => this.Geometry);
                    this.OnPropertyChanged(() => this.Clip);
                    this.OnPropertyChanged(() => this.EditPoint);
                }
                // Raised on every set, even when the stored value did not change.
                this.OnPropertyChanged("CornerRadius");
            }
        }

        /// <summary>
        /// The style lives on the model; a change invalidates Geometry and Clip, because both
        /// branch on it.
        /// </summary>
        public override CornerType CornerType
        {
            get
            {
                return this.Model.CornerType;
            }
            set
            {
                if (this.Model.CornerType != value)
                {
                    this.Model.CornerType = value;
                    this.OnPropertyChanged(() => this.CornerType);

                    this.OnPropertyChanged(() => this.Geometry);
                    this.OnPropertyChanged(() => this.Clip);
                }
                // Raised whether or not the style changed.
                this.OnPropertyChanged("Clip");
                this.OnPropertyChanged("CornerType");
            }
        }


        /// <summary>
        /// After the base handles the resize, EditPoint is notified because its X depends on Width
        /// and Height through DisplayCornerRadius.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => this.EditPoint);
            // While the shape is still being drawn, the radius follows the size as a quarter of
            // the shorter side, rounded to one decimal: 100 by 60 gives 15, and 50 by 90 gives
            // 12.5.
            if (this.IsDrawing)
            {
                this.CornerRadius = Math.Round(Math.Min(this.Width, this.Height) / 4, 1);
            }
        }

        /// <summary>
        /// Guards the window before the constructor assigns Model by returning null instead of the
        /// base values.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (this.Model == null)
            {
                return null;
            }
            return base.GetCurrentValues();
        }

        /// <summary>
        /// A single edit rule is tied to the EditPoint property by a name string, so that string
        /// has to match the property name exactly.
        /// </summary>
        protected override List<EditPointRule> GetEditPointRules()
        {
            var rules = new List<EditPointRule>();
            rules.Add(new TopEditPointRule(this, "EditPoint"));
            return rules;
        }

        #region 重写基类方法

        /// <summary>
        /// Builds the visible stroke path from DisplayCornerRadius and CornerType. With a positive
        /// radius it is four separate open figures, one per corner, each reaching cornerRadius
        /// along both edges, with nothing drawn along the sides between them.
        /// </summary>
        protected override System.Windows.Media.Geometry GetGeometry()
        {
            // 获取拐角半径
            var cornerRadius = this.DisplayCornerRadius;

            // 生成Geometry对象
            var geometry = new PathGeometry();
            // A radius of 0 or less falls through to the closed full-rectangle outline below.
            if (cornerRadius > 0)
            {
                // Line: each corner is two straight legs of length cornerRadius meeting at the
                // rectangle corner, an L shape.
                if (this.CornerType == CornerType.Line)
                {
                    var figure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure1.Segments.Add(new LineSegment { Point = new Point(0, 0) });
                    figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                    var figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width - cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment { Point = new Point(this.Width, 0) });
                    figure2.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                    var figure3 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width, this.Height - cornerRadius) };
                    figure3.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height) });
                    figure3.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                    var figure4 = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, this.Height) };
                    figure4.Segments.Add(new LineSegment { Point = new Point(0, this.Height) });
                    figure4.Segments.Add(new LineSegment { Point = new Point(0, this.Height - cornerRadius) });
                    geometry.Figures.Add(figure1);
                    geometry.Figures.Add(figure2);
                    geometry.Figures.Add(figure3);
                    geometry.Figures.Add(figure4);
                }
                else if (this.CornerType == CornerType.Bevel)
                {
                    // Bevel: one diagonal per corner, from the point on one edge to the point on
                    // the next, cutting the corner off.
                    var figure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                    var figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width - cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                    var figure3 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width, this.Height - cornerRadius) };
                    figure3.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                    var figure4 = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, this.Height) };
                    figure4.Segments.Add(new LineSegment { Point = new Point(0, this.Height - cornerRadius) });
                    geometry.Figures.Add(figure1);
                    geometry.Figures.Add(figure2);
                    geometry.Figures.Add(figure3);
                    geometry.Figures.Add(figure4);
                }
                else if (this.CornerType == CornerType.Chamfer)
                {
                    // Chamfer: two legs meet at the inward point cornerRadius in from both edges,
                    // forming a square notch.
                    var figure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, cornerRadius) });
                    figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                    var figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width - cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, cornerRadius) });
                    figure2.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                    var figure3 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width, this.Height - cornerRadius) };
                    figure3.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height - cornerRadius) });
                    figure3.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                    var figure4 = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, this.Height) };
                    figure4.Segments.Add(new LineSegment { Point = new Point(cornerRadius, this.Height - cornerRadius) });
                    figure4.Segments.Add(new LineSegment { Point = new Point(0, this.Height - cornerRadius) });
                    geometry.Figures.Add(figure1);
                    geometry.Figures.Add(figure2);
                    geometry.Figures.Add(figure3);
                    geometry.Figures.Add(figure4);
                }
                else if (this.CornerType == CornerType.Inverse)
                {
                    // Inverse: counterclockwise arcs of radius cornerRadius centred on the
                    // rectangle corner itself, so each curve bows inward.
                    var figure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure1.Segments.Add(new ArcSegment { Point = new Point(cornerRadius, 0), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    var figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width - cornerRadius, 0) };
                    figure2.Segments.Add(new ArcSegment { Point = new Point(this.Width, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    var figure3 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width, this.Height - cornerRadius) };
                    figure3.Segments.Add(new ArcSegment { Point = new Point(this.Width - cornerRadius, this.Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    var figure4 = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, this.Height) };
                    figure4.Segments.Add(new ArcSegment { Point = new Point(0, this.Height - cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    geometry.Figures.Add(figure1);
                    geometry.Figures.Add(figure2);
                    geometry.Figures.Add(figure3);
                    geometry.Figures.Add(figure4);
                }
                else
                {
                    // Arc and any other style: clockwise arcs centred cornerRadius inside each
                    // corner, which gives ordinary rounded corners.
                    var figure1 = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure1.Segments.Add(new ArcSegment { Point = new Point(cornerRadius, 0), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    var figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width - cornerRadius, 0) };
                    figure2.Segments.Add(new ArcSegment { Point = new Point(this.Width, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    var figure3 = new PathFigure() { IsClosed = false, StartPoint = new Point(this.Width, this.Height - cornerRadius) };
                    figure3.Segments.Add(new ArcSegment { Point = new Point(this.Width - cornerRadius, this.Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    var figure4 = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, this.Height) };
                    figure4.Segments.Add(new ArcSegment { Point = new Point(0, this.Height - cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    geometry.Figures.Add(figure1);
                    geometry.Figures.Add(figure2);
                    geometry.Figures.Add(figure3);
                    geometry.Figures.Add(figure4);
                }
            }
            else
            {
                // A radius of zero or less gives one closed rectangle.
                var figure = new PathFigure() { IsClosed = true };
                geometry.Figures.Add(figure);
                figure.StartPoint = new Point(0, 0);
                figure.Segments.Add(new LineSegment { Point = new Point(this.Width, 0) });
                figure.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height) });
                figure.Segments.Add(new LineSegment { Point = new Point(0, this.Height) });
            }
            // Frozen so the returned geometry cannot be modified; a fresh one is built on every
            // call.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Every instance returns the same static list of five styles, so any change to it affects
        /// all corner masks.
        /// </summary>
        public override List<CornerType> CornerTypes
        {
            get { return _conerTypes; }
        }

        static List<CornerType> _conerTypes = new List<CornerType>
        {
            CornerType.Line,
            CornerType.Arc,
            CornerType.Inverse,
            CornerType.Bevel,
            CornerType.Chamfer,
        };

        /// <summary>
        /// Closed outline of the area the mask keeps, rebuilt on each read. Unlike GetGeometry it
        /// is a single figure, traced from the lower left along the bottom, up the right side,
        /// across the top and down the left side.
        /// </summary>
        public override System.Windows.Media.Geometry Clip
        {
            get
            {
                // 获取拐角半径
                var cornerRadius = this.DisplayCornerRadius;

                // 生成Geometry对象
                var geometry = new PathGeometry();
                if (cornerRadius > 0)
                {
                    // Line keeps square corners, so the clip is the full rectangle.
                    if (this.CornerType == CornerType.Line)
                    {
                        var figure1 = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure1);
                        figure1.StartPoint = new Point(0, 0);
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, 0) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(0, this.Height) });
                    }
                    else if (this.CornerType == CornerType.Bevel)
                    {
                        // Bevel: an octagon with each corner cut by a diagonal.
                        var figure1 = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure1);
                        figure1.StartPoint = new Point(0, this.Height - cornerRadius);
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, this.Height) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height - cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, 0) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(0, cornerRadius) });
                    }
                    else if (this.CornerType == CornerType.Chamfer)
                    {
                        // Chamfer: a twelve-vertex outline with a cornerRadius square notch taken
                        // from each corner.
                        var figure1 = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure1);
                        figure1.StartPoint = new Point(0, this.Height - cornerRadius);
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, this.Height - cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, this.Height) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height - cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height - cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, 0) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, cornerRadius) });
                        figure1.Segments.Add(new LineSegment { Point = new Point(0, cornerRadius) });
                    }
                    else if (this.CornerType == CornerType.Inverse)
                    {
                        // This outline runs the opposite way round from the corner figures in
                        // GetGeometry, so the sweep directions swap: clockwise here produces the
                        // inward curves of Inverse.
                        var figure1 = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure1);
                        figure1.StartPoint = new Point(0, this.Height - cornerRadius);
                        figure1.Segments.Add(new ArcSegment { Point = new Point(cornerRadius, this.Height), SweepDirection = SweepDirection.Clockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(this.Width, this.Height - cornerRadius), SweepDirection = SweepDirection.Clockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(this.Width - cornerRadius, 0), SweepDirection = SweepDirection.Clockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(0, cornerRadius), SweepDirection = SweepDirection.Clockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                    }
                    else
                    {
                        // Counterclockwise here produces rounded corners for Arc and any other
                        // style.
                        var figure1 = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure1);
                        figure1.StartPoint = new Point(0, this.Height - cornerRadius);
                        figure1.Segments.Add(new ArcSegment { Point = new Point(cornerRadius, this.Height), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width - cornerRadius, this.Height) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(this.Width, this.Height - cornerRadius), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(this.Width, cornerRadius) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(this.Width - cornerRadius, 0), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                        figure1.Segments.Add(new LineSegment { Point = new Point(cornerRadius, 0) });
                        figure1.Segments.Add(new ArcSegment { Point = new Point(0, cornerRadius), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false });
                    }
                }
                else
                {
                    // A radius of zero or less clips to the plain rectangle.
                    var figure = new PathFigure() { IsClosed = true };
                    geometry.Figures.Add(figure);
                    figure.StartPoint = new Point(0, 0);
                    figure.Segments.Add(new LineSegment { Point = new Point(this.Width, 0) });
                    figure.Segments.Add(new LineSegment { Point = new Point(this.Width, this.Height) });
                    figure.Segments.Add(new LineSegment { Point = new Point(0, this.Height) });
                }
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>
        /// The cursor is looked up by the fixed key "CornerMask".
        /// </summary>
        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("CornerMask");
        }

        #endregion
    }
}
