/*
 * Builds, in code, the template selectors, item template and control themes that the print-label
 * window uses for printers, labels, description text and colour controls. The instance methods
 * start from a theme looked up with FindResource on this window, so they only work once those keys
 * can be reached from it. The static members need no lookup. Several themes then override only
 * foreground, font size, corner radius or border thickness.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Input;
using Avalonia.Styling;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.TemplateSelectors;
using norlenex.Editor.ViewModels;
using norlenex.Print;

namespace norlenex.Editor
{
    public partial class PrintLabelView : SimpleWindow
    {

        /// <summary>
        /// Pairs the IPrinter type with its DisplayName member; how the pair picks a template is up
        /// to TypeMemberTemplateSelector.
        /// </summary>
        private static TypeMemberTemplateSelector CreatePrinterTemplateSelector()
        {
            return new TypeMemberTemplateSelector
            {
                TargetMemberName = "DisplayName",
                TargetType = typeof(IPrinter)
            };
        }

        private static TypeMemberTemplateSelector CreateLabelTemplateSelector()
        {
            return new TypeMemberTemplateSelector
            {
                TargetMemberName = "Self",
                TargetType = typeof(LabelViewModel)
            };
        }

        /// <summary>
        /// The looked-up resource is cast directly, so a key that resolves to something other than
        /// a ControlTheme throws InvalidCastException here.
        /// </summary>
        private ControlTheme CreateDescTextTheme()
        {
            return new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource("TextBlock.Element.Property.Panel.Desc"),
                TargetType = typeof(TextBlock)
            };
        }

        private ControlTheme CreateColorComboBoxTheme()
        {
            return new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource("Element.Property.ComboBox"),
                TargetType = typeof(EasyColorComboBox)
            };
        }

        private static IDataTemplate CreateDisplayNameTemplate()
        {
            // Both lambda parameters are ignored, and each item gets its own new StackPanel.
            return new FuncDataTemplate<object>((_, _) => new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new TextBlock
                    {
                        // The binding path resolves against the item's DataContext, so items
                        // without a DisplayName property show no text.
                        [!TextBlock.TextProperty] = new Binding("DisplayName")
                    }
                }
            });
        }

        private ControlTheme CreateLightDescTextTheme()
        {
            var theme = new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource("TextBlock.Element.Property.Panel.Desc"),
                TargetType = typeof(TextBlock)
            };
            // A dynamic resource lets the foreground follow later changes to that resource rather
            // than keeping its first value.
            theme.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("EditArea.Foreground.Light")));
            // FontSize is a double property, so the literal is written as 12d.
            theme.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
            return theme;
        }

        private ControlTheme CreateNoClipTextTheme()
        {
            // Uses the TextBlock theme registered under its type key, so NoClipTextBlock looks
            // like a plain TextBlock.
            return new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource(typeof(TextBlock)),
                TargetType = typeof(NoClipTextBlock)
            };
        }

        private ControlTheme CreateColorButtonTheme()
        {
            var theme = new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource("Panel.Transparent.Attach.Button"),
                TargetType = typeof(Norlenex.Document.Views.Controls.EasyColorButton)
            };
            // Corners and border are set to zero so the button drops the frame that the base theme
            // may give it.
            theme.Setters.Add(new Setter(Norlenex.Document.Views.Controls.EasyColorButton.CornerRadiusProperty, new CornerRadius(0d, 0d, 0d, 0d)));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            return theme;
        }

        private ControlTheme CreateHeaderTextTheme()
        {
            var theme = new ControlTheme
            {
                BasedOn = (ControlTheme)this.FindResource("TextBlock.Element.Property.Panel.Desc"),
                TargetType = typeof(TextBlock)
            };
            // Like the light theme, this only swaps the foreground for a dynamic header colour.
            theme.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Panel.Header.Foreground")));
            return theme;
        }
    }
}
