using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// The CAN message explorer: the tree of files, messages and signals (<see cref="MessageData"/>),
    /// each with its check box, and the count of signals selected out of the most allowed.
    /// </summary>
    public class CanMessageExplorer : UserControl
    {
        public static readonly DependencyProperty MessageDataProperty =
            DependencyProperty.Register(nameof(MessageData), typeof(TreeNodeModel), typeof(CanMessageExplorer), new PropertyMetadata(null, OnMessageDataChanged));

        public static readonly DependencyProperty CurrentSignalCountProperty =
            DependencyProperty.Register(nameof(CurrentSignalCount), typeof(int), typeof(CanMessageExplorer), new PropertyMetadata(0, OnCountChanged));

        public static readonly DependencyProperty MaximumSignalCountProperty =
            DependencyProperty.Register(nameof(MaximumSignalCount), typeof(int), typeof(CanMessageExplorer), new PropertyMetadata(0, OnCountChanged));

        private readonly TreeView tree = new TreeView();
        private readonly TextBlock count = new TextBlock();

        public CanMessageExplorer()
        {
            var checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(TreeNodeModel.IsChecked)));
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(TreeNodeModel.Name)));
            this.tree.ItemTemplate = new HierarchicalDataTemplate(typeof(TreeNodeModel))
            {
                ItemsSource = new Binding(nameof(TreeNodeModel.Children)),
                VisualTree = checkBox
            };

            var panel = new DockPanel();
            DockPanel.SetDock(this.count, Dock.Bottom);
            panel.Children.Add(this.count);
            panel.Children.Add(this.tree);
            this.Content = panel;
        }

        public TreeNodeModel MessageData
        {
            get => (TreeNodeModel)GetValue(MessageDataProperty);
            set => SetValue(MessageDataProperty, value);
        }

        public int CurrentSignalCount
        {
            get => (int)GetValue(CurrentSignalCountProperty);
            set => SetValue(CurrentSignalCountProperty, value);
        }

        public int MaximumSignalCount
        {
            get => (int)GetValue(MaximumSignalCountProperty);
            set => SetValue(MaximumSignalCountProperty, value);
        }

        private static void OnMessageDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var explorer = (CanMessageExplorer)d;
            explorer.tree.ItemsSource = ((TreeNodeModel)e.NewValue)?.Children;
        }

        private static void OnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var explorer = (CanMessageExplorer)d;
            explorer.count.Text = explorer.CurrentSignalCount + " / " + explorer.MaximumSignalCount;
        }
    }
}
