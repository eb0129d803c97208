/*
 * A canvas that rebuilds one EditPointView per EditPointRule whenever the EditPointRules property
 * is replaced. Rebuilding first removes each old point's guide canvas from the panel it was added
 * to, then clears and recreates the children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.ViewModels.EditPointRules;

namespace Norlenex.Documents.Views.Edit
{
    public class EditPointsPanel : Canvas
    {
        #region EditPointRulesProperty依赖属性

        public static readonly DependencyProperty EditPointRulesProperty =
        DependencyProperty.Register("EditPointRules",
        typeof(IEnumerable<EditPointRule>), typeof(EditPointsPanel),
        new PropertyMetadata(null, OnEditPointRulesChanged));
        private static void OnEditPointRulesChanged(object sender,
            DependencyPropertyChangedEventArgs args)
        {
            (sender as EditPointsPanel).OnEditPointRulesChanged();
        }

        public IEnumerable<EditPointRule> EditPointRules
        {
            set
            {
                this.SetCurrentValue(EditPointRulesProperty, value);
            }
            get
            {
                return (IEnumerable<EditPointRule>)GetValue(EditPointRulesProperty);
            }
        }

        protected virtual void OnEditPointRulesChanged()
        {
            //  构建点控件
            // The guide-line canvas a loaded point put into the parent panel goes with the point.
            foreach (EditPointView point in this.Children)
            {
                // Every child is cast to EditPointView, so only points may be placed here. Points
                // that never loaded have a line with no parent canvas, so nothing is removed for
                // them.
                if (point.OuterLine.Parent is Canvas guide)
                {
                    (guide.Parent as Panel).Children.Remove(guide);
                }
            }
            this.Children.Clear();
            if (this.EditPointRules != null)
            {
                foreach (var item in this.EditPointRules)
                {
                    // Each point takes this panel as its parent canvas and binds through the
                    // DataContext it inherits once added.
                    var viewModel = new EditPointView(this, item);
                    this.Children.Add(viewModel);
                }
            }
        }


        #endregion
    }
}
