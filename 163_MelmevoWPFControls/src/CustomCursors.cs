namespace Melmevo.WPF.Controls
{
    using System.Windows.Input;
    using Melmevo.WPF.Controls.Properties;

    /// <summary>
    /// Class holds all the custom cursors.
    /// </summary>
    public static class CustomCursors
    {
        /// <summary>
        /// Private field holds the I Beam cursor.
        /// </summary>
        private static readonly Cursor iBeamCursor = new Cursor(new System.IO.MemoryStream(Resources.IBeamCursor));
        
        /// <summary>
        /// Private field holds the Grab cursor.
        /// </summary>
        private static readonly Cursor grabCursor = new Cursor(new System.IO.MemoryStream(Resources.GrabCursor));

        /// <summary>
        /// Private field holds the Zoom In cursor.
        /// </summary>
        private static readonly Cursor zoomInCursor = new Cursor(new System.IO.MemoryStream(Resources.ZoomInCursor));

        /// <summary>
        /// Private field holds the Zoom Out cursor.
        /// </summary>
        private static readonly Cursor zoomOutCursor = new Cursor(new System.IO.MemoryStream(Resources.ZoomOutCursor));

        /// <summary>
        /// Private field holds the horizontal split cursor.
        /// </summary>
        private static readonly Cursor hSplitCursor = new Cursor(new System.IO.MemoryStream(Resources.HSplitCursor));

        /// <summary>
        /// Gets the I Beam Cursor.
        /// </summary>
        public static Cursor IBeam
        {
            // Each cursor is created once, when the class is first used, from embedded cursor
            // data. Every caller therefore gets the same shared Cursor instance.
            get { return CustomCursors.iBeamCursor; }
        }

        /// <summary>
        /// Gets the Grab Cursor.
        /// </summary>
        public static Cursor Grab
        {
            // Returns the single shared instance, so a change made through one caller is seen by
            // all the others.
            get { return CustomCursors.grabCursor; }
        }

        /// <summary>
        /// Gets the Zoom In Cursor.
        /// </summary>
        public static Cursor ZoomIn
        {
            get { return CustomCursors.zoomInCursor; }
        }

        /// <summary>
        /// Gets the Zoom Out Cursor.
        /// </summary>
        public static Cursor ZoomOut
        {
            get { return CustomCursors.zoomOutCursor; }
        }

        /// <summary>
        /// Gets the horizontal split Cursor.
        /// </summary>
        public static Cursor HSplit
        {
            get { return CustomCursors.hSplitCursor; }
        }
    }
}
