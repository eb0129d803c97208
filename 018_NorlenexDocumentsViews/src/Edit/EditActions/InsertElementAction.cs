/*
 * Places a new document element on the layout canvas with a single mouse gesture. The constructor
 * marks the element's view model as the document's drawing element and, when the document reports
 * the tube-series case, records the right edge of the existing elements. Start hooks left and
 * right button presses. A left press adds and selects the element; if drawing is enabled it also
 * captures the mouse and hooks move and release, so dragging sizes the element through a hidden
 * rectangle adorner. Release runs OnMouseUp, which reports the final rectangle through
 * DrawCompletedCommand and raises Inserted, and then Exit unhooks every handler; a right press
 * runs CancelDrawCommand instead.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Norlenex.Documents.Elements;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Views.Edit.Adorners;

namespace Norlenex.Documents.Views.Edit.EditActions
{
    /// <summary>
    /// 插入元素的编辑操作
    /// </summary>
    public class InsertElementAction : EditAction
    {
        /// <summary>
        /// 初始化插入元素的操作
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="element"></param>
        public InsertElementAction(DocumentEditor editor, DocumentElement element)
            : base(editor)
        {
            TargetElement = element;

            DocumentViewModel documentViewModel = editor.DataContext as DocumentViewModel;
            DocumentElementViewModel elementViewModel = documentViewModel.GetViewModel(element, null, true);
            // IsDrawing stays true until OnMouseUp clears it at the end of the gesture.
            elementViewModel.IsDrawing = true;
            documentViewModel.DrawingElement = elementViewModel;

            _elementVM = elementViewModel;
            DefaultCursor = elementViewModel.GetCursor();
            _IsTubeSeries = documentViewModel.GetIsTubeSeriersJudge();
            if (_IsTubeSeries)
            {
                // Starting from 0 means an empty document, or one whose elements all end left of
                // zero, gives an anchor of 0.
                double maxX = 0;
                for (int i = 0, count = documentViewModel.Elements.Count; i < count; i++)
                {
                    DocumentElementViewModel element1 = documentViewModel.Elements[i];
                    // The right edge is Left plus Width, so elements at Left 10, Width 50 and Left
                    // 100, Width 20 give a maximum of 120.
                    maxX = Math.Max(maxX, element1.Left + element1.Width);
                }
                // OnMouseUp uses this value to replace the drawn rectangle with a zero-size one at
                // this X.
                _lastMaxX = maxX;
            }
        }

        /// <summary>
        /// 要插入的元素
        /// </summary>
        public DocumentElement TargetElement;

        /// <summary>
        /// 插入元素完成后的事件
        /// </summary>
        public event EventHandler Inserted;

        /// <summary>
        /// 操作是否已生效
        /// </summary>
        public bool IsInserted { get; private set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Start()
        {
            base.Start();
            // Each handler is removed before it is added, so calling Start more than once still
            // leaves exactly one subscription per event.
            Editor.LayoutCanvas.MouseLeftButtonDown -= DocumentElementsEditPanel_MouseLeftButtonDown;
            Editor.LayoutCanvas.MouseLeftButtonDown += DocumentElementsEditPanel_MouseLeftButtonDown;

            //右键取消
            Editor.LayoutCanvas.MouseRightButtonDown -= ItemsPanel_MouseRightButtonDown;
            Editor.LayoutCanvas.MouseRightButtonDown += ItemsPanel_MouseRightButtonDown;
        }

        /// <summary>
        /// 右键取消操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ItemsPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press abandons any drag in progress by dropping capture and unhooking move
            // and release; the left-press and right-press handlers stay hooked here.
            Editor.LayoutCanvas.ReleaseMouseCapture();
            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;

            //执行取消指令
            if (Editor.CancelDrawCommand != null)
            {
                // The cancel command receives null as its parameter.
                Editor.CancelDrawCommand.Execute(null);
            }
        }

        /// <summary>
        /// 退出操作
        /// </summary>
        public override void Exit()
        {
            // Removing a handler that was never added has no effect, so Exit works at any stage of
            // the gesture.
            Editor.LayoutCanvas.ReleaseMouseCapture();
            Editor.LayoutCanvas.MouseLeftButtonDown -= DocumentElementsEditPanel_MouseLeftButtonDown;
            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;
            Editor.LayoutCanvas.MouseRightButtonDown -= ItemsPanel_MouseRightButtonDown;
            base.Exit();
        }
        /// <summary>
        /// The element is added on the press itself, so a plain click with no drag still inserts
        /// it. IsInserted, set here, later decides whether Dispose releases an image view model.
        /// </summary>
        void DocumentElementsEditPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //添加元素
            _elementVM.Parent.AddItem(_elementVM);
            IsInserted = true;

            _elementVM.OwnerDocument.CancelSelect();
            _elementVM.OwnerDocument.SelectedElements.Add(_elementVM);

            _elementVM.OwnerDocument.addElementToast(_elementVM);

            // The press point is in ItemsPanel coordinates and is stored in a static field, so all
            // instances share it.
            _mouseDownPoint = e.GetPosition(Editor.ItemsPanel);

            //不允许进行绘制则直接退出
            if (!_elementVM.IsDrawEnabled)
            {
                // Without drawing, the gesture completes at once with a zero-size rectangle at the
                // press point.
                OnMouseUp();
                Exit();
                return;
            }

            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            Editor.LayoutCanvas.MouseMove += DocumentElementsEditPanel_MouseMove;

            Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;
            Editor.LayoutCanvas.MouseLeftButtonUp += DocumentElementsEditPanel_MouseLeftButtonUp;

            // Capture keeps move and release events arriving even when the pointer leaves the
            // canvas.
            e.MouseDevice.Capture(Editor.LayoutCanvas);
        }
        void DocumentElementsEditPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseUp();
            Exit();
        }

        void OnMouseUp()
        {
            Editor.LayoutCanvas.ReleaseMouseCapture();
            Editor.LayoutCanvas.MouseMove -= DocumentElementsEditPanel_MouseMove;
            Editor.LayoutCanvas.MouseLeftButtonDown -= DocumentElementsEditPanel_MouseLeftButtonDown;
            Editor.LayoutCanvas.MouseLeftButtonUp -= DocumentElementsEditPanel_MouseLeftButtonUp;

            //获取当前绘制的区域
            Rect selectionRect = new Rect();
            // A drag that created the adorner yields its final rectangle, and the adorner is then
            // removed from its layer. A click without a drag yields a zero-size rectangle at the
            // press point.
            if (_rectSelectionAdorner != null)
            {
                selectionRect = _rectSelectionAdorner.SelectionView.SelectedRect;
                AdornerLayer layer = GetAdornerLayer();
                if (layer != null)
                {
                    layer.Remove(_rectSelectionAdorner);
                }
                _rectSelectionAdorner = null;
            }
            else
            {
                selectionRect = new Rect(_mouseDownPoint.X, _mouseDownPoint.Y, 0, 0);
            }
            if (Editor.DrawCompletedCommand != null)
            {
                // In the tube-series case the drawn position is discarded in favour of (_lastMaxX,
                // 0), and the view is rescaled after the command runs. Both steps happen only when
                // DrawCompletedCommand is set.
                if (_IsTubeSeries)
                {
                    selectionRect = new Rect(_lastMaxX, 0, 0, 0);
                }
                Editor.DrawCompletedCommand.Execute(selectionRect);
                if (_IsTubeSeries)
                {
                    Editor.ScaleToBestSize();
                }
            }
            if (Inserted != null)
            {
                Inserted(this, new EventArgs());
            }

            // Clearing IsDrawing is the last step, so Inserted handlers still see the element in
            // its drawing state.
            _elementVM.IsDrawing = false;
        }
        void DocumentElementsEditPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // A move that arrives with the left button already up is treated as the release.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(Editor.ItemsPanel);
                if (_rectSelectionAdorner == null)
                {
                    // Moves shorter than 2 units do not start a drag. For example, an offset of
                    // (1, 1) has length about 1.41 and is ignored, while (2, 1) has length about
                    // 2.24 and creates the adorner.
                    if ((position - _mouseDownPoint).Length < MinStartRectSelectLength)
                    {
                        return;
                    }
                    AdornerLayer layer = GetAdornerLayer();
                    if (layer != null)
                    {
                        _rectSelectionAdorner = new RectSelectionAdorner(Editor.ItemsPanel, _mouseDownPoint, position);
                        // The adorner is invisible; it only serves to compute the rectangle, and
                        // SelectedRectChanged carries that rectangle to the element.
                        _rectSelectionAdorner.SelectionView.Opacity = 0;
                        _rectSelectionAdorner.SelectionView.SelectedRectChanged += SelectionView_SelectedRectChanged;
                        _rectSelectionAdorner.SelectionView.SizeType = _elementVM.SizeType;
                        //设置比例
                        if (_elementVM.SizeType == SizeType.Ratio)
                        {
                            // The zero check avoids dividing by zero. For example, a width of 200
                            // and a height of 100 give a ratio of 2.
                            if (_elementVM.Height != 0 && _elementVM.Width != 0)
                            {
                                _rectSelectionAdorner.SelectionView.Ratio = _elementVM.Width / _elementVM.Height;
                            }
                        }

                        // If no adorner layer is found, no adorner is created and the next move
                        // tries again.
                        layer.Add(_rectSelectionAdorner);
                    }
                }
                else
                {
                    _rectSelectionAdorner.SelectionView.UpdateSelectedRect(position);
                }
            }
            else
            {
                OnMouseUp();
            }
        }

        /// <summary>
        /// The element follows the rectangle's position, but width and height change only where the
        /// view model allows it.
        /// </summary>
        void SelectionView_SelectedRectChanged(object sender, Rect newRect)
        {
            _elementVM.Left = newRect.Left;
            _elementVM.Top = newRect.Top;
            if (_elementVM.CanUpdateWidth)
            {
                _elementVM.Width = newRect.Width;
            }
            if (_elementVM.CanUpdateHeight)
            {
                _elementVM.Height = newRect.Height;
            }
        }

        DocumentElementViewModel _elementVM;
        bool _IsTubeSeries;
        double _lastMaxX;

        static Point _mouseDownPoint;
        const double MinStartRectSelectLength = 2;

        RectSelectionAdorner _rectSelectionAdorner;

        public override void Dispose()
        {
            base.Dispose();

            // Only an image view model that was never inserted is disposed here; an inserted one
            // was added to its parent during the left press.
            if ((!IsInserted) && (_elementVM is ImageViewModel))
            {
                (_elementVM as ImageViewModel).Dispose();
            }
        }

        /// <summary>
        /// 析构方法
        /// </summary>
        ~InsertElementAction()
        {
        }
    }
}
