/*
 * View model for one file entry in an editor list, exposing observable path, name, name-editing
 * and new-file state for data binding. The preview icon shown is chosen by the new-file flag from
 * two shared static bitmaps. Dispose releases any bitmap assigned through the PreviewImage setter.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Util;
using System;

namespace norlenex.Editor.ViewModels
{
    public class FolderModel : ObservableObject, IDisposable
    {
        private bool _isNewFile = false;
        public bool IsNewFile
        {
            get => _isNewFile;
            set
            {
                _isNewFile = value;
                OnPropertyChanged("IsNewFile");
                // PreviewImage is raised too because its getter depends on _isNewFile, so bound
                // views refresh the icon.
                OnPropertyChanged("PreviewImage");
            }
        }
        private string _folderPath;
        public string FilePath
        {
            get => _folderPath;
            set
            {
                _folderPath = value; OnPropertyChanged("FilePath");
            }
        }
        public Bitmap _previewImage;
        /// <summary>
        /// Static bitmaps are loaded once per type and shared by every instance; Dispose never
        /// touches them.
        /// </summary>
        private static Bitmap _defNormalFileIcon = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")));
        private static Bitmap _defNewAddFileIcon = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Themes/Images/Icons/File.png")));
        public Bitmap PreviewImage
        {
            get
            {
                // The getter ignores _previewImage: for example, IsNewFile true yields
                // _defNewAddFileIcon whatever was assigned.
                if (!_isNewFile)
                {
                    return _defNormalFileIcon;
                }
                else
                {
                    return _defNewAddFileIcon;
                }
            }
            set
            {
                // Change is raised only when a different reference is assigned.
                if(_previewImage!= value)
                {
                    _previewImage = value; OnPropertyChanged("PreviewImage");
                }
            }
        }
        private string _lastName;
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private bool _isNameEditing;
        public bool IsNameEditing
        {
            get => _isNameEditing;
            set
            {
                if (_isNameEditing == value) return;
                _isNameEditing = value;
                OnPropertyChanged("IsNameEditing");
            }
        }
        public void Dispose()
        {
            try
            {
                if (_previewImage != null)
                {
                    _previewImage?.Dispose();
                    // Nulling the field makes a second Dispose call do nothing.
                    _previewImage = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so Dispose never throws.
                Log.Error($"Error:{ex}");
            }
        }
    }
}
