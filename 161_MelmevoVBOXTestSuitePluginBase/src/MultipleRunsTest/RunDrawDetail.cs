using System.Windows.Media;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Per-Run settings for subsequent drawing of a run
    /// </summary>
    public partial class RunDrawDetail
    {
        /// <summary>
        /// Session key for the run, 
        /// required to locate the data to draw
        /// </summary>
        string sessionKey;

        /// <summary>
        /// Run number for the run 
        /// required to locate the data to draw
        /// </summary>
        int run;

        /// <summary>
        /// Color to draw the run in
        /// </summary>
        Color? color;

        /// <summary>
        /// Thickness in Points to draw
        /// </summary>
        int thickness;

        /// <summary>
        /// Face up or face down,
        /// true for face up
        /// </summary>
        bool faceUp;

        /// <summary>
        /// Width of the image in Pixels
        /// </summary>
        int imageWidthInPixels;

        /// <summary>
        /// Height of the image in Pixels
        /// </summary>
        int imageHeightInPixels;
        /// <summary>
        /// Read through Group, which reports "None" when this is null or empty.
        /// </summary>
        string group;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="color">Color to draw the run in</param>
        /// <param name="thickness">Thickness in Points to draw</param>
        /// <param name="faceUp">Face up or face down, true for face up</param>
        /// <param name="imageWidthInPixels">Width of the image in Pixels</param>
        /// <param name="imageHeightInPixels">Height of the image in Pixels</param>
        /// <param name="group">Group name to draw in</param>
        public RunDrawDetail(Color? color, int thickness, bool faceUp, int imageWidthInPixels, int imageHeightInPixels, string group)
        {
            // Run and session key are not set here. They stay at 0 and null until the internal
            // setters are called, and they are needed to locate the data to draw.
            this.color = color;
            this.thickness = thickness;
            this.faceUp = faceUp;
            // Only color can change after construction. Thickness, orientation, size and group are
            // fixed here.
            this.imageHeightInPixels = imageHeightInPixels;
            this.imageWidthInPixels = imageWidthInPixels;
            this.group = group;
        }

        /// <summary>
        /// Run number for the run 
        /// required to locate the data to draw
        /// </summary>
        internal int Run
        {
            get { return run; }
            // Internal setter, so only this assembly attaches the run to its data.
            set { run = value; }
        }

        /// <summary>
        /// Session key for the run, 
        /// required to locate the data to draw
        /// </summary>
        internal string SessionKey
        {
            get { return sessionKey; }
            set { sessionKey = value; }
        }

        /// <summary>
        /// Color to draw the run in
        /// </summary>
        public Color? Color
        {
            get { return color; }
            // A null color is kept as null.
            set { color = value; }
        }

        /// <summary>
        /// Thickness in Points to draw
        /// </summary>
        public int Thickness
        {
            get { return thickness; }
        }

        /// <summary>
        /// Face up or face down, true for face up
        /// </summary>
        public bool FaceUp
        {
            get { return faceUp; }
        }

        /// <summary>
        /// Width of the image in Pixels
        /// </summary>
        public int ImageWidthInPixels
        {
            get { return imageWidthInPixels; }
        }

        /// <summary>
        /// Height of the image in Pixels
        /// </summary>
        public int ImageHeightInPixels
        {
            get { return imageHeightInPixels; }
        }

        /// <summary>
        /// Group name
        /// </summary>
        public string Group { get => !string.IsNullOrEmpty(group) ? group : "None"; }
    }
}
