using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Global;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// This is the fileDetails class
    /// </summary>
    public class fileDetails
    {
        //Declare local variables
        private List<string> commentsSection;
        private List<String> aviFiles;
        private String aviFileBaseName = String.Empty;
        private string creationDateTime = String.Empty;
        private double logRateHz;
        private VBOXTypes vboxType;
        private int unitModelNumber;
        private string unitSerialNumber;
        private int unitFirmwareRevision;
        private string unitGPSFirmware;
        private string softwareVersion;

        private int lineCount;
        private string filename;
        private string directory;

        //The avi file extension
        private String aviFileExtension = ".avi";

        /// <summary>
        /// Defaults for a file whose header has not been read: log rate 0 means "not yet known",
        /// model number -1 and VBOX_Unknown mark a missing header.
        /// </summary>
        internal fileDetails()
        {
            this.LogRateHz = 0;
            this.VBOXType = VBOXTypes.VBOX_Unknown;
            this.UnitModelNumber = -1;
            this.UnitSerialNumber = String.Empty;
            this.UnitGPSFirmware = String.Empty;
            this.CreationDateTime = String.Empty;
            this.LineCount = 0;
        }

        /// <summary>
        /// This is the CreationDateTime to store the date and time the file was created
        /// </summary>
        public string CreationDateTime
        {
            get { return creationDateTime; }
            set { creationDateTime = value; }
        }

        /// <summary>
        /// This is the AviFileBaseName to store the avi file base name
        /// </summary>
        public string AviFileBaseName
        {
            get { return aviFileBaseName; }
            set { aviFileBaseName = value; }
        }

        /// <summary>
        /// This is the AviFileExtension to store the avi file extension
        /// </summary>
        public string AviFileExtension
        {
            // Defaults to ".avi". Callers join it with AviFileBaseName to form video file names.
            get { return aviFileExtension; }
            set { aviFileExtension = value; }
        }

        public string Directory
        {
            get
            {
                return directory;
            }
            set
            {
                directory = value;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }

        /// <summary>
        /// LineCount has an internal setter; SetLineCount lets code outside this assembly set it.
        /// The log rate scan only runs when it matches the number of UTC time samples.
        /// </summary>
        public int LineCount
        {
            get
            {
                return lineCount;
            }
            internal set
            {
                lineCount = value;
            }
        }

        /// <summary>
        /// Public wrapper over the internal setter of LineCount.
        /// </summary>
        public void SetLineCount(int value)
        {
            this.LineCount = value;
        }

        /// <summary>
        /// This is the AVIFiles to store the avi file name
        /// </summary>
        public List<String> AVIFiles
        {
            get { return aviFiles; }
            set { aviFiles = value; }
        }

        /// <summary>
        /// These are the Comments to store the Comment section from the file
        /// </summary>
        public List<string> CommentsSection
        {
            get { return commentsSection; }
            set { commentsSection = value; }
        }

        /// <summary>
        /// The SoftwareVersion is the next most relevant information for the end user to see, 
        /// it is extracted from the file header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public string SoftwareVersion
        {
            get { return softwareVersion; }
            internal set { softwareVersion = value; }
        }

        /// <summary>
        /// The VBOXType is the most important information for the end user to see, it is extracted from the file header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public VBOXTypes VBOXType
        {
            get { return vboxType; }
            internal set { vboxType = value; }
        }

        /// <summary>
        /// The UnitModelNumber is the second most important information for the end user to see, it is extracted from the Header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public int UnitModelNumber
        {
            get { return unitModelNumber; }
            internal set { unitModelNumber = value; }
        }

        /// <summary>
        /// The UnitSerialNumber is the third most important information for the end user to see, it is extracted from the Header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public string UnitSerialNumber
        {
            get { return unitSerialNumber; }
            internal set { unitSerialNumber = value; }
        }

        /// <summary>
        /// The UnitFirmwareRevision is the fourth most important information for the end user to see, it is extracted from the Header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public int UnitFirmwareRevision
        {
            get { return unitFirmwareRevision; }
            internal set { unitFirmwareRevision = value; }
        }

        /// <summary>
        /// The UnitGPSFirmware is the fifth most important information for the end user to see, it is extracted from the Header info and displayed on the file loading confirmation “splash” screen
        /// </summary>
        public string UnitGPSFirmware
        {
            get { return unitGPSFirmware; }
            internal set { unitGPSFirmware = value; }
        }

        /// <summary>
        /// The Log Rate is the next most relevant information for the end user to see, it is automatically determined by looking at the track data
        /// </summary>
        public double LogRateHz
        {
            // 0 means no rate has been found. CalculateLogRate checks for 0 to decide whether to
            // ask the user.
            get { return logRateHz; }
            internal set { logRateHz = value; }
        }

        /// <summary>
        /// Public wrapper over the internal setter of LogRateHz.
        /// </summary>
        public void SetLogRateHz(double value)
        {
            this.LogRateHz = value;
        }
    }
}
