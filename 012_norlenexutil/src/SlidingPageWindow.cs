/*
 * Works on a full in-memory list by page numbers. GetRange picks a contiguous span around the
 * current page. GetKeepPages picks the current page, its neighbours and the two ends. The GetItems
 * overloads slice the matching items out of the source. Pages are 1-based, and out-of-range inputs
 * are clamped instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Util;

/// <summary>
/// 页码滑动窗口的统一计算与切片逻辑。
/// <para>
/// 根据当前页计算需保留的页码区间，并从全量数据中切出对应页的数据，
/// 把规则集中到一处，避免多处规则口径漂移。
/// </para>
/// </summary>
public static class SlidingPageWindow
{
    /// <summary>默认窗口大小：3 = 左 1 右 1 当前页。</summary>
    public const int DefaultWindowSize = 3;

    /// <summary>
    /// 计算从 <paramref name="currentPage"/> 居中、最大宽度 <paramref name="windowSize"/>
    /// 且被 <c>[1, totalPages]</c> 边界夹住的页码区间。
    /// 当夹击导致有效宽度不足 <paramref name="windowSize"/> 时，尽可能保留与当前页相邻的范围。
    /// </summary>
    /// <example>
    /// currentPage=1, totalPages=5, windowSize=3 → [1, 3]（不足时往右补）<br/>
    /// currentPage=5, totalPages=5, windowSize=3 → [3, 5]<br/>
    /// currentPage=2, totalPages=5, windowSize=3 → [1, 3]
    /// </example>
    public static void GetRange(int currentPage, int totalPages, int windowSize,
        out int startPage, out int endPage)
    {
        if (totalPages < 1)
            totalPages = 1;
        if (windowSize < 1)
            windowSize = 1;
        if (currentPage < 1)
            currentPage = 1;
        if (currentPage > totalPages)
            currentPage = totalPages;

        // Integer division puts the current page right of center for even sizes. For example,
        // windowSize 4 and currentPage 5 give 3 to 6.
        var half = windowSize / 2;
        var proposedStart = currentPage - half;
        var proposedEnd = proposedStart + windowSize - 1;

        // 左侧越界：往右补
        if (proposedStart < 1)
        {
            // Trace: currentPage 2, windowSize 5, totalPages 10 gives start 0 and end 4. The shift
            // moves it to 1 to 5.
            proposedEnd += (1 - proposedStart);
            proposedStart = 1;
        }
        // 右侧越界：往左补
        if (proposedEnd > totalPages)
        {
            // Trace: currentPage 9, windowSize 5, totalPages 10 gives start 7 and end 11. The
            // overflow is 1, so the result is 6 to 10.
            var overflow = proposedEnd - totalPages;
            proposedStart -= overflow;
            proposedEnd = totalPages;
            // 如果补完后起点依然 < 1（例如 totalPages < windowSize），再收回左边界
            if (proposedStart < 1)
                proposedStart = 1;
        }

        startPage = proposedStart;
        endPage = proposedEnd;
    }

    /// <summary>
    /// 从完整 <paramref name="source"/> 列表中取出 <paramref name="startPage"/>～<paramref name="endPage"/>
    /// 范围内的片段（按页大小 <paramref name="pageSize"/> 对应的切片数）。
    /// </summary>
    public static List<T> GetItems<T>(IList<T> source, int startPage, int endPage, int pageSize)
    {
        if (source == null || source.Count == 0)
            return new List<T>();
        if (pageSize < 1)
            pageSize = 1;
        if (endPage < startPage)
            return new List<T>();

        // Trace: startPage 2, endPage 3, pageSize 10 over 25 items. skip is 10, available is 15
        // and wanted is 20, so take is 15, giving items 10 to 24.
        var skip = (startPage - 1) * pageSize;
        // A startPage below 1 yields a negative skip, which is clamped to the list start.
        if (skip < 0)
            skip = 0;
        if (skip >= source.Count)
            return new List<T>();

        var available = source.Count - skip;
        var wanted = (endPage - startPage + 1) * pageSize;
        var take = Math.Min(available, wanted);
        if (take <= 0)
            return new List<T>();

        // List<T>.GetRange copies the span directly, without a LINQ pass.
        if (source is List<T> list)
            return list.GetRange(skip, take);

        return source.Skip(skip).Take(take).ToList();
    }

    /// <summary>
    /// 按页码列表从完整 <paramref name="source"/> 中切出若干页数据并按页码顺序拼接为一个列表。
    /// </summary>
    /// <param name="source">完整数据列表。</param>
    /// <param name="pages">页码集合（1-based），可含重复、可乱序；会自动去重并排序。</param>
    /// <param name="pageSize">页大小。</param>
    public static List<T> GetItems<T>(IList<T> source, IEnumerable<int> pages, int pageSize)
    {
        var results = new List<T>();
        if (source == null || source.Count == 0 || pages == null)
            return results;
        if (pageSize < 1)
            pageSize = 1;

        // Each page is sliced on its own, and a page past the end adds nothing. Trace: pages
        // {3,1,3}, pageSize 2 over 5 items gives items 0, 1 and 4.
        foreach (var p in pages.Distinct().OrderBy(p => p))
        {
            if (p < 1)
                continue;
            var chunk = GetItems(source, startPage: p, endPage: p, pageSize);
            results.AddRange(chunk);
        }
        return results;
    }

    /// <summary>
    /// 给出当前页应保留的页码：当前页及其相邻页；总页数大于 3 时另含首页与末页。
    /// </summary>
    /// <remarks>返回的页码集合已升序排序。</remarks>
    public static List<int> GetKeepPages(int currentPage, int totalPages)
    {
        if (totalPages < 1)
            totalPages = 1;
        if (currentPage < 1)
            currentPage = 1;
        if (currentPage > totalPages)
            currentPage = totalPages;

        // Trace: currentPage 5, totalPages 10 gives [1,4,5,6,10]. With 3 or fewer pages, only
        // neighbours are kept; for example, currentPage 1 of 3 gives [1,2].
        var keep = new SortedSet<int> { currentPage };
        if (currentPage > 1) keep.Add(currentPage - 1);
        if (currentPage < totalPages) keep.Add(currentPage + 1);
        if (totalPages > 3)
        {
            keep.Add(1);
            keep.Add(totalPages);
        }
        return keep.ToList();
    }
}
