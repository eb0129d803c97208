/*
 * Canvas holding one EditPointView per rule in EditPointRules, rebuilt whenever the rules are set
 * through the CLR setter.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using System.Collections.Generic;
using Norlenex.Document.Views.EditPointRules;

namespace Norlenex.Document.Views.Edit
{
    public class EditPointsPanel : Canvas
    {
        public static readonly StyledProperty<IEnumerable<EditPointRule>> EditPointRulesProperty =
            AvaloniaProperty.Register<EditPointsPanel, IEnumerable<EditPointRule>>("EditPointRules");

        /// <summary>
        /// A binding or SetValue updates the property without calling OnEditPointRulesChanged; only
        /// this setter rebuilds.
        /// </summary>
        public IEnumerable<EditPointRule> EditPointRules
        {
            get { return GetValue<IEnumerable<EditPointRule>>(EditPointRulesProperty); }
            set
            {
                SetCurrentValue<IEnumerable<EditPointRule>>(EditPointRulesProperty, value);
                OnEditPointRulesChanged();
            }
        }
        protected virtual void OnEditPointRulesChanged()
        {
            // Existing point views are dropped first, each with the guide-line canvas it put into
            // the parent panel once loaded, and a null rule set leaves the panel empty.
            foreach (EditPointView point in Children)
            {
                if (point.OuterLine.Parent is Canvas guide)
                {
                    (guide.Parent as Panel).Children.Remove(guide);
                }
            }
            Children.Clear();
            if (this.EditPointRules != null)
            {
                foreach (var rule in this.EditPointRules)
                {
                    // Each view takes this panel as ParentCanvas, so the panel must itself sit
                    // inside a Panel when the views load.
                    var view = new EditPointView(this, rule);
                    this.Children.Add(view);
                }
            }
        }
    }
}
