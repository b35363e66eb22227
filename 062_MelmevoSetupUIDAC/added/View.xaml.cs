namespace Melmevo.SetupUI.DAC
{
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The DAC module's set-up view (module 088, unit type 0x2630). The view is not in the tree: this is its plainest form, exported for the module's
    /// unit type so that ModuleSetup.View finds it.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 0x2630 })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
