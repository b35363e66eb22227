/*
 * Declares, inside the partial DrawingBoard user control, a callback signature for a finished
 * polygon and the set of modes that decide what a left mouse drag on the board does.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Geodetics;
using Melmevo.MathsChannel;
using Melmevo.UnitConverter;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    public partial class DrawingBoard : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The points are local tangent plane offsets, so a handler needs the geodetic reference to
        /// place them on the globe.
        /// </summary>
        public delegate void PolygonDrawn(List<LocalTangentPlane> points, Geodetic reference);

        public enum eLeftMouseMode
        {
            None = 0,
            BoxZoom = 1,
            Pan = 2,
            DrawRectangle = 3,
            Measure = 4,
            // The map area's delete mode (leaving it clears the measurements); a drag does nothing.
            Delete = 5,
        }
    }
}
