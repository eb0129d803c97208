/*
 * Presents a triangle whose apex is placed by an edit point and whose corners can be rounded. Its
 * three vertices are recomputed from Width, Height and the model's EditPointPercent whenever the
 * size or the edit point changes. GetGeometry passes the vertices and CornerRadius to
 * RoundTriangle to build a frozen geometry.
 */
namespace Norlenex.Documents.ViewModels.Paths
{
    using System.Windows;
    using System.Windows.Media;

    using Geometrys;
    using Norlenex.Documents.Elements.Paths;

    public class TriangleViewModel : PathWithEditPointViewModel
    {
        /// <summary>
        /// The vertices stay at (0,0) until InitializePoints runs at the end of construction.
        /// </summary>
        public TriangleViewModel(TriangleElement element, DocumentViewModel parent)
            : base(element, parent)
        {
            this.Model = element;
            SaveCurrentValues();

            InitializePoints();
        }

        protected override void OnHeightChanged(double oldHeight, double newHeight)
        {
            base.OnHeightChanged(oldHeight, newHeight);
            this.InitializePoints();
        }

        protected override void OnWidthChanged(double oldWidth, double newWidth)
        {
            base.OnWidthChanged(oldWidth, newWidth);
            this.InitializePoints();
        }

        /// <summary>
        /// The vertices are updated before the base handling runs, so the base works with the
        /// vertices for the new edit point.
        /// </summary>
        public override void OnEditPointChanged()
        {
            this.InitializePoints();

            base.OnEditPointChanged();
        }

        #region Properties

        public Point PointA
        {
            get { return _pointA; }
            set
            {
                if (_pointA != value)
                {
                    _pointA = value;
                    OnPropertyChanged("PointA");
                    OnPropertyChanged(() => this.PointA);
                }
            }
        }
        public Point PointB
        {
            get { return _pointB; }
            set
            {
                if (_pointB != value)
                {
                    _pointB = value;
                    OnPropertyChanged("PointB");
                    OnPropertyChanged(() => this.PointB);
                }
            }
        }

        public Point PointC
        {
            get { return _pointC; }
            set
            {
                if (_pointC != value)
                {
                    _pointC = value;
                    OnPropertyChanged("PointC");
                    OnPropertyChanged(() => this.PointC);
                }
            }
        }

        /// <summary>
        /// Within 0 to 1, apex A is the edit point above base B (Width, Height) and C (0, Height).
        /// Below 0, the apex is pinned at the top-left and C moves left of the box by Width times
        /// ActualEditPointPercent. Above 1, the apex is pinned at the top-right and B moves to
        /// Width times (2 - ActualEditPointPercent). Example with Width 100: an
        /// ActualEditPointPercent of 1.5 puts B at x 50.
        /// </summary>
        protected virtual void InitializePoints()
        {
            if (Model.EditPointPercent >= 0 && Model.EditPointPercent <= 1)
            {
                this.PointA = this.EditPoint;
                this.PointB = new Point(this.Width, this.Height);
                this.PointC = new Point(0, this.Height);
            }
                // 编辑点在AC边上，但是在AC延长线上
            else if (Model.EditPointPercent < 0)
            {
                this.PointA = new Point(0, 0);
                this.PointB = new Point(this.Width, this.Height);
                this.PointC = new Point(-this.Width * this.ActualEditPointPercent, this.Height);
            }
            else
            {
                this.PointA = new Point(this.Width, 0);
                this.PointB = new Point(this.Width * (2 - this.ActualEditPointPercent), this.Height);
                this.PointC = new Point(0, this.Height);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Model with the triangle-specific element. A new model raises CornerRadius
        /// because that value is read from it.
        /// </summary>
        public new TriangleElement Model
        {
            get => _model;
            private set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                OnPropertyChanged("CornerRadius");
                OnPropertyChanged("Model");
            }
        }

        #region Radius

        /// <summary>
        /// Geometry is raised along with the radius because GetGeometry rounds the corners with it.
        /// CornerRadius is raised again even when unchanged, so bindings re-read the stored value.
        /// </summary>
        public double CornerRadius
        {
            get { return Model.CornerRadius; }
            set
            {
                if (Model.CornerRadius != value)
                {
                    Model.CornerRadius = value;
                    OnPropertyChanged(() => this.CornerRadius);
                    OnPropertyChanged(() => this.Geometry);
                }

                OnPropertyChanged("CornerRadius");
            }
        } 
        #endregion

        #endregion

        /// <summary>
        /// Adds the corner radius to the base snapshot, or returns null while no model is set.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }

            var dic = base.GetCurrentValues();
            dic["CornerRadius"] = this.CornerRadius;

            return dic;
        }

        protected override Geometry GetGeometry()
        {
            var polygon = new RoundTriangle(this.PointA, this.PointB, this.PointC, this.CornerRadius);
            var geo = polygon.GetGeometry();

            // RoundTriangle may return no geometry, so freezing is skipped when the result is
            // null.
            geo?.Freeze();

            return geo;
        }

        private Point _pointA;
        private Point _pointB;
        private Point _pointC;
        private TriangleElement _model;
    }
}
