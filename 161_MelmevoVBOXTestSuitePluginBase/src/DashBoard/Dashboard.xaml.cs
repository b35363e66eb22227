/*
 * Keeps the dashboard view and the DashBoardVM of its PluginViewModelBase data context in step.
 * Visibility, layout changes and mouse-wheel zoom are forwarded to that view model, and the menu
 * handlers export the control as an image. When the control loads with no persisted layout and no
 * data types yet, the default layout is built. When the panel loads after a persisted layout or a
 * new data context, the panel's data types are copied back into the view model instead.
 */
using System.Windows;
using System.Windows.Input;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase.CustomWPFControl.Dashboard;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.Digital;
using Melmevo.WPF.Controls.GaugeControls;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard;

/// <summary>
/// Interaction logic for Dashboard.xaml
/// </summary>
public partial class DashBoard
{
    /// <summary>
    /// Set when a different PluginViewModelBase arrives. panel_Loaded reads it and clears it.
    /// </summary>
    private bool dataContextChangedBeforeLoading;
    /// <summary>
    /// Last view model seen, so assigning the same instance again does not set the flag a second
    /// time.
    /// </summary>
    private PluginViewModelBase previousDataContext;

    public DashBoard()
    {
        InitializeComponent();
        IsVisibleChanged += DashBoard_IsVisibleChanged;
        DataContextChanged += DashBoard_DataContextChanged;
    }

    private void DashBoard_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var dashboardVM = DataContext as PluginViewModelBase;
        // Null contexts and contexts of other types are ignored and leave both fields unchanged.
        if (dashboardVM != null && previousDataContext != dashboardVM)
        {
            previousDataContext = dashboardVM;
            dataContextChangedBeforeLoading = true;
        }
    }

    private void DashBoard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext != null)
        {
            ((PluginViewModelBase)DataContext).DashBoardVM.Visible = (bool)e.NewValue;
        }
    }


    private void DashBoard_OnLoaded(object sender, RoutedEventArgs e)
    {
        var dashboardVM = DataContext as PluginViewModelBase;
        if (dashboardVM != null)
        {
            // The default layout is built only when nothing was restored from persistence and no
            // data types exist yet.
            if (!dashboardVM.DashBoardVM.LoadedFromPersistence && dashboardVM.DashBoardVM.DashBoardDataTypes == null)
            {
                dashboardVM.DashBoardVM.ResetLayoutCommand.Execute(null);
            }
        }
    }

    private void panel_LayoutChanged(object sender, EventArgs e)
    {
        if (DataContext != null)
        {
            ((PluginViewModelBase)DataContext).DashBoardVM.LayoutChanged();
        }
    }

    /// <summary>
    /// Any mouse press inside the control, including on child elements, gives the control keyboard
    /// focus.
    /// </summary>
    private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        Focus();
    }

    private void SaveAsImage_Click(object sender, RoutedEventArgs e)
    {
        CommonFunctions.Instance.SaveImageFile(this, "Dashboard");
    }

    private void CopyImage_Click(object sender, RoutedEventArgs e)
    {
        CommonFunctions.Instance.CopyImage(this);
    }

    private void panel_Loaded(object sender, RoutedEventArgs e)
    {
        var dashboardVM = DataContext as PluginViewModelBase;
        if (dashboardVM != null)
        {
            // The panel is the source of truth here, so its data types are assigned first.
            // SetSmoothLevelsFromDashboard runs after that assignment.
            if (dashboardVM.DashBoardVM.LoadedFromPersistence || dataContextChangedBeforeLoading)
            {
                dashboardVM.DashBoardVM.DashBoardDataTypes = this.panel.DashBoardDataTypes;
                dashboardVM.DashBoardVM.SetSmoothLevelsFromDashboard();
            }
        }

        // Cleared in every case, so later panel loads copy nothing unless the data context changes
        // again.
        dataContextChangedBeforeLoading = false;
    }

    private void OnlinePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Reuses the size handler with null arguments, since that handler reads only the mainGrid
        // state.
        OnlinePanel_SizeChanged(sender, null);
    }

    private void OnlinePanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var viewModel = panel.DataContext as DashBoardViewModel;
        if (viewModel != null)
        {
            // For example, a visible mainGrid 240 wide gives an additional size of (240, 0), and a
            // hidden one gives (0, 0). The height is always 0.
            if (mainGrid.IsVisible)
            {
                viewModel.OnlineControlAdditionalSize = new Size(mainGrid.ActualWidth, 0);
            }
            else
            {
                viewModel.OnlineControlAdditionalSize = new Size(0, 0);
            }
        }
    }

    private void panel_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        var viewModel = panel.DataContext as DashBoardViewModel;
        // A positive delta zooms in, a negative one zooms out and zero does nothing. Each runs
        // only if the panel's DataContext is a DashBoardViewModel and the command can execute.
        if (e.Delta > 0)
        {
            if (viewModel?.ZoomInCommand.CanExecute(null) == true)
            {
                viewModel.ZoomInCommand.Execute(null);
            }
        }
        else if (e.Delta < 0)
        {
            if (viewModel?.ZoomOutCommand.CanExecute(null) == true)
            {
                viewModel.ZoomOutCommand.Execute(null);
            }
        }
    }

}
