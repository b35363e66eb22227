using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.SatGen;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for TimelineView.xaml
    /// </summary>
    public partial class TimelineView : UserControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether user can or not edit.
        /// </summary>
        public bool CanEdit
        {
            // CanEdit defaults to true through its property metadata, so the timeline stays
            // editable unless a binding or a caller sets it to false.
            get { return (bool)this.GetValue(CanEditProperty); }
            set { this.SetValue(CanEditProperty, value); }
        }

        /// <summary>
        /// Identified the <see cref="CanEdit"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(TimelineView), new PropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineView"/> class.
        /// </summary>
        public TimelineView()
        {
            this.InitializeComponent();
        }
    }
}
