/*
 * Makes the ADAS CAN group expanders behave as an accordion across every instance of this control.
 * Expanding a group records its name in shared static state and broadcasts the group through the
 * default Messenger. Each other control then collapses unless its DataContext is that same object.
 * When AdasCan or AllAdasCan changes, a control whose group carries the recorded name expands
 * again, so the open group is restored for new group objects with a matching name.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for AdasModuleCanControl.xaml
    /// </summary>
    public partial class AdasModuleCanControl : UserControl
    {
        /// <summary>
        /// Static, so it is shared by all instances. It stays null until a group is first expanded,
        /// and it is matched by name so it still applies to newly created group objects.
        /// </summary>
        private static string SelectedAdasCan { get; set; } = null;

        /// <summary>
        /// Shares OnAdasCanChanged with AdasCanProperty, so a change to either one re-runs the name
        /// match against the current AdasCan.
        /// </summary>
        public static readonly DependencyProperty AllAdasCanProperty =
            DependencyProperty.Register(nameof(AllAdasCan), typeof(Collection<AdasV2CanGroup>), typeof(AdasModuleCanControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAdasCanChanged));

        public static readonly DependencyProperty AdasCanProperty =
            DependencyProperty.Register(nameof(AdasCan), typeof(AdasV2CanGroup), typeof(AdasModuleCanControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAdasCanChanged));

        public static readonly DependencyProperty VBoxProperty =
            DependencyProperty.Register(nameof(VBox), typeof(ModuleSetup), typeof(AdasModuleCanControl),
                new FrameworkPropertyMetadata(null));


        public AdasModuleCanControl()
        {
            InitializeComponent();
            Messenger.Default.Register<AdasV2CanGroup>(this, OnAdasCanExpanded);
        }

        ~AdasModuleCanControl()
        {
            Messenger.Default.Unregister<AdasV2CanGroup>(this, OnAdasCanExpanded);
        }

        public ModuleSetup VBox
        {
            get { return (ModuleSetup)GetValue(VBoxProperty); }
            set { SetValue(VBoxProperty, value); }
        }

        public Collection<AdasV2CanGroup> AllAdasCan
        {
            get => (Collection<AdasV2CanGroup>)GetValue(AllAdasCanProperty);
            set => SetValue(AllAdasCanProperty, value);
        }

        public AdasV2CanGroup AdasCan
        {
            get => (AdasV2CanGroup)GetValue(AdasCanProperty);
            set => SetValue(AdasCanProperty, value);
        }

        private static void OnAdasCanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AdasModuleCanControl control)
            {
                if (control.AdasCan != null)
                {
                    // A null or empty stored name never matches, so nothing expands on its own
                    // before the user opens a group.
                    if (!string.IsNullOrEmpty(SelectedAdasCan))
                    {
                        // Two groups with the same name would both reopen.
                        if (string.Equals(control.AdasCan.Name, SelectedAdasCan))
                        {
                            control.adasCanExpander.IsExpanded = true;
                        }
                    }
                }
            }
        }

        private void AnimatedExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is AnimatedExpander expander && expander.DataContext is AdasV2CanGroup adasCan)
            {
                SelectedAdasCan = adasCan.Name;
                Messenger.Default.Send(adasCan);
            }
        }

        private void OnAdasCanExpanded(AdasV2CanGroup expandedAdasCan)
        {
            if (DataContext is AdasV2CanGroup adasCan)
            {
                // Casting to object forces a reference comparison that no == operator on
                // AdasV2CanGroup can override, so only the sender's own control stays open.
                if ((object)adasCan != (object)expandedAdasCan)
                {
                    adasCanExpander.IsExpanded = false;
                }
            }
        }
    }
}
