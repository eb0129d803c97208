/*
 * Wraps one symbol record for display. The constructor copies the record's path and original
 * title. GetImage downloads the image at that path, scoped by Owner, into a local file. Assigning
 * LocalPath then loads a Bitmap into Image, which raises change notification for bindings. Owner
 * defaults to "Public", so another scope must be set before GetImage is called. Dispose releases
 * the loaded bitmap, and the finalizer also runs it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.util;
using norlenex.Util;
using Norlenex.WebApi.Model;

using Avalonia.Media.Imaging;
using Norlenex.Templates;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor.ViewModels.Symbol
{
    public class SymbolViewModel : ObservableObject
    {
        public int Index { get; set; }
        public SymbolInfo Info { get; private set; }
        public string Owner { get; set; }
        public string Uri { get; private set; }
        private string _localPath;
        public string LocalPath
        {
            get
            {
                return _localPath;
            }
            set
            {
                if(_localPath != value)
                {
                    _localPath = value;
                    OnPropertyChanged(nameof(LocalPath));
                    // The bitmap is loaded through UIAction.Run instead of inline, because this
                    // setter can be reached from GetImage after ConfigureAwait(false), off the
                    // calling context.
                    UIAction.Run(() =>
                    {
                        Image = ImageUtil.GetImageSource(LocalPath);
                    });
                }
            }
        }
        public string Name { get; private set; }
        private Bitmap _imageSource;

        public SymbolViewModel(SymbolInfo Symbol)
        {
            Owner = "Public";
            Info = Symbol;
            Uri = Symbol.path;
            Name = Symbol.titleOrig;
        }

        /// <summary>
        /// Any download failure is logged and swallowed, so LocalPath and Image keep their earlier
        /// values and a caller looping over many symbols keeps going.
        /// </summary>
        virtual public async Task GetImage()
        {
            try
            {
                var cloudImage = new CloudImage(Uri, Owner);
                await cloudImage.DownloadAsync()
                    .ConfigureAwait(false);
                LocalPath = cloudImage.LocalPath;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        public Bitmap Image 
        { 
            get
            {
                return _imageSource;
            } 
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    // Assigning null stores it without raising PropertyChanged, so a binding keeps
                    // showing the previous bitmap until a non-null one arrives.
                    if(value != null)
                    {
                        OnPropertyChanged(nameof(Image));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the bitmap and clears the field directly, bypassing the Image setter, so no
        /// change notification is raised; any exception is logged.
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

        ~SymbolViewModel()
        {
            Dispose();
        }
    }
}
