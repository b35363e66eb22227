namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for LogConditionLine.xaml
    /// </summary>
    public partial class LogConditionLine
    {
        /// <summary>
        /// Builds one condition line from its XAML; bindings are declared there.
        /// </summary>
        public LogConditionLine()
        {
            InitializeComponent();
        }
    }
}
