/*
 * Extends ListBox so other code can reach elements inside its control template. GetChilds returns
 * the children of the Part_LabelsHostPanel part, and OnApplyTemplate stores the Part_InnerNewLabel
 * part in AssistElement; both go through Template.FindName.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WPF.Controls
{
    [TemplatePart(Name = "Part_LabelsHostPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "Part_InnerNewLabel", Type = typeof(FrameworkElement))]
    public class CustomListBox : ListBox, IGetChilds
    {
        public List<FrameworkElement> GetChilds()
        {
            var Childs = new List<FrameworkElement>();
            // The result is an empty list, never null, when there are no visual children yet, no
            // template, or no panel with that name.
            if (VisualChildrenCount == 0)
                return Childs;
            if (Template == null)
                return Childs;
            // 根据模板来找到子元素
            var Part_LabelsHostPanel = Template.FindName("Part_LabelsHostPanel",this) as Panel;
            if (Part_LabelsHostPanel == null)
                return Childs;
            foreach (FrameworkElement x in Part_LabelsHostPanel.Children)
            {
                Childs.Add(x);
            }
            return Childs;
        }

        public FrameworkElement AssistElement { get; set; }

        /// <summary>
        /// 在应用模板时找到"标签组"中的新建标签按钮
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (Template == null)
                return;
            var element = Template.FindName("Part_InnerNewLabel", this) as FrameworkElement;
            // Null when the applied template has no element of that name or it is not a
            // FrameworkElement.
            AssistElement = element;
        }
    }
}
