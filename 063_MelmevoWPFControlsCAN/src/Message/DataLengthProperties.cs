/*
 * Edits a CAN message's data length code and keeps a list of allowed codes, which depends on
 * whether the frame is CAN FD and whether code zero is allowed. Changing either flag rebuilds the
 * list through DataMessageConstrainer and moves the current code to the list's last entry if the
 * code is no longer in it. Turning ShowFlexibleDataRateCan off forces the FD flag off, which
 * rebuilds the list through the same path. The control is valid when both of its hosted child
 * elements are valid.
 */
using System.Collections.Generic;
using System.Windows;
using Melmevo.DataSource.Can;

namespace Melmevo.WPF.Controls.CAN.Message
{
    public partial class DataLengthProperties : ComponentControlBase
    {
        /// <summary>
        /// Stays null until the constructor's first call to UpdateValidDataLengthCodes.
        /// </summary>
        private List<byte> validDataLengthCodes;

        public DataLengthProperties() : base()
        {
            InitializeComponent();
            // Needed because the flag callbacks do not fire for their default false values, and
            // without this call the list would stay null.
            UpdateValidDataLengthCodes(IsFlexibleDataRateCan, AllowDataLengthCodeZero);
        }

        public static readonly DependencyProperty IsFlexibleDataRateCanProperty =
            DependencyProperty.Register("IsFlexibleDataRateCan", typeof(bool), typeof(DataLengthProperties),
                new PropertyMetadata(IsFlexibleDataRateCanChanged));

        public bool IsFlexibleDataRateCan
        {
            get => (bool)GetValue(IsFlexibleDataRateCanProperty);
            set => SetValue(IsFlexibleDataRateCanProperty, value);
        }

        private static void IsFlexibleDataRateCanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(!(d is DataLengthProperties dataLengthPropertiesUserControl))
            {
                return;
            }

            // Reads the new value from the event arguments, together with the current zero-code
            // setting.
            dataLengthPropertiesUserControl.UpdateValidDataLengthCodes((bool)e.NewValue, dataLengthPropertiesUserControl.AllowDataLengthCodeZero);
        }

        public static readonly DependencyProperty ShowFlexibleDataRateCanProperty =
            DependencyProperty.Register("ShowFlexibleDataRateCan", typeof(bool), typeof(DataLengthProperties),
                new PropertyMetadata(ShowFlexibleDataRateCanChanged));

        public bool ShowFlexibleDataRateCan
        {
            get => (bool)GetValue(ShowFlexibleDataRateCanProperty);
            set => SetValue(ShowFlexibleDataRateCanProperty, value);
        }

        private static void ShowFlexibleDataRateCanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Returns unless the new value is false, so showing the option again leaves
            // IsFlexibleDataRateCan as it was.
            if (!(d is DataLengthProperties dataLengthPropertiesUserControl) || !(e.NewValue is bool) || (bool)e.NewValue)
            {
                return;
            }

            dataLengthPropertiesUserControl.IsFlexibleDataRateCan = false;
        }

        public static readonly DependencyProperty AllowDataLengthCodeZeroProperty =
            DependencyProperty.Register("AllowDataLengthCodeZero", typeof(bool), typeof(DataLengthProperties),
                new PropertyMetadata(false, AllowDataLengthCodeZeroChanged));

        public bool AllowDataLengthCodeZero
        {
            get => (bool)GetValue(AllowDataLengthCodeZeroProperty);
            set => SetValue(AllowDataLengthCodeZeroProperty, value);
        }

        private static void AllowDataLengthCodeZeroChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(!(d is DataLengthProperties dataLengthPropertiesUserControl))
            {
                return;
            }

            dataLengthPropertiesUserControl.UpdateValidDataLengthCodes(dataLengthPropertiesUserControl.IsFlexibleDataRateCan, (bool)e.NewValue);
        }

        /// <summary>
        /// Has no change callback, so a code set outside ValidDataLengthCodes is corrected only
        /// when one of the flags changes.
        /// </summary>
        public static readonly DependencyProperty DataLengthCodeProperty =
            DependencyProperty.Register("DataLengthCode", typeof(byte), typeof(DataLengthProperties),
                new PropertyMetadata((byte)8));

        public byte DataLengthCode
        {
            get => (byte)GetValue(DataLengthCodeProperty);
            set => SetValue(DataLengthCodeProperty, value);
        }

        public List<byte> ValidDataLengthCodes
        {
            get => validDataLengthCodes;
            set
            {
                validDataLengthCodes = value;
                OnPropertyChanged(nameof(ValidDataLengthCodes));
            }
        }

        private void UpdateValidDataLengthCodes(bool isFlexibleDataRateCan, bool allowDataLengthCodeZero)
        {
            ValidDataLengthCodes = new List<byte>(DataMessageConstrainer.GetSupportedDataLengthCodes(isFlexibleDataRateCan, allowDataLengthCodeZero));

            // A code no longer allowed falls back to the last entry; an empty list would throw
            // ArgumentOutOfRangeException at index -1.
            if (!ValidDataLengthCodes.Contains(DataLengthCode))
            {
                DataLengthCode = ValidDataLengthCodes[ValidDataLengthCodes.Count - 1];
            }
        }

        /// <summary>
        /// Both hosts must be valid.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid()
        {
            return IsFlexibleDatarateCanFrameHost.IsValid && DataLengthCodeHost.IsValid;
        }
    }
}
