/*
 * Traces the outline of an image at the point the user clicks and adds that outline as a carved
 * SVG element placed over the image. OnStart deselects every item, listens for presses only on
 * image items and disables hit testing on all other items; OnExit undoes this. A press converts
 * the click from display coordinates to bitmap coordinates. The trace then runs on a background
 * task, and the resulting geometry is scaled back and the element is added on the UI thread.
 * _isBuildingOutline ignores further presses while a trace runs, and the finally block always
 * restores the cursor and exits, so each action performs at most one trace.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;

using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Document.Views.VectorElements;
using Norlenex.Document.Views.ViewModels.Paths;

using norlenex.Util;
using Norlenex.Documents.Elements.Paths;

namespace Norlenex.Document.Views.ViewModels.Commands
{
    public class GetImageOutlineAction : EditAction
    {
        /// <summary>
        /// Set when a trace starts and cleared by the task, either on the UI thread after the
        /// element is added or in the finally block; while it is set, presses do nothing.
        /// </summary>
        bool _isBuildingOutline;

        public GetImageOutlineAction(DocumentEditor editor) : base(editor)
        {

        }

        protected override void OnStart(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            foreach (var item in items)
            {
                item.IsSelected = false;
                if (item.DataContext is ImageViewModel)
                {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                    item.PointerPressed += Item_MouseLeftButtonDown;
                }
                else
                {
                    // Non-image items stop taking clicks so that a press can only reach an image.
                    item.IsHitTestVisible = false;
                }
            }
            base.OnStart(items, mirrorItems);
        }

        protected override void OnExit(List<DocumentElementEditContainer> items, List<ElementMirrorEditView> mirrorItems)
        {
            foreach (var item in items)
            {
                if (item.DataContext is ImageViewModel)
                {
                    item.PointerPressed -= Item_MouseLeftButtonDown;
                }
                // Every item becomes hit-testable again on exit, whether it was an image or not.
                item.IsHitTestVisible = true;
            }
            base.OnExit(items, mirrorItems);
        }

        void Item_MouseLeftButtonDown(object sender, PointerPressedEventArgs e)
        {
            if (_isBuildingOutline) return;
            // A press with Control held starts no trace.
            if ((e.KeyModifiers & KeyModifiers.Control) != 0)
            {
                return;
            }
            var container = sender as DocumentElementEditContainer;
            ImageViewModel imageVM = container.DataContext as ImageViewModel;
            Bitmap bitmapImage = imageVM.ImageSource;
            // The position is relative to the image container, so it is in the image's display
            // units.
            var point = e.GetPosition(container);
            StartBuildOutLine(bitmapImage, point, new Rect(imageVM.Left, imageVM.Top, imageVM.Width, imageVM.Height), imageVM.RotateAngle);
        }

        private void StartBuildOutLine(Bitmap bitmapImage, Point point, Rect imageDisplayRect, double rotateAngle)
        {
            _isBuildingOutline = true;
            this.Editor.Cursor = new Cursor(StandardCursorType.Wait);
            double pixelWidth = bitmapImage.Size.Width;
            double pixelHeight = bitmapImage.Size.Height;
            double displayWidth = imageDisplayRect.Width;
            double displayHeight = imageDisplayRect.Height;
            // The scales map display units to bitmap units. For example, a bitmap 800 wide shown
            // 200 wide gives scaleX 4, so a click at x 50 becomes 200.
            double scaleX = pixelWidth / displayWidth;
            double scaleY = pixelHeight / displayHeight;
            point = new Point(point.X * scaleX, point.Y * scaleY);
            var bitmap = bitmapImage;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var builder = new ImageOutLineBuilder(bitmap);
                    // The seed point is truncated to whole bitmap coordinates before tracing.
                    var pathLines = builder.GetOutLines(new Point((int)point.X, (int)point.Y));
                    if (pathLines != null && pathLines.Count > 0)
                    {
                        // The reciprocal scales bring the traced path back to display units. The
                        // geometry's rectangle is relative to the image, so the image's Left and
                        // Top are added to it next.
                        var geometryInfo = new PathGeometryBuilder() { MinFootPointDitance = 0.2 }.GetSmallestPathGeometry(pathLines, 1 / scaleX, 1 / scaleY);
                        var left = imageDisplayRect.Left + geometryInfo.Rect.Left;
                        var top = imageDisplayRect.Top + geometryInfo.Rect.Top;
                        var width = geometryInfo.Rect.Width;
                        var height = geometryInfo.Rect.Height;
                        var rect = new Rect(left, top, width, height);
                        var data = geometryInfo.ToString();
                        UIAction.Run(() =>
                            {
                                foreach (var view in this.GetItemViews())
                                {
                                    // If an SVG element already sits at exactly this display
                                    // rectangle, nothing is added and the reselection below is
                                    // skipped.
                                    if (view.DataContext is SVGViewModel && (view.DataContext as SVGViewModel).DisplayRect == rect)
                                    {
                                        return;
                                    }
                                }
                                var element = new SVGElement()
                                {
                                    Left = left,
                                    Top = top,
                                    Width = width,
                                    Height = height,
                                    Data = data,
                                    RotateAngle = rotateAngle
                                };
                                // Unlike the free pen, this element is marked both as a carving
                                // path and as carved.
                                element.IsCarvingPath = true;
                                element.IsCarve = true;

                                if (this.Editor.AddCommand != null)
                                {
                                    this.Editor.AddCommand.Execute(element);
                                }

                                // After the add, deselection is applied again and hit testing is
                                // disabled on non-image views, including the view of the new
                                // element.
                                foreach (DocumentElementEditContainer item in this.GetItemViews())
                                {
                                    item.IsSelected = false;
                                    if (!(item.DataContext is ImageViewModel))
                                    {
                                        item.IsHitTestVisible = false;
                                    }
                                }
                                _isBuildingOutline = false;
                            }
                        );
                        // Returning from inside try still runs the finally block, which exits the
                        // action.
                        return;
                    }
                }
                catch (Exception exc)
                {
                    // Failures are only logged; the finally block still resets the cursor and
                    // exits.
                    Log.Error($"Error: {exc}");
                }
                finally
                {
                    // Runs whether the trace succeeded, found no lines or threw an exception, so
                    // the action always ends after one attempt.
                    _isBuildingOutline = false;
                    UIAction.Run(() =>
                        {
                            this.Editor.Cursor = this.DefaultCursor;
                            Exit();
                        }
                    );
                }
            });
        }
    }
}
