/*
 * Shows a document view model's elements and can show a second, mirrored copy of them beside or
 * below the originals. When the data context becomes a DocumentViewModel, the control keeps that
 * view model and marks each of its elements as a preview. It then applies the view model's
 * invert-color and mirror settings. The constructor binds the mirror-type, invert-color and
 * vertical-mirror properties to paths of the same name on the data context. Their change handlers
 * rearrange the grid, set the background or flip the render transform. Dispose detaches the mirror
 * panel and disposes the view model.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using norlenex.Util;
using global::Avalonia.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norlenex.Document.Views.Documents;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.Converters;
using Norlenex.Documents;

namespace Norlenex.Document.Views
{
    public partial class DocumentViewer : UserControl, IDisposable
    {
        /// <summary>
        /// The handler is passed as the coerce callback, so it runs when the value is set and
        /// returns the value unchanged.
        /// </summary>
        public static StyledProperty<bool> IsInvertColorProperty =
            AvaloniaProperty.Register<DocumentViewer, bool>(nameof(IsInvertColor), false, false,
                Avalonia.Data.BindingMode.OneWay, null, IsInvertColorChanged);
        
        public static StyledProperty<bool> IsVerticalMirrorProperty =
            AvaloniaProperty.Register<DocumentViewer, bool>("IsVerticalMirrorProperty", false, false,
                Avalonia.Data.BindingMode.OneWay, null, OnIsVerticalMirrorChanged);

        public static readonly StyledProperty<bool> Show690LineProperty =
            AvaloniaProperty.Register<DocumentViewer, bool>(nameof(Show690Line));
        
        private DocumentViewModel? _documentViewModel;
        
        private ObservableCollection<DocumentElementViewModel>? _previewElements;

        /// <summary>
        /// The default binding mode is OneWay, but the constructor binds this property TwoWay, so
        /// mirror changes made here flow back to the data context.
        /// </summary>
        public static StyledProperty<MirrorType> MirrorTypeProperty = AvaloniaProperty.Register<DocumentViewer, MirrorType>(
            nameof(MirrorType), MirrorType.None, inherits: false, defaultBindingMode: global::Avalonia.Data.BindingMode.OneWay);

        public MirrorType MirrorType
        {
            get => GetValue(MirrorTypeProperty);
            set => SetCurrentValue(MirrorTypeProperty, value);
        }

        public bool IsInvertColor
        {
            get => GetValue(IsInvertColorProperty);
            set => SetCurrentValue(IsInvertColorProperty, value);
        }
        
        public bool IsVerticalMirror
        {
            get => GetValue(IsVerticalMirrorProperty);
            set => SetCurrentValue(IsVerticalMirrorProperty, value);
        }

        public bool Show690Line
        {
            get => GetValue(Show690LineProperty);
            set => SetValue(Show690LineProperty, value);
        }
        
        public DocumentViewer()
        {
            InitializeComponent();
            Bind(MirrorTypeProperty, new Binding("MirrorType") { Mode = global::Avalonia.Data.BindingMode.TwoWay });
            Bind(IsInvertColorProperty, new global::Avalonia.Data.Binding(nameof(IsInvertColor)));
            Bind(IsVerticalMirrorProperty, new Binding(nameof(IsVerticalMirror)));
            DataContextChanged += OnDataContextChanged;
        }
        
        /// <summary>
        /// Both cached fields are cleared first, so a data context that is not a DocumentViewModel
        /// leaves SyncMirrorElements nothing to show.
        /// </summary>
        private void OnDataContextChanged(object? sender, EventArgs e)
        {
            _documentViewModel = null;
            _previewElements = null;
            if (DataContext is DocumentViewModel viewModel)
            {
                _documentViewModel = viewModel;
                // With zero elements, _previewElements stays null and ElementsPanel keeps its
                // previous source; SyncMirrorElements then falls back to viewModel.Elements.
                if (viewModel.Elements.Count > 0)
                {
                    var previewElements = new ObservableCollection<DocumentElementViewModel>();
                    foreach (var element in viewModel.Elements)
                    {
                        // The flag is set on the view model's own element instances, because the
                        // new collection holds the same objects, not copies.
                        element.IsPreview = true;
                        previewElements.Add(element);
                    }
                    _previewElements = previewElements;
                    ElementsPanel.ItemsSource = previewElements;
                }
                ApplyInvertColorState(viewModel.IsInvertColor);
                ApplyMirrorType(viewModel.MirrorType);
                return;
            }

            // Only the mirror panel is cleared here; ElementsPanel keeps whatever source it had.
            MirrorElementsPanel.ItemsSource = null;
        }

        /// <summary>
        /// Round-trips the object through a JSON string, so the copy holds only what Json.NET
        /// serializes; null input returns default.
        /// </summary>
        private T? DeepCopyByJsonNet<T>(T? obj)
        {
            if (obj == null)
            {
                return default;
            }
            string jsonString = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Only the mirror type is handled here; invert color and vertical mirror react through
            // their coerce callbacks.
            if (change.Property == MirrorTypeProperty)
            {
                ApplyMirrorType(change.GetNewValue<MirrorType>());
            }
        }

        private static bool IsInvertColorChanged(object? sender, bool args)
        {
            (sender as DocumentViewer)?.ApplyInvertColorState(args);
            return args;
        }

        private void ApplyInvertColorState(bool isInvertColor)
        {
            // Does nothing until a DocumentViewModel is the data context; OnDataContextChanged
            // reapplies the state once one arrives.
            if (DataContext is not DocumentViewModel)
            {
                return;
            }

            LayoutGrid.Background = isInvertColor ? Brushes.Black : Brushes.Transparent;
            Effect = null;
        }

        /// <summary>
        /// Also a coerce callback; it returns the value unchanged and defers the visual change.
        /// </summary>
        static bool OnIsVerticalMirrorChanged(object? sender, bool args)
        {
            var viwer = sender as DocumentViewer;
            // The posted action reads IsVerticalMirror when it runs, not args. It only changes
            // LayoutRoot when that element's RenderTransform is already a ScaleTransform.
            Dispatcher.UIThread.Post(() =>
            {
                if (viwer!.IsVerticalMirror)
                {
                    if (viwer.LayoutRoot.RenderTransform is ScaleTransform{} transform)
                    {
                        transform.ScaleY = -1;
                    }
                }
                else
                {
                    if (viwer.LayoutRoot.RenderTransform is ScaleTransform{} transform)
                    {
                        transform.ScaleY = 1;
                    }
                }
            });
            
            return args;
        }

        /// <summary>
        /// LeftRight puts the mirror in column 1 beside a one-column-wide items area, UpDown puts
        /// it in row 1 below a one-row-high items area, and any other value lets the items area
        /// span both rows and columns with the mirror hidden.
        /// </summary>
        private void ApplyMirrorType(MirrorType mirrorType)
        {
            if (mirrorType == MirrorType.LeftRight)
            {
                ItemsClipGrid.SetValue(Grid.RowSpanProperty, 2);
                ItemsClipGrid.SetValue(Grid.ColumnSpanProperty, 1);
                MirrorGrid.SetValue(Grid.RowSpanProperty, 2);
                MirrorGrid.SetValue(Grid.ColumnSpanProperty, 1);
                MirrorGrid.SetValue(Grid.RowProperty, 0);
                MirrorGrid.SetValue(Grid.ColumnProperty, 1);
                MirrorGrid.IsVisible = true;
                SyncMirrorElements(true);
                return;
            }

            if (mirrorType == MirrorType.UpDown)
            {
                ItemsClipGrid.SetValue(Grid.RowSpanProperty, 1);
                ItemsClipGrid.SetValue(Grid.ColumnSpanProperty, 2);
                MirrorGrid.SetValue(Grid.RowSpanProperty, 1);
                MirrorGrid.SetValue(Grid.ColumnSpanProperty, 2);
                MirrorGrid.SetValue(Grid.RowProperty, 1);
                MirrorGrid.SetValue(Grid.ColumnProperty, 0);
                MirrorGrid.IsVisible = true;
                SyncMirrorElements(true);
                return;
            }
            
            ItemsClipGrid.SetValue(Grid.RowSpanProperty, 2);
            ItemsClipGrid.SetValue(Grid.ColumnSpanProperty, 2);
            MirrorGrid.IsVisible = false;
            SyncMirrorElements(false);
        }

        private void SyncMirrorElements(bool showElements)
        {
            // The ?: has lower precedence than ??, so showing means the preview collection, or
            // else the view model's elements; hiding means null.
            MirrorElementsPanel.ItemsSource = showElements ? _previewElements ?? _documentViewModel?.Elements : null;
            MirrorElementsPanel.ReloadItems();
        }

        /// <summary>
        /// The mirror source is detached before the view model is disposed; any exception is logged
        /// and not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                MirrorElementsPanel.ItemsSource = null;
                (this.DataContext as DocumentViewModel)?.Dispose();
                this.DataContext = null;
                this.Content = null;
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }
        }
    }
}
