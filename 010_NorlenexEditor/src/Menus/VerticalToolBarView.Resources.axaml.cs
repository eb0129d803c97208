/*
 * Builds this toolbar's resources in code rather than markup: two value converters, four control
 * themes and one path geometry, each returned as a plain object from its own factory method.
 * FindTheme supplies the base themes, searching resources reachable from this control and then the
 * application's. If neither lookup yields a ControlTheme, BasedOn is left null and the new theme
 * carries only its own setters.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using norlenex.Editor.Converters;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Menus
{
    public partial class VerticalToolBarView : UserControl
    {
        /// <summary>
        /// Once the local lookup finds the key, its value is used even when it is not a
        /// ControlTheme, so the result is null and the application scope is not tried.
        /// Application.Current being null also yields null.
        /// </summary>
        private ControlTheme FindTheme ( string key )
        {
            if ( this.TryFindResource ( key, out var value ) )
            {
                return value as ControlTheme;
            }
            return Application.Current?.FindResource ( key ) as ControlTheme;
        }

        /// <summary>
        /// Each call creates a new converter instance.
        /// </summary>
        internal object CreateSolidColorBrushToColorConverter ( )
        {
            return new SolidColorBrushToColorConverter ( );
        }

        internal object CreateMultiParamBoolToVisibilityConverter ( )
        {
            return new MultiParamBoolToVisibilityConverter ( );
        }

        /// <summary>
        /// A theme for EasyColorButton layered on the "ToolBar.Menu.Button" theme. The setters
        /// below override matching setters from that base.
        /// </summary>
        internal object CreateColorButtonTheme ( )
        {
            var theme = new ControlTheme ( );
            theme.BasedOn = FindTheme ( "ToolBar.Menu.Button" );
            theme.TargetType = typeof ( EasyColorButton );
            theme.Add ( new Setter() { Property = Layoutable.MinWidthProperty, Value = 50.0 } );
            theme.Add ( new Setter() { Property = Layoutable.HeightProperty, Value = 57.0 } );
            // Gives 1 unit of margin left and right and 2 top and bottom, so two adjacent buttons
            // sit 2 units apart.
            theme.Add ( new Setter() { Property = Layoutable.MarginProperty, Value = new Thickness(1d, 2d, 1d, 2d) } );
            theme.Add ( new Setter() { Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty, Value = new Thickness(0d, 0d, 0d, 0d) } );
            theme.Add ( new Setter() { Property = global::Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, Value = 14.0 } );
            theme.Add ( new Setter() { Property = EasyColorButton.CornerRadiusProperty, Value = new CornerRadius(2d, 2d, 2d, 2d) } );
            theme.Add ( new Setter() { Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty, Value = new Thickness(1d, 1d, 1d, 1d) } );

            var pointerOverStyle = new Style ( );
            // Nesting(null) with the ":pointerover" class matches the themed button itself only
            // while the pointer is over it, and these setters then win over the base values.
            pointerOverStyle.Selector = Selectors.Class ( Selectors.Nesting ( null ), ":pointerover" );
            // A dynamic resource is resolved when applied and follows later changes to the
            // resource. The key is used exactly as written, so it must match the defined resource
            // key.
            pointerOverStyle.Add ( new Setter() { Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, Value = new DynamicResourceExtension ( "Tool.Button.Foreground.MouseOver.Tranparent" ) } );
            pointerOverStyle.Add ( new Setter() { Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty, Value = new DynamicResourceExtension ( "Tool.Button.Foreground.MouseOver" ) } );
            theme.Add ( pointerOverStyle );
            return theme;
        }

        internal object CreateButtonTextBlockTheme ( )
        {
            var theme = new ControlTheme ( );
            theme.BasedOn = FindTheme ( "topButtonTextBlockStyle" );
            theme.TargetType = typeof ( TextBlock );
            theme.Add ( new Setter() { Property = Layoutable.HorizontalAlignmentProperty, Value = HorizontalAlignment.Center } );
            theme.Add ( new Setter() { Property = Layoutable.VerticalAlignmentProperty, Value = VerticalAlignment.Center } );
            theme.Add ( new Setter() { Property = TextBlock.TextAlignmentProperty, Value = TextAlignment.Center } );
            // Places the text in the second row, which has an effect only when the parent is a
            // Grid with at least two rows.
            theme.Add ( new Setter() { Property = Grid.RowProperty, Value = 1 } );
            theme.Add ( new Setter() { Property = Layoutable.MarginProperty, Value = new Thickness(0d, 7d, 0d, 0d) } );

            // AncestorLevel 1 takes the nearest EasyColorButton above the text. OneWay keeps the
            // text's foreground following the button's foreground, including the pointer-over
            // changes.
            var foregroundBinding = new ReflectionBinding ( "Foreground" )
            {
                RelativeSource = new RelativeSource ( RelativeSourceMode.FindAncestor )
                {
                    AncestorLevel = 1,
                    AncestorType = typeof ( EasyColorButton )
                },
                Mode = BindingMode.OneWay
            };
            theme.Add ( new Setter() { Property = TextBlock.ForegroundProperty, Value = foregroundBinding } );
            return theme;
        }

        internal object CreateCenteredGridTheme ( )
        {
            // Only horizontal alignment is set, so vertical placement comes from the default.
            var theme = new ControlTheme ( ) { TargetType = typeof ( Grid ) };
            theme.Add ( new Setter() { Property = Layoutable.HorizontalAlignmentProperty, Value = HorizontalAlignment.Center } );
            return theme;
        }

        internal object CreateMarkerPathTheme ( )
        {
            var theme = new ControlTheme ( ) { TargetType = typeof ( global::Avalonia.Controls.Shapes.Path ) };
            // Turning off hit testing lets clicks on the marker reach the element beneath it.
            theme.Add ( new Setter() { Property = global::Avalonia.Input.InputElement.IsHitTestVisibleProperty, Value = false } );
            // Together with the 5x5 size and bottom-right alignment, the marker sits 4 units from
            // the right edge and 5 from the bottom.
            theme.Add ( new Setter() { Property = Layoutable.MarginProperty, Value = new Thickness(0d, 0d, 4d, 5d) } );
            theme.Add ( new Setter() { Property = global::Avalonia.Controls.Shapes.Shape.StrokeThicknessProperty, Value = 0.0 } );
            theme.Add ( new Setter() { Property = Layoutable.WidthProperty, Value = 5.0 } );
            theme.Add ( new Setter() { Property = Layoutable.HeightProperty, Value = 5.0 } );
            theme.Add ( new Setter() { Property = Layoutable.HorizontalAlignmentProperty, Value = HorizontalAlignment.Right } );
            theme.Add ( new Setter() { Property = Layoutable.VerticalAlignmentProperty, Value = VerticalAlignment.Bottom } );
            // Uniform stretch scales the geometry to fit 5x5 while keeping its aspect ratio.
            theme.Add ( new Setter() { Property = global::Avalonia.Controls.Shapes.Shape.StretchProperty, Value = Stretch.Uniform } );
            return theme;
        }

        internal object CreatePointerGeometry ( )
        {
            // The figures are parsed from path markup on every call, so each caller gets its own
            // geometry. NonZero decides which overlapping areas are filled.
            return new PathGeometry ( )
            {
                Figures = PathFigures.Parse("M6.62782 4.78038C6.64723 3.73105 7.87298 3.17133 8.67866 3.84391L21.4179 14.4786C22.2936 15.2096 21.8129 16.6353 20.6734 16.6869L14.5603 16.9633C13.8499 16.9954 13.1795 17.3015 12.6899 17.8174L8.47741 22.2559C7.69213 23.0833 6.29986 22.5128 6.32096 21.3723L6.62782 4.78038Z"),
                FillRule = FillRule.NonZero
            };
        }
    }
}
