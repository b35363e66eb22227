/*
 * A wrapper control whose setters push EditedModule, ShowAdvanced and VBox down to the embedded
 * channelsControl, so one assignment configures both controls.
 */
using System.ComponentModel;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ModuleWithCalibrationChannelsControl.xaml
    /// </summary>
    public partial class ModuleWithCalibrationChannelsControl : UserControl, INotifyPropertyChanged
    {
        public ModuleWithCalibrationChannelsControl()
        {
            this.InitializeComponent();
        }

        private VboxApiModuleWithCalibration editedModule = null;
        /// <summary>
        /// Forwards the module to the inner control, which takes it as its base module type. Change
        /// notification is raised on every set, even when the value is unchanged.
        /// </summary>
        public VboxApiModuleWithCalibration EditedModule
        {
            get => editedModule;
            set
            {
                editedModule = value;
                channelsControl.EditedModule = value;
                this.RaisePropertyChanged();
            }
        }
        private bool showAdvanced = false;
        /// <summary>
        /// Forwarded so the inner control shows or hides its advanced options in step with this
        /// one.
        /// </summary>
        public bool ShowAdvanced
        {
            get => showAdvanced;
            set
            {
                showAdvanced = value;
                channelsControl.ShowAdvanced = value;
                this.RaisePropertyChanged();
            }
        }
        private ModuleSetup vbox = null;
        /// <summary>
        /// The inner control needs VBox for its dialogs and live preview handling.
        /// </summary>
        public ModuleSetup VBox
        {
            get => vbox;
            set
            {
                vbox = value;
                channelsControl.VBox = value;
                this.RaisePropertyChanged();
            }
        }

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
