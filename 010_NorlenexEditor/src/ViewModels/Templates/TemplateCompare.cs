/*
 * Orders template infos by ascending Index, and for equal Index puts the most recently updated
 * first. For example, Index 2 sorts before Index 5 because 2 - 5 is negative.
 */
using Norlenex.Templates;
using System.Collections.Generic;

namespace norlenex.Editor.ViewModels.Templates
{
    public class TemplateCompare : IComparer<SimpleTemplateInfo>
    {
        public int Compare(SimpleTemplateInfo x, SimpleTemplateInfo y)
        {
            if (x.Index == y.Index)
            {
                if (x.LastUpdateTime == y.LastUpdateTime)
                {
                    return 0;
                }
                if (x.LastUpdateTime > y.LastUpdateTime)
                {
                    return -1;
                }
                return 1;
            }
            return x.Index - y.Index;
        }
    }
}
