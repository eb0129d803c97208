/*
 * Presents a rectangle element whose corners can be sharp, round, cut, notched, concave or left
 * open, and builds its WPF geometry from the element's corner type and radius. The radius is
 * stored on the RectangleElement. DisplayCornerRadius clamps it to the current size, and
 * GetGeometry draws with that clamped value. Size, radius and model changes each raise
 * notifications for the properties derived from them, so bound views redraw Geometry and Clip.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    using VectorDrawing.Core;
    using Norlenex.Documents.Elements.Paths;

    public class RectangleViewModel : PathViewModel
    {
        /// <summary>
        /// SaveCurrentValues runs after Model is set, because GetCurrentValues returns null while
        /// Model is null.
        /// </summary>
        public RectangleViewModel(RectangleElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            Model = element;
            SaveCurrentValues();
            PropertyChanged += RectangleViewModel_PropertyChanged;
        }

        /// <summary>
        /// DisplayCornerRadius depends on Width and Height, so a change to either one re-raises it.
        /// </summary>
        void RectangleViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                OnPropertyChanged(() => this.DisplayCornerRadius);
            }
        }

        public RectangleElement Model
        {
            get => _model;
            // Every property read from the element is notified, because a new model changes them
            // all at once. Assigning an equal model raises nothing.
            private set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                OnPropertyChanged("CornerRadius");
                OnPropertyChanged("DisplayCornerRadius");
                OnPropertyChanged("CornerType");
                OnPropertyChanged("Clip");
                OnPropertyChanged("Model");
            }
        }


        #region Properties

        public virtual double CornerRadius
        {
            get { return Model.CornerRadius; }
            set
            {
                // The dependent notifications fire only when the stored value really changes.
                if (Model.CornerRadius != value)
                {
                    Model.CornerRadius = value;

                    // A positive radius on a Sharp rectangle turns its corner type into Round. The
                    // change is written on the model because CornerType has no setter, and
                    // CornerType is notified so bound views pick it up.
                    if (value > 0 && CornerType == CornerType.Sharp)
                    {
                        Model.CornerType = CornerType.Round;
                        OnPropertyChanged(() => this.CornerType);
                    }

                    OnPropertyChanged(() => this.CornerRadius);
                    OnPropertyChanged(() => this.DisplayCornerRadius);
                    OnPropertyChanged(() => this.Geometry);
                    OnPropertyChanged(() => this.Clip);
                }

                // This is raised even when the value is unchanged, so bindings re-read the stored
                // radius.
                OnPropertyChanged("CornerRadius");
            }
        }

        /// <summary>
        /// The radius actually drawn: the stored radius clamped to between 0 and half the shorter
        /// side, with that limit rounded to one decimal. Example: Width 100 and Height 30 give a
        /// limit of 15, so a stored 20 shows as 15, -3 shows as 0, and 8 stays 8.
        /// </summary>
        public virtual double DisplayCornerRadius
        {
            get
            {
                var maxCornerRadius = Math.Min(Width, Height) / 2;
                maxCornerRadius = Math.Round(maxCornerRadius, 1);

                if (Model.CornerRadius > maxCornerRadius)
                {
                    return maxCornerRadius;
                }

                if (Model.CornerRadius < 0)
                {
                    return 0;
                }

                return Model.CornerRadius;
            }
        }

        #endregion

        /// <summary>
        /// While the shape is still being drawn with a non-sharp corner, the radius follows the
        /// size at 20% of the shorter side, rounded to one decimal; Width 120 and Height 50 give
        /// 10. The value goes through the CornerRadius setter, so the model and the dependent
        /// notifications update too.
        /// </summary>
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();

            if (this.IsDrawing && CornerType != CornerType.Sharp)
            {
                CornerRadius = Math.Round(Math.Min(Width, Height) * 0.2, 1);
            }
        }

        /// <summary>
        /// Geometry and Clip are computed from Width and Height, so a width change must raise both.
        /// OnHeightChanged does the same for height.
        /// </summary>
        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            OnPropertyChanged(() => this.Geometry);
            OnPropertyChanged(() => this.Clip);
        }

        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            OnPropertyChanged(() => this.Geometry);
            OnPropertyChanged(() => this.Clip);
        }

        /// <summary>
        /// Builds a new geometry on each call from DisplayCornerRadius. When that radius is 0, a
        /// plain four-sided rectangle is drawn whatever the corner type.
        /// </summary>
        protected override Geometry GetGeometry()
        {
            var radius = DisplayCornerRadius;

            var pathGeometry = new PathGeometry();

            if (radius > 0)
            {
                // Paddy draws the four edges as separate open figures that stop short of each
                // corner by radius. The corners are left as gaps and the shape encloses no area,
                // which is why Clip uses the full rectangle for this type.
                if (this.CornerType == CornerType.Paddy)
                {
                    var figure1 = new PathFigure { IsClosed = false, StartPoint = new Point(radius, 0) };
                    figure1.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });

                    var figure2 = new PathFigure { IsClosed = false, StartPoint = new Point(Width, radius) };
                    figure2.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });

                    var figure3 = new PathFigure
                    {
                        IsClosed = false,
                        StartPoint = new Point(Width - radius, Height)
                    };
                    figure3.Segments.Add(new LineSegment { Point = new Point(radius, Height) });

                    var figure4 = new PathFigure { IsClosed = false, StartPoint = new Point(0, Height - radius) };
                    figure4.Segments.Add(new LineSegment { Point = new Point(0, radius) });

                    pathGeometry.Figures.Add(figure1);
                    pathGeometry.Figures.Add(figure2);
                    pathGeometry.Figures.Add(figure3);
                    pathGeometry.Figures.Add(figure4);
                }
                else if (this.CornerType == CornerType.Chamfe)
                {
                    // Chamfe cuts each corner with a straight diagonal that runs from radius along
                    // one edge to radius along the next, giving a closed octagon. With Width 100,
                    // Height 60 and radius 10, it starts at (0,50) and steps to (10,60).
                    var figure = new PathFigure { IsClosed = true };
                    pathGeometry.Figures.Add(figure);

                    figure.StartPoint = new Point(0, Height - radius);
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                    figure.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                }
                else if (this.CornerType == CornerType.Panel)
                {
                    // Panel replaces each corner with a square notch whose side is radius. For
                    // example, the outline goes from (0,H-r) to (r,H-r) to (r,H) before continuing
                    // along the bottom edge.
                    var figure = new PathFigure { IsClosed = true };
                    pathGeometry.Figures.Add(figure);

                    figure.StartPoint = new Point(0, Height - radius);
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, Height - radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, Height) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height - radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, 0) });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, radius) });
                    figure.Segments.Add(new LineSegment { Point = new Point(0, radius) });
                }
                else if (CornerType == CornerType.Concave)
                {
                    // Concave walks the outline from the top-left, clockwise on screen, but keeps
                    // counterclockwise sweeps. As a result, each quarter arc of size radius bends
                    // into the rectangle instead of out of it.
                    var figure = new PathFigure { IsClosed = true };
                    pathGeometry.Figures.Add(figure);

                    figure.StartPoint = new Point(0, radius);
                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(radius, 0),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, 0) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(Width, radius),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, Height - radius) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(Width - radius, Height),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, Height) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(0, Height - radius),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                }
                else
                {
                    //圆角
                    var figure = new PathFigure { IsClosed = true };
                    // Any other type with a positive radius, including Sharp, lands here and gets
                    // quarter-circle corners. This outline runs from the bottom-left,
                    // counterclockwise on screen, so the same sweep direction makes the arcs bulge
                    // outward.
                    pathGeometry.Figures.Add(figure);

                    figure.StartPoint = new Point(0, Height - radius);
                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(radius, Height),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width - radius, Height) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(Width, Height - radius),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(Width, radius) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(Width - radius, 0),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                    figure.Segments.Add(new LineSegment { Point = new Point(radius, 0) });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point(0, radius),
                        SweepDirection = SweepDirection.Counterclockwise,
                        Size = new Size(radius, radius),
                        IsLargeArc = false
                    });
                }
            }
            else
            {
                //直角
                var figure = new PathFigure { IsClosed = true };
                pathGeometry.Figures.Add(figure);

                figure.StartPoint = new Point(0, 0);
                figure.Segments.Add(new LineSegment { Point = new Point(Width, 0) });
                figure.Segments.Add(new LineSegment { Point = new Point(Width, Height) });
                figure.Segments.Add(new LineSegment { Point = new Point(0, Height) });
            }

            // Freezing makes the geometry immutable and readable from other threads. Each change
            // produces a new geometry rather than editing this one.
            pathGeometry.Freeze();

            return pathGeometry;
        }


        #region Clip




        /// <summary>
        /// Paddy's open edges enclose no area, so that type clips to the full Width-by-Height
        /// rectangle; every other type clips to its own outline. A new geometry is built on each
        /// read.
        /// </summary>
        public virtual Geometry Clip => (this.CornerType == CornerType.Paddy) ? new RectangleGeometry(new Rect(0, 0, this.Width, this.Height)) : Geometry;

        #endregion


        #region 角样式


        /// <summary>
        /// This is read-only here. In this class, only the CornerRadius setter changes the model's
        /// corner type.
        /// </summary>
        public virtual CornerType CornerType => Model.CornerType;

        /// <summary>
        /// Lists every CornerType value. The list is built once on first access and cached in a
        /// static field shared by all rectangles.
        /// </summary>
        public virtual List<CornerType > CornerTypes
        {
            get
            {
                if (_conerTypes == null)
                {
                    _conerTypes = new List<CornerType>();
                    var types = Enum.GetValues(typeof(CornerType));
                    foreach (CornerType type in types)
                    {
                        _conerTypes.Add(type);
                    }
                }

                return _conerTypes;
            }
        }


        #endregion

        /// <summary>
        /// Adds the stored, unclamped radius and the corner type to the base snapshot. Returns null
        /// while no model is set.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }

            var dic = base.GetCurrentValues();

            dic["CornerRadius"] = this.CornerRadius;
            dic["CornerType"] = this.CornerType;

            return dic;
        }

        private RectangleElement _model;
        private static List<CornerType> _conerTypes = null;
    }
}
