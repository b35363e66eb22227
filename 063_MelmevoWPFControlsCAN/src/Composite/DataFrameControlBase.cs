/*
 * Base class for a user control that edits a CAN DataFrame. It exposes the frame and two display
 * flags as dependency properties for binding, and the plain property MaximumIdentifier, which
 * notifies through INotifyPropertyChanged. Assigning FrameToEdit through its property moves the
 * PropertyChanged subscription from the previous frame to the new one before storing the value.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Melmevo.DataSource.Can;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    public class DataFrameControlBase : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered under the name FrameToEdit, which is the name bindings and XAML use, although
        /// the field is called MessageToEditProperty.
        /// </summary>
        public static readonly DependencyProperty MessageToEditProperty = DependencyProperty.Register("FrameToEdit", typeof(DataFrame), typeof(DataFrameControlBase));

        public DataFrame FrameToEdit
        {
            get { return (DataFrame)GetValue(MessageToEditProperty); }
            set
            {
                // The old frame is unsubscribed first, so a frame that has been replaced no longer
                // calls back into this control.
                if (this.FrameToEdit != null)
                {
                    this.FrameToEdit.PropertyChanged -= MessagePropertyChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += MessagePropertyChanged;
                }

                SetValue(MessageToEditProperty, value);
            }
        }

        private void MessagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty DisplayFlexibleDataRateCanProperty =
            DependencyProperty.Register("DisplayFlexibleDataRateCan", typeof(bool), typeof(DataFrameControlBase));

        public bool DisplayFlexibleDataRateCan
        {
            get { return (bool)GetValue(DisplayFlexibleDataRateCanProperty); }
            set { SetValue(DisplayFlexibleDataRateCanProperty, value); }
        }

        /// <summary>
        /// Defaults to false. DisplayFlexibleDataRateCan has no explicit default, so it also starts
        /// as false, the default for bool.
        /// </summary>
        public static readonly DependencyProperty AllowDataLengthCodeZeroProperty =
            DependencyProperty.Register("AllowDataLengthCodeZero", typeof(bool), typeof(DataFrameControlBase), new PropertyMetadata(false));

        public bool AllowDataLengthCodeZero
        {
            get { return (bool)GetValue(AllowDataLengthCodeZeroProperty); }
            set { SetValue(AllowDataLengthCodeZeroProperty, value); }
        }

        /// <summary>
        /// Held in a plain field rather than a dependency property, so bindings see changes only
        /// through OnPropertyChanged.
        /// </summary>
        private int maximumIdentifier;

        public int MaximumIdentifier
        {
            get { return maximumIdentifier; }
            set
            {
                maximumIdentifier = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example MaximumIdentifier, so
        /// setters call this with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
