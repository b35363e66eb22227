namespace Melmevo.SetupUI.ADC03
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Melmevo.MVVM;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506: AvoidExcessiveClassCoupling", Justification = "There is no way around this, it is just the way the SetupUI Project works")]
    [SuppressMessage("Microsoft.Design", "CA1063: ImplementIDisposableCorrectly", Justification = "Are XAML files disposable?")]
    [MelmevoModuleUI(UnitType = new short[] { 3888 })]
    public partial class View : GenericEditControl
    {
        // Defaults to true, so before the binding attaches in OnLoaded the view acts as if a
        // module has already been connected.
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty = DependencyProperty.Register("HasEverBeenConnectedToModule", typeof(bool), typeof(View), new FrameworkPropertyMetadata((bool)true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Initializes a new instance of the View class
        /// </summary>
        public View()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether we have ever made a successfull connection with a Module
        /// </summary>
        /// I have had to make some UI changes based on this, since all the Modules share a setup UI. ADC03 is the only Module type
        /// that doesn't allow running a Module as a slave Module (i.e. selecting a specific Module, i.e. comm port, to run from).
        /// It therefore only ever makes connection with a single Module, whereas all the other Modules have been designed to
        /// connect to lots of Modules in future. Therefore when we receieve a connection with an ADC03, we hide these changes
        [Description("True if we have ever made a successful connection with a Module"), Category("Common"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get { return (bool)this.GetValue(HasEverBeenConnectedToModuleProperty); }
            set { this.SetValue(HasEverBeenConnectedToModuleProperty, value); }
        }

        /// <summary>
        /// Was raised when the control was loaded.
        /// Starts the process of attaching the control to the GenericEditControl backend this control uses to
        /// communicate with the Module.
        /// </summary>
        /// <param name="sender">The control that was raised in this event, i.e. this</param>
        /// <param name="e">The event arguments from the Loaded event</param>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // Binds by path to the DataContext set up by the base OnLoaded, which is why this runs
            // after base.OnLoaded.
            this.SetBinding(ADC03.View.HasEverBeenConnectedToModuleProperty, "HasEverBeenConnectedToModule");
        }

        /// <summary>
        /// Raised when this component is removed from the visual tree.
        /// Starts the process of detaching the control from the GenericEditControl backend this control uses to
        /// communicate with the Module.
        /// </summary>
        /// <param name="sender">The control that was raised in this event, i.e. this</param>
        /// <param name="e">The event arguments from the Unloaded event</param>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            // Clears the binding after the base detaches, so the view stops tracking the backend
            // once it leaves the visual tree.
            BindingOperations.ClearBinding(this, ADC03.View.HasEverBeenConnectedToModuleProperty);
        }

        /// <summary>
        /// This function is used to send the configuration values to the ADC03. Overridden to show and hide the circular
        /// animation while this process is happening
        /// </summary>
        protected override void ApplyChanges()
        {
            // A null parameter shows the progress indicator. Checking CanExecute first skips the
            // call when no handler accepts it.
            if (GenericEditorCommands.ShowProgressBar.CanExecute(null, null))
            {
                GenericEditorCommands.ShowProgressBar.Execute(null, null);
            }

            // Writes the settings to the module while the indicator is visible.
            base.ApplyChanges();

            // The string "false" hides the indicator again. If base.ApplyChanges throws, this step
            // never runs and the indicator stays shown.
            if (GenericEditorCommands.ShowProgressBar.CanExecute("false", null))
            {
                GenericEditorCommands.ShowProgressBar.Execute("false", null);
            }
        }
    }
}
