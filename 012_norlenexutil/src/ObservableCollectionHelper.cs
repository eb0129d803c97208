/*
 * Extension methods that change an ObservableCollection inside UIAction.Run. Do maps a
 * NotifyCollectionChangedAction to Insert, Add, Remove or Clear. ReplaceAll clears the collection
 * and refills it from a sequence.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace norlenex.Util;

public static class ObservableCollectionHelper
{
    public static object? Do<T>(this ObservableCollection<T> collection, NotifyCollectionChangedAction action, T item, bool isInsert =false,  int insertIdx = 0)
    {
        // This stays null for Add and Reset. It also stays null for actions the switch ignores,
        // such as Move or Replace, which change nothing. For Remove, once the delegate has run, it
        // holds the boxed bool returned by Remove.
        object? ret = null;
        UIAction.Run(() =>
        {
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (isInsert)
                    {
                        collection.Insert(insertIdx, item);
                    }
                    else
                    {
                        collection.Add(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    ret = collection.Remove(item);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    collection.Clear();
                    break;
            }
        });
        return ret;
    }

    /// <summary>
    /// 用新集合替换目标集合的全部内容（先 Clear，再依次 Add），在 UI 线程上执行。
    /// 适合先在后台构建大列表，再在 UI 线程一次性 <c>ReplaceAll</c>。
    /// </summary>
    public static void ReplaceAll<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        if (collection == null)
            return;
        // The items are materialised before the delegate, so a lazy sequence is enumerated here. A
        // null sequence becomes empty, so the delegate only clears. An existing IList is used as
        // it is.
        var list = items is IList<T> il ? il : (items ?? Array.Empty<T>()).ToList();
        UIAction.Run(() =>
        {
            collection.Clear();
            foreach (var x in list)
                collection.Add(x);
        });
    }
}
