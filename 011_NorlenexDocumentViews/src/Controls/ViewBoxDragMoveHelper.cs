using Avalonia.Controls;
using Avalonia.Input;
using norlenex.util;

namespace Norlenex.Document.Views.Controls
{
    /// <summary>
    /// Pans the editor's view box inside its canvas with the middle button (left presses belong to
    /// the elements). A box larger than the canvas can move until its edges meet the canvas's
    /// edges; a smaller one stays inside.
    /// </summary>
    public class ViewBoxDragMoveHelper : DragMoveHelper
    {
        public ViewBoxDragMoveHelper(CustomViewBox viewBox) : base(viewBox)
        {
        }

        protected override bool CanDragMove(PointerEventArgs e)
        {
            return ActivePanMode == DragPanMode.MiddleButton;
        }

        private double FreeWidth => (Element.Parent as Control)?.Bounds.Width - Element.Bounds.Width ?? 0;

        private double FreeHeight => (Element.Parent as Control)?.Bounds.Height - Element.Bounds.Height ?? 0;

        protected override double GetMinLeft() => System.Math.Min(0, FreeWidth);

        protected override double GetMaxLeft() => System.Math.Max(0, FreeWidth);

        protected override double GetMinTop() => System.Math.Min(0, FreeHeight);

        protected override double GetMaxTop() => System.Math.Max(0, FreeHeight);
    }
}
