using System;
using Avalonia;

namespace Norlenex.Document.Views.Controls
{
    /// <summary>
    /// The text of a table cell: a CustomTextBlock drawn at the display scale that also carries
    /// the cell's unscaled (model) sizes.
    /// </summary>
    public class UnionLayoutTextBlock : CustomTextBlock
    {
        /// <summary>
        /// The Virtual* values are the cell's unscaled model sizes. The inherited FontSize, Width
        /// and the rest hold the sizes the text is drawn at.
        /// </summary>
        public static readonly StyledProperty<double> VirtualCharacterSpacingProperty =
            AvaloniaProperty.Register<UnionLayoutTextBlock, double>(nameof(VirtualCharacterSpacing));

        public static readonly StyledProperty<double> VirtualFontSizeProperty =
            AvaloniaProperty.Register<UnionLayoutTextBlock, double>(nameof(VirtualFontSize));

        public static readonly StyledProperty<double> VirtualHeightProperty =
            AvaloniaProperty.Register<UnionLayoutTextBlock, double>(nameof(VirtualHeight));

        public static readonly StyledProperty<double> VirtualLineSpacingProperty =
            AvaloniaProperty.Register<UnionLayoutTextBlock, double>(nameof(VirtualLineSpacing));

        public static readonly StyledProperty<double> VirtualWidthProperty =
            AvaloniaProperty.Register<UnionLayoutTextBlock, double>(nameof(VirtualWidth));

        /// <summary>
        /// Styles and templates keyed on CustomTextBlock also apply to this subclass. Without this
        /// override, type selectors would need to target UnionLayoutTextBlock itself.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(CustomTextBlock);

        public double VirtualCharacterSpacing { get => GetValue(VirtualCharacterSpacingProperty); set => SetValue(VirtualCharacterSpacingProperty, value); }
        public double VirtualFontSize { get => GetValue(VirtualFontSizeProperty); set => SetValue(VirtualFontSizeProperty, value); }
        public double VirtualHeight { get => GetValue(VirtualHeightProperty); set => SetValue(VirtualHeightProperty, value); }
        public double VirtualLineSpacing { get => GetValue(VirtualLineSpacingProperty); set => SetValue(VirtualLineSpacingProperty, value); }
        public double VirtualWidth { get => GetValue(VirtualWidthProperty); set => SetValue(VirtualWidthProperty, value); }
    }
}
