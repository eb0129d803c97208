/*
 * Places a FreePenAdornerView over the adorned element. The view is built around the element's
 * DataContext and held in a VisualCollection that the child-count and GetVisualChild overrides
 * report to WPF. ArrangeOverride gives the view the adorner's full final size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class FreePenAdorner : Adorner
{

    #region Private

    private VisualCollection _visuals;

    #endregion



    #region Public
    public FreePenAdorner(FrameworkElement element)
        : base(element)
    {
        // The as cast yields null when the DataContext is not a DocumentViewModel, and the view
        // receives that null as it is.
        View = new FreePenAdornerView(element.DataContext as DocumentViewModel);
        _visuals = new VisualCollection(this);
        _visuals.Add(View);
    }

    public FreePenAdornerView View { get; private set; }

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
