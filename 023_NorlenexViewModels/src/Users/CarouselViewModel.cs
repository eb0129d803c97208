/*
 * Holds one carousel slide: its image and whether it is the slide currently shown. Each property
 * raises notifications only when its value actually changes.
 */
using System.Linq.Expressions;
using System.Windows.Media;
using Utils.MVVM;

namespace Norlenex.ViewModels.Users
{
    public class CarouselViewModel : ObservableObject
    {
        #region Constructor
        public CarouselViewModel(ImageSource image)
        {
            Image = image;
        }
        #endregion

        #region Public Properties

        #region Image
        private ImageSource _image; 
        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                // object.Equals handles null on either side, so assigning null over null returns
                // early without notifying.
                if (object.Equals(_image, value))
                {
                    return;
                }
                
                _image = value;
                // Listeners receive two notifications per change, one from the name string and one
                // from the expression form.
                OnPropertyChanged("Image");

                OnPropertyChanged(() => Image);
            }
        }
        #endregion

        #region IsSelected
        private bool _isSelected;
        /// <summary>
        /// Determines whether current carousel is selected. A carousel is selected means it is displaying.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Toggling to the same value is ignored, so selection handlers are not re-run.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");

                OnPropertyChanged(() => IsSelected);
            }
        }
        #endregion

        #endregion
    }
}
