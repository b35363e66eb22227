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
    /// Interaction logic for ScriptEditorView.xaml
    /// </summary>
    public partial class ScriptEditorView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEditorView"/> class.
        /// </summary>
        public ScriptEditorView()
        {
            this.InitializeComponent();
        }

        #region Event Handlers
        /// <summary>
        /// Clearing the selection raises SelectionChanged again with nothing selected, so this
        /// handler runs a second time and does nothing more. Senders that are not a ListBox are
        /// ignored.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If an item has been selected in the list, the selection is cleared.
            if (sender is ListBox list)
            {
                list.UnselectAll();
            }
        }
        #endregion Event Handlers
    }
}
