/*
 * Orders template view models by the same rules as TemplateCompare: ascending Info.Index, then
 * newest LastUpdateTime first, read through each view model's Info.
 */
using System.Collections.Generic;

namespace norlenex.Editor.ViewModels.Templates
{
    public class TemplateViewModelCompare : IComparer<TemplateViewModel>
    {
        public int Compare(TemplateViewModel x, TemplateViewModel y)
        {
            // If either side has no Info, the pair is reported as equal, so such items have no
            // defined place relative to the others.
            if(x.Info == null || y.Info == null)
            {
                return 0;
            }
            if (x.Info.Index == y.Info.Index)
            {
                if (x.Info.LastUpdateTime == y.Info.LastUpdateTime)
                {
                    return 0;
                }
                if (x.Info.LastUpdateTime > y.Info.LastUpdateTime)
                {
                    return -1;
                }
                return 1;
            }
            return x.Info.Index - y.Info.Index;
        }
    }
}
