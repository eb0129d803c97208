/*
 * Holds the element-group scan control and a helper that turns X and Y into a point offset from a
 * visual's bounds origin.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.Controls;
using norlenex.Util;

namespace norlenex.Editor.Controls;

public partial class ElementGroupScan : UserControl
{
    public ElementGroupScan()
    {
        InitializeComponent();
    }

    public (double Left, double Top) GetOffset(Visual visual, double X, double Y)
    {
        var bounds = visual.Bounds; // 获取参考元素的边界

        double xOffset;
        double yOffset;

        // 首先，判断 X 是否小于 1，是小数比例则转换成为实际值
        if (X < 1)
        {
            // With bounds at (10, 20) sized 200 by 100, X 0.5 gives 10 + 100 = 110, while X 30
            // gives 40; a negative X also takes this fractional branch.
            xOffset = bounds.X + (X * bounds.Width);
        }
        else // 如果大于等于 1，则作为实际值
        {
            xOffset = bounds.X + X;
        }

        // 然后，判断 Y 是否小于 1，是小数比例则转换成为实际值
        if (Y < 1)
        {
            yOffset = bounds.Y + (Y * bounds.Height);
        }
        else // 如果大于等于 1，则作为实际值
        {
            yOffset = bounds.Y + Y;
        }

        return (xOffset, yOffset);
    }

}
