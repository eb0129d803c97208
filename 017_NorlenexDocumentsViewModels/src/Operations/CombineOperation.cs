/*
 * Wraps grouping a set of document elements into one combination as an undoable step. The
 * constructor snapshots the combination's current elements. Do combines that snapshot and keeps
 * the returned combination, and Undo separates whichever combination is stored.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norlenex.Documents.ViewModels.Operations
{
    public class CombineOperation : IOperation
    {
        public CombineOperation(CombinationViewModel combinationViewModel)
        {
            CombinationViewModel = combinationViewModel;

            //获取组合内的元素引用
            Elements = CombinationViewModel.Elements.ToList();
        }


        #region Properties

        public CombinationViewModel   CombinationViewModel { get;  protected set; }

        /// <summary>
        /// This copy is taken at construction, so later changes to the combination's own element
        /// collection don't alter what Do regroups.
        /// </summary>
        public List<DocumentElementViewModel> Elements { get; protected set; }

        #endregion

        #region IOperation Members

        public void Dispose()
        {
        }

        public void Do()
        {
            //第一次，由于导入的时候还没有组合，但是实际组合了，所以这里还是要执行绑定操作
            CombinationViewModel = CombinationViewModel.Combine(Elements);
        }

        public void Undo()
        {
            CombinationViewModel.Separate();
        }

        #endregion
    }

}
