using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Melmevo.Compression;
using Melmevo.DataSource;
using Melmevo.Utilities;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using System.Threading;

namespace Melmevo.FileRoutines
{
	/// <summary>
	/// Loads CAN bus files.
	/// </summary>
	internal class LoadCanDataBase : FileBase
	{
		/// <summary>
		/// Loads the CanTran .c file for just the signal definition structure and
		/// passes the get required data to obtain the data the rest of the app uses.
		/// </summary>
		/// <returns>
		/// A list of Can Signals in the file.
		/// </returns>
		private void LoadCanTran()
		{
            //Fix for current thread culture being switched to System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            //causing a decimal mismatch when importing the *.c files
            CultureInfo currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);

            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                using (TextReader reader = new StreamReader(TheFile.FullName))
                {
                    List<CanFullSignal> generatedSignals = new List<CanFullSignal>();
                    string line;

                    bool structureStartFound = false;
                    // Every line before the structure header is skipped; once the header is seen,
                    // each later line is treated as a candidate signal entry until the terminator
                    // entry or end of file.
                    while ((line = reader.ReadLine()) != null)
                    {
                        //Search until the structure is found
                        if (structureStartFound)
                        {
                            try
                            {
                                /*Sample structure line
                                 * 
                                 **Signal Name and Description  **
                                 * { "Accl X", "CL2_A", 0x40C2200, 0xA0, 0x30, 0, 0x10, 0.0006103703704, -10.0, -10.0, 10.0 }, // m/s/s
                                 * "Accl X"
                                 * "CL2_A"      //Units
                                 * 0x40C2200    //Frame ID (Frame format and Frame type in top bits)
                                 * 0xA0         //Data length 8 and Intel ordered
                                 * 0x30         //Transmit Intel forwards
                                 * 0            //CL2_A StartBit from right to left bit zero
                                 * 0x10         //Length 16
                                 * 0.0006103703704  //scale
                                 * -10.0           //offset
                                 * -10.0           //minimum
                                 * 10.0            //maximum
                                 * */

                                //Most lines should be greater than 10 characters long based on
                                //'{ "", "", 0x0, 0x0, 0x0, 0, 0x0, 0.0, 0.0, 0.0, 0.0 },
                                //However some signal names are long and this will be accounted for by another test
                                string[] lineValues = GetCanTranStringParts(reader, line);

                                // A field that opens a block comment marks the whole entry as
                                // commented out, so it is skipped without being parsed.
                                if (lineValues[0].Contains("/*"))
                                {
                                    //These lines are commented out.
                                    continue;
                                }

                                // Lines with fewer than eleven comma-separated fields, such as
                                // blank lines or braces, are not signal entries and are skipped
                                // quietly.
                                if (lineValues.Length < 11)
                                {
                                    continue;
                                }

                                // The first field must hold the opening brace and the eleventh the
                                // closing brace; anything else is thrown out as an
                                // ArgumentException, which the catch below swallows, so the line
                                // is dropped.
                                if (!lineValues[0].Contains("{") || !lineValues[10].Contains("}"))
                                {
                                    throw new ArgumentException("Invalid line in source file structure");
                                }

                                //Remove the signal structure definition open and close symbols
                                //This can be in any position depending on wheter the comma or quote is where the character is
                                lineValues[0] = lineValues[0].Remove(lineValues[0].IndexOf('{'), 1);
                                lineValues[10] = lineValues[10].Remove(lineValues[10].IndexOf('}'), 1);

                                //Remove any white space from the beginning or end of the strings
                                for (int i = 0; i < 11; ++i)
                                {
                                    lineValues[i] = lineValues[i].Trim();
                                }

                                //If we get to here the structure has been read correctly
                                CanFullSignal newSignal = new CanFullSignal
                                {
                                    Model = lineValues[0],
                                    Identifier = Convert.ToInt32(lineValues[2], 16)
                                };

                                //If this is an extended signal we need to shift the start bit right by 32
                                //to get the real position and set the extended property to true
                                if ((newSignal.Identifier & 0x80000000) == 0x80000000)
                                {
                                    // The top bit only flags an extended frame and is cleared
                                    // here, so Identifier always holds the bare id.
                                    newSignal.Identifier &= 0x7FFFFFFF;
                                    newSignal.IsExtended = true;
                                }
                                else
                                {
                                    newSignal.IsExtended = false;
                                }

                                //This isn't part of the signal definition exactly but is copied into the unique can header ID as I is easier
                                Byte dataLengthAndIntelOrder = Convert.ToByte(lineValues[3], 16);
                                // Only the low nibble is the data length code; bits 4 to 6 of the
                                // same byte become the output level further down.
                                newSignal.DataLengthCode = (byte)(dataLengthAndIntelOrder & 0xF);

                                newSignal.StartBit = Convert.ToByte(lineValues[5], 16);
                                newSignal.Length = Convert.ToByte(lineValues[6], 16);
                                // An all-ones id, DLC 0xF and start bit and length both 255 is the
                                // end marker, so reading stops here and nothing after it is
                                // loaded.
                                if (newSignal.Identifier == 0x7FFFFFFF &&
                                    newSignal.DataLengthCode == 0xF &&
                                    newSignal.StartBit == 255 &&
                                    newSignal.Length == 255)
                                {
                                    //We have found the end of the structure
                                    //This is guaranteed to be the last line in the file, but for consistency with parsing items,
                                    //all other items are assumed to be defined before this and thus no more signals can follow.
                                    break;
                                }

                                //Take the output type and output level
                                newSignal.CanTranOutputLevel = (byte)((dataLengthAndIntelOrder >> 4) & 0x07);

                                //Byte order
                                if ((Convert.ToByte(lineValues[4], 16) & 0x80) == 0x80)
                                {
                                    newSignal.ByteOrder = ByteOrder.Intel;
                                }
                                else
                                {
                                    newSignal.ByteOrder = ByteOrder.Motorola;
                                }

                                //We are always want max bit shift so we need to change the start bit position
                                //if this is a Motorola (big endian) signal
                                if (newSignal.ByteOrder == ByteOrder.Motorola)
                                {
                                    int startBit = newSignal.StartBit;
                                    // This remaps a Motorola start bit into the layout used for
                                    // Intel signals by mirroring its byte within the 8-byte frame
                                    // and keeping the bit within that byte. Example: start bit
                                    // 0x0A (byte 1, bit 2) gives 56 - 16 + 10 = 50, which is byte
                                    // 6, bit 2.
                                    startBit = 56 - startBit / 8 * 16;
                                    startBit += newSignal.StartBit;
                                    newSignal.StartBit = (Byte)startBit;
                                }

                                //Data format (also get the CAN tran type and channel)
                                Byte dataFormat = Convert.ToByte(lineValues[4], 16);
                                // Mask 0x63 keeps bits 0, 1, 5 and 6, which hold the number
                                // format; bit 7, the byte order flag read above, is dropped. Any
                                // mix not listed below throws and the line is skipped.
                                dataFormat &= 0x63;
                                switch (dataFormat)
                                {
                                    case (0):
                                        newSignal.DataFormat = DataFormat.Unsigned;
                                        break;
                                    case (1):
                                        newSignal.DataFormat = DataFormat.Float;
                                        break;
                                    case (2):
                                        newSignal.DataFormat = DataFormat.Double;
                                        break;
                                    case (32):
                                        newSignal.DataFormat = DataFormat.FloatSwap;
                                        break;
                                    case (64):
                                        newSignal.DataFormat = DataFormat.Signed;
                                        break;
                                    default:
                                        throw new ArgumentException("Invalid data format in CanTran flags");
                                }

                                // Parsing uses the current thread culture, which is en-GB at this
                                // point, so '.' is read as the decimal point.
                                newSignal.Scale = Convert.ToDouble(lineValues[7]);
                                newSignal.Offset = Convert.ToDouble(lineValues[8]);
                                newSignal.Minimum = Convert.ToDouble(lineValues[9]);
                                newSignal.Maximum = Convert.ToDouble(lineValues[10]);

                                //CanTranChannel and CanTranPriority are part of the "Frame" byte in the header but are really parts of different bytes
                                Byte frame = 0;
                                try
                                {
                                    frame = Convert.ToByte(lineValues[1], 16);
                                }
                                catch (SystemException)
                                {
                                    //The second field holds the units text, so the frame byte keeps its default
                                }
                                // Bits 5 to 7 of the frame byte give the channel and bits 0 to 2
                                // the priority; bits 3 and 4 are read next as the output type.
                                newSignal.CanTranChannel = (CANTranChannels)((frame >> 5) & 0x07);
                                newSignal.CanTranPriority = (CANTranPriorities)((frame) & 0x07);

                                frame >>= 3;
                                frame &= 0x3;
                                // Only the value 1 in bits 3 and 4 means Standard; 0, 2 and 3 all
                                // give Extended.
                                newSignal.CanTranOutputType = (frame == 1) ? CANTranOutputTypes.Standard : CANTranOutputTypes.Extended;
                                generatedSignals.Add(newSignal);
                            }
                            catch (ArgumentException)
                            {
                                //We will swallow this as there is a good change that we have found an invalid line and the
                                //best thing to do is probably ignore it.
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            if (line.Contains("struct _FL_SIGNAL_DESCRIPTION flash flSignalDescriptions[MAX_NUM_FL_SIGNAL_DESC]"))
                            {
                                structureStartFound = true;
                            }
                        }
                    }

                    // Result is only assigned once the whole file has been read, so an exception
                    // from opening or reading leaves it untouched.
                    Result = generatedSignals;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }

        /// <summary>
        /// Takes a line from a CAN C file and puts the commas, unless within a word, into an array for splitting
        /// </summary>
        private string[] GetCanTranStringParts(TextReader reader, string line)
        {
            //Suggested that we read this file character by character to see if we read a comma or not
            List<string> lines = new List<string>();
            StringBuilder currentWord = new StringBuilder();
            bool insideQuote = false;
            
            // This splits on commas but keeps commas inside double quotes as part of the text; the
            // quote characters themselves are dropped. An empty line gives a single empty field.
            for (int i = 0; i < line.Length; i++)
            {
                if (insideQuote)
                {
                    if (line[i] == '"')
                    {
                        insideQuote = false;
                    }
                    else
                    {
                        currentWord.Append(line[i]);
                    }

                }
                else
                {
                    if (line[i] == '"')
                    {
                        insideQuote = true;
                    }
                    else
                    {
                        if (line[i] == ',')
                        {
                            //End of the channel string
                            lines.Add(currentWord.ToString().Trim());
                            // Setting Length to zero clears the builder so it can be reused for
                            // the next field.
                            currentWord.Length = 0;
                        }
                        else
                        {
                            currentWord.Append(line[i]);
                        }
                    }
                }
            }

            // The text after the last comma is always added as the final field, even when it is
            // empty.
            lines.Add(currentWord.ToString().Trim());
            return lines.ToArray();
        }

		/// <summary>
		/// Loads a DBC file.
		/// </summary>
		private void LoadDbc()
		{
            if (FileStream == null)
            {
                // Code page 1252 is given explicitly so non-ASCII characters in names and units
                // are read the same way on every machine.
                using (TextReader reader = new StreamReader(TheFile.FullName, Encoding.GetEncoding(1252)))
                {
                    Result = LoadDbc(reader);
                }
            }
            else
            {
                using (TextReader reader = new StreamReader(FileStream, Encoding.GetEncoding(1252)))
                {
                    Result = LoadDbc(reader);
                }
            }
        }

        /// <summary>
        /// Loads a CAN DBC file into a list of signals to be imported into a database.
        /// </summary>
        /// <param name="reader">A reference to the text file which points to an open DBC file and the start.</param>
        static internal List<CanFullSignal> LoadDbcFile(TextReader reader)
        {
            //Fix for current thread culture being switched to System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            //causing a decimal mismatch when importing the *.dbc files
            CultureInfo currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);

            List<CanFullSignal> generatedSignals = new List<CanFullSignal>();
            try
            {
                // The culture is switched for number parsing and restored in finally, as in the
                // other loaders.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                //Line from which the unit serial number came from
                //e.g. CM_ BO_ 513 "This message is gathered from a non-standard Transducer unit. 9557 - CBIII - V1.1";
                string unitSerialNumber = string.Empty;
                uint frameID = 0;
                byte dataLength = 0;
                bool startOfDefintionFound = false;
                string line;

                //Regex match string define:
                //Regex.Match searches through the line string and looks for extracts matching the definition in the class defined
                var regex = new Regex(@"(\S+)");

                while ((line = reader.ReadLine()) != null)
                {
                    //Search for a new Frame ID and data length from the "BO_ (500)" BO is Bould Out
                    //and the brackets state the message type number - reset these values
                    //e.g. BO_ 500 VAR_2: 8 VAR
                    line = line.TrimStart();

                    // A BO_ line sets the frame id, group name and data length, and every SG_ line
                    // after it belongs to that frame until the next BO_ line. SG_ lines that come
                    // before the first BO_ line are ignored.
                    if (line.StartsWith("BO_ "))
                    {
                        //Remove the BO_
                        line = line.Remove(0, 4);

                        //Copy and remove the frameID
                        frameID = Convert.ToUInt32(line.Substring(0, line.IndexOf(' ')));
                        line = line.Remove(0, line.IndexOf(' ') + 1);

                        // The group is the text before the last colon, so a colon inside the name
                        // part stays in the group.
                        unitSerialNumber = line.Substring(0, line.LastIndexOf(':'));
                        line = line.Remove(0, line.LastIndexOf(':') + 1).TrimStart();

                        //We need to read this before we find any CAN signals to know the data length
                        dataLength = Convert.ToByte(line.Substring(0, line.IndexOf(' ')));
                        // The data length is capped at 8 bytes so it stays within the 0 to 8 range
                        // of a classic CAN data length code.
                        if (dataLength > 8)
                        {
                            dataLength = 8;
                        }

                        startOfDefintionFound = true;
                    }
                    else
                    {
                        if (startOfDefintionFound)
                        {
                            try
                            {
                                if (line.StartsWith("SG_"))
                                {
                                    CanFullSignal newSignal = new CanFullSignal();
                                    newSignal.Group = unitSerialNumber;
                                    // In DBC files bit 31 of the id marks an extended frame, so
                                    // the id is masked down to its 29 id bits and the flag is kept
                                    // separately.
                                    newSignal.Identifier = (int)(frameID & 0x1FFFFFFF);
                                    newSignal.IsExtended = (frameID & 0x80000000) == 0x80000000;
                                    newSignal.DataLengthCode = dataLength;

                                    //Remove the "SG_" section of the Signal_definition
                                    line = line.Remove(0, 4);

                                    //Remove the name up to the colon
                                    newSignal.Name = line.Substring(0, line.IndexOf(':'));
                                    line = line.Remove(0, newSignal.Name.Length + 1);

                                    //Removes trailing space on name - this is done instead of a TrimEnd to trim specific whitespace only
                                    newSignal.Name = newSignal.Name.Trim(); 
                                    // A space left in the name after trimming means a multiplexer
                                    // suffix: "M" marks the multiplexor and "m<n>" marks a signal
                                    // selected when the multiplexor equals n.
                                    if (newSignal.Name.Contains(" "))
                                    {
                                        //We have a multiplexed signal
                                        string remainder = newSignal.Name.Substring(newSignal.Name.IndexOf(' ') + 1);
                                        newSignal.Name = newSignal.Name.Substring(0, newSignal.Name.IndexOf(' '));

                                        if (string.Equals(remainder, "M"))
                                        {                                           
                                            newSignal.MultiplexorType = MultiplexorType.Multiplexor;
                                        }
                                        else if (remainder.StartsWith("m"))
                                        {                                          
                                            newSignal.MultiplexorType = MultiplexorType.Multiplexed;
                                            if (float.TryParse(remainder.Substring(1), out float result))
                                            {
                                                newSignal.Multiplexor = result;
                                            }
                                        }                
                                    }

                                    line = line.TrimStart(' ');
                                    newSignal.StartBit = Convert.ToByte(line.Substring(0, line.IndexOf('|')));
                                    // The start bit as written in the file is kept before any
                                    // Motorola adjustment changes StartBit.
                                    newSignal.OriginalStartBit = newSignal.StartBit;
                                    line = line.Remove(0, line.IndexOf('|') + 1);

                                    newSignal.Length = Convert.ToByte(line.Substring(0, line.IndexOf('@')));
                                    line = line.Remove(0, line.IndexOf('@') + 1);

                                    //get byte order
                                    if (line.StartsWith("1"))
                                    {
                                        newSignal.ByteOrder = ByteOrder.Intel;
                                    }
                                    else
                                    {
                                        newSignal.ByteOrder = ByteOrder.Motorola;

                                        byte startOfFrame = newSignal.StartBit;
                                        byte bitLength = newSignal.Length;
                                        // This walks the Motorola bit numbering from the start bit
                                        // (the MSB) down to the LSB, jumping up to the next byte
                                        // each time it crosses a byte boundary. Example: start 7,
                                        // length 12: the bits run 7..0, then 15..12, ending at 12.
                                        // A length of 0 wraps the byte to 255 and loops far past
                                        // the signal.
                                        while (--bitLength > 0)
                                        {
                                            // The start bit of each byte in little-endian is 8 then 16, 24, 32, 40, 48, ...
                                            if (startOfFrame % 8 == 0) startOfFrame += 16;
                                            startOfFrame--;
                                        }
                                        newSignal.StartBit = startOfFrame;
                                    }

                                    // This drops the byte order digit; the next character is the
                                    // sign, '+' or '-'.
                                    line = line.Remove(0, 1);
                                    if (line.StartsWith("-"))
                                    {
                                        newSignal.DataFormat = DataFormat.Signed;
                                    }
                                    else
                                    {
                                        newSignal.DataFormat = DataFormat.Unsigned;
                                    }

                                    line = line.Remove(0, 1);
                                    line = line.TrimStart(' ');

                                    //Load scale and offset
                                    if (line.StartsWith("("))
                                    {
                                        line = line.Remove(0, 1);
                                        newSignal.Scale = Convert.ToDouble(line.Substring(0, line.IndexOf(',')));
                                        line = line.Remove(0, line.IndexOf(',') + 1);

                                        newSignal.Offset = Convert.ToDouble(line.Substring(0, line.IndexOf(')')));
                                        line = line.Remove(0, line.IndexOf(')') + 1);
                                        line = line.TrimStart(' ');
                                    }

                                    //Minimum and maximum
                                    if (line.StartsWith("["))
                                    {
                                        line = line.Remove(0, 1);
                                        if (double.TryParse(line.Substring(0, line.IndexOf('|')), out double result))
                                        {
                                            newSignal.Minimum = result;
                                        }
                                        else
                                        {
                                            // An unreadable limit becomes the widest double value,
                                            // so the range does not clip the signal.
                                            newSignal.Minimum = double.MinValue;
                                        }

                                        line = line.Remove(0, line.IndexOf('|') + 1);
                                        if (Double.TryParse(line.Substring(0, line.IndexOf(']')), out result))
                                        {
                                            newSignal.Maximum = result;
                                        }
                                        else
                                        {
                                            newSignal.Maximum = Double.MaxValue;
                                        }

                                        line = line.Remove(0, line.IndexOf(']') + 1);
                                        line = line.TrimStart(' ');
                                    }

                                    if (line.StartsWith("\""))
                                    {
                                        line = line.Remove(0, 1);
                                        newSignal.Units = line.Substring(0, line.IndexOf("\""));
                                    }

                                    generatedSignals.Add(newSignal);
                                }
                            }
                            catch
                            {
                                //This is just to avoid a '\n' at the end of a description throwing an exception
                            }

                            // SIG_VALTYPE_ lines can only change signals already loaded, so they
                            // have to come after the matching SG_ lines. Value 1 means float and 2
                            // means double.
                            if (line.StartsWith("SIG_VALTYPE_"))
                            {
                                // The twelve characters removed are the keyword "SIG_VALTYPE_".
                                line = line.Remove(0, 12);
                                line = line.TrimStart(' ');

                                frameID = Convert.ToUInt32(line.Substring(0, line.IndexOf(' ')));
                                line = line.Remove(0, line.IndexOf(' ') + 1);


                                string name = line.Substring(0, line.IndexOf(':'));
                                name = name.Trim();
                                line = line.Remove(0, line.IndexOf(':') + 1);

                                foreach (CanFullSignal signalLoop in generatedSignals)
                                {
                                    uint tmpFrameId = (uint)signalLoop.Identifier;
                                    if (signalLoop.IsExtended)
                                    {
                                        // The extended flag is put back into bit 31 so the id
                                        // compares equal to the raw frame id written in the file.
                                        tmpFrameId |= 0x80000000;
                                    }

                                    if (tmpFrameId == frameID)
                                    {
                                        if (signalLoop.Name == name)
                                        {
                                            //Load float/double type
                                            if (line.Contains("1"))
                                            {
                                                signalLoop.DataFormat = DataFormat.Float;
                                            }
                                            else if (line.Contains("2"))
                                            {
                                                signalLoop.DataFormat = DataFormat.Double;
                                            }

                                            break;
                                        }
                                    }

                                    continue; 
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }

            return generatedSignals;
		}

        private List<CanFullSignal> LoadDbc(TextReader reader) => LoadDbcFile(reader);

        /// <summary>
        /// Gets an enumerator containing the Channel list.
        /// </summary>
        /// <value>The enumerator of loaded channel list.</value>
        public List<CanFullSignal> Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LoadCanDataBase"/> class.
		/// </summary>
		internal LoadCanDataBase(string fileName)
		{
            FileStream = null;
			Initialise(fileName, Resources.LoadingFile, bw_DoWork, bw_RunWorkerCompleted);
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadCanDataBase"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileStream">An already opened FileStream to use instead of opening a local file with fileName</param>
        internal LoadCanDataBase(string fileName, Stream fileStream)
        {
            FileStream = fileStream;
            Initialise(fileName, Resources.LoadingFile, bw_DoWork, bw_RunWorkerCompleted);
        }

        /// <summary>
        /// Background worker do work event.
        /// </summary>
        /// <param name="sender">The background worker.</param>
        /// <param name="e">The event arguments.</param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (FileStream == null)
            {
                switch (TheFile.Extension.ToUpperInvariant())
                {
                    case ".DBC":
                        LoadDbc();
                        break;
                    case ".VCI":
                        LoadVci();
                        break;
                    case ".REF":
                        LoadRef();
                        break;

                    case ".C":
                        LoadCanTran();
                        break;
                }
            }
            else
            {
                // With a stream supplied, only DBC can be read; for any other extension Result
                // stays as it was.
                switch (TheFile.Extension.ToUpper())
                {
                    case ".DBC":
                        LoadDbc();
                        break;
                }
            }

            // Cancellation is only reported once the load has finished; the load itself does not
            // stop partway.
            e.Cancel = bw.CancellationPending;
        }

        /// <summary>
		/// Occurs when all background processes complete including a background cancel.
		/// </summary>
		/// <param name="sender">DBC Writer background worker.</param>
		/// <param name="e">The event data.</param>
		private void bw_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
		{
            // The stream is released once the load has finished, and a failed or cancelled load
            // always reports a null Result.
            FileStream = null;
			if (e.Error != null || e.Cancelled)
			{
				Result = null;
			}

			OnPropertyChanged("Result");
        }

        /// <summary>
        /// Loads a CAN REF file.
        /// </summary>
        private void LoadRef()
        {
            //Fix for current thread culture being switched to System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            //causing a decimal mismatch when importing the *.c files
            CultureInfo currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);

            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                // The file is opened for reading only and shared for reading with other processes.
                using (BinaryReader reader = new BinaryReader(File.Open(TheFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    string errorMessage;
                    List<CanFullSignal> generatedSignals = new List<CanFullSignal>();

                    string fileIdentifier = ReadLineFromRefFile(reader);
                    // All four header versions share the same layout; a header ending in 'a' also
                    // carries a data length code column.
                    switch (fileIdentifier)
                    {
                        //Newer identifiers include the 'a' as some checksums were wrong previously and have been fixed
                        case "Melmevo Can Data File V1":
                        case "Melmevo Can Data File V2":
                        case "Melmevo Can Data File V1a":
                        case "Melmevo Can Data File V2a":
                            if (!LoadV1(reader, generatedSignals, fileIdentifier.EndsWith("a"), out errorMessage))
                            {
                                throw new InvalidDataException(errorMessage);
                            }
                            break;

                        default:
                            throw new InvalidDataException(Resources.UnknownRefFileVersion);
                    }

                    Result = generatedSignals;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }


        /// <summary>
        /// Reads a line from the REF file and returns it as a string
        /// </summary>
        /// <param name="reader">File to read from</param>
        /// <returns>The next line in the file - this is terminated with null characters</returns>
        private string ReadLineFromRefFile(BinaryReader reader)
        {
            //This line is not very secure
            //GetChar() doesn't seem to just end up reading funny bits of data from any old place
            StringBuilder temporaryBuffer = new StringBuilder();

            byte[] tempData = new byte[1];
            // Reading stops at a line feed (10); the last two characters are then cut off, which
            // assumes a CR LF ending.
            while (tempData[0] != 10)
            {
                //This is used to prevent reading nothing - data is most likely corrupt at this point
                if (!ReadRefFileData(reader, ref tempData))
                {
                    // When a read fails, padding is added so the final cut of two characters
                    // cannot run past the start.
                    temporaryBuffer.Append("   ");
                    break;
                }
                else
                {
                    temporaryBuffer.Append((char)tempData[0]);
                }
            }
            
            //This removes the terminating characters
            return temporaryBuffer.ToString().Remove(temporaryBuffer.Length - 2, 2);
        }

        /// <summary>
        /// Reads as many bytes from the REF file as the buffer holds into a new buffer
        /// </summary>
        /// <param name="reader">File to read from</param>
        /// <param name="buffer">The buffer whose length gives the number of bytes to read; replaced by the bytes read</param>
        /// <returns>True if the read did not fail</returns>
        private bool ReadRefFileData(BinaryReader reader, ref byte[] buffer)
        {
            //This line is not very secure
            //GetChar() doesn't seem to just end up reading funny bits of data from any old place
            bool returnValue = false;

            try
            {
                // ReadBytes returns fewer bytes at the end of the stream without throwing, so a
                // short read still counts as success with a shorter buffer.
                buffer = reader.ReadBytes(buffer.Length);
                returnValue = true;
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Loads a CanTran structure from the REF file into memory.
        /// </summary>
        /// <param name="reader">Binary File stream pointer to file to read from</param>
        /// <param name="signals">List of channels to add new Can Signals to.</param>
        /// <param name="loadDlc">Whether to load the Data Length Code</param>
        /// <param name="errorMessage">If false is returned, will contain a detailed error message or will be empty</param>
        /// <returns>True if the structure was fully loaded.</returns>
        private bool LoadV1(BinaryReader reader, List<CanFullSignal> signals, bool loadDlc, out string errorMessage)
        {
            errorMessage = string.Empty;

            string serialNumber = ReadLineFromRefFile(reader);

            //Determine the amount of data to read for the ASL compressed header
            uint dataLength;
            byte[] bufferPool;
            if (!GetCodedDataLength(reader, out dataLength))
            {
                errorMessage = Resources.InvalidFileData;
                return false;
            }

            //Decompress the data to get the serial number
            bufferPool = new byte[dataLength];
            if (!ReadRefFileData(reader, ref bufferPool))
            {
                errorMessage = Resources.InvalidFileData;
                return false;
            }

            // The first header line read above is replaced by the decompressed serial number.
            serialNumber = ZLib.DeCompress(bufferPool);

            //Compressed serial number is in padded with null chars at the end and is only read to the first one
            serialNumber = serialNumber.Trim('\0');

            //Determine the number of signals to create from the Coded data length
            uint numberOfSignals;
            if (!GetCodedDataLength(reader, out numberOfSignals))
            {
                errorMessage = Resources.InvalidFileData;
                return false;
            }


            char[] splitChar = { ',' };

            //Need a minimum of /Gaff Length,Units,Offset,Scale,Minimum,Maximum,DataFormat,StartBit,ByteOrder,Length (+DataLengthCode if loadDlc is true) items to be valid
            int minimumNumberOfColumns = loadDlc ? 11 + 1 : 11;

            //Decompress and load all the signals
            for (int i = 0; i < numberOfSignals; ++i)
            {
                if (!GetCodedDataLength(reader, out dataLength))
                {
                    errorMessage = Resources.InvalidFileData;
                    return false;
                }

                bufferPool = new byte[dataLength];
                if (!ReadRefFileData(reader, ref bufferPool))
                {
                    errorMessage = Resources.InvalidFileData;
                    return false;
                }

                string signal = ZLib.DeCompress(bufferPool);
                string[] parsedSignal = signal.FastSplit(splitChar[0]);
                // Records with too few columns are skipped, but still count towards
                // numberOfSignals.
                if (parsedSignal.Length < minimumNumberOfColumns)
                {
                    continue;
                }

                //Channel information needed to reference where the file came from
                CanFullSignal newCanSignal = new CanFullSignal();
                // int.Parse throws when the serial number is not numeric; that exception is not
                // caught in this method, so the whole load fails.
                newCanSignal.UnitSerialNumber = int.Parse(serialNumber);
                newCanSignal.Group = TheFile.FullName;
                newCanSignal.IsEncrypted = true;

                //description,units,start_byte,length,offset,scale,maximum,minimum,type
                //Name
                newCanSignal.Name = parsedSignal[0];

                //Frame Id (brackets to avoid ambiguity)
                var value = UInt32.Parse(parsedSignal[1]);
                // Bit 31 marks an extended id here too; only bits 0 to 30 are kept as the
                // identifier.
                newCanSignal.Identifier = (int)value & 0x7FFFFFFF;
                if ((value & 0x80000000) == 0x80000000)
                {
                    newCanSignal.IsExtended = true;
                }
                else
                {
                    newCanSignal.IsExtended = false;
                }

                //Units
                newCanSignal.Units = parsedSignal[2];

                //Start bit
                newCanSignal.StartBit = Byte.Parse(parsedSignal[3]);

                //Length
                newCanSignal.Length = Byte.Parse(parsedSignal[4]);

                //Offset
                newCanSignal.Offset = Double.Parse(parsedSignal[5]);

                //Scale
                newCanSignal.Scale = Double.Parse(parsedSignal[6]);

                //Maximum
                newCanSignal.Maximum = Double.Parse(parsedSignal[7]);

                //Minimum
                newCanSignal.Minimum = Double.Parse(parsedSignal[8]);

                //Data format
                switch (parsedSignal[9].ToLowerInvariant())
                {
                    case "signed":
                        newCanSignal.DataFormat = DataFormat.Signed;
                        break;

                    // Any format other than "signed" is treated as unsigned.
                    default:
                        newCanSignal.DataFormat = DataFormat.Unsigned;
                        break;
                }

                //Byte order
                switch (parsedSignal[10].ToLowerInvariant())
                {
                    case ("motorola"):
                        newCanSignal.ByteOrder = ByteOrder.Motorola;

                        //We are always want max bit shift so we need to change the start bit
                        //position if this is a Motorola signal
                        int startBit = newCanSignal.StartBit;
                        // The same Motorola start bit remap as in the C loader. Example: 10 gives
                        // 56 - 16 + 10 = 50.
                        startBit = 56 - startBit / 8 * 16;
                        startBit += newCanSignal.StartBit;
                        newCanSignal.StartBit = (Byte)startBit;
                        break;
                    default:
                        newCanSignal.ByteOrder = ByteOrder.Intel;
                        break;
                }

                //The data length code was not handled in ASL 2.6 releases, but it should be and will be as of this implementation
                if (loadDlc)
                {
                    newCanSignal.DataLengthCode = Byte.Parse(parsedSignal[11]);
                }

                signals.Add(newCanSignal);
            }

            return true;
        }

        /// <summary>
        /// Gets the amount of data to read after a CAN Ref header
        /// This is explained in the protocol structure for uncompressed CAN to explain coded data lengths
        /// </summary>
        /// <param name="reader">A BinaryReader which has just read the header (serial number or number of signals)</param>
        /// <param name="codedDataLength">The Coded data length out returned from reading the reader</param>
        /// <returns>true for success, false for unexpected end of data or corrupted values</returns>
        private bool GetCodedDataLength(BinaryReader reader, out uint codedDataLength)
        {
            byte[] dataLength = new byte[2];
            codedDataLength = 0;

            if (!ReadRefFileData(reader, ref dataLength))
            {
                return false;
            }
            else
            {
                // The length is a big-endian 16-bit value, so it is at most 65535. Example: bytes
                // 0x01 0x2C give 300.
                codedDataLength = (UInt32)(dataLength[0] << 8) | dataLength[1];
                return true;
            }
        }

        /// <summary>
        /// Loads a CAN VCI file.
        /// </summary>
        private void LoadVci()
        {
            //Fix for current thread culture being switched to System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            //causing a decimal mismatch when importing the *.c files
            CultureInfo currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                using (TextReader reader = new StreamReader(TheFile.FullName))
                {
                    List<CanFullSignal> generatedSignals = new List<CanFullSignal>();
                    CanFullSignal newCanSignal;
                    string lineRead;

                    //Looking for the start of the definitions
                    while ((lineRead = reader.ReadLine()) != null)
                    {
                        // Each line that does not start with '{' is taken as the name that opens a
                        // block of ten field lines.
                        if (!lineRead.StartsWith("{"))
                        {
                            newCanSignal = new CanFullSignal();
                            if (ReadVciCanSignal(ref newCanSignal, reader, lineRead))
                            {
                                generatedSignals.Add(newCanSignal);
                            }
                        }
                    }

                    Result = generatedSignals;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }

        /// <summary>
        /// Reads in a CAN signal from the VCI file
        /// </summary>
        /// <param name="signal">Sets the reference to point to the newly created CanBusSignal</param>
        /// <param name="reader">Sets a reference to the reader for reading the lines from the input file</param>
        /// <param name="name">The name of the signal that has been read (already read from the file since the name doesnt have a /par or similar in front of it)</param>
        /// <returns>True if a signal has been fully read and is being added to the outgoing list reference</returns>
        private bool ReadVciCanSignal(ref CanFullSignal signal, TextReader reader, string name)
        {
            /*Example signal definition portion
            {Right Brake Pressure
            338
            bar
            8
            8
            0
            1
            255
            0
            Signed
            Motorola}*/
            bool lineRead = false;

            try
            {
                //Title occasionally has '//par' or similar in front of it for some formatting reasons
                if (name.StartsWith("\\viewkind4") || name.StartsWith("\\par"))
                {
                    // The RTF control word and the space after it are removed, leaving only the
                    // signal name.
                    name = name.Substring(name.IndexOf(" "));
                    name = name.TrimStart(' ');
                }

                signal.Name = name;

                for (int l = 1; l <= 10; ++l)
                {
                    // ReadLine returns null at the end of the file; the NullReferenceException
                    // that follows is caught below and the signal is not returned as complete.
                    string readString = reader.ReadLine();

                    //Some files have sections as `../viewkind4`
                    if (readString.StartsWith("\\viewkind4") || readString.StartsWith("\\par"))
                    {
                        readString = readString.Substring(readString.IndexOf(" "));
                    }

                    switch (l)
                    {
                        case (1):
                            var value = UInt32.Parse(readString);
                            signal.Identifier = (int)value & 0x7FFFFFFF;
                            if ((value & 0x80000000) == 0x80000000)
                            {
                                signal.IsExtended = true;
                            }
                            else
                            {
                                signal.IsExtended = false;
                            }

                            break;

                        case (2):
                            signal.Units = readString.TrimStart(' ');
                            break;

                        case (3):
                            signal.StartBit = Byte.Parse(readString);
                            break;

                        case (4):
                            signal.Length = Byte.Parse(readString);
                            break;

                        case (5):
                            signal.Offset = Double.Parse(readString);
                            break;

                        case (6):
                            signal.Scale = Double.Parse(readString);
                            break;

                        case (7):
                            signal.Maximum = Double.Parse(readString);
                            break;

                        case (8):
                            signal.Minimum = Double.Parse(readString);
                            break;

                        case (9):
                            // Enum.Parse is case sensitive here, so the text must match an enum
                            // member name exactly.
                            signal.DataFormat = (DataFormat)Enum.Parse(typeof(DataFormat), readString);
                            break;

                        case (10):
                            signal.ByteOrder = (ByteOrder)Enum.Parse(typeof(ByteOrder), readString);
                            if (signal.ByteOrder == ByteOrder.Motorola)
                            {
                                int startBit = signal.StartBit;
                                startBit = 56 - startBit / 8 * 16;
                                startBit += signal.StartBit;
                                signal.StartBit = (byte)startBit;
                            }

                            // A signal only counts as read once all ten fields have parsed; if any
                            // parse throws, false is returned.
                            lineRead = true;
                            break;
                    }
                }
            }
            catch
            {

            }

            return lineRead;
        }
    }
}
