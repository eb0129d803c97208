/*
 * Wraps a vector-drawing Anchor for binding. Point reads and writes the anchor's position through
 * GetPoint and SetPoint, converting to and from a WPF Point, and raises change notification only
 * when the value differs. IsFirstPoint is a separately stored flag with the same notification.
 */
using System.Linq.Expressions;
using VectorDrawing.Core.Anchors;
using System.Windows;
using Utils.MVVM;

namespace Norlenex.Documents.Views.Edit.ViewModels
{
    /// <summary>
    /// 锚点视图模型.
    /// </summary>
    public class AnchorViewModel : ObservableObject
    {
        public AnchorViewModel(Anchor anchor)
        {
            this.Anchor = anchor;
        }

        public Anchor Anchor
        {
            get;
            protected set;
        }

        public Point Point
        {
            get
            {
                var p = Anchor.GetPoint();
                var wi = new Point(p.X, p.Y);
                return wi;
            }
            set
            {
                // The comparison reads back through GetPoint, so setting an unchanged value
                // neither touches the anchor nor raises a notification.
                if (this.Point != value)
                {
                    Point p = new Point(value.X, value.Y);
                    Anchor.SetPoint(p);
                    this.OnPropertyChanged(() => this.Point);
                }
            }
        }

        private bool _isFirstPoint;
        public bool IsFirstPoint
        {
            get { return this._isFirstPoint; }
            set 
            {
                if (this._isFirstPoint != value)
                {
                    this._isFirstPoint = value;
                    this.OnPropertyChanged(() => this.IsFirstPoint);
                }
            }
        }
    }
}
