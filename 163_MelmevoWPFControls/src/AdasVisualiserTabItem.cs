namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Diagram is zero, so it is the enum's default value.
    /// </summary>
    public enum AdasVisualiserTabItem
    {
        Diagram,
        LiveData,

        // the VBOX 4 setup UI's (098) names: new tabs
        Configuration,
        Visualiser,
        PlotAdas,
        AdasViewer,
        TargetSettings
    }
}
