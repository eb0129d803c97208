/*
 * Presents a path element whose shape is held as a WPF path-markup string and kept as a
 * PathGeometry while it is edited. Data is parsed into PathGeometry on construction and whenever
 * it changes, and resizing rescales the geometry to Width and Height. OnSave writes the geometry
 * back into Data with re-parsing turned off, and GetCurrentValues calls OnSave so that snapshots
 * carry the current shape. ActualRect reports the geometry's bounds on the page, rotated by
 * RotateAngle.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Documents.ViewModels.Carving;

    using Norlenex.Documents.Elements.Paths;

    using Utils;
    using VectorDrawing.Core;

    public class SVGViewModel : PathViewModel, ICarvingViewModel
    {
        #region Constructors

        /// <summary>
        /// _isInitialized stays false while the geometry is first parsed, so any OnSave reached
        /// before construction finishes returns without rewriting Data.
        /// </summary>
        public SVGViewModel(SVGElement svgElement, DocumentViewModel parent)
            : base(svgElement, parent)
        {
            Model = svgElement;

            _isInitialized = false;

            InitializePathGeometry();

            _isInitialized = true;

            SaveCurrentValues();
        }
        #endregion

        #region Properties

        public SVGElement Model
        {
            get => m_model;
            protected set
            {
                if (Equals(m_model, value))
                {
                    return;
                }

                m_model = value;
                OnPropertyChanged("Data");
                OnPropertyChanged("Model");
            }
        }

        public PathGeometry PathGeometry
        {
            get => _pathGeometry;
            // The geometry is frozen only for a read-only document, after which it can no longer
            // change. ActualRect and Geometry depend on this value, so both are raised.
            set
            {
                if (_pathGeometry != value)
                {
                    _pathGeometry = value;

                    OnPropertyChanged("ActualRect");
                    OnPropertyChanged("PathGeometry");
                    if (OwnerDocument.IsReadOnly && _pathGeometry != null)
                    {
                        _pathGeometry.Freeze();

                    }
                    OnPropertyChanged(() => this.PathGeometry);
                    OnPropertyChanged(() => this.Geometry);
                }
            }
        }


        public override bool IsCarvePropertyEnabled => true;


        private SVGElement m_model;
        private PathGeometry _pathGeometry = null;
        #endregion

        private void  _pathGeometry_Changed(object sender, EventArgs e)
        {
            OnPropertyChanged(() => this.ActualRect);
        }

        public string Data
        {
            get => Model.Data;
            // The new string is re-parsed unless OnSave is the caller. OnSave turns _updatePath
            // off so the geometry it just serialized is not rebuilt.
            set
            {
                if (Model.Data != value)
                {
                    Model.Data = value;
                    OnPropertyChanged(() => this.Data);
                    if (_updatePath)
                    {
                        InitializePathGeometry();
                    }
                }

                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// An empty or whitespace string clears the geometry. A string that fails to parse is
        /// logged and leaves the previous geometry in place.
        /// </summary>
        public virtual void InitializePathGeometry()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.Data))
                {
                    PathGeometry = StringToPathGeometry(Data);
                }
                else
                {
                    PathGeometry = null;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        /// <summary>
        /// Parses path markup with WPF's GeometryConverter and copies its figures, expanding each
        /// PolyLineSegment into one LineSegment per point. For example, a polyline through three
        /// points becomes three line segments. All other segments are reused as they are.
        /// </summary>
        private static PathGeometry StringToPathGeometry(string data)
        {
            var geo = System.Windows.Media.PathGeometry.CreateFromGeometry(new System.Windows.Media.GeometryConverter().ConvertFromString(data) as Geometry);

            //存在polylinesegment类型的segment，无法序列化，所以转为全是LineSegment的path
            var temp = new PathGeometry();
            foreach (PathFigure pathFigure in geo.Figures)
            {
                var newFigure = new PathFigure
                {
                    IsClosed = pathFigure.IsClosed,
                    StartPoint = pathFigure.StartPoint
                };

                temp.Figures.Add(newFigure);
                foreach (var segment in pathFigure.Segments)
                {
                    if (segment is PolyLineSegment)
                    {
                        foreach (var point in (segment as PolyLineSegment).Points)
                        {
                            var line = new LineSegment()
                            {
                                Point = point
                            };

                            newFigure.Segments.Add(line);
                        }
                    }
                    else
                    {
                        newFigure.Segments.Add(segment);
                    }
                }
            }

            return temp;
        }

        protected override Geometry GetGeometry()
        {
            return PathGeometry;
        }

        /// <summary>
        /// The geometry is rescaled before the base handling runs, so it already matches the new
        /// size.
        /// </summary>
        public override void OnSizeChanged()
        {
            OnStretch();
            base.OnSizeChanged();
        }

        public override Rect ActualRect
        {
            get
            {
                try
                {
                    if (PathGeometry == null)
                    {
                        return base.ActualRect;
                    }

                    var rect = default(Rect);
                    // Bounds is read on the dispatcher that owns the geometry; a frozen geometry
                    // has no dispatcher and is read directly. If the 5-second Invoke times out,
                    // rect keeps its default of zero size at (0,0).
                    if (PathGeometry.Dispatcher != null
                        && PathGeometry.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                    {
                        PathGeometry.Dispatcher.Invoke(new Action(() => { rect = PathGeometry.Bounds; }), TimeSpan.FromSeconds(5), DispatcherPriority.Send);
                    }
                    else
                    {
                        rect = PathGeometry.Bounds;
                    }

                    var width = rect.Width;
                    var height = rect.Height;

                    // An empty geometry reports infinite or negative size, so such widths and
                    // heights become 0.
                    if (double.IsNaN(width) || double.IsInfinity(width) || width < 0.0)
                    {
                        width = 0D;
                    }

                    if (double.IsNaN(height) || double.IsInfinity(height) || height < 0.0)
                    {
                        height = 0D;
                    }

                    // Shifts the geometry bounds by Left and Top, then rotates the box by
                    // -RotateAngle degrees about (Left + width/2, Top + height/2) and takes the
                    // axis-aligned bounds of the result. Example: Left 0, Top 0, bounds 0,0,20,10
                    // and RotateAngle 90 give a centre of (10,5), dx 5 and dy 15, and a result at
                    // x 5, y -5 with width 10 and height 20.
                    var result = new Rect(this.Left + rect.Left
                                            , this.Top + rect.Top ,width,height);

                    var centerX = this.Left + width / 2;
                    var centerY = this.Top + height / 2;


                    double angle = -RotateAngle * (Math.PI / 180);

                    var cos = (double)Math.Cos(angle);
                    var sin = (double)Math.Sin(angle);

                    var m21 = -(double)Math.Sin(angle);
                    var m22 = (double)Math.Cos(angle);

                    var dx = (double)(centerX * (1 - Math.Cos(angle)) + centerY * Math.Sin(angle));
                    var dy = (double)(centerY * (1 - Math.Cos(angle)) - centerX * Math.Sin(angle));

                    result.Transform(new Matrix(cos, sin, m21, m22, dx, dy));

                    return result;
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                    // Any failure falls back to the element's plain position and size.
                    return new Rect(this.Left, this.Top, this.Width, this.Height);
                }
            }
        }

        /// <summary>
        /// Scales the geometry so its bounds match Width and Height. For example, bounds of 50 by
        /// 20 with Width 100 and Height 10 give factors of 2 and 0.5. It does nothing without a
        /// geometry, or when the bounds are empty or have no width or height, which would divide by
        /// zero.
        /// </summary>
        private void OnStretch()
        {
            if (PathGeometry == null)
            {
                return;
            }

            var rect = PathGeometry.Bounds;
            if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            var scaleX = Width / rect.Width;
            var scaleY = Height / rect.Height;

            PathGeometry = new PathGeometryBuilder().Scale(PathGeometry, scaleX, scaleY);
            OnPropertyChanged(() => this.Geometry);
        }

        /// <summary>
        /// Serializes a frozen clone on the geometry's own thread, falling back to the application
        /// dispatcher when the geometry has none, as with a frozen one. _updatePath is restored in
        /// finally even after an error. When the view model is not yet initialized, the early
        /// return also skips base.OnSave.
        /// </summary>
        public override void OnSave()
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                _updatePath = false;


                if (PathGeometry == null)
                {
                    this.Data = string.Empty;
                }
                else
                {
                    var tempPathGeometry = default(PathGeometry);

                    var dispatcher = PathGeometry.Dispatcher;
                    if (dispatcher == null)
                        dispatcher = Application.Current.Dispatcher;

                    if (dispatcher.Thread == System.Threading.Thread.CurrentThread)
                    {
                        tempPathGeometry = PathGeometry .Clone();
                        tempPathGeometry.Freeze();
                    }
                    else
                    {
                        dispatcher.Invoke(new Action(() =>
                            {
                                tempPathGeometry = PathGeometry.Clone();
                                tempPathGeometry.Freeze();
                            }));
                    }

                    this.Data = new System.Windows.Media.GeometryConverter().ConvertToString(tempPathGeometry);
                }
            }

            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                _updatePath = true;
            }

            base.OnSave();
        }

        /// <summary>
        /// OnSave runs first so that the Data string in the snapshot matches the current, possibly
        /// rescaled, geometry.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }

            var dic = base.GetCurrentValues();

            this.OnSave();
            dic["Data"] = this.Data;

            return dic;
        }

        /// <summary>
        /// This is off only while OnSave writes Data, so the Data setter doesn't parse back the
        /// string just produced.
        /// </summary>
        private bool _updatePath = true;
        private bool _isInitialized;
    }
}
