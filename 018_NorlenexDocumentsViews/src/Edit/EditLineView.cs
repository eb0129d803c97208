/*
 * Renders a Shape whose outline is the PathData geometry, repainting when PathData changes. The
 * view-model constructor copies geometry, Canvas position and size once; it does not bind them, so
 * later view-model changes are not reflected.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Norlenex.Documents.Views.Edit.ViewModels;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.Edit
{
    public class EditLineView: Shape
    {
        public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register("PathData", typeof(Geometry), typeof(EditLineView), new PropertyMetadata(null, OnPathDataChanged));

        public EditLineView()
            : base()
        {

        }

        public EditLineView(EditLineViewModel editLineViewModel)
            : base()
        {
            this.EditLineViewModel = editLineViewModel;
            this.PathData = editLineViewModel.PathData;
            Canvas.SetLeft(this, editLineViewModel.Left);
            Canvas.SetTop(this, editLineViewModel.Top);
            this.Width = editLineViewModel.Width;
            this.Height = editLineViewModel.Height;
            this.Cursor = CursorFactory.GetCursor("Pen+");
        }

        public EditLineViewModel EditLineViewModel { get; protected set; }

        public Geometry PathData
        {
            get { return (Geometry)GetValue(PathDataProperty); }
            set { SetCurrentValue(PathDataProperty, value); }
        }

        /// <summary>
        /// Forces a re-render so the new geometry is drawn.
        /// </summary>
        private static void OnPathDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as EditLineView).InvalidateVisual();
        }

        /// <summary>
        /// Disabling the layout clip lets strokes that reach past Width and Height stay visible.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        protected override Geometry DefiningGeometry
        {
            get { return PathData; }
        }
    }
}
