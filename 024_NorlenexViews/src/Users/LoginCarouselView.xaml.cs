/*
 * Runs an image carousel for the login screen. A background thread wakes every five seconds and
 * hands Switch to UIAction.Run; Switch advances a wrapping index, loads the picture with SetImage
 * and slides it in with StartStoryboard. Two image slots take turns. _imageFlag picks the slot
 * SetImage fills and the panel StartStoryboard brings in, so each picture enters while the
 * previous one leaves. A banner click jumps to its picture through the same two calls and sets
 * _switchByUser so the next timer tick is skipped. The loop stops for good once Switch finds the
 * control unloaded or hidden.
 */
using Norlenex.ViewModels.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Utils;
using UserControl = System.Windows.Controls.UserControl;

namespace Norlenex.Views.Users
{
    public partial class LoginCarouselView : UserControl
    {
        /// <summary>
        /// Cleared only by Switch; the thread then exits after its current sleep, and nothing in
        /// this class starts it again.
        /// </summary>
        private bool _isContinue = true;

        private Thread _thread = null;
        private int _index = 0;
        private LoginCarouselViewModel _loginCarouselViewModel;
        /// <summary>
        /// Toggled before every SetImage, so consecutive pictures alternate between the two slots.
        /// </summary>
        private bool _imageFlag = false;
        /// <summary>
        /// A click sets this, and the next tick clears it instead of switching. The next automatic
        /// switch therefore comes 5 to 10 seconds after the click, depending on where the timer
        /// was.
        /// </summary>
        private bool _switchByUser = false;
        private Storyboard _storyboard = null;
        public LoginCarouselView()
        {
            InitializeComponent();

            _loginCarouselViewModel = new LoginCarouselViewModel();
            // Initialize must run after the view model exists, because SetImage reads its Images.
            Initialize();

            DataContext = _loginCarouselViewModel;
        }
        private void Initialize()
        {
            // _imageFlag is still false here, so the first picture goes into Image1 with no
            // animation.
            SetImage(0);
            _thread = new Thread(Run);
            // A background thread does not keep the process alive when the application shuts down.
            _thread.IsBackground = true;
            _thread.Start();
        }
        private void Run()
        {
            while (_isContinue)
            {
                Thread.Sleep(5000);
                if (!_switchByUser)
                {
                    UIAction.Run(new Action(Switch));
                }
                else
                {
                    _switchByUser = false;
                }
            }
        }
        private void Switch()
        {
            if (IsLoaded && IsVisible)
            {
                _index++;
                // Wraps around. With 3 images, index 2 becomes 3, which resets to 0. With no
                // images it resets to 0 and SetImage returns without showing anything.
                if (_index >= _loginCarouselViewModel.Images.Count)
                {
                    _index = 0;
                }
                _imageFlag = !_imageFlag;
                SetImage(_index);
                StartStoryboard();
            }
            else
            {
                _isContinue = false;
            }
        }
        private void SetImage(int index)
        {
            System.Windows.Controls.Image image1 = Image1;
            if (_imageFlag)
            {
                image1 = Image2;
            }
            // A copy is taken, and an out-of-range index returns silently rather than throwing.
            List<CarouselViewModel> list = _loginCarouselViewModel.Images.ToList();
            if (index >= list.Count)
            {
                return;
            }
            CarouselViewModel carouselViewModel = list[index];
            // Keeps the view model's selection in step with the picture actually shown.
            _loginCarouselViewModel.SelectedImage = carouselViewModel;
            image1.Source = carouselViewModel.Image;
            image1.DataContext = carouselViewModel;
        }
        private void StartStoryboard()
        {
            try
            {
                FrameworkElement element1 = ImagePanel1;
                FrameworkElement element2 = ImagePanel2;
                // The panel matching _imageFlag (ImagePanel2 when true) becomes element2, the
                // incoming one, and is raised above the outgoing panel.
                if (!_imageFlag)
                {
                    element1 = ImagePanel2;
                    element2 = ImagePanel1;
                }

                Panel.SetZIndex(element1, 0);
                Panel.SetZIndex(element2, 1);

                // Falls back to 533 only when ActualWidth is NaN.
                double actualWidth = this.ActualWidth;
                if (double.IsNaN(actualWidth))
                {
                    actualWidth = 533;
                }

                _storyboard = new Storyboard();
                _storyboard.Duration = new Duration(TimeSpan.FromSeconds(1));

                // The outgoing panel moves from Canvas.Left 0 to minus the full width, sliding off
                // to the left in half a second.
                DoubleAnimation animation1 = new DoubleAnimation();
                animation1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                animation1.From = 0;
                animation1.To = -actualWidth;

                CircleEase circleEase = new CircleEase();
                circleEase.EasingMode = EasingMode.EaseOut;
                animation1.EasingFunction = circleEase;

                Storyboard.SetTarget(animation1, element1);
                Storyboard.SetTargetProperty(animation1, new PropertyPath("(Canvas.Left)"));
                _storyboard.Children.Add(animation1);

                // The incoming panel moves from plus the width to 0. At 533 it travels 533 to 0
                // while the other goes 0 to -533.
                DoubleAnimation animation2 = new DoubleAnimation();
                animation2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                animation2.From = actualWidth;
                animation2.To = 0;

                circleEase = new CircleEase();
                circleEase.EasingMode = EasingMode.EaseOut;
                animation2.EasingFunction = circleEase;

                Storyboard.SetTarget(animation2, element2);
                Storyboard.SetTargetProperty(animation2, new PropertyPath("(Canvas.Left)"));
                _storyboard.Children.Add(animation2);

                _storyboard.Begin();
            }
            catch (Exception ex)
            {
                // Animation failures are logged and swallowed, so the timer loop keeps going.
                LogUtil.Log(ex, "");
            }
        }

        private void SelectBannerButton_Click(object sender, RoutedEventArgs e)
        {
            // Each banner button's DataContext is the CarouselViewModel it stands for.
            CarouselViewModel carouselViewModel = (sender as FrameworkElement).DataContext as CarouselViewModel;
            this._switchByUser = true;
            // Clicking the picture already selected changes nothing except skipping the next tick.
            if (!carouselViewModel.IsSelected)
            {
                this._index = this._loginCarouselViewModel.Images.IndexOf(carouselViewModel);
                this._imageFlag = !this._imageFlag;
                this.SetImage(this._index);
                this.StartStoryboard();
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
