/*
 * Picks the web address for each of the app's external pages from the current settings language.
 * The first four methods return one fixed address when the language code equals the Chinese
 * language's code, and another for every other language. The two agreement methods instead build
 * an address on the configured server and pass the language ID as a query value. Settings are read
 * on every call, so a language change takes effect on the next call.
 */
using Norlenex.Languages;
using Norlenex.WebApi;

namespace Norlenex.ViewModels.Helper
{
    public class LinkHelper
    {
        public static string GetLinkOfOfficialWeb()
        {
            string url = "";
            // The comparison is by language code, not by object identity, so any language object
            // with the same code takes this branch.
            if (AppViewModel.Instance.Settings.Language.Code == LanguageManager.Chinese.Code)
            {
                url = "https://www.vendor-home.example/";
            }
            else
            {
                url = "https://www.vendor-global.example/";
            }
            return url;
        }
       

        public static string GetLinkOfHelp()
        {
            string url = "";
            if (AppViewModel.Instance.Settings.Language.Code == LanguageManager.Chinese.Code)
            {
                url = "https://www.vendor-home.example/";
            }
            else
            {
                // For non-Chinese languages, the help and tutorial methods return this same
                // address.
                url = "https://www.vendor-global.example/Contactus/";
            }
            return url;
        }


        public static string GetLinkOfTutorial()
        {
            string url = "";
            if (AppViewModel.Instance.Settings.Language.Code == LanguageManager.Chinese.Code)
            {
                url = "https://www.vendor-service.example/service/playvideo/";
            }
            else
            {
                url = "https://www.vendor-global.example/Contactus/";
            }
            return url;
        }



        public static string GetLinkOfDriverDownload()
        {
            string url = "";
            if (AppViewModel.Instance.Settings.Language.Code == LanguageManager.Chinese.Code)
            {
                url = "https://www.vendor-service.example/service/driver/";
            }
            else
            {
                url = "https://www.vendor-global.example/drive/";
            }
            return url;
        }

        public static string GetLinkOfLicenseAgreement()
        {
            // ServerUrl is joined with no separator, so it must already end with a slash. Unlike
            // the methods above, these use the language ID rather than its code.
            return WebConfig.ServerUrl + "agreement.html?tenant=norlenex&language=" + AppViewModel.Instance.Settings.Language.ID;
        }

        public static string GetLinkOfPrivacyAgreement()
        {
            return WebConfig.ServerUrl + "agreements.html?tenant=norlenex&language=" + AppViewModel.Instance.Settings.Language.ID;
        }

    }
}
