using Melmevo.DataSource;
using Melmevo.Setup.ModulesContract;
using Melmevo.WPF.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace VDMSTouchCTS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Title = string.Format("{0} {1}.{2}.{3}", fileVersionInfo.ProductName, fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart);
            // the offline GalviVan set-up and its centreline view (nothing else creates them)
            this.Container.Content = new Vdms().View;
        }
    }
}
