/*
 * Wraps an Anchor for binding. Point reads and writes through the anchor's GetPoint and SetPoint,
 * and IsFirstPoint is a flag held only here. Both properties raise change notifications only when
 * the value differs.
 */
using Avalonia;
using Norlenex.Document.Views.VectorElements;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Norlenex.Document.Views.ViewModels;
public class AnchorViewModel : ObservableObject {

    public AnchorViewModel(Anchor anchor) {
        this.Anchor = anchor;
    }

    public Anchor Anchor {
        get;
        protected set;
    }
    public Point Point {
        get {
            var p = this.Anchor.GetPoint();
            return new Point(p.X, p.Y);
        }
        set {
            // Compares against the anchor's current point, so setting an equal point neither
            // writes to the anchor nor notifies.
            if (Point != value) {
                var p = new Avalonia.Point(value.X, value.Y);
                this.Anchor.SetPoint(p);
                OnPropertyChanged(nameof(Point));
            }
        }
    }
    private bool _isFirstPoint = false;
    public bool IsFirstPoint {
        get { return _isFirstPoint; }
        set {
            if (_isFirstPoint != value) {
                _isFirstPoint = value;
                OnPropertyChanged(nameof(IsFirstPoint));
            }
        }
    }
}
