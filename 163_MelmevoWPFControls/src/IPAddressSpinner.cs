/*
 * Edits a 32-bit address as four byte-sized NumericSpinner parts. Writing Value splits it with
 * BitConverter.GetBytes and pushes each byte into a spinner. Edits in the spinners flow back
 * through a one-way MultiBinding and IntToIPAddressConverter into the private UserValue, whose
 * change handler writes Value. The spinners exist only after OnApplyTemplate has found all four
 * template parts, so a Value set before then is held and copied in at that point. Byte order
 * follows the machine, so on little-endian hardware the lowest byte of Value shows in the first
 * spinner.
 */
namespace Melmevo.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Class that allows the user to display and edit an IP address.
    /// </summary>
    [TemplatePart(Name = "PART_AddressSpinner0", Type = typeof(NumericSpinner))]
    [TemplatePart(Name = "PART_AddressSpinner1", Type = typeof(NumericSpinner))]
    [TemplatePart(Name = "PART_AddressSpinner2", Type = typeof(NumericSpinner))]
    [TemplatePart(Name = "PART_AddressSpinner3", Type = typeof(NumericSpinner))]
    public class IPAddressSpinner : Control
    {
        /// <summary> Property that contains the value of the IP address. </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(uint), typeof(IPAddressSpinner), new FrameworkPropertyMetadata(0U, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));
        /// <summary>
        /// Target of the spinner MultiBinding set in OnApplyTemplate; its change handler is the
        /// only path from spinner edits back to Value.
        /// </summary>
        private static readonly DependencyProperty UserValueProperty = DependencyProperty.Register(nameof(UserValue), typeof(uint), typeof(IPAddressSpinner), new FrameworkPropertyMetadata(OnUserValuePropertyChanged));

        /// <summary>
        /// Indexed by template part number; entries stay null until OnApplyTemplate finds the
        /// matching part, and a missing part leaves its slot null.
        /// </summary>
        protected readonly NumericSpinner[] numericSpinners = new NumericSpinner[4];

        /// <summary> Initializes static members of the <see cref="IPAddressSpinner" /> class. </summary>
        static IPAddressSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPAddressSpinner), new FrameworkPropertyMetadata(typeof(IPAddressSpinner)));
            // The coercion callback returns false for every value, so the control itself can never
            // be made focusable, whatever a style or caller sets.
            FocusableProperty.OverrideMetadata(typeof(IPAddressSpinner), new FrameworkPropertyMetadata(false, null, CoerceFocusableProperty));
        }

        /// <summary> Initializes a new instance of the <see cref="IPAddressSpinner" /> class. </summary>
        public IPAddressSpinner()
        {
        }

        /// <summary>
        /// Gets or sets an IP address to be displayed and edited by this control.
        /// </summary>
        [Description("IP address to be displayed and edited by this control")]
        [Category("Common")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public uint Value
        {
            get { return (uint)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Skips the update until all four spinners exist; OnApplyTemplate copies the current
            // Value in later, so an early value is not lost.
            if (!(dependencyObject is IPAddressSpinner ipAddressSpinner) || ipAddressSpinner.numericSpinners.Any(s => s == null))
            {
                return;
            }

            if (e.NewValue is uint newValue)
            {
                // Example: on little-endian hardware 0x0100007F yields bytes 7F, 00, 00, 01, so
                // the spinners read 127, 0, 0, 1.
                byte[] bytes = BitConverter.GetBytes(newValue);
                ipAddressSpinner.numericSpinners[0].Value = bytes[0];
                ipAddressSpinner.numericSpinners[1].Value = bytes[1];
                ipAddressSpinner.numericSpinners[2].Value = bytes[2];
                ipAddressSpinner.numericSpinners[3].Value = bytes[3];
            }
        }

        [Description("IP address edited by the user")]
        [Category("Common")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private uint UserValue
        {
            get { return (uint)this.GetValue(UserValueProperty); }
            set { this.SetValue(UserValueProperty, value); }
        }

        private static void OnUserValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is IPAddressSpinner ipAddressSpinner))
            {
                return;
            }

            if (e.NewValue is uint newValue)
            {
                // Setting Value here raises OnValuePropertyChanged, which writes the same bytes
                // back into the spinners.
                ipAddressSpinner.Value = newValue;
            }
        }

        private static object CoerceFocusableProperty(DependencyObject dependencyObject, object value)
        {
            return false;
        }

        /// <summary> Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks. </summary>
        public override void OnApplyTemplate()
        {
            // Detaches the old binding and key handlers first, so re-applying a template does not
            // leave replaced spinners still driving UserValue or running this control's Shift+Tab
            // logic.
            BindingOperations.ClearBinding(this, UserValueProperty);
            foreach (var ns in this.numericSpinners.Where(s => s != null))
            {
                ns.KeyDown -= this.OnNumericSpinnerKeyDown;
            }

            base.OnApplyTemplate();
            this.numericSpinners[0] = this.GetTemplateChild("PART_AddressSpinner0") as NumericSpinner;
            this.numericSpinners[1] = this.GetTemplateChild("PART_AddressSpinner1") as NumericSpinner;
            this.numericSpinners[2] = this.GetTemplateChild("PART_AddressSpinner2") as NumericSpinner;
            this.numericSpinners[3] = this.GetTemplateChild("PART_AddressSpinner3") as NumericSpinner;

            // Seeds the new spinners from Value before the binding is attached below, so the
            // binding's first evaluation sees the current address rather than whatever the
            // spinners held when the template created them.
            if (this.numericSpinners.All(s => s != null))
            {
                byte[] bytes = BitConverter.GetBytes(this.Value);
                this.numericSpinners[0].Value = bytes[0];
                this.numericSpinners[1].Value = bytes[1];
                this.numericSpinners[2].Value = bytes[2];
                this.numericSpinners[3].Value = bytes[3];
            }

            foreach (var ns in this.numericSpinners.Where(s => s != null))
            {
                ns.KeyDown += this.OnNumericSpinnerKeyDown;
            }

            // OneWay means spinner values flow only into UserValue; the reverse direction is
            // handled by OnValuePropertyChanged, not by ConvertBack. If fewer than four spinners
            // were found, the converter yields 0.
            MultiBinding binding = new MultiBinding
                                       {
                                           Converter = new IntToIPAddressConverter(),
                                           Mode = BindingMode.OneWay
                                       };

            foreach (var ns in this.numericSpinners.Where(s => s != null))
            {
                var newBinding = new Binding("Value") { Source = ns };
                binding.Bindings.Add(newBinding);
            }

            this.SetBinding(UserValueProperty, binding);
        }

        private void OnNumericSpinnerKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab from a spinner becomes a move to the previous focus element when IsTabStop
            // is true, and is marked handled so default handling does not also run.
            if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (this.IsTabStop)
                {
                    UIElement element = sender as UIElement;
                    TraversalRequest traversalRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    element.MoveFocus(traversalRequest);
                    e.Handled = true;
                }
            }
        }
    }
}
