using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents an <see cref="ItemsControl"/> that displays <see cref="Region"/> objects on a <see cref="Graph"/> and is bound to the associated <see cref="Axis"/> objects.
    /// </summary>
    public class RegionLayer : ItemsControl
    {
        /// <summary>
        /// Identifies the XAxis property.
        /// </summary>
        public static readonly DependencyProperty XAxisProperty;

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RegionLayer"/> class.
        /// </summary>
        static RegionLayer()
        {
            // Register the XAxis DependencyProperty with its name, type, owner and default metadata.
            XAxisProperty = DependencyProperty.Register("XAxis", typeof(Axis), typeof(RegionLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

            // Override  DefaultStyle with our own style template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RegionLayer), new FrameworkPropertyMetadata(typeof(RegionLayer)));
        }
        #endregion

        /// <summary>
        /// Gets or sets the horizontal axis used by the graph on which this layer is displayed.
        /// </summary>
        [Description("Horizontal axis used by the Graph on which this RegionLayer is displayed."), Category("Common"), Browsable(true),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Axis XAxis
        {
            // Defaults to null until an axis is assigned. With
            // FrameworkPropertyMetadataOptions.None, a change does not by itself invalidate
            // measure, arrange or render.
            get { return (Axis)this.GetValue(XAxisProperty); }
            // Bindings and templates write through XAxisProperty directly, so logic added to this
            // setter would not run for them.
            set { this.SetValue(XAxisProperty, value); }
        }
    }
}
