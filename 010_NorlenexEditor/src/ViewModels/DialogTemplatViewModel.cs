/*
 * Holds the state of a template dialog: a fixed list of three localized file-source captions, a
 * page object the view can swap, and a list of options with a current selection. Setting either
 * the page object or the selection to a new value raises change notifications, and changing the
 * selection also refreshes the derived cloud-files flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.ViewModels.Options;
using norlenex.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace norlenex.Editor.ViewModels
{
    public class DialogTemplatViewModel : ObservableObject
    {
        public DialogTemplatViewModel()
        {
            // Captions are added in a fixed order (local, shared, cloud), so position 0, 1 and 2
            // map to those three sources.
            ListFiles = new List<string>();
            ListFiles.Add(ResourceUtil.GetString("Home.Option.LocalFiles"));
            ListFiles.Add(ResourceUtil.GetString("Home.Option.SharedFiles"));
            ListFiles.Add(ResourceUtil.GetString("Home.Option.CloudFiles"));
        }

        public List<string> ListFiles { get; set; }

        private object _pageObject;
        public object PageObject
        {
            get => _pageObject;
            set
            {
                if (_pageObject != value)
                {
                    _pageObject = value;
                    OnPropertyChanged(nameof(PageObject));
                }
            }
        }

        private ObservableCollection<IOptionViewModel> _options;
        public ObservableCollection<IOptionViewModel> Options
        {
            get
            {
                // Created on the first read, so the collection and its single shared-files entry
                // exist only once and later reads return the same instance.
                if (_options == null)
                {
                    _options = new ObservableCollection<IOptionViewModel>();
                    _options.Add(new SharedFilesViewModel());
                }

                return _options;
            }
        }


        private IOptionViewModel _selectedOption;
        public IOptionViewModel SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (_selectedOption == value)
                {
                    return;
                }

                _selectedOption = value;
                OnPropertyChanged(nameof(SelectedOption));
                // IsCloudFiles has no backing field and depends only on SelectedOption, so it must
                // be re-announced here or bound views would keep the old value.
                OnPropertyChanged(nameof(IsCloudFiles));
            }
        }

        public bool IsCloudFiles => SelectedOption is CloudFilesViewModel;
    }
}
