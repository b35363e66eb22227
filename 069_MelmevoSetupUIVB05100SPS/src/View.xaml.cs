/*
 * Editor view for two unit type codes, built on GenericEditControl. While loaded, it binds
 * HasEverBeenConnectedToModule to the property of the same name on its DataContext, and it clears
 * that binding on unload. Applying changes runs between a request to show the editor progress bar
 * and a request to hide it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 18943, 21503 })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            InitializeComponent();
        }

        #region Dependency properties

        // The default is true, so the property reads true before OnLoaded binds it, or when the
        // binding gives no value.
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty =
            DependencyProperty.Register("HasEverBeenConnectedToModule", typeof(bool), typeof(View), new FrameworkPropertyMetadata(true));

        [Description("True if we have ever made a successful connection with a Module")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get { return (bool)GetValue(HasEverBeenConnectedToModuleProperty); }
            set { SetValue(HasEverBeenConnectedToModuleProperty, value); }
        }

        #endregion Dependency properties

        #region Protected methods

        /// <summary>
        /// Handle our own loaded event
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // The path resolves against the inherited DataContext. The binding lasts only from
            // load to unload.
            this.SetBinding(HasEverBeenConnectedToModuleProperty, "HasEverBeenConnectedToModule");
        }

        /// <summary>
        /// Handle our own unloaded event
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            BindingOperations.ClearBinding(this, HasEverBeenConnectedToModuleProperty);
        }

        /// <summary>
        /// This version needs to show the progress bar because it triggers 
        /// everything else from having written the entire configuration.
        /// </summary>
        protected override void ApplyChanges()
        {
            // A null parameter asks for the bar to be shown. Execute runs only when CanExecute
            // allows it.
            if (GenericEditorCommands.ShowProgressBar.CanExecute(null, null))
            {
                GenericEditorCommands.ShowProgressBar.Execute(null, null);
            }

            base.ApplyChanges();

            // The parameter "false" asks for the bar to be hidden once base.ApplyChanges has
            // returned.
            if (GenericEditorCommands.ShowProgressBar.CanExecute("false", null))
            {
                GenericEditorCommands.ShowProgressBar.Execute("false", null);
            }
        }
        #endregion Protected methods
    }
}
