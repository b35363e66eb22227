using Melmevo.SatGen;
using Properties = Melmevo.SatGen.Properties;

/// <summary>
/// The RF mode and the real-time map's follow settings, each kept in the user settings like the others.
/// </summary>
internal partial class AppSettings
{
    public RFMode RFMode
    {
        get
        {
            return (RFMode)Properties.Settings.Default.RFMode;
        }
        set
        {
            Properties.Settings.Default.RFMode = (int)value;
            this.OnPropertyChanged(nameof(RFMode));
        }
    }

    public bool CenterOnCurrentLocation
    {
        get
        {
            return Properties.Settings.Default.CenterOnCurrentLocation;
        }
        set
        {
            Properties.Settings.Default.CenterOnCurrentLocation = value;
            this.OnPropertyChanged(nameof(CenterOnCurrentLocation));
        }
    }

    public bool MapZoomToCurrentLocation
    {
        get
        {
            return Properties.Settings.Default.MapZoomToCurrentLocation;
        }
        set
        {
            Properties.Settings.Default.MapZoomToCurrentLocation = value;
            this.OnPropertyChanged(nameof(MapZoomToCurrentLocation));
        }
    }
}
