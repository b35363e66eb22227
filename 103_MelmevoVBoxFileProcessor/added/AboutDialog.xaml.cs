namespace VBOXFileProcessor
{
    using System.Windows;

    /// <summary>
    /// The about box (AboutDialogViewModel): program version and the plug-ins with their licences.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            this.InitializeComponent();
        }
    }
}
