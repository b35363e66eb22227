/*
 * Code-behind for an internal ribbon group whose contents and bindings come from its XAML; the
 * constructor only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for DynamicColumnRibbonGroup.xaml
    /// </summary>
    internal partial class DynamicColumnRibbonGroup : RibbonGroup
    {
        public DynamicColumnRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
