namespace Melmevo.SetupUI.VBoxII_SXSL
{
    using System.Windows.Controls;

    /// <summary>
    /// The editor the modules control gives a VBOX Manager (unit type 30); the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class VBoxManagerControl : UserControl
    {
        public VBoxManagerControl()
        {
            this.InitializeComponent();
        }
    }
}
