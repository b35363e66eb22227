namespace Melmevo.SetupUI.VBOX3i
{
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The VBOX3i's set-up view (module 108, unit types 0x3C30, 0x3C31, 0x3C32). The view is not in the tree: this is its plainest form, exported for the module's
    /// unit types so that ModuleSetup.View finds it.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 0x3C30, 0x3C31, 0x3C32 })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
