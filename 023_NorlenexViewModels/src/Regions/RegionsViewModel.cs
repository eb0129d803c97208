/*
 * Builds a list of region view models from an embedded JSON resource, labelling each region with
 * its Chinese name when the language code matches the Chinese language's code and with its English
 * name otherwise. A static accessor caches one list and rebuilds it whenever the settings'
 * language code differs from the cached one.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Norlenex.Languages;
using Norlenex.Models;

namespace Norlenex.ViewModels.Regions
{
    public class RegionsViewModel : List<RegionViewModel>
    {
        public RegionsViewModel(Language language)
        {
            Language = language;
            // The resource name is the executing assembly's name followed by
            // ".Resources.Regions.json".
            var ns = Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Regions.json";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ns))
            {
                var regions = Utils.JsonUtil.Deserialize<List<Models.Region>>(new StreamReader(stream, Encoding.UTF8).ReadToEnd());
                if (language.Code == LanguageManager.Chinese.Code)
                {
                    foreach (var region in regions)
                    {
                        Add(new RegionViewModel(region, region.zh));
                    }
                }
                else
                {
                    foreach (var region in regions)
                    {
                        Add(new RegionViewModel(region, region.en));
                    }
                }
            }
        }

        public Language Language { get; private set; }

        private static RegionsViewModel _instance;
        public static RegionsViewModel Instance
        {
            get
            {
                // Codes are compared, so changing the language in settings rebuilds the list on
                // the next access.
                if (_instance == null || _instance.Language.Code != AppViewModel.Instance.Settings.Language.Code)
                {
                    _instance = new RegionsViewModel(AppViewModel.Instance.Settings.Language);
                }
                return _instance;
            }
        }
    }
}
