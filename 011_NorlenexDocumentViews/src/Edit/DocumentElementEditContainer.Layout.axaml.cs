/*
 * Builds in code the visual tree for an editable document element on a canvas. The root's
 * position, size, z-order and rotation are bound to the data context's Left, Top, Width, Height,
 * ZIndex and RotateAngle. Inside it sit a dashed selection frame with eight resize handles, the
 * content presenter, a hidden edit-mode panel, counter-rotated guide lines and a rotate thumb.
 * Handle sizes, margins and stroke widths bind to OwnerDocument.ActualScale through converters
 * held as properties on the instance. The parameterless InitializeComponent must run first: it
 * builds the tree, then looks up the named parts by name and stores them in fields.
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
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Norlenex.Document.Views.Converters;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using ReflectionBinding = Avalonia.Data.Binding;

namespace Norlenex.Document.Views.Edit
{
    public partial class DocumentElementEditContainer : DocumentElementEditContainerBase
    {
        /// <summary>
        /// Resources are added before any child is built because ScaleBinding resolves its
        /// converter at once through root.FindResource. Built earlier, a binding would get a null
        /// converter. When OwnerDocument.ActualScale cannot be resolved, the bound properties take
        /// the fallback strings, such as "2" for the handle width.
        /// </summary>
        private static void InitializeComponent(DocumentElementEditContainer root)
        {
            var nameScope = new NameScope();

            root.Bind(Canvas.LeftProperty, new ReflectionBinding("Left") { Mode = BindingMode.TwoWay });
            root.Bind(Canvas.TopProperty, new ReflectionBinding("Top") { Mode = BindingMode.TwoWay });
            root.Bind(Layoutable.WidthProperty, new ReflectionBinding("Width") { Mode = BindingMode.TwoWay });
            root.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height") { Mode = BindingMode.TwoWay });
            root.Background = new ImmutableSolidColorBrush(Colors.Transparent);
            root.ClipToBounds = false;
            root.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Absolute);
            root.Bind(Visual.ZIndexProperty, new ReflectionBinding("ZIndex"));

            var resources = (ResourceDictionary)root.Resources;
            resources.AddDeferred("ReverseDoubleConverter", _ => root.FindResource("DoubleNegativeConverter"));
            resources.AddDeferred("RotateThumbSizeConverter", _ => root.RotateThumbSizeConverter);
            resources.AddDeferred("RotateThumbMarginConverter", _ => root.RotateThumbMarginConverter);
            resources.AddDeferred("ResizeHandleSizeConverter", _ => root.ResizeHandleSizeConverter);
            resources.AddDeferred("ResizeHandleStrokeConverter", _ => root.ResizeHandleStrokeConverter);
            resources.AddDeferred("ResizeHandleMarginTL", _ => root.ResizeHandleMarginTLConverter);
            resources.AddDeferred("ResizeHandleMarginT", _ => root.ResizeHandleMarginTConverter);
            resources.AddDeferred("ResizeHandleMarginTR", _ => root.ResizeHandleMarginTRConverter);
            resources.AddDeferred("ResizeHandleMarginL", _ => root.ResizeHandleMarginLConverter);
            resources.AddDeferred("ResizeHandleMarginR", _ => root.ResizeHandleMarginRConverter);
            resources.AddDeferred("ResizeHandleMarginBL", _ => root.ResizeHandleMarginBLConverter);
            resources.AddDeferred("ResizeHandleMarginB", _ => root.ResizeHandleMarginBConverter);
            resources.AddDeferred("ResizeHandleMarginBR", _ => root.ResizeHandleMarginBRConverter);
            resources.AddDeferred("TipThicknessConverter", _ => root.TipThicknessConverter);
            resources.AddDeferred("NegativeDoubleConverter", _ => root.NegativeDoubleConverter);
            resources.AddDeferred("StringCaseConverter", _ => root.StringCaseConverter);
            resources.AddDeferred("TextPositionToRowConverter", _ => root.TextPositionToRowConverter);
            resources.AddDeferred("TextPositionReverseToRowConverter", _ => root.TextPositionReverseToRowConverter);
            resources.AddDeferred("TextPositionToRowSpanConverter", _ => root.TextPositionToRowSpanConverter);
            resources.AddDeferred("TextPositionToVisibilityConverter", _ => root.TextPositionToVisibilityConverter);
            resources.AddDeferred("TextPositionToTopRowHeight", _ => root.TextPositionToTopRowHeight);
            resources.AddDeferred("TextPositionToBottomRowHeight", _ => root.TextPositionToBottomRowHeight);
            resources.AddDeferred("MultiConditionConvert", _ => root.MultiConditionConverter);
            resources.AddDeferred("ResizeThumbStyle", _ => CreateResizeThumbStyle());
            resources.AddDeferred("ResizeEdgeThumbStyle", _ => CreateResizeThumbStyle());

            var rootRotate = new RotateTransform();
            rootRotate.Bind(RotateTransform.AngleProperty, new ReflectionBinding("DataContext.RotateAngle") { Source = root, Mode = BindingMode.TwoWay });
            root.RenderTransform = rootRotate;


            root.Styles.Add(new Style(x => x.OfType<ContentControl>().Name("EditModePanel"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.TemplateProperty,
                        new FuncControlTemplate<ContentControl>((_, _) => root.EditModePanelContent))
                }
            });

            var resizeGrid = new Grid
            {
                Name = "ResizeGrid",
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                ClipToBounds = false
            };
            nameScope.Register("ResizeGrid", resizeGrid);
            root.Content = resizeGrid;

            var selectionFrame = new Grid
            {
                Name = "SelectionFrame",
                ClipToBounds = false,
                IsHitTestVisible = true,
                ZIndex = 30
            };
            nameScope.Register("SelectionFrame", selectionFrame);
            selectionFrame.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsSelected"));
            resizeGrid.Children.Add(selectionFrame);

            var selectionBorder = new Rectangle
            {
                Name = "SelectionBorder",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                IsHitTestVisible = false,
                Stroke = new ImmutableSolidColorBrush(4285030655u),
                StrokeDashArray = new Avalonia.Collections.AvaloniaList<double> { 2, 2 }
            };
            nameScope.Register("SelectionBorder", selectionBorder);
            selectionBorder.Bind(Shape.StrokeThicknessProperty, ScaleBinding("ResizeHandleStrokeConverter", "0.1"));
            selectionFrame.Children.Add(selectionBorder);

            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleTopLeft", "ResizeHandleMarginTL", HorizontalAlignment.Left, VerticalAlignment.Top, StandardCursorType.TopLeftCorner));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleTop", "ResizeHandleMarginT", HorizontalAlignment.Center, VerticalAlignment.Top, StandardCursorType.SizeNorthSouth));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleTopRight", "ResizeHandleMarginTR", HorizontalAlignment.Right, VerticalAlignment.Top, StandardCursorType.TopRightCorner));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleLeft", "ResizeHandleMarginL", HorizontalAlignment.Left, VerticalAlignment.Center, StandardCursorType.SizeWestEast));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleRight", "ResizeHandleMarginR", HorizontalAlignment.Right, VerticalAlignment.Center, StandardCursorType.SizeWestEast));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleBottomLeft", "ResizeHandleMarginBL", HorizontalAlignment.Left, VerticalAlignment.Bottom, StandardCursorType.BottomLeftCorner));
            selectionFrame.Children.Add(CreateResizeHandle("ResizeHandleBottom", "ResizeHandleMarginB", HorizontalAlignment.Center, VerticalAlignment.Bottom, StandardCursorType.SizeNorthSouth));
            var bottomRightHandle = CreateResizeHandle("ResizeHandleBottomRight", "ResizeHandleMarginBR", HorizontalAlignment.Right, VerticalAlignment.Bottom, StandardCursorType.BottomRightCorner);
            bottomRightHandle.ZIndex = 31;
            selectionFrame.Children.Add(bottomRightHandle);

            var contentPanel = new ContentControl
            {
                Name = "ContentPanel",
                Margin = new Thickness(0.5, 0.5, 0.5, 0.5),
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                Cursor = new Cursor(StandardCursorType.SizeAll)
            };
            nameScope.Register("ContentPanel", contentPanel);
            contentPanel.Bind(ContentControl.ContentProperty, new ReflectionBinding());
            resizeGrid.Children.Add(contentPanel);

            var editModePanel = new ContentControl
            {
                Name = "EditModePanel",
                IsVisible = false,
                ZIndex = 1
            };
            nameScope.Register("EditModePanel", editModePanel);
            editModePanel.Bind(ContentControl.ContentProperty, new ReflectionBinding());
            resizeGrid.Children.Add(editModePanel);

            var tipGrid = new Grid
            {
                IsHitTestVisible = false,
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative)
            };
            var tipRotate = new RotateTransform();
            tipRotate.Bind(RotateTransform.AngleProperty, new ReflectionBinding("DataContext.RotateAngle")
            {
                Source = root,
                Mode = BindingMode.OneWay,
                Converter = FindConverter("NegativeDoubleConverter")
            });
            tipGrid.RenderTransform = tipRotate;
            resizeGrid.Children.Add(tipGrid);

            var verticalTip = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Opacity = 0.7,
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
                Stroke = new ImmutableSolidColorBrush(Colors.DarkGray)
            };
            verticalTip.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsVerticalRotateTipVisible"));
            verticalTip.Bind(Shape.StrokeThicknessProperty, ScaleBinding("TipThicknessConverter"));
            tipGrid.Children.Add(verticalTip);

            var horizontalTip = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Opacity = 0.7,
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
                Stroke = new ImmutableSolidColorBrush(Colors.DarkGray)
            };
            horizontalTip.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsHorizontalRotateTipVisible"));
            horizontalTip.Bind(Shape.StrokeThicknessProperty, ScaleBinding("TipThicknessConverter"));
            horizontalTip.RenderTransform = new RotateTransform { Angle = 90 };
            tipGrid.Children.Add(horizontalTip);

            var rotateHandleRoot = new Grid
            {
                Name = "RotateHandleRoot",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                ClipToBounds = false,
                ZIndex = 20
            };
            nameScope.Register("RotateHandleRoot", rotateHandleRoot);
            rotateHandleRoot.Bind(Layoutable.WidthProperty, ScaleBinding("RotateThumbSizeConverter", "6"));
            rotateHandleRoot.Bind(Layoutable.HeightProperty, ScaleBinding("RotateThumbSizeConverter", "6"));
            rotateHandleRoot.Bind(Layoutable.MarginProperty, ScaleBinding("RotateThumbMarginConverter"));
            rotateHandleRoot.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsSelected"));
            resizeGrid.Children.Add(rotateHandleRoot);

            var rotateIconImage = new Avalonia.Controls.Image
            {
                Name = "RotateIconImage",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                IsHitTestVisible = false,
                Stretch = Stretch.Uniform
            };
            nameScope.Register("RotateIconImage", rotateIconImage);
            rotateHandleRoot.Children.Add(rotateIconImage);

            var thumbRotate = new Thumb
            {
                Name = "ThumbRotate",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                Cursor = new Cursor(StandardCursorType.Hand),
                IsHitTestVisible = true
            };
            nameScope.Register("ThumbRotate", thumbRotate);
            thumbRotate.AddHandler(InputElement.PointerMovedEvent, root.OnRotatePointerMoved, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            thumbRotate.AddHandler(InputElement.PointerReleasedEvent, root.OnRotatePointerReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            thumbRotate.Template = new FuncControlTemplate<Thumb>((_, _) =>
            {
                var image = new Avalonia.Controls.Image
                {
                    Source = new Bitmap(AssetLoader.Open(new Uri("avares://norlenex.Editor/Resources/material/three-dots.png"))),
                    Stretch = Stretch.Fill
                };
                image.Bind(Visual.OpacityProperty, image.GetResourceObservable("ThumbCursorOpacity"));
                return image;
            });
            rotateHandleRoot.Children.Add(thumbRotate);

            NameScope.SetNameScope(root, nameScope);
            nameScope.Complete();

            IValueConverter? FindConverter(string key) => root.FindResource(key) as IValueConverter;

            ReflectionBinding ScaleBinding(string converterKey, object? fallbackValue = null)
            {
                var binding = new ReflectionBinding("OwnerDocument.ActualScale")
                {
                    Converter = FindConverter(converterKey)
                };
                if (fallbackValue != null)
                {
                    binding.FallbackValue = fallbackValue;
                }
                return binding;
            }

            Rectangle CreateResizeHandle(string name, string marginKey, HorizontalAlignment horizontal, VerticalAlignment vertical, StandardCursorType cursor)
            {
                var handle = new Rectangle
                {
                    Name = name,
                    HorizontalAlignment = horizontal,
                    VerticalAlignment = vertical,
                    Cursor = new Cursor(cursor),
                    Fill = new ImmutableSolidColorBrush(Colors.White),
                    IsHitTestVisible = true,
                    Stroke = new ImmutableSolidColorBrush(4285030655u)
                };
                nameScope.Register(name, handle);
                handle.Bind(Layoutable.WidthProperty, ScaleBinding("ResizeHandleSizeConverter", "2"));
                handle.Bind(Layoutable.HeightProperty, ScaleBinding("ResizeHandleSizeConverter", "2"));
                handle.Bind(Layoutable.MarginProperty, ScaleBinding(marginKey));
                handle.Bind(Shape.StrokeThicknessProperty, ScaleBinding("ResizeHandleStrokeConverter", "0.1"));
                return handle;
            }

            Style CreateResizeThumbStyle() => new Style
            {
                Setters =
                {
                    new Setter(Shape.FillProperty,
                        Application.Current!.ActualThemeVariant == ThemeVariant.Dark
                            ? new SolidColorBrush(0xFF4169e1)
                            : new SolidColorBrush(0xFFFFFFFF)),
                    new Setter(Shape.StrokeProperty, new SolidColorBrush(0xFF0078D4)),
                    new Setter(Shape.StrokeThicknessProperty, new ReflectionBinding("OwnerDocument.ActualScale")
                    {
                        Mode = BindingMode.OneWay,
                        FallbackValue = "0.1",
                        Converter = new ReverseDoubleConverter()
                    }),
                    new Setter(Layoutable.WidthProperty, new ReflectionBinding("OwnerDocument.ActualScale")
                    {
                        Mode = BindingMode.OneWay,
                        FallbackValue = "3",
                        Converter = new ReverseDoubleConverter()
                    }),
                    new Setter(Layoutable.HeightProperty, new ReflectionBinding("OwnerDocument.ActualScale")
                    {
                        Mode = BindingMode.OneWay,
                        FallbackValue = "3",
                        Converter = new ReverseDoubleConverter()
                    })
                }
            };
        }

        // The named parts of the layout that InitializeComponent(root) builds.
        private Grid ResizeGrid;
        /// <summary>
        /// Shown only while the data context's IsSelected is true; its dashed border and handles
        /// sit above the content at z-index 30.
        /// </summary>
        private Grid SelectionFrame;
        private ContentControl ContentPanel;
        /// <summary>
        /// Starts hidden. Its template comes from the root style that matches the name
        /// "EditModePanel".
        /// </summary>
        private ContentControl EditModePanel;
        private Avalonia.Controls.Image RotateIconImage;
        /// <summary>
        /// Pointer moves and releases on the thumb go to the root's OnRotatePointerMoved and
        /// OnRotatePointerReleased. Its template draws a bitmap whose opacity follows the
        /// ThumbCursorOpacity resource.
        /// </summary>
        private Thumb ThumbRotate;

        /// <summary>
        /// Fields stay null until this runs. The lookups succeed only because
        /// InitializeComponent(root) has already registered every name and completed the scope.
        /// </summary>
        private void InitializeComponent()
        {
            InitializeComponent(this);
            var nameScope = NameScope.GetNameScope(this);
            ResizeGrid = nameScope.Find<Grid>("ResizeGrid");
            SelectionFrame = nameScope.Find<Grid>("SelectionFrame");
            ContentPanel = nameScope.Find<ContentControl>("ContentPanel");
            EditModePanel = nameScope.Find<ContentControl>("EditModePanel");
            RotateIconImage = nameScope.Find<Avalonia.Controls.Image>("RotateIconImage");
            ThumbRotate = nameScope.Find<Thumb>("ThumbRotate");
        }

        // The converters the layout's resources name; handles and lines keep their screen size
        // at any zoom (the values of DocumentElementEditContainer.axaml's resources).
        private IValueConverter RotateThumbSizeConverter { get; } = new ReverseDoubleConverter { BaseValue = 16 };
        private IValueConverter RotateThumbMarginConverter { get; } = new RotateThumbMarginConverter { HandleScreenSize = 24, ScreenSize = 72 };
        private IValueConverter ResizeHandleSizeConverter { get; } = new ReverseDoubleConverter { BaseValue = 8 };
        private IValueConverter ResizeHandleStrokeConverter { get; } = new ReverseDoubleConverter { BaseValue = 1 };
        private IValueConverter ResizeHandleMarginTLConverter { get; } = new ResizeHandleMarginConverter { Left = true, Top = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginTConverter { get; } = new ResizeHandleMarginConverter { Top = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginTRConverter { get; } = new ResizeHandleMarginConverter { Right = true, Top = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginLConverter { get; } = new ResizeHandleMarginConverter { Left = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginRConverter { get; } = new ResizeHandleMarginConverter { Right = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginBLConverter { get; } = new ResizeHandleMarginConverter { Left = true, Bottom = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginBConverter { get; } = new ResizeHandleMarginConverter { Bottom = true, ScreenSize = 8 };
        private IValueConverter ResizeHandleMarginBRConverter { get; } = new ResizeHandleMarginConverter { Right = true, Bottom = true, ScreenSize = 8 };
        private IValueConverter TipThicknessConverter { get; } = new ReverseDoubleConverter { BaseValue = 2 };
        /// <summary>
        /// The tip grid's rotation uses this to negate RotateAngle, turning it opposite to the
        /// root's own rotation.
        /// </summary>
        private IValueConverter NegativeDoubleConverter { get; } = new NegativeDoubleConverter();
        private IValueConverter StringCaseConverter { get; } = new StringCaseConverter();
        private IValueConverter TextPositionToRowConverter { get; } = new TextPositionToRowConverter();
        private IValueConverter TextPositionReverseToRowConverter { get; } = new TextPositionReverseToRowConverter();
        private IValueConverter TextPositionToRowSpanConverter { get; } = new TextPositionToRowSpanConverter();
        private IValueConverter TextPositionToVisibilityConverter { get; } = new TextPositionToVisibilityConverter();
        private IValueConverter TextPositionToTopRowHeight { get; } = new TextPositionToTopRowHeightConverter();
        private IValueConverter TextPositionToBottomRowHeight { get; } = new TextPositionToBottomRowHeightConverter();
        /// <summary>
        /// It is registered under the resource key "MultiConditionConvert", not under this
        /// property's name, so lookups must use that key.
        /// </summary>
        private IMultiValueConverter MultiConditionConverter { get; } = new MultiConditionConverter();

        /// <summary>
        /// The edit panel's template: a presenter of its content and content template.
        /// </summary>
        private Control EditModePanelContent => new ContentPresenter
        {
            Name = "PART_ContentPresenter",
            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
            [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
        };
    }
}
