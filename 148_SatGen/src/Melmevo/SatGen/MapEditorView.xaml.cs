using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Infralution.Localization.Wpf;
using Melmevo.MapsLibrary;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.MapsLibrary;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.SatGen;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for MapEditorView.xaml
    /// </summary>
    public partial class MapEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapEditorView"/> class.
        /// </summary>
        public MapEditorView()
        {
            this.InitializeComponent();
        }
    }
}
