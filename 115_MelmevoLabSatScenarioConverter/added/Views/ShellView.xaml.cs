namespace Melmevo.LabSatScenarioConverter.Views
{
    /// <summary>
    /// The main window; the bootstrapper binds its named buttons to the view model's methods.
    /// </summary>
    public partial class ShellView
    {
        public ShellView()
        {
            this.InitializeComponent();
        }
    }
}
