/*
 * Shows a RectSelectionView over the adorned element. The view is built from the given start and
 * end points and shares the element's DataContext. It lives in a VisualCollection that the
 * child-count and GetVisualChild overrides expose to WPF as the single child, and ArrangeOverride
 * stretches it over the adorner's full arranged size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class RectSelectionAdorner : Adorner
{

    #region Private

    private VisualCollection _visuals;

    private UIElement _target;

    #endregion


    #region Public
    /// <summary>
    /// The two points are passed to the view unchanged.
    /// </summary>
    public RectSelectionAdorner(FrameworkElement element, Point startPoint, Point endPoint)
        : base(element)
    {
        _target = element;
        _visuals = new VisualCollection(this);
        SelectionView = new RectSelectionView(startPoint, endPoint);
        SelectionView.DataContext = element.DataContext;
        _visuals.Add(SelectionView);

    }

    public RectSelectionView SelectionView { get; private set; }
    #endregion



    #region Override


    protected override Size MeasureOverride(Size constraint)
    {

        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        SelectionView.Arrange(new Rect(finalSize));

        return base.ArrangeOverride(finalSize);
    }

    protected override int VisualChildrenCount
    {
        get
        {
            return _visuals.Count;
        }
    }

    protected override Visual GetVisualChild(int index)
    {
        return _visuals[index];
    }

    #endregion
}
