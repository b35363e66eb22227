/*
 * Loads its markup and adds no behavior of its own; everything it displays comes from its XAML and
 * the data context it receives.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.SatGen.Properties;
using Melmevo.SatGen;
using Melmevo.Geodetics;
using Melmevo.Core;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Melmevo.SatGen.Core;
using Melmevo.MapsLibrary;
using Melmevo.Maths;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using Melmevo.MapsLibrary;
using System.Runtime.CompilerServices;
using Melmevo.DataTypes;
using Infralution.Localization.Wpf;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for WaypointOverviewView.xaml
    /// </summary>
    public partial class WaypointOverviewView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML; no properties or handlers are set in code.
        /// </summary>
        public WaypointOverviewView()
        {
            InitializeComponent();
        }
    }
}
