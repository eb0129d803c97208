/*
 * Maps a language code to outside web links: four methods return one fixed site for the Chinese
 * code from LanguageManager and another site for every other code, and two methods build agreement
 * pages under WebConfig.ServerUrl with the code as a query value.
 */
namespace Norlenex.WebApi
{
    public static class LinkHelper
    {
        public static string GetLinkOfOfficialWeb(string code)
        {
            // Plain string equality, so the case must match exactly, and a null or unknown code
            // goes to the else branch.
            if (code == norlenex.Languages.LanguageManager.Chinese.Code) {
                return "https://www.vendor-cn.example/";
            } else {
                return "https://www.vendor-global.example/";
            }
            
        }

        public static string GetLinkOfHelp(string code)
        {
            if (code == norlenex.Languages.LanguageManager.Chinese.Code) {
                return "https://www.vendor-cn.example/Faqs/";
            } else {
                return "https://www.vendor-global.example/Contactus/";
            }   
        }

        public static string GetLinkOfTutorial(string code)
        {
             if (code == norlenex.Languages.LanguageManager.Chinese.Code) {
                return "https://video.vendor-cn.example/";
            } else {
                // Non-Chinese codes get the same page as GetLinkOfHelp.
                return "https://www.vendor-global.example/Contactus/";
            } 
        }

        public static string GetLinkOfDriverDownload(string code)
        {
            if (code == norlenex.Languages.LanguageManager.Chinese.Code) {
                return "https://www.vendor-cn.example/service/driver/";
            } else {
                return "https://www.vendor-global.example/drive/";
            } 
        }

        public static string GetLinkOfLicenseAgreement(string code)
        {
            // For code "en" this yields ServerUrl followed by
            // agreement.html?tenant=norlenex&language=en, so ServerUrl must end with a slash.
            return WebConfig.ServerUrl + "agreement.html?tenant=norlenex&language=" + code;
        }

        public static string GetLinkOfPrivacyAgreement(string code)
        {
            return WebConfig.ServerUrl + "agreements.html?tenant=norlenex&language=" + code;
        }
    }
}
