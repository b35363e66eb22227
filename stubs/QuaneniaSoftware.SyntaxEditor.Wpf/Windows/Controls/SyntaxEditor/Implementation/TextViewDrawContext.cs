// Stand-in for the QuaneniaSoftware SyntaxEditor's TextViewDrawContext: the drawing surface handed to margins and glyphs,
// over a WPF drawing context.
using System.Windows;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Controls.Rendering;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    public class TextViewDrawContext
    {
        private readonly DrawingContext drawingContext;

        public TextViewDrawContext(DrawingContext drawingContext)
        {
            this.drawingContext = drawingContext;
        }

        public void FillEllipse(Rect bounds, Color color)
        {
            this.drawingContext.DrawEllipse(new SolidColorBrush(color), null, new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2), bounds.Width / 2, bounds.Height / 2);
        }

        public void DrawLine(Point start, Point end, Color color, LineKind kind, float thickness)
        {
            var pen = new Pen(new SolidColorBrush(color), thickness);
            if (kind == LineKind.Dash)
            {
                pen.DashStyle = DashStyles.Dash;
            }
            else if (kind == LineKind.Dot)
            {
                pen.DashStyle = DashStyles.Dot;
            }

            this.drawingContext.DrawLine(pen, start, end);
        }
    }
}
