/*
 * Models a shape made of two facing brackets, one along the left edge of a rectangle and one along
 * the right, whose corners are cut, notched, curved or squared according to the model's
 * CornerType. Every editable value lives on the BracketsElement Model. Each setter writes there
 * and then raises change notifications for the derived properties that read it (Geometry, Clip,
 * EditPoint, DisplayCornerRadius). DisplayCornerRadius is the one clamped radius that GetGeometry,
 * Clip and the EditPoint getter all use, so changes to size, stroke thickness or radius reach the
 * drawing through it. One edit point on the top edge drags the radius, and while the shape is
 * first being drawn, each resize resets the radius to a quarter of the shorter side.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.EditPointRules;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    public class BracketsViewModel : RectangleViewModel
    {
        /// <summary>
        /// The base constructor runs first, then the typed Model is assigned, and only then is
        /// SaveCurrentValues called, so anything it reads can already see the element.
        /// </summary>
        public BracketsViewModel(BracketsElement element, DocumentViewModel parent) : base(element, parent)
        {
            Model = element;
            SaveCurrentValues();
        }
        /// <summary>
        /// Hides the base Model with the concrete BracketsElement type so the corner properties can
        /// be reached without a cast. It stays null until the constructor body assigns it.
        /// </summary>
        public new BracketsElement Model { get; protected set; }

        public Point EditPoint
        {
            get
            {
                // The handle sits on the top edge at x equal to the displayed radius, so it
                // follows the clamped value rather than the raw stored one.
                return new Point(DisplayCornerRadius, 0);
            }
            set
            {
                // Negative drags are pinned to 0. The later DisplayCornerRadius clamp still draws
                // at least StrokeThickness.
                double x = value.X;
                if (x < 0)
                {
                    x = 0;
                }
                // The upper bound is half the shorter side. For example, Width 100 and Height 60
                // give a max of 30, so a drag to X = 45 stores 30.
                double max = Math.Min(Width, Height) / 2;
                if (x > max)
                {
                    x = max;
                }
                // Writes the model directly instead of going through the CornerRadius setter, so
                // there is no equality check and the notifications below fire on every drag.
                Model.CornerRadius = x;
                OnPropertyChanged(nameof(EditPoint));
                OnPropertyChanged(nameof(Geometry));
                OnPropertyChanged(nameof(Clip));
                OnPropertyChanged(nameof(CornerRadius));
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
                // Compares against the current value from the base getter, so setting the same
                // thickness again raises nothing.
                if (StrokeThickness != value)
                {
                    Model.StrokeThickness = value;
                    OnPropertyChanged(nameof(StrokeThickness));
                    // Dash spacing is refreshed after the thickness notification and before the
                    // geometry is re-queried.
                    UpdateStrokeDash();
                    OnPropertyChanged(nameof(Geometry));
                    // EditPoint is re-raised because its X comes from DisplayCornerRadius, which
                    // is clamped using StrokeThickness.
                    OnPropertyChanged(nameof(EditPoint));
                }
            }
        }
        public override double DisplayCornerRadius
        {
            get
            {
                // The drawable radius is half the shorter side minus half the stroke, so the curve
                // stays inside the box. For example, Width 100, Height 60 and thickness 4 give 30
                // - 2 = 28.
                double max = Math.Min(Width, Height) / 2 - StrokeThickness / 2;
                // On very small shapes the upper bound is lifted to the stroke thickness, so the
                // bound never falls below the lower bound used further down.
                if (max < StrokeThickness)
                {
                    max = StrokeThickness;
                }
                // The bound is rounded to one decimal place, so a bound of 28.26 becomes 28.3.
                max = Math.Round(max, 1);
                // The stored radius is clamped into [StrokeThickness, max]. With the numbers
                // above, a stored 40 displays as 28, a stored 2 displays as 4, and a stored 10 is
                // kept.
                if (Model.CornerRadius > max)
                {
                    return max;
                }
                else if (Model.CornerRadius < StrokeThickness)
                {
                    return StrokeThickness;
                }
                // In every branch the result is at least StrokeThickness. It can only be 0 when
                // the thickness is 0 and either the stored radius is 0 or below, or a side is 0.
                return Model.CornerRadius;
            }
        }
        public override double CornerRadius
        {
            get
            {
                return base.CornerRadius;
            }
            set
            {
                // Compares the stored value rather than the displayed one, so a new value that
                // clamps to the same display still counts as a change.
                if (Model.CornerRadius != value)
                {
                    Model.CornerRadius = value;
                    OnPropertyChanged(nameof(CornerRadius));
                    // DisplayCornerRadius is raised explicitly because bindings only learn of the
                    // clamped value through this notification.
                    OnPropertyChanged(nameof(DisplayCornerRadius));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                    OnPropertyChanged(nameof(EditPoint));
                }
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
                if (Model.CornerType != value)
                {
                    Model.CornerType = value;
                    // Only Geometry and Clip depend on the corner type. The handle position comes
                    // from the radius alone, so EditPoint is not raised.
                    OnPropertyChanged(nameof(CornerType));
                    OnPropertyChanged(nameof(Geometry));
                    OnPropertyChanged(nameof(Clip));
                }
            }
        }
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // The handle's clamped X depends on Width and Height, so it is refreshed on every
            // resize.
            OnPropertyChanged(nameof(EditPoint));
            if (IsDrawing)
            {
                // While the shape is being drawn, the radius tracks a quarter of the shorter side,
                // rounded to one decimal. For example, 90 × 50 gives 12.5. The value goes through
                // the CornerRadius setter, so notifications fire only when it actually changes.
                CornerRadius = Math.Round(Math.Min(Width, Height) / 4, 1);
            }
        }
        /// <summary>
        /// 获取当前对象的属性值集合
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Model here is the hiding property. Before the constructor body assigns it, any call
            // returns null instead of reaching the base implementation.
            if(Model == null)
            {
                return null;
            }
            return base.GetCurrentValues();
        }
        protected override List<EditPointRule> GetEditPointRules()
        {
            // A single rule drives the handle, and the property name ties it to the EditPoint
            // getter and setter above.
            return new List<EditPointRule>
            {
                new TopEditPointRule(this, nameof(EditPoint))
            };
        }
        protected override Geometry GetGeometry()
        {
            // The clamped radius is read once so every branch draws with the same value.
            double cornerRadius = DisplayCornerRadius;
            PathGeometry geometry = new PathGeometry();
            // Each branch below builds two open figures: the left bracket at x = 0 and the right
            // bracket mirrored at x = Width. Nothing joins them along the top or bottom.
            if (cornerRadius > 0)
            {
                // Plain vertical strokes that stop cornerRadius short of the top and bottom edges.
                // For example, Height 60 and radius 10 give a stroke from y = 10 to y = 50.
                if (CornerType == CornerType.None)
                {
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(0, cornerRadius) };
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - cornerRadius) });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width, cornerRadius) };
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
                else if (CornerType == CornerType.Bevel)
                {
                    // Each end gets a 45-degree chamfer from (r, 0) to (0, r), and the right
                    // bracket mirrors it by measuring from Width.
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, 0) };
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height) });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width- cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
                else if (CornerType == CornerType.ContraAngle)
                {
                    // Each corner becomes a square notch of side r. The path steps inward to (r,
                    // r), out to the edge, and back again at the bottom.
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, 0) };
                    figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height - cornerRadius) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height) });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width-cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width-cornerRadius, cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height - cornerRadius) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
                else if (CornerType == CornerType.Sunken)
                {
                    // The arc's radius equals r and its endpoints lie r from the corner. On the
                    // left, a clockwise sweep in Avalonia's y-down space centres the arc on the
                    // box corner, so it curves inward. The right bracket uses the
                    // counter-clockwise sweep to mirror this.
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, 0) };
                    figure.Segments.Add(new ArcSegment() { Point = new Point(0, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - cornerRadius) });
                    figure.Segments.Add(new ArcSegment() { Point = new Point(cornerRadius, Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width - cornerRadius, 0) };
                    figure2.Segments.Add(new ArcSegment() { Point = new Point(Width, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.CounterClockwise });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                    figure2.Segments.Add(new ArcSegment() { Point = new Point(Width - cornerRadius, Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.CounterClockwise });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
                else if (CornerType == CornerType.Round)
                {
                    // These are the same endpoints as Sunken, but with the sweep directions
                    // swapped. That centres each arc at r from both edges, giving a conventional
                    // outward rounded corner.
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, 0) };
                    figure.Segments.Add(new ArcSegment() { Point = new Point(0, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.CounterClockwise });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height - cornerRadius) });
                    figure.Segments.Add(new ArcSegment() { Point = new Point(cornerRadius, Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.CounterClockwise });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width - cornerRadius, 0) };
                    figure2.Segments.Add(new ArcSegment() { Point = new Point(Width, cornerRadius), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                    figure2.Segments.Add(new ArcSegment() { Point = new Point(Width - cornerRadius, Height), Size = new Size(cornerRadius, cornerRadius), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
                else
                {
                    // Any other corner type draws square corners, with horizontal arms of length r
                    // running along the top and bottom edges from each bracket.
                    PathFigure figure = new PathFigure() { IsClosed = false, StartPoint = new Point(cornerRadius, 0) };
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, 0) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height) });
                    
                    PathFigure figure2 = new PathFigure() { IsClosed = false, StartPoint = new Point(Width-cornerRadius, 0) };
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, 0) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width, Height) });
                    figure2.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                    geometry.Figures.Add(figure);
                    geometry.Figures.Add(figure2);
                }
            }
            else
            {
                // When the displayed radius is 0 (a stroke thickness of 0 together with a stored
                // radius of 0 or less, or a side of 0), a closed rectangle outline is drawn
                // instead of brackets.
                PathFigure figure = new PathFigure() { IsClosed = true };
                geometry.Figures.Add(figure);
                figure.StartPoint = new Point(0, 0);
                figure.Segments.Add(new LineSegment() { Point = new Point(Width, 0) });
                figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height) });
                figure.Segments.Add(new LineSegment() { Point = new Point(0, Height) });
            }
            return geometry;
        }
        public override Geometry Clip
        {
            get
            {
                // The clip reuses the same clamped radius as the geometry, so its corners line up
                // with the drawn brackets.
                double cornerRadius = DisplayCornerRadius;
                PathGeometry geometry = new PathGeometry();
                if (cornerRadius > 0)
                {
                    // Unlike the geometry, the clip is a single closed outline around the whole
                    // shape. It starts at (0, H - r), runs around the bottom, right and top edges,
                    // and closes along the left edge.
                    if (CornerType == CornerType.Bevel)
                    {
                        // Chamfers all four corners with the same r used for the bracket ends.
                        PathFigure figure = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure);
                        figure.StartPoint = new Point(0, Height-cornerRadius);
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, 0) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, 0) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(0, cornerRadius) });
                    }
                    else if (CornerType == CornerType.ContraAngle)
                    {
                        // Traces a square notch of side r into each of the four corners. There are
                        // eleven points in total, and the closing edge returns to the start.
                        PathFigure figure = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure);
                        figure.StartPoint = new Point(0, Height-cornerRadius);
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height-cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, Height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height - cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height - cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, 0) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, 0) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, cornerRadius) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(0, cornerRadius) });
                    }
                    else if (CornerType == CornerType.Sunken)
                    {
                        // Every arc here sweeps clockwise while the outline runs the opposite way
                        // round, so each arc is centred on its box corner and bites inward,
                        // matching the Sunken brackets.
                        PathFigure figure = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure);
                        figure.StartPoint = new Point(0, Height - cornerRadius);
                        figure.Segments.Add(new ArcSegment() { Point = new Point(cornerRadius, Height), SweepDirection = SweepDirection.Clockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width-cornerRadius, Height) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(Width, Height-cornerRadius), SweepDirection = SweepDirection.Clockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(Width - cornerRadius, 0), SweepDirection = SweepDirection.Clockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, 0) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(0, cornerRadius), SweepDirection = SweepDirection.Clockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                    }
                    else if (CornerType == CornerType.Round)
                    {
                        // Every arc sweeps counter-clockwise, in the same direction as the
                        // traversal, which rounds the corners outward to match the Round brackets.
                        PathFigure figure = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure);
                        figure.StartPoint = new Point(0, Height - cornerRadius);
                        figure.Segments.Add(new ArcSegment() { Point = new Point(cornerRadius, Height), SweepDirection = SweepDirection.CounterClockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width - cornerRadius, Height) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(Width, Height-cornerRadius), SweepDirection = SweepDirection.CounterClockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, cornerRadius) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(Width - cornerRadius, 0), SweepDirection = SweepDirection.CounterClockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                        figure.Segments.Add(new LineSegment() { Point = new Point(cornerRadius, 0) });
                        figure.Segments.Add(new ArcSegment() { Point = new Point(0, cornerRadius), SweepDirection = SweepDirection.CounterClockwise, Size=new Size(cornerRadius,cornerRadius),IsLargeArc=false});
                    }
                    else
                    {
                        // None, and any other type, clip to the full rectangle, so the open
                        // brackets are not cut.
                        PathFigure figure = new PathFigure() { IsClosed = true };
                        geometry.Figures.Add(figure);
                        figure.StartPoint = new Point(0, 0);
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, 0) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height) });
                        figure.Segments.Add(new LineSegment() { Point = new Point(0, Height) });
                    }
                }
                else
                {
                    // With a displayed radius of 0, the clip is the full rectangle, matching the
                    // outline drawn by GetGeometry.
                    PathFigure figure = new PathFigure() { IsClosed = true };
                    geometry.Figures.Add(figure);
                    figure.StartPoint = new Point(0, 0);
                    figure.Segments.Add(new LineSegment() { Point = new Point(Width, 0) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(Width, Height) });
                    figure.Segments.Add(new LineSegment() { Point = new Point(0, Height) });
                }
                return geometry;
            }
        }

        public override Avalonia.Input.Cursor GetCursor()
        {
            // Asks CursorFactory for the image cursor named "Brackets", passing the two zero
            // arguments as they stand.
            return CursorFactory.GetImageCursor("Brackets", 0, 0);
        }
    }
}
