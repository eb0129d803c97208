using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Print.MutilColorPrint;

namespace norlenex.Editor.ViewModels;

/// <summary>
/// One colour of a multi-colour print (MutilColorPrintViewModel.ColorInfos, listed by
/// PrintColorSelector): the printer's colour it stands for, and whether its pass is printing or
/// printed.
/// </summary>
public class ColorInfoViewModel : ObservableObject
{
    private bool _isPrinted;
    private bool _isPrinting;
    private bool _isSelected;

    public ColorInfoViewModel(ColorInfo model)
    {
        Model = model;
    }

    public ColorInfo Model { get; private set; }

    /// <summary>The swatch of the colour.</summary>
    public IBrush Color => new SolidColorBrush(Model.ColorValue);

    /// <summary>The text colour on the swatch: black on light colours, white on dark ones.</summary>
    public IBrush Foreground =>
        Model.ColorValue.R * 0.299 + Model.ColorValue.G * 0.587 + Model.ColorValue.B * 0.114 > 150 ? Brushes.Black : Brushes.White;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsPrinted
    {
        get => _isPrinted;
        set => SetProperty(ref _isPrinted, value);
    }

    public bool IsPrinting
    {
        get => _isPrinting;
        set => SetProperty(ref _isPrinting, value);
    }
}
