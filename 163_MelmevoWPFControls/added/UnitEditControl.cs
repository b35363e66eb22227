using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A box that edits a number of an object (DataSource, the settings or session data that holds
    /// it). The text shows Value; typed text is taken when the box loses focus or Enter is pressed.
    /// With NotifyOnValidationError, the holder's error for the bound property (IDataErrorInfo) is
    /// shown as the box's tooltip.
    /// </summary>
    public class UnitEditControl : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(UnitEditControl),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(UnitEditControl), new PropertyMetadata(null, OnDataSourceChanged));

        public static readonly DependencyProperty NotifyOnValidationErrorProperty =
            DependencyProperty.Register(nameof(NotifyOnValidationError), typeof(bool), typeof(UnitEditControl), new PropertyMetadata(false, OnDataSourceChanged));

        public UnitEditControl()
        {
            LostFocus += (s, e) => TakeText();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    TakeText();
                }
            };
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public object DataSource
        {
            get => GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public bool NotifyOnValidationError
        {
            get => (bool)GetValue(NotifyOnValidationErrorProperty);
            set => SetValue(NotifyOnValidationErrorProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UnitEditControl)d;
            box.Text = double.IsNaN((double)e.NewValue) ? string.Empty : ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            box.ShowError();
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UnitEditControl)d;
            if (e.OldValue is INotifyPropertyChanged oldHolder)
            {
                oldHolder.PropertyChanged -= box.HolderPropertyChanged;
            }

            if (e.NewValue is INotifyPropertyChanged newHolder)
            {
                newHolder.PropertyChanged += box.HolderPropertyChanged;
            }

            box.ShowError();
        }

        private void HolderPropertyChanged(object sender, PropertyChangedEventArgs e) => ShowError();

        private void TakeText()
        {
            if (IsReadOnly)
            {
                return;
            }

            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                Value = value;
            }
            else
            {
                Text = Value.ToString(CultureInfo.CurrentCulture);
            }
        }

        private void ShowError()
        {
            string path = BindingOperations.GetBinding(this, ValueProperty)?.Path?.Path;
            string error = NotifyOnValidationError && DataSource is IDataErrorInfo holder && !string.IsNullOrEmpty(path) ? holder[path] : null;
            ToolTip = string.IsNullOrEmpty(error) ? null : error;
        }
    }
}
