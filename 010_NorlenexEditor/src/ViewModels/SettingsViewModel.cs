/*
 * Keeps the editor's user settings in a JSON file and applies the language and theme they name.
 * Construction runs in order: an older settings file is copied to the newer location if needed,
 * the settings are read or created, then the language dictionary is applied, and the theme is
 * applied once the theme guide is done. Each public setter writes through to the settings model
 * and saves the whole file when the value changes. A language change swaps a merged resource
 * dictionary in the application; a theme change goes through ThemeApplier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Languages;
using norlenex.Editor.Models;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.InputGestures;
using norlenex.util;
using static norlenex.Util.JsonUtil;
using norlenex.Util;

namespace norlenex.Editor.ViewModels
{
    public class SettingsViewModel : ObservableObject
    {
        /// <summary>
        /// The language dictionary currently merged into the application resources, kept so the
        /// next swap knows which one to remove.
        /// </summary>
        IResourceProvider? _currentLanguageDiectionary;

        ResourceDictionary? _currentThemeDiectionary;

        /// <summary>
        /// Upgrade must run before GetSettings so a copied file is found at the new path, and Model
        /// must be set before the language and theme steps, which write to it and save.
        /// </summary>
        public SettingsViewModel()
        {
            Upgrade();
            Model = GetSettings();
            InitializeLanguage();
            InitializeTheme();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// The backing field is set to the first language without the setter, so choosing that
        /// language again changes nothing and the dictionary already merged stays in place. For
        /// example, an empty or unknown stored code resolves to the first language and nothing is
        /// saved, while the stored code of another known language goes through the setter, which
        /// swaps the dictionary and saves.
        /// </summary>
        void InitializeLanguage()
        {
            _language = LanguageManager.Languages.First();
            _currentLanguageDiectionary = GetCurrentLanguageResource();
            if (string.IsNullOrWhiteSpace(Model.Language))
            {
                Language = LanguageManager.Languages.First();
            }
            else
            {
                Language = LanguageManager.Languages.FirstOrDefault(l => l.Code == Model.Language) ?? LanguageManager.Languages.First();
            }
        }

        // 检测系统是否内置中文字体，不区分大小写
        private FontFamily GetChineseSysDefaultFontFamily()
        {
            string defFamilyName = "WenQuanYi Micro Hei";
            string defaultFontFamilyName = "WenQuanYi Micro Hei";
            try
            {
         
                // 获取系统可用字体
                if (FontManager.Current.SystemFonts.Any(f =>
                    defFamilyName.Equals(f.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return new FontFamily(defFamilyName);
                }

                return new FontFamily(defaultFontFamilyName);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                // 终极回退
                return new FontFamily(defaultFontFamilyName);
            }
        }


        /// <summary>
        /// Nothing is applied until the theme guide is finished. The stored code is resolved, and
        /// if the resolved theme's code differs, e.g. for an unknown stored code, the resolved code
        /// is written back and saved before the theme is applied.
        /// </summary>
        void InitializeTheme()
        {
            if (!Model.ThemeGuided)
            {
                return;
            }

            ThemeInfo theme = ThemeManager.Resolve(Model.Theme);
            // Set directly, so no Theme change is raised and the setter's save is skipped.
            _theme = theme;
            if (!string.Equals(Model.Theme, theme.Code, StringComparison.Ordinal))
            {
                Model.Theme = theme.Code;
                Save();
            }

            ThemeApplier.TryApply(theme);
        }

        Settings Model { get; set; }

        /// <summary>
        /// Reads the new path first, then the old one. When neither gives settings, the language
        /// defaults to English, or to Chinese or Russian when LanguageManager reports that system
        /// language, and the new file is written at once.
        /// </summary>
        Settings GetSettings()
        {
            var settings = JsonUtil.Read<Settings>(GetNewSettingFilePath());
            if (settings == null)
                settings = JsonUtil.Read<Settings>(GetSettingFilePath());
            if (settings == null)
            {
                settings = new Settings { Language = LanguageManager.English.Code };
                if (LanguageManager.IsChinese())
                {
                    settings.Language = LanguageManager.Chinese.Code;
                }
                else if(LanguageManager.IsRussia())
                {
                    settings.Language = LanguageManager.Russia.Code;
                }
                // Save serializes Model, so Model is set here before the save even though the
                // constructor assigns it again from the return value.
                Model = settings;
                Save();
            }
            return settings;
        }

       
            

        public bool IsDefaultLanguage()
        {
            return Language == LanguageManager.Languages.First();
        }

        /// <summary>
        /// Always writes to the new path; the old path is only read.
        /// </summary>
        void Save()
        {
            JsonUtil.Save(GetNewSettingFilePath(), Model);
        }
        /// <summary>
        /// Copies the old file only when the new one is missing and the old one exists. Any error
        /// is logged and ignored, and GetSettings still falls back to reading the old path.
        /// </summary>
        void Upgrade()
        {
            try
            {
                if (File.Exists(GetNewSettingFilePath()))
                    return;
                if (!File.Exists(GetSettingFilePath()))
                    return;
                FileUtil.CopyFile(GetSettingFilePath(), GetNewSettingFilePath());
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

        }
        /// <summary>
        /// The older location, under the application data folder.
        /// </summary>
        string GetSettingFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetAppDataDir(), "Settings.json");
        }

        /// <summary>
        /// The current location, under the documents data folder; both files are named
        /// Settings.json.
        /// </summary>
        string GetNewSettingFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(), "Settings.json");
        }

        Language? __languageBkf;

        Language? _language
        {
            get => __languageBkf;
            set => __languageBkf = value;
        }

        /// <summary>
        /// Null and an unchanged value are ignored. Otherwise the change is raised, the code is
        /// stored in the model, the dictionaries are swapped and the file is saved.
        /// </summary>
        public Language? Language
        {
            get => _language;
            set
            {
                if (_language != value && value!=null)
                {
                    _language = value;
                    OnPropertyChanged(nameof(Language));
                    Model.Language = value.Code;
                    UpdateLanguage(value);
                    Save();
                }
            }
        }

        ThemeInfo? _theme;

     

        /// <summary>
        /// Same pattern as Language: null and unchanged values are ignored; otherwise the theme is
        /// applied and its code saved.
        /// </summary>
        public ThemeInfo? Theme
        {
            get => _theme;
            set
            {
                if (_theme != value && value != null)
                {
                    _theme = value;
                    OnPropertyChanged(nameof(Theme));
                    Model.Theme = value!.Code;
                    ThemeApplier.TryApply(value);
                    Save();
                }
            }
        }

        public bool ThemeGuided
        {
            get => Model.ThemeGuided;
        }

        /// <summary>
        /// A null theme means Dark. Model.Theme is written before the setter runs, so when the
        /// setter skips an unchanged theme, the first-time save below still stores the code. The
        /// guided flag is set, raised and saved only once.
        /// </summary>
        public void CompleteThemeGuide(ThemeInfo? theme)
        {
            if (theme == null)
            {
                theme = ThemeManager.Dark;
            }

            Model.Theme = theme.Code;
            Theme = theme;

            if (!Model.ThemeGuided)
            {
                Model.ThemeGuided = true;
                OnPropertyChanged(nameof(ThemeGuided));
                Save();
            }
        }

        /// <summary>
        /// This and the setting properties below follow one pattern: on a real change they update
        /// the model, raise the change and save the whole file.
        /// </summary>
        public string? SelecterPrinter
        {
            get => Model.SelectedPrinter;
            set
            {
                if (Model.SelectedPrinter != value)
                {
                    Model.SelectedPrinter = value;
                    OnPropertyChanged(nameof(SelecterPrinter));
                    Save();
                }
            }
        }

        public string? SelectedTubeMarkingPrinter
        {
            get => Model.SelectedTubeMarkingPrinter;
            set
            {
                if (Model.SelectedTubeMarkingPrinter != value)
                {
                    Model.SelectedTubeMarkingPrinter = value;
                    OnPropertyChanged(nameof(SelectedTubeMarkingPrinter));
                    Save();
                }
            }
        }

        public string? SelectedTubeMarkingNetPrinter
        {
            get => Model.SelectedTubeMarkingNetPrinter;
            set
            {
                if (Model.SelectedTubeMarkingNetPrinter != value)
                {
                    Model.SelectedTubeMarkingNetPrinter = value;
                    OnPropertyChanged(nameof(SelectedTubeMarkingNetPrinter));
                    Save();
                }
            }
        }

        public string? PrinterSeries
        {
            get => Model.PrinterSeries;
            set
            {
                if (Model.PrinterSeries != value)
                {
                    Model.PrinterSeries = value;
                    OnPropertyChanged(nameof(PrinterSeries));
                    Save();
                }
            }
        }

        /// <summary>
        /// Raises no change notification and only saves; each change of the rectangle rewrites the
        /// file.
        /// </summary>
        public Rect? WindowRect
        {
            get => Model.WindowRect;
            set
            {
                if (Model.WindowRect != value)
                {
                    Model.WindowRect = value;
                    Save();
                }
            }
        }

        public string? CommunicateMode
        {
            get => Model.CommunicateMode;
            set
            {
                if (Model.CommunicateMode != value)
                {
                    Model.CommunicateMode = value;
                    OnPropertyChanged(nameof(CommunicateMode));
                    Save();
                }
            }
        }

        /// <summary>
        /// Swaps the language dictionary: the one held in _currentLanguageDiectionary is removed
        /// and the new one is inserted at position 0 and held there for the next swap.
        /// </summary>
        void UpdateLanguage(Language language)
        {
            // The new dictionary is loaded before the old one is removed, so a failing load leaves
            // the current language in place.
            ResourceDictionary resource = GetResource(language);
            if (_currentLanguageDiectionary != null)
            {
                App.Current.Resources.MergedDictionaries.Remove(_currentLanguageDiectionary);
            }
            if(language.Code == LanguageManager.Chinese.Code &&  System.Environment.OSVersion.Version.Major<6)
            {
                // The font goes into the new dictionary before it is merged, so it is found with
                // the rest of that language's resources.
                resource["DefaultFontFamily"] = GetChineseSysDefaultFontFamily();
            }
            App.Current.Resources.MergedDictionaries.Insert(0, resource);
            _currentLanguageDiectionary = resource;
        }

        /// <summary>
        /// Returns the first merged language dictionary (an include whose Source contains
        /// "Languages", or the compiled language file). It returns null when
        /// there is no application resource dictionary or when an exception occurs.
        /// </summary>
        static IResourceProvider? GetCurrentLanguageResource()
        {
			try
			{
                if (Application.Current?.Resources == null)
                {
                    return null;
                }
                // 获取当前Application的资源字典
                if (!(Application.Current?.Resources is ResourceDictionary appResources) )
                {
                    return null;
                }

                // 检查所有合并的字典
                // App.axaml's include of the language file is compiled into the file's dictionary
                // itself, with no Source: that one holds the language files' DefaultFontFamily.
                return appResources.MergedDictionaries.FirstOrDefault(rd => rd is ResourceInclude include
                    ? include.Source?.ToString().Contains("Languages") == true
                    : rd is ResourceDictionary dictionary && dictionary.ContainsKey("DefaultFontFamily"));
            }
			catch (Exception ex) 
            {
                Console.WriteLine("Error getting language resource: " + ex.Message);
                return null;
            }
           
        }

        /// <summary>
        /// Loads {code}.xaml from the program's Languages folder (compiled in: Avalonia loads
        /// compiled XAML only). The include's Source is the file; its constructor takes the base URI.
        /// </summary>
        static ResourceDictionary GetResource(Language language)
        {
            var uri = new Uri($"avares://norlenex.Editor/Languages/{language.Code}.xaml");
            // The cast throws if the loaded root is not a ResourceDictionary.
            return (ResourceDictionary)new ResourceInclude(uri) { Source = uri }.Loaded;
        }

        /// <summary>
        /// Finds the first include whose Source contains "SkinBrushes" and returns the owner of its
        /// loaded resources as a ResourceDictionary. It returns null when the application resources
        /// are not a ResourceDictionary or when the owner is of another type.
        /// </summary>
        static ResourceDictionary GetCurrentThemeResource()
        {
            // 获取当前Application的资源字典
            if (!(Application.Current?.Resources is ResourceDictionary appResources))
            {
                return null;
            }
            return ((appResources.MergedDictionaries.OfType<ResourceInclude>()
                                                            .FirstOrDefault(rd => rd.Source?.ToString().Contains("SkinBrushes") == true))
                                                            .Loaded).Owner as ResourceDictionary;
        }

        /// <summary>
        /// Each read copies the manager's list into a new collection, so adding to or removing from
        /// the returned collection does not change HotKeysManager; the three properties below work
        /// the same way.
        /// </summary>
        public ObservableCollection<HotKey> BasicOperatesHotKeys
        {
            get
            {
                ObservableCollection<HotKey> hks = new ObservableCollection<HotKey>();
                HotKeysManager.BasicOperates.ForEach(hk =>
                {
                    hks.Add(hk);
                });
                return hks;
            }
        }

        public ObservableCollection<HotKey> BasicElementOperatesHotKeys
        {
            get
            {
                ObservableCollection<HotKey> hks = new ObservableCollection<HotKey>();
                HotKeysManager.BasicElementOperates.ForEach(hk =>
                {
                    hks.Add(hk);
                });
                return hks;
            }
        }

        public ObservableCollection<HotKey> ElementOperatesKeys
        {
            get
            {
                ObservableCollection<HotKey> hks = new ObservableCollection<HotKey>();
                HotKeysManager.ElementOperates.ForEach(hk =>
                {
                    hks.Add(hk);
                });
                return hks;
            }
        }

        public ObservableCollection<HotKey> LabelOperatesHotKeys
        {
            get
            {
                ObservableCollection<HotKey> hks = new ObservableCollection<HotKey>();
                HotKeysManager.LabelOperates.ForEach(hk =>
                {
                    hks.Add(hk);
                });
                return hks;
            }
        }
    }
}
