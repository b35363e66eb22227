using System.Collections.ObjectModel;
using System.Windows;
using Melmevo.DataSource;
// ReSharper disable EventExceptionNotDocumented

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Provides and edits data regarding the data format used by a CAN signal.
    /// </summary>
    public partial class DataFormatComboBox
    {
        /// <summary>
        /// The allowed data formats property
        /// </summary>
        public static readonly DependencyProperty AllowedDataFormatsProperty = DependencyProperty.Register("AllowedDataFormats", typeof(ObservableCollection<DataFormat>), typeof(DataFormatComboBox));

        /// <summary>
        /// The selected data format property
        /// </summary>
        public static readonly DependencyProperty SelectedDataFormatProperty = DependencyProperty.Register("SelectedDataFormat", typeof(DataFormat), typeof(DataFormatComboBox));

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFormatComboBox"/> class.
        /// </summary>
        public DataFormatComboBox()
        {
            // AllowedDataFormats has no default value, so the combo box stays empty until a
            // collection is supplied.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the allowed data formats.
        /// </summary>
        /// <value>
        /// The allowed data formats.
        /// </value>
        public ObservableCollection<DataFormat> AllowedDataFormats
        {
            // The cast accepts null, which is the value when no collection has been assigned.
            get => (ObservableCollection<DataFormat>)GetValue(AllowedDataFormatsProperty);
            set => SetValue(AllowedDataFormatsProperty, value);
        }

        /// <summary>
        /// Gets or sets the selected data format.
        /// </summary>
        /// <value>
        /// The selected data format.
        /// </value>
        public DataFormat SelectedDataFormat
        {
            // The value is unboxed, so a null value would throw; the property defaults to the
            // enum's zero value.
            get => (DataFormat)GetValue(SelectedDataFormatProperty);
            set => SetValue(SelectedDataFormatProperty, value);
        }

        /// <summary>
        /// Determines whether all logical children are valid.
        /// </summary>
        /// <returns><c>true</c> if all children are valid, <c>false</c> otherwise.</returns>
        protected override bool AreAllLogicalChildrenValid() => SignalDataFormatHost.IsValid;
    } // End of class.
} // End of namespace.
