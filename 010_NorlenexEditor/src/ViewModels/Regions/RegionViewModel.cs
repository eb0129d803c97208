/*
 * Builds a list of region view models from an embedded JSON resource, naming each region in
 * Chinese or English by language. A static accessor caches one list and rebuilds it when the
 * settings language changes. Each item wraps its region model and exposes its code, a
 * plus-prefixed form of it and its English name.
 */
using System.Collections.Generic;
using norlenex.Editor.Models;
using norlenex.Languages;
using norlenex.Util;

namespace norlenex.Editor.ViewModels.Regions
{
    public class RegionsViewModel : List<RegionViewModel>
    {

        private static RegionsViewModel _instance;

        public RegionsViewModel(Language language)
        {
            Language = language;
            // The resource name is derived from the assembly's own name plus a fixed suffix.
            var fileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Regions.json";
            using var sm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName);
            using var sr = new System.IO.StreamReader(sm!, System.Text.Encoding.UTF8);
            var source = JsonUtil.Deserialize<List<Region>>(sr.ReadToEnd());
            // Only the Chinese language picks the zh name; every other language gets en.
            if (language.Code == LanguageManager.Chinese.Code)
            {
                foreach (var t in source)
                {
                    Add(new RegionViewModel(t, t.zh));
                }
            }
            else
            {
                foreach (var t in source)
                {
                    Add(new RegionViewModel(t, t.en));
                }
            }
        }

        public Language Language { get; private set; }

        public static RegionsViewModel Instance
        {
            get
            {
                // A changed settings language code makes the next access re-read the resource.
                if (_instance == null || _instance.Language.Code != AppViewModel.Instance.Settings.Language.Code)
                {
                    _instance = new RegionsViewModel(AppViewModel.Instance.Settings.Language);
                }
                return _instance;
            }
        }
    }

    public class RegionViewModel
    {
        public RegionViewModel(Region region, string name)
        {
            Model = region;
            _name = name;
        }

        private string _name;

        public string Name => _name;

        public string EnglishName => Model.en;

        /// <summary>
        /// Code 44 gives "+44".
        /// </summary>
        public string DisplayCode => "+" + Model.code;

        public int Code => Model.code;

        public Region Model { get; private set; }

    }
}
