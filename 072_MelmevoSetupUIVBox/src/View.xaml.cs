/*
 * Hosts the editor for the unit types listed in the attribute and adds a bool dependency property
 * that is bound, only while the control is loaded, to the same-named property of the data context.
 * ApplyChanges wraps the base apply between two ShowProgressBar commands, the first sent with a
 * null parameter and the second with "false", each run only if it can execute.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;
using Melmevo.MVVM;

#pragma warning disable 3009

namespace Melmevo.SetupUI.VBox
{
    [MelmevoModuleUI(UnitType = new short[]
    {
        15871, 16639, 16895, 17151,
        10032, 10544, 12336, 15920, 14896,
    })]
    public partial class View : GenericEditControl
    {
        public View()
        {
            InitializeComponent();
        }

        // Defaults to true, so the property reads true whenever no binding supplies a value,
        // including before load and after unload.
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty =
            DependencyProperty.Register(nameof(HasEverBeenConnectedToModule), typeof(bool), typeof(View), new FrameworkPropertyMetadata(true));

        [Description("True if we have ever made a successful connection with a Module")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get => (bool)GetValue(HasEverBeenConnectedToModuleProperty);
            set => SetValue(HasEverBeenConnectedToModuleProperty, value);
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // This SetBinding overload takes the name as a path resolved against the DataContext.
            SetBinding(HasEverBeenConnectedToModuleProperty, nameof(HasEverBeenConnectedToModule));
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);
            BindingOperations.ClearBinding(this, HasEverBeenConnectedToModuleProperty);
        }

        protected override void ApplyChanges()
        {
            if (GenericEditorCommands.ShowProgressBar.CanExecute(null, null))
            {
                GenericEditorCommands.ShowProgressBar.Execute(null, null);
            }
            
            base.ApplyChanges();

            if (GenericEditorCommands.ShowProgressBar.CanExecute("false", null))
            {
                GenericEditorCommands.ShowProgressBar.Execute("false", null);
            }
        }
    }
}
