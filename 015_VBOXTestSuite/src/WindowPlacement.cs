namespace VBOXTestSuite
{
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Window placement struct for saving/retrieving window location on screen
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPlacement
    {
        /// <summary>
        /// Sequential layout keeps these fields in declared order; reordering them changes the
        /// struct's memory layout.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public Point minPosition;
        public Point maxPosition;
        public Rect normalPosition;
    }
}
