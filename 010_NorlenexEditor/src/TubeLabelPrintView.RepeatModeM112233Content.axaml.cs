/*
 * Builds the content for one repeat-mode option: a small icon drawn from overlapping vector paths,
 * followed by a caption taken from resources. BuildRepeatModeM112233Content puts the pieces
 * together. The three Create helpers each return a fixed-size Path. Each of them binds its stroke
 * or fill through CreateColorButtonBinding to the colors of the nearest EasyColorRadioButton
 * ancestor. The icon therefore gets its colors only once the returned control sits inside such a
 * button. Each call builds a fresh control tree, and nothing is shared between calls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using norlenex.Editor.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class TubeLabelPrintView : SimpleWindow
{
    /// <summary>
    /// Every icon Path uses this 42 by 15 box, so all geometries share one coordinate space. The
    /// farthest shape reaches x = 33.3867 + 7.03397 ≈ 40.42 and y = 4.16626 + 9.00079 ≈ 13.17, both
    /// inside the box.
    /// </summary>
    private const double LabelIconWidth = 42d;
    private const double LabelIconHeight = 15d;
    /// <summary>
    /// Used only for the rectangle outlines; the digit paths are filled and never stroked.
    /// </summary>
    private const double LabelStrokeThickness = 0.75;

    /// <summary>
    /// Static, and returns a new panel on each call, so one instance cannot be shared between two
    /// parents.
    /// </summary>
    private static Control BuildRepeatModeM112233Content()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };

        // Children of a Grid with no rows or columns all land in the same cell, so the paths
        // overlap and are painted in the order they are added. The right margin of 5 separates the
        // icon from the caption.
        var icon = new Grid { Margin = new Thickness(0d, 0d, 5d, 0d) };
        // Each group is an outlined rectangle, a digit, a filled rectangle and another digit. The
        // filled rectangle sits 4.0957 left and 2.96265 lower (5.21875 − 1.12305, 4.16626 −
        // 1.20361). Because it is added later, it paints over whatever earlier shape it overlaps.
        icon.Children.Add(CreateOutlinedLabel(new Rect(5.21875, 1.20361, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M10.5707 4.86812V7.72412H10.1027V5.43212C9.92935 5.58945 9.71202 5.70545 9.45069 5.78012V5.31612C9.57602 5.28412 9.71335 5.22812 9.86269 5.14812C10.004 5.06279 10.1227 4.96945 10.2187 4.86812H10.5707Z"));
        icon.Children.Add(CreateFilledLabel(new Rect(1.12305, 4.16626, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M6.47401 7.83077V10.6868H6.00601V8.39477C5.83267 8.5521 5.61534 8.6681 5.35401 8.74277V8.27877C5.47934 8.24677 5.61667 8.19077 5.76601 8.11077C5.90734 8.02543 6.02601 7.9321 6.12201 7.83077H6.47401Z"));
        // The second group repeats the first one's layout, shifted right by 14.29005 (19.5088 −
        // 5.21875).
        icon.Children.Add(CreateOutlinedLabel(new Rect(19.5088, 1.20361, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M24.5604 4.81212C24.8377 4.81212 25.0657 4.89212 25.2444 5.05212C25.4204 5.21212 25.5084 5.41879 25.5084 5.67212C25.5084 5.91479 25.4151 6.14012 25.2284 6.34812C25.1244 6.46012 24.9271 6.61345 24.6364 6.80812C24.3457 7.00012 24.1684 7.16812 24.1044 7.31212H25.5124V7.72412H23.5204C23.5204 7.43079 23.6151 7.17745 23.8044 6.96412C23.9084 6.84412 24.1271 6.66945 24.4604 6.44012C24.6337 6.32012 24.7644 6.21345 24.8524 6.12012C24.9777 5.97879 25.0404 5.82812 25.0404 5.66812C25.0404 5.51345 24.9991 5.39745 24.9164 5.32012C24.8337 5.24545 24.7097 5.20812 24.5444 5.20812C24.3684 5.20812 24.2364 5.26812 24.1484 5.38812C24.0604 5.50012 24.0124 5.66945 24.0044 5.89612H23.5364C23.5417 5.57612 23.6351 5.31879 23.8164 5.12412C24.0057 4.91612 24.2537 4.81212 24.5604 4.81212Z"));
        icon.Children.Add(CreateFilledLabel(new Rect(15.4121, 4.16626, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M19.1639 7.77477C19.4413 7.77477 19.6693 7.85477 19.8479 8.01477C20.0239 8.17477 20.1119 8.38143 20.1119 8.63477C20.1119 8.87743 20.0186 9.10277 19.8319 9.31077C19.7279 9.42277 19.5306 9.5761 19.2399 9.77077C18.9493 9.96277 18.7719 10.1308 18.7079 10.2748H20.1159V10.6868H18.1239C18.1239 10.3934 18.2186 10.1401 18.4079 9.92677C18.5119 9.80677 18.7306 9.6321 19.0639 9.40277C19.2373 9.28277 19.3679 9.1761 19.4559 9.08277C19.5813 8.94143 19.6439 8.79077 19.6439 8.63077C19.6439 8.4761 19.6026 8.3601 19.5199 8.28277C19.4373 8.2081 19.3133 8.17077 19.1479 8.17077C18.9719 8.17077 18.8399 8.23077 18.7519 8.35077C18.6639 8.46277 18.6159 8.6321 18.6079 8.85877H18.1399C18.1453 8.53877 18.2386 8.28143 18.4199 8.08677C18.6093 7.87877 18.8573 7.77477 19.1639 7.77477Z"));
        // The third group is shifted right by another 13.8779 (33.3867 − 19.5088) from the second.
        icon.Children.Add(CreateOutlinedLabel(new Rect(33.3867, 1.20361, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M38.4321 4.81212C38.7254 4.81212 38.9588 4.88145 39.1321 5.02012C39.3054 5.16145 39.3921 5.35479 39.3921 5.60012C39.3921 5.91212 39.2334 6.12012 38.9161 6.22412C39.0894 6.27745 39.2188 6.35479 39.3041 6.45612C39.4001 6.56279 39.4481 6.70145 39.4481 6.87212C39.4481 7.13612 39.3561 7.35212 39.1721 7.52012C38.9774 7.69345 38.7254 7.78012 38.4161 7.78012C38.1201 7.78012 37.8814 7.70412 37.7001 7.55212C37.5001 7.38412 37.3881 7.13879 37.3641 6.81612H37.8401C37.8481 7.00279 37.9068 7.14545 38.0161 7.24412C38.1174 7.33745 38.2494 7.38412 38.4121 7.38412C38.5908 7.38412 38.7334 7.33345 38.8401 7.23212C38.9334 7.13879 38.9801 7.02545 38.9801 6.89212C38.9801 6.72945 38.9308 6.60945 38.8321 6.53212C38.7388 6.45479 38.5988 6.41612 38.4121 6.41612H38.2121V6.06412H38.4121C38.5801 6.06412 38.7081 6.02812 38.7961 5.95612C38.8814 5.88412 38.9241 5.77745 38.9241 5.63612C38.9241 5.49745 38.8854 5.39212 38.8081 5.32012C38.7254 5.24812 38.6014 5.21212 38.4361 5.21212C38.2681 5.21212 38.1388 5.25345 38.0481 5.33612C37.9521 5.41879 37.8961 5.54679 37.8801 5.72012H37.4201C37.4441 5.42945 37.5508 5.20545 37.7401 5.04812C37.9161 4.89079 38.1468 4.81212 38.4321 4.81212Z"));
        icon.Children.Add(CreateFilledLabel(new Rect(29.291, 4.16626, 7.03397, 9.00079)));
        icon.Children.Add(CreateLabelDigit("M33.0268 7.77477C33.3202 7.77477 33.5535 7.8441 33.7268 7.98277C33.9002 8.1241 33.9868 8.31743 33.9868 8.56277C33.9868 8.87477 33.8282 9.08277 33.5108 9.18677C33.6842 9.2401 33.8135 9.31743 33.8988 9.41877C33.9948 9.52543 34.0428 9.6641 34.0428 9.83477C34.0428 10.0988 33.9508 10.3148 33.7668 10.4828C33.5722 10.6561 33.3202 10.7428 33.0108 10.7428C32.7148 10.7428 32.4762 10.6668 32.2948 10.5148C32.0948 10.3468 31.9828 10.1014 31.9588 9.77877H32.4348C32.4428 9.96543 32.5015 10.1081 32.6108 10.2068C32.7122 10.3001 32.8442 10.3468 33.0068 10.3468C33.1855 10.3468 33.3282 10.2961 33.4348 10.1948C33.5282 10.1014 33.5748 9.9881 33.5748 9.85477C33.5748 9.6921 33.5255 9.5721 33.4268 9.49477C33.3335 9.41743 33.1935 9.37877 33.0068 9.37877H32.8068V9.02677H33.0068C33.1748 9.02677 33.3028 8.99077 33.3908 8.91877C33.4762 8.84677 33.5188 8.7401 33.5188 8.59877C33.5188 8.4601 33.4802 8.35477 33.4028 8.28277C33.3202 8.21077 33.1962 8.17477 33.0308 8.17477C32.8628 8.17477 32.7335 8.2161 32.6428 8.29877C32.5468 8.38143 32.4908 8.50943 32.4748 8.68277H32.0148C32.0388 8.3921 32.1455 8.1681 32.3348 8.0"));
        panel.Children.Add(icon);

        var caption = new TextBlock();
        // The resource is looked up from the caption's place in the tree, so the text appears once
        // the control is attached where the key resolves. It follows later changes to that
        // resource.
        caption.Bind(TextBlock.TextProperty, caption.GetResourceObservable("RepeatMode.M112233"));
        panel.Children.Add(caption);

        return panel;
    }

    /// <summary>
    /// Only the outline is drawn. Fill stays unset, so shapes added earlier in the grid remain
    /// visible through the rectangle.
    /// </summary>
    private static Path CreateOutlinedLabel(Rect bounds)
    {
        var path = new Path { Width = LabelIconWidth, Height = LabelIconHeight };
        path.Bind(Shape.StrokeProperty, CreateColorButtonBinding("Foreground"));
        path.StrokeThickness = LabelStrokeThickness;
        path.Data = new RectangleGeometry { Rect = bounds };
        return path;
    }

    /// <summary>
    /// Filled with the ancestor button's Background and outlined in its Foreground, so it hides the
    /// earlier shapes it covers.
    /// </summary>
    private static Path CreateFilledLabel(Rect bounds)
    {
        var path = new Path { Width = LabelIconWidth, Height = LabelIconHeight };
        path.Bind(Shape.FillProperty, CreateColorButtonBinding("Background"));
        path.Bind(Shape.StrokeProperty, CreateColorButtonBinding("Foreground"));
        path.StrokeThickness = LabelStrokeThickness;
        path.Data = new RectangleGeometry { Rect = bounds };
        return path;
    }

    /// <summary>
    /// The markup string is parsed into geometry, which is filled with the button's Foreground and
    /// has no stroke.
    /// </summary>
    private static Path CreateLabelDigit(string pathData)
    {
        var path = new Path { Width = LabelIconWidth, Height = LabelIconHeight };
        path.Data = Geometry.Parse(pathData);
        path.Bind(Shape.FillProperty, CreateColorButtonBinding("Foreground"));
        return path;
    }

    /// <summary>
    /// Binds by property name to the nearest EasyColorRadioButton above the shape, so the colors
    /// follow that button's Foreground and Background as they change. Without such an ancestor the
    /// binding finds no source, and the bound shape property stays unset.
    /// </summary>
    private static ReflectionBinding CreateColorButtonBinding(string propertyName)
    {
        return new ReflectionBinding(propertyName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(EasyColorRadioButton)
            }
        };
    }
}
