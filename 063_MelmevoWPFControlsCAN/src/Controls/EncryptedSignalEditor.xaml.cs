/*
 * Hosts the editor view for encrypted CAN FD signals. It declares the dependency properties a
 * parent can set to shape the layout, the button texts and the name editor. The constructor reads
 * the optional text service to fix the name length limit, then loads the XAML. It then sets the
 * DataContext to the container's EncryptedSignalEditorViewModel, so unqualified bindings in the
 * markup resolve against that view model rather than an inherited context.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.Controls
{
    public partial class EncryptedSignalEditor : UserControl
    {
        public static readonly DependencyProperty SignalToEditProperty
            = System.Windows.DependencyProperty.Register(nameof(SignalToEdit), typeof(DataSource.CanFd.CanFdFullSignal), typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(null));

        public static readonly DependencyProperty ShowLargeNameEditorProperty
           = System.Windows.DependencyProperty.Register(nameof(ShowLargeNameEditor),
                                                        typeof(bool),
                                                        typeof(EncryptedSignalEditor),
                                                        new System.Windows.PropertyMetadata(false));

        public static readonly DependencyProperty PropertiesPanelHorizontalAlignmentProperty
            = System.Windows.DependencyProperty.Register(nameof(PropertiesPanelHorizontalAlignment),
                                                         typeof(System.Windows.HorizontalAlignment),
                                                         typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(System.Windows.HorizontalAlignment.Stretch));

        /// <summary>
        /// A NaN width in WPF means no fixed width, so the panel sizes itself until a parent sets a
        /// number.
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelWidthProperty
            = System.Windows.DependencyProperty.Register(nameof(PropertiesPanelWidth),
                                                         typeof(double),
                                                         typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(double.NaN));

        /// <summary>
        /// The default Thickness is zero on every side.
        /// </summary>
        public static readonly DependencyProperty ButtonMarginProperty
            = System.Windows.DependencyProperty.Register(nameof(ButtonMargin),
                                                         typeof(System.Windows.Thickness),
                                                         typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(new System.Windows.Thickness()));

        /// <summary>
        /// The default text is read from the resources once, when this static field is initialized,
        /// so a later culture change does not alter the default of controls created afterwards;
        /// setting the property overrides it.
        /// </summary>
        public static readonly DependencyProperty SaveButtonTextProperty
            = System.Windows.DependencyProperty.Register(nameof(SaveButtonText),
                                                         typeof(string),
                                                         typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(Properties.Resources.Save));

        /// <summary>
        /// Same once-only resource default as the save button text.
        /// </summary>
        public static readonly DependencyProperty CancelButtonTextProperty
            = System.Windows.DependencyProperty.Register(nameof(CancelButtonText),
                                                         typeof(string),
                                                         typeof(EncryptedSignalEditor),
                                                         new System.Windows.PropertyMetadata(Properties.Resources.Cancel));

        public EncryptedSignalEditor()
        {
            // GetService returns null when no TextService is registered, and the limit then falls
            // back to 0.
            Services.TextService? textService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<Services.TextService>();

            // A reported 64u becomes 64 and a missing service gives 0; a value above int.MaxValue
            // makes Convert.ToInt32 throw OverflowException.
            MaximumLengthOfName = System.Convert.ToInt32(textService?.MaximumLengthOfName ?? 0u);

            // MaximumLengthOfName is assigned before the XAML loads because it raises no change
            // notification, so bindings created during InitializeComponent already read the final
            // value.
            this.InitializeComponent();
            // GetRequiredService throws when the view model is not registered, so the control
            // cannot be constructed without that registration.
            this.DataContext = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<EncryptedSignalEditorViewModel>();
        }

        /// <summary>
        /// A plain CLR property without change notification, assigned only in the constructor.
        /// </summary>
        public int MaximumLengthOfName { get; private set; }
            = 0;

        public DataSource.CanFd.CanFdFullSignal SignalToEdit
        {
            get => (DataSource.CanFd.CanFdFullSignal)this.GetValue(SignalToEditProperty);
            set => this.SetValue(SignalToEditProperty, value);
        }

        public bool ShowLargeNameEditor
        {
            get => (bool)this.GetValue(ShowLargeNameEditorProperty);
            set => this.SetValue(ShowLargeNameEditorProperty, value);
        }

        public System.Windows.HorizontalAlignment PropertiesPanelHorizontalAlignment
        {
            get => (System.Windows.HorizontalAlignment)this.GetValue(PropertiesPanelHorizontalAlignmentProperty);
            set => this.SetValue(PropertiesPanelHorizontalAlignmentProperty, value);
        }

        public double PropertiesPanelWidth
        {
            get => (double)this.GetValue(PropertiesPanelWidthProperty);
            set => this.SetValue(PropertiesPanelWidthProperty, value);
        }

        public System.Windows.Thickness ButtonMargin
        {
            get => (System.Windows.Thickness)this.GetValue(ButtonMarginProperty);
            set => this.SetValue(ButtonMarginProperty, value);
        }


        public string SaveButtonText
        {
            get => (string)this.GetValue(SaveButtonTextProperty);
            set => this.SetValue(SaveButtonTextProperty, value);
        }

        public string CancelButtonText
        {
            get => (string)this.GetValue(CancelButtonTextProperty);
            set => this.SetValue(CancelButtonTextProperty, value);
        }
    }
}
