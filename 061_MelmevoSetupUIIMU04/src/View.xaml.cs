using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    [MelmevoModuleUIAttribute(UnitType=new short[] { 5940 })]
    public partial class View : GenericEditControl
    {
        // Editor for modules whose unit type is listed in the attribute above.
        public View()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The dependency property
        /// </summary>
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty = DependencyProperty.Register("HasEverBeenConnectedToModule", typeof(bool), typeof(View), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// True if we have ever made a successful connection with a Module
        /// </summary>
        [Description("True if we have ever made a successful connection with a Module")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get
            {
                return (bool)GetValue(HasEverBeenConnectedToModuleProperty);
            }

            set
            {
                SetValue(HasEverBeenConnectedToModuleProperty, value);
            }
        }


        /// <summary>
        /// Loaded event handler
        /// </summary>
        /// <param name="sender">Object calling the event</param>
        /// <param name="e">empty event arguments</param>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            //called to set up the bindings
            base.OnLoaded(sender, e);

            // Binds to the same-named property of the inherited data context; set after the base
            // call, which sets up the other bindings.
            this.SetBinding(HasEverBeenConnectedToModuleProperty, "HasEverBeenConnectedToModule");
        }

        /// <summary>
        /// Unloaded event handler
        /// </summary>
        /// <param name="sender">Object calling the event</param>
        /// <param name="e">empty event arguments</param>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            //called to clear up the bindings
            base.OnUnloaded(sender, e);

            // Cleared on unload so the view stops tracking the data context while detached.
            BindingOperations.ClearBinding(this, View.HasEverBeenConnectedToModuleProperty);
        }

        // Shows a progress bar while the base class sends the changes, then hides it by passing
        // "false".
        protected override void ApplyChanges()
        {
            // Each call is guarded by CanExecute, so the bar is only shown or hidden when a
            // handler accepts the command.
            if (GenericEditorCommands.ShowProgressBar.CanExecute(null, null))
            {
                GenericEditorCommands.ShowProgressBar.Execute(null, null);
            }

            // If this throws, the bar is never hidden because the hide step is not in a finally
            // block.
            base.ApplyChanges();

            if (GenericEditorCommands.ShowProgressBar.CanExecute("false", null))
            {
                GenericEditorCommands.ShowProgressBar.Execute("false", null);
            }
        }
    }
}
