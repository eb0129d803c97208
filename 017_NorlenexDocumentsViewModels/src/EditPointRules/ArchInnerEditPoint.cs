/*
 * Edit point rule that accepts only an ArchViewModel and overrides nothing. So GetEditPoint
 * returns the mouse point unchanged.
 */
using System.Windows;
using Norlenex.Documents.ViewModels.Paths;

namespace Norlenex.Documents.ViewModels.EditPointRules
{
    public class ArchInnerEditPoint : EditPointRule
    {
        #region Overrides of EditPointRule

        /// <param name="property">关联属性</param>
        public ArchInnerEditPoint(ArchViewModel elementViewModel, string property) : base(elementViewModel, property)
        {
            
        }

        
        #endregion

    }
}
