/*
 * Keeps an observable list of banner view models in step with a banner model, keeping only banners
 * whose poster image is cached on local disk. The constructor wraps the entries already present,
 * subscribes to the model's Infos change events, and then starts a background refresh. Subscribing
 * before the refresh lets entries the refresh adds or removes reach Banners through the handler.
 * Entries are matched across the two lists by poster_id, and SelectedBanner moves the IsSelected
 * flag from the previous selection to the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using Norlenex.Cloud;
using System.Collections.ObjectModel;
using Norlenex.WebApi.Model;

namespace Norlenex.ViewModels.Home
{
    public class BannerListViewModel
    {
        private Norlenex.Models.BannerList _bannerList;
        private BannerViewModel _selectedBanner;

        public BannerListViewModel()
        {
            this._bannerList = new Norlenex.Models.BannerList();
            var infos = this._bannerList.Infos;
            this.Banners = new ObservableCollection<BannerViewModel>();
            foreach (DataInfo<Banner> info in infos)
            {
                // Startup entries are skipped unless their image file exists and is non-empty. A
                // skipped entry is only picked up later if the model reports it again as a new
                // item.
                if (this.IsValidImage(info.Detail.poster_image))
                {
                    this.Banners.Add(new BannerViewModel(info.Detail));
                }
            }
            this._bannerList.Infos.CollectionChanged += this.Infos_CollectionChanged;
            this.StartRefresh();
        }

        private bool IsValidImage(string filePath)
        {
            // The path is resolved as a public cloud image, and both a missing file and a
            // zero-length file count as invalid.
            var cloudImg = new Norlenex.Templates.CloudImage(filePath, Norlenex.Cloud.DataOwner.Public);
            if (System.IO.File.Exists(cloudImg.LocalPath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(cloudImg.LocalPath);
                return fi.Length > 0;
            }
            return false;
        }

        /// <summary>
        /// Adds banners for new entries whose image file exists, without the non-empty check done
        /// at startup. Removes banners whose poster_id matches a removed entry. One try wraps both
        /// loops, so an exception stops the rest of that event's items; it is logged and swallowed.
        /// </summary>
        private void Infos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (DataInfo<Banner> info in e.NewItems)
                    {
                        var cloudImg = new Norlenex.Templates.CloudImage(info.Detail.poster_image, Norlenex.Cloud.DataOwner.Public);
                        if (System.IO.File.Exists(cloudImg.LocalPath))
                        {
                            this.Banners.Add(new BannerViewModel(info.Detail));
                        }
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (DataInfo<Banner> item in e.OldItems)
                    {
                        // A removed entry with no matching banner, such as one skipped for lacking
                        // an image, is ignored, and only the first match is removed.
                        BannerViewModel removeItem = this.Banners.FirstOrDefault(b => b.Model.poster_id == item.Detail.poster_id);
                        if (removeItem != null)
                        {
                            this.Banners.Remove(removeItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        public ObservableCollection<BannerViewModel> Banners { get; private set; }

        private void StartRefresh()
        {
            // The task is not kept or awaited, so the constructor returns before the refresh
            // finishes.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this._bannerList.Refresh();
            });
        }
        public BannerViewModel SelectedBanner
        {
            get { return this._selectedBanner; }
            set
            {
                // Setting the same banner again does nothing. Setting null only clears the old
                // banner's flag.
                if (this._selectedBanner != value)
                {
                    if (this._selectedBanner != null)
                    {
                        this._selectedBanner.IsSelected = false;
                    }
                    this._selectedBanner = value;
                    if (this._selectedBanner != null)
                    {
                        this._selectedBanner.IsSelected = true;
                    }
                }
            }
        }
    }
}
