// Stand-in for the QuaneniaSoftware.Editors.Wpf library (QuaneniaSoftware.Windows.Controls.Editors): an edit box
// for one value of type T, typed as text and converted on commit.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.Editors
{
    public abstract class PartEditBoxBase<T> : TextBox
        where T : struct
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(T?), typeof(PartEditBoxBase<T>),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public T? Value
        {
            get => (T?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected abstract bool TryConvertFromString(string textToConvert, bool canCoerce, out T? value);

        protected abstract string ConvertToString(T? value);

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        private void Commit()
        {
            if (TryConvertFromString(Text, true, out T? value))
            {
                Value = value;
            }
            else
            {
                Text = ConvertToString(Value);
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PartEditBoxBase<T>)d;
            box.Text = box.ConvertToString((T?)e.NewValue);
        }
    }
}
