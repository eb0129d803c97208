/*
 * Places a PenAdornerView over the adorned element. The view is built around the element's
 * DataContext and kept in a VisualCollection that the child-count and GetVisualChild overrides
 * report to WPF. ArrangeOverride sizes it to the adorner's full final area.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class PenAdorner : Adorner
{

    #region Private

    private VisualCollection _visuals;

    #endregion



    #region Public
    public PenAdorner(FrameworkElement element)
        : base(element)
    {
        // When the DataContext is not a DocumentViewModel, the as cast passes null to the view.
        View = new PenAdornerView(element.DataContext as DocumentViewModel);
        _visuals = new VisualCollection(this);
        _visuals.Add(View);
    }

    public PenAdornerView View { get; private set; }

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
