/*
 * Builds a left-pointing arrow outline inside the element's box from two ratios kept on its
 * ArrowElement, and caches it in PathGeometry. The outline is rebuilt, and Geometry is announced
 * again, whenever the width, the height or either ratio changes. GetGeometry returns the cached
 * shape for Left. For Right it returns a copy with every point turned 180° about the box center,
 * so changing direction needs no rebuild. Rotation changes re-announce ArrowDirection.
 */
using Avalonia.Media;
using norlenex.util;
using Norlenex.Document.Views.EditPointRules;
using Avalonia;
using Norlenex.Document.Views.Elements;
using Norlenex.Document.Views.Elements.Paths;
using System.Collections.Generic;
using System.Drawing;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Carving;

namespace Norlenex.Document.Views.ViewModels.Paths
{
    /// <summary>
    /// 矢量箭头元素
    /// </summary>
    public class ArrowViewModel : PathViewModel , ICarvingViewModel
    {
        public ArrowViewModel(ArrowElement element, DocumentViewModel parent) : base(element, parent)
        {
            // Model must be set before InitializePathGeometry, because that method reads both
            // ratios from it.
            this.Model = element;
           this.PropertyChanged += ArrowViewModel_PropertyChanged;
            InitializePathGeometry();
        }

        private void ArrowViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The direction value itself does not change here; the notice only makes bindings read
            // it again after a rotation.
            if (e.PropertyName == nameof(RotateAngle))
            {
                OnPropertyChanged(nameof(ArrowDirection));
            }
        }

        /// <summary>
        /// 元素定义
        /// </summary>
        public new ArrowElement Model
        {
            get; private set;
        }

        /// <summary>
        /// One static list is shared by every instance and offers the two choices a direction can
        /// take.
        /// </summary>
        private static List<ArrowDirection> _directions = new List<ArrowDirection>()
        {
           ArrowDirection.Left,
           ArrowDirection.Right
        };

        /// <summary>
        /// 箭头方向
        /// </summary>
        public List<ArrowDirection> ArrowDirections { get => _directions; }


        /// <summary>
        /// 箭头方向
        /// </summary>
        public ArrowDirection ArrowDirection 
        {   
            get => Model.Direction;
            set
            {
                if (Model.Direction != value)
                {
                    Model.Direction = value;
                    OnPropertyChanged(nameof(ArrowDirection));
                    // Only Geometry is announced here, without a rebuild, because GetGeometry
                    // applies the turn each time it is read.
                    OnPropertyChanged(nameof(Geometry));
                }
            }
        }

        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            InitializePathGeometry();
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            InitializePathGeometry();
        }

        /// <summary>
        /// 箭头高度占比
        /// </summary>
        public double HeaderHeightPercent
        {
            get => Model.HeaderHeightPercent;
            set 
            {
                if (Model.HeaderHeightPercent != value)
                {
                    Model.HeaderHeightPercent = value;
                    OnPropertyChanged(nameof(HeaderHeightPercent));
                    InitializePathGeometry();
                }                
            }
        }

        /// <summary>
        /// 箭头宽度占比
        /// </summary>
        public double BodyWidthPercent
        {
            get => Model.BodyWidthPercent;
            set 
            {
                if (Model.BodyWidthPercent != value)
                {
                    Model.BodyWidthPercent = value;
                    OnPropertyChanged(nameof(BodyWidthPercent));
                    InitializePathGeometry();
                }
                
            }
        }

        public override Dictionary<string, object>? GetCurrentValues()
        {
            var values = base.GetCurrentValues();
            if (Model == null)
            {
                // Without a model, the base values are returned with no arrow entries.
                return values;
            }
            values["ArrowDirection"] = ArrowDirection;
            values["HeaderHeightPercent"] = HeaderHeightPercent;
            values["BodyWidthPercent"] = BodyWidthPercent;
            return values;
        }

        public Avalonia.Media.PathGeometry PathGeometry
        {
            get => _pathGeometry;
            set
            {
                if (_pathGeometry != value)
                {
                    _pathGeometry = value;
                    OnPropertyChanged(nameof(PathGeometry));
                }
            }
        }
        private Avalonia.Media.PathGeometry _pathGeometry;

        private void InitializePathGeometry()
        {
            var pathGeometry = new Avalonia.Media.PathGeometry();
            var pathFigure = new Avalonia.Media.PathFigure();
            pathGeometry.Figures.Add(pathFigure);
            pathFigure.StartPoint = new Avalonia.Point(0, Height / 2);
            pathFigure.IsClosed = true;
            // HeaderHeightPercent scales Width (the head's length along x), and BodyWidthPercent
            // scales Height (the shaft's thickness). Example: Width 200, Height 100, ratios 0.3
            // and 0.4 give a head length of 60 and a shaft of 40 running from y 30 to 70. The
            // outline then visits the tip (0,50), then (60,0), (60,30), (200,30), (200,70),
            // (60,70), (60,100), and closes back to the tip.
            var headerHeight = HeaderHeightPercent * Width;
            var bodyWidth =  BodyWidthPercent * Height;
            var bodyStartY = (Height - bodyWidth) / 2;
            var bodyEndY = bodyStartY + bodyWidth;
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(headerHeight, 0)});
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(headerHeight, bodyStartY) });
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(Width, bodyStartY) });
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(Width, bodyEndY) });
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(headerHeight, bodyEndY) });
            pathFigure.Segments.Add(new Avalonia.Media.LineSegment() { Point = new Avalonia.Point(headerHeight, Height) });
            this.PathGeometry = pathGeometry;
            // Geometry is announced as well, because a new PathGeometry changes what GetGeometry
            // returns.
            OnPropertyChanged(nameof(Geometry));

        }
        protected override Avalonia.Media.Geometry GetGeometry()
        {
            var geo = this.PathGeometry;
            if (ArrowDirection == ArrowDirection.Right && geo != null)
            {
                // Built anew from the turned points, so the stored left-pointing geometry is kept.
                // (The outline helper of norlenexutil kept neither the turn nor the fill, and the
                // view clips the shape to its outline, so a right arrow drew nothing.)
                var turned = new Avalonia.Media.PathGeometry();
                foreach (var figure in geo.Figures)
                {
                    var turnedFigure = new Avalonia.Media.PathFigure
                    {
                        StartPoint = Turn(figure.StartPoint),
                        IsClosed = figure.IsClosed,
                        IsFilled = figure.IsFilled,
                    };
                    foreach (var segment in figure.Segments)
                    {
                        // The cast relies on every segment being a LineSegment, as
                        // InitializePathGeometry builds them; any other segment type assigned
                        // through PathGeometry would throw here.
                        turnedFigure.Segments.Add(new Avalonia.Media.LineSegment { Point = Turn(((Avalonia.Media.LineSegment)segment).Point) });
                    }
                    turned.Figures.Add(turnedFigure);
                }
                geo = turned;
            }
            return geo;
        }

        // A point turned 180° about the box center.
        private Avalonia.Point Turn(Avalonia.Point point) => new Avalonia.Point(Width - point.X, Height - point.Y);
    }
}
