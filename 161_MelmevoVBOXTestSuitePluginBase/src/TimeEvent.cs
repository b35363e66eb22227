using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using System.ComponentModel;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Represent an event which has a key, an UTCTime and caption. When in rename model, underline the caption and editable.
    /// </summary>
    public class TimeEvent : INotifyPropertyChanged
    {
        private string caption;
        private bool renameMode;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeEvent"/> class.
        /// </summary>
        public TimeEvent()
        {
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; internal set; }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return caption; }

            set
            {
                // A null or empty caption is ignored and the old one is kept; an unchanged caption
                // raises no notification.
                if (caption != value && !string.IsNullOrEmpty(value))
                {
                    caption = value;
                    PropertyChanged.Raise(this, "Caption");
                }

                // This runs even when the caption was rejected, so any assignment leaves rename
                // mode.
                RenameMode = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [rename mode].
        /// </summary>
        /// <value><c>true</c> if [rename mode]; otherwise, <c>false</c>.</value>
        public bool RenameMode
        {
            get { return this.renameMode; }

            set
            {
                if (this.renameMode != value)
                {
                    this.renameMode = value;
                    PropertyChanged.Raise(this, "RenameMode");

                    // The rename message is sent only on the change from true to false. Setting
                    // false while already false sends nothing.
                    if (value == false)
                    {
                        WeakReferenceMessenger.Default.Send(new TimeEventRenamedMessage(this));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the UTC time.
        /// </summary>
        /// <value>The UTC time.</value>
        public double UtcTime { get; internal set; }

        /// <summary>
        /// Gets the event type id.
        /// </summary>
        /// <value> The event type id. </value>
        public string EventTypeId { get; internal set; }

        /// <summary>
        /// Gets the colour of the time event.
        /// </summary>
        public System.Windows.Media.Color TimeEventColor { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            // An event with a null or empty key counts as empty, whatever its caption or time.
            get { return string.IsNullOrEmpty(Key); }
        }
    }
}
