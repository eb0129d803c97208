/*
 * Builds the image list for the login screen's carousel from two PNG files bundled as Avalonia
 * assets and wraps each in a CarouselViewModel. SelectedImage keeps the items' IsSelected flags in
 * step with the current choice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Collections.ObjectModel;

namespace norlenex.Editor.ViewModels.Users
{
    /// <summary>
    /// 登录轮播视图模型，用于管理登录界面的轮播图片
    /// </summary>
    public class LoginCarouselViewModel : ObservableObject
    {
        // 轮播项列表
        private ObservableCollection<CarouselViewModel> _images;

        // 当前选中的轮播项
        private CarouselViewModel _selectedImage;

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginCarouselViewModel()
        {
            // The collection must exist before Initialize, because Initialize adds to it.
            Images = new ObservableCollection<CarouselViewModel>();

            Initialize();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            // Opens the asset by its avares URI and decodes it into a Bitmap. The images are added
            // in file order, LoginCarousel1 then LoginCarousel2.
            Bitmap image = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/User/LoginCarousel1.png"), null));
            if (image != null)
            {
                Images.Add(new CarouselViewModel(image));
            }

            image = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/User/LoginCarousel2.png"), null));
            if (image != null)
            {
                Images.Add(new CarouselViewModel(image));
            }
        }

        /// <summary>
        /// 轮播项列表
        /// </summary>
        public ObservableCollection<CarouselViewModel> Images
        {
            get
            {
                return _images;
            }
            set
            {
                // No equality check, so assigning the same collection still raises the change
                // notification.
                _images = value;
                OnPropertyChanged("Images");
            }
        }

        /// <summary>
        /// 当前选中的轮播项
        /// </summary>
        public CarouselViewModel SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                if (_selectedImage != value)
                {
                    // The previously selected item is cleared before the new one is marked.
                    // Through this setter, at most one item carries IsSelected = true.
                    if (_selectedImage != null)
                    {
                        _selectedImage.IsSelected = false;
                    }

                    _selectedImage = value;

                    if (_selectedImage != null)
                    {
                        // A null value only clears the old item, leaving no image flagged as
                        // selected.
                        _selectedImage.IsSelected = true;
                    }

                    OnPropertyChanged("SelectedImage");
                }
            }
        }
    }
}
