/*
 * Code-behind whose only logic is loading the view's XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using VBOXTestSuite.Properties;
namespace VBOXTestSuite.Dialogs.ChannelManager;

/// <summary>
/// Interaction logic for CanDataMapperView1.xaml
/// </summary>
public partial class CanDataMapperView1
{
    #region Constructor

    public CanDataMapperView1()
    {
        InitializeComponent();
    }

    #endregion Constructor
}
