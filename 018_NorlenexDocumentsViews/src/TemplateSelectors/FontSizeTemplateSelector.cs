/*
 * Builds a TextBlock template for each font-size item from its ToString() text. Items starting
 * with "C" get their text from a resource keyed by that string; the others show the text after the
 * first character, with underscores turned into dots.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.TemplateSelectors
{
    /// <summary>
    /// 字体大小对话框数据模板选择器
    /// </summary>
    public class FontSizeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;

            DataTemplate template = new DataTemplate();

            template.VisualTree = new FrameworkElementFactory(typeof(TextBlock));

            string data = item.ToString();

            if (data.StartsWith("C"))
                template.VisualTree.SetResourceReference(TextBlock.TextProperty, "DataTemplate.FontSizes." + data);
            else
            {
                // Drops the leading character and turns underscores into decimal points, e.g.
                // "S10_5" shows "10.5".
                string number = data.Substring(1).Replace("_", ".");
                template.VisualTree.SetValue(TextBlock.TextProperty, number);
            }

            return template;
        }
    }
}
