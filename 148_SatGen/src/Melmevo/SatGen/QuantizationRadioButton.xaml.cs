/*
 * Defines a radio button that carries a Quantization value as a dependency property, so XAML can
 * bind or style it per button.
 */
using Melmevo.Gnss.SatGen;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for QuantizationRadioButton.xaml
    /// </summary>
    public partial class QuantizationRadioButton : RadioButton
    {
        /// <summary>
        /// The default comes from ResourceArrays entry 1 cast to Quantization, and it is read once
        /// when the class registers the property.
        /// </summary>
        public static readonly DependencyProperty QuantizationProperty = DependencyProperty.Register(nameof(Quantization), typeof(Quantization), typeof(QuantizationRadioButton), new PropertyMetadata((Quantization)ResourceArrays.GetInt32(1)));
        public Quantization Quantization
        {
            get {
                return (Quantization)GetValue(QuantizationProperty);
            }
            set {
                SetValue(QuantizationProperty, value);
            }
        }

        public QuantizationRadioButton()
        {
            InitializeComponent();
        }
    }
}
