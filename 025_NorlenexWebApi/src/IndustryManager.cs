/*
 * Caches industry lists per language in a concurrent dictionary keyed by language ID. The static
 * constructor seeds an empty list for each language, so lookups return an empty list before any
 * fetch. RefreshIndustryDatas hands the work to a lazily created background worker. The worker
 * fetches each language's list through CommonApi, replaces the cached list only on success, and
 * then raises RefreshIndustryDatasDone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using norlenex.Languages;
using Norlenex.WebApi.Model;
using norlenex.Util;
using Utils;

namespace Norlenex.WebApi
{
    public class IndustryManager
    {
        /// <summary>
        /// Lazy defers building the worker until the first refresh; later refreshes reuse that
        /// single worker.
        /// </summary>
        private static readonly Lazy<LazyBackgroundWorker> _instanceLefreshIndustryDatasWorker = new Lazy<LazyBackgroundWorker>(() =>
        {
            return new LazyBackgroundWorker(() =>
            {
                try
                {
                    foreach (var language in LanguageManager.Languages)
                    {
                        try
                        {
                            if(language.ID == null)
                            {
                                continue;
                            }
                            // If a language has no entry yet, an empty list is stored first, so
                            // GetIndustrys finds a list even when the fetch fails.
                            var industrys = GetIndustrys(language);
                            if(industrys == null) {
                                industrys = new List<UserAdditionIndustryDataItem>();
                                IndustryDatas[language.ID] = industrys;
                            }

                            var response = CommonApi.GetUserAdditionIndustryList(language.ID);
                            // A failed reply or one with null Data leaves the previously cached
                            // list in place.
                            if (response.IsSuccess && response.Data != null)
                            {
                                IndustryDatas[language.ID] = response.Data;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }
                    }
                    // Raised once after every language has been tried, even if some failed,
                    // because each language has its own try block.
                    if (RefreshIndustryDatasDone != null)
                    {
                        RefreshIndustryDatasDone();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }
            });
        });
        static IndustryManager()
        {
            IndustryDatas = new ConcurrentDictionary<string, List<UserAdditionIndustryDataItem>>();
            foreach(var language in LanguageManager.Languages)
            {
                IndustryDatas.TryAdd(language.ID, new List<UserAdditionIndustryDataItem>());
            }
        }

        public static ConcurrentDictionary<string, List<UserAdditionIndustryDataItem>> IndustryDatas { get; private set; }

        public static event Action RefreshIndustryDatasDone;

        protected static LazyBackgroundWorker RefreshIndustryDatasWorker
        {
            get { return _instanceLefreshIndustryDatasWorker.Value; }
        }

        public static List<UserAdditionIndustryDataItem> GetIndustrys(Language language)
        {
            // Returns null for a null language, a null ID, or an ID that is not in the cache.
            if (language == null || language.ID == null)
            {
                return null;
            }
            List<UserAdditionIndustryDataItem> datas = null;
            if (IndustryDatas.TryGetValue(language.ID, out datas))
            {
                return datas;
            }
            return null;
        }

        public static void RefreshIndustryDatas()
        {
            RefreshIndustryDatasWorker.Run();
        }
    }
}
