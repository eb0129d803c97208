/*
 * Computes page counts, clamps page numbers and cuts in-memory lists into pages of 12 for the home
 * recent/local lists. Every slicing path first clamps the requested page through TotalPages, so a
 * page out of range lands on the first or last page instead of failing, and a null or empty source
 * gives a new empty list. GetCachedPageItems widens the slice to several pages around the current
 * one. Once the requested page count reaches DialogCachePageCount, it uses the keep-page set from
 * SlidingPageWindow instead. FormatPageInfo turns the resulting numbers into a localized caption.
 */
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace norlenex.Editor.ViewModels.Options
{
    /// <summary>
    /// 首页“最近/本地”列表的客户端分页公共工具
    /// 采用固定页大小（单页 12 条），通过 真实页 / 总页数 / 总数 驱动分页控件，
    /// 并按预览 / 弹框分层缓存，加速翻页与筛选回到首页的响应。
    /// </summary>
    internal static class HomeOptionPager
    {
        /// <summary>
        /// 单页固定条数（12 条）
        /// </summary>
        public const int PageSize = 12;
        /// <summary>
        /// 弹出框单页条数（12 条）
        /// </summary>
        public const int DialogPageSize = 12;
        /// <summary>
        /// 预览缓存最多覆盖的页数（≤ 3 页预览）
        /// </summary>
        public const int PreviewCachePageCount = 3;
        /// <summary>
        /// 弹出框缓存覆盖的页数阈值（5 页）
        /// </summary>
        public const int DialogCachePageCount = 5;

        /// <summary>
        /// 根据总条数计算总页数（不少于 1 页，单页条数默认 <see cref="PageSize"/>）
        /// </summary>
        public static int TotalPages(int totalCount)
        {
            return TotalPages(totalCount, PageSize);
        }

        /// <summary>
        /// 按指定页大小计算总页数（不少于 1 页）
        /// </summary>
        public static int TotalPages(int totalCount, int pageSize)
        {
            // A page size below 1 is treated as 1, so the division below never divides by zero.
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            // Zero or negative counts still report one page, so paging controls always have a
            // valid page 1.
            if (totalCount <= 0)
            {
                return 1;
            }
            // Rounds up so a partial last page counts: 162 items at 12 per page is 13.5, reported
            // as 14 pages.
            return (int)Math.Ceiling(totalCount / (double)pageSize);
        }

        /// <summary>
        /// 将真实页码裁剪到合法范围 [1, 总页数]
        /// </summary>
        public static int ClampPage(int page, int totalCount)
        {
            return ClampPage(page, totalCount, PageSize);
        }

        /// <summary>
        /// 按指定页大小裁剪真实页码到合法范围 [1, 总页数]
        /// </summary>
        public static int ClampPage(int page, int totalCount, int pageSize)
        {
            // TotalPages never returns less than 1, so the result is at least 1 even for an empty
            // list; with 30 items (3 pages), page 9 becomes 3 and page 0 becomes 1.
            int pages = TotalPages(totalCount, pageSize);
            if (page < 1)
            {
                page = 1;
            }
            if (page > pages)
            {
                page = pages;
            }
            return page;
        }

        /// <summary>
        /// 获取当前真实页对应的项
        /// </summary>
        public static List<T> GetPageItems<T>(this IList<T> source, int currentPage)
        {
            return GetPageItems(source, currentPage, PageSize);
        }

        /// <summary>
        /// 按指定页大小获取当前真实页对应的项
        /// </summary>
        public static List<T> GetPageItems<T>(IList<T> source, int currentPage, int pageSize)
        {
            if (source == null || source.Count == 0)
            {
                return new List<T>();
            }
            if (pageSize < 1)
            {
                pageSize = 1;
            }
            // Because of the clamp, an out-of-range page returns the items of the nearest valid
            // page rather than an empty list.
            int page = ClampPage(currentPage, source.Count, pageSize);
            // Zero-based offset: page 3 at size 12 starts at index 24.
            int start = (page - 1) * pageSize;
            if (start >= source.Count)
            {
                return new List<T>();
            }
            // The last page may be short: 30 items on page 3 gives min(12, 30 - 24) = 6.
            int count = Math.Min(pageSize, source.Count - start);
            // A List<T> is sliced with GetRange; any other IList<T> falls back to LINQ Skip/Take.
            if (source is List<T> list)
            {
                return list.GetRange(start, count);
            }
            return source.Skip(start).Take(count).ToList();
        }

        /// <summary>
        /// 获取分层缓存切片：围绕当前页扩展 <paramref name="cachePageCount"/> 页
        /// 预览缓存默认 <see cref="PreviewCachePageCount"/> 页，达到 <see cref="DialogCachePageCount"/> 页时按弹出框缓存处理。
        /// </summary>
        public static List<T> GetCachedPageItems<T>(this IList<T> source, int currentPage, int cachePageCount = PreviewCachePageCount)
        {
            return GetCachedPageItems(source, currentPage, PageSize, cachePageCount);
        }

        /// <summary>
        /// 按指定页大小获取多页缓存切片
        /// </summary>
        public static List<T> GetCachedPageItems<T>(IList<T> source, int currentPage, int pageSize, int cachePageCount)
        {
            if (source == null || source.Count == 0)
            {
                return new List<T>();
            }
            int page = ClampPage(currentPage, source.Count, pageSize);
            int totalPages = TotalPages(source.Count, pageSize);
            // A request of 5 or more pages ignores the exact cachePageCount and uses the keep-page
            // set for the current and total pages. Smaller requests take the start and count that
            // GetRange computes around the current page.
            if (cachePageCount >= DialogCachePageCount)
            {
                var keep = SlidingPageWindow.GetKeepPages(page, totalPages);
                return SlidingPageWindow.GetItems(source, keep, pageSize);
            }
            SlidingPageWindow.GetRange(page, totalPages, cachePageCount, out int start, out int count);
            return SlidingPageWindow.GetItems(source, start, count, pageSize);
        }

        /// <summary>
        /// 格式化分页信息（如 "第 2/7 页，共 162 条"）
        /// </summary>
        public static string FormatPageInfo(int currentPage, int totalPages, int totalCount)
        {
            // An empty list shows no caption at all.
            if (totalCount <= 0)
            {
                return string.Empty;
            }
            string fmt = ResourceUtil.GetString("Home.Option.Pager.InfoFormat");
            // A missing or empty resource falls back to a built-in Chinese format whose
            // placeholders are current page, total pages and total count.
            if (string.IsNullOrEmpty(fmt))
            {
                fmt = "第 {0}/{1} 页，共 {2} 条";
            }
            return string.Format(fmt, currentPage, totalPages, totalCount);
        }
    }
}
