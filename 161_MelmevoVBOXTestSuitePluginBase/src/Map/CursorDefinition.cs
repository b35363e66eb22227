using Melmevo.Core;
using System.ComponentModel;
using System.Collections.Generic;
using Melmevo.WPF.Controls;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Type that will hold a set of configurations designed to be used when drawing markers on a map.
    /// </summary>
    [DataContract]
    public class CursorDefinition : INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// The various cursor types available.
        /// </summary>
        [DataContract]
        public enum Type
        {
            /// <summary>
            /// A cross on the map is to be used as a map cursor.
            /// </summary>
            [EnumMember]
            Cross,

            /// <summary>
            /// A circle on the map is to be used as a map cursor.
            /// </summary>
            [EnumMember]
            Circle,

            /// <summary>
            /// A triangle on the map is to be used as a map cursor.
            /// </summary>
            [EnumMember]
            Triangle,

            /// <summary>
            /// A square on the map is to be used as a map cursor.
            /// </summary>
            [EnumMember]
            Square
        }

        /// <summary>
        /// The size of the cursor to be used in pixels.
        /// </summary>
        [DataMember]
        private int size;

        /// <summary>
        /// The colour of the cursor.
        /// </summary>
        [DataMember]
        private Color color;

        /// <summary>
        /// The thickness of the cursor.
        /// </summary>
        [DataMember]
        private int thickness;

        /// <summary>
        /// The type of cursor to be used.
        /// </summary>
        [DataMember]
        private Type cursorType;

        /// <summary>
        /// The dimensions to be used for drawing the cursors.
        /// </summary>
        private List<CursorDimension> dimensions;

        /// <summary>
        /// The command that shows a colour dialog to change the colour of the cursor.
        /// </summary>
        private MelmevoCommand colourCommand;

        /// <summary>
        /// Notifies when a property of this instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CursorDefinition"/> type.
        /// </summary>
        public CursorDefinition()
        {
            // Only the type is set: size and thickness stay 0 and color stays default(Color),
            // which has zero alpha, so nothing visible is drawn until they are set.
            this.cursorType = Type.Cross;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CursorDefinition"/> type.
        /// </summary>
        public CursorDefinition(Type cursorType)
        {
            // Defaults for a usable marker: black, 1 px thick, and points up to 5 px from the
            // centre, so 10 px across.
            this.cursorType = cursorType;
            this.color = Colors.Black;
            this.thickness = 1;
            this.size = 5;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the size of the cursor to be drawn.
        /// </summary>
        public int Size
        {
            get { return this.size; }
            set
            {
                if (this.size != value)
                {
                    // The cache is cleared before Dimensions is raised, so the getter rebuilds the
                    // points with the new size. There is no range check: 0 collapses every point
                    // onto the centre, and a negative size leaves the circle with no points.
                    this.size = value;
                    this.PropertyChanged.Raise(this, "Size");
                    this.dimensions = null;
                    this.PropertyChanged.Raise(this, "Dimensions");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the configuration's thickness option is relevant 
        /// to the configuration's cursor type.
        /// </summary>
        public bool ThicknessApplicable
        {
            get
            {
                // Only the cross is drawn as open lines; the other shapes are filled, and
                // CursorType resets their thickness to 1.
                return this.cursorType == Type.Cross;
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the cursor to be drawn.
        /// </summary>
        public int Thickness
        {
            get { return this.thickness; }
            set
            {
                if (this.thickness != value)
                {
                    // Thickness is passed into every dimension, so the cached points are rebuilt
                    // even for filled shapes.
                    this.thickness = value;
                    this.PropertyChanged.Raise(this, "Thickness");
                    this.dimensions = null;
                    this.PropertyChanged.Raise(this, "Dimensions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of cursor to be drawn.
        /// </summary>
        public Type CursorType
        {
            get { return this.cursorType; }
            set
            {
                if (this.cursorType != value)
                {
                    this.cursorType = value;
                    this.PropertyChanged.Raise(this, "CursorType");
                    // This writes the field directly, which bypasses the Thickness setter's cache
                    // clear; the clear below covers it.
                    if (this.cursorType != Type.Cross)
                    {
                        this.thickness = 1;
                        this.PropertyChanged.Raise(this, "Thickness");
                    }
                    this.dimensions = null;
                    this.PropertyChanged.Raise(this, "Dimensions");
                    // ThicknessApplicable is derived from cursorType, so bindings to it need their
                    // own notification.
                    this.PropertyChanged.Raise(this, "ThicknessApplicable");
                }
            }
        }
        /// <summary>
        /// Gets or sets the colour of the cursor to be drawn.
        /// </summary>
        public Color Color
        {
            get { return this.color; }
            set
            {
                // Brush is built from color, so it is notified. There is no equality check, so
                // setting the same colour still raises it.
                this.color = value;
                this.PropertyChanged.Raise(this, "Color");
                this.PropertyChanged.Raise(this, "Brush");
                this.dimensions = null;
                this.PropertyChanged.Raise(this, "Dimensions");
            }
        }
        /// <summary>
        /// Each read returns a new brush; nothing is cached.
        /// </summary>
        public Brush Brush => new SolidColorBrush(this.color);

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public CursorDefinition Clone()
        {
            // Fields are copied directly, so no change events fire. The copy starts with its own
            // empty point cache and command and with no subscribers.
            return new CursorDefinition(this.cursorType) { color = this.color, thickness = this.thickness, size = this.size };
        }

        /// <summary>
        /// Gets the configuration's dimensions so the cursor can be drawn with these 
        /// configuration settings.
        /// </summary>
        public List<CursorDimension> Dimensions
        {
            get
            {
                // Lazy load the dimensions
                if (this.dimensions == null)
                {
                    // The list is cached and returned as the same instance until a setter or the
                    // colour dialog clears it, so callers share it. Deserialization runs no
                    // constructor and skips this field, so it also starts null and is built here.
                    this.dimensions = new List<CursorDimension>();

                    // If we need to draw ourselves a cross!
                    if (this.cursorType == Type.Cross)
                    {
                        // Two diagonals through the centre form an unfilled X. With size 5 they
                        // run from (-5,-5) to (5,5) and from (-5,5) to (5,-5). Points are pixel
                        // offsets from the marker position.
                        this.dimensions.Add(new CursorDimension(string.Empty, new List<(string, System.Windows.Point)> { (string.Empty, new System.Windows.Point(-this.size, -this.size)), (string.Empty, new System.Windows.Point(this.size, this.size)) }, 0d, new SolidColorBrush(this.color), this.thickness, false, CursorDimension.CoOrdinateUnit.Pixels));

                        this.dimensions.Add(new CursorDimension(string.Empty, new List<(string, System.Windows.Point)> { (string.Empty, new System.Windows.Point(-this.size, this.size)), (string.Empty, new System.Windows.Point(this.size, -this.size)) }, 0d, new SolidColorBrush(this.color), this.thickness, false, CursorDimension.CoOrdinateUnit.Pixels));
                    }
                    else if (this.cursorType == Type.Square)
                    {
                        // Four corners of a filled square 2 × size wide, for example 10 px for
                        // size 5.
                        this.dimensions.Add(new CursorDimension(string.Empty, new List<(string, System.Windows.Point)> { (string.Empty, new System.Windows.Point(-this.size, -this.size)), (string.Empty, new System.Windows.Point(-this.size, this.size)), (string.Empty, new System.Windows.Point(this.size, this.size)), (string.Empty, new System.Windows.Point(this.size, -this.size)) }, 0d, new SolidColorBrush(this.color), this.thickness, true, CursorDimension.CoOrdinateUnit.Pixels));
                    }
                    else if (this.cursorType == Type.Triangle)
                    {
                        // All three points lie on a circle of radius size. For size 5 they are (0,
                        // 5), (2.5, -4.33) and (-2.5, -4.33), since sin 30° = 0.5 and cos 30° ≈
                        // 0.866.
                        this.dimensions.Add(new CursorDimension(string.Empty, new List<(string, System.Windows.Point)> { (string.Empty, new System.Windows.Point(0, this.size)), (string.Empty, new System.Windows.Point(System.Math.Sin(30 * System.Math.PI / 180) * this.size, -System.Math.Cos(30 * System.Math.PI / 180) * this.size)), (string.Empty, new System.Windows.Point(-System.Math.Sin(30 * System.Math.PI / 180) * this.size, -System.Math.Cos(30 * System.Math.PI / 180) * this.size)) }, 0d, new SolidColorBrush(this.color), this.thickness, true, CursorDimension.CoOrdinateUnit.Pixels));
                    }
                    else if (this.cursorType == Type.Circle)
                    {
                        List<(string, System.Windows.Point)> points = new List<(string, System.Windows.Point)>();
                        // Traces one half of the outline left to right, rounding y to whole
                        // pixels. For size 5, x = 3 gives y = 4 and x = 1 gives round(4.90) = 5.
                        for (int x = -this.size; x <= this.size; x++)
                        {
                            int y = (int)System.Math.Round(System.Math.Sqrt(this.size * this.size - x * x));
                            points.Add((string.Empty, new System.Windows.Point(x, y)));
                        }

                        // Comes back right to left on the mirrored half, closing the outline. Each
                        // loop adds 2 × size + 1 points, so size 5 gives 22, with (5, 0) and (-5,
                        // 0) repeated where the halves meet.
                        for (int x = this.size; x >= -this.size; x--)
                        {
                            int y = -(int)System.Math.Round(System.Math.Sqrt(this.size * this.size - x * x));
                            points.Add((string.Empty, new System.Windows.Point(x, y)));
                        }

                        this.dimensions.Add(new CursorDimension(string.Empty, points, 0d, new SolidColorBrush(this.color), this.thickness, true, CursorDimension.CoOrdinateUnit.Pixels));
                    }
                }

                return this.dimensions;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that shows a colour dialog to change the colour of the cursor.
        /// </summary>
        public MelmevoCommand ColourCommand
        {
            get
            {
                if (this.colourCommand == null)
                {
                    // Created on first read, so every binding gets the same command instance.
                    this.colourCommand = new Melmevo.Core.Win.MelmevoCommand(this.OnColour, this.CanColour);
                }

                return this.colourCommand;
            }
        }

        /// <summary>
        /// Called when it is being queried if the color dialog can be opened.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>True</returns>
        private bool CanColour(object parameter)
        {
            // The colour dialog is always available, so the command never disables.
            return true;
        }

        /// <summary>
        /// Called when the user wants to change the colour.
        /// </summary>
        /// <param name="parameter"></param>
        private void OnColour(object parameter)
        {
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            // WPF and Windows Forms use different colour types, so the current colour is copied
            // channel by channel into the dialog.
            dialog.Color = System.Drawing.Color.FromArgb(this.Color.A, this.Color.R, this.Color.G, this.Color.B);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The field is set directly and each dependent property is raised here. The cache
                // is cleared before Dimensions is raised so listeners get points in the new
                // colour.
                this.color = Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                this.PropertyChanged.Raise(this, "Color");
                this.PropertyChanged.Raise(this, "Brush");
                this.dimensions = null;
                this.PropertyChanged.Raise(this, "Dimensions");
            }
        }
        #endregion
    }
}
