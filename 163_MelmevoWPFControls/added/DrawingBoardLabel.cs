using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The caption of a movable shape on the drawing board. Dragging it with the left mouse button
    /// moves the shape's label point; while dragged it is the board's MovingLabel.
    /// </summary>
    public class DrawingBoardLabel : Border
    {
        private readonly DrawingBoard board;
        private Point? dragStart;

        public DrawingBoardLabel(DrawingBoard board, IMapObject underlyingShape, bool directlyMovable = false)
        {
            this.board = board;
            UnderlyingShape = underlyingShape;
            DirectlyMovable = directlyMovable;
            Child = new TextBlock { Text = underlyingShape.Caption };
            Cursor = Cursors.SizeAll;
            Canvas.SetLeft(this, underlyingShape.LabelPointOnCanvas.X);
            Canvas.SetTop(this, underlyingShape.LabelPointOnCanvas.Y);
        }

        public IMapObject UnderlyingShape { get; set; }

        /// <summary>Whether this label belongs to a point that is itself moved with its label.</summary>
        public bool DirectlyMovable { get; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(board);
            board.MovingLabel = this;
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragStart == null)
            {
                return;
            }

            Point now = e.GetPosition(board);
            Vector delta = now - dragStart.Value;
            dragStart = now;
            UnderlyingShape.LabelPointOnCanvas += delta;
            Canvas.SetLeft(this, UnderlyingShape.LabelPointOnCanvas.X);
            Canvas.SetTop(this, UnderlyingShape.LabelPointOnCanvas.Y);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            dragStart = null;
            ReleaseMouseCapture();
            board.MovingLabel = null;
        }
    }
}
