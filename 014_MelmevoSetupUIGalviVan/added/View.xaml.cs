namespace Melmevo.SetupUI.GalviVan
{
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The GalviVan's set-up view (module 117, unit types 0x5D00, 0x5D01). The view is not in the tree: this is its plainest form, exported for the module's
    /// unit types so that ModuleSetup.View finds it.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 0x5D00, 0x5D01 })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
