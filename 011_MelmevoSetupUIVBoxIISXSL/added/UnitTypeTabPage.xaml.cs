namespace Melmevo.SetupUI.VBoxII_SXSL
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A unit type's tab in the modules control: its modules' tabs, or one editor without tabs (TablessControl); the view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class UnitTypeTabPage : UserControl
    {
        public UnitTypeTabPage()
        {
            this.InitializeComponent();
        }

        /// <summary>The unit type's name shown on the page.</summary>
        public string Title { get; set; }
    }
}
