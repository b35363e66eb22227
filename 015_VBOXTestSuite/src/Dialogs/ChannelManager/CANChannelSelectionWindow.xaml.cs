/*
 * Code-behind for the selection dialog: once loaded, it hands the view model's tree and counts to
 * the explorer control named exp. It also registers a callback so later count changes from the
 * view model reach that control.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.SessionManager;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs.ChannelManager;

public partial class CANChannelSelectionWindow
{
    public CANChannelSelectionWindow()
    {
        InitializeComponent();
        Loaded += OnCANChannelSelectionWindowLoaded;
    }

    private void OnCANChannelSelectionWindowLoaded(object sender, RoutedEventArgs e)
    {
        // The DataContext must already be a CANChannelSelectionViewModel when Loaded fires.
        var dataContext = DataContext as CANChannelSelectionViewModel;
        exp.MessageData = dataContext.Root;
        exp.CurrentSignalCount = dataContext.CurrentSignalCount;
        exp.MaximumSignalCount = dataContext.MaximumSignalCount;
        // From here on, each SignalSelectionMade call updates exp through
        // ChangeCurrentSignalCount.
        dataContext.ChangeCurrentSignalCountMethod = ChangeCurrentSignalCount;
    }

    private void ChangeCurrentSignalCount(int currentSignalCount)
    {
        exp.CurrentSignalCount = currentSignalCount;
    }
}
