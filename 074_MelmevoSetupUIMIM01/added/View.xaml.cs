namespace Melmevo.SetupUI.MIM01
{
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The MIM01 module's set-up view (module 156, unit type 0x28AA). The view is not in the tree: this is its plainest form, exported for the module's
    /// unit type so that ModuleSetup.View finds it.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 0x28AA })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
