namespace Melmevo.WPF.Controls
{
    /// <summary>A point of a lane or path drawn by the File Processor's plug-ins: no time of its own.</summary>
    public partial struct DrawingBoardPolylinePoint
    {
        public DrawingBoardPolylinePoint(LatLongAndXY point)
            : this(point, default(InterpolatableTime))
        {
        }
    }
}
