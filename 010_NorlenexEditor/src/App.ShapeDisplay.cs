/*
 * Builds, in code rather than markup, the visual for one shape: a Viewbox whose Grid stacks a main
 * path and a dashed carving path, both drawing the same Geometry from the data context. Every
 * value comes from reflection bindings by property name, so the data context must expose Width,
 * Height, Geometry, Fill and the other named paths at runtime. Converters are looked up as
 * application resources while the tree is built, so they must be registered before BuildDisplay
 * runs. Three data triggers on the Viewbox then change the paths' thickness and visibility as
 * IsFill, IsCarvingPath and OwnerDocument.IsHideCarvingPath change.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Returns a new tree on each call; the two paths are held in locals so the triggers further
    /// down can target them directly.
    /// </summary>
    private Viewbox BuildDisplay()
    {
        // Sized by the same Width and Height as the Grid, so the geometry lines up with the
        // background. StrokeThickness passes through the LayoutScaleConverter multi-converter with
        // a single input, and the explicit cast throws if that resource is some other type.
        var path =
        new CustomPath()
        {
            Name="Path",
            [~Layoutable.WidthProperty] = new ReflectionBindingExtension("Width"),
            [~Layoutable.HeightProperty] = new ReflectionBindingExtension("Height"),
            [~CustomPath.DataProperty] = new ReflectionBindingExtension("Geometry"),
            [~Shape.FillProperty] = new ReflectionBindingExtension("Fill"),
            IsClipToSelf=false,
            [~Shape.StrokeProperty] = new ReflectionBindingExtension("DisplayForeground"),
            [~Shape.StrokeDashArrayProperty] = new ReflectionBindingExtension("StrokeDashArray"),
            StrokeJoin = PenLineJoin.Round,
            [~Shape.StrokeThicknessProperty] =
            new MultiBinding()
            {
                Converter = (IMultiValueConverter)this.FindResource("LayoutScaleConverter"),
                Bindings =
                {
                    new ReflectionBinding(){Path = "StrokeThickness"},
                }
            },
            [~Visual.IsVisibleProperty] =
            new MultiBinding()
            {
                Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility"),
                Bindings =
                {
                    new ReflectionBinding()
                    {
                        // Visibility feeds the document's read-only flag and IsPrint through one
                        // multi-value converter, so a change to either input re-evaluates it.
                        Path="OwnerDocument.IsReadOnly"
                    },
                    new ReflectionBinding()
                    {
                        Path="IsPrint"
                    }
                }
            },
        };

        // Added to the Grid after the main path, so it is drawn over it. Its brush is a dynamic
        // resource, so a change to that resource restyles it, and its dash is 4 units on and 2
        // off. Thickness comes from OwnerDocument.ActualScale through ReverseDoubleConverter.
        // Because of the as cast, a missing or mismatched resource leaves the converter null
        // rather than throwing.
        var carvingPath =
        new CustomPath()
        {
            Name="CarvingPath",
            [~CustomPath.DataProperty]=new ReflectionBindingExtension("Geometry"),
            [~Shape.StrokeProperty]=new DynamicResourceExtension("CarvingPathStroke"),
            StrokeDashArray = new AvaloniaList<double>(2){ 4,2 },
            StrokeJoin = PenLineJoin.Round,
            [~Shape.StrokeThicknessProperty] =
            new ReflectionBindingExtension("OwnerDocument.ActualScale")
            {
                Converter = this.FindResource("ReverseDoubleConverter") as IValueConverter,
            },

            [~Visual.IsVisibleProperty] =
            new MultiBinding()
            {
                Converter = (IMultiValueConverter)this.FindResource("MultiConditionToVisibility"),
                Bindings =
                {
                    new ReflectionBinding()
                    {
                        // Same rule as the main path, but paired with IsCarve instead of IsPrint.
                        Path="OwnerDocument.IsReadOnly"
                    },
                    new ReflectionBinding()
                    {
                        Path="IsCarve"
                    }
                }
            },
        };

        // The Viewbox scales the Grid, sized from Width and Height, to fit the space it is given,
        // so both paths are drawn in shape units and scaled together.
        return
        new Viewbox()
        {
            [Interaction.BehaviorsProperty] = new BehaviorCollection
            {
                    new DataTriggerBehavior()
                    {
                        // Value is the string "True"; the trigger compares the bound IsFill
                        // against it and runs its action on a match.
                        [~DataTriggerBehavior.BindingProperty] = new ReflectionBinding("IsFill"),
                        Value = bool.TrueString,
                        Actions =
                        {
                            new ChangePropertyAction()
                            {
                                // On a match, null is pushed into the main path's StrokeThickness
                                // through the action.
                                TargetObject = path,
                                PropertyName = nameof(CustomPath.StrokeThickness),
                                Value = null,
                            }
                        }
                    },
                    new DataTriggerBehavior()
                    {
                         Binding = new ReflectionBindingExtension("IsCarvingPath"),
                        Value = bool.TrueString,
                         Actions =
                        {
                            new ChangePropertyAction()
                            {
                                // Forces the carving path visible when IsCarvingPath matches
                                // "True".
                                TargetObject = carvingPath,
                                PropertyName = nameof(CustomPath.IsVisible),
                                Value = bool.TrueString
                            }
                        }
                    },
                    new DataTriggerBehavior()
                    {
                         Binding = new ReflectionBindingExtension("OwnerDocument.IsHideCarvingPath"),
                        Value = bool.TrueString,

                         Actions =
                        {
                            new ChangePropertyAction()
                            {
                                // Targets the same IsVisible as the trigger above, so when both
                                // conditions hold, whichever trigger fires last decides the
                                // result.
                                TargetObject = carvingPath,
                                PropertyName = nameof(CustomPath.IsVisible),
                                Value = bool.FalseString
                            }
                        }
                    }
            },
            Child = new Grid()
            {
                [~Grid.WidthProperty] = new ReflectionBindingExtension("Width"),
                [~Grid.HeightProperty] = new ReflectionBindingExtension("Height"),
                [~Panel.BackgroundProperty] = new ReflectionBindingExtension("DisplayBackground"),
                ClipToBounds = false,
                Children =
                {
                    path,
                    carvingPath
                }
            }
        };
    }
}
