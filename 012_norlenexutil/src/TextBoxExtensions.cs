/*
 * Extension helpers that work through a TextBox's applied template: one scrolls its ScrollViewer
 * to the bottom, and the others find where a character is drawn using the TextPresenter's text
 * layout, in the TextBox's own coordinates. Before the template is applied, the visual parts are
 * missing and the helpers do nothing or return defaults.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using Avalonia.VisualTree;
using norlenex.util;

namespace norlenex.util;

public static partial class TextBoxExtensions
{
    /// <summary>
    /// Does nothing for a null TextBox or before a ScrollViewer exists; otherwise it sets the
    /// horizontal offset to 0 and asks for the largest vertical offset to reach the bottom.
    /// </summary>
    public static void ScrollToEnd(this TextBox textBox)
    {
        if (textBox == null) return;

        // 查找TextBox中的ScrollViewer
        var scrollViewer = textBox.FindDescendantOfType<ScrollViewer>();
        if (scrollViewer != null) scrollViewer.Offset = new Vector(0, double.MaxValue);
    }

    /// <summary>
    ///     根据字符索引获取TextBox中该字符的位置矩形
    /// </summary>
    /// <param name="textBox">TextBox控件</param>
    /// <param name="charIndex">字符索引位置（基于文本中的索引）</param>
    /// <returns>字符所在的矩形，不包含则返回默认矩形</returns>
    public static Rect GetRectFromCharacterIndex(this TextBox textBox, int charIndex)
    {
        // 检查TextBox的模板是否已应用
        if (textBox.Template == null) return default;

        // 通过可视化树查找TextPresenter
        var presenter = textBox.FindDescendantOfType<TextPresenter>();
        // A default Rect is all zeros, so GetCharacterPosition then returns (0, 0) as the centre.
        if (presenter == null) return default;

        // 获取文本布局信息
        var textLayout = presenter.TextLayout;
        if (textLayout == null) return default;

        // TransformToVisual gives a nullable matrix; if no transform exists, .Value throws, and
        // the catch returns a default Rect.
        try
        {
            // 使用HitTestTextPosition方法获取字符位置矩形
            // 该方法返回指定文本位置的坐标信息
            var charRect = textLayout.HitTestTextPosition(charIndex);

            // 转换坐标：从TextPresenter坐标系转换到TextBox坐标系
            var transform = presenter.TransformToVisual(textBox).Value;
            // Only the top-left corner is transformed and the size is kept as is, so any scaling
            // between the presenter and the TextBox does not change the size of the rectangle.
            var transformedRect = new Rect(transform.Transform(new Point(charRect.Left, charRect.Top)),
                charRect.Size);

            return transformedRect;
        }
        catch
        {
            // 处理可能的异常（如索引越界等情况）
            return default;
        }
    }

    /// <summary>
    ///     获取指定字符位置的中心坐标点
    /// </summary>
    /// <param name="textBox">TextBox控件</param>
    /// <param name="index">字符索引位置</param>
    /// <returns>字符中心的坐标点</returns>
    public static Point GetCharacterPosition(this TextBox textBox, int index)
    {
        // 获取字符所在的矩形区域
        var rect = textBox.GetRectFromCharacterIndex(index);

        // 返回矩形的中心点作为字符位置
        return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }
}
