/*
 * Shape that draws a straight segment across its own box, placed on a Canvas from an
 * EditLineViewModel. The constructor copies path data, position and size once, with no bindings,
 * so later view model changes are not followed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Media;
using Norlenex.Document.Views;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Document.Views.Edit
{
    public class EditLineView : Shape
    {
        #region PathData
        public static readonly StyledProperty<Geometry> PathDataProperty =
            AvaloniaProperty.Register<EditLineView, Geometry>("PathData", null, false, BindingMode.OneWay, null, null, default);
        public Geometry PathData
        {
            get => GetValue<Geometry>(PathDataProperty);
            set
            {
                SetCurrentValue<Geometry>(PathDataProperty, value);
                this.InvalidateVisual();
            }
        }
        #endregion

        public EditLineView()
        {

        }

        public EditLineView(EditLineViewModel editLineViewModel) : this()
        {
            EditLineViewModel = editLineViewModel;
            this.PathData = editLineViewModel.PathData;
            Canvas.SetLeft(this, editLineViewModel.Left);
            Canvas.SetTop(this, editLineViewModel.Top);
            this.Width = editLineViewModel.Width;
            this.Height = editLineViewModel.Height;
        }

        public EditLineViewModel EditLineViewModel { get; protected set; }

        protected Geometry DefiningGeometry => PathData;

        /// <summary>
        /// The drawn geometry runs from the top-left corner to (Width, Height); a 50 by 20 view
        /// gives a segment from (0, 0) to (50, 20). PathData is exposed through DefiningGeometry.
        /// </summary>
        protected override Avalonia.Media.Geometry CreateDefiningGeometry()
        {
            return new LineGeometry(new Point(0, 0), new Point(Width, Height));
        }

    }
}
