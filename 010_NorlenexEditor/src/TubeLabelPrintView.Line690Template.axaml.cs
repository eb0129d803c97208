/*
 * Builds a horizontal row of three digit text blocks and a localized label. Each digit toggles a
 * style class from the data context, while the label's text comes from an application resource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

using norlenex.Editor.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class TubeLabelPrintView : SimpleWindow
{
  private static class Line690Template
  {
    public static StackPanel Build()
    {
      var panel = new StackPanel { Orientation = Orientation.Horizontal };
      panel.Children.Add(CreateDigit("6", new Thickness(0)));
      // The middle digit has 3-pixel gaps on both sides, which spaces the three digits evenly.
      panel.Children.Add(CreateDigit("9", new Thickness(3, 0, 3, 0)));
      panel.Children.Add(CreateDigit("0", new Thickness(0)));

      var lineLabel = new TextBlock { Margin = new Thickness(3, 0, 0, 0) };
      // Binding to the resource observable, rather than reading the resource once, lets the label
      // text update when the resource changes.
      lineLabel.Bind(TextBlock.TextProperty, lineLabel.GetResourceObservable("TubePrintView.Line"));
      panel.Children.Add(lineLabel);

      return panel;
    }

    private static TextBlock CreateDigit(string digit, Thickness margin)
    {
      var digitBlock = new TextBlock { Margin = margin };
      // The line690-on class is present only while the Show690Line binding on the data context
      // yields true, so styles can target these digits.
      digitBlock.BindClass("line690-on", new ReflectionBinding("Show690Line"), null);
      digitBlock.Text = digit;
      return digitBlock;
    }
  }
}
