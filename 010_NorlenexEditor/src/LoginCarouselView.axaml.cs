/*
 * Runs the login page's image carousel. A background thread wakes every five seconds and hands
 * Switch to the UI thread through UIAction.Run. Switch advances the index, loads the next image
 * into whichever of Image1/Image2 is now incoming, and slides two panels: one out to the left, the
 * other in from the right. _imageFlag alternates on each switch and decides both which Image gets
 * the new picture and which panel slides in. A banner click jumps straight to the chosen image
 * with the same steps, and the next timer tick is skipped.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using norlenex.Editor.ViewModels.Users;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

using norlenex.Util;
using Avalonia.Styling;

namespace norlenex.Editor
{
    /// <summary>
    /// 登录页轮播控件
    /// </summary>
    public partial class LoginCarouselView : UserControl
    {
        private LoginCarouselViewModel _loginCarouselViewModel;
        private System.Threading.Thread? _thread;
        /// <summary>
        /// Position in the view model's Images of the image now shown; it wraps back to 0 past the
        /// end.
        /// </summary>
        private int _index;
        /// <summary>
        /// When false the new image goes to Image1 and ImagePanel1 slides in; when true it is
        /// Image2 and ImagePanel2.
        /// </summary>
        private bool _imageFlag;

        /// <summary>
        /// Cleared by Switch once the control is no longer loaded or visible, which ends the timer
        /// loop.
        /// </summary>
        private bool _isContinue = true;
        /// <summary>
        /// Set by a banner click so the next five-second tick is used up without switching, then
        /// reset.
        /// </summary>
        private bool _switchByUser;

        private Animation _storyboard;

        public LoginCarouselView()
        {
            InitializeComponent();
            _loginCarouselViewModel = new LoginCarouselViewModel();
            Initialize();
            DataContext = _loginCarouselViewModel;
        }

        private void Initialize()
        {
            // Shows the first image before the timer starts; _imageFlag is still false here, so
            // Image1 receives it.
            SetImage(0);
            _thread = new System.Threading.Thread(Run);
            // A background thread does not keep the process alive on exit.
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void Run()
        {
            while (_isContinue)
            {
                 System.Threading.Thread.Sleep(5000);
                if (_switchByUser)
                {
                    _switchByUser = false;
                    continue;
                }
                // Switch changes controls, so it is posted to the UI thread instead of running on
                // this worker thread.
                UIAction.Run(Switch);
            }
        }

        private void Switch()
        {
            if (IsLoaded && IsVisible)
            {
                _index++;
                // With three images, index 2 becomes 3 and wraps to 0.
                if (_index >= _loginCarouselViewModel.Images.Count)
                {
                    _index = 0;
                }
                // Flipped before SetImage so the new image lands in the control not currently on
                // top.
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
            var target = Image1;
            if (_imageFlag)
            {
                target = Image2;
            }
            var list = _loginCarouselViewModel.Images.ToList();
            // An index at or past the end, for example 0 with an empty list, leaves everything
            // unchanged.
            if (index >= list.Count())
            {
                return;
            }
            var item = list[index];
            _loginCarouselViewModel.SelectedImage = item;
            target.Source = item.Image;
            target.DataContext = item;
        }

        private async void StartStoryboard()
        {
            try
            {
                var panelL = ImagePanel1;
                var panelR = ImagePanel2;

                if (!_imageFlag)
                {
                    panelL = ImagePanel2;
                    panelR = ImagePanel1;
                }
                // The incoming panel is placed above the outgoing one so it covers it while
                // sliding in.
                panelL.SetValue(Canvas.ZIndexProperty, 0);
                panelR.SetValue(Canvas.ZIndexProperty, 1);

                var width = Bounds.Width;

                // If no width is available, 533 is used as the slide distance.
                if (double.IsNaN(width))
                {
                    width = 533;
                }

                // Both animations start together, but the right one waits 0.5 s, so the whole
                // switch takes about one second.
                var taskL = RunLeftPanelAnimation(panelL,width);
                var taskR = RunRightPanelAnimation(panelR, width);

                await Task.WhenAll(taskL, taskR);
            }
            catch (Exception ex)
            {
                // Exceptions are logged here because this async void method has no caller that
                // could observe them.
                Log.Error($"Error:{ex}");
            }
        }

        private async Task RunLeftPanelAnimation(Control panel,double width)
        {
            // Slides the panel from Left 0 to -width; FillMode.Forward keeps it off-screen
            // afterwards.
            var animationOut = new Animation
            {
                Duration = TimeSpan.FromSeconds(0.5),
                FillMode = FillMode.Forward,
                Easing = new SineEaseOut(),
                Children = {
                    new KeyFrame {
                        Cue = new Cue(0),
                        Setters = {
                            new Setter(Canvas.LeftProperty, 0.0)
                        }
                    },
                    new KeyFrame
                    {
                        Cue = new Cue(1),
                        Setters = {
                            new Setter(Canvas.LeftProperty, -width)
                        }
                    }
                }
            };

            await animationOut.RunAsync(panel);
        }

        private async Task RunRightPanelAnimation(Control panel, double width)
        {
            // Waits exactly as long as the outgoing slide lasts before entering from Left = width.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            var animationOut = new Animation
            {
                Duration = TimeSpan.FromSeconds(0.5),
                FillMode = FillMode.Forward,
                Easing = new SineEaseOut(),
                Children = {
                    new KeyFrame {
                        Cue = new Cue(0),
                        Setters = {
                            new Setter(Canvas.LeftProperty, width)
                        }
                    },
                    new KeyFrame
                    {
                        Cue = new Cue(1),
                        Setters = {
                            new Setter(Canvas.LeftProperty, 0.0)
                        }
                    }
                }
            };

            await animationOut.RunAsync(panel);
        }

        private void SelectBannerButton_Click(object sender, RoutedEventArgs e)
        {
            // Each banner button's DataContext is one CarouselViewModel item from Images.
            var viewModel = (sender as Control).DataContext as CarouselViewModel;
            _switchByUser = true;
            // Clicking the image already selected only skips the next automatic switch.
            if (!viewModel.IsSelected)
            {
                _index = _loginCarouselViewModel.Images.IndexOf(viewModel);
                _imageFlag = !_imageFlag;
                SetImage(_index);
                StartStoryboard();
            }
        }

        private void Image_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            _ = e.ClickCount;
        }
    }
}
