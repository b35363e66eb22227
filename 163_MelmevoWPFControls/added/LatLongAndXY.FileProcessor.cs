using Melmevo.Geodetics;

namespace Melmevo.WPF.Controls
{
    /// <summary>A point known only in the local plane, as the File Processor plug-ins name it.</summary>
    public partial struct LatLongAndXY
    {
        public LatLongAndXY(LocalTangentPlane? localTangentPlane)
            : this(null, localTangentPlane)
        {
        }
    }
}
