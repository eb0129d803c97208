/*
 * Runs a two-panel banner carousel from a PCBannerListViewModel. A background thread wakes every 5
 * seconds and hands Switch to UIAction.Run. Switch advances the index, binds the next banner to
 * the panel chosen by _imageFlag and slides the old panel out to the left while the new one comes
 * in from the right. A button click jumps to a chosen banner and skips the next timed switch. A
 * double click opens the poster URL only when online banner refresh is enabled.
 */
using HandyControl.Controls;
using Norlenex.ViewModels;
using Norlenex.ViewModels.Home;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Utils;

namespace Norlenex.Views.Home
{
    /// <summary>
    /// PCBannersView.xaml 的交互逻辑
    /// </summary>
    public partial class PCBannersView : UserControl
    {
        private PCBannerListViewModel _bannerListViewModel;
        /// <summary>
        /// Cleared by Switch once the control is unloaded or hidden; Run then exits, and nothing
        /// here restarts the carousel.
        /// </summary>
        private bool _isContinue = true;
        private Thread _thread;
        private int _index = 0;
        /// <summary>
        /// Picks the panel for the next banner: false fills ImagePanel1 and true fills ImagePanel2;
        /// it is toggled before each switch so the panels alternate.
        /// </summary>
        private bool _imageFlag = false;
        /// <summary>
        /// Set by a user click so the loop skips one wake-up; the wait is not restarted, so the
        /// next automatic switch comes 5 to 10 seconds after the click.
        /// </summary>
        private bool _switchByUser = false;
        private Storyboard _storyboard;

        public PCBannersView()
        {
            InitializeComponent();

            _bannerListViewModel = new PCBannerListViewModel();
            Initialize();
            this.DataContext = _bannerListViewModel;
        }

        private void Initialize()
        {
            // The first banner is bound to ImagePanel1 at once; the first timed switch comes 5
            // seconds later.
            SetImage(0);

            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void Run()
        {
            while (_isContinue)
            {
                Thread.Sleep(5 * 1000);

                if (_switchByUser)
                {
                    _switchByUser = false;
                    continue;
                }

                // Switch changes UI elements, so it is passed to UIAction.Run instead of running
                // on this thread.
                UIAction.Run(Switch);
            }
        }

        private void Switch()
        {
            if (this.IsLoaded && this.IsVisible)
            {
                _index += 1;
                // Wraps around: with 4 banners, index 3 advances to 4 and resets to 0.
                if (_index >= _bannerListViewModel.Banners.Count)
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
            var imagePanel = ImagePanel1;
            if (_imageFlag)
            {
                imagePanel = ImagePanel2;
            }

            // Works on a snapshot list; an index past its end, including 0 on an empty list,
            // leaves the panel unchanged.
            var list = _bannerListViewModel.Banners.ToList();
            if (index >= list.Count)
            {
                return;
            }

            var item = list[index];
            _bannerListViewModel.SelectedBanner = item;
            // Only the panel's DataContext is set; what it shows comes from that banner.
            imagePanel.DataContext = item;
        }

        private void StartStoryboard()
        {
            try
            {
                FrameworkElement ani1 = ImagePanel1;
                FrameworkElement ani2 = ImagePanel2;
                // With the flag true, ImagePanel1 slides out and ImagePanel2 slides in on top;
                // with it false, the roles swap.
                if (!_imageFlag)
                {
                    ani1 = ImagePanel2;
                    ani2 = ImagePanel1;
                }

                Canvas.SetZIndex(ani1, 0);
                Canvas.SetZIndex(ani2, 1);

                double width = ActualWidth;
                // A NaN width falls back to 800 pixels for the slide distance.
                if (double.IsNaN(width)) { width = 800; }

                _storyboard = new Storyboard();
                // Both slides take 0.5 s and run together inside a 1 s storyboard: outgoing from 0
                // to -width, incoming from width to 0.
                _storyboard.Duration = new Duration(TimeSpan.FromSeconds(1));

                DoubleAnimation tx1 = new DoubleAnimation();
                tx1.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                tx1.From = 0;
                tx1.To = -width;
                Storyboard.SetTarget(tx1, ani1);
                Storyboard.SetTargetProperty(tx1, new PropertyPath("(Canvas.Left)"));
                _storyboard.Children.Add(tx1);

                DoubleAnimation tx2 = new DoubleAnimation();
                tx2.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                tx2.From = width;
                tx2.To = 0;
                Storyboard.SetTarget(tx2, ani2);
                Storyboard.SetTargetProperty(tx2, new PropertyPath("(Canvas.Left)"));
                _storyboard.Children.Add(tx2);

                _storyboard.Begin();
            }
            catch (Exception ex)
            {
                // Animation failures are only logged; the binding set by SetImage stays in place.
                LogUtil.Log(ex, "");
            }            
        }

        private void SelectBannerButton_Click(object sender, RoutedEventArgs e)
        {
            PCBannerViewModel banner = (sender as FrameworkElement).DataContext as PCBannerViewModel;
            _switchByUser = true;

            // Clicking the banner already shown changes nothing but still skips the next timed
            // switch.
            if (!banner.IsSelected)
            {
                // Jumps straight to the clicked banner; later timed switches continue from this
                // index.
                _index = _bannerListViewModel.Banners.IndexOf(banner);

                _imageFlag = !_imageFlag;

                SetImage(_index);
                StartStoryboard();
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click opens the poster URL only while AppInfo.IsBannerOnlineRefreshEnabled
            // is true; single clicks are ignored.
            if (e.ClickCount == 2 && AppViewModel.Instance.AppInfo.IsBannerOnlineRefreshEnabled)
            {
                BannerViewModel banner = (sender as FrameworkElement).DataContext as BannerViewModel;

                WebUtil.OpenUrlInDefaultBrowser(banner.Model.poster_url);
            }
        }
    }
}
