using Melmevo.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TestViewModel = Melmevo.VBOXTestSuite.PluginBase.Settings.SettingsBase;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;

/// <summary>
/// Represents content control used to display the collection of test pass conditions
/// and display the live progress of those conditions.
/// </summary>
public partial class PassConditions : UserControl
{
    /// <summary>
    /// Represents the dependency property object for the <c><see cref="PreEntryValidation"/></c> property.
    /// </summary>
    public static readonly DependencyProperty PreEntryValidationProperty =
        DependencyProperty.Register(nameof(PreEntryValidation), typeof(bool), typeof(PassConditions),
                                    new PropertyMetadata(false, PreEntryValidationChanged));

    /// <summary>
    /// Initializes a new instance of the <see cref="PassConditions"/> class.
    /// </summary>
    public PassConditions()
    {
        // The resource path must match the assembly name and XAML location, or the view fails to
        // load at run time.
        this.LoadViewFromUri("/Melmevo.VBOXTestSuite.PluginBase;component/multiplerunstest/controls/passconditions.xaml");
    }

    /// <summary>
    /// Runs only when the value actually changes, so the default of false keeps the XAML binding to
    /// PassConditions until the flag is first set to true.
    /// </summary>
    private static void PreEntryValidationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        if (dependencyObject is not PassConditions passConditions)
        {
            return;
        }
        //Change the source of the pass conditions repeater depending on whether the
        //settings are for pre entry validation of absolute pass / fail.
        passConditions.Repeater.SetBinding(Repeater.ItemsSourceProperty,
                                           passConditions.PreEntryValidation
                                               ? new Binding(nameof(TestViewModel.PreEntryPassConditions))
                                               : new Binding(nameof(TestViewModel.PassConditions)));
    }

    /// <summary>
    /// Gets or sets whether pool pass condition values should be accounted for in this view.
    /// </summary>
    /// <remarks>
    /// Pool pass conditions are dedicated to pre entry validation tests only.
    /// </remarks>
    public bool PreEntryValidation
    {
        get => (bool)GetValue(PreEntryValidationProperty);
        set => SetValue(PreEntryValidationProperty, value);
    }
}
