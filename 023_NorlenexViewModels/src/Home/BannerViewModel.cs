/*
 * Wraps one banner record for display. The constructor copies the poster's local image path,
 * target link and content text into observable properties, and each property notifies only when
 * its value actually changes. IsSelected is set by the owning list's selection. OpenLinkCommand
 * opens Link in the default browser, but only while the app's banner online refresh setting is
 * enabled.
 */
using System;
using Utils;
using Utils.MVVM;
using Norlenex.Cloud;
using Norlenex.WebApi.Model;


namespace Norlenex.ViewModels.Home
{
    public class BannerViewModel : ObservableObject
    {
        public BannerViewModel(Norlenex.WebApi.Model.Banner banner)
        {
            this.Model = banner;
            // Only the cached path is stored here and the file is not checked, so ImagePath can
            // name a file that does not exist.
            Norlenex.Templates.CloudImage cloudImg = new Norlenex.Templates.CloudImage(banner.poster_image, Norlenex.Cloud.DataOwner.Public);
            this.ImagePath = cloudImg.LocalPath;
            this.Link = banner.poster_url;
            this.Content = banner.poster_content;
        }
        private Banner _model;
        public Banner Model
        {
            get { return this._model; }
            protected set
            {
                // object.Equals tolerates a null current model, so the first assignment from the
                // constructor goes through and notifies.
                if (object.Equals(this._model, value))
                {
                    return;
                }
                this._model = value;
                this.OnPropertyChanged(() => this.Model);
            }
        }
        private string _imagePath;
        public string ImagePath
        {
            get { return this._imagePath; }
            protected set
            {
                // The comparison is ordinal, so paths that differ only in letter case still count
                // as a change and notify.
                if (string.Equals(this._imagePath, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._imagePath = value;
                this.OnPropertyChanged(() => this.ImagePath);
            }
        }
        private string _link;
        public string Link
        {
            get { return this._link; }
            protected set
            {
                if (string.Equals(this._link, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._link = value;
                // OpenLinkCommand is announced too because its action reads Link, so bindings pick
                // up a command acting on the new address.
                this.OnPropertyChanged(() => this.OpenLinkCommand);
                this.OnPropertyChanged(() => this.Link);
            }
        }
        private string _content;
        public string Content
        {
            get { return this._content; }
            protected set
            {
                if (string.Equals(this._content, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._content = value;
                this.OnPropertyChanged(() => this.Content);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged(() => this.IsSelected);
                    this.OnPropertyChanged(() => this.IsSelected);
                }
            }
        }

        public System.Windows.Input.ICommand OpenLinkCommand
        {
            get
            {
                // Each read creates a new command bound to OpenLink, so re-reading after a Link
                // notification yields a fresh instance.
                return new RelayCommand(this.OpenLink);
            }
        }


        public void OpenLink()
        {
            try
            {
                // The setting is read at click time, so changing it affects banners that already
                // exist. While it is off, a click does nothing.
                if (AppViewModel.Instance.AppInfo.IsBannerOnlineRefreshEnabled)
                {
                    Utils.WebUtil.OpenUrlInDefaultBrowser(this.Link);
                }
            }
            catch (Exception ex)
            {
                // Failures to open the browser are logged and swallowed, so a click never raises
                // an exception into the caller.
                LogUtil.Log(ex, "");
            }
        }
    }
}
