/*
 * Wraps one Banner model for display, copying its poster image local path, link and content in the
 * constructor, so later changes to the model are not reflected in these properties. IsSelected
 * raises PropertyChanged only on an actual change, which BannerListViewModel relies on to keep a
 * single banner selected. OpenLink wraps its work in a try block and logs any exception.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels.Home;

/// <summary>
/// 轮播图视图模型
/// </summary>
public class BannerViewModel : ObservableObject
{
    private bool _isSelected;
    public BannerViewModel(Banner banner)
    {
        Model = banner;
        
        // Uses the same public CloudImage path resolution that BannerListViewModel uses to decide
        // whether this banner is shown at all.
        var bannerImg = new Norlenex.Templates.CloudImage(banner.poster_image, Norlenex.Templates.Cloud.DataOwner.Public);
        ImagePath = bannerImg.LocalPath;
        Link = banner.poster_url;
        Content = banner.poster_content;
    }

    /// <summary>
    /// 轮播图数据
    /// </summary>
    public Banner Model { get; protected set; }
    
    /// <summary>
    /// 轮播图url
    /// </summary>
    public string ImagePath { get;  protected set; }
    
    public string Link { get; protected set; }
    
    public string Content { get; protected set; }
    

    /// <summary>
    /// 选中状态
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Skipping equal values avoids redundant notifications when SelectedBanner reassigns
            // the same state.
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
    
    /// <summary>
    /// Each read of this property creates a new RelayCommand instance.
    /// </summary>
    public ICommand OpenLinkCommand { get { return new RelayCommand(OpenLink); } }
    
    public void OpenLink()
    {
        try
        {
            if (AppViewModel.Instance.AppInfo.IsBannerOnlineRefreshEnabled)
            {
            }
        }
        catch (Exception ex)
        {
            norlenex.Util.Log.Error($"Error：{ex}");
        }
    }
    
}
