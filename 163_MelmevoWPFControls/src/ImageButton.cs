namespace Melmevo.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.Core;

    /// <summary>
    /// Class that contains code used to show an image for the state of the button
    /// i.e. when hovering over the button will show a different image.
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary> String property that contains the path to the main image for the button </summary>
        public static readonly DependencyProperty ImageProperty;
        /// <summary> String property that contains the path to an image for when the hovering over the button</summary>
        public static readonly DependencyProperty HoverImageProperty;
        /// <summary> String property that contains the path to an image for when the button has been pressed </summary>
        public static readonly DependencyProperty PressedImageProperty;
        /// <summary> String property that contains the path to an image for when the button has been disabled </summary>
        public static readonly DependencyProperty DisabledImageProperty;

        /// <summary>
        /// Static constructor to register dependency properties.
        /// </summary>
        static ImageButton()
        {
            // Each path defaults to an empty string and is registered with AffectsRender, so
            // changing any of the four paths causes the button to be rendered again. This class
            // only stores the paths; choosing which one is shown for a state is left to the style.
            ImageProperty = DependencyProperty.Register(
                "Image",
                typeof(string),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            HoverImageProperty = DependencyProperty.Register(
                "HoverImage",
                typeof(string),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            PressedImageProperty = DependencyProperty.Register(
                "PressedImage",
                typeof(string),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            DisabledImageProperty = DependencyProperty.Register(
                "DisabledImage",
                typeof(string),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            // Points the default style lookup at the ImageButton type. Without it the theme style
            // for Button would be used, and nothing would use the image paths.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        /// <summary>
        /// Gets or sets a string representing the path to the main image for the button.
        /// </summary>
        [Description("Image")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Image
        {
            // The debugger steps over these accessors rather than into them.
            [DebuggerStepThrough]
            get { return (string)this.GetValue(ImageProperty); }
            // XAML and bindings call SetValue directly and skip this setter, so logic added here
            // would not run for them; use property metadata instead.
            [DebuggerStepThrough]
            set { this.SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets a string representing the path to an image for when the control is hovered over.
        /// </summary>
        [Description("HoverImage")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string HoverImage
        {
            [DebuggerStepThrough]
            get { return (string)this.GetValue(HoverImageProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(HoverImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets a string representing the path to an image for when the button is pressed.
        /// </summary>
        [Description("PressedImage")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PressedImage
        {
            [DebuggerStepThrough]
            get { return (string)this.GetValue(PressedImageProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(PressedImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets a string representing the path to an image for when the button is disabled.
        /// </summary>
        [Description("DisabledImage")]
        [Category("Common")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string DisabledImage
        {
            [DebuggerStepThrough]
            get { return (string)this.GetValue(DisabledImageProperty); }
            [DebuggerStepThrough]
            set { this.SetValue(DisabledImageProperty, value); }
        }
    }
}
