/*
 * Keeps a label preview grid in step with a PrintLabelViewModel. The view model arrives through
 * Initialize or through the data context. Changes to its shape, mirroring or colour inversion
 * re-run Initialize on the same view model through a LazyBackgroundWorker and UIAction.Run.
 * Handlers are removed before being added, so repeated runs never stack subscriptions, and Dispose
 * unhooks them and clears DocVM.
 */
using Norlenex.Document.Views;
using Norlenex.Document.Views.ViewModels;
using norlenex.Editor.ViewModels;
using norlenex.Util;
using System;
using System.ComponentModel;

namespace norlenex.Editor.Print;

public class LabelGrid : DocumentPreviewGrid
{
    private LazyBackgroundWorker? _lazyBackgroundWorker;

    public LabelGrid()
    {
        _lazyBackgroundWorker = new LazyBackgroundWorker(StartInitialize);

        DataContextChanged += LabelGrid_DataContextChanged;
    }

    public override void Initialize(DocumentViewModel docVM)
    {
        base.Initialize(docVM);
        (docVM as PrintLabelViewModel)!.PrintCompleted -= LabelViewModel_PrintCompleted;
        (docVM as PrintLabelViewModel)!.PrintCompleted += LabelViewModel_PrintCompleted;
        (docVM as PrintLabelViewModel)!.PropertyChanged -= PrintLabelViewModel_PropertyChanged;
        (docVM as PrintLabelViewModel)!.PropertyChanged += PrintLabelViewModel_PropertyChanged;
    }
    public  override void Dispose()
    {
        if (DocVM is PrintLabelViewModel vm)
        {
            vm.PrintCompleted -= LabelViewModel_PrintCompleted;
            vm.PropertyChanged -= PrintLabelViewModel_PropertyChanged;
        }
        base.Dispose();
        DocVM = null!;
    }
    private void LabelViewModel_PrintCompleted(object? sender, EventArgs e)
    {
     

    }
    private void StartInitialize()
    {
      
        UIAction.Run(() =>
        {
            // Dispose clears DocVM, so a run that arrives after it does nothing.
            if (DocVM != null)
            {
                Initialize(DocVM);
            }
        });
    }

    private void LabelGrid_DataContextChanged(object? sender, EventArgs e)
    {
        // The print view's label, handed down as the data context, is laid out once per view
        // model (Initialize sets DocVM before it sets the data context again).
        if (DataContext is PrintLabelViewModel vm && vm != DocVM)
        {
            Initialize(vm);
        }
    }
    private void PrintLabelViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these three properties trigger a re-layout; any other property change is ignored.
        if (e.PropertyName == nameof(PrintLabelViewModel.DocumentShape))
        {
            _lazyBackgroundWorker?.Run();
        }
        if (e.PropertyName == nameof(PrintLabelViewModel.MirrorType))
        {
            _lazyBackgroundWorker?.Run();
        }
        if (e.PropertyName == nameof(PrintLabelViewModel.IsInvertColor))
        {
            _lazyBackgroundWorker?.Run();
        }
    }
}
