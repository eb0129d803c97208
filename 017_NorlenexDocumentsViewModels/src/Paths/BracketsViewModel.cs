/*
 * Presents a bracket-pair shape as a view model over a BracketsElement, built on the rectangle
 * view model so that the shape's box comes from Width and Height. The element's CornerRadius is
 * the one stored corner parameter. DisplayCornerRadius clamps it against the box size and
 * StrokeThickness, and both GetGeometry and Clip read that clamped value together with CornerType
 * to build frozen PathGeometry objects. A single edit handle maps its horizontal position onto
 * CornerRadius through EditPoint. Setters that change the radius, stroke or corner style raise
 * change notifications for the geometry, clip and handle so bound views read them again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Norlenex.Documents.Elements.Operations;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Tools;
using Norlenex.Documents.ViewModels.EditPointRules;
using Norlenex.Documents.ViewModels.Operations;
using System.Windows.Media;
using Utils.WpfDesign;
using Geometrys;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// The drawn shape depends only on Width, Height, StrokeThickness, CornerType and
    /// Model.CornerRadius. Clip builds a new geometry on each read, so it relies on the
    /// notifications raised by the setters to be refreshed.
    /// </summary>
    public class BracketsViewModel : RectangleViewModel
    {
        public BracketsViewModel(BracketsElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            // Model is assigned only after the base constructor has returned, so code running
            // inside that constructor still sees a null Model. SaveCurrentValues is called
            // afterwards, so it runs with Model set.
            this.Model = element;
            this.SaveCurrentValues();
        }

        private BracketsElement model;
        /// <summary>
        /// A different element changes every value derived from it, so radius, handle, clip and
        /// corner style are all announced. Assigning the same or an equal instance does nothing.
        /// </summary>
        public BracketsElement Model
        {
            get { return this.model; }
            protected set
            {
                if (object.Equals(this.model, value))
                {
                    return;
                }
                this.model = value;
                this.OnPropertyChanged("DisplayCornerRadius");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("Clip");
                this.OnPropertyChanged("CornerType");
                this.OnPropertyChanged("Model");
            }
        }
      
        /// <summary>
        /// The handle sits on the top edge at x = DisplayCornerRadius, so it shows the clamped
        /// radius rather than the raw stored one.
        /// </summary>
        public Point EditPoint
        {
            get { return new Point(DisplayCornerRadius, 0); }
            set
            {
                // The comparison is against the displayed point. A drag that lands exactly on the
                // current handle position stores nothing, even if Model.CornerRadius holds a
                // different raw value.
                if (Point.Equals(EditPoint, value))
                {
                    return;
                }
                // Only X is used. The Y of the drag is dropped, and the getter puts the handle
                // back at y = 0.
                double radius = value.X;
                if (radius < 0)
                {
                    radius = 0;
                }
                // X is clamped to the range 0 to min(Width, Height) / 2. With Width 100 and Height
                // 60, a drag to x = 45 stores 30 and a drag to x = -5 stores 0.
                // DisplayCornerRadius then narrows the value further by half the stroke.
                double maxRadius = Math.Min(Width, Height) / 2;
                if (radius > maxRadius)
                {
                    radius = maxRadius;
                }
                Model.CornerRadius = radius;
                this.OnPropertyChanged(() => EditPoint);
                this.OnPropertyChanged(() => Geometry);
                this.OnPropertyChanged(() => Clip);
                this.OnPropertyChanged(() => CornerRadius);
                this.OnPropertyChanged("EditPoint");
            }
        }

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
                    this.OnPropertyChanged(() => StrokeThickness);
                    this.UpdateStrokeDash();//（虚线样式更新后，其几何形状会改变,应重新通知）
                    this.OnPropertyChanged(() => Geometry);
                    this.OnPropertyChanged(() => EditPoint);
                }
                // These notifications fire even when the thickness is unchanged.
                // DisplayCornerRadius, EditPoint and Clip depend on StrokeThickness through the
                // radius clamp, so they have to be re-read after a stroke change.
                this.OnPropertyChanged("DisplayCornerRadius");
                this.OnPropertyChanged("EditPoint");
                this.OnPropertyChanged("Clip");
                this.OnPropertyChanged("StrokeThickness");
            }
        }

        /// <summary>
        /// Gives the radius actually drawn: Model.CornerRadius clamped between StrokeThickness and
        /// an upper bound of min(Width, Height) / 2 minus half the stroke. That bound is raised to
        /// at least StrokeThickness and rounded to one decimal.
        /// </summary>
        public override double DisplayCornerRadius
        {
            get
            {
                // Example: with Width 100, Height 60 and StrokeThickness 4, the bound is 30 - 2 =
                // 28. A stored radius of 35 is shown as 28, 2 is shown as 4, and 10 stays 10.
                double maxRadius = Math.Min(Width, Height) / 2 - StrokeThickness / 2;
                // On a box too small for its stroke, such as 6 by 6 with stroke 4, the bound would
                // be 1. It is raised to 4, so the corner segments stay as long as the stroke is
                // wide.
                if (maxRadius < StrokeThickness)
                {
                    maxRadius = StrokeThickness;
                }
                maxRadius = Math.Round(maxRadius, 1);
                // With a positive stroke the result is normally at least StrokeThickness. The
                // radius ≤ 0 branches in GetGeometry and Clip are reached, for example, when
                // StrokeThickness is 0 and the stored radius is 0 or less.
                if (Model.CornerRadius > maxRadius)
                {
                    return maxRadius;
                }
                else if (Model.CornerRadius < StrokeThickness)
                {
                    return StrokeThickness;
                }
                else
                {
                    return Model.CornerRadius;
                }
            }
        }

        /// <summary>
        /// Unlike the EditPoint setter, this setter stores the value unclamped. Negative or
        /// oversized radii stay in the element and are narrowed only by DisplayCornerRadius when
        /// drawing.
        /// </summary>
        public override double CornerRadius
        {
            get
            {
                return base.CornerRadius;
            }
            set
            {
                if (Model.CornerRadius != value)
                {
                    Model.CornerRadius = value;
                    this.OnPropertyChanged(() => CornerRadius);
                    this.OnPropertyChanged(() => DisplayCornerRadius);
                    this.OnPropertyChanged(() => Geometry);
                    this.OnPropertyChanged(() => Clip);
                    this.OnPropertyChanged(() => EditPoint);
                }
                // CornerRadius is announced even when the value did not change.
                OnPropertyChanged("CornerRadius");
            }
        }

        public override CornerType CornerType
        {
            get
            {
                return Model.CornerType;
            }
            set
            {
                // The corner style is kept on the element. A real change re-announces Geometry and
                // Clip because both branch on CornerType.
                if (Model.CornerType != value)
                {
                    Model.CornerType = value;
                    this.OnPropertyChanged(() => CornerType);
                    this.OnPropertyChanged(() => Geometry);
                    this.OnPropertyChanged(() => Clip);
                }
                OnPropertyChanged("Clip");
                OnPropertyChanged("CornerType");
            }
        }

        /// <summary>
        /// A resize moves the handle, because DisplayCornerRadius depends on Width and Height.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            this.OnPropertyChanged(() => EditPoint);
            // While the shape is still being drawn, the radius follows the size at a quarter of
            // the shorter side, rounded to one decimal; a 100 by 60 drag gives 15. Once drawing
            // has ended, a resize leaves the stored radius alone and only the display clamp
            // adapts.
            if (this.IsDrawing)
            {
                CornerRadius = Math.Round(Math.Min(Width, Height) / 4, 1);
            }
        }

        //绘图属性操作

        public override Dictionary<string, object> GetCurrentValues()
        {
            // Returns null while Model has not been assigned, which is the case until the
            // constructor body sets it.
            if (Model == null)
            {
                return null;
            }
            return base.GetCurrentValues();
        }

        protected override List<EditPointRule> GetEditPointRules()
        {
            // Only this one rule is returned. It refers to the EditPoint property by name, so
            // renaming that property means updating this string too.
            return new List<EditPointRule>() { new TopEditPointRule(this, "EditPoint")};
        }

        /// <summary>
        /// Builds the outline as two open figures: a left bracket along x = 0 and a mirrored right
        /// bracket along x = Width. Each runs the full height, and its corner segments reach radius
        /// units in from the corners.
        /// </summary>
        protected override Geometry GetGeometry()
        {
            double radius = DisplayCornerRadius;
            PathGeometry ret = new PathGeometry();
            if (radius > 0)
            {
                if (this.CornerType == CornerType.None)
                {
                    // None draws only the vertical strokes, from y = radius to Height - radius.
                    // Here the radius just shortens each side, and no arms are drawn along the top
                    // or bottom.
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(0, radius) };
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height - radius) });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width, radius) };
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }
                else if (this.CornerType == CornerType.InnerUp)
                {
                    // InnerUp uses diagonal chamfers that join each side to arm ends at (radius,
                    // 0) and (radius, Height). With a radius of 10, the top-left chamfer runs from
                    // (10, 0) to (0, 10).
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height - radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width - radius, 0) };
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }
                else if (this.CornerType == CornerType.InnerDown)
                {
                    // InnerDown uses square notches. The path goes down from (radius, 0) to
                    // (radius, radius), then out to the edge at (0, radius), so each corner is a
                    // radius by radius step.
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    newPath2.Segments.Add(new LineSegment { Point = new Point(radius, radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height - radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(radius, Height - radius) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width - radius, 0) };
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width - radius, radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height - radius) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }
                else if (this.CornerType == CornerType.OuterDown)
                {
                    // In OuterDown, the clockwise left arcs and the counterclockwise right arcs
                    // are quarter circles centred on the box corners themselves, such as (0, 0)
                    // for the top-left. As a result, they bow toward the inside of the box.
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    newPath2.Segments.Add(new ArcSegment { Point = new Point(0, radius), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height - radius) });
                    newPath2.Segments.Add(new ArcSegment { Point = new Point(radius, Height), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width - radius, 0) };

                    newPath3.Segments.Add(new ArcSegment { Point = new Point(Width, radius), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    newPath3.Segments.Add(new ArcSegment { Point = new Point(Width - radius, Height), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }
                else if (this.CornerType == CornerType.OuterUp)
                {
                    // OuterUp reverses the sweep directions of OuterDown. Each arc's centre then
                    // lies radius units in from its corner, for example (radius, radius), which
                    // gives ordinary rounded corners.
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    newPath2.Segments.Add(new ArcSegment { Point = new Point(0, radius), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height - radius) });
                    newPath2.Segments.Add(new ArcSegment { Point = new Point(radius, Height), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Counterclockwise });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width - radius, 0) };
                    newPath3.Segments.Add(new ArcSegment { Point = new Point(Width, radius), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    newPath3.Segments.Add(new ArcSegment { Point = new Point(Width - radius, Height), Size = new Size(radius, radius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }
                else
                {
                    // Any other corner style gives square corners, with arms of length radius
                    // running along the top and bottom edges.
                    PathFigure newPath2 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, 0) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                    newPath2.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                    PathFigure newPath3 = new System.Windows.Media.PathFigure { IsClosed = false, StartPoint = new Point(Width - radius, 0) };
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                    newPath3.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                    ret.Figures.Add(newPath2);
                    ret.Figures.Add(newPath3);
                }

            }
            else
            {
                // A displayed radius of 0 or less draws one closed rectangle around the whole box
                // instead of two brackets.
                PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                ret.Figures.Add(newPath1);
                newPath1.StartPoint = new Point(0, 0);
                newPath1.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                newPath1.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                newPath1.Segments.Add(new LineSegment { Point = new Point(0, Height) });
            }
            // A frozen geometry cannot be modified afterwards. A later change in size or style
            // needs a new call to produce an updated outline.
            ret.Freeze();
            return ret;
        }

        /// <summary>
        /// Builds one closed region whose corners match the outline from GetGeometry. It is rebuilt
        /// and frozen on every read.
        /// </summary>
        public override Geometry Clip
        {
            get
            {
                double radius = DisplayCornerRadius;
                PathGeometry ret = new PathGeometry();
                if (radius > 0)
                {

                    // Each corner-style figure starts at (0, Height - radius) and runs round the
                    // bottom, the right side and the top. This way each corner cut lines up with
                    // the matching bracket corner.
                    if (this.CornerType == CornerType.InnerUp)
                    {
                        PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                        ret.Figures.Add(newPath1);
                        newPath1.StartPoint = new Point(0, Height - radius);
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                    }
                    else if (this.CornerType == CornerType.InnerDown)
                    {
                        // InnerDown gives a twelve-point cross shape, with a radius by radius
                        // square removed at each corner.
                        PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                        ret.Figures.Add(newPath1);
                        newPath1.StartPoint = new Point(0, Height - radius);
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, Height - radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height - radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, radius) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                    }
                    else if (this.CornerType == CornerType.OuterDown)
                    {
                        // All four arcs share one sweep direction because the closed path runs
                        // continuously round the box. They trace the same corner-centred arcs as
                        // the OuterDown outline.
                        PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                        ret.Figures.Add(newPath1);
                        newPath1.StartPoint = new Point(0, Height - radius);
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(radius, Height), SweepDirection = SweepDirection.Clockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(Width, Height - radius), SweepDirection = SweepDirection.Clockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(Width - radius, 0), SweepDirection = SweepDirection.Clockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(0, radius), SweepDirection = SweepDirection.Clockwise, Size = new Size(radius, radius), IsLargeArc = false });
                    }
                    else if (this.CornerType == CornerType.OuterUp)
                    {
                        // The counterclockwise sweep reproduces the rounded corners of the OuterUp
                        // outline.
                        PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                        ret.Figures.Add(newPath1);
                        newPath1.StartPoint = new Point(0, Height - radius);
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(radius, Height), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(Width, Height - radius), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(Width - radius, 0), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(radius, radius), IsLargeArc = false });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                        newPath1.Segments.Add(new ArcSegment { Point = new Point(0, radius), SweepDirection = SweepDirection.Counterclockwise, Size = new Size(radius, radius), IsLargeArc = false });
                    }
                    else 
                    {
                        // None, and any style not listed, clip to the full box rectangle.
                        PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                        ret.Figures.Add(newPath1);
                        newPath1.StartPoint = new Point(0, 0);
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                        newPath1.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                    }

                }
                else
                {
                    // The same full-box rectangle is used when the displayed radius is 0 or less.
                    PathFigure newPath1 = new System.Windows.Media.PathFigure { IsClosed = true };
                    ret.Figures.Add(newPath1);
                    newPath1.StartPoint = new Point(0, 0);
                    newPath1.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                    newPath1.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                    newPath1.Segments.Add(new LineSegment { Point = new Point(0, Height) });
                }
                ret.Freeze();
                return ret;
            }
        }

        /// <summary>
        /// The cursor image is looked up by the key of this shape.
        /// </summary>
        public override Cursor GetCursor()
        {
            return CursorFactory.GetImageCursor("Brackets");
        }

    }
}
