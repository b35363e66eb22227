using System.Windows.Media;
using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>The File Processor plug-ins' marker point: shown wherever it lies.</summary>
    public partial class DrawingBoardPoint
    {
        public DrawingBoardPoint(string description, LocalTangentPlane? location, Geodetic reference, Brush colour, double size)
            : this(description, location, reference, colour, size, false)
        {
        }
    }
}
