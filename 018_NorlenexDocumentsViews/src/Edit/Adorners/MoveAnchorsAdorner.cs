/*
 * Places a MoveAnchorsAdornerView over the adorned element. The view is held in a VisualCollection
 * that the child-count and GetVisualChild overrides report to WPF as the single child, and
 * ArrangeOverride gives it the adorner's full size. Unlike the sibling adorners, this one gives
 * the view no DataContext.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class MoveAnchorsAdorner : Adorner
{
    #region Private

    private VisualCollection _visuals;

    #endregion

    #region Public
    public MoveAnchorsAdorner(FrameworkElement element) : base(element)
    {
        _visuals = new VisualCollection(this);
        View = new MoveAnchorsAdornerView();
        _visuals.Add(View);
    }

    public MoveAnchorsAdornerView View { get; private set; }

    #endregion

    #region Override


    protected override Size MeasureOverride(Size constraint)
    {

        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        View.Arrange(new Rect(finalSize));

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
