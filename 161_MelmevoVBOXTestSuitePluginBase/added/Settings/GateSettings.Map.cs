using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>The gate as the map draws it: its two ends by lat/long (and local place) and its name.</summary>
    public partial class GateSettings
    {
        public LatLongAndXY GateLocationMarkerIndex => new LatLongAndXY(FirstPoint, StartPoint);

        public LatLongAndXY GateLocationMarkerPoint => new LatLongAndXY(SecondPoint, EndPoint);

        public string GateName => Caption;
    }
}
