/*
 * Wraps one downloaded logo for display: it downloads the logo's image, stores the local file path
 * and turns that file into a bitmap for binding. GetImage downloads with the logo's image URI and
 * owner and sets LocalPath. Setting LocalPath to a new value hands the bitmap load to
 * UIAction.Run, which in turn sets Image. Dispose releases the bitmap, and the finalizer calls it
 * as well.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.util;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.Templates;
using System.Threading.Tasks;
using System;

namespace norlenex.Editor.ViewModels;

public class LogoViewModel : ObservableObject
{
    private string? _localPath;
    private Bitmap? _imageSource;

    /// <summary>
    /// Uri and Name are copied from the logo record once, here, and afterwards can only be changed
    /// from inside the class.
    /// </summary>
    public LogoViewModel(string owner, Logo logo)
    {
        Owner = owner;
        Info = logo;
        Uri = logo.logo_image;
        Name = logo.logo_name;
    }

    public int Index { get; set; }
    public Logo Info { get; private set; }
    public string Owner { get; set; }
    public string Uri { get; private set; }
    public string? LocalPath
    {
        get => _localPath;
        set
        {
            if (_localPath != value)
            {
                _localPath = value;
                OnPropertyChanged(nameof(LocalPath));
                // The bitmap is built from the path that is current when the action runs, not the
                // path captured at assignment.
                UIAction.Run(() =>
                {
                    Image = ImageUtil.GetImageSource(LocalPath, 0);
                });
            }
        }
    }

    public string Name { get; private set; }

    /// <summary>
    /// Any download or path error is logged and swallowed, so callers can await this method in a
    /// loop without it stopping on one bad logo.
    /// </summary>
    public async Task GetImage() 
    {
        try
        {
            CloudImage cloudImage = new CloudImage(Uri, Owner);
            await cloudImage.DownloadAsync().ConfigureAwait(false);
            LocalPath = cloudImage.LocalPath;
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }
    public Bitmap? Image
    {
        get => _imageSource;
        set 
        {
            if (_imageSource != value)
            {
                _imageSource = value;
                // Setting null still replaces the field but raises no change notification, so a
                // bound view keeps showing the old bitmap.
                if (value != null)
                {
                    OnPropertyChanged(nameof(Image));
                }
            }
        }
    }

    public bool IsPrivate { get; set; }

    /// <summary>
    /// Only the bitmap is released, and the field is cleared so that a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (_imageSource != null)
            {
                _imageSource?.Dispose();
                _imageSource = null;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    ~LogoViewModel()
    {
        Dispose();
    }
}
