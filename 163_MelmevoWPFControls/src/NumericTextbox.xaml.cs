/*
 * A WPF user control that edits a nullable double as text. It keeps a string, TextDisplayed, and a
 * number, Value, in step through their change callbacks, and reports emptiness and range problems
 * through IDataErrorInfo. Setting Value or Precision formats the number into TextDisplayed.
 * Setting TextDisplayed parses it back into Value, or sets an invalid flag when parsing fails and
 * leaves Value as it was. On load, errors already on the inner text box and its visual children
 * are re-applied, and the binding source is pushed once so messages appear before the first edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.WPF.Controls.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for NumericTextbox.xaml
    /// </summary>
    public partial class NumericTextbox : UserControl, IDataErrorInfo, IWaterMarkSupportingControl
    {
        private bool invalidNumericValue = false;

        /// <summary>
        /// Builds the control's content from the XAML at this component pack URI; txtNumber and the
        /// myControl_Loaded handler used below belong to that view, so nothing touching them can
        /// run before this call.
        /// </summary>
        public NumericTextbox()
        {
            ResourceLoaderExtensions.LoadViewFromUri(this, "/Melmevo.WPF.Controls;component/numerictextbox/numerictextbox.xaml");
        }

        #region Event Handlers
        /// <summary>
        /// Raised with null event args at the end of ValueChanged, which also runs when only
        /// Precision changes, so listeners can fire without the number changing.
        /// </summary>
        public event EventHandler ContentsChanged;
        #endregion

        /// <summary>
        /// An empty default makes Validate fall back to the formatted resource message; the same
        /// applies to the minimum and empty messages below.
        /// </summary>
        public static readonly DependencyProperty MaximumValueValidationMessageProperty =
           DependencyProperty.Register("MaximumValueValidationMessage", typeof(string), typeof(NumericTextbox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UpdateValueOnPropertyChangedProperty =
            DependencyProperty.Register("UpdateValueOnPropertyChanged", typeof(bool), typeof(NumericTextbox), new PropertyMetadata(false, UpdateValueOnPropertyChanged_Changed));

        public static readonly DependencyProperty MinimumValueValidationMessageProperty =
           DependencyProperty.Register("MinimumValueValidationMessage", typeof(string), typeof(NumericTextbox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty EmptyValueValidationMessageProperty =
            DependencyProperty.Register("EmptyValueValidationMessage", typeof(string), typeof(NumericTextbox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so a null Value passes validation unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty CanBeEmptyProperty = DependencyProperty.Register("CanBeEmpty", typeof(bool), typeof(NumericTextbox), new PropertyMetadata(true));

        public bool UpdateValueOnPropertyChanged
        {
            get { return (bool)GetValue(UpdateValueOnPropertyChangedProperty); }
            set { SetValue(UpdateValueOnPropertyChangedProperty, value); }
        }

        /// <summary>
        /// When the flag becomes true, this replaces the inner text box's Text binding with a
        /// two-way binding to this control's TextDisplayed, found by the element name "myControl".
        /// That binding updates on every keystroke and validates through IDataErrorInfo. Setting
        /// the flag back to false does nothing, so the keystroke binding stays in place.
        /// </summary>
        private static void UpdateValueOnPropertyChanged_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var textBox = d as NumericTextbox;
                var binding = new Binding("TextDisplayed")
                {
                    ElementName = "myControl",
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    ValidatesOnDataErrors = true,
                    Mode = BindingMode.TwoWay,
                };

                textBox.txtNumber.SetBinding(TextBox.TextProperty, binding);
            }
        }

        [Description("Message to be displayed when maximum value exceeded. Leave it unset to use default message")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MaximumValueValidationMessage
        {
            get { return (string)GetValue(MaximumValueValidationMessageProperty); }
            set { SetValue(MaximumValueValidationMessageProperty, value); }
        }

        [Description("Message to be displayed when Minimum value exceeded. Leave it unset to use default message")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string MinimumValueValidationMessage
        {
            get { return (string)GetValue(MinimumValueValidationMessageProperty); }
            set { SetValue(MinimumValueValidationMessageProperty, value); }
        }

        [Description("Message to be displayed when Empty value exceeded. Leave it unset to use default message")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string EmptyValueValidationMessage
        {
            get { return (string)GetValue(EmptyValueValidationMessageProperty); }
            set { SetValue(EmptyValueValidationMessageProperty, value); }
        }

        [Description("Says whether Empty is valid or not")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool CanBeEmpty
        {
            get { return (bool)GetValue(CanBeEmptyProperty); }
            set { SetValue(CanBeEmptyProperty, value); }
        }

        [Description("Maximum limit")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Nullable<double> Maximum
        {
            get { return (Nullable<double>)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Null means there is no upper bound, and Validate skips the check; Minimum below works
        /// the same way for the lower bound.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(Nullable<double>), typeof(NumericTextbox),
        new PropertyMetadata(null));

        [Description("Minimum Limit")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Nullable<double> Minimum
        {
            get { return (Nullable<double>)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(Nullable<double>), typeof(NumericTextbox),
        new PropertyMetadata(null));

        /// <summary>
        /// Runs when Value changes, including through a binding or the default, and is reused by
        /// PrecisionChanged. It writes the formatted number into TextDisplayed, which in turn
        /// triggers TextDisplayedChanged.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = (NumericTextbox)d;
            //// This method will be called when default value get set or when Value get set
            //// by binding, so we should Reset invalidNumericValue here as we need to clear
            //// validation errors
            numericTextBox.invalidNumericValue = false;
            if (!numericTextBox.Value.HasValue)
            {
                numericTextBox.TextDisplayed = string.Empty;
            }
            else if (numericTextBox.Precision.HasValue)
            {
                // Builds a custom format with one zero per decimal place. Precision 3 gives
                // "0.000", so 2.5 shows as "2.500". A Precision of 0 or less keeps "0" and rounds
                // to a whole number, so 7.8 shows as "8".
                string format = "0";
                if (numericTextBox.Precision.Value > 0)
                {
                    format += ".";
                    var i = 0;
                    while (i < numericTextBox.Precision.Value)
                    {
                        format += "0";
                        i++;
                    }
                }
                // The formatted text goes through TextDisplayedChanged and is parsed back into
                // Value, so format rounding becomes the stored number. For example, 3.14159 with
                // Precision 2 becomes the text "3.14" and a Value of 3.14. The nested ValueChanged
                // then produces the same text, so the loop stops there.
                numericTextBox.TextDisplayed = numericTextBox.Value.Value.ToString(format);
            }
            else
            {
                numericTextBox.TextDisplayed = numericTextBox.Value.Value.ToString();
            }

            // Checked because the event has no handlers until someone subscribes.
            if (numericTextBox.ContentsChanged != null)
            {
                numericTextBox.ContentsChanged(numericTextBox, null);
            }
        }

        [Description("Value")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Nullable<double> Value
        {
            get { return (Nullable<double>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Nullable<double>), typeof(NumericTextbox),
            new PropertyMetadata(null, ValueChanged));

        private static void TextDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = (NumericTextbox)d;
            //// In cases where the validation engine hasn't caught the invalid value
            //// this prevents numbers being silently changed (e.g. "3.14$" being changed to "3.14")
            //// instead, we catch any such exception and block propagation of the value to the rest of the application
            numericTextBox.invalidNumericValue = false;
            if (!string.IsNullOrEmpty(numericTextBox.TextDisplayed))
            {
                try
                {
                    // If the parsed number equals the current Value, the property does not change
                    // and no callback runs, so text such as "3.10" over a Value of 3.1 stays
                    // exactly as typed.
                    numericTextBox.Value = Convert.ToDouble(numericTextBox.TextDisplayed);
                }
                catch
                {
                    numericTextBox.invalidNumericValue = true;
                }
            }
            else
            {
                numericTextBox.Value = null;
            }
        }

        [Description("TextDisplayed")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string TextDisplayed
        {
            get { return (string)GetValue(TextDisplayedProperty); }
            set { SetValue(TextDisplayedProperty, value); }
        }

        public static readonly DependencyProperty TextDisplayedProperty =
            DependencyProperty.Register("TextDisplayed", typeof(string), typeof(NumericTextbox),
            new PropertyMetadata(null, TextDisplayedChanged));

        /// <summary>
        /// Reformats the current Value with the new precision. The Precision event args passed
        /// along are ignored by ValueChanged.
        /// </summary>
        private static void PrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueChanged(d, e);
        }

        [Description("Number of displayed fractional decimal places.  The default is null which indicates displaying all digits.")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Nullable<int> Precision
        {
            get { return (Nullable<int>)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register("Precision", typeof(Nullable<int>), typeof(NumericTextbox),
            new PropertyMetadata(null, PrecisionChanged));

        /// <summary>
        /// Null means no object-level error; every message comes through the indexer instead.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Called by bindings that have ValidatesOnDataErrors set. Validate ignores the property
        /// name, so every bound property gets the same message.
        /// </summary>
        public string this[string columnName]
        {
            get { return Validate(columnName); }
        }

        #region Helpers

        /// <summary>
        /// Returns the first failing rule in a fixed order: unparsable text, then emptiness, then
        /// minimum, then maximum. It returns null when all pass. For example, with Minimum 0,
        /// Maximum 10 and a Value of -5, the minimum rule returns its message and the maximum rule
        /// is never reached.
        /// </summary>
        private string Validate(string propertyName)
        {
            if (this.invalidNumericValue)
            {
                return Properties.Resources.InvalidNumericValue;
            }

            // Emptiness is an error only when CanBeEmpty is false; a null Value then skips the
            // range checks below.
            if (!Value.HasValue && !CanBeEmpty)
            {
                if (!string.IsNullOrEmpty(EmptyValueValidationMessage))
                {
                    return EmptyValueValidationMessage;
                }
                else
                {
                    return Properties.Resources.EmptyValidationError;
                }
            }

            // If Minimum is set above Maximum, a value below Minimum reports the minimum message
            // first.
            if (Value.HasValue && Minimum.HasValue)
            {
                if (Value.Value < Minimum.Value)
                {
                    if (!string.IsNullOrEmpty(MinimumValueValidationMessage))
                    {
                        return MinimumValueValidationMessage;
                    }
                    else
                    {
                        // Fills the resource format string with the limit's default ToString text.
                        return string.Format(Properties.Resources.TooSmallValidationError, Minimum.Value.ToString());
                    }
                }
            }

            if (Value.HasValue && Maximum.HasValue)
            {
                if (Value.Value > Maximum.Value)
                {
                    if (!string.IsNullOrEmpty(MaximumValueValidationMessage))
                    {
                        return MaximumValueValidationMessage;
                    }
                    else
                    {
                        return string.Format(Properties.Resources.TooLargeValidationError, Maximum.Value.ToString());
                    }
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Reflects only the last successfully parsed number, so this returns false while
        /// unparsable text is shown over an earlier valid value.
        /// </summary>
        public bool IsEmpty()
        {
            return !this.Value.HasValue;
        }

        /// <summary>
        /// Queued at Input priority, so the work runs after this handler returns rather than during
        /// Loaded itself. UpdateSource needs txtNumber to have a Text binding, from the XAML or
        /// from UpdateValueOnPropertyChanged; otherwise GetBindingExpression returns null.
        /// </summary>
        private void myControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Will refresh the binding source on initial UI opening.This will 
            // refresh the UI showing validation errors until 
            // the first change we make in the UI
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                this.ReMarkInvalid(this.txtNumber);
                // Pushing the current text into TextDisplayed runs validation at once, so, for
                // example, an empty box with CanBeEmpty set to false shows its error before any
                // typing.
                txtNumber.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }), System.Windows.Threading.DispatcherPriority.Input);

        }

        /// <summary>
        /// Walks the visual tree depth-first from obj. For each element with errors, it clears and
        /// re-applies each error on its binding. The errors are copied into a new list first
        /// because ClearInvalid changes the collection being enumerated.
        /// </summary>
        private void ReMarkInvalid(DependencyObject obj)
        {
            if (Validation.GetHasError(obj))
            {
                foreach (var error in new List<ValidationError>(Validation.GetErrors(obj)))
                {
                    Validation.ClearInvalid((BindingExpressionBase)error.BindingInError);

                    // If binding is set with NotifyOnValidationError then, when it clear old error,
                    // it will raise Validation.Error event with action Removed. clear invalid should not
                    // raise this event as we have cleared validation errors.
                    Validation.MarkInvalid((BindingExpressionBase)error.BindingInError, error);
                }
            }

            // Recurses into every visual child, so errors on nested elements of the text box
            // template are handled too.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i)
                ReMarkInvalid(VisualTreeHelper.GetChild(obj, i));
        }
    }
}
