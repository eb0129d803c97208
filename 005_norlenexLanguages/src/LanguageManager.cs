/*
 * Holds four Language instances as static singletons, builds the selectable-language and
 * language-ID lists on first access, and checks the current thread's culture for Russian or
 * Chinese; each list is created once and then shared, so edits made by callers are seen by every
 * later reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace norlenex.Languages
{
    public class LanguageManager
    {
        static Language _chinese = new Language { ID = "cn", Name = "简体中文", Code = "zh-CN" };
        static Language _english = new Language { ID = "en", Name = "English", Code = "en-US" };
        static Language _russia = new Language { ID = "ru", Name = "Русский", Code = "ru-RU" };
        static Language _korean = new Language { ID = "ko", Name = "한국어", Code = "ko-KR" };

        static List<string> _allLanguageIds = null;
        static List<Language> _languages = null;
        public static List<Language> Languages
        {
            get
            {
                if (_languages == null)
                {
                    // Only Chinese is placed in this list, although English, Russia and Korean are
                    // also defined.
                    _languages = new List<Language> { Chinese };
                }
                return _languages;
            }
        }

        public static Language Chinese
        {
            get { return _chinese; }
        }

        public static Language English
        {
            get { return _english; }
        }

        public static Language Russia
        {
            get { return _russia; }
        }

        public static Language Korean
        {
            get { return _korean; }
        }

        public static List<string> AllLanguageIDs
        {
            get
            {
                if (_allLanguageIds == null)
                {
                    _allLanguageIds = new List<string> { "cn", "en", "ru", "ko", "ar" };
                }
                return _allLanguageIds;
            }
        }

        public static bool IsRussia()
        {
            // Lowercasing lets "ru-RU" match; only the neutral "ru" and "ru-ru" count, so "ru-UA"
            // returns false.
            string ver = Thread.CurrentThread.CurrentCulture.Name.ToLower();
            return ver == "ru" || ver == "ru-ru";
        }

        public static bool IsChinese()
        {
            // The prefix test accepts any Chinese region, such as "zh-CN" or "zh-TW", but not the
            // neutral culture "zh".
            return Thread.CurrentThread.CurrentCulture.Name.ToLower().StartsWith("zh-");
        }
    }
}
