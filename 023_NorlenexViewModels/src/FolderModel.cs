/*
 * Holds one bindable list entry with a path, display name, name-editing flag and new-file flag,
 * and raises change notifications both by property-name string and by expression so that bound
 * views refresh. The preview image shown is picked from two shared static icons according to
 * IsNewFile. Dispose closes any stream behind a stored preview bitmap and clears it, logging
 * failures instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Utils;
using Utils.MVVM;
using Norlenex.Models;
using Norlenex.Models.Files;
using System.IO;
using Norlenex.Languages.Models;

namespace Norlenex.ViewModels
{
    public class FolderModel : ObservableObject, IDisposable
    {
        #region default value
        /// <summary>
        /// Static icons are created once and shared by every instance, and Dispose only touches the
        /// per-instance field, so disposing one item leaves them intact.
        /// </summary>
        static private ImageSource _defNormalFileIcon = new BitmapImage(new Uri("pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", UriKind.Absolute));
        static private ImageSource _defNewAddFileIcon = new BitmapImage(new Uri("pack://application:,,,/Norlenex.Views;component/Themes/Images/Icons/File.png", UriKind.Absolute));
        #endregion default value

        private bool _isNewFile = false;
        private string _folderPath;

        #region IsNewFile
        public bool IsNewFile
        {
            set
            {
                // Returning early on an unchanged value keeps views from being told about changes
                // that did not happen.
                if (_isNewFile == value)
                    return;

                _isNewFile = value;
                // PreviewImage is notified too because its getter depends on this flag; setting
                // true makes bound views read it again and get the new-file icon.
                OnPropertyChanged("PreviewImage");
                OnPropertyChanged("IsNewFile");
                OnPropertyChanged<bool>(() => this._isNewFile);
                OnPropertyChanged<ImageSource>(() => this.PreviewImage);
            }
            get { return _isNewFile; }
        }
        #endregion IsNewFile

        #region FilePath
        public string FilePath
        {
            set
            {
                // Ordinal comparison means "a.txt" and "A.txt" count as different, so a case-only
                // change still stores and notifies.
                if (string.Equals(_folderPath, value, StringComparison.Ordinal))
                    return;

                _folderPath = value;
                OnPropertyChanged("FilePath");
                OnPropertyChanged<string>(() => this.FilePath);
            }
            get { return _folderPath; }
        }
        #endregion FilePath

        #region PreviewImage
        public System.Windows.Media.ImageSource _previewImage;
        public ImageSource PreviewImage
        {
            set
            {
                    if (_previewImage == value)
                        return;

                    _previewImage = value;
                    OnPropertyChanged("PreviewImage");
                    OnPropertyChanged<ImageSource>(() => this.PreviewImage);
            }
            get
            {
                // The result is worked out from IsNewFile on each read rather than taken from the
                // stored field.
                return IsNewFile ? _defNewAddFileIcon : _defNormalFileIcon;
            }
        }
        #endregion PreviewImage

        #region Name
        private string _lastName;
        private string _name;
        public string Name
        {
            set
            {
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged<string>(() => this.Name);
            }
            get { return _name; }
        }
        #endregion Name

        #region IsNameEditing
        bool _isNameEditing;
        public bool IsNameEditing
        {
            set
            {
                if (_isNameEditing == value)
                    return;

                _isNameEditing = value;
                OnPropertyChanged("IsNameEditing");
                OnPropertyChanged<bool>(() => this.IsNameEditing);
            }
            get { return _isNameEditing; }
        }
        #endregion IsNameEditing

        /// <summary>
        /// Releases only what the stored preview bitmap holds and may be called more than once.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (null != _previewImage)
                {
                    BitmapImage bi = _previewImage as BitmapImage;
                    // Only a bitmap built from a stream has StreamSource set; one loaded from a
                    // URI skips the close.
                    if (null != bi && bi.StreamSource != null)
                    {
                        Stream s = bi.StreamSource;
                        s.Close();
                        s.Dispose();
                    }
                    // Clearing the field makes a second Dispose call do nothing.
                    _previewImage = null;
                }
            }
            catch (Exception ex)
            {
                // Any failure while closing is logged with an empty message and swallowed, so
                // Dispose never throws to its caller.
                LogUtil.Log(ex, "");
            }
        }
    }
}
