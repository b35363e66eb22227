/*
 * Signal editor view whose behaviour is inherited from DataSignalControlBase; the constructor only
 * loads its markup.
 */
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.DataSource.Input;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.CAN.Composite.LegacyCanSignal;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    /// <summary>
    /// Interaction logic for StackedSignalEditor.xaml
    /// </summary>
    public partial class StackedSignalEditor : DataSignalControlBase
    {
        public StackedSignalEditor()
        {
            InitializeComponent();
        }
    }
}
