/*
 * View model for the home tab. Its Title comes from the "HomePage" resource and is rebuilt when
 * the app language changes. Selecting the tab registers it as AppViewModel's SelectedItem. Options
 * builds the list of file views on first read and preselects the file manager, and IsCloudFiles
 * follows whether the current selection is the cloud view. The banner and connected-printer view
 * models are each created on first access and reused after that.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.ViewModels.Files;
using norlenex.Editor.ViewModels.Options;
using norlenex.Editor.ViewModels.Users;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;

namespace norlenex.Editor.ViewModels.Home
{
    public class HomeViewModel : ObservableObject, ITabItemViewModel
    {
        private object _title;
        private bool _isSelected;
        private ObservableCollection<IOptionViewModel> _options;
        private IOptionViewModel _selectedOption;
        private PCBannerListViewModel _advertViewModel;
        private ConnectedPrinterViewModel _connectedPrinterViewModel;

        public HomeViewModel()
        {
            // Removing the handler before adding it means the singleton AppViewModel holds this
            // handler only once per instance.
            AppViewModel.Instance.LanguageChanged -= this.Instance_LanguageChanged;
            AppViewModel.Instance.LanguageChanged += this.Instance_LanguageChanged;
            this.Initializing();
        }

        protected void Initializing()
        {
        }

        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            // Clearing the cache makes the next Title read fetch the resource again in the new
            // language.
            _title = null;
            OnPropertyChanged(nameof(Title));
        }

        public object Title
        {
            get
            {
                // Padded with two spaces on each side. If Current is null, the null interpolates
                // as empty and the title becomes four spaces.
                if (_title == null) _title = $"  {Avalonia.Application.Current?.FindResource("HomePage")}  ";
                return _title;
            }
            // The setter does not raise PropertyChanged.
            set { _title = value; }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Only becoming selected writes SelectedItem; deselecting leaves it unchanged.
                    if (_isSelected) App.ServiceProvider.GetRequiredService<AppViewModel>().SelectedItem = this;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public bool IsChanged { get { return false; } }
        public UserViewModel User { get { return AppViewModel.Instance.User; } }
        public ObservableCollection<IOptionViewModel> Options
        {
            get
            {
                // Built once in a fixed order: file manager, local files, shared files, cloud
                // files. The default selection is set only if nothing was selected before, and
                // IsCloudFiles is raised with it.
                if (_options == null)
                {
                    _options = new ObservableCollection<IOptionViewModel>();
                    var fileMgr = FileManagerViewModel.Instance;
                    if (fileMgr != null) fileMgr.IsSelected = true;
                    _options.Add(fileMgr);
                    _options.Add(App.ServiceProvider.GetRequiredService<LocalFilesManagerViewModel>());
                    _options.Add(new SharedFilesViewModel());
                    _options.Add(App.ServiceProvider.GetRequiredService<CloudFilesViewModel>());

                    if (_selectedOption == null && fileMgr != null)
                    {
                        _selectedOption = fileMgr;
                        OnPropertyChanged(nameof(SelectedOption));
                        OnPropertyChanged(nameof(IsCloudFiles));
                    }
                }
                return _options;
            }
        }
        public IOptionViewModel SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                if (_selectedOption == value) return;
                _selectedOption = value;
                OnPropertyChanged(nameof(SelectedOption));
                OnPropertyChanged(nameof(IsCloudFiles));
            }
        }
        public bool IsCloudFiles { get { return SelectedOption is CloudFilesViewModel; } }
        public PCBannerListViewModel AdvertViewModel
        {
            get
            {
                if (_advertViewModel == null)
                {
                    _advertViewModel = new PCBannerListViewModel();
                }
                return _advertViewModel;
            }
        }
        public ConnectedPrinterViewModel ConnectedPrinterViewModel
        {
            get
            {
                if (_connectedPrinterViewModel == null)
                {
                    _connectedPrinterViewModel = new ConnectedPrinterViewModel();
                }
                return _connectedPrinterViewModel;
            }
        }
    }
}
