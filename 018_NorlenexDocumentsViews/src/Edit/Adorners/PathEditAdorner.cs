/*
 * Places a PathEditView over the adorned element. The view shares the element's DataContext and
 * has its path data bound to that context's PathGeometry. It is held in a VisualCollection that
 * the child-count and GetVisualChild overrides report to WPF, and ArrangeOverride stretches it
 * over the full arranged size.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class PathEditAdorner : Adorner
{


    #region Private

    private VisualCollection _visuals;

    #endregion



    #region Public
    public PathEditAdorner(FrameworkElement element)
        : base(element)
    {
        View = new PathEditView();
        View.DataContext = element.DataContext;

        // OneWay means changes flow only from the DataContext's PathGeometry into
        // PathDataProperty. Values set on the view are not written back through this binding. The
        // binding resolves against the DataContext assigned just above.
        View.SetBinding(PathEditView.PathDataProperty, new Binding("PathGeometry") { Mode = BindingMode.OneWay });

        _visuals = new VisualCollection(this);
        _visuals.Add(View);
    }

    public PathEditView View { get; private set; }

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
