/*
 * Overlays a selection view on an edit container. Which view is used depends on the container's
 * type and its DataContext. The constructor picks the view through GetSelectedView, sets the
 * element's DataContext on it and stores it as the single visual child reported by the count and
 * GetVisualChild overrides. ArrangeOverride gives the chosen view the adorner's whole final size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Norlenex.Documents.Views.Edit.AdornerViews;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Documents.Views.Edit.Adorners;

public class SelectedDocumentElementAdorner : Adorner
{


    #region Private

    private VisualCollection _visuals;

    private DocumentElementEditContainerBase _target;
    private SelectedDocumentElementViewBase _selectedView;

    #endregion



    #region Public

    public SelectedDocumentElementAdorner(DocumentElementEditContainerBase element)
        : base(element)
    {
        _target = element;
        _visuals = new VisualCollection(this);

        // GetSelectedView is virtual and is called from this base constructor. An override
        // therefore runs before any derived class's constructor body and field setup have
        // finished.
        _selectedView = GetSelectedView(_target);
        _selectedView.DataContext = element.DataContext;
        _visuals.Add(_selectedView);
    }

    /// <summary>
    /// Checks run in order: a mirror edit container always gets the mirror view, even if its
    /// DataContext is a line. Otherwise an ILineViewModel DataContext selects LineEditView, and
    /// everything else gets the generic SelectedDocumentElementView. The constructor sets
    /// DataContext again afterwards, so the assignment in the mirror branch is repeated.
    /// </summary>
    protected virtual SelectedDocumentElementViewBase GetSelectedView(DocumentElementEditContainerBase element)
    {
        if (element is ElementMirrorEditView)
        {
            var view = new SelectedDocumentElementMirrorView(element as ElementMirrorEditView);
            view.DataContext = element.DataContext;
            return view;
        }
        else if (element.DataContext is ILineViewModel)
        {
            return new LineEditView(element);
        }
        else
        {
            return new SelectedDocumentElementView(element);
        }
    }

    #endregion



    #region Override


    protected override Size MeasureOverride(Size constraint)
    {
        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _selectedView.Arrange(new Rect(finalSize));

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
