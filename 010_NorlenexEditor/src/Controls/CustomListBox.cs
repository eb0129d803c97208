/*
 * Extends ListBox with two optional template parts and a way to list its item controls.
 * OnApplyTemplate looks the parts up by name after the base template is applied, and GetChilds
 * hands those controls to callers through IGetChilds.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;

namespace norlenex.Editor.Controls
{
    [TemplatePart("Part_LabelsHostPanel", typeof(Panel))]
    [TemplatePart("Part_InnerNewLabel", typeof(Control))]
    [TemplatePart("Part_MoreLabels", typeof(Control))]
    public class CustomListBox : ListBox, IGetChilds
    {

        public Control AssistElement { get; set; } // Part_InnerNewLabel
        public Control MoreElement { get; set; } // Part_MoreLabels

        public List<Control> GetChilds()
        {
            List<Control> tabList = new List<Control>();
            // With an items panel present its children are the result and the index loop is
            // skipped; without one, each index is asked for a container and null ones are left
            // out.
            if (ItemsPanelRoot != null)
            {
                foreach (Control child in ItemsPanelRoot.Children)
                {
                    if (child is null) continue;
                    tabList.Add(child);
                }
                return tabList;
            }
            int count = ItemCount;
            for (int i = 0; i < count; i++)
            {
                var container = ContainerFromIndex(i);
                if (container is null) continue;
                tabList.Add(container);
            }
            return tabList;
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            AssistElement = e.NameScope.Find<Control>("Part_InnerNewLabel");
            MoreElement = e.NameScope.Find<Control>("Part_MoreLabels");
            // Find gives null when a template lacks the part, so this check also passes over
            // templates without it.
            if (MoreElement is SimTabItemDropDownButton dropDownButton)
            {
                dropDownButton.TargetItemsControl = this;
            }
        }

    }
}
