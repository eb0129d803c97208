/*
 * Builds the bindable banner list from a BannerList model, showing only banners whose poster image
 * already exists locally as a non-empty file. The constructor fills Banners from the model's
 * current Infos, then subscribes to Infos changes: added items with a local image file are
 * appended, and removed items are dropped by poster_id. A background refresh of the model then
 * starts. SelectedBanner keeps at most one banner marked as selected by clearing IsSelected on the
 * old banner before setting it on the new one.
 */
using System.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using norlenex.Editor.Models;
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels.Home;

public class BannerListViewModel
{
    /// <summary>
    /// Source model whose Infos collection seeds Banners and is observed for later additions and
    /// removals.
    /// </summary>
    private norlenex.Editor.Models.BannerList _bannerList;
    
    public BannerListViewModel()
    {
        _bannerList = new BannerList();
        
        //初始化轮播图
        var bannerList = _bannerList.Infos;
        Banners = new System.Collections.ObjectModel.ObservableCollection<BannerViewModel>();
        foreach (var info in bannerList)
        {
            //屏蔽未下载图片ViewModel
            if(IsValidImage(info.Detail.poster_image))
                Banners.Add(new BannerViewModel(info.Detail));
        }


        // Subscribing before StartRefresh means any items the refresh adds or removes reach
        // Banners through Infos_CollectionChanged.
        _bannerList.Infos.CollectionChanged += Infos_CollectionChanged;

        StartRefresh();
    }
    
    /// <summary>
    /// Resolves the poster image to its public CloudImage local path and returns true only when a
    /// file exists there with a length above zero, so a missing or zero-byte file gives false.
    /// </summary>
    private bool IsValidImage(string? filePath)
    {
        var bannerImg = new Norlenex.Templates.CloudImage(filePath, Norlenex.Templates.Cloud.DataOwner.Public);
        if (System.IO.File.Exists(bannerImg.LocalPath))
        {
            var fileInfo = new System.IO.FileInfo(bannerImg.LocalPath!);
            return fileInfo.Length > 0;
        }
        return false;
    }

    /// <summary>
    /// Banner列表变化处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Infos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        try
        {
            if (e.NewItems != null)
            {
                // New items are mapped to view models only when their local image file exists;
                // others are left out of Banners.
                foreach (norlenex.Util.DataInfo<Banner> newItem in e.NewItems)
                {
                    var bannerFile = new Norlenex.Templates.CloudImage(newItem.Detail.poster_image, Norlenex.Templates.Cloud.DataOwner.Public);
                    if ((System.IO.File.Exists(bannerFile.LocalPath)))
                        Banners.Add(new BannerViewModel(newItem.Detail));
                }
            }

            if (e.OldItems != null)
            {
                foreach (norlenex.Util.DataInfo<Banner> oldItem in e.OldItems)
                {
                    // Banners holds view models rather than DataInfo items, so removal matches on
                    // poster_id, and only the first match is removed.
                    var removedItem = Banners.FirstOrDefault(b => b.Model.poster_id == oldItem.Detail.poster_id);
                    if (removedItem != null)
                        Banners.Remove(removedItem);
                }
            }

        }
        catch(Exception ex)
        {
            // Exceptions are logged and not rethrown, so a failure stops processing the remaining
            // items of that change notification.
            norlenex.Util.Log.Error($"Error: {ex}");
        }
    }
    
    // 用于绑定的轮播图列表
    public System.Collections.ObjectModel.ObservableCollection<BannerViewModel> Banners { get; private set; }

    /// <summary>
    /// 刷新Banner
    /// </summary>
    private void StartRefresh()
    {
        // The refresh runs on a thread pool task and the constructor does not wait for it; its
        // results arrive through Infos_CollectionChanged.
        System.Threading.Tasks.Task.Factory.StartNew(
            () =>
            {
                _bannerList.Refresh();
            });
    }
    

    // 当前选中的 BannerViewModel（只允许一个选中）
    private BannerViewModel _selectedBanner;
    public BannerViewModel SelectedBanner
    {
        get => _selectedBanner;
        set
        {
            // Assigning the banner that is already selected changes nothing.
            if (_selectedBanner != value)
            {
                if (_selectedBanner != null)
                    _selectedBanner.IsSelected = false; // 取消之前的选中
                
                _selectedBanner = value;
                
                if (_selectedBanner != null)
                    _selectedBanner.IsSelected = true; // 设置新的选中
            }
        }
    }
    
}
