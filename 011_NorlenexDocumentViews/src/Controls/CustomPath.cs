/*
 * Draws a shape from the Geometry in Data, can clip itself to that same outline, and derives its
 * stroke thickness from a separate display value. Changes to Data, Stretch or IsClipToSelf reapply
 * the clip and the thickness through class handlers, and the clip is reapplied after every
 * arrange. When the data context is a PathViewModel, its Geometry and IsFill notifications trigger
 * redraws and a stroke reset, and that subscription follows the data context as it changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Norlenex.Document.Views.ViewModels.Paths;
using System;
using System.ComponentModel;

namespace Norlenex.Document.Views.Controls {
    public class CustomPath : Shape {
        private PathViewModel? _pathVm;
        private Geometry? _selfClip;

        static CustomPath() {
            // Marks Data as affecting geometry, so a new Data value makes the shape rebuild its
            // defining geometry through CreateDefiningGeometry.
            AffectsGeometry<CustomPath>(DataProperty);
            
            IsClipToSelfProperty.Changed.AddClassHandler<CustomPath>((x, _) => x.OnClipToSelfInputsChanged());
            DataProperty.Changed.AddClassHandler<CustomPath>((x, _) => x.OnClipToSelfInputsChanged());
            DisplayStrokeThicknessProperty.Changed.AddClassHandler<CustomPath>((x, _) => x.ApplyDisplayStrokeThickness());
            StretchProperty.Changed.AddClassHandler<CustomPath>((x, _) => x.OnClipToSelfInputsChanged());
        }

        public CustomPath() {
            RenderOptions.SetBitmapInterpolationMode(this, BitmapInterpolationMode.HighQuality);
            DataContextChanged += OnDataContextChanged;
        }


        public static readonly StyledProperty<bool> IsClipToSelfProperty =
            AvaloniaProperty.Register<CustomPath, bool>(nameof(IsClipToSelf));

        public static readonly StyledProperty<Geometry> DataProperty =
            AvaloniaProperty.Register<CustomPath, Geometry>(nameof(Data));

        public static readonly StyledProperty<double?> DisplayStrokeThicknessProperty =
            AvaloniaProperty.Register<CustomPath, double?>(nameof(DisplayStrokeThickness));

        public Geometry Data {
            get => GetValue<Geometry>(DataProperty);
            set => SetCurrentValue<Geometry>(DataProperty, value);
        }

        public bool IsClipToSelf {
            get => GetValue<bool>(IsClipToSelfProperty);
            set => SetCurrentValue<bool>(IsClipToSelfProperty, value);
        }

        public double? DisplayStrokeThickness {
            get => GetValue<double?>(DisplayStrokeThicknessProperty);
            set => SetCurrentValue<double?>(DisplayStrokeThicknessProperty, value);
        }


        /// <summary>
        /// Detaches from the previous view model before attaching to the new one, so only the
        /// current PathViewModel can trigger redraws, and a replaced one is no longer referenced
        /// through the event.
        /// </summary>
        private void OnDataContextChanged(object? sender, EventArgs e) {
            if (_pathVm != null) {
                _pathVm.PropertyChanged -= OnViewModelPropertyChanged;
                _pathVm = null;
            }

            if (DataContext is PathViewModel vm) {
                _pathVm = vm;
                vm.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e) {
            // A Geometry change only invalidates render and measure; the drawn outline still comes
            // from Data.
            if (e.PropertyName == nameof(PathViewModel.Geometry)) {
                InvalidateVisual();
                InvalidateMeasure();
                return;
            }

            if (e.PropertyName == nameof(PathViewModel.IsFill)) {
                var vm = sender as PathViewModel;
                if (vm != null && !vm.IsFill) {
                    // 线条显示时由主编辑层统一设置 StrokeThickness/宽度；避免将填充用的内容层宽度硬编码为 1（否则直线宽度被挤成 1）。
                    ClearValue<double>(StrokeThicknessProperty);
                    ApplyDisplayStrokeThickness();
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// The clip is taken after the base arrange, so it uses the geometry for the final size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            var result = base.ArrangeOverride(finalSize);
            ApplyClipToSelf();
            return result;
        }

        private void OnClipToSelfInputsChanged() {
            ApplyClipToSelf();
            ApplyDisplayStrokeThickness();
            InvalidateVisual();
        }

        private void ApplyClipToSelf() {
            if (!IsClipToSelf) {
                // Only a Clip that this control set itself is cleared; a Clip assigned from
                // elsewhere is left in place.
                if (_selfClip != null && ReferenceEquals(Clip, _selfClip)) {
                    ClearValue(ClipProperty);
                }
                _selfClip = null;
                return;
            }

            // Use rendered geometry when available so Clip exactly matches the stroke outline.
            var clipGeometry = RenderedGeometry ?? Data;
            // With neither rendered geometry nor Data there is nothing to clip to, so any previous
            // clip is kept.
            if (clipGeometry == null) {
                return;
            }

            Clip = clipGeometry;
            _selfClip = clipGeometry;
        }

        private void ApplyDisplayStrokeThickness() {
            if (!DisplayStrokeThickness.HasValue) {
                return;
            }

            // A stroke is centred on the outline, so clipping to the outline hides its outer half.
            // Doubling keeps the visible part at the display width: for example, 3 becomes 6, and
            // 3 stays visible inside.
            var strokeThickness = IsClipToSelf
                ? DisplayStrokeThickness.Value * 2
                : DisplayStrokeThickness.Value;
            SetCurrentValue<double>(StrokeThicknessProperty, strokeThickness);
        }

        protected override Geometry? CreateDefiningGeometry() {
            // A null Data yields an empty PathGeometry, so the shape has a geometry but draws
            // nothing.
            if (Data == null) {
                return new PathGeometry();
            }

            return Data;
        }
    }
}
