/*
 * A review panel that exposes two bindable settings: the survey type and whether to show height.
 * It also exposes DirectionText, a computed label chosen from the survey type. DirectionText has
 * no storage of its own, so the control raises PropertyChanged for it whenever SurveyType changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for DatumAndHeadingReviewControl.xaml
    /// </summary>
    public partial class DatumAndHeadingReviewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to SurveyTargetOrigin, so DirectionText reads as Heading until a binding sets
        /// another type.
        /// </summary>
        public static readonly DependencyProperty SurveyTypeProperty =
            DependencyProperty.Register("SurveyType", typeof(LocalDatumSurveyType), typeof(DatumAndHeadingReviewControl), new PropertyMetadata(LocalDatumSurveyType.SurveyTargetOrigin, OnSurveyTypeChanged));

        /// <summary>
        /// Holds no callback, because no computed property here depends on it.
        /// </summary>
        public static readonly DependencyProperty ShowHeightInOriginTextProperty =
            DependencyProperty.Register("ShowHeightInOriginText", typeof(bool), typeof(DatumAndHeadingReviewControl), new PropertyMetadata(false));
        public DatumAndHeadingReviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by WPF after each SurveyType change. It re-announces DirectionText so that
        /// bindings read the new label. Without this the label would keep the value from the first
        /// read.
        /// </summary>
        private static void OnSurveyTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DatumAndHeadingReviewControl;

            if (control != null)
            {
                control.PropertyChanged?.Invoke(control, new PropertyChangedEventArgs(nameof(DirectionText)));
            }
        }

        public LocalDatumSurveyType SurveyType
        {
            get { return (LocalDatumSurveyType)GetValue(SurveyTypeProperty); }
            set { SetValue(SurveyTypeProperty, value); }
        }

        /// <summary>
        /// SurveyTargetOrigin gives the Heading resource. Every other survey type gives
        /// TrackDirection.
        /// </summary>
        public string DirectionText
        {
            get { return SurveyType == LocalDatumSurveyType.SurveyTargetOrigin ? Properties.Resources.Heading : Properties.Resources.TrackDirection; }
        }
        public bool ShowHeightInOriginText
        {
            get { return (bool)GetValue(ShowHeightInOriginTextProperty); }
            set { SetValue(ShowHeightInOriginTextProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
