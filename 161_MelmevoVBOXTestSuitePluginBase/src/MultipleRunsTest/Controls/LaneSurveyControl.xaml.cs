using Melmevo.Core.Win;
using Melmevo.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;

/// <summary>
/// Represents content control used to manage the lane survey process.
/// </summary>
public partial class LaneSurveyControl : UserControl
{
    /// <summary>
    /// Represents the dependency property object for the <c><see cref="AddPointCommand"/></c> property.
    /// </summary>
    public static readonly DependencyProperty AddPointCommandProperty =
        DependencyProperty.Register(nameof(AddPointCommand), typeof(MelmevoCommand),
                                    typeof(LaneSurveyControl));
    /// <summary>
    /// Represents the dependency property object for the <c><see cref="StartCaptureCommand"/></c> property.
    /// </summary>
    public static readonly DependencyProperty StartCaptureCommandProperty =
        DependencyProperty.Register(nameof(StartCaptureCommand), typeof(MelmevoCommand),
                                    typeof(LaneSurveyControl));
    /// <summary>
    /// Represents the dependency property object for the <c><see cref="SaveSurveyCommand"/></c> property.
    /// </summary>
    public static readonly DependencyProperty SaveSurveyCommandProperty =
        DependencyProperty.Register(nameof(SaveSurveyCommand), typeof(MelmevoCommand),
                                    typeof(LaneSurveyControl));
    /// <summary>
    /// Represents the dependency property object for the <c><see cref="CancelSurvey"/></c> property.
    /// </summary>
    public static readonly DependencyProperty CancelSurveyProperty =
        DependencyProperty.Register(nameof(CancelSurvey), typeof(bool), typeof(LaneSurveyControl));

    /// <summary>
    /// Initializes a new instance of the <see cref="LaneSurveyControl"/> class.
    /// </summary>
    public LaneSurveyControl()
    {
        // The view is loaded from its packed XAML resource by path, so the path must match the
        // assembly name and the file's location; renaming or moving the XAML breaks loading at run
        // time.
        this.LoadViewFromUri("/Melmevo.VBOXTestSuite.PluginBase;component/multiplerunstest/controls/lanesurveycontrol.xaml");
    }

    /// <summary>
    /// Gets or sets the command responsible for adding a point to the list of lane survey points.
    /// </summary>
    public MelmevoCommand AddPointCommand
    {
        // The setter goes through SetValue so bindings and styles see the new command; putting
        // logic in these accessors would be skipped when WPF sets the value directly.
        get => (MelmevoCommand)GetValue(AddPointCommandProperty);
        set => SetValue(AddPointCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the command responsible for starting DBox data capture.
    /// </summary>
    public MelmevoCommand StartCaptureCommand
    {
        get => (MelmevoCommand)GetValue(StartCaptureCommandProperty);
        set => SetValue(StartCaptureCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the command responsible for saving the lane survey data.
    /// </summary>
    public MelmevoCommand SaveSurveyCommand
    {
        get => (MelmevoCommand)GetValue(SaveSurveyCommandProperty);
        set => SetValue(SaveSurveyCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets whether the user has deemed the linea survey data invalid and they wish to cancel the survey.
    /// </summary>
    public bool CancelSurvey
    {
        // The property is registered without metadata, so its default is false and no change
        // callback runs; reaction to a cancel depends entirely on a binding.
        get => (bool)GetValue(CancelSurveyProperty);
        set => SetValue(CancelSurveyProperty, value);
    }

    /// <summary>
    /// Only sets the flag to true; nothing here resets it, so whoever binds to CancelSurvey must
    /// clear it before a second cancel can raise a change notification.
    /// </summary>
    private void CancelSurvey_ButtonClick(object sender, RoutedEventArgs e)
    {
        CancelSurvey = true;
    }
}
