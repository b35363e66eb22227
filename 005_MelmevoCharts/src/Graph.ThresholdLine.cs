using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.Charts
{
    /// <summary>
    /// Represents a horizontal line on a <see cref="Graph"/>.
    /// </summary>
    public class ThresholdLine : INotifyPropertyChanged
    {
        #region Fields
        private double thresholdValue;
        private Color color;
        private double thickness;
        private DashStyle dashStyle = DefaultDashStyle;
        private bool isLabelVisible = true;
        private string labelText;
        private string key;
        private bool draggable;
        private System.Windows.Media.ImageSource labelImage;
        private System.Action<ThresholdLineIconClickedEventArgs> imageClickCallBack;

        static ThresholdLine()
        {
            ThresholdLine.DefaultDashStyle.Freeze();
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when one of the property values changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ThresholdLine" /> class.
        /// </summary>
        public ThresholdLine()
        {
            // Both constructors pass through here, so every line starts with a thickness of 1 and
            // a frozen default dash style.
            this.thickness = 1;
            dashStyle = DefaultDashStyle;
            // A frozen DashStyle cannot be modified, and any attempt throws; it can also be shared
            // across threads. To change the pattern, assign a new DashStyle.
            dashStyle.Freeze();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ThresholdLine"/> class with the specified values.
        /// </summary>
        /// <param name="thresholdValue">The value where the threshold line should be placed.</param>
        /// <param name="color">The color of the threshold line</param>
        public ThresholdLine(string key, double thresholdValue, Color color, bool isLabelVisible = true, string labelText = null
            , bool draggable = false, System.Windows.Media.ImageSource labelImage = null, System.Action<ThresholdLineIconClickedEventArgs> imageClickCallBack = null)
            : this()
        {
            // Thickness and dash style cannot be passed here, so they keep the defaults set by the
            // parameterless constructor.
            this.key = key;
            this.thresholdValue = thresholdValue;
            this.color = color;
            this.isLabelVisible = isLabelVisible;
            this.labelText = labelText;
            this.draggable = draggable;
            this.labelImage = labelImage;
            // Key, Draggable, LabelImage and the icon callback have no setters, so they are fixed
            // once the line is constructed.
            this.imageClickCallBack = imageClickCallBack;
        }
        #endregion

        public System.Windows.Media.ImageSource LabelImage
        {
            get { return this.labelImage; }
        }

        public System.Action<ThresholdLineIconClickedEventArgs> ImageClickCallBack
        {
            get { return this.imageClickCallBack; }
        }

        public bool Draggable
        {
            get { return this.draggable; }
        }

        #region Properties

        /// <summary>
        /// Gets the default dash style for the threshold line (2,6).
        /// </summary>
        /// <value>The default dash style.</value>
        public static DashStyle DefaultDashStyle
        {
            // Each read builds a new, unfrozen DashStyle, so freezing one instance never affects
            // the next. Dashes are multiples of the pen thickness: at thickness 1 this draws 2
            // units, skips 6, and repeats every 8.
            get { return new DashStyle(new[] { 2d, 6d }, 0d); }
        }


        /// <summary>
        /// Gets the key for this line.
        /// </summary>
        /// <value>The key for this line.</value>
        public string Key
        {
            get { return this.key; }
        }

        /// <summary>
        /// Gets or sets the value where the threshold line should be placed.
        /// </summary>
        /// <value>The threshold value.</value>
        public double Value
        {
            get { return this.thresholdValue; }
            set
            {
                this.thresholdValue = value;
                this.PropertyChanged.Raise(this, "Value");
            }
        }

        /// <summary>
        /// Gets or sets the color of the threshold line.
        /// </summary>
        /// <value>The color of the threshold line.</value>
        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                this.PropertyChanged.Raise(this, "Color");
            }
        }

        /// <summary>
        /// Changes the color without notification. Listeners bound to Color keep the old color
        /// until RaiseColourChanged is called, which lets several changes be announced as one.
        /// </summary>
        public Color ColorChangeSilent
        {
            get { return this.color; }
            set
            {
                this.color = value;
            }
        }

        public void RaiseColourChanged()
        {
            // The name must be "Color", the property's name, for bindings to pick up the change.
            this.PropertyChanged.Raise(this, "Color");
        }

        /// <summary>
        /// Gets or sets the thickness of the threshold line.
        /// </summary>
        /// <value>The thickness of the threshold line.</value>
        public double Thickness
        {
            get { return this.thickness; }
            set
            {
                this.thickness = value;
                this.PropertyChanged.Raise(this, "Thickness");
            }
        }

        /// <summary>
        /// Gets or sets the dash style of the threshold line.
        /// </summary>
        /// <value>The dash style.</value>
        public DashStyle DashStyle
        {
            get { return this.dashStyle; }
            set
            {
                // A style assigned here is stored as passed and is not frozen.
                this.dashStyle = value;
                this.PropertyChanged.Raise(this, "DashStyle");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether label is visible.
        /// </summary>
        /// <value><c>true</c> if label is visible; otherwise, <c>false</c>.</value>
        public bool IsLabelVisible
        {
            get { return this.isLabelVisible; }
            set
            {
                this.isLabelVisible = value;
                this.PropertyChanged.Raise(this, "IsLabelVisible");
            }
        }

        public string LabelText
        {
            get { return this.labelText; }
            set
            {
                // Null is accepted and stored.
                this.labelText = value;
                this.PropertyChanged.Raise(this, "LabelText");
            }
        }

        #endregion
    }
}
