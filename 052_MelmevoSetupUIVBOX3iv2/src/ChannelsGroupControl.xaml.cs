/*
 * A WPF user control that shows one group of modules. Its Title comes from the group of the first
 * module in its DataContext. EditedModule, ShowAdvanced and VBox are dependency properties, so
 * they can be bound. Each of their change callbacks also raises INotifyPropertyChanged for the
 * same name, so bindings that watch the control as a plain notifying object are updated too. Title
 * is an ordinary property that raises PropertyChanged itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ChannelsGroupControl.xaml
    /// </summary>
    public partial class ChannelsGroupControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The change callbacks registered here and on the next two properties all route through
        /// OnPropertyChanged, so a SetValue from code or from a binding raises PropertyChanged for
        /// that name.
        /// </summary>
        public static readonly DependencyProperty EditedModuleProperty =
            DependencyProperty.Register("EditedModule", typeof(VBoxApiModuleBase), typeof(ChannelsGroupControl),
                new PropertyMetadata(default(VBoxApiModuleBase), OnEditedModulePropertyChanged));
        
        public static readonly DependencyProperty ShowAdvancedProperty =
            DependencyProperty.Register("ShowAdvanced", typeof(bool), typeof(ChannelsGroupControl),
                new PropertyMetadata(default(bool), OnShowAdvancedPropertyChanged));

        public static readonly DependencyProperty VBoxProperty =
            DependencyProperty.Register("VBox", typeof(ModuleSetup), typeof(ChannelsGroupControl),
                new PropertyMetadata(default(ModuleSetup), OnVBoxPropertyChanged));
        
        

        public ChannelsGroupControl()
        {
            // The handler is attached before InitializeComponent, so any DataContext change from
            // then on reaches it, including one made while the XAML loads.
            DataContextChanged += ChannelsGroupControl_DataContextChanged;
            InitializeComponent();
        }

        private void ChannelsGroupControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-empty sequence of IVBoxApiModule sets the title, taken from the first
            // group of the first module. Any other DataContext, including null or an empty
            // sequence, clears Title to null.
            if (e.NewValue is IEnumerable<IVBoxApiModule> modules && modules.Any())
            {
                Title = modules.First().VbbId.GetGroups().First().LocalisedString();
            }
            else
            {
                Title = null;
            }
        }

        public VBoxApiModuleBase EditedModule
        {
            get => (VBoxApiModuleBase) GetValue(EditedModuleProperty);
            set => SetValue(EditedModuleProperty, value);
        }
        
        public bool ShowAdvanced
        {
            get => (bool) GetValue(ShowAdvancedProperty);
            set => SetValue(ShowAdvancedProperty, value);
        }

        /// <summary>
        /// Title starts as an empty string, but a DataContext that is not a module list later sets
        /// it to null.
        /// </summary>
        private string title = "";
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string Title { get => title; set { title = value; RaisePropertyChanged(); } }

        public ModuleSetup VBox
        {
            get => (ModuleSetup) GetValue(VBoxProperty);
            set => SetValue(VBoxProperty, value);
        }
        
        private static void OnEditedModulePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(EditedModule));
        }
        private static void OnShowAdvancedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(ShowAdvanced));
        }
        private static void OnVBoxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged(d, nameof(VBox));
        }


        /// <summary>
        /// Static dependency-property callbacks have no instance, so this casts the sender back to
        /// the control to reach its instance event.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, string propertyName)
        {
            if (d is ChannelsGroupControl c)
            {
                c.RaisePropertyChanged(propertyName);
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, a call from the Title setter raises the event for "Title" without
        /// naming it.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
