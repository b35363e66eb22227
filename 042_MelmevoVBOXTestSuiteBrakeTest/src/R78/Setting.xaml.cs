/*
 * Code-behind for the R78 settings view, a WPF user control whose content is defined in its XAML.
 */
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.Maths.Win;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        public Setting()
        {
            // Builds the XAML-defined controls; they exist only after this call.
            InitializeComponent();
        }
    }
}
