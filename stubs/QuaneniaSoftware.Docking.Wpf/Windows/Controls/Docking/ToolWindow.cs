// Stand-in for the QuaneniaSoftware.Docking.Wpf library (QuaneniaSoftware.Windows.Controls.Docking): a tool pane that can
// be docked, floated or closed. The stand-in shows its content in place; docking only records the state.
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Docking
{
    public class ToolWindow : HeaderedContentControl
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register(nameof(State), typeof(DockingWindowState), typeof(ToolWindow), new PropertyMetadata(DockingWindowState.Floating));

        public DockingWindowState State
        {
            get => (DockingWindowState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public bool IsActive { get; private set; }

        public void Dock()
        {
            State = DockingWindowState.Docked;
            Visibility = Visibility.Visible;
        }

        public void Activate(bool focus)
        {
            IsActive = true;
            Visibility = Visibility.Visible;
            if (focus)
            {
                Focus();
            }
        }
    }
}
