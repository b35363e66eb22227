using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A number box with up/down buttons. The text shows Value formatted by Precision (decimal
    /// places, or hex digits) in the chosen NumeralSystem; typed text is taken when the box
    /// loses focus or Enter is pressed, and the buttons and arrow keys step by SmallChange.
    /// Value stays within Minimum and Maximum.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
    public class NumericSpinner : RangeBase, INotifyPropertyChanged
    {
        public static readonly DependencyProperty IsUpDownDisplayedProperty =
            DependencyProperty.Register(nameof(IsUpDownDisplayed), typeof(bool), typeof(NumericSpinner), new PropertyMetadata(true));

        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register(nameof(Precision), typeof(int), typeof(NumericSpinner), new PropertyMetadata(-1));

        public static readonly DependencyProperty NumeralSystemProperty =
            DependencyProperty.Register(nameof(NumeralSystem), typeof(NumeralSystem), typeof(NumericSpinner), new PropertyMetadata(NumeralSystem.Decimal));

        private TextBox textBox;
        private ButtonBase upButton;
        private ButtonBase downButton;

        static NumericSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(typeof(NumericSpinner)));
            MinimumProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(double.MinValue));
            MaximumProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(double.MaxValue));
            SmallChangeProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(1.0));
            ValueProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsUpDownDisplayed
        {
            get { return (bool)GetValue(IsUpDownDisplayedProperty); }
            set { SetValue(IsUpDownDisplayedProperty, value); }
        }

        /// <summary>Decimal places, or the minimum number of hex digits; -1 for the general format.</summary>
        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        public NumeralSystem NumeralSystem
        {
            get { return (NumeralSystem)GetValue(NumeralSystemProperty); }
            set { SetValue(NumeralSystemProperty, value); }
        }

        /// <summary>Shown when typed text is below Minimum.</summary>
        public string MinimumValueValidationMessage { get; set; }

        /// <summary>Shown when typed text is above Maximum.</summary>
        public string MaximumValueValidationMessage { get; set; }

        /// <summary>The text being typed, until it is taken; null when not editing.</summary>
        public string UserTypedString { get; private set; }

        /// <summary>The text box of the current template.</summary>
        public TextBox TextBox
        {
            get { return textBox; }
            private set
            {
                if (textBox == value)
                {
                    return;
                }
                if (textBox != null)
                {
                    textBox.TextChanged -= OnTextChanged;
                    textBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
                    textBox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
                }
                textBox = value;
                if (textBox != null)
                {
                    textBox.TextChanged += OnTextChanged;
                    textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
                    textBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextBox)));
            }
        }

        public void SelectAll()
        {
            textBox?.SelectAll();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (upButton != null)
            {
                upButton.Click -= OnUpClick;
            }
            if (downButton != null)
            {
                downButton.Click -= OnDownClick;
            }
            upButton = GetTemplateChild("PART_UpButton") as ButtonBase;
            downButton = GetTemplateChild("PART_DownButton") as ButtonBase;
            if (upButton != null)
            {
                upButton.Click += OnUpClick;
            }
            if (downButton != null)
            {
                downButton.Click += OnDownClick;
            }
            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && textBox != null)
            {
                textBox.Focus();
            }
        }

        private void OnUpClick(object sender, RoutedEventArgs e)
        {
            Step(SmallChange);
        }

        private void OnDownClick(object sender, RoutedEventArgs e)
        {
            Step(-SmallChange);
        }

        private void Step(double change)
        {
            Commit();
            Value = Math.Max(Minimum, Math.Min(Maximum, Value + change));
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!textBox.IsKeyboardFocusWithin)
            {
                return;
            }
            UserTypedString = textBox.Text;
            textBox.ToolTip = RangeMessage(textBox.Text);
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    Commit();
                    break;
                case Key.Up:
                    Step(SmallChange);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(-SmallChange);
                    e.Handled = true;
                    break;
            }
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Commit();
        }

        /// <summary>
        /// Takes the typed text into Value and shows Value formatted again.
        /// </summary>
        private void Commit()
        {
            if (UserTypedString == null || textBox == null)
            {
                return;
            }
            UserTypedString = null;
            BindingExpressionBase text = BindingOperations.GetBindingExpressionBase(textBox, TextBox.TextProperty);
            text?.UpdateSource();
            text?.UpdateTarget();
            textBox.ToolTip = null;
        }

        private string RangeMessage(string text)
        {
            double typed;
            if (NumeralSystem == NumeralSystem.Hexadecimal)
            {
                if (!ulong.TryParse(text, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ulong hex))
                {
                    return null;
                }
                typed = hex;
            }
            else if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
            {
                return null;
            }
            if (typed < Minimum)
            {
                return MinimumValueValidationMessage;
            }
            return typed > Maximum ? MaximumValueValidationMessage : null;
        }
    }
}
