/*
 * User control with three dependency properties: the edited module, an advanced-view flag and the
 * setup it belongs to. Every change to one of them is also raised as an INotifyPropertyChanged
 * event. Each property's change callback passes through one static helper into the instance's
 * PropertyChanged, so bindings that watch the control through that interface see the same updates
 * as dependency property bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for PairedChannelsControl.xaml
    /// </summary>
    public partial class PairedChannelsControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty EditedModuleProperty = DependencyProperty.Register("EditedModule", typeof(VBoxApiModuleBase), typeof(PairedChannelsControl), new PropertyMetadata(null, OnEditedModulePropertyChanged));

        public static readonly DependencyProperty ShowAdvancedProperty = DependencyProperty.Register("ShowAdvanced", typeof(bool), typeof(PairedChannelsControl), new PropertyMetadata(false, OnShowAdvancedPropertyChanged));

        private static readonly DependencyProperty VBoxProperty = DependencyProperty.Register("VBox", typeof(ModuleSetup), typeof(PairedChannelsControl), new PropertyMetadata(null, OnVBoxPropertyChanged));

        public PairedChannelsControl()
        {
            this.InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VBoxApiModuleBase EditedModule
        {
            get
            {
                return (VBoxApiModuleBase)this.GetValue(EditedModuleProperty);
            }

            set
            {
                this.SetValue(EditedModuleProperty, value);
            }
        }

        public bool ShowAdvanced
        {
            get
            {
                return (bool)this.GetValue(ShowAdvancedProperty);
            }

            set
            {
                 this.SetValue(ShowAdvancedProperty, value);
            }
        }

        public ModuleSetup VBox
        {
            get
            {
                return (ModuleSetup)this.GetValue(VBoxProperty);
            }

            set
            {
                this.SetValue(VBoxProperty, value);
            }
        }

        /// <summary>
        /// WPF calls these callbacks only when the effective value changes, so setting an equal
        /// value raises no event.
        /// </summary>
        private static void OnShowAdvancedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(ShowAdvanced));
        }

        private static void OnVBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(VBox));
        }

        private static void OnEditedModulePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(EditedModule));
        }

        /// <summary>
        /// The callbacks are static and receive only the dependency object, so this casts it back
        /// to the control before raising the event on that instance; any other type is ignored.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, string propertyName)
        {
            if (d is PairedChannelsControl control)
            {
                control.RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// The callers here always pass the name explicitly, because otherwise CallerMemberName
        /// would supply the helper's own name. The null-conditional call raises nothing when no
        /// handler is subscribed.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
