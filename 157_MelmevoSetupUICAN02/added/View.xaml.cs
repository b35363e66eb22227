namespace Melmevo.SetupUI.CAN02
{
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// The CAN02 module's set-up view (module 153, unit type 9008). The view is not in the tree: this is its plainest form, exported for the module's
    /// unit type so that ModuleSetup.View finds it.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 9008 })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            this.InitializeComponent();
        }
    }
}
