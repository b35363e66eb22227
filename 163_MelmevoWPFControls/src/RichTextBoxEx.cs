/*
 * Extends RichTextBox with two string dependency properties whose change callbacks load RTF
 * content into the box's current selection. RtfFile reads from a file on disk and RtfResource
 * reads from an application resource addressed by a relative URI. Loading happens only when the
 * property value changes, so setting the same path again does not reload, and clearing a property
 * leaves the loaded content in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Extends the Windows WPF built-in RichTextBox class to allow specifying the path to an RTF file to be loaded.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        public static readonly DependencyProperty RtfFileProperty =
           DependencyProperty.Register("RtfFile", typeof(string), typeof(RichTextBoxEx),
               new FrameworkPropertyMetadata((string)null,
                   FrameworkPropertyMetadataOptions.None,
                   new PropertyChangedCallback(OnRtfFilePropertyChanged)));

        [Description("Path to the RTF file to load.  Setting this property attempts to load the specified file.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string RtfFile
        {
            get { return (string)GetValue(RtfFileProperty); }
            set { SetValue(RtfFileProperty, value); }
        }

        private static void OnRtfFilePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // File.Exists returns false for a null, empty or missing path, so such values are
            // ignored and the existing content stays.
            if (File.Exists(e.NewValue as string))
            {
                // The cast relies on the property being registered with RichTextBoxEx as its owner
                // type.
                RichTextBoxEx rtbe = dependencyObject as RichTextBoxEx;
                using (Stream stream = File.OpenRead(e.NewValue as string))
                {
                    // Loading into Selection replaces only the selected range; with just a caret
                    // and no selection, the RTF is inserted at the caret rather than replacing the
                    // whole document.
                    rtbe.Selection.Load(stream, DataFormats.Rtf);
                }
            }
        }

        public static readonly DependencyProperty RtfResourceProperty =
          DependencyProperty.Register("RtfResource", typeof(string), typeof(RichTextBoxEx),
              new FrameworkPropertyMetadata((string)null,
                  FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnRtfResourcePropertyChanged)));

        [Description("Resource path to an RTF file (e.g. /Docs/LabSat3W.rtf). Setting this property attempts to load the file.")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string RtfResource
        {
            get { return (string)GetValue(RtfResourceProperty); }
            set { SetValue(RtfResourceProperty, value); }
        }

        private static void OnRtfResourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            string resource = e.NewValue as string;
            // Null, empty and whitespace-only values skip loading, so resetting the property does
            // not attempt a lookup.
            if (string.IsNullOrWhiteSpace(resource))
                return;
            RichTextBoxEx rtb = dependencyObject as RichTextBoxEx;
            // The string is resolved as a relative URI against the application's resources, for
            // example /Docs/Help.rtf.
            var resourceStream = Application.GetResourceStream(new Uri(resource, UriKind.Relative));
            // The resource stream is disposed once the RTF has been read.
            using (Stream stream = resourceStream.Stream)
            {
                rtb.Selection.Load(stream, DataFormats.Rtf);
            }
        }

    }
}
