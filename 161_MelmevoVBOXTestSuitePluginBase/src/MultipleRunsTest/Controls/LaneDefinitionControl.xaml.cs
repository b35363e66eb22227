/*
 * Switches a lane-definition view between a lane selection page and a lane survey page, shown one
 * at a time in PagePresenter, and driven by SurveyMode. Surveying a lane stores it in a static
 * field and sets SurveyMode, whose change callback rebinds the control to its data context and
 * builds the new page. A true SurveySaved runs the save logic, and a true CancelSurvey returns to
 * selection. Loaded, Unloaded and transition completion keep the static state and the refresh
 * routing in step with the page that is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.Core.Win;
using Melmevo.Libraries.Adas;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;

/// <summary>
/// Interaction logic for LaneDefinitionControl.xaml
/// </summary>
public partial class LaneDefinitionControl : UserControl
{
    /// <summary>
    /// Used to suppress the initial dependency property changes
    /// </summary>
    private static bool HasLoaded;

    /// <summary>
    /// Used to track which lane the survey object refers to
    /// </summary>
    private static Lane laneAwaitingSurvey;

    /// <summary>
    /// Subscribes to Loaded and Unloaded; both subscriptions stay for the control's lifetime, so a
    /// control reloaded after unloading rebuilds its page and resets its state.
    /// </summary>
    public LaneDefinitionControl()
    {
        this.LoadViewFromUri("/Melmevo.VBOXTestSuite.PluginBase;component/multiplerunstest/controls/lanedefinitioncontrol.xaml");
        Loaded += LaneDefinitionControlLoadedHandler;
        Unloaded += LaneDefinitionControlUnloadedHandler;
    }

    #region SurveyMode dependency property

    /// <summary>
    /// Defaults to false, which shows the selection page. Every change of value runs
    /// SurveyModeChanged, which replaces the page.
    /// </summary>
    public static readonly DependencyProperty SurveyModeProperty = DependencyProperty.Register("SurveyMode", typeof(bool), typeof(LaneDefinitionControl), new PropertyMetadata(false, SurveyModeChanged));

    public bool SurveyMode
    {
        get
        {
            return (bool)GetValue(SurveyModeProperty);
        }
        set
        {
            SetValue(SurveyModeProperty, value);
        }
    }

    #endregion

    #region SurveySaved dependency property

    /// <summary>
    /// Only a change to true while HasLoaded is set triggers the save. Values arriving through the
    /// binding made during Loaded are ignored.
    /// </summary>
    public static readonly DependencyProperty SurveySavedProperty = DependencyProperty.Register("SurveySaved", typeof(bool), typeof(LaneDefinitionControl), new PropertyMetadata(false, SurveySavedChanged));

    public bool SurveySaved
    {
        get
        {
            return (bool)GetValue(SurveySavedProperty);
        }
        set
        {
            SetValue(SurveySavedProperty, value);
        }
    }

    #endregion

    #region SurveyName dependency property

    /// <summary>
    /// Has no change callback. It is read only when the save runs, and it must be non-empty for the
    /// save to do anything.
    /// </summary>
    public static readonly DependencyProperty SurveyNameProperty = DependencyProperty.Register("SurveyName", typeof(string), typeof(LaneDefinitionControl));

    public string SurveyName
    {
        get
        {
            return (string)GetValue(SurveyNameProperty);
        }
        set
        {
            SetValue(SurveyNameProperty, value);
        }
    }

    #endregion

    #region CancelSurvey dependency property

    /// <summary>
    /// A change to true leaves survey mode and runs CancelSurveyCommand. LaneSurveyControl resets
    /// it to false once its page is shown, so a later cancel is again a change.
    /// </summary>
    public static readonly DependencyProperty CancelSurveyProperty = DependencyProperty.Register("CancelSurvey", typeof(bool), typeof(LaneDefinitionControl), new PropertyMetadata(false, CancelSurveyChanged));

    public bool CancelSurvey
    {
        get
        {
            return (bool)GetValue(CancelSurveyProperty);
        }
        set
        {
            SetValue(CancelSurveyProperty, value);
        }
    }

    #endregion

    #region CancelSurveyCommand dependency property

    public static readonly DependencyProperty CancelSurveyCommandProperty = DependencyProperty.Register("CancelSurveyCommand", typeof(MelmevoCommand), typeof(LaneDefinitionControl));

    public MelmevoCommand CancelSurveyCommand
    {
        get
        {
            return GetValue(CancelSurveyCommandProperty) as MelmevoCommand;
        }
        set
        {
            SetValue(CancelSurveyCommandProperty, value);
        }
    }

    #endregion

    #region SurveyLaneCommand command

    private MelmevoCommand surveyLaneCommand;
    /// <summary>
    /// Created lazily on first access, so bindings always receive the same instance.
    /// </summary>
    public MelmevoCommand SurveyLaneCommand => surveyLaneCommand ??= new MelmevoCommand(SurveyLaneCommandExecute, SurveyLaneCommandCanExecute);

    private bool SurveyLaneCommandCanExecute(object parameter)
    {
        // Blocks starting a second survey while one is already shown.
        return !SurveyMode;
    }

    public void SurveyLaneCommandExecute(object parameter)
    {
        // A parameter that is not a Lane is ignored, and SurveyMode stays unchanged.
        if (parameter is not Lane lane)
        {
            return;
        }

        // The lane is stored before SurveyMode changes, because the change builds the survey page
        // at once.
        laneAwaitingSurvey = lane;
        SurveyMode = true;
    }

    #endregion

    #region SurveySavedCommand command

    private MelmevoCommand surveySavedCommand;
    public MelmevoCommand SurveySavedCommand => surveySavedCommand ??= new MelmevoCommand(SurveySavedCommandExecute, SurveySavedCommandCanExecute);

    private bool SurveySavedCommandCanExecute(object parameter)
    {
        return true;
    }

    public void SurveySavedCommandExecute(object parameter)
    {
        // A null or empty name leaves the lane and the survey page unchanged.
        if (string.IsNullOrEmpty(SurveyName))
        {
            return;
        }

        laneAwaitingSurvey.Definition = null;
        laneAwaitingSurvey.FileFullName = string.Empty;
        // Assigning the empty string first means this assignment always goes from a different
        // value, even when the surveyed name matches the lane's previous file name.
        laneAwaitingSurvey.FileFullName = SurveyName;
        PagePresenter.DefaultDirection = QuaneniaSoftware.Windows.Media.Animation.TransitionDirection.Down;
        SurveyMode = false;
    }

    #endregion

    #region RefreshRequest handler

    /// <summary>
    /// Reassigned each time the selection page finishes its transition, and cleared on Unloaded.
    /// </summary>
    public System.EventHandler<System.EventArgs> RefreshRequest;

    #endregion

    private void LaneDefinitionControlLoadedHandler(object sender, RoutedEventArgs e)
    {
        // The event args are not used by the callback, so a default value is enough to rebind and
        // build the page that matches the current SurveyMode.
        SurveyModeChanged(sender as DependencyObject, default(DependencyPropertyChangedEventArgs));
        // Set only after the bindings above exist, so a true SurveySaved that arrives through them
        // does not trigger a save.
        HasLoaded = true;
    }

    private void LaneDefinitionControlUnloadedHandler(object sender, RoutedEventArgs e)
    {
        HasLoaded = false;
        // ClearValue also removes the bindings set in SurveyModeChanged. If SurveyMode was true,
        // clearing it fires the callback, which rebinds and shows the selection page again.
        ClearValue(SurveySavedProperty);
        ClearValue(SurveyModeProperty);
        ClearValue(CancelSurveyProperty);
        RefreshRequest = null;
    }


    private static void CancelSurveyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // Resetting to false does nothing here.
        if (!(bool)e.NewValue)
        {
            return;
        }

        if (dependencyObject is LaneDefinitionControl control)
        {
            control.PagePresenter.DefaultDirection = QuaneniaSoftware.Windows.Media.Animation.TransitionDirection.Up;
            control.SurveyMode = false;
            // Runs after SurveyMode is false, so the selection page is already being built when
            // the data context's command is executed.
            control.CancelSurveyCommand.Execute(null);
        }
    }

    private static void SurveySavedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // HasLoaded is static, so this check reads the loaded state set by whichever instance last
        // loaded or unloaded.
        if (!HasLoaded)
        {
            return;
        }
        if (!(bool)e.NewValue)
        {
            return;
        }

        if (dependencyObject is LaneDefinitionControl control)
        {
            control.SurveySavedCommand.Execute(null);
        }
    }

    private static void SurveyModeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is not LaneDefinitionControl control)
        {
            return;
        }

        // Rebinding on every call restores the bindings that ClearValue removed in the Unloaded
        // handler.
        control.SetBinding(SurveySavedProperty, new Binding("SurveySaved"));
        control.SetBinding(SurveyNameProperty, new Binding("SurveyName"));
        control.SetBinding(CancelSurveyProperty, new Binding("CancelSurvey") { Mode = BindingMode.TwoWay });
        control.SetBinding(CancelSurveyCommandProperty, new Binding("CancelSurveyCommand"));

        if (control.SurveyMode)
        {
            var content = new LaneSurveyControl();
            // TwoWay lets the survey page write a cancel request back to the data context, which
            // the control's own CancelSurvey binding then picks up.
            content.SetBinding(LaneSurveyControl.CancelSurveyProperty, new Binding("CancelSurvey") { Mode = BindingMode.TwoWay });
            control.PagePresenter.DefaultDirection = QuaneniaSoftware.Windows.Media.Animation.TransitionDirection.Down;
            control.PagePresenter.Content = content;
        }
        else
        {
            var content = new LaneSelectionControl();
            content.SetBinding(LaneSelectionControl.LanesProperty, new Binding("Lanes") { Mode = BindingMode.TwoWay });
            content.SetBinding(LaneSelectionControl.LanePolylinesProperty, new Binding("LanePolylines") { Mode = BindingMode.TwoWay });
            // The command comes from this control and not from the data context, so a lane picked
            // on the selection page starts the survey here.
            content.SetBinding(LaneSelectionControl.SurveyLaneCommandProperty, new Binding("SurveyLaneCommand") { Source = control });
            content.SetBinding(LaneSelectionControl.ExternalRefreshCommandProperty, new Binding("RefreshCommand") );
            control.PagePresenter.DefaultDirection = QuaneniaSoftware.Windows.Media.Animation.TransitionDirection.Up;
            control.PagePresenter.Content = content;
        }
    }

    private void PagePresenter_OnTransitionCompleted(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // The selection page receives refresh events only after its transition ends. It is also
        // asked to refresh the most recently surveyed lane, which is null before any survey.
        if (PagePresenter.Content is LaneSelectionControl content)
        {
            // Route refresh events to the page now shown
            RefreshRequest = content.LaneDefinitionControl_RefreshRequested;
            content.RefreshLanes(laneAwaitingSurvey);
        }
        else if(PagePresenter.Content is LaneSurveyControl surveyControl)
        {
            // Clearing the flag once the page is shown lets the next cancel register as a change
            // to true.
            surveyControl.CancelSurvey = false;
        }
    }
}
