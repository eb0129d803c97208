/*
 * Presents an ArrowElement as a closed seven-point path whose head and body proportions come from
 * the model. InitializePathGeometry builds the untransformed outline, freezes it and caches it in
 * PathGeometry. That cache is rebuilt whenever Width, Height, HeaderHeightPercent or
 * BodyWidthPercent change. GetGeometry then derives the drawn shape from the cache, turning it 180
 * degrees about the box center when ArrowDirection is LeftToRight. Model must be assigned before
 * the cache is first built, because every proportion is read through it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Carving;

namespace Norlenex.Documents.ViewModels.Paths
{
    /// <summary>
    /// 箭头的ViewModel层
    /// </summary>
    public class ArrowViewModel : PathViewModel, ICarvingViewModel
    {
        /// <summary>
        /// 初始化<see cref="ArrowViewModel"/>的新实例
        /// </summary>
        public ArrowViewModel(ArrowElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            // Assigned before InitializePathGeometry below, which reads HeaderHeightPercent and
            // BodyWidthPercent through Model and would throw on a null model.
            Model = element;

            // Listens to this view model's own notifications, so a change reported as RotateAngle
            // also re-announces ArrowDirection to bindings.
            PropertyChanged += ArrowViewModel_PropertyChanged;
            InitializePathGeometry();
        }

        private void ArrowViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RotateAngle")
            {
                OnPropertyChanged(() => ArrowDirection);
            }
        }

        /// <summary>
        /// Backing field for Model; in this class it is only set by the constructor, through the
        /// private setter.
        /// </summary>
        private ArrowElement _model;

        /// <summary>
        /// Cached frozen outline with no transform, pointing toward x = 0. It is replaced as a
        /// whole on each rebuild.
        /// </summary>
        private PathGeometry _pathGeometry;

        /// <summary>
        /// 获取或设置该<see cref="ArrowViewModel"/>封装的<see cref="ArrowElement"/>
        /// </summary>
        public ArrowElement Model
        {
            get
            {
                return _model;
            }
            private set
            {
                // Re-announces every wrapper property that reads through the model, since all of
                // them change with it.
                if (!Equals(_model, value))
                {
                    _model = value;
                    OnPropertyChanged("ArrowDirection");
                    OnPropertyChanged("HeaderHeightPercent");
                    OnPropertyChanged("BodyWidthPercent");
                    OnPropertyChanged("Model");
                }
            }
        }

        /// <summary>
        /// 获取该<see cref="ArrowViewModel"/>支持的方向集合
        /// </summary>
        public List<ArrowDirection> ArrowDirections
        {
            // Returns one static list shared by every arrow instance, holding RightToLeft and
            // LeftToRight.
            get
            {
                return _directions;
            }
        }

        /// <summary>
        /// 获取或设置该<see cref="ArrowViewModel"/>当前方向
        /// </summary>
        public ArrowDirection ArrowDirection
        {
            get
            {
                return Model.Direction;
            }
            set
            {
                // Only Geometry is refreshed, not PathGeometry. The cached outline is the same for
                // both directions, and GetGeometry applies the rotation.
                if (Model.Direction != value)
                {
                    Model.Direction = value;
                    this.OnPropertyChanged(() => ArrowDirection);
                    this.OnPropertyChanged(() => Geometry);
                }
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// A new size changes headerWidth, bodyHeight and bodyTop, so the cached outline is rebuilt
        /// after the base handling.
        /// </summary>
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
        /// 获取或设置箭头头占该箭头总宽度的比例
        /// </summary>
        public double HeaderHeightPercent
        {
            get
            {
                return Model.HeaderHeightPercent;
            }
            set
            {
                // Fraction of Width taken by the head. A change rebuilds the cached outline, and
                // the rebuild also re-announces Geometry.
                if (Model.HeaderHeightPercent != value)
                {
                    Model.HeaderHeightPercent = value;
                    this.OnPropertyChanged(() => HeaderHeightPercent);
                    InitializePathGeometry();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取或设置箭头身体占该箭头总高度的比例
        /// </summary>
        public double BodyWidthPercent
        {
            get
            {
                return Model.BodyWidthPercent;
            }
            set
            {
                // Fraction of Height taken by the body band, which is centred vertically; a change
                // rebuilds the outline in the same way as HeaderHeightPercent.
                if (Model.BodyWidthPercent != value)
                {
                    Model.BodyWidthPercent = value;
                    this.OnPropertyChanged(() => BodyWidthPercent);
                    InitializePathGeometry();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取当前属性值字典
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetCurrentValues()
        {
            var result = base.GetCurrentValues();

            // Without a model only the base values are returned, since the three arrow values all
            // read through Model.
            if (Model == null)
            {
                return result;
            }

            result["ArrowDirection"] = ArrowDirection;
            result["HeaderHeightPercent"] = HeaderHeightPercent;
            result["BodyWidthPercent"] = BodyWidthPercent;
            return result;
        }



        /// <summary>
        /// 获取或设置箭头的原始形状（未应用Transform）
        /// </summary>
        public PathGeometry PathGeometry
        {
            get { return _pathGeometry; }
            set
            {
                // Compared by reference because each rebuild creates a new frozen geometry.
                if (!ReferenceEquals(_pathGeometry, value))
                {
                    _pathGeometry = value;
                    OnPropertyChanged("PathGeometry");
                    this.OnPropertyChanged(() => PathGeometry);
                }
            }
        }

        /// <summary>
        /// 对该箭头的PathGeometry进行初始化操作
        /// </summary>
        private void InitializePathGeometry()
        {
            // Traced for Width 100, Height 40, HeaderHeightPercent 0.3 and BodyWidthPercent 0.5:
            // headerWidth is 30, bodyHeight 20 and bodyTop 10. That gives the tip (0,20), then
            // (30,0), (30,10), (100,10), (100,30), (30,30), (30,40), and the figure closes back to
            // the tip, so the head points toward x = 0.
            PathGeometry geo = new PathGeometry();
            PathFigure figure = new PathFigure();
            geo.Figures.Add(figure);
            figure.StartPoint = new Point(0, Height / 2);
            figure.IsClosed = true;

            Double headerPercent = HeaderHeightPercent;
            Double bodyPercent = BodyWidthPercent;

            Double headerWidth = headerPercent * Width;
            Double bodyHeight = bodyPercent * Height;
            Double bodyTop = (Height - bodyHeight) / 2;

            figure.Segments.Add(new LineSegment { Point = new Point(headerWidth, 0) });
            figure.Segments.Add(new LineSegment { Point = new Point(headerWidth, bodyTop) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, bodyTop) });
            figure.Segments.Add(new LineSegment { Point = new Point(Width, bodyTop + bodyHeight) });
            figure.Segments.Add(new LineSegment { Point = new Point(headerWidth, bodyTop + bodyHeight) });
            figure.Segments.Add(new LineSegment { Point = new Point(headerWidth, Height) });
            // Frozen so it cannot be altered afterwards; GetGeometry therefore works on a clone
            // when it needs a transform.
            geo.Freeze();

            PathGeometry = geo;
            // The drawn geometry derives from this cache, so it is re-announced after every
            // rebuild.
            this.OnPropertyChanged(() => Geometry);
        }

        /// <summary>
        /// 获取该<see cref="ArrowViewModel"/>所绘制的路径
        /// </summary>
        /// <returns>表示图形的<see cref="Geometry"/>.</returns>
        protected override Geometry GetGeometry()
        {
            PathGeometry geo = PathGeometry;
            // LeftToRight is produced by turning the left-pointing outline 180 degrees about the
            // box center; the other direction uses the cache unchanged.
            if (ArrowDirection == ArrowDirection.LeftToRight)
            {
                // The cache is frozen, so the transform is set on an unfrozen copy.
                geo = geo.Clone();
                geo.Transform = new RotateTransform
                {
                    CenterX = Width / 2,
                    CenterY = Height / 2,
                    Angle = 180
                };
                // Bakes the rotation into the coordinates, so the returned geometry no longer
                // depends on a Transform.
                geo = geo.GetOutlinedPathGeometry(); //将Geometry转换为线对象
            }

            // On the unrotated path this is the already-frozen cache; on the rotated path it
            // freezes the new copy.
            geo.Freeze();
            return geo;
        }

        /// <summary>
        /// 获取该箭头支持的方向列表
        /// </summary>
        private static List<ArrowDirection> _directions = new List<ArrowDirection>
        {
            ArrowDirection.RightToLeft, ArrowDirection.LeftToRight
        }; //箭头支持的方向
    }

}
