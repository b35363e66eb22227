/*
 * A user control that shows a title in an upper section and a description in a lower section, each
 * with its own background brush. All four values are dependency properties so they can be set from
 * XAML, bound or styled. The CLR properties only wrap GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class DeviceBlock : UserControl
    {
        /// <summary>
        /// Both text properties default to null. With FrameworkPropertyMetadataOptions.None they
        /// bind one-way by default and request no layout or render invalidation of their own.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(DeviceBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(DeviceBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// These System.ComponentModel attributes only affect designer property grids: they supply
        /// the tooltip text, group the property under "Common", and keep it visible and serialized.
        /// </summary>
        [System.ComponentModel.Description("The title of this block displayed in the upper section with a large font")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public string Title
        {
            // Keep these wrappers free of logic, because XAML and bindings set the dependency
            // property directly and bypass the CLR accessors.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        [System.ComponentModel.Description("The description displayed in the lower part of this block")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// The title band defaults to Transparent, so whatever lies behind the control shows
        /// through until a brush is set.
        /// </summary>
        public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register(nameof(TitleBackground), typeof(Brush), typeof(DeviceBlock), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.None));

        [System.ComponentModel.Description("The background brush for the upper section with the title")]
        [System.ComponentModel.Category("Brushes")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush TitleBackground
        {
            get { return (Brush)GetValue(TitleBackgroundProperty); }
            set { SetValue(TitleBackgroundProperty, value); }
        }

        /// <summary>
        /// The description band defaults to the shared SkyBlue brush from Brushes.
        /// </summary>
        public static readonly DependencyProperty DescriptionBackgroundProperty = DependencyProperty.Register(nameof(DescriptionBackground), typeof(Brush), typeof(DeviceBlock), new FrameworkPropertyMetadata(Brushes.SkyBlue, FrameworkPropertyMetadataOptions.None));

        [System.ComponentModel.Description("The background brush for the lower section with the description")]
        [System.ComponentModel.Category("Brushes")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Brush DescriptionBackground
        {
            get { return (Brush)GetValue(DescriptionBackgroundProperty); }
            set { SetValue(DescriptionBackgroundProperty, value); }
        }

        public DeviceBlock()
        {
            InitializeComponent();
        }
    }
}
