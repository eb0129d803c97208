/*
 * Holds one carousel image and whether it is selected; both setters raise a change notification on
 * every assignment, even when the value is unchanged.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norlenex.Editor.ViewModels.Users;

public class CarouselViewModel : ObservableObject
{
    private Bitmap _image;
    public Bitmap Image
    {
        get => _image;
        set
        {
            _image = value;
            OnPropertyChanged(nameof(Image));
        }
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public CarouselViewModel(Bitmap image)
    {
        this.Image = image;
    }
}
