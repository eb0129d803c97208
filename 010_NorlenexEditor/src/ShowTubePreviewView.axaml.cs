/*
 * Lists the paragraphs of the view model's LabelVM in a list box with preview images, so the user
 * can pick one by double-click or reorder them by drag and drop. A pointer press on the list box
 * records the item under the pointer and the press event. A left-button move over the item's thumb
 * then starts DoDragDrop, carrying the ParagraphViewModel under the "Paragraph" format. The
 * window-level drag handlers highlight the item under the pointer, scroll the list near its edges
 * and, on drop, move the dragged paragraph in the Paragraphs collection. Preview images are
 * rebuilt from a background task.
 */
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.ViewModels;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Color = Avalonia.Media.Color;
using System.Linq;

namespace norlenex.Editor
{
    /// <summary>
    /// ShowTubePreviewView.axaml 的交互逻辑
    /// </summary>
    public partial class ShowTubePreviewView : SimpleWindow
    {
        /// <summary>
        /// In-process data object format, so the drop receives the same ParagraphViewModel
        /// instance and IndexOf and the equality checks in Drop work on it.
        /// </summary>
        private const string ParagraphDataFormat = "Paragraph";
        
        
        /// <summary>
        /// True from the start of a thumb drag until its finally block runs.
        /// </summary>
        private bool _isItemDraging = false;
        /// <summary>
        /// ListBoxItem under the last press; a drag starts only if the pointer is still over this
        /// same item.
        /// </summary>
        private ListBoxItem _lastHitItem;
        /// <summary>
        /// The press event is kept because DoDragDrop is started with it rather than with the later
        /// move event.
        /// </summary>
        private PointerPressedEventArgs _lastPointerPressed;
        private Panel _paragraphsListBoxAdornerLayer;
        private ScrollViewer _paragraphsListBoxScrollViewer;
        /// <summary>
        /// Minimum gap between two auto-scroll steps in DragOver, set to 0.2 seconds in the
        /// constructor.
        /// </summary>
        private TimeSpan _scrollTimeSpan;
        /// <summary>
        /// Null until the first auto-scroll step, so the first step is never throttled.
        /// </summary>
        private DateTime? _lastScrollTime;

        public ShowTubePreviewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The drag handlers are added on the window, not the list box, so each one hit-tests
        /// paragraphs_ListBox itself to find the item under the pointer.
        /// </summary>
        public ShowTubePreviewView(TubePreviewViewModel tubePreviewViewModel) : this()
        {
            this.DataContext = tubePreviewViewModel;
            paragraphs_ListBox.PointerPressed += paragraphs_ListBox_PreviewMouseLeftButtonDown;
            
            // 注册拖拽事件处理程序
            AddHandler(DragDrop.DragEnterEvent, (sender, e) => this.paragraphs_ListBox_DragEnter(sender, e));
            AddHandler(DragDrop.DragLeaveEvent, (sender, e) => this.paragraphs_ListBox_DragLeave(sender, e));
            AddHandler(DragDrop.DragOverEvent, (sender, e) => this.paragraphs_ListBox_DragOver(sender, e));
            AddHandler(DragDrop.DropEvent, (sender, e) => this.paragraphs_ListBox_Drop(sender, e));
            
            _scrollTimeSpan = TimeSpan.FromSeconds(0.2);
        }

        public TubePreviewViewModel ViewModel => this.DataContext as TubePreviewViewModel;

        private void ShowTubePreviewView_Loaded(object sender, RoutedEventArgs e)
        {
            // Brings the selected paragraph into view when the window opens.
            this.paragraphs_ListBox.ScrollIntoView(paragraphs_ListBox.SelectedItem);
        }

        private void ShowTubePreviewView_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void paragraphs_ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {

        }
        
        /// <summary>
        /// Double-click on an item grid: the paragraph becomes selected only if it belongs to
        /// LabelVM.Paragraphs and is not already selected. The window closes on any double-click,
        /// even when the selection did not change.
        /// </summary>
        private void itemGrid_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ParagraphViewModel vm = null;
                if (sender is Grid grid)
                {
                    vm = grid.DataContext as ParagraphViewModel;
                }
                if (ViewModel != null && vm != null && ViewModel.LabelVM.Paragraphs.Contains(vm) && ViewModel.LabelVM.SelectedParagraph != vm)
                {
                    ViewModel.LabelVM.SelectedParagraph = vm;
                }
                Close();
            }
        }

        private void previewImage_Loaded(object sender, RoutedEventArgs e)
        {

            // The Image and its DataContext are read inside UIAction.Run and the build runs inside
            // UIAction.STARun. The preview is rebuilt only when there is none yet or the paragraph
            // reports IsChanged. Any exception is logged and swallowed, so a failed build leaves
            // the old preview in place.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Image image = null;
                    ParagraphViewModel vm = null;
                    UIAction.Run(() =>
                    {
                        image = sender as Image;
                        if (image == null)
                        {
                            return;
                        }

                        vm = image.DataContext as ParagraphViewModel;
                    });

                    if (vm == null)
                    {
                        return;
                    }

                    UIAction.STARun(() =>
                    {
                        if (vm.PreviewImage == null || vm.IsChanged)
                        {
                            vm.PreviewImagePath = vm.BuildPreviewImage();
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        private void previewImage_Unloaded(object sender, RoutedEventArgs e)
        {
          
            
        }

        /// <summary>
        /// Looks up a Canvas named "ParagraphsAdornerHost" first, then the nearest Canvas ancestor
        /// of the list box. A found panel is cached; a null result is looked up again on the next
        /// get.
        /// </summary>
        private Panel ParagraphsListBoxAdornerLayer
        {
            get
            {
                if (_paragraphsListBoxAdornerLayer == null)
                {
                    // 优先使用指定的命名 AdornerHost
                    _paragraphsListBoxAdornerLayer = this.FindControl<Canvas>("ParagraphsAdornerHost")
                                                   ?? paragraphs_ListBox.FindAncestorOfType<Canvas>();
                }

                return _paragraphsListBoxAdornerLayer;
            }
            set => _paragraphsListBoxAdornerLayer = value;
        }

        /// <summary>
        /// First ScrollViewer inside the list box's template, cached once found. It stays null and
        /// is searched again while the template has not produced one.
        /// </summary>
        private ScrollViewer ParagraphsListBoxScrollViewer
        {
            get
            {
                if (_paragraphsListBoxScrollViewer == null)
                {

                    _paragraphsListBoxScrollViewer = paragraphs_ListBox.FindDescendantOfType<ScrollViewer>();
                }

                return _paragraphsListBoxScrollViewer;
            }
            set => _paragraphsListBoxScrollViewer = value;
        }

        private void paragraphs_ListBox_PreviewMouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            var hitResult = paragraphs_ListBox.InputHitTest(e.GetPosition(paragraphs_ListBox));
            if (hitResult == null)
            {
                return;
            }
     
            // If the hit element is not a Visual, or has no ListBoxItem ancestor, _lastHitItem
            // becomes null and no drag can start until the next press.
            _lastHitItem = FindAncestorOfType<ListBoxItem>(hitResult as Visual);
            _lastPointerPressed = e;
        }

        /// <summary>
        /// async void so the handler can await the whole drag. The finally block restores the state
        /// even if the drag throws.
        /// </summary>
        private async void moveParagraphThumb_PreviewMouseMove(object sender, PointerEventArgs e)
        {
            if (e.GetCurrentPoint(sender as Control).Properties.IsLeftButtonPressed)
            {
                var position = e.GetPosition(paragraphs_ListBox);
                var hitResult = paragraphs_ListBox.InputHitTest(position);
                if (hitResult == null)
                {
                    return;
                }
                var hitItem = FindAncestorOfType<ListBoxItem>(hitResult as Visual);
                var vm = hitItem?.DataContext as ParagraphViewModel;
                if (vm == null)
                {
                    return;
                }
                // Blocks a drag when the button was pressed on another item and the pointer then
                // moved onto this thumb.
                if (_lastHitItem != hitItem)
                {
                    return;
                }
                _isItemDraging = true;
                var overlay = new norlenex.Editor.Controls.DragAdornerOverlay();

                // Uses the "EditArea.Foreground" brush from application resources, or gray when it
                // is missing or not a brush.
                var previewAccent = Application.Current?.Resources["EditArea.Foreground"] as Avalonia.Media.IBrush ?? Avalonia.Media.Brushes.Gray;
                overlay.ShowAdorner(hitItem, previewAccent, new Point(20, 40));

                try
                {
                    // Without a recorded press no drag runs, but the overlay is still shown and
                    // then hidden again by the finally block.
                    if (_lastPointerPressed != null)
                    {
                        var data = new DataObject();
                        data.Set(ParagraphDataFormat, vm);

                        await DragDrop.DoDragDrop(_lastPointerPressed, data, DragDropEffects.Move);
                    }
                }
                finally
                {
                    overlay?.HideAdorner();
                    overlay = null;
                    // DragLeave can clear the selection during the drag, so the first paragraph is
                    // selected if nothing is selected afterwards.
                    if (ViewModel.LabelVM.SelectedParagraph == null)
                    {
                        ViewModel.LabelVM.SelectedParagraph = ViewModel.LabelVM.Paragraphs.FirstOrDefault();
                    }
                    _isItemDraging = false;
                }
      
            }
        }
      
        /// <summary>
        /// Starts with the visual itself, then walks up through its visual parents. Returns null
        /// when it reaches the root without a match.
        /// </summary>
        private static T FindAncestorOfType<T>(Visual visual) where T : class
        {
            while (visual != null)
            {
                if (visual is T t)
                {
                    return t;
                }
                visual = visual.GetVisualParent();
            }
            return null;
        }

        /// <summary>
        /// Marks the item under the pointer as selected while a drag enters it; DragLeave clears
        /// that selection again.
        /// </summary>
        private void paragraphs_ListBox_DragEnter(object sender, DragEventArgs e)
        {
            var hitResult = paragraphs_ListBox.InputHitTest(e.GetPosition(paragraphs_ListBox));
            if (hitResult == null)
            {
                return;   
            }
            var lbi = FindAncestorOfType<ListBoxItem>(hitResult as Visual);
            if (lbi != null)
            {
                lbi.IsSelected = true;
            }
        }

        /// <summary>
        /// Sets Move only for text or paragraph data, otherwise DragEffects is left as it was.
        /// Auto-scroll: the position is taken relative to the ScrollViewer, so Math.Abs(Y) &lt;= 30
        /// means within 30 pixels of the top edge, above or below it. For the bottom edge with
        /// height 400, Y = 385 gives 400 - 385 = 15 &lt;= 30, so the offset grows by 0.5. At most
        /// one 0.5 step happens per 0.2 seconds.
        /// </summary>
        private void paragraphs_ListBox_DragOver(object sender, DragEventArgs e)
        {
            var currentPosition = e.GetPosition(ParagraphsListBoxScrollViewer);
            
            // 检查是否包含我们支持的数据格式
            if (e.Data.Contains(DataFormats.Text) || e.Data.Contains(ParagraphDataFormat))
            {
                e.DragEffects = DragDropEffects.Move;
            }

            int borderRangeHeight = 30;
            double step = 0.5;
            if (_lastScrollTime == null || DateTime.Now - _lastScrollTime > _scrollTimeSpan)
            {
                if (Math.Abs(currentPosition.Y) <= borderRangeHeight)
                {
                    var offset = ParagraphsListBoxScrollViewer.Offset;
                    ParagraphsListBoxScrollViewer.Offset = offset.WithY(ParagraphsListBoxScrollViewer.Offset.Y - step);
                    _lastScrollTime = DateTime.Now;
                    
                }

                if (ParagraphsListBoxScrollViewer.Bounds.Height - currentPosition.Y <= borderRangeHeight)
                {
                    var offset = ParagraphsListBoxScrollViewer.Offset;
                    ParagraphsListBoxScrollViewer.Offset = offset.WithY(ParagraphsListBoxScrollViewer.Offset.Y + step);
                    _lastScrollTime = DateTime.Now;
                }
            }
            ParagraphsListBoxAdornerLayer?.UpdateLayout();
        }

        /// <summary>
        /// Clears the selection of the item the pointer is leaving, undoing DragEnter.
        /// </summary>
        private void paragraphs_ListBox_DragLeave(object sender, DragEventArgs e)
        {
            var hitResult = paragraphs_ListBox.InputHitTest(e.GetPosition(paragraphs_ListBox));
            if (hitResult == null)
            {
                return;
            }
            var lbi = FindAncestorOfType<ListBoxItem>(hitResult as Visual);
            if (lbi != null)
            {
                lbi.IsSelected = false;
            }
        }

        /// <summary>
        /// Text data passes DragOver, but here Get returns no ParagraphViewModel, so the drop is
        /// ignored. Errors are logged and the collection is left as the failing step left it.
        /// </summary>
        private void paragraphs_ListBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                
                var hitResult = paragraphs_ListBox.InputHitTest(e.GetPosition(paragraphs_ListBox));
                if (hitResult == null)
                {
                    return;
                }
                var lbi = FindAncestorOfType<ListBoxItem>(hitResult as Visual);
                if (lbi == null)
                {
                    return;
                }
                var draggedItemVM = e.Data.Get(ParagraphDataFormat) as ParagraphViewModel;
                var targetItemVM = lbi.DataContext as ParagraphViewModel;
            
                
                if (draggedItemVM == null || draggedItemVM == targetItemVM)
                {
                    return;
                }
                
                // Both indices are taken before Remove, because removing the dragged item shifts
                // every later item down by one.
                int oldIndex = ViewModel.LabelVM.Paragraphs.IndexOf(draggedItemVM);
                int targetIndex = ViewModel.LabelVM.Paragraphs.IndexOf(targetItemVM);
                    
                ViewModel.LabelVM.Paragraphs.Remove(draggedItemVM);
                int newTargetIndex = ViewModel.LabelVM.Paragraphs.IndexOf(targetItemVM);
                
                // 根据原始位置调整插入位置
                // 如果原始位置在目标位置之前，需要在移除后的新目标位置之后插入
                if (oldIndex < targetIndex)
                {
                    // Example with [A,B,C,D]: dropping A (0) on C (2) removes A to give [B,C,D], C
                    // is at 1, the +1 gives 2, and the result is [B,C,A,D]. Dropping D (3) on B
                    // (1) gives insert index 1 and [A,D,B,C]. So moving down lands after the
                    // target and moving up lands before it.
                    newTargetIndex += 1;
                }
                
                ViewModel.LabelVM.Paragraphs.Insert( newTargetIndex, draggedItemVM);
                    
                // The dragged paragraph becomes selected, replacing whatever selection DragEnter
                // and DragLeave left during the drag.
                ViewModel.LabelVM.SelectedParagraph = draggedItemVM;
                
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }
    }
}
