namespace Melmevo.SetupUI.VBoxII_SXSL
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The editor of a display module (MFD) in the modules control; the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class MfdControl : UserControl
    {
        public MfdControl()
        {
            this.InitializeComponent();
        }
    }
}
