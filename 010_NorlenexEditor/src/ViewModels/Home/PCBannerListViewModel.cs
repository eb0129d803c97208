/*
 * Builds the banner collection for the home page. When online refresh is enabled, it seeds
 * `Banners` from cached list entries whose local poster image exists and is non-empty. It then
 * subscribes to the list's `CollectionChanged` and starts a background refresh, whose additions
 * and removals are mirrored into `Banners`. Otherwise it builds a fixed number of banners from
 * bundled asset paths. `SelectedBanner` keeps each banner's `IsSelected` flag in step with the
 * current choice.
 */
using norlenex.Editor.Models;
using norlenex.util;
using norlenex.Util;
using Norlenex.Templates;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;


namespace norlenex.Editor.ViewModels.Home
{
    public class PCBannerListViewModel
    {
        /// <summary>
        /// Source model whose `Infos` collection drives `Banners` in online mode.
        /// </summary>
        private Models.PCBannerList _bannerList;
        private PCBannerViewModel _selectedBanner;

        public PCBannerListViewModel()
        {
            try
            {
                _bannerList = new Models.PCBannerList();
                this.Banners = new ObservableCollection<PCBannerViewModel>();
                if (AppViewModel.Instance.AppInfo.IsBannerOnlineRefreshEnabled)
                {
                    foreach (var info in _bannerList.Infos)
                    {
                        // Seeding checks only `poster_image` through `IsValidImage`. Later
                        // additions use `PCBannerViewModel.IsValid`, which accepts either an
                        // existing base image or an existing content image.
                        if (IsValidImage(info.Detail.poster_image))
                        {
                            PCBannerViewModel bvm = new PCBannerViewModel(info.Detail);
                            Banners.Add(bvm);
                        }
                    }

                    // Subscribing before the refresh starts ensures that changes made by the
                    // refresh reach the handler.
                    _bannerList.Infos.CollectionChanged += Infos_CollectionChanged;
                    StartRefresh();
                }
                else
                {
                    // Local mode: numbering starts at 1 from `i + 1`, so a count of 3 gives
                    // `base_1.png` to `base_3.png` and `content_1.png` to `content_3.png`.
                    int count = AppViewModel.Instance.AppInfo.LocalBannerItemsCount;
                    string baseImageFormat = "base_{0}.png";
                    string contentImageFormat = "content_{0}.png";
                    string strExeFilePath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
                    var strWorkPath = string.Empty;
                    if (!string.IsNullOrEmpty(strExeFilePath))
                    {
                        var strPath = System.IO.Path.GetDirectoryName(strExeFilePath);
                    }
                    string avaloniaBannersPrePath = string.Empty;
                    if (OperatingSystem.IsWindows())
                    {
                        avaloniaBannersPrePath = System.IO.Path.Combine(@"avares://norlenex.Editor/", @"Themes/", @"Banners");
                    }
                    else
                    {
                        avaloniaBannersPrePath = System.IO.Path.Combine(@"avares://norlenex.Editor/", @"Themes/", @"Banners");
                    }
                    for (int i = 0; i < count; i++)
                    {
                        // The combined paths end up in `Banner` fields, and `PCBannerViewModel`
                        // later loads them either as files or as asset URIs.
                        string basePath = AppResHelper.CombinePathWithAttachAppCode(avaloniaBannersPrePath, string.Format(baseImageFormat, i + 1), "App", false);
                        string imagePath = AppResHelper.CombinePathWithAttachAppCode(avaloniaBannersPrePath, string.Format(contentImageFormat, i + 1), "App", false);
                        Console.WriteLine(imagePath);
                        var tempBanner = new Banner() { poster_pc_image = basePath, poster_image = imagePath, poster_id="",poster_title="",poster_content="",poster_url=""};
                        PCBannerViewModel bvm = new PCBannerViewModel(tempBanner);
                        Banners.Add(bvm);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// Maps the path to its public cloud cache location without downloading. It returns true
        /// only if that file exists and has more than zero bytes, so empty files are rejected.
        /// </summary>
        private bool IsValidImage(string filePath)
        {
            CloudImage cloudImage = new CloudImage(filePath, Norlenex.Templates.Cloud.DataOwner.Public);
            if (System.IO.File.Exists(cloudImage.LocalPath))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(cloudImage.LocalPath);
                return fileInfo.Length > 0;
            }
            return false;
        }

        private void Infos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // A Reset notification carries null `NewItems` and `OldItems`, so it leaves
                // `Banners` unchanged.
                if (e.NewItems != null)
                {
                    foreach (DataInfo<Banner> item in e.NewItems)
                    {
                        PCBannerViewModel bvm = new PCBannerViewModel(item.Detail);
                        if (bvm.IsValid)
                        {
                            Banners.Add(bvm);
                        }
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (DataInfo<Banner> item in e.OldItems)
                    {
                        // Removal matches on `poster_id`, and only the first banner with that id
                        // is removed for each old item.
                        var banner = Banners.FirstOrDefault(b => b.Model.poster_id == item.Detail.poster_id);
                        if (banner != null)
                        {
                            Banners.Remove(banner);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
        public ObservableCollection<PCBannerViewModel> Banners { get; private set; }

        private void StartRefresh()
        {
            // The task is not awaited, so exceptions inside `Refresh` are not caught here.
            Task.Factory.StartNew(() =>
            {
                _bannerList.Refresh();
            });
        }

        public PCBannerViewModel SelectedBanner
        {
            get
            {
                return _selectedBanner;
            }
            set
            {
                // The previous banner's flag is cleared before the new one is set, and assigning
                // null clears the selection. This class raises no change notification of its own.
                if (_selectedBanner != value)
                {
                    if (_selectedBanner != null)
                    {
                        _selectedBanner.IsSelected = false;
                    }
                    _selectedBanner = value;
                    if (_selectedBanner != null)
                    {
                        _selectedBanner.IsSelected = true;
                    }
                }
            }
        }
    }
}
