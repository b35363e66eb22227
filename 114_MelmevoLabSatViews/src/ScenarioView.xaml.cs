namespace Melmevo.LabSat.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using Melmevo.LabSat.ViewModels;

    /// <summary>
    /// Interaction logic for ScenarioView
    /// </summary>
    public partial class ScenarioView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioView"/> class.
        /// </summary>
        public ScenarioView()
        {
            // Loads the XAML and creates the button named Ok, which Caliburn.Micro binds by name
            // to the view-model's Ok action.
            this.InitializeComponent();
        }
    }
}
