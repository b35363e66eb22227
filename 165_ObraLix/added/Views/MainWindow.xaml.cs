using System.Windows;

namespace ObraLix.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = Str.MainVM;
        }
    }
}
