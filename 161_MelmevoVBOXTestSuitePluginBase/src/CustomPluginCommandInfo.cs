/*
 * Holds the command, image and tooltip for one custom plugin command, and notifies bound listeners
 * when any of them changes. Each setter stores the new value and raises PropertyChanged with the
 * property's name only when the value differs from the stored one, so assigning the same value
 * again raises nothing.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class CustomPluginCommandInfo : INotifyPropertyChanged
    {
        #region Fields

        private MelmevoCommand command;
        private BitmapImage imageSource;
        private String toolTip;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public MelmevoCommand Command
        {
            get
            {
                return command;
            }
            set
            {
                if (command != value)
                {
                    command = value;
                    // The name passed must match the property name exactly, or listeners bound to
                    // this property will not refresh.
                    PropertyChanged.Raise(this, "Command", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public BitmapImage ImageSource
        {
            get
            {
                return imageSource;
            }
            set
            {
                if (imageSource != value)
                {
                    imageSource = value;
                    PropertyChanged.Raise(this, "ImageSource", false);
                }
            }
        }

        public String ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                // String inequality compares text, so assigning an equal but separate string
                // instance raises no event.
                if (toolTip != value)
                {
                    toolTip = value;
                    PropertyChanged.Raise(this, "ToolTip", false);
                }
            }
        }

        #endregion
    }
}
