/*
 * Wraps a label view model for a tube preview to bind to; LabelVM raises a change notification on
 * every set, even when the same instance is assigned again.
 */
using Avalonia.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Print;
using norlenex.Util;
using Norlenex.Document.Views;
using System.Net.Http.Headers;


namespace norlenex.Editor.ViewModels;

public class TubePreviewViewModel : ObservableObject
{
    private LabelViewModel _labelVM;
    public LabelViewModel LabelVM
    {
        get => _labelVM;
        set
        {
            _labelVM = value;
            OnPropertyChanged(nameof(LabelVM));
        }
    }

    public TubePreviewViewModel(LabelViewModel labelVM)
    {
        this.LabelVM = labelVM;
    }
}
