/*
 * Places an EraserView over the adorned element. The constructor creates the view, gives it the
 * element's DataContext and stores it in a VisualCollection. VisualChildrenCount and
 * GetVisualChild then expose that collection to WPF as the adorner's single child, and
 * ArrangeOverride stretches the view across the whole arranged size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class EraserAdorner : Adorner
{

    #region Private

    private VisualCollection _visuals;

    #endregion



    #region Public
    public EraserAdorner(FrameworkElement element)
        : base(element)
    {
        // Creating the collection with this as its parent links each added visual into the
        // adorner's visual tree.
        _visuals = new VisualCollection(this);
        EraserView = new EraserView();
        EraserView.DataContext = element.DataContext;
        _visuals.Add(EraserView);
    }

    public EraserView EraserView { get; private set; }

    #endregion



    #region Override


    protected override Size MeasureOverride(Size constraint)
    {

        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        EraserView.Arrange(new Rect(finalSize));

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
