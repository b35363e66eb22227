namespace Melmevo.SetupUI.VBoxII_SXSL
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The channel table editor of a module (or of the standard, internal A/D or VCI channels) in the modules control: a table of its channels. The view is not in the tree, so this is its plainest form.
    /// </summary>
    public partial class ChannelTable : UserControl
    {
        public ChannelTable()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty EditedModuleProperty = DependencyProperty.Register("EditedModule", typeof(object), typeof(ChannelTable));

        /// <summary>The module or channel set whose channels the table shows.</summary>
        public object EditedModule
        {
            get => this.GetValue(EditedModuleProperty);
            set => this.SetValue(EditedModuleProperty, value);
        }
    }
}
