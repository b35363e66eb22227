/*
 * A map-backed simulation model that adds a base-map choice kept in user settings, two remembered
 * selections and a developer-mode flag held only in memory. Each setter returns early when the
 * value is unchanged, so OnPropertyChanged fires only on a real change. ResetMapModel runs the
 * base reset first and then applies the configured default map provider. Only when resetting from
 * a file does it also apply the default position and zoom.
 */
using System.Windows;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.Core.MindTouch;
using Melmevo.Core.Updater;
using Melmevo.Core.Updater;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Core;
using Melmevo.Web;

internal sealed class SimulationMapModel : Melmevo.SatGen.Core.SimulationModel
{
    private Dynamics previouslySelectedDynamics;

    private GravitationalModel previouslySelectedAltitudeDatum;

    private bool developerModeEnabled;

    public SimulationMapModel(IMapModel mapModel) : base(mapModel)
    {
    }

    public WorldBaseMapType WorldBaseMap
    {
        // The setting is stored as an int and cast back here, so any stored number comes back as
        // that number cast to WorldBaseMapType.
        get => (WorldBaseMapType)Melmevo.SatGen.Properties.Settings.Default.WorldBaseMap;
        set
        {
            // Comparing against the stored setting rather than a field skips both the disk write
            // and the notification when the choice has not changed.
            if (value == (WorldBaseMapType)Melmevo.SatGen.Properties.Settings.Default.WorldBaseMap)
            {
                return;
            }

            Melmevo.SatGen.Properties.Settings.Default.WorldBaseMap = (int)value;
            // Saved straight away, so the choice survives a restart without any separate save
            // step.
            Melmevo.SatGen.Properties.Settings.Default.Save();
            this.OnPropertyChanged(nameof(this.WorldBaseMap), false);
        }
    }

    public Dynamics PreviouslySelectedDynamics
    {
        get => this.previouslySelectedDynamics;
        set
        {
            if (value == this.previouslySelectedDynamics)
            {
                return;
            }

            this.previouslySelectedDynamics = value;
            this.OnPropertyChanged(nameof(this.PreviouslySelectedDynamics), false);
        }
    }

    public GravitationalModel PreviouslySelectedAltitudeDatum
    {
        get => this.previouslySelectedAltitudeDatum;
        set
        {
            if (value == this.previouslySelectedAltitudeDatum)
            {
                return;
            }

            this.previouslySelectedAltitudeDatum = value;
            this.OnPropertyChanged(nameof(this.PreviouslySelectedAltitudeDatum), false);
        }
    }

    public bool DeveloperModeEnabled
    {
        get => this.developerModeEnabled;
        set
        {
            if (value == this.developerModeEnabled)
            {
                return;
            }

            this.developerModeEnabled = value;
            this.OnPropertyChanged(nameof(this.DeveloperModeEnabled), false);
        }
    }

    protected override void ResetMapModel(bool fromFile = false)
    {
        base.ResetMapModel(fromFile);
        // This is set after the base reset so that whatever provider the base left is replaced by
        // the configured default.
        this.EditedMapModel.MapProvider = Melmevo.SatGen.ViewModelLocator.Settings.DefaultMapProvider;

        // When fromFile is false, location and zoom are left as the base reset set them.
        if (fromFile)
        {
            this.EditedMapModel.CurrentLocation = Melmevo.SatGen.ViewModelLocator.Settings.DefaultMapPosition;
            this.EditedMapModel.Zoom = Melmevo.SatGen.ViewModelLocator.Settings.DefaultMapZoom;
        }
    }
}
