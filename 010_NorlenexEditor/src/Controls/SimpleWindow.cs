/*
 * Declares the styled properties for a borderless window with a custom title bar, icon, close
 * button and content area. The constructor turns off system decorations, requests transparency and
 * installs a close command, and OnApplyTemplate gives the template's CloseButton its own close
 * handler. A class-level handler moves any opaque Background onto ContentBackground and resets
 * Background to transparent, so the window surface stays transparent while the content area takes
 * the colour. Assigning IconGeometry through its CLR setter also renders that geometry into a
 * bitmap used as the window icon.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia.Enums;
using norlenex.Util;
using ReactiveUI;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// 简单窗口类，提供基础窗口功能，包括自定义标题栏、关闭按钮和背景样式
    /// </summary>
    public class SimpleWindow : CustomWindow
    {
        /// <summary>
        /// 图标几何图形属性
        /// </summary>
        public static readonly StyledProperty<Geometry> IconGeometryProperty =
            AvaloniaProperty.Register<SimpleWindow, Geometry>(nameof(IconGeometry), new PathGeometry());

        /// <summary>
        /// 图标前景色属性
        /// </summary>
        public static readonly StyledProperty<Brush> IconForegroundProperty =
            AvaloniaProperty.Register<SimpleWindow, Brush>(nameof(IconForeground),
                new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));

        /// <summary>
        /// 图标边距属性
        /// </summary>
        public static readonly StyledProperty<Thickness> IconMarginProperty =
            AvaloniaProperty.Register<SimpleWindow, Thickness>(nameof(IconMargin),
                new Thickness(left: 18, top: 0, right: 0, bottom: 0));

        /// <summary>
        /// 图标宽度属性
        /// </summary>
        public static readonly StyledProperty<double> IconWidthProperty =
            AvaloniaProperty.Register<SimpleWindow, double>(nameof(IconWidth), 20);

        /// <summary>
        /// 图标高度属性
        /// </summary>
        public static readonly StyledProperty<double> IconHeightProperty =
            AvaloniaProperty.Register<SimpleWindow, double>(nameof(IconHeight), 20);

        /// <summary>
        /// 图标可见性属性
        /// </summary>
        public static readonly StyledProperty<bool> IconVisibilityProperty =
            AvaloniaProperty.Register<SimpleWindow, bool>(nameof(IconVisibility), defaultValue: true);

        /// <summary>
        /// 标题栏前景色属性
        /// </summary>
        public static readonly StyledProperty<Brush> TitleBarForegroundProperty =
            AvaloniaProperty.Register<SimpleWindow, Brush>(nameof(TitleBarForeground),
                new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));

        /// <summary>
        /// 标题栏背景色属性
        /// </summary>
        public static readonly StyledProperty<Brush> TitleBarBackgroundProperty =
            AvaloniaProperty.Register<SimpleWindow, Brush>(nameof(TitleBarBackground),
                new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)));

        /// <summary>
        /// 标题栏高度属性
        /// </summary>
        public static readonly StyledProperty<double> TitleBarHeightProperty =
            AvaloniaProperty.Register<SimpleWindow, double>(nameof(TitleBarHeight), 50);

        /// <summary>
        /// 标题栏字体大小属性
        /// </summary>
        public static readonly StyledProperty<double> TitleBarFontSizeProperty =
            AvaloniaProperty.Register<SimpleWindow, double>(nameof(TitleBarFontSize), 18);

        /// <summary>
        /// 标题栏字体粗细属性
        /// </summary>
        public static readonly StyledProperty<FontWeight> TitleBarFontWeightProperty =
            AvaloniaProperty.Register<SimpleWindow, FontWeight>(nameof(TitleBarFontWeight), FontWeight.Bold);

        /// <summary>
        /// 标题边距属性
        /// </summary>
        public static readonly StyledProperty<Thickness> TitleMarginProperty =
            AvaloniaProperty.Register<SimpleWindow, Thickness>(nameof(TitleMargin), new Thickness(0));

        /// <summary>
        /// 标题文本可见性属性
        /// </summary>
        public static readonly StyledProperty<bool> TitleTextVisibilityProperty =
            AvaloniaProperty.Register<SimpleWindow, bool>(nameof(TitleTextVisibility), defaultValue: true);

        /// <summary>
        /// 关闭按钮样式属性
        /// </summary>
        public static readonly StyledProperty<ControlTheme?> CloseButtonStyleProperty =
            AvaloniaProperty.Register<SimpleWindow, ControlTheme?>(nameof(CloseButtonStyle));

        /// <summary>
        /// 内容行跨度属性
        /// </summary>
        public static readonly StyledProperty<double> ContentRowSpanProperty =
            AvaloniaProperty.Register<SimpleWindow, double>(nameof(ContentRowSpan), 1);

        /// <summary>
        /// 关闭按钮可见性属性
        /// </summary>
        public static readonly StyledProperty<bool> CloseButtonVisibilityProperty =
            AvaloniaProperty.Register<SimpleWindow, bool>(nameof(CloseButtonVisibility), defaultValue: true);

        /// <summary>
        /// 窗口圆角属性
        /// </summary>
        public static readonly StyledProperty<CornerRadius> WindowCornerRadiusProperty =
            AvaloniaProperty.Register<SimpleWindow, CornerRadius>(nameof(WindowCornerRadius), new CornerRadius());

        /// <summary>
        /// 内容背景色属性
        /// </summary>
        public static readonly StyledProperty<IBrush> ContentBackgroundProperty =
            AvaloniaProperty.Register<SimpleWindow, IBrush>(nameof(ContentBackground), defaultValue: Brushes.White);

        /// <summary>
        /// 标题背景图片源属性
        /// </summary>
        public static readonly StyledProperty<Bitmap?> TitleBackgroundImageSourceProperty =
            AvaloniaProperty.Register<SimpleWindow, Bitmap?>(nameof(TitleBackgroundImageSource));

        /// <summary>
        /// 标题栏内容属性
        /// </summary>
        public static readonly StyledProperty<object?> TitleBarContentProperty =
            AvaloniaProperty.Register<SimpleWindow, object?>(nameof(TitleBarContent));

        /// <summary>
        /// 标题栏内容模板属性
        /// </summary>
        public static readonly StyledProperty<DataTemplate?> TitleBarContentTemplateProperty =
            AvaloniaProperty.Register<SimpleWindow, DataTemplate?>(nameof(TitleBarContentTemplate));

        /// <summary>
        /// 关闭命令属性
        /// </summary>
        public static StyledProperty<ICommand> CloseCommandProperty =
            AvaloniaProperty.Register<SimpleWindow, ICommand>(nameof(CloseCommand));

        /// <summary>
        /// 获取样式键类型
        /// </summary>
        protected override Type StyleKeyOverride
        {
            // Returning SimpleWindow itself means subclasses are styled by the theme registered
            // for SimpleWindow and need none of their own.
            get { return typeof(SimpleWindow); }
        }

        /// <summary>
        /// 初始化SimpleWindow类的新实例
        /// </summary>
        public SimpleWindow()
        {
            // 初始化关闭命令
            CloseCommand = new RelayCommand(ExecuteCloseCommand);

            // 设置窗口启动位置为所有者窗口中心
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // 禁用窗口标准装饰（使用自定义标题栏）
            SystemDecorations = SystemDecorations.None;

            // 设置透明级别
            TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
        }

        /// <summary>
        /// The handler is registered once per class, so it fires for every SimpleWindow instance,
        /// including Background values coming from XAML or styles.
        /// </summary>
        static SimpleWindow()
        {
            // 订阅背景属性变化事件
            BackgroundProperty.Changed.AddClassHandler<SimpleWindow>((w, e) => w.OnBackgroundChanged(e));
        }

        /// <summary>
        /// True while OnBackgroundChanged writes Background itself, so the change it causes is not
        /// handled a second time.
        /// </summary>
        private bool _syncingBackground;

        private void OnBackgroundChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (_syncingBackground) return;
            // Null values, non-brush values and fully transparent brushes stay on Background as
            // they are; this also keeps the Transparent written below from being copied over
            // ContentBackground.
            if (e.NewValue is not IBrush newBrush || IsTransparentBrush(newBrush)) return;
            _syncingBackground = true;
            try
            {
                // 同步到内容区
                SetCurrentValue(ContentBackgroundProperty, newBrush);
                // Example: setting Background to a red brush ends with ContentBackground red and
                // Background Transparent, matching the transparency level requested in the
                // constructor.
                SetCurrentValue(BackgroundProperty, Brushes.Transparent);
            }
            finally
            {
                // The guard is reset in finally, so an exception from either SetCurrentValue
                // cannot leave it set and silence later background changes.
                _syncingBackground = false;
            }
        }

        private static bool IsTransparentBrush(IBrush brush)
        {
            // The shared Transparent brush is checked by reference first, and any solid brush with
            // alpha 0 also counts; gradient, image and other brush types are always treated as
            // opaque.
            if (brush == Brushes.Transparent) return true;
            if (brush is ISolidColorBrush solid) return solid.Color.A == 0;
            return false;
        }

        /// <summary>
        /// 执行关闭命令
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // Closing with ButtonResult.No means a caller awaiting ShowDialog receives No when the
            // window is closed through this command.
            Close(ButtonResult.No);
        }

        /// <summary>
        /// This overload takes the pointer-pressed event arguments as parameter and ignores
        /// anything else. Dragging starts only for the left button and only in the Normal state, so
        /// maximized or full-screen windows are not moved, and it is handed to the
        /// BeginMoveDrag(PointerPressedEventArgs) overload.
        /// </summary>
        public void BeginMoveDrag(object sender, object? parameter)
        {
            if (parameter is PointerPressedEventArgs pointerEvent)
            {
                if (pointerEvent.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                {
                    if (WindowState == WindowState.Normal)
                    {
                        BeginMoveDrag(pointerEvent);
                    }
                }
            }
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // This ReactiveCommand is assigned to the template part named CloseButton; if the
            // template has no part by that name, nothing is assigned and closing relies on
            // CloseCommand.
            var closeButtonCommand = ReactiveCommand.Create(CloseExecute);
            var closeButton = e.NameScope.Find<Button>("CloseButton");
            if (closeButton != null) closeButton.Command = closeButtonCommand;
        }
#region 属性
        /// <summary>
        /// 获取或设置图标几何图形
        /// </summary>
        public Geometry IconGeometry
        {
            get => GetValue(IconGeometryProperty);
            set
            {
                // The value is stored first. The icon work below runs only when this CLR setter is
                // called, not when the property is set through a binding or style.
                SetValue(IconGeometryProperty, value);
                var geometry = value;
                object? brush = null;
                // The colour comes from an application resource, not from IconForeground. If that
                // resource is missing or is not a SolidColorBrush, solidBrush below is null and
                // the drawing has no fill.
                Application.Current?.TryFindResource("Panel.Desc.Foreground.Theme", out brush);
                // The icon is rebuilt when either the geometry or the resource is present; it is
                // cleared only when both are null.
                if (geometry != null || brush != null)
                {
                    // 创建几何图形绘制
                    var solidBrush = brush as SolidColorBrush;
                    // With a pen thickness of 0, the fill brush is what colours the shape.
                    var geometryDrawing = new GeometryDrawing
                    {
                        Brush = solidBrush,
                        Pen = new Pen(solidBrush, 0.0, lineJoin: PenLineJoin.Miter),
                        Geometry = geometry,
                    };
                    // 将几何图形绘制包装为 DrawingBrush
                    var drawingBrush = new DrawingBrush(geometryDrawing)
                    {
                        Stretch = Stretch.Uniform,
                    };

                    var drawingGroup = new DrawingGroup();

                    // 将矢量图添加进去
                    drawingGroup.Children.Add(new GeometryDrawing
                    {
                        Brush = drawingBrush,
                        Geometry = new RectangleGeometry(new Rect(0, 0, 20, 20))
                    });

                    var imageSource =
                        new DrawingImage(drawingGroup); // 转换为 DrawingImage
                    // The bitmap is 32×32 pixels at 96 DPI, so one geometry unit equals one pixel.
                    // geometryDrawing is drawn at its own coordinates without scaling, so only the
                    // part of the geometry within 0–32 on both axes appears in the icon.
                    var imagePointSize = new PixelSize(32, 32); // 渲染图的大小
                    var imagedpi = new Vector(96, 96);
                    var renderTargetBitmap = new RenderTargetBitmap(imagePointSize, imagedpi);
                    // The drawing context is disposed before the bitmap is passed to WindowIcon,
                    // which ends the drawing session on it.
                    using (var dw = renderTargetBitmap.CreateDrawingContext())
                    {
                        geometryDrawing.Draw(dw); // 渲染图像到 RenderTargetBitmap 上
                    }

                    Icon = new WindowIcon(renderTargetBitmap);
                }
                else
                {
                    Icon = null;
                }
            }
        }

        /// <summary>
        /// 获取或设置图标前景色
        /// </summary>
        public Brush IconForeground
        {
            get => GetValue(IconForegroundProperty);
            set => SetValue(IconForegroundProperty, value);
        }

        /// <summary>
        /// 获取或设置图标边距
        /// </summary>
        public Thickness IconMargin
        {
            get => GetValue(IconMarginProperty);
            set => SetValue(IconMarginProperty, value);
        }

        /// <summary>
        /// 获取或设置图标宽度
        /// </summary>
        public double IconWidth
        {
            get => GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        /// <summary>
        /// 获取或设置图标高度
        /// </summary>
        public double IconHeight
        {
            get => GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        /// <summary>
        /// 获取或设置图标是否可见
        /// </summary>
        public bool IconVisibility
        {
            get => GetValue(IconVisibilityProperty);
            set => SetValue(IconVisibilityProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏前景色
        /// </summary>
        public Brush TitleBarForeground
        {
            get => GetValue(TitleBarForegroundProperty);
            set => SetValue(TitleBarForegroundProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏背景色
        /// </summary>
        public Brush TitleBarBackground
        {
            get => GetValue(TitleBarBackgroundProperty);
            set => SetValue(TitleBarBackgroundProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏高度
        /// </summary>
        public double TitleBarHeight
        {
            get => GetValue(TitleBarHeightProperty);
            set => SetValue(TitleBarHeightProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏字体大小
        /// </summary>
        public double TitleBarFontSize
        {
            get => GetValue(TitleBarFontSizeProperty);
            set => SetValue(TitleBarFontSizeProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏字体粗细
        /// </summary>
        public FontWeight TitleBarFontWeight
        {
            get => GetValue(TitleBarFontWeightProperty);
            set => SetValue(TitleBarFontWeightProperty, value);
        }

        /// <summary>
        /// 获取或设置标题边距
        /// </summary>
        public Thickness TitleMargin
        {
            get => GetValue(TitleMarginProperty);
            set => SetValue(TitleMarginProperty, value);
        }

        /// <summary>
        /// 获取或设置标题文本是否可见
        /// </summary>
        public bool TitleTextVisibility
        {
            get => GetValue(TitleTextVisibilityProperty);
            set => SetValue(TitleTextVisibilityProperty, value);
        }

        /// <summary>
        /// 获取或设置关闭按钮样式
        /// </summary>
        public ControlTheme? CloseButtonStyle
        {
            get => GetValue(CloseButtonStyleProperty);
            set => SetValue(CloseButtonStyleProperty, value);
        }

        /// <summary>
        /// 获取或设置内容区域的行跨度
        /// </summary>
        public double ContentRowSpan
        {
            get => GetValue(ContentRowSpanProperty);
            set => SetValue(ContentRowSpanProperty, value);
        }

        /// <summary>
        /// 获取或设置关闭按钮是否可见
        /// </summary>
        public bool CloseButtonVisibility
        {
            get => GetValue(CloseButtonVisibilityProperty);
            set => SetValue(CloseButtonVisibilityProperty, value);
        }

        /// <summary>
        /// 获取或设置窗口圆角半径
        /// </summary>
        public CornerRadius WindowCornerRadius
        {
            get => GetValue(WindowCornerRadiusProperty);
            set => SetValue(WindowCornerRadiusProperty, value);
        }

        /// <summary>
        /// 获取或设置内容区域背景色
        /// </summary>
        public IBrush ContentBackground
        {
            // ContentBackground defaults to white and is also written by OnBackgroundChanged
            // whenever an opaque Background is set, so whichever assignment comes later wins.
            get => GetValue(ContentBackgroundProperty);
            set => SetValue(ContentBackgroundProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏背景图片源
        /// </summary>
        public Bitmap? TitleBackgroundImageSource
        {
            get => GetValue(TitleBackgroundImageSourceProperty);
            set => SetValue(TitleBackgroundImageSourceProperty,value);
        }

        /// <summary>
        /// 获取或设置标题栏自定义内容
        /// </summary>
        public object? TitleBarContent
        {
            get => GetValue(TitleBarContentProperty);
            set => SetValue(TitleBarContentProperty, value);
        }

        /// <summary>
        /// 获取或设置标题栏内容模板
        /// </summary>
        public DataTemplate? TitleBarContentTemplate
        {
            get => GetValue(TitleBarContentTemplateProperty);
            set => SetValue(TitleBarContentTemplateProperty, value);
        }

        /// <summary>
        /// 获取或设置关闭命令
        /// </summary>
        public ICommand CloseCommand
        {
            get => GetValue(CloseCommandProperty);
            // SetCurrentValue keeps any binding on CloseCommand in place, so the next binding
            // update will replace a command assigned here, unlike the SetValue used by the other
            // setters.
            set => SetCurrentValue(CloseCommandProperty,value);
        }
#endregion
        /// <summary>
        /// Handler for the template CloseButton. It closes with the same ButtonResult.No result as
        /// ExecuteCloseCommand, but logs any exception instead of letting it escape.
        /// </summary>
        private void CloseExecute()
        {
            try
            {
                Close(ButtonResult.No);
            }
            catch (Exception e)
            {
                // The exception is logged with its full text and not rethrown, so the button's
                // command invocation returns normally.
                Log.Error($"Error:{e}");
            }
        }
    }
}
