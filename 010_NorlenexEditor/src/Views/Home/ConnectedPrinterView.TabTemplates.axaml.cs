/*
 * Builds the tab strip of this view in code rather than markup. BuildTabControlTemplate returns
 * the tab control's visual tree. It is a bordered two-row grid: the top row holds the tab headers
 * in a single-row uniform grid above a thin divider line, and the second row shows only the
 * selected tab's content. Its key parts are registered in the name scope taken from the service
 * provider. BuildTabItemTheme returns a TabItem control theme whose template setter calls
 * BuildTabItemTemplate once per tab. That template gives each header a text block restyled by
 * pointer-over and selection triggers.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.Core;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Views.Home
{
    public partial class ConnectedPrinterView : UserControl
    {
        private partial class TemplateBuilders
        {
            /// <summary>
            /// Creates a new tree on each call and returns its outer Border. Three of the outer
            /// border's brush and thickness properties follow the templated tab control through
            /// template bindings, so changing them on the control restyles the frame.
            /// </summary>
            public static object BuildTabControlTemplate(IServiceProvider serviceProvider)
            {
                // May be null. Every later Register call is null-conditional, so the tree is still
                // built but nothing is registered. The tab control then cannot find parts such as
                // PART_ItemsPresenter by name.
                var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

                var border = new Border();
                border.Bind(
                    Border.BackgroundProperty,
                    new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue()
                );
                border.Bind(
                    Border.BorderBrushProperty,
                    new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue()
                );
                border.Bind(
                    Border.BorderThicknessProperty,
                    new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue()
                );
                // Values set at Template priority rank below a local value in Avalonia, so a value
                // set directly on the element still wins over these defaults.
                border.SetValue(
                    Border.CornerRadiusProperty,
                    new CornerRadius(3, 3, 3, 3),
                    BindingPriority.Template
                );

                var templateRoot = new Grid();
                border.Child = templateRoot;
                templateRoot.Name = "templateRoot";
                nameScope?.Register("templateRoot", templateRoot);
                // Clipping keeps header and content drawing inside the rounded frame. Local tab
                // navigation keeps keyboard Tab cycling among this grid's children in TabIndex
                // order.
                templateRoot.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
                templateRoot.SetValue(
                    KeyboardNavigation.TabNavigationProperty,
                    KeyboardNavigationMode.Local,
                    BindingPriority.Template
                );
                templateRoot.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);

                templateRoot.ColumnDefinitions.Add(new ColumnDefinition());
                // A fixed zero-pixel second column. Every child lands in column 0, which therefore
                // takes the full width.
                var secondColumn = new ColumnDefinition();
                secondColumn.SetValue(
                    ColumnDefinition.WidthProperty,
                    new GridLength(0.0, GridUnitType.Pixel),
                    BindingPriority.Template
                );
                templateRoot.ColumnDefinitions.Add(secondColumn);

                // The Auto row sizes to the header strip's height. The star row after it gives all
                // remaining height to the content, so a 300-pixel grid with a 40-pixel strip
                // leaves 260 for the selected page.
                var headerRow = new RowDefinition();
                headerRow.SetValue(
                    RowDefinition.HeightProperty,
                    new GridLength(0.0, GridUnitType.Auto),
                    BindingPriority.Template
                );
                templateRoot.RowDefinitions.Add(headerRow);
                var contentRow = new RowDefinition();
                contentRow.SetValue(
                    RowDefinition.HeightProperty,
                    new GridLength(1.0, GridUnitType.Star),
                    BindingPriority.Template
                );
                templateRoot.RowDefinitions.Add(contentRow);

                // Built before the presenter, because the ItemsPanel template's lambda captures
                // this instance and returns it rather than creating a new panel.
                var headerPanel = new UniformGrid();
                // The tab control places its tab items into the panel of this presenter; without
                // it the tabs have no host.
                var itemsPresenter = new ItemsPresenter { Name = "PART_ItemsPresenter", ItemsPanel = new FuncTemplate<Panel>(() => headerPanel) };
                // The PART_ name is how the tab control locates its items presenter once the
                // template is applied.
                nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
                templateRoot.Children.Add(itemsPresenter);
                headerPanel.Name = "HeaderPanel";
                nameScope?.Register("HeaderPanel", headerPanel);
                // The presenter has no Grid.Row or Grid.Column of its own, so it sits in the
                // default cell, row 0 and column 0, which is the header row.
                headerPanel.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                headerPanel.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                headerPanel.SetValue(
                    Layoutable.MarginProperty,
                    new Thickness(0, 0, 0, 0),
                    BindingPriority.Template
                );
                headerPanel.SetValue(Visual.ZIndexProperty, 1, BindingPriority.Template);
                headerPanel.SetValue(
                    Panel.BackgroundProperty,
                    new ImmutableSolidColorBrush(16777215U),
                    BindingPriority.Template
                );
                // Rows fixed at 1 puts every header in one row of equal-width cells. For example,
                // four tabs on a 400-pixel strip get 100 pixels each.
                headerPanel.SetValue(KeyboardNavigation.TabIndexProperty, 1, BindingPriority.Template);
                headerPanel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);

                // Added to the grid after the presenter and given no row, so it also sits in row
                // 0. Bottom alignment with a one-pixel bottom margin places it along the lower
                // edge of the header strip.
                var line = new Line();
                templateRoot.Children.Add(line);
                line.SetValue(
                    Layoutable.MarginProperty,
                    new Thickness(0, 0, 0, 1),
                    BindingPriority.Template
                );
                line.SetValue(
                    Layoutable.VerticalAlignmentProperty,
                    VerticalAlignment.Bottom,
                    BindingPriority.Template
                );
                line.SetValue(
                    Shape.StrokeProperty,
                    new ImmutableSolidColorBrush(4294967295U),
                    BindingPriority.Template
                );
                // A hairline stroke. Layout rounding is set on the line as well as the grid.
                line.SetValue(Shape.StrokeThicknessProperty, 0.1, BindingPriority.Template);
                line.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);
                line.SetValue(Line.StartPointProperty, new Point(0, 0), BindingPriority.Template);
                // The end point follows the line's own width, (width, 0), so the divider tracks the
                // strip width on resize.
                var endPointBinding = new ReflectionBinding("Bounds.Width")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                    Converter = new FuncValueConverter<double, Point>(width => new Point(width, 0))
                };
                line.Bind(Line.EndPointProperty, endPointBinding);

                // The page area in row 1 shares the control's background through its own template
                // binding, matching the outer border.
                var contentPanel = new Border();
                templateRoot.Children.Add(contentPanel);
                contentPanel.Name = "ContentPanel";
                nameScope?.Register("ContentPanel", contentPanel);
                contentPanel.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                contentPanel.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                contentPanel.Bind(
                    Border.BackgroundProperty,
                    new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue()
                );
                contentPanel.SetValue(
                    Border.BorderThicknessProperty,
                    new Thickness(0, 0, 0, 0),
                    BindingPriority.Template
                );
                // TabIndex 2 after the headers' 1 means keyboard Tab reaches the tab headers
                // before the page. Once mode lets focus enter the page area a single time and then
                // move on.
                contentPanel.SetValue(KeyboardNavigation.TabIndexProperty, 2, BindingPriority.Template);
                contentPanel.SetValue(
                    KeyboardNavigation.TabNavigationProperty,
                    KeyboardNavigationMode.Once,
                    BindingPriority.Template
                );

                // Shows only one page at a time. Its content and template come from the tab
                // control's selected content, so changing the selection swaps what this presenter
                // displays.
                var selectedContentHost = new ContentPresenter();
                contentPanel.Child = selectedContentHost;
                selectedContentHost.Name = "PART_SelectedContentHost";
                nameScope?.Register("PART_SelectedContentHost", selectedContentHost);
                selectedContentHost.SetValue(
                    Layoutable.MarginProperty,
                    new Thickness(0, 0, 0, 0),
                    BindingPriority.Template
                );
                selectedContentHost.Bind(
                    ContentPresenter.ContentProperty,
                    new TemplateBinding(TabControl.SelectedContentProperty).ProvideValue()
                );
                selectedContentHost.Bind(
                    ContentPresenter.ContentTemplateProperty,
                    new TemplateBinding(TabControl.SelectedContentTemplateProperty).ProvideValue()
                );
                // Keeps the page's rounding in step with whatever the tab control itself uses.
                selectedContentHost.Bind(
                    Layoutable.UseLayoutRoundingProperty,
                    new TemplateBinding(Layoutable.UseLayoutRoundingProperty).ProvideValue()
                );

                // The Border is the template root; the grid and all named parts hang beneath it.
                return border;
            }

            /// <summary>
            /// Collects default property values for every TabItem, plus a template, in one
            /// ControlTheme. Unlike the tab control template, this returns a description that
            /// Avalonia applies later, not a visual tree.
            /// </summary>
            public static object BuildTabItemTheme(IServiceProvider serviceProvider)
            {
                var controlTheme = new ControlTheme();
                controlTheme.TargetType = typeof(TabItem);
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = TemplatedControl.ForegroundProperty,
                        Value = new ImmutableSolidColorBrush(4286611584U)
                    }
                );
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = TemplatedControl.BackgroundProperty,
                        Value = new ImmutableSolidColorBrush(16777215U)
                    }
                );
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = TemplatedControl.BorderBrushProperty,
                        Value = new ImmutableSolidColorBrush(4289506476U)
                    }
                );
                // Zero margin lets adjacent header cells of the uniform grid touch, so the
                // selection underlines of neighbouring tabs meet without gaps.
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = Layoutable.MarginProperty,
                        Value = new Thickness(0, 0, 0, 0)
                    }
                );
                // Stretch on both axes makes a tab's content fill the whole cell it is given.
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = ContentControl.HorizontalContentAlignmentProperty,
                        Value = HorizontalAlignment.Stretch
                    }
                );
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = ContentControl.VerticalContentAlignmentProperty,
                        Value = VerticalAlignment.Stretch
                    }
                );

                // The template tree is built by BuildTabItemTemplate each time the template is
                // applied, so every tab gets its own copy.
                var controlTemplate = new FuncControlTemplate<TabItem>((_, _) => (Control)BuildTabItemTemplate(serviceProvider));
                // The same serviceProvider captured here is handed to every BuildTabItemTemplate
                // call.
                controlTheme.Setters.Add(
                    new Setter()
                    {
                        Property = TemplatedControl.TemplateProperty,
                        Value = controlTemplate
                    }
                );
                // The theme carries no trigger setters; pointer-over and selection styling come
                // from behaviors inside the template tree.
                return controlTheme;
            }

            /// <summary>
            /// One tab's template (the tree ConnectedPrinterView.axaml holds): the header text in a
            /// border, bold while the pointer is over it, underlined in blue while selected. The
            /// tabs sit at the top, where that file's conditions hold.
            /// </summary>
            public static object BuildTabItemTemplate(IServiceProvider serviceProvider)
            {
                // A transparent but non-null background makes the whole border area, not just the
                // glyphs, receive pointer input.
                var templateRoot = new Border { Name = "templateRoot", Background = Brushes.Transparent, UseLayoutRounding = true };
                // Centred in the cell. When the equal-width cells are too narrow,
                // character-ellipsis trimming cuts long headers.
                var txt = new TextBlock
                {
                    Name = "txt",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // The text follows the tab's Foreground, and both the text and its tooltip take
                // the tab's Header. The tooltip therefore shows the full header even when the text
                // is trimmed.
                txt.Bind(TextBlock.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                txt.Bind(TextBlock.TextProperty, new TemplateBinding(HeaderedContentControl.HeaderProperty));
                txt.Bind(ToolTip.TipProperty, new TemplateBinding(HeaderedContentControl.HeaderProperty));
                templateRoot.Child = txt;

                // Watches the templated tab's IsPointerOver through a reflection binding,
                // comparing it with the string "True". When equal, it sets the text colour and
                // weight directly on the text block.
                var mouseOver = new DataTriggerBehavior { ComparisonCondition = ComparisonConditionType.Equal, Value = "True" };
                mouseOver.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsPointerOver") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                mouseOver.Actions.Add(new ChangePropertyAction { PropertyName = "Foreground", TargetObject = txt, Value = Brushes.Black });
                mouseOver.Actions.Add(new ChangePropertyAction { PropertyName = "FontWeight", TargetObject = txt, Value = FontWeight.Bold });
                // Behaviors attach to the template root, so each tab's copy of the template has
                // its own pair of triggers bound to that tab.
                Interaction.GetBehaviors(templateRoot).Add(mouseOver);

                // When the tab's IsSelected compares equal to "True", a one-pixel bottom border
                // with the given brush appears under the header. The text turns gray, and the
                // border's ZIndex is raised to 1.
                var selected = new DataTriggerBehavior { ComparisonCondition = ComparisonConditionType.Equal, Value = "True" };
                selected.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsSelected") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                selected.Actions.Add(new ChangePropertyAction { PropertyName = "BorderThickness", TargetObject = templateRoot, Value = new Thickness(0, 0, 0, 1) });
                selected.Actions.Add(new ChangePropertyAction { PropertyName = "BorderBrush", TargetObject = templateRoot, Value = Brush.Parse("#2144E3") });
                selected.Actions.Add(new ChangePropertyAction { PropertyName = "Foreground", TargetObject = txt, Value = Brushes.Gray });
                selected.Actions.Add(new ChangePropertyAction { PropertyName = "ZIndex", TargetObject = templateRoot, Value = 1 });
                Interaction.GetBehaviors(templateRoot).Add(selected);
                // Returns the Border that BuildTabItemTheme's template casts to Control for each
                // tab.
                return templateRoot;
            }
        }
    }
}
