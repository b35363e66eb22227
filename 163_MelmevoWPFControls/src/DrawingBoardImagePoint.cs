using System.Windows;
using System.Windows.Media;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A drawing board point displayed as an image.
    /// </summary>
    public class DrawingBoardImagePoint : DrawingBoardPointBase
    {
        #region Fields
        /// <summary>
        /// The image
        /// </summary>
        private readonly ImageSource image;

        /// <summary>
        /// The image size
        /// </summary>
        private readonly Size imageSize;

        /// <summary>
        /// The rotation angle
        /// </summary>
        private double rotationAngle;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingBoardImagePoint"/> class.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="location">The location.</param>
        /// <param name="reference">The reference.</param>
        /// <param name="image">The image</param>
        /// <param name="imageSize">Size of the image.</param>
        /// <param name="rotationAngle">The rotation angle.</param>
        /// <param name="showOnlyWhenWithinTheBoundsOfOtherShapes">if set to <c>true</c> [show only when within the bounds of other shapes].</param>
        public DrawingBoardImagePoint(string description, LocalTangentPlane location, Geodetic reference, ImageSource image, Size imageSize, double rotationAngle, bool showOnlyWhenWithinTheBoundsOfOtherShapes)
            : base(description, location, reference, Brushes.Cyan, showOnlyWhenWithinTheBoundsOfOtherShapes)
        {
            // Stored by reference, not copied, so any later change to the image source shows in
            // this point.
            this.image = image;
            // Kept as given and never scaled; the drawn size comes from this value, not from the
            // image's own pixel size.
            this.imageSize = imageSize;
            // The angle is not wrapped or range-checked, so values outside one turn or negative
            // values are kept as passed.
            this.rotationAngle = rotationAngle;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the image.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return this.image;
            }
        }

        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                return this.imageSize;
            }
        }

        /// <summary>
        /// Gets or sets the rotation angle.
        /// </summary>
        public double RotationAngle
        {
            get
            {
                return this.rotationAngle;
            }

            // Unlike the image and its size, the angle may change after construction, so the point
            // can be turned in place without being rebuilt.
            set
            {
                this.rotationAngle = value;
            }
        }
        #endregion
    }
}
