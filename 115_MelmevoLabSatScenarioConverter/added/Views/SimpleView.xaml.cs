namespace Melmevo.LabSatScenarioConverter.Views
{
    /// <summary>
    /// The progress window of a command-line conversion.
    /// </summary>
    public partial class SimpleView
    {
        public SimpleView()
        {
            this.InitializeComponent();
        }
    }
}
