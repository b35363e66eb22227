/*
 * Code-behind for a WPF user control named Setting; its constructor only loads the control's
 * XAML-defined content through InitializeComponent.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    /// <summary>
    /// Interaction logic for Setting
    /// </summary>
    public partial class Setting : UserControl
    {
        public Setting()
        {
            this.InitializeComponent();
        }
    }
}
