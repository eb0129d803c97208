/*
 * Orders infos by ascending Index, and for equal indexes puts the newer LastUpdateTime first; for
 * example, Index 2 against 5 gives -3.
 */
using System.Collections.Generic;
using norlenex.Util;

namespace Norlenex.Templates.Cloud;

public class DataInfoCompare : IComparer<DataInfo>
{
    public int Compare(DataInfo? x, DataInfo? y)
    {
        if (x.Index == y.Index)
        {
            if (x.LastUpdateTime == y.LastUpdateTime)
                return 0;
            if (x.LastUpdateTime > y.LastUpdateTime)
                return -1;
            return 1;
        }
        return x.Index - y.Index;
    }
}
