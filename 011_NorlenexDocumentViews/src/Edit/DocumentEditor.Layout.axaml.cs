/*
 * Builds the editor's whole visual tree in code. InitializeComponent first registers converters,
 * data templates and styles. It then nests the controls from the outer grid through the ruler, the
 * adorner layer and canvas, and the scaling view box, down to the element panels, mirror preview,
 * corner masks, resize thumbs and scroll bars. Each named control is kept in a field and
 * registered in one name scope, which is attached and completed only after all of them are added.
 * Most values come from reflection bindings by property path on the data context; the static
 * helpers below build those bindings and resource links.
 */
using ReflectionBinding = Avalonia.Data.Binding;
namespace Norlenex.Document.Views.Edit;

using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using norlenex.util;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.Converters;
using Norlenex.Document.Views.NinePatch;
using Norlenex.Document.Views.ViewModels.Codes;

/// <summary>
/// 文档编辑器。
/// </summary>
public partial class DocumentEditor : UserControl
{
    /// <summary>
    /// Each field is set by InitializeComponent; until it runs, every one of them is null despite
    /// the null-forgiving initialisers.
    /// </summary>
    private Grid LayoutGrid = null!;
    private Border EditorBackgroundBorder = null!;
    private Ruler rular = null!;
    private Grid EditOutGrid = null!;
    private DocumentAdornerLayer DocumentAdornerHost = null!;
    internal Canvas LayoutCanvas = null!;
    private CustomViewBox EditViewBox = null!;
    internal Grid EditGrid = null!;
    private Grid ContentGrid = null!;
    private Grid ItemsClipGrid = null!;
    private Grid ItemsGrid = null!;
    private DocumentElementsEditPanel _itemsPanel = null!;
    private MenuItem PasteMenuItem = null!;
    private Grid MirrorGrid = null!;
    private DocumentElementsPanel _mirrorItemsPanel = null!;
    private Path XMirrorLine = null!;
    private Path YMirrorLine = null!;
    private Border HorizontalScrollBar = null!;
    private DesignScrollBar HorizontalScrollThumb = null!;
    private Border VerticalScrollBar = null!;
    private DesignScrollBar VerticalScrollThumb = null!;

    /// <summary>
    /// The converters are created first because the styles and bindings reuse those same instances.
    /// The mirror copy sits in column 1 of ContentGrid, is aligned right and bottom, and is rotated
    /// 180 degrees about its centre. It starts hidden and ignores hit tests.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        Register(nameScope, "Editor", this);
        BindResource(this, BackgroundProperty, "EditArea.Background");
        Focusable = true;
        BindResource(this, ForegroundProperty, "Panel.Desc.Foreground");

        var reverseDoubleConverter = new ReverseDoubleConverter();
        var booleansToVisbilityMultiConverter = new BooleansToVisbilityMultiConverter();
        var layoutScaleConverter = new LayoutScaleConverter();
        var multiConditionToVisibility = new MultiConditionVisibilityConverter();
        Resources = new ResourceDictionary
        {
            ["ReverseDoubleConverter"] = reverseDoubleConverter,
            ["BooleansToVisbilityMultiConverter"] = booleansToVisbilityMultiConverter,
            ["LayoutScaleConverter"] = layoutScaleConverter,
            ["MultiConditionToVisibility"] = multiConditionToVisibility,
            ["DisplayFontSizeConverter"] = new DisplayFontSizeConverter(),
        };

        DataTemplates.Add(new FuncDataTemplate<BarCodeViewModel>((_, _) => CreateDetailContent()));
        DataTemplates.Add(new FuncDataTemplate<TwoDimensionalCodeViewModel>((_, _) => CreateGeometryContent()));

        var elementViewStyle = new Style(x => x.OfType<DocumentElementView>());
        elementViewStyle.Setters.Add(new Setter(Canvas.LeftProperty, CreateLayoutScaleBinding(layoutScaleConverter, "Left")));
        elementViewStyle.Setters.Add(new Setter(Canvas.TopProperty, CreateLayoutScaleBinding(layoutScaleConverter, "Top")));
        elementViewStyle.Setters.Add(new Setter(WidthProperty, CreateLayoutScaleBinding(layoutScaleConverter, "Width")));
        elementViewStyle.Setters.Add(new Setter(HeightProperty, CreateLayoutScaleBinding(layoutScaleConverter, "Height")));
        elementViewStyle.Setters.Add(new Setter(ZIndexProperty, CreateBinding("ZIndex")));
        elementViewStyle.Setters.Add(new Setter(RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)));
        elementViewStyle.Setters.Add(new Setter(IsVisibleProperty, new MultiBinding
        {
            Converter = multiConditionToVisibility,
            Bindings =
            {
                CreateBinding("OwnerDocument.IsReadOnly"),
                CreateBinding("IsPrint"),
            },
        }));
        Styles.Add(elementViewStyle);

        var editContainerStyle = new Style(x => x.OfType<DocumentElementEditContainer>());
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainerBase.IsSelectedProperty, CreateBinding("IsSelected", BindingMode.TwoWay)));
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainer.IsEditingProperty, CreateBinding("IsEditing", BindingMode.TwoWay)));
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainerBase.IsLockedProperty, CreateBinding("IsLocked", BindingMode.TwoWay)));
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainer.HasEditModeProperty, CreateBinding("HasEditMode")));
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainer.CanUpdateHeightProperty, CreateBinding("CanUpdateHeight")));
        editContainerStyle.Setters.Add(new Setter(DocumentElementEditContainer.CanUpdateWidthProperty, CreateBinding("CanUpdateWidth")));
        var elementContextMenu = new ContextMenu();
        elementContextMenu.Items.Add(CreateMenuItem("ContextMenu.Copy", "OwnerDocument.CopyCommand"));
        var pasteItem = CreateMenuItem("ContextMenu.Paste", "OwnerDocument.PasteCommand");
        pasteItem.Bind(IsEnabledProperty, CreateBinding("OwnerDocument.CanPaste"));
        elementContextMenu.Items.Add(pasteItem);
        var cutItem = CreateMenuItem("ContextMenu.Cut", "OwnerDocument.EditCommand");
        cutItem.CommandParameter = "Cut";
        elementContextMenu.Items.Add(cutItem);
        elementContextMenu.Items.Add(CreateMenuItem("ContextMenu.Delete", "OwnerDocument.DeleteCommand"));
        editContainerStyle.Setters.Add(new Setter(ContextMenuProperty, elementContextMenu));
        Styles.Add(editContainerStyle);

        var mirrorEditStyle = new Style(x => x.OfType<ElementMirrorEditView>());
        mirrorEditStyle.Setters.Add(new Setter(DocumentElementEditContainerBase.IsSelectedProperty, CreateBinding("IsSelected", BindingMode.TwoWay)));
        mirrorEditStyle.Setters.Add(new Setter(DocumentElementEditContainerBase.IsLockedProperty, CreateBinding("IsLocked", BindingMode.TwoWay)));
        Styles.Add(mirrorEditStyle);

        var scrollBarStyle = new Style(x => x.OfType<DesignScrollBar>());
        scrollBarStyle.Setters.Add(new Setter(OpacityProperty, 0.2));
        scrollBarStyle.Setters.Add(new Setter(TransitionsProperty, new Transitions
        {
            new DoubleTransition { Property = OpacityProperty, Duration = TimeSpan.FromMilliseconds(500) },
        }));
        Styles.Add(scrollBarStyle);

        var scrollBarPointerOverStyle = new Style(x => x.OfType<DesignScrollBar>().Class(":pointerover"));
        scrollBarPointerOverStyle.Setters.Add(new Setter(OpacityProperty, BestViewLayoutPercent));
        Styles.Add(scrollBarPointerOverStyle);

        var resizeThumbStyle = new Style(x => x.OfType<LabelResizeThumb>());
        resizeThumbStyle.Setters.Add(new Setter(LabelResizeThumb.IsWidthProperty, true));
        resizeThumbStyle.Setters.Add(new Setter(IsHitTestVisibleProperty, true));
        var thumbScale = new ScaleTransform();
        thumbScale.Bind(ScaleTransform.ScaleXProperty, CreateActualScaleBinding(reverseDoubleConverter));
        thumbScale.Bind(ScaleTransform.ScaleYProperty, CreateActualScaleBinding(reverseDoubleConverter));
        resizeThumbStyle.Setters.Add(new Setter(LabelResizeThumb.LayoutTransformProperty, thumbScale));
        resizeThumbStyle.Setters.Add(new Setter(FocusAdornerProperty, null));
        resizeThumbStyle.Setters.Add(new Setter(BackgroundProperty, Brushes.Transparent));
        resizeThumbStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0)));
        resizeThumbStyle.Setters.Add(new Setter(TemplateProperty, new FuncControlTemplate<LabelResizeThumb>((thumb, _) => new Border
        {
            [!Border.BackgroundProperty] = thumb[!TemplatedControl.BackgroundProperty],
        })));
        Styles.Add(resizeThumbStyle);

        LayoutGrid = Register(nameScope, "LayoutGrid", new Grid());
        Content = LayoutGrid;

        EditorBackgroundBorder = Register(nameScope, "EditorBackgroundBorder", new Border { Background = Brushes.Transparent });
        LayoutGrid.Children.Add(EditorBackgroundBorder);

        rular = Register(nameScope, "rular", new Ruler
        {
            CursorBrush = new ImmutableSolidColorBrush(Colors.Green),
            FontSize = 12,
            IsHorizontalRulerVisible = true,
            IsVerticalRulerVisible = true,
            NegativeForeground = new ImmutableSolidColorBrush(0xFFCB1A1Au),
            RulerHeight = 33,
        });
        rular.Bind(Ruler.BaseScaleProperty, CreateBinding("BaseScale"));
        BindResource(rular, Ruler.ForegroundProperty, "Panel.Desc.Foreground");
        rular.Bind(Ruler.ScaleProperty, CreateBinding("Scale"));
        rular.Bind(Ruler.SelectedRectProperty, CreateBinding("SelectedElements.SelectedRect"));
        LayoutGrid.Children.Add(new Border { Margin = new Thickness(13), Child = rular });

        EditOutGrid = Register(nameScope, "EditOutGrid", new Grid
        {
            ClipToBounds = true,
            ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition(16, GridUnitType.Pixel) },
            RowDefinitions = { new RowDefinition(), new RowDefinition(16, GridUnitType.Pixel) },
        });
        rular.Child = EditOutGrid;

        DocumentAdornerHost = Register(nameScope, "DocumentAdornerHost", new DocumentAdornerLayer
        {
            Margin = new Thickness(10, 10, 0, 0),
            ClipToBounds = false,
        });
        BindSizeToBounds(DocumentAdornerHost, EditOutGrid);
        EditOutGrid.Children.Add(DocumentAdornerHost);

        LayoutCanvas = Register(nameScope, "LayoutCanvas", new Canvas
        {
            Margin = new Thickness(10, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            ClipToBounds = false,
        });
        BindSizeToBounds(LayoutCanvas, EditOutGrid);
        BindResource(LayoutCanvas, Panel.BackgroundProperty, "DocumentEditor.LayoutCanvasBackground");
        DocumentAdornerHost.Children.Add(LayoutCanvas);

        EditViewBox = Register(nameScope, "EditViewBox", new CustomViewBox
        {
            ClipToBounds = false,
            Opacity = 0,
            Stretch = Stretch.Fill,
        });
        BindEditSize(EditViewBox);
        EditViewBox.Bind(CustomViewBox.BaseScaleProperty, CreateBinding("BaseScale"));
        EditViewBox.Bind(CustomViewBox.ScaleProperty, CreateBinding("Scale", BindingMode.TwoWay));
        LayoutCanvas.Children.Add(EditViewBox);

        // The label is laid out here in its units (millimetres) and scaled by the view box:
        // rounding to whole units, inherited by the elements, would draw each at the nearest
        // whole millimetre.
        EditGrid = Register(nameScope, "EditGrid", new Grid { Background = Brushes.Transparent, UseLayoutRounding = false });
        BindEditSize(EditGrid);
        EditViewBox.Child = EditGrid;

        var backgroundGridView = new EditBackgroundGridView { ZIndex = -10000, IsHitTestVisible = false };
        Grid.SetRowSpan(backgroundGridView, 2);
        Grid.SetColumnSpan(backgroundGridView, 2);
        EditGrid.Children.Add(backgroundGridView);

        ContentGrid = Register(nameScope, "ContentGrid", new Grid
        {
            Background = Brushes.Transparent,
            ClipToBounds = false,
            ColumnDefinitions = { new ColumnDefinition(5, GridUnitType.Star), new ColumnDefinition(5, GridUnitType.Star) },
            RowDefinitions = { new RowDefinition(5, GridUnitType.Star), new RowDefinition(5, GridUnitType.Star) },
        });
        EditGrid.Children.Add(ContentGrid);

        ItemsClipGrid = Register(nameScope, "ItemsClipGrid", new Grid { Background = Brushes.Transparent, ClipToBounds = false });
        Grid.SetRow(ItemsClipGrid, 0);
        Grid.SetRowSpan(ItemsClipGrid, 2);
        Grid.SetColumn(ItemsClipGrid, 0);
        Grid.SetColumnSpan(ItemsClipGrid, 2);
        ContentGrid.Children.Add(ItemsClipGrid);

        ItemsGrid = Register(nameScope, "ItemsGrid", new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Background = Brushes.Transparent,
            ClipToBounds = false,
        });
        BindEditSize(ItemsGrid);
        ItemsClipGrid.Children.Add(ItemsGrid);
        ItemsGrid.Children.Add(CreateContentBorderView());

        _itemsPanel = Register(nameScope, "_itemsPanel", new DocumentElementsEditPanel { Background = Brushes.Transparent });
        _itemsPanel.Bind(MarginProperty, CreateBinding("ContentMargin"));
        _itemsPanel.Bind(DocumentElementsPanel.IsElementMirrorEnabledProperty, CreateBinding("IsElementMirrorEnabled", BindingMode.OneWay));
        _itemsPanel.Bind(DocumentElementsPanel.ItemsSourceProperty, CreateBinding("Elements"));
        _itemsPanel.Bind(DocumentElementsPanel.MirrorTypeProperty, CreateBinding("MirrorType"));
        PasteMenuItem = Register(nameScope, "PasteMenuItem", new MenuItem { CommandParameter = "Paste" });
        BindResource(PasteMenuItem, MenuItem.HeaderProperty, "ContextMenu.Paste");
        PasteMenuItem.Bind(IsEnabledProperty, CreateBinding("CanPaste"));
        var panelContextMenu = new ContextMenu();
        panelContextMenu.Items.Add(PasteMenuItem);
        _itemsPanel.ContextMenu = panelContextMenu;
        ItemsGrid.Children.Add(_itemsPanel);
        rular.Bind(Ruler.TargetProperty, new ReflectionBinding { Source = _itemsPanel });

        MirrorGrid = Register(nameScope, "MirrorGrid", new Grid
        {
            ClipToBounds = true,
            IsHitTestVisible = false,
            IsVisible = false,
        });
        Grid.SetRow(MirrorGrid, 0);
        Grid.SetRowSpan(MirrorGrid, 2);
        Grid.SetColumn(MirrorGrid, 1);
        Grid.SetColumnSpan(MirrorGrid, 1);
        ContentGrid.Children.Add(MirrorGrid);

        var mirrorContentGrid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            ClipToBounds = true,
            RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
            RenderTransform = new RotateTransform { Angle = 180 },
        };
        BindEditSize(mirrorContentGrid);
        MirrorGrid.Children.Add(mirrorContentGrid);
        mirrorContentGrid.Children.Add(CreateContentBorderView());

        _mirrorItemsPanel = Register(nameScope, "_mirrorItemsPanel", new DocumentElementsPanel
        {
            Background = Brushes.Transparent,
            IsHitTestVisible = false,
        });
        _mirrorItemsPanel.Bind(MarginProperty, CreateBinding("ContentMargin"));
        mirrorContentGrid.Children.Add(_mirrorItemsPanel);

        XMirrorLine = Register(nameScope, "XMirrorLine", new Path
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Stretch = Stretch.Fill,
            Stroke = Brushes.Black,
            StrokeDashArray = new AvaloniaList<double> { 1, 1 },
            Data = new LineGeometry { StartPoint = new Point(0, 0), EndPoint = new Point(100, 0) },
        });
        var xMirrorScale = new ScaleTransform();
        xMirrorScale.Bind(ScaleTransform.ScaleYProperty, CreateActualScaleBinding(reverseDoubleConverter));
        XMirrorLine.RenderTransform = xMirrorScale;
        MirrorGrid.Children.Add(XMirrorLine);

        YMirrorLine = Register(nameScope, "YMirrorLine", new Path
        {
            Width = 1,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.Fill,
            Stroke = Brushes.Black,
            StrokeDashArray = new AvaloniaList<double> { 1, 1 },
            Data = new LineGeometry { StartPoint = new Point(0, 0), EndPoint = new Point(0, 100) },
        });
        var yMirrorScale = new ScaleTransform();
        yMirrorScale.Bind(ScaleTransform.ScaleXProperty, CreateActualScaleBinding(reverseDoubleConverter));
        YMirrorLine.RenderTransform = yMirrorScale;
        MirrorGrid.Children.Add(YMirrorLine);

        var contentBoundsPath = new Path
        {
            IsHitTestVisible = false,
            Stroke = Brushes.Black,
            StrokeDashArray = new AvaloniaList<double> { 1, 2 },
        };
        Grid.SetRowSpan(contentBoundsPath, 2);
        Grid.SetColumnSpan(contentBoundsPath, 2);
        contentBoundsPath.Bind(Path.DataProperty, CreateBinding("ContentBounds"));
        contentBoundsPath.Bind(IsVisibleProperty, CreateBinding("IsShowContentBounds"));
        contentBoundsPath.Bind(Shape.StrokeThicknessProperty, new ReflectionBinding
        {
            Path = "Scale",
            Converter = reverseDoubleConverter,
            ConverterParameter = "0.3",
        });
        EditGrid.Children.Add(contentBoundsPath);

        EditGrid.Children.Add(CreateCornerMask("LeftTopCornerMaskMargin", "LeftTopCornerMaskThickness", HorizontalAlignment.Left, VerticalAlignment.Top));
        EditGrid.Children.Add(CreateCornerMask("RightTopCornerMaskMargin", "RightTopCornerMaskThickness", HorizontalAlignment.Right, VerticalAlignment.Top));
        EditGrid.Children.Add(CreateCornerMask("LeftBottomCornerMaskMargin", "LeftBottomCornerMaskThickness", HorizontalAlignment.Left, VerticalAlignment.Bottom));
        EditGrid.Children.Add(CreateCornerMask("RightBottomCornerMaskMargin", "RightBottomCornerMaskThickness", HorizontalAlignment.Right, VerticalAlignment.Bottom));

        var widthThumb = CreateResizeThumb(EditGrid, StandardCursorType.SizeWestEast, "IsHorizontal", booleansToVisbilityMultiConverter);
        widthThumb.Width = 2;
        widthThumb.HorizontalAlignment = HorizontalAlignment.Right;
        widthThumb.VerticalAlignment = VerticalAlignment.Stretch;
        EditGrid.Children.Add(widthThumb);

        var heightThumb = CreateResizeThumb(EditGrid, StandardCursorType.SizeNorthSouth, "IsVertical", booleansToVisbilityMultiConverter);
        heightThumb.Height = 2;
        heightThumb.HorizontalAlignment = HorizontalAlignment.Stretch;
        heightThumb.VerticalAlignment = VerticalAlignment.Bottom;
        EditGrid.Children.Add(heightThumb);

        HorizontalScrollBar = Register(nameScope, "HorizontalScrollBar", new Border
        {
            ZIndex = 10,
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
        });
        Grid.SetRow(HorizontalScrollBar, 1);
        BindResource(HorizontalScrollBar, Border.BackgroundProperty, "ScrollBar.Background");
        HorizontalScrollThumb = Register(nameScope, "HorizontalScrollThumb", new DesignScrollBar
        {
            Width = 100,
            Height = 12,
            CornerRadius = new CornerRadius(3),
            Orientation = Orientation.Horizontal,
        });
        Canvas.SetTop(HorizontalScrollThumb, 2);
        DragMoveHelper.SetIsDragMoveEnabled(HorizontalScrollThumb, true);
        DragMoveHelper.SetIsDragMoveXEnabled(HorizontalScrollThumb, true);
        DragMoveHelper.SetIsDragMoveYEnabled(HorizontalScrollThumb, false);
        BindResource(HorizontalScrollThumb, Border.BackgroundProperty, "ScrollBar.Foreground");
        HorizontalScrollThumb.Bind(DesignScrollBar.TargetProperty, new ReflectionBinding { Source = EditViewBox });
        var horizontalScrollCanvas = new Canvas { Background = Brushes.Transparent };
        horizontalScrollCanvas.Children.Add(HorizontalScrollThumb);
        HorizontalScrollBar.Child = horizontalScrollCanvas;
        EditOutGrid.Children.Add(HorizontalScrollBar);

        VerticalScrollBar = Register(nameScope, "VerticalScrollBar", new Border
        {
            ZIndex = 10,
            Width = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Stretch,
        });
        Grid.SetColumn(VerticalScrollBar, 1);
        BindResource(VerticalScrollBar, Border.BackgroundProperty, "ScrollBar.Background");
        VerticalScrollThumb = Register(nameScope, "VerticalScrollThumb", new DesignScrollBar
        {
            Width = 12,
            Height = 100,
            CornerRadius = new CornerRadius(3),
            Orientation = Orientation.Vertical,
        });
        Canvas.SetLeft(VerticalScrollThumb, 2);
        DragMoveHelper.SetIsDragMoveEnabled(VerticalScrollThumb, true);
        DragMoveHelper.SetIsDragMoveXEnabled(VerticalScrollThumb, false);
        DragMoveHelper.SetIsDragMoveYEnabled(VerticalScrollThumb, true);
        BindResource(VerticalScrollThumb, Border.BackgroundProperty, "ScrollBar.Foreground");
        VerticalScrollThumb.Bind(DesignScrollBar.TargetProperty, new ReflectionBinding { Source = EditViewBox });
        var verticalScrollCanvas = new Canvas { Background = Brushes.Transparent };
        verticalScrollCanvas.Children.Add(VerticalScrollThumb);
        VerticalScrollBar.Child = verticalScrollCanvas;
        EditOutGrid.Children.Add(VerticalScrollBar);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Gives the element its Name and registers it under that name, so a lookup in the scope
    /// returns this same instance.
    /// </summary>
    private static T Register<T>(INameScope nameScope, string name, T element) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }

    private static ReflectionBinding CreateBinding(string path, BindingMode mode = BindingMode.Default) =>
        new ReflectionBinding { Path = path, Mode = mode };

    /// <summary>
    /// Source is this editor, so ActualScale is read from the editor's own data context even when
    /// the target, such as a styled thumb, has another data context.
    /// </summary>
    private ReflectionBinding CreateActualScaleBinding(IValueConverter converter) =>
        new ReflectionBinding { Source = this, Path = "DataContext.ActualScale", Converter = converter };

    /// <summary>
    /// The converter gets two values in order: the element's own property, then its document's
    /// LayoutScale. For example, Left is passed as [Left, LayoutScale].
    /// </summary>
    private static MultiBinding CreateLayoutScaleBinding(IMultiValueConverter converter, string path) =>
        new MultiBinding
        {
            Converter = converter,
            Bindings =
            {
                CreateBinding(path),
                CreateBinding("OwnerDocument.LayoutScale"),
            },
        };

    /// <summary>
    /// Follows the resource key as an observable, so the property updates when the resource
    /// changes.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));

    /// <summary>
    /// The adorner layer and the layout canvas both take EditOutGrid's laid-out size this way, so
    /// they cover the same area.
    /// </summary>
    private static void BindSizeToBounds(Control target, Control source)
    {
        target.Bind(WidthProperty, new ReflectionBinding { Source = source, Path = "Bounds.Width" });
        target.Bind(HeightProperty, new ReflectionBinding { Source = source, Path = "Bounds.Height" });
    }

    /// <summary>
    /// The binding is one-way, so sizing a control never writes back to EditWidth or EditHeight.
    /// </summary>
    private static void BindEditSize(Control control)
    {
        control.Bind(WidthProperty, CreateBinding("EditWidth", BindingMode.OneWay));
        control.Bind(HeightProperty, CreateBinding("EditHeight", BindingMode.OneWay));
    }

    private static MenuItem CreateMenuItem(string headerKey, string commandPath)
    {
        var menuItem = new MenuItem();
        menuItem.Bind(MenuItem.CommandProperty, CreateBinding(commandPath));
        BindResource(menuItem, MenuItem.HeaderProperty, headerKey);
        return menuItem;
    }

    /// <summary>
    /// Called once for the main items grid and once for the mirror. Each call builds a new tree,
    /// because a control can have only one parent.
    /// </summary>
    private static Viewbox CreateContentBorderView()
    {
        var imageViewer = new NinePatchImageViewer();
        imageViewer.Bind(WidthProperty, CreateBinding("VisualContentWidth"));
        imageViewer.Bind(HeightProperty, CreateBinding("VisualContentHeight"));
        imageViewer.Bind(NinePatchImageViewer.NinePatchPaddingProperty, CreateBinding("ContentBorderNinePatchPadding"));
        imageViewer.Bind(NinePatchImageViewer.OriginalImageProperty, CreateBinding("ContentBorderOriginalBitmap"));
        var viewbox = new Viewbox { Stretch = Stretch.Fill, Child = imageViewer };
        viewbox.Bind(MarginProperty, CreateBinding("BorderMargin"));
        return viewbox;
    }

    /// <summary>
    /// All four masks share CornerMaskLength for width and height and IsShowCornerMask for
    /// visibility. They differ only in alignment and in the view-model paths used for margin and
    /// thickness.
    /// </summary>
    private static Border CreateCornerMask(string marginPath, string thicknessPath, HorizontalAlignment horizontal, VerticalAlignment vertical)
    {
        var mask = new Border
        {
            HorizontalAlignment = horizontal,
            VerticalAlignment = vertical,
            BorderBrush = Brushes.Black,
            IsHitTestVisible = false,
        };
        mask.Bind(WidthProperty, CreateBinding("CornerMaskLength"));
        mask.Bind(HeightProperty, CreateBinding("CornerMaskLength"));
        mask.Bind(MarginProperty, CreateBinding(marginPath));
        mask.Bind(Border.BorderThicknessProperty, CreateBinding(thicknessPath));
        mask.Bind(IsVisibleProperty, CreateBinding("IsShowCornerMask"));
        return mask;
    }

    /// <summary>
    /// The width and height thumbs both edit CreateWidth two-way and share the same limit and
    /// default paths; only the cursor and orientationPath differ. Visibility comes from the
    /// converter over IsDragWidthEnable and that orientation value, with parameter "True".
    /// </summary>
    private static LabelResizeThumb CreateResizeThumb(Control target, StandardCursorType cursorType, string orientationPath, IMultiValueConverter visibilityConverter)
    {
        var thumb = new LabelResizeThumb { Cursor = new Cursor(cursorType) };
        thumb.Bind(LabelResizeThumb.AllowNullValueProperty, CreateBinding("IsAutoWidthEnabled", BindingMode.OneWay));
        thumb.Bind(LabelResizeThumb.DefaultValueProperty, CreateBinding("PrinterSeries.DefaultWidth", BindingMode.OneWay));
        thumb.Bind(LabelResizeThumb.IsHorizontalProperty, CreateBinding("IsHorizontal", BindingMode.OneWay));
        thumb.Bind(LabelResizeThumb.MaxValueProperty, new ReflectionBinding
        {
            Path = "PrinterSeries.MaxLabelWidth",
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        });
        thumb.Bind(LabelResizeThumb.MinValueProperty, CreateBinding("PrinterSeries.MinLabelWidth", BindingMode.OneWay));
        // The binding has a source and no path, so Target receives the control itself rather than
        // one of its properties.
        thumb.Bind(LabelResizeThumb.TargetProperty, new ReflectionBinding { Source = target, Mode = BindingMode.OneWay });
        thumb.Bind(LabelResizeThumb.ValueProperty, CreateBinding("CreateWidth", BindingMode.TwoWay));
        thumb.Bind(IsVisibleProperty, new MultiBinding
        {
            Converter = visibilityConverter,
            ConverterParameter = "True",
            Mode = BindingMode.OneWay,
            Bindings =
            {
                CreateBinding("IsDragWidthEnable"),
                CreateBinding(orientationPath),
            },
        });
        return thumb;
    }
}
