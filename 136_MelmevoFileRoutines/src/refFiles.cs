using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Melmevo.DataTypes.CAN;
using System.Threading;
using System.Globalization;
using System.Text;
using Melmevo.Compression;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// This is the refFiles class.  This class is used for loading encrypted files containing CAN definitions
    /// </summary>
    internal class refFiles
    {
        private string DataBaseName = String.Empty;
        private string UnitSerialNumber = String.Empty;

        BackgroundWorker bw;
        FileInfo file;
        List<FullCAN> CANSignals;
        long bytesRead;
        private BinaryReader reader;

        /// <summary>
        /// This function is used to record the total number of bytes read in the file
        /// </summary>
        private long BytesRead
        {
            //Private get function
            get
            {
                return bytesRead;
            }

            //Private set function
            set
            {
                //Work out percentage of file read
                bytesRead = value;
                percentComplete = bytesRead;
                percentComplete = (percentComplete / file.Length) * 100.0;

                if ((int)percentComplete > oldPercent)
                {
                    //Update background worker progress
                    bw.ReportProgress((int)percentComplete);
                    oldPercent = (int)percentComplete;
                }
            }
        }
        double percentComplete;
        int oldPercent;

        /// <summary>
        /// This is the initialiser for the refFiles class.  This function initialises local variables
        /// </summary>
        /// <param name="bw">This parameter is the BackgroundWorker class being used to load the file</param>
        /// <param name="file">This parameter is the FileInfo class containing file information</param>
        internal refFiles(BackgroundWorker bw, FileInfo file)
        {
            //Store local variables
            this.bw = bw;
            this.file = file;
        }

        /// <summary>
        /// This function is used to load the specified file.  The BackgroundWorker passes us a reference to itself and the arguments
        /// used for the thread.  We always have to pass the loaded data back to BackgroundWorker to store.
        /// </summary>
        /// <param name="sender">This parameter references the BackgroundWorker class</param>
        /// <param name="e">This parameter provides arguments used for the thread</param>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            //Set culture to UK English
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            //Generate extension
            String extension = file.Extension.ToUpper();

            //Open the file
            reader = new BinaryReader(File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read));

            // The reader is opened before the using block, so an error before here would leave the
            // stream open.
            using (reader)
            {
                //Initialise CAN Signals list to empty
                CANSignals = new List<FullCAN>();
                DataBaseName = file.FullName;


                //Buffer for reading the CAN data coded
                String lineInFile;
                

                //Read the first line of the file to determine the file type
                lineInFile = ReadLineFromFile();

                // The first line picks the layout. The "a" versions have a 12th DLC field on each
                // signal line.
                switch (lineInFile)
                {
                    case "Melmevo Can Data File V1":
                    case "Melmevo Can Data File V2":
                        if (!LoadV1(out lineInFile, false))
                        {
                            //The only way the file could get to here without the correct information in it's
                            //unit number entry is if the constant file has been updated incorrectly.
                            throw new System.IO.InvalidDataException(lineInFile);
                        }
                        break;


                    case "Melmevo Can Data File V1a":
                    case "Melmevo Can Data File V2a":
                        if (!LoadV1(out lineInFile, true))
                        {
                            //The only way the file could get to here without the correct information in it's
                            //unit number entry is if the constant file has been updated incorrectly.
                            throw new System.IO.InvalidDataException(lineInFile);
                        }
                        break;

                    default:
                        //If we're here, we're trying to load an unknown file version.
                        throw new System.IO.InvalidDataException(Resources.UnknownFileVersion);
                }

                //Result is the list of CAN signals read from the file
                e.Result = CANSignals;
            }
        }

        /// <summary>
        /// Reads one byte at a time up to '\n', turning each byte straight into a char. The last
        /// two characters are then cut off, taken to be a null and the newline.
        /// </summary>
        private string ReadLineFromFile()
        {
            StringBuilder outputString = new StringBuilder();
            byte[] tempBuffer = new byte[1];

            //Read until we find the '\n'.
            while (tempBuffer[0] != '\n')
            {
                //If we can't read any more this is the end of file
                if (ReadFileData(ref tempBuffer))
                {
                    outputString.Append((char)tempBuffer[0]);
                }
                else
                {
                    //Add 3 spaces to the end of the string to stop us accidentally removing any real data afterwards.
                    outputString.Append("   ");
                    break;
                }
            }

            //Remove the null character and the new line to give us the text of the requested line.
            return outputString.ToString().Remove(outputString.Length - 2, 2);
        }

        /// <summary>
        /// Returns false on a short read or an exception. ReadBytes returns fewer bytes at end of
        /// file, and the buffer is replaced with what was read.
        /// </summary>
        private bool ReadFileData(ref byte[] buffer)
        {
            bool returnValue = false;
            try
            {
                //We don't want to maintain a local copy of the result because we have to
                //import an external library which may be different between versions.
                int requestedLength = buffer.Length;
                buffer = reader.ReadBytes(requestedLength);
                returnValue = buffer.Length == requestedLength;
            }
            catch
            {
                returnValue = false;
            }
            return returnValue;
        }

        private bool GetCodedDataLength(out uint CodedDataLength)
        {
            byte[] buffer = new byte[2];
            CodedDataLength = 0;
            if (!ReadFileData(ref buffer))
            {
                return false;
            }
            // The length is a big-endian 16-bit value. For example, bytes 0x01 0x2C give 300.
            CodedDataLength = (uint)((buffer[0] << 8) | buffer[1]);
            return true;
        }

        private bool LoadV1(out String ErrorMessage, bool loadDlc)
        {
            ErrorMessage = string.Empty;
            byte[] inMessage;
            uint length;
            //Skip past the string specifying this is a NEMO file;
            String dataBaseFileName = ReadLineFromFile();

            //Read the data length of the unit serial number.
            if (!GetCodedDataLength(out length))
            {
                ErrorMessage = Resources.InvalidFileData;
                return false;
            }

            //Create the buffer for reading the NEMO serial number
            inMessage = new byte[length];

            //Read the unit serial number
            if (!ReadFileData(ref inMessage))
            {
                ErrorMessage = Resources.InvalidFileData;
                return false;
            }

            UnitSerialNumber = ZipDataUtil.UnCompressData(inMessage);
            //Trim any leading or trailling zero's
            char[] charsToTrim = { '\0' };
            // Null padding is trimmed, because uint.Parse below would reject it.
            UnitSerialNumber = UnitSerialNumber.Trim(charsToTrim);

            uint NumberOfSignals;
            //Read the number of CAN signals in the file
            if (!GetCodedDataLength(out NumberOfSignals))
            {
                ErrorMessage = Resources.InvalidFileData;
                return false;
            }

            // The same array is reused as the comma separator for Split.
            charsToTrim[0] = ',';
            for (int i = 0; i < NumberOfSignals; i++)
            {
                //Get database file line data
                if (!GetCodedDataLength(out length))
                {
                    ErrorMessage = Resources.InvalidFileData;
                    return false;
                }

                //Read database signal line.
                inMessage = new byte[length];

                if (!ReadFileData(ref inMessage))
                {
                    ErrorMessage = Resources.InvalidFileData;
                    return false;
                }


                string DataBaseFileLine = ZipDataUtil.UnCompressData(inMessage);

                //Split the line into its constituent parts.
                String[] CANData = DataBaseFileLine.Split(charsToTrim);

                //Commas inside the name, description and units are replaced 
                //for with spaces by the file writer.
                int inputLength = loadDlc ? 12 : 11;
                // Lines with too few fields are skipped without an error. The count stays the same
                // as the header said.
                if (CANData.Length >= inputLength)
                {
                    FullCAN tempSignal = new FullCAN();
                    tempSignal.DataBaseFullName = DataBaseName;
                    // Throws if the serial number is not a plain unsigned integer, and this fails
                    // the whole load.
                    tempSignal.UnitSerialNumber = uint.Parse(UnitSerialNumber);
                    tempSignal.Group = tempSignal.DataBaseName;
                    tempSignal.IsEncrypted = true;
                    tempSignal.Name = CANData[0];

                    //Decode the ID and the format.
                    uint Id = uint.Parse(CANData[1]);
                    // In this format, only bit 31 is cleared, so all 31 lower bits stay part of
                    // the id.
                    if ((Id & 0x80000000u) == 0x80000000u)        //Extended bit set
                    {
                        Id &= 0x7fffffffu;
                        tempSignal.IdFormat = IdFormats.EXTENDED;
                    }
                    else
                    {
                        tempSignal.IdFormat = IdFormats.STANDARD;
                    }
                    tempSignal.Identifier = Id;

                    //Read the remainder of the data fields.
                    //[2] - UNITS. This will need validating here as well as being cleaned of
                    //any spaces written to the file to maintain a valid csv file.
                    tempSignal.Units = CANData[2];
                    tempSignal.StartBit = byte.Parse(CANData[3]);
                    tempSignal.Length = byte.Parse(CANData[4]);
                    tempSignal.Offset = double.Parse(CANData[5]);
                    tempSignal.Scale = double.Parse(CANData[6]);
                    tempSignal.Maximum = double.Parse(CANData[7]);
                    tempSignal.Minimum = double.Parse(CANData[8]);

                    switch (CANData[9].ToLower())
                    {
                        case "signed":
                            tempSignal.DataFormat = DataFormats.SIGNED;
                            break;
                        default:
                            tempSignal.DataFormat = DataFormats.UNSIGNED;
                            break;
                    }

                    switch (CANData[10].ToLower())
                    {
                        case "motorola":
                            tempSignal.Endian = Endians.BIG;
                            int StartBit;
                            StartBit = tempSignal.StartBit;
                            // Changes the Motorola start bit by byte: new = start + 56 -
                            // 16*(start/8). For example, start 3 gives 59, and start 10 gives 50,
                            // so the byte order is flipped.
                            StartBit = 56 - (int)((StartBit / 8) * 16);
                            StartBit += tempSignal.StartBit;
                            tempSignal.StartBit = (byte)StartBit;
                            break;
                        default:
                            tempSignal.Endian = Endians.LITTLE;
                            break;
                    }

                    if (loadDlc)
                    {
                        tempSignal.DLC = byte.Parse(CANData[11]);
                    }

                    //Add the collected data to the list of CAN signals.
                    CANSignals.Add(tempSignal);
                }
            }

            return true;
        }
    }
}
