/*
 * Hosts the setup editor for the unit types listed in the attribute. A data-context change stores
 * that context's module in a static field shared by every View. A page-change message sets a flag
 * when the serial page is shown. On the next different page, any changed Ethernet settings are
 * pushed, unless the module is writing to the unit. While loaded, the control binds
 * HasEverBeenConnectedToModule to the data context, and applying changes is wrapped in
 * progress-bar commands.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Drawing.Design;
using System.ComponentModel;
using Melmevo.MVVM;
using Melmevo.Helpers;
using System.Windows.Media.Media3D;
using System.Xml.XPath;
using Melmevo.Utilities;
using Melmevo.Core;
using Melmevo.Editor;
using System.Windows.Threading;
using Melmevo.Core.ViewModel;
using Melmevo.Helpers.Exceptions;
using Melmevo.VBox.Setup;
using Melmevo.DataSource;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Utilities.Maths;
using Melmevo.WPF.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    [MelmevoModuleUI(UnitType = new short[] { 15475, 15443 })]
    public partial class View : GenericEditControl
    {
        // Shared across all View instances, so the most recent data-context change on any instance
        // decides which module OnDisplayPageChanged acts on.
        private static IMelmevoModule VBox = null;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        public View()
        {
            this.InitializeComponent();
            // Registration lasts until the finalizer runs, not until the control unloads.
            Messenger.Default.Register<PageDefinition>(this, this.OnDisplayPageChanged);
            this.DataContextChanged += View_DataContextChanged;
        }

        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becomes null when the new context is not a ModuleSetup or has no module, which makes
            // OnDisplayPageChanged skip the Ethernet update.
            VBox = (e.NewValue as ModuleSetup)?.Module ?? null;
        }

        /// <summary>
        /// Unregisters from messages.
        /// </summary>
        ~View()
        {
            Messenger.Default.Unregister<PageDefinition>(this, this.OnDisplayPageChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value to indicate whether this instance has ever been connected to a module
        /// </summary>
        [Description("True if we have ever made a successful connection with a Module")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasEverBeenConnectedToModule
        {
            get { return (bool)this.GetValue(HasEverBeenConnectedToModuleProperty); }
            set { this.SetValue(HasEverBeenConnectedToModuleProperty, value); }
        }


        /// <summary>
        /// HasEverBeenConnectedToModuleProperty dependency property definition.
        /// </summary>
        public static readonly DependencyProperty HasEverBeenConnectedToModuleProperty = DependencyProperty.Register(
            "HasEverBeenConnectedToModule",
            typeof(bool),
            typeof(View),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        protected override void ApplyChanges()
        {
            // The command runs with a null parameter before the base apply and with "false" after
            // it, and each call happens only if the command can execute with that parameter.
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

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // Binds to a path on the current data context; until bound, the metadata default of
            // true applies.
            this.SetBinding(HasEverBeenConnectedToModuleProperty, "HasEverBeenConnectedToModule");
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);
            BindingOperations.ClearBinding(this, View.HasEverBeenConnectedToModuleProperty);
        }

        private void OnDisplayPageChanged(PageDefinition page)
        {
            // Example: moving from the serial page to any other page triggers one Ethernet check,
            // and moving between two other pages does nothing.
            if (page == SerialPage)
            {
                WasShowingSerialPage = true;
            }
            else if (WasShowingSerialPage)
            {
                // If the module is busy writing, the flag is still cleared below, so the change is
                // not retried on later page switches.
                if (VBox != null && !VBox.IsWritingToUnit)
                {
                    if (VBox is IEthernet settings && settings.EthernetSettingsHaveChanged)
                    {
                        settings.UpdateEthernetSettings();
                    }
                }
                WasShowingSerialPage = false;
            }
        }
        private bool WasShowingSerialPage { get; set; }
    }
}
