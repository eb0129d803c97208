/*
 * Presents border frames grouped by classification and downloads a preview for each frame. The
 * classifications are copied from the supplied list, ordered by sort value, and the first one is
 * selected during construction. Selecting a classification rebuilds SelectedBorders with a removal
 * entry first and one BorderViewModel per frame, then starts a background download pass. Each new
 * selection cancels the previous pass. Each frame fetches its cloud image and stores the local
 * path, and that path change loads the bitmap exposed as Image.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Util;
using norlenex.util;
using Norlenex.WebApi.Model;
using Norlenex.Templates;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace norlenex.Editor.ViewModels.Borders;

/// <summary>
/// Borders code editing
/// </summary>
public class BordersViewModel:ObservableObject
{
    /// <summary>
    /// Source data, used only to fill Classifications in Initialize.
    /// </summary>
    private BorderClassificationList _classificationList;
    private BorderClassification? _selectedClassification;
    /// <summary>
    /// Token source for the download pass in progress; it is replaced on every new selection.
    /// </summary>
    private CancellationTokenSource? _getImagesCts;
    
    public BordersViewModel(BorderClassificationList classificationList)
    {
        _classificationList = classificationList;
        Classifications = new ObservableCollection<BorderClassification>();
        SelectedBorders = new ObservableCollection<BorderViewModel>();
        Initialize();
    }

    public ObservableCollection<BorderClassification> Classifications { get; private set; }
    public ObservableCollection<BorderViewModel> SelectedBorders { get; private set; }

    public BorderClassification? SelectedClassification
    {
        get=>_selectedClassification;
        set
        {
            if (_selectedClassification != value)
            {
                _selectedClassification = value;
                OnPropertyChanged(nameof(SelectedClassification));
                // The list is rebuilt even when the new value is null, which leaves only the
                // removal entry.
                SelectedBorders.Clear();
                // The removal entry always comes first, so a classification with three frames
                // gives four items.
                SelectedBorders.Add(new RemoveBorderViewModel());
                if (value is { frameList: not null })
                {
                    foreach (var item in value.frameList)
                    {
                        SelectedBorders.Add(new BorderViewModel(item));
                    }
                }
                // Загружаем изображения асинхронно для выбранной классификации
                StartGetImages();
            }
        }
    }

    private void Initialize()
    {
        Classifications.Clear();
        // Sort according to Sort, small to large
        foreach (var classification in _classificationList.Infos.ToList().OrderBy(i => i.Detail.sort).ToList())
        {
            Classifications.Add(classification.Detail);
        }

        // Assigning through the property fills SelectedBorders and starts the first download pass
        // while the constructor is still running.
        SelectedClassification = Classifications.FirstOrDefault();
    }

    /// <summary>
    /// Start getting pictures
    /// </summary>
    private void StartGetImages()
    {
        // Cancel the previous ongoing acquisitions
        _getImagesCts?.Cancel();
        _getImagesCts?.Dispose();
        _getImagesCts = new CancellationTokenSource();
        // Run in the background without blocking the UI thread
        _=GetImagesAsync(_getImagesCts.Token);
    }

    private async Task GetImagesAsync(CancellationToken cancellationToken)
    {
        try
        {
            // 创建快照列表，避免在遍历时集合被修改
            var borders = SelectedBorders.ToList();
            
            foreach (var border in borders)
            {
                // Cancellation is checked only between frames; GetImage takes no token, so a
                // download that has already started runs to its end.
                cancellationToken.ThrowIfCancellationRequested();
                // ConfigureAwait(false) lets the loop continue off the UI thread, so later
                // LocalPath assignments can happen on a pool thread.
                await border.GetImage().ConfigureAwait(false);
                // 添加小延迟，避免同时发起过多请求
                await Task.Delay(10, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // Normal cancellation, ignore
        }
        catch (Exception ex)
        {
            // Any other failure ends the pass and is only logged, because the discarded task is
            // never awaited.
            Log.Error($"Error:{ex}");
        }
    }
}

public class BorderViewModel : ObservableObject
{
    private string? _localPath;
    private Bitmap? _imageSource;

    public BorderViewModel(BorderInfo border)
    {
        // Every frame is fetched as a "Public" cloud image.
        Owner = "Public";
        Info = border;
        Uri = border.path;
        Name = border.titleOrig;
    }
    
    public int Index { get; set; }
    public BorderInfo Info { get; private set; }
    
    public string Owner { get; set; }
    
    public string Uri { get; private set; }

    public string? LocalPath
    {
        get=>_localPath;
        set
        {
            if (_localPath != value)
            {
                _localPath = value;
                OnPropertyChanged(nameof(LocalPath));
                // The bitmap load goes through UIAction.Run because this setter can be reached
                // from a background continuation of GetImage.
                UIAction.Run(() =>
                {
                    Image = ImageUtil.GetImageSource(LocalPath);
                });
            }
        }
    }

    public string Name { get; private set; }

    public virtual async Task GetImage()
    {
        try
        {
                
            var cloudImage = new CloudImage(Uri, Owner);
            await cloudImage.DownloadAsync().ConfigureAwait(false);
            // Assigned only after the download completes; a failure is logged and leaves LocalPath
            // unchanged, so the loop moves on to the remaining frames.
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
                // Change notification is raised only for non-null bitmaps, so setting null does
                // not refresh bindings.
                if (value != null)
                {
                    OnPropertyChanged(nameof(Image));
                }
            }
        }
    }

    /// <summary>
    /// Manual release of resources (recommended way)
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

    /// <summary>
    /// Destructor, serving as a backup mechanism for releasing resources
    /// </summary>
    ~BorderViewModel()
    {
        // Reuses Dispose, which clears the field, so after an earlier manual call this finalizer
        // does nothing.
        Dispose();
    }
}

/// <summary>
/// RemoveBorderViewModel
/// </summary>
public class RemoveBorderViewModel:BorderViewModel
{
    public RemoveBorderViewModel() : base(new BorderInfo())
    {
        
    }

    /// <summary>
    /// Skips the download, so the removal entry never gets a local path or image.
    /// </summary>
    public override Task GetImage()
    {
        return Task.CompletedTask;
    }
}
